/*
 * Parses a playlist XML document into header properties (ID, thread, subject, date, tag, sender,
 * recipients) and a list of SSPlayListItem entries, and exposes display helpers for the list. Both
 * constructors go through LoadPlayList. The package constructor sets PackagePath, and the reader
 * constructor sets BaseURL instead, and whichever is set decides how each item's path is resolved.
 * Failures are collected as text in Error and LoadPlayList returns false, so they are not thrown.
 * BaseBackgroundColor and FolderItemBackground derive a colour from the extension of the first
 * loaded item.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Xml;
using TelmeTo.ServiceReference;

namespace TelmeTo
{
    public class SSPlayListReader
    {
        public String PackagePath;
        public string ID { get; set; }
        public string ThreadID { get; set; }
        public string Subject { get; set; }
        public DateTime DateCreated { get; set; }
        public string Tag { get; set; }
        public List<TelmeToUser> Recipients { get; set; }

        /// <summary>
        /// Falls back to "?" when there is no owner or the owner's name is null or empty.
        /// </summary>
        public string OwnerName {get{if (Owner == null || string.IsNullOrEmpty(Owner.Name)){return "?";} return Owner.Name;} }
        public ImageSource OwnerAvatar { get {
                // Owner.ID is inserted into the URL as it is, with no escaping, and a null Owner
                // throws here.
                return new BitmapImage(new Uri("https://files.example/" + Owner.ID + "/userprofile/Avatar.jpg"));
            }
        }

        public string Error {get;set;}
       

        public TelmeToUser Owner = new TelmeToUser();

        public List<SSPlayListItem> PlayListItems = new List<SSPlayListItem>();
        private string BaseURL;

        public SSPlayListReader(String strPackagePath)
        {
            // The package folder must contain playlist.xml. XmlReader.Create throws from the
            // constructor if that file cannot be opened, and the reader is closed only after
            // loading.
            PackagePath = strPackagePath; //also the file path
            XmlReader reader = XmlReader.Create(strPackagePath + "\\" + "playlist.xml");
            LoadPlayList(reader);
            reader.Close();
        }
        /// <summary>
        /// Leaves PackagePath null, so items without their own URL resolve against BaseURL. The
        /// caller keeps ownership of the reader and must close it.
        /// </summary>
        public SSPlayListReader(string strBaseURL, XmlReader reader) {
            BaseURL = strBaseURL;
            LoadPlayList(reader);
        }
        public static string ReadFileIntoString(string strFileName)
        {
            // The true argument lets StreamReader detect the encoding from a byte order mark, and
            // the result is trimmed of surrounding whitespace.
            using (StreamReader sr = new StreamReader(strFileName, true))
            {
                String strContents = sr.ReadToEnd();
                sr.Close();
                return strContents.Trim();
            }
        }

        XDocument LoadXDocumentFromXMLReader(XmlReader reader) {
            try {
                return XDocument.Load(reader); //xml requires a head, just do raw text instead
            }
            catch (Exception) {
                // The fallback re-reads the file behind the reader's BaseURI as raw text, but only
                // when the reader is in the error state. Any other load failure returns null
                // without setting Error.
                try {
                    if (reader.ReadState == ReadState.Error) {
                        string strRawText = ReadFileIntoString(new Uri(reader.BaseURI).LocalPath.ToString()).Trim();
                        return XDocument.Parse(strRawText);
                    }
                    return null;
                }
                catch (Exception ex) {
                    Error = (ex.Message);
                    return null;
                }
            }
        }

        public bool LoadPlayList(XmlReader reader) {
            try {
                XDocument xdoc = LoadXDocumentFromXMLReader(reader);
                if (xdoc == null)
                    {
                    return false;
                }
                // Single throws when the document has zero or several PlayListItems elements, and
                // the outer catch turns that into a failed load.
                var header = (from element in xdoc.Descendants("PlayListItems")
                              select element).Single();
                // A missing ID, Subject, Tag or Sender element throws a NullReferenceException
                // here, and its message is appended to Error. Header fields after the missing one
                // stay unset, and Recipients stays null if the failure comes before it is created,
                // but the files are still loaded below.
                try {
                    ID = header.Element("ID").Value;
                    if (header.Element("ThreadID") == null) {
                        // A playlist without ThreadID starts its own thread, so ThreadID equals
                        // ID.
                        ThreadID = ID;
                    }
                    else {
                        ThreadID = header.Element("ThreadID").Value;
                    }
                    Subject = header.Element("Subject").Value;
                    DateTime dt;
                    if (header.Element("DateCreated") != null) {
                        // A DateCreated that does not parse leaves the property at its default
                        // value.
                        if (DateTime.TryParse(header.Element("DateCreated").Value, out dt)) {
                            DateCreated = dt;
                        }
                    }

                    Tag = header.Element("Tag").Value;
                    Owner.ID = header.Element("SenderID").Value;
                    Owner.Name = header.Element("SenderName").Value;
                    Owner.EmailAddress = header.Element("SenderEmail").Value;

                    Recipients = new List<TelmeToUser>();
                    // Descendants matches Recipients and Recipient elements at any depth, not only
                    // direct children.
                    foreach (var recipient2List in header.Descendants("Recipients")) {
                        foreach (var rec in recipient2List.Descendants("Recipient")) {
                            TelmeToUser rec2 = new TelmeToUser();
                            if (rec.Element("ID") != null) {
                                rec2.ID = rec.Element("ID").Value;
                            }
                            if (rec.Element("EmailAddress") != null) {
                                rec2.EmailAddress = rec.Element("EmailAddress").Value;
                            }
                            if (rec.Element("Name") != null) {
                                rec2.Name = rec.Element("Name").Value;
                            }
                         
                            // The avatar URL is built even when the recipient has no ID, which
                            // leaves an empty path segment.
                            rec2.Avatar = "https://files.example/" + rec2.ID + "/userprofile/Avatar.jpg";
                            Recipients.Add(rec2);
                        }
                    }
                }
                catch (Exception ex) {
                    this.Error += ex.Message;
                }
                // File elements are collected from the whole document, not only from under the
                // header.
                var items = from file in xdoc.Descendants("File")
                            select file;

                foreach (var item in items) {
                    SSPlayListItem mediafile = new SSPlayListItem();
                    if (item.Element("URL") != null)
                        mediafile.URL = item.Element("URL").Value;
                    if (item.Element("Description") != null)
                        mediafile.Description = item.Element("Description").Value;
                    if (item.Element("Name") != null)
                        mediafile.FileName = item.Element("Name").Value;

                    if (item.Element("DownloadURL") != null)
                        mediafile.DownloadURL = item.Element("DownloadURL").Value;

                    if (item.Element("ThumbnailURL") != null)
                        mediafile.ThumbnailURL = item.Element("ThumbnailURL").Value;

                    if (item.Element("HtmlFilePath") != null)
                        mediafile.HtmlFilePath = item.Element("HtmlFilePath").Value;

                    if (item.Element("PdfFilePath") != null)
                        mediafile.PdfFilePath = item.Element("PdfFilePath").Value;

                    if (item.Element("Info") != null)
                        mediafile.Info = item.Element("Info").Value;

                    String strFullpath;
                    //play the filename if package, or localname if URL based
                    if (this.PackagePath != null) {
                        // For PackagePath "C:\pkg" and Name "clip.mp4", this gives
                        // "C:\pkg\clip.mp4". A name such as "..\x.mp4" resolves outside the folder
                        // and the item is skipped.
                        strFullpath = PackagePath + "\\" + mediafile.FileName;
                        if (!IsInsideFolder(PackagePath, strFullpath)) {
                            continue;
                        }
                    }
                    else if (string.IsNullOrEmpty(mediafile.URL)) {
                        // BaseURL and the file name are joined with no separator, so BaseURL must
                        // already end with one.
                        strFullpath = BaseURL + mediafile.FileName;
                    }
                    else {
                        strFullpath = mediafile.URL;
                    }

                    // Takes the last four characters, so "clip.mp4" gives ".mp4" but "a.jpeg"
                    // gives "jpeg". A path shorter than four characters throws here, and the outer
                    // catch turns that into a failed load.
                    mediafile.FileType = strFullpath.Substring(strFullpath.Length - 4).ToLower();

                    // An explicit FileType element overrides the value guessed from the path.
                    if (item.Element("FileType") != null)
                        mediafile.FileType = item.Element("FileType").Value;

                    // A thumbnail entry is skipped with continue, so items after it are still loaded.
                    if (mediafile.FileName != null && (mediafile.FileName.EndsWith("_thumbnail.jpg"))) {
                        continue;
                    }
                    else {

                        if (PackagePath != null) {//try local
                            // In package mode FileName is replaced by the full local path, and
                            // Size stays 0 when the element is missing or not a number.
                            mediafile.FileName = strFullpath;
                            int intSize = 0;
                            if (item.Element("Size") != null)
                                int.TryParse(item.Element("Size").Value, out intSize);
                            mediafile.Size = intSize;
                        }
                        else if (mediafile.URL != null && mediafile.URL.Contains("youtube.com")) {
                            mediafile.FileType = "youtube";
                        }
                        else {
                            mediafile.URL = strFullpath;
                        }
                        PlayListItems.Add(mediafile);
                    }
                }
            }
            catch (Exception e)
            {
                // Assignment replaces any header messages already in Error. Items added before the
                // failure stay in PlayListItems.
                this.Error = "Invalid playlist format:" + e.Message;
                return false;
            }
        return true;
    }

        //display background color for top thumbnail items
        public Color BaseBackgroundColor {
            get {
                // An empty playlist is shown as purple.
                if (this.ItemCount == 0) {
                    return Colors.Purple;
                }
                // Path.GetExtension returns "" for a name without an extension, which falls to
                // default. A null FileName returns null, which is treated as "" and also falls to default.
                switch ((Path.GetExtension(this.PlayListItems[0].FileName) ?? "").ToLower()) {
                    case ".mp4":
                    case ".mpg":
                    case ".wmv":
                    case ".avi":
                    case ".mov":

                    case ".mts":
                    case ".mkv":
                    case ".flv":
                    case ".m4v":
                    case ".mpeg":
                    case ".webm":
                    case ".dvr-ms":
                        return Colors.Blue;

                    case ".mp3":
                    case ".wma":
                    case ".m4a":
                    case ".wav":
                    case ".aac":
                    case ".ogg":
                    case ".flac":
                        return Colors.Red;



                    case ".jpg":
                    case ".bmp":
                    case ".svg":
                    case ".gif":
                    case ".png":
                    case ".webp":
                    case ".jpeg":
                        return Colors.Green;

                    default:
                        return Colors.Gray;

                }
            }
        }
        public System.Windows.Media.Brush FolderItemBackground {
            get {

                // Builds a vertical gradient that runs black, then the item colour at the middle,
                // then black again at the bottom.
                LinearGradientBrush b = new LinearGradientBrush();
                b.StartPoint = new System.Windows.Point(0.5, 0.0);
                b.EndPoint = new System.Windows.Point(0.5, 1);
                GradientStop x = new GradientStop();
                x.Offset = 0;
                x.Color = Colors.Black;
                b.GradientStops.Add(x);

                GradientStop g = new GradientStop();
                g.Offset = 0.5;
                g.Color = BaseBackgroundColor;
                b.GradientStops.Add(g);


                GradientStop g2 = new GradientStop();
                g2.Offset = 1;
                g2.Color = Colors.Black;
                b.GradientStops.Add(g2);
                return b;
            }
        }

        public int ItemCount {
            get {
                return this.PlayListItems.Count;
            }
        }

        public SSPlayListItem GetItem(int nIndex)
        {
            // An index outside 0 to ItemCount - 1 throws ArgumentOutOfRangeException.
            return PlayListItems[nIndex];
        }

        private static bool IsInsideFolder(string strBaseFolder, string strPath)
        {
            try {
                // The base path is normalized to end with exactly one separator, so "C:\pkg" does
                // not accept "C:\pkg2\file". The comparison ignores case, and any path error
                // counts as outside.
                string strBase = Path.GetFullPath(string.IsNullOrEmpty(strBaseFolder) ? "." : strBaseFolder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string strFull = Path.GetFullPath(strPath);
                return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception) {
                return false;
            }
        }
    }


}
