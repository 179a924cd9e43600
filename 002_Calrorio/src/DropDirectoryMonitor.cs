/*
 * Watches the app's drop directory and passes each arriving file to
 * PushNotificationManager.HandleDrop. Construction creates the directory if needed and starts a
 * FileSystemWatcher that reports new .xml files, subfolders included, on the watcher's own
 * threads. ProcessDropDirectory scans files that are already present on a background thread, and
 * Stop asks that thread to end through the shared bAbort flag, waiting up to two seconds. Watcher
 * drops pass true to HandleDrop and startup-scan drops pass false.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Calrorio
{
    public class DropDirectoryMonitor
    {
        string DropDirectoryPath;
        FileSystemWatcher watcher;
        bool bAbort;
        Thread DropDirectoryThread;
        /// <summary>
        /// Local time of the last watcher-reported drop, set after HandleDrop returns; the startup
        /// scan does not update it.
        /// </summary>
        public DateTime LastDrop;

        public DropDirectoryMonitor()
        {
            string dropDir = App.GetDropDirectory();
            // With no drop directory configured, the constructor leaves both the path and the
            // watcher unset.
            if (string.IsNullOrEmpty(dropDir))
                return;

            // Ensure directory exists
            if (!Directory.Exists(dropDir))
                Directory.CreateDirectory(dropDir);

            DropDirectoryPath = dropDir;
            StartFileSystemWatcher(dropDir);
        }

        public void Stop()
        {
            try
            {
                // The worker reads this flag only after each file and its 100 ms pause, so a stop
                // takes effect between files, never in the middle of one HandleDrop call.
                bAbort = true;
                App.LogEvent("DropDirectoryMonitor: Stop signal sent");

                // Wait for background thread to actually terminate
                if (DropDirectoryThread != null && DropDirectoryThread.IsAlive)
                {
                    App.LogEvent("DropDirectoryMonitor: Waiting for thread to terminate...");
                    if (DropDirectoryThread.Join(2000)) // Wait up to 2 seconds
                    {
                        App.LogEvent("DropDirectoryMonitor: Thread terminated successfully");
                    }
                    else
                    {
                        App.LogEvent("DropDirectoryMonitor: WARNING - Thread did not stop within 2 seconds");
                        // Force abort if it won't stop
                        try
                        {
                            // Reached only when Join times out; any exception from Abort is logged
                            // rather than rethrown.
                            DropDirectoryThread.Abort();
                            App.LogEvent("DropDirectoryMonitor: Thread aborted forcefully");
                        }
                        catch (Exception abortEx)
                        {
                            App.LogException(abortEx, "DropDirectoryMonitor: Thread abort failed");
                        }
                    }
                }
                else
                {
                    App.LogEvent("DropDirectoryMonitor: Thread was not running");
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "DropDirectoryMonitor: Stop error");
            }
        }

        public void ProcessDropDirectory()
        {
            // Each call starts a new thread and overwrites DropDirectoryThread, so Stop waits only
            // on the most recently started scan.
            DropDirectoryThread = new Thread(() =>
            {
                int nCount = 0;
                
                // Ensure drop directory exists
                if (!Directory.Exists(DropDirectoryPath))
                {
                    try
                    {
                        Directory.CreateDirectory(DropDirectoryPath);
                    }
                    catch (Exception ex)
                    {
                        App.LogException(ex, "DropDirectoryMonitor: Failed to create drop directory: " + DropDirectoryPath);
                        return;
                    }
                }
                
                // Note: This is designed to handle a lot of packages at once.  In the past,
                // the watch code didn't have the reliability of this code.
                // DirectoryInfo constructor is lightweight; GetFiles() does the actual I/O
                // We check this at startup in case new files were dropped while the app was closed.
                DirectoryInfo di = new DirectoryInfo(DropDirectoryPath);
                // GetFiles lists only the top level and applies no filter, unlike the watcher,
                // which takes only .xml files but also looks into subfolders.
                FileInfo[] fia = di.GetFiles();
                
                // Validate directory isn't contaminated with too many files
                if (fia.Count() > 255)
                {
                    App.LogEvent("Drop directory contains " + fia.Count() + ". something is wrong.  all will be deleted.");
                    foreach (FileInfo fi in fia)
                    {
                        PushNotificationManager.DeleteFile(fi.FullName);
                    }
                    return;
                }
                
                foreach (FileInfo fi in fia)
                {
                    if (PushNotificationManager.HandleDrop(fi.FullName, false))
                        nCount++;
                    // The pause spaces out handling, so 200 files take at least 20 seconds.
                    Thread.Sleep(100);
                    if (bAbort)
                        break;
                }
            });
            // A background thread does not keep the process alive at exit, whether or not Stop was
            // called.
            DropDirectoryThread.IsBackground = true;
            DropDirectoryThread.Start();
        }

        private void StartFileSystemWatcher(string strPath)
        {
            if (watcher != null)
            {
                // An existing watcher is kept when its Path equals the argument; otherwise it is
                // replaced by a new one.
                if (watcher.Path == strPath)
                    return;
                watcher = null;
            }

            watcher = new FileSystemWatcher();
            watcher.Path = strPath + "\\";
            watcher.NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.DirectoryName | System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.LastAccess;
            watcher.IncludeSubdirectories = true;
            watcher.Filter = "*.xml";
            // Only Created is subscribed, so renames, changes and deletions of matching files
            // raise nothing here.
            FileSystemEventHandler h = new System.IO.FileSystemEventHandler(OnCreated);
            watcher.Created += h;
            watcher.EnableRaisingEvents = true;
        }

        // Define the event handlers.
        private void OnCreated(object source, System.IO.FileSystemEventArgs e)
        {
            // Give the file time to actually be on disk.
            System.Threading.Thread.Sleep(1000);
            // Runs on a watcher thread after a one-second pause; the log line is skipped when
            // LobbyPage is null.
            App.LobbyPage?.LogEvent("*** drop ***" + e.Name);
            PushNotificationManager.HandleDrop(e.FullPath, true);
            LastDrop = DateTime.Now;
        }
    }
}
