using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Visited pages are stored in &lt;dir&gt;/Browser/History/browserhistory.xml, and the list is
    /// capped at MaxHistoryEntries.
    /// </summary>
    public class BrowserHistory
    {
        // Maximum number of history entries to retain. When the history exceeds this
        // count, the oldest entries are removed automatically.
        public const int MaxHistoryEntries = 5000;

        object lockobject = new object();
        public ObservableCollection<WebPageData> History = new ObservableCollection<WebPageData>();
        /// <summary>
        /// This is static like the other data paths, so the last SetDataPath call wins for every
        /// instance.
        /// </summary>
        public static string HistoryDataPath;

        public BrowserHistory(string datapath)
        {
            SetDataPath(datapath);
            Load();
        }

        public void SetDataPath(string dir)
        {
            // create directories if they do not exist
            var mitarenBrowserDir = Path.Combine(dir, "Browser");
            if (!Directory.Exists(mitarenBrowserDir))
            {
                Directory.CreateDirectory(mitarenBrowserDir);
            }

            var datapath = Path.Combine(mitarenBrowserDir, "History");
            if (!Directory.Exists(datapath))
            {
                Directory.CreateDirectory(datapath);
            }
            HistoryDataPath = datapath;
        }

        public void Save()
        {
            try
            {
                lock (lockobject)
                {
                    FileStream fileOut = new FileStream(XMLFilePath, FileMode.Create);
                    DataContractSerializer dcoserializer = new DataContractSerializer(typeof(ObservableCollection<WebPageData>));
                    dcoserializer.WriteObject(fileOut, History);
                    fileOut.Close();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public string XMLFilePath
        {
            get
            {
                return System.IO.Path.Combine(HistoryDataPath, "browserhistory.xml");
            }
        }
        
        /// <summary>
        /// File.Delete does not throw for a missing file but does for a locked one, and then
        /// History is left untouched. Nothing is written afterwards, so the file stays absent until
        /// the next Save.
        /// </summary>
        public void ClearHistory()
        {
            System.IO.File.Delete(XMLFilePath);
            History.Clear();
        }
        
        /// <summary>
        /// The file is written only when something was actually removed.
        /// </summary>
        public void RemoveFromHistory(WebPageData pageData)
        {
            if (pageData != null && History.Contains(pageData))
            {
                History.Remove(pageData);
                Save();
            }
        }

        public void Load()
        {
            // if there is no file, return
            if (!File.Exists(XMLFilePath))
            {
                return;
            }
            lock (lockobject)
            {
                DataContractSerializer dcoSerializer2 = new DataContractSerializer(typeof(ObservableCollection<WebPageData>));
                FileStream fileIn = new FileStream(XMLFilePath, FileMode.Open);
                try
                {
                    // Content of another type yields null here, and the check below treats that
                    // like a failed read.
                    object readObject = dcoSerializer2.ReadObject(fileIn);

                    // read into memory
                    History = readObject as ObservableCollection<WebPageData>;

                }
                catch (System.Exception)
                {
                    // After a failed read, History keeps its previous value, which on first load
                    // is the empty collection from the field initializer.
                    Beep();
                }
                finally
                {
                    fileIn.Close();
                }
                
                // If loading failed or returned null/empty, remove the corrupted file
                // so the browser can start with a fresh empty history.
                if (History == null || History.Count == 0)
                {
                    // Delete corrupted file to prevent future load failures
                    try
                    {  
                        System.IO.File.Delete(XMLFilePath);
                    }
                    catch { } // If deletion fails, we'll try again on next load
                }
            
            }
            // Trimming happens after the lock and only in memory; the file keeps the extra entries
            // until the next Save.
            TrimHistory();
        }

        /// <summary>
        /// Trims the history to MaxHistoryEntries by removing the oldest entries (by LastVisit).
        /// </summary>
        public void TrimHistory()
        {
            // Example: with 5003 entries, the three with the earliest LastVisit are removed.
            // OrderBy is stable, so ties go in collection order.
            if (History == null || History.Count <= MaxHistoryEntries) return;
            // ToList fixes the set to remove before the collection is modified.
            var toRemove = History.OrderBy(h => h.LastVisit).Take(History.Count - MaxHistoryEntries).ToList();
            foreach (var item in toRemove)
                History.Remove(item);
        }

        void Beep()
        {
            System.Console.Beep();
        }
      
        /// <summary>
        /// Matching uses SameUrl only, unlike favorites, which also compare the title. A new entry
        /// is appended, and a trim may follow.
        /// </summary>
        public WebPageData AddOrUpdateEntry(string url, string title)
        {
            if (string.IsNullOrEmpty(url))
            {
                MitarenBrowserLog.LogEntry("BrowserHistory.AddOrUpdateEntry: Rejected empty URL (title=" + title + ")");
                return null;
            }

            // Don't bookmark meaningless blank pages
            if (url == "about:blank" || title == "about:blank")
            {
                return null;
            }

            // Don't bookmark base64-encoded internal HTML (viewer pages, signin templates, etc.)
            if (url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                // The logged URL is cut to at most 80 characters, so long data: payloads do not
                // flood the log.
                MitarenBrowserLog.LogEntry("BrowserHistory.AddOrUpdateEntry: Rejected data: URL (title=" + title + ", url=" + url.Substring(0, Math.Min(80, url.Length)) + "...)");
                return null;
            }

            // Don't bookmark frozen snapshot URLs (mitaren:// scheme) — these are internal browser pages
            if (url.StartsWith("mitaren://", StringComparison.OrdinalIgnoreCase))
            {
                return null; 
            }

            WebPageData userData = new WebPageData(url);
            // get a webpage with the same url
            var existingUserData = History.Where(u => u.SameUrl(url)).FirstOrDefault();
            if (existingUserData == null)
            {
                History.Add(userData);
                TrimHistory();
            }
            else
            {
                userData = existingUserData;
            }
            if (!string.IsNullOrEmpty(title))
            {
                userData.Title = title;
            }
            userData.NewVisit();
            return userData;
        }

        /// <summary>
        /// The filters are the same as the string overload except for the title check. Title,
        /// Subject and Description are overwritten even when empty, and only updateVisits decides
        /// whether this counts as a visit.
        /// </summary>
        public WebPageData AddOrUpdateEntry(WebPageData pageData, bool updateVisits)
        {
            if (string.IsNullOrEmpty(pageData?.Url))
            {
                MitarenBrowserLog.LogEntry("BrowserHistory.AddOrUpdateEntry(WebPageData): Rejected empty URL (title=" + pageData?.Title + ")");
                return null;
            }

            // don't bookmark about:blank page (many webpages call that url as a redirect)
            if (pageData.Url == "about:blank")
            {
                return null;
            }

            // Don't bookmark base64-encoded internal HTML (viewer pages, signin templates, etc.)
            if (pageData.Url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                MitarenBrowserLog.LogEntry("BrowserHistory.AddOrUpdateEntry(WebPageData): Rejected data: URL (title=" + pageData.Title + ", url=" + pageData.Url.Substring(0, Math.Min(80, pageData.Url.Length)) + "...)");
                return null;
            }

            // Don't bookmark frozen snapshot URLs (mitaren:// scheme) — these are internal browser pages
            if (pageData.Url.StartsWith("mitaren://", StringComparison.OrdinalIgnoreCase))
            {
                return null; 
            }

            WebPageData userData = new WebPageData(pageData.Url);
            // get a webpage with the same url
            var existingUserData = History.Where(u => u.SameUrl(pageData.Url)).FirstOrDefault();
            if (existingUserData == null)
            {
                History.Add(userData);
                TrimHistory();
            }
            else
            {
                userData = existingUserData;
            }
            userData.Title = pageData.Title;
            userData.Subject = pageData.Subject;
            userData.Description = pageData.Description;
            // Prefer a cached thumbnail (user screenshot) over a server-extracted meta thumbnail.
            // If the page data has a thumbnail that isn't a placeholder, save it.
            string newThumb = pageData.Thumbnail;
            // Priority is Thumbnail unless it is the placeholder, then ThumbnailUrl. If both are
            // empty, the stored value stays.
            if (!string.IsNullOrEmpty(newThumb) && newThumb != WebPageData.defaultThumbnail)
            {
                userData.ThumbnailUrl = newThumb;
            }
            else if (!string.IsNullOrEmpty(pageData.ThumbnailUrl))
            {
                // Even if pageData.Thumbnail is a placeholder, the actual ThumbnailUrl may be valid
                userData.ThumbnailUrl = pageData.ThumbnailUrl;
            }
            if (updateVisits)
            {
                userData.NewVisit();
            }
            return userData;
        }
        
        /// <summary>
        /// The local path comes from WebPageData for this url. A file created less than an hour ago
        /// is kept, and all errors are ignored.
        /// </summary>
        public void DownloadThumbnail(string url, string thumbnail)
        {
            // WebPageData could have already been written and have a thumbnail. Get path to see if thumbnail is already downloaded
            try
            {
                // get local file path for thumbnail
                WebPageData wpd = new WebPageData(url);
                string fileName = wpd.ThumbnailPath;             

                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists)
                {
                    var difference = DateTime.Now - fileInfo.CreationTime;
                    if (difference.TotalHours < 1)
                    {
                        return;
                    }
                }
                using (WebClient webClient = new WebClient())
                {
                    // Download image
                    Uri uri = new Uri(thumbnail);                 
                    webClient.DownloadFile(uri, fileName);                   
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
