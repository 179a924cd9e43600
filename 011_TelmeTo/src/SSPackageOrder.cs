/*
 * Keeps a channel's custom package order in a small XML document that can be written to and read
 * from a local directory, and uploaded to or fetched from S3. SaveToDisk writes the local copy.
 * PushToS3Async hands the serialized XML to at most one background loop at a time, and that loop
 * uploads pending orders one by one through Put. Both readers go through Parse and give null for
 * anything absent, empty or unreadable. Apply then uses a loaded order to rearrange a list of
 * items by an ID taken from each item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace TelmeTo
{
    // The creator's custom package order, persisted as one small XML file per channel
    // ("packageorder.xml"), both beside the local channel files and at the channel's root
    // in the S3 "telmeto" bucket. Reading from S3 needs no AWS credentials because the
    // file is uploaded with a public-read ACL.
    //
    // The order is a plain list of package/video IDs, first entry = first among the ordered ones.
    public static class SSPackageOrder
    {
        private const string BucketName = "telmeto";
        private const string FileName = "packageorder.xml";
        /// <summary>
        /// Guards m_PushInFlight, the queue and the three pending fields; PushToS3Async and
        /// PushLoop only touch them while holding this lock.
        /// </summary>
        private static readonly object m_PushLock = new object();
        // A second save for the same channel while one is already uploading just overwrites the
        // pending value (a pending order for another channel is queued first) instead of starting
        // another thread, and the in-flight push loops once more at the end.
        private static bool m_PushInFlight = false;
        /// <summary>
        /// Each entry is { ownerID, channelName, xml } in that index order, which is how PushLoop
        /// reads it back.
        /// </summary>
        private static readonly Queue<string[]> m_PendingQueue = new Queue<string[]>();
        /// <summary>
        /// The latest save not yet taken by the loop, or null when none is waiting; the owner and
        /// channel fields below describe it and only mean something while it is non-null.
        /// </summary>
        private static string m_PendingXml = null;
        private static string m_PendingOwnerID = null;
        private static string m_PendingChannelName = null;

        /// <summary>
        /// Optional sink for diagnostics; Log prefixes every message with the class name.
        /// </summary>
        public static Action<string> LogEvent;

        private static void Log(string message)
        {
            // A throwing subscriber is swallowed here, because Log is called from catch blocks and
            // would otherwise turn a logged failure into a thrown one.
            try
            {
                LogEvent?.Invoke("SSPackageOrder: " + message);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Used for the upload only; owner "u1" and channel "news" give
        /// "u1/channels/news/packageorder.xml", the same path ReadFromS3 appends to the bucket root
        /// URL.
        /// </summary>
        private static string S3Key(string ownerID, string channelName)
        {
            return ownerID + "/channels/" + channelName + "/" + FileName;
        }

        // Reads the order from S3 on any machine (no credentials needed - public read).
        // Returns null when the channel has never had a custom order saved yet; throws
        // nothing - transient HTTP failures are logged and treated the same as "absent".
        public static List<string> ReadFromS3(string ownerID, string channelName)
        {
            if (string.IsNullOrEmpty(ownerID) || string.IsNullOrEmpty(channelName))
            {
                return null;
            }
            try
            {
                // The channel name is escaped because it goes into a URL; the ticks query makes
                // each request URL distinct, so a cache keyed on the URL cannot answer with an
                // earlier copy.
                string url = S3.S3URL.GetBucketRootURL(BucketName) + ownerID + "/channels/" + Uri.EscapeDataString(channelName) + "/" + FileName + "?ticks=" + DateTime.Now.Ticks.ToString();
                var request = WebRequest.Create(url) as HttpWebRequest;
                // 15000 ms is 15 seconds; a timeout arrives as a WebException and ends up logged
                // and returned as null.
                request.Timeout = 15000;
                using (var response = request.GetResponse() as HttpWebResponse)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return Parse(reader.ReadToEnd());
                }
            }
            catch (WebException ex)
            {
                // A 404 is the normal case of an order never uploaded, so it returns null without
                // logging; other HTTP failures are logged before the same null.
                var response = ex.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
                Log("S3 read failed for " + channelName + ": " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                Log("S3 read failed for " + channelName + ": " + ex.Message);
                return null;
            }
        }

        public static List<string> ReadFromDisk(string channelDirectory)
        {
            if (string.IsNullOrEmpty(channelDirectory))
            {
                return null;
            }
            try
            {
                string path = Path.Combine(channelDirectory, FileName);
                // A missing file is the ordinary "no custom order" case and is not logged.
                if (!File.Exists(path))
                {
                    return null;
                }
                return Parse(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                Log("local read failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Only P elements directly under a PackageOrder root count, and the LastModified attribute
        /// is ignored. LoadXml throws on malformed text, which each caller's catch turns into null.
        /// </summary>
        private static List<string> Parse(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            var document = new XmlDocument();
            document.LoadXml(xml);
            var list = new List<string>();
            foreach (XmlNode node in document.SelectNodes("/PackageOrder/P"))
            {
                string id = node.InnerText;
                if (!string.IsNullOrEmpty(id))
                {
                    list.Add(id);
                }
            }
            // An order with no usable IDs is reported as null, just like a missing file, so
            // callers need only one check.
            return list.Count > 0 ? list : null;
        }

        private static string Serialize(IEnumerable<string> packageIDs)
        {
            var builder = new StringBuilder();
            builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            builder.Append("<PackageOrder LastModified=\"");
            // UTC in round-trip "o" format; the stamp is written but Parse never reads it.
            builder.Append(DateTime.UtcNow.ToString("o"));
            builder.Append("\">");
            foreach (string id in packageIDs)
            {
                // Empty IDs are dropped here; Parse would skip them on reading anyway.
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }
                builder.Append("<P>");
                builder.Append(SecurityElementEscape(id));
                builder.Append("</P>");
            }
            builder.Append("</PackageOrder>");
            return builder.ToString();
        }

        /// <summary>
        /// Only the characters that matter inside element text are escaped. The ampersand must be
        /// replaced first, or the &amp; produced for "&lt;" would itself become "&amp;amp;lt;".
        /// </summary>
        private static string SecurityElementEscape(string value)
        {
            return value
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
        }

        // Saves the order beside the channel's local files.
        public static bool SaveToDisk(string channelDirectory, IEnumerable<string> packageIDs)
        {
            try
            {
                if (string.IsNullOrEmpty(channelDirectory))
                {
                    return false;
                }
                // CreateDirectory also creates missing parent folders; WriteAllText replaces any
                // earlier file completely.
                if (!Directory.Exists(channelDirectory))
                {
                    Directory.CreateDirectory(channelDirectory);
                }
                File.WriteAllText(Path.Combine(channelDirectory, FileName), Serialize(packageIDs));
                return true;
            }
            catch (Exception ex)
            {
                Log("local write failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// packageIDs is serialized on the calling thread before this returns, and the upload runs
        /// on a background thread that does not keep the process alive. onError, when used, runs on
        /// that thread.
        /// </summary>
        public static void PushToS3Async(string ownerID, string channelName, IEnumerable<string> packageIDs, Action<string> onError = null)
        {
            if (string.IsNullOrEmpty(ownerID) || string.IsNullOrEmpty(channelName))
            {
                onError?.Invoke("cannot save order - channel owner is unknown");
                return;
            }
            lock (m_PushLock)
            {
                // Example: A1 is saved and starts uploading, then B is saved and becomes pending.
                // Then A2 is saved, so B moves to the queue and A2 becomes pending. Two saves for
                // the same channel simply replace each other.
                if (m_PendingXml != null && (m_PendingOwnerID != ownerID || m_PendingChannelName != channelName))
                {
                    m_PendingQueue.Enqueue(new[] { m_PendingOwnerID, m_PendingChannelName, m_PendingXml });
                }
                m_PendingXml = Serialize(packageIDs);
                m_PendingOwnerID = ownerID;
                m_PendingChannelName = channelName;
                // The running loop will pick up the new pending value, so no thread is started and
                // the onError passed to this call goes unused.
                if (m_PushInFlight)
                {
                    return;
                }
                m_PushInFlight = true;
            }
            var thread = new Thread(() =>
            {
                PushLoop(onError);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static void PushLoop(Action<string> onError)
        {
            while (true)
            {
                string xml;
                string pendingOwnerID;
                string pendingChannelName;
                lock (m_PushLock)
                {
                    // The check and the reset of m_PushInFlight happen under the same lock that
                    // PushToS3Async uses. A save arriving as the loop ends is therefore either
                    // taken here or starts a new thread.
                    if (m_PendingXml == null && m_PendingQueue.Count == 0)
                    {
                        m_PushInFlight = false;
                        break;
                    }
                    // Queued entries are older than the current pending one, so they go first; in
                    // the example above B is uploaded before A2.
                    if (m_PendingQueue.Count > 0)
                    {
                        string[] queued = m_PendingQueue.Dequeue();
                        pendingOwnerID = queued[0];
                        pendingChannelName = queued[1];
                        xml = queued[2];
                    }
                    else
                    {
                        xml = m_PendingXml;
                        pendingOwnerID = m_PendingOwnerID;
                        pendingChannelName = m_PendingChannelName;
                        // Clearing the field means a save made during the upload becomes a new
                        // pending value instead of being lost in one already taken.
                        m_PendingXml = null;
                    }
                }
                // Put runs outside the lock, so saves made during a slow upload are not blocked.
                string error = Put(pendingOwnerID, pendingChannelName, xml);
                if (error != null)
                {
                    // After a failure the loop stops, but queued and pending entries stay. The
                    // next PushToS3Async call starts a loop that drains them, queue first.
                    lock (m_PushLock)
                    {
                        m_PushInFlight = false;
                    }
                    Log("S3 push failed for " + pendingChannelName + ": " + error);
                    onError?.Invoke(error);
                    return;
                }
                Log("pushed order for " + pendingChannelName);
            }
        }

        // Uploads the order to S3 with a public-read ACL; returns null on success,
        // otherwise the error message.
        private static string Put(string ownerID, string channelName, string xml)
        {
            // Without credentials every upload ends here with a message and nothing is sent.
            string accessKey = SSCredentials.AWSS3AccessKey;
            string secret = SSCredentials.AWSS3Key;
            if (string.IsNullOrEmpty(accessKey) || string.IsNullOrEmpty(secret))
            {
                return "AWS credentials not available";
            }
            try
            {
                var configuration = new Amazon.S3.AmazonS3Config
                {
                    RegionEndpoint = Amazon.RegionEndpoint.USEast1
                };
                S3.S3Bucket.UseServiceUrl(configuration);
                using (var client = new Amazon.S3.AmazonS3Client(accessKey, secret, configuration))
                {
                    var request = new Amazon.S3.Model.PutObjectRequest
                    {
                        BucketName = BucketName,
                        Key = S3Key(ownerID, channelName),
                        ContentBody = xml,
                        ContentType = "text/xml",
                        CannedACL = Amazon.S3.S3CannedACL.PublicRead
                    };
                    // Blocks the background thread until the upload ends; GetResult rethrows the
                    // SDK's own exception, whose message becomes the returned error.
                    client.PutObjectAsync(request).GetAwaiter().GetResult();
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        // Items not in the order yet come first, sorted newest first by `fallbackKey`;
        // the items listed in the order follow, by their position in it.
        // Returns `items` unchanged when there is no order, otherwise a new list.
        public static List<T> Apply<T>(List<T> items, List<string> order, Func<T, string> idSelector, Func<T, DateTime> fallbackKey)
        {
            if (items == null || order == null || order.Count == 0)
            {
                return items;
            }
            var position = new Dictionary<string, int>();
            for (int index = 0; index < order.Count; index++)
            {
                // Only the first index of each ID is kept, so a repeated ID in the order does not
                // move its item later.
                if (!string.IsNullOrEmpty(order[index]) && !position.ContainsKey(order[index]))
                {
                    position[order[index]] = index;
                }
            }
            var ordered = new List<T>();
            var fallback = new List<T>();
            // Items whose selector gives null, or an ID absent from the order, go to the fallback
            // group.
            foreach (T item in items)
            {
                string id = idSelector(item);
                if (id != null && position.ContainsKey(id))
                {
                    ordered.Add(item);
                }
                else
                {
                    fallback.Add(item);
                }
            }
            // The position lookups cannot miss, because only items with a mapped ID were put in
            // ordered.
            ordered.Sort((a, b) => position[idSelector(a)].CompareTo(position[idSelector(b)]));
            // Comparing b against a reverses the usual order, giving the newest first.
            fallback.Sort((a, b) => fallbackKey(b).CompareTo(fallbackKey(a)));
            // Example: order ["b","a","b"] gives b=0 and a=1. Items a, c (key 5), b and d (key 9)
            // split into ordered [b,a] and fallback [d,c], so the result is d, c, b, a.
            fallback.AddRange(ordered);
            return fallback;
        }
    }
}
