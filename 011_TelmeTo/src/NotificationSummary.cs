using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
 

namespace TelmeTo
{
    /// <summary>
    /// A data contract class that represents the summary of unread notifications
    /// for a particular service.
    /// </summary>
    [DataContract(Name = "NotificationSummary")]
    public class NotificationSummary
    {
        /// <summary>
        /// The name of the service (e.g., "YouTube", "AWS", "R2")
        /// </summary>
        [DataMember]
        public string ServiceName { get; set; }

        /// <summary>
        /// The number of unread notifications for this service
        /// </summary>
        [DataMember]
        public int UnreadCount { get; set; }

        /// <summary>
        /// The timestamp when this summary was last updated
        /// </summary>
        [DataMember]
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// A list of the most recent notification items
        /// </summary>
        [DataMember]
        public List<NotificationItem> RecentItems { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationSummary"/> class.
        /// </summary>
        public NotificationSummary()
        {
            RecentItems = new List<NotificationItem>();
        }

        // Lock object for thread-safe file access within this process
        private static readonly object monitorLockObject = new object();

        /// <summary>
        /// Writes the notification summary to the specified file.
        /// Uses Monitor.TryEnter for thread-safe access within this process.
        /// </summary>
        /// <param name="summary">The notification summary to write.</param>
        /// <param name="filePath">The full path to the notification file.</param>
        public static void WriteToFile(NotificationSummary summary, string filePath)
        {
            bool lockTaken = false;
            try
            {
                // One static lock is shared by reads and writes of every path, so only one file
                // operation runs at a time within the process.
                lockTaken = Monitor.TryEnter(monitorLockObject, 3000); // Try for 3 seconds
                if (!lockTaken)
                {
                    // A timed-out write is dropped, not queued, and the caller is not told; the
                    // file keeps its previous contents.
                    Console.WriteLine($"Warning: Failed to acquire lock for writing {filePath} within 3000ms. Skipping save.");
                    return;
                }
            
                // Ensure directory exists
                string directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // FileMode.Create truncates an existing file, so a failure midway through
                // WriteObject can leave a partial or empty file.
                using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(NotificationSummary));
                    serializer.WriteObject(stream, summary);
                }
            }
            catch (Exception ex)
            {
                // All exceptions, including bad paths and serialization errors, end up here and
                // are only logged, so callers cannot tell a failed save from a successful one.
                Console.WriteLine($"Error writing notification summary to {filePath}: {ex.Message}");
            }
            finally
            {
                // Exit only when TryEnter succeeded; exiting a monitor that is not held throws
                // SynchronizationLockException.
                if (lockTaken)
                {
                    Monitor.Exit(monitorLockObject);
                }
            }
        }

        /// <summary>
        /// Reads a notification summary from a file.
        /// Uses Monitor.TryEnter for thread-safe access within this process.
        /// </summary>
        /// <param name="filePath">The full path to the notification file.</param>
        /// <returns>The notification summary read from the file, or null if the file doesn't exist or an error occurs.</returns>
        public static NotificationSummary ReadFromFile(string filePath)
        {
             bool lockTaken = false;
             try
             {
                lockTaken = Monitor.TryEnter(monitorLockObject, 3000); // Try for 3 seconds
                if (!lockTaken)
                {
                    Console.WriteLine($"Warning: Failed to acquire lock for reading {filePath} within 3000ms.");
                    // A lock timeout returns null just like a missing or unreadable file, so
                    // callers cannot tell these cases apart.
                    return null;
                }

                 // Checked while holding the lock, so a write from this process cannot run between
                 // the check and the open.
                 if (!File.Exists(filePath)) return null;

                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(NotificationSummary));
                    // The cast yields null, not an exception, if the root element deserializes to
                    // a different type.
                    return serializer.ReadObject(stream) as NotificationSummary;
                }
            }
            catch (Exception ex)
            {
                 Console.WriteLine($"Error reading notification summary from {filePath}: {ex.Message}");
                return null;
            }
             finally
             {
                 if (lockTaken)
                 {
                     Monitor.Exit(monitorLockObject);
                 }
             }
        }
    }
}
