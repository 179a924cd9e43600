/*
 * Holds the favorites list in memory and persists it as favorites.xml under
 * <dir>/Browser/Favorites with DataContractSerializer. SetDataPath fills the static FavoritesPath,
 * and XMLFilePath is rebuilt from it on every access, so Load and Save use the folder most
 * recently set by any instance. Load orders entries by newest LastVisit and deletes a file it
 * cannot read. The add, update and delete methods change only the in-memory collection, and
 * nothing reaches disk until Save is called. DownloadThumbnail fetches a page's thumbnail image to
 * the local path WebPageData gives for that URL.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Web;
using System.Windows.Controls;

namespace EllaFen
{
    public class BrowserFavorites
    {
        /// <summary>
        /// Static and shared by every instance; it must be set before XMLFilePath is read.
        /// </summary>
        public static string FavoritesPath;
        
        object lockobject = new object();
        public ObservableCollection<WebPageData> Favorites = new ObservableCollection<WebPageData>();

        public BrowserFavorites(string datapath) 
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

            var datapath = Path.Combine(mitarenBrowserDir, "Favorites");
            if (!Directory.Exists(datapath))
            {
                Directory.CreateDirectory(datapath);
            }
            FavoritesPath = datapath;
        }

        public void Save()
        {
            lock (lockobject)
            {  
                try
                {
                    // FileMode.Create truncates any existing file, so the whole list is rewritten
                    // on each call; errors are ignored.
                    using (FileStream fileOut = new FileStream(XMLFilePath, FileMode.Create))
                    {
                        DataContractSerializer dcoserializer = new DataContractSerializer(typeof(ObservableCollection<WebPageData>));

                        dcoserializer.WriteObject(fileOut, Favorites);
                    }
                }
                catch (System.Exception)
                {
                    return;
                }
            }
        }

        public string XMLFilePath
        {
            get
            {
                return System.IO.Path.Combine(FavoritesPath, "favorites.xml");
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
                    ObservableCollection<WebPageData> readObject = dcoSerializer2.ReadObject(fileIn) as ObservableCollection<WebPageData>;
                    if (readObject != null)
                    {
                        // Sorting here gives the newest-first order that the WebPageData overload
                        // of AddOrUpdateEntry keeps by inserting at index 0.
                        var list = readObject.OrderByDescending(w => w.LastVisit).ToList();
                        Favorites = new ObservableCollection<WebPageData>(list);
                    }
                    else
                    {
                        Favorites = readObject;
                    }
                    fileIn.Close();
                }
                catch (System.Exception)
                {
                    fileIn.Close();
                    // The unreadable file is removed so the next Load does not fail the same way.
                    // Favorites keeps whatever it held before, which is empty right after
                    // construction.
                    System.IO.File.Delete(XMLFilePath);
                }
            }
        }

        public WebPageData AddOrUpdateEntry(string url, string title) 
        {
            // don't bookmark about:blank page (many webpages call that url as a redirect)
            if (url == "about:blank" ||
                title == "about:blank" ||
                url == "mitaren:home" ||
                url == "mitaren:home" ||
                url == "home"
                )
            {
                return null;
            }

            // A fresh entry is built up front and is simply dropped when a matching page already
            // exists.
            WebPageData userData = new WebPageData(url);
            // get a webpage with the same url and title
            var existingUserData = Favorites.Where(u => u.SamePage(url, title)).FirstOrDefault();
            // A match needs SamePage with both url and title. A new entry is appended at the end,
            // unlike the other overload, which inserts at the front.
            if (existingUserData == null)
            {
                Favorites.Add(userData);
            }
            else
            {
                userData = existingUserData;
            }
            // An empty title leaves the existing title untouched.
            if (!string.IsNullOrEmpty(title))
            {
                userData.Title = title;
            }
            userData.NewVisit();
            return userData;
        }

        public WebPageData AddOrUpdateEntry(WebPageData pageData, bool updateVisits) 
        {

            // don't bookmark about:blank page (many webpages call that url as a redirect)
            if (pageData.Url == "about:blank" ||
                pageData.Url == "mitaren:home" ||
                pageData.Url == "mitaren:home" ||
                pageData.Url == "home"
                )
            {
                return null;
            }

            WebPageData userData = new WebPageData(pageData.Url);
            // get a webpage with the same url and title
            var existingUserData = Favorites.Where(u => u.SamePage(pageData.Url, pageData.Title)).FirstOrDefault();
            if (existingUserData == null)
            {
                // Whether new or matched, the entry gets LastVisit set to now and ends up at index
                // 0, so the list stays newest-first without a re-sort.
                userData.LastVisit = DateTime.Now;
                Favorites.Insert(0, userData);
            }
            else
            {
                userData = existingUserData;
                userData.LastVisit = DateTime.Now;
                Favorites.Remove(existingUserData);
                Favorites.Insert(0, userData);
            }
            // These fields are copied unconditionally, so null or empty values in pageData
            // overwrite what the entry held.
            userData.Title = pageData.Title;
            userData.Subject = pageData.Subject;                                
            userData.Description = pageData.Description;
            userData.ThumbnailUrl = pageData.ThumbnailUrl;
            userData.DirectoryThumbnail = pageData.DirectoryThumbnail;
            userData.Ico = pageData.Ico;
            return userData;
        }

        public void DeleteEntry(WebPageData pageData)
        {
            // The entry is found by url and title, not by reference. When nothing matches, Remove
            // receives null and the list is unchanged.
            var existingEntry = Favorites.Where(u => u.SamePage(pageData.Url, pageData.Title)).FirstOrDefault();
            Favorites.Remove(existingEntry);
        }

        public void DownloadThumbnail(string url, string thumbnail)
        {
            // WebPageData could have already been written and have a thumbnail. Get path to see if thumbnail is already downloaded
            try
            {
                // get local file path for thumbnail
                WebPageData wpd = new WebPageData(url);
                string fileName = wpd.ThumbnailPath;

                FileInfo fileInfo = new FileInfo(fileName);
                // Example: if the file was created 40 minutes ago, it is kept and the download is
                // skipped; if it was created 90 minutes ago, it is downloaded again to the same
                // path.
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
                    // An invalid thumbnail URI or a failed download throws, and the catch below
                    // ignores it.
                    webClient.DownloadFile(uri, fileName);
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
