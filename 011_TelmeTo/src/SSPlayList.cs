/*
 * Holds an ordered list of media items with sender, recipient, share-option and theme details, and
 * turns that list into a package directory that can be shipped. The list round-trips through XML:
 * LoadPlaylistFromFile rebuilds it from playlist.xml, and CreatePlayListXML writes either
 * draft.xml or playlist.xml from the same fields. Most edits (adding items, recipients, channels
 * or share options) save a draft right away. ConvertFiles copies, resizes, merges or converts each
 * item into PackageDirectory, then polls each item's Converting flag until background conversions
 * clear it or an hour passes. The remaining members derive display values (thumbnail name, colors,
 * a count narrative) and write an HTML data sheet from the same state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Threading;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using YoutubeExtractor;
using TelmeTo.ServiceReference;
using FFMpegUtils;

namespace TelmeTo
{
    /// <summary>
    /// Each instance owns its PlayListItems list, its Thumbnails list and the files it writes under
    /// PackageDirectory; Error keeps the message of the last failure and is not cleared on success.
    /// </summary>
    public class SSPlayList
    {
        /// <summary>
        /// Written only through the PackageDirectory setter, so once set it always ends in a
        /// backslash.
        /// </summary>
        string m_strPackageDirectory = null;

        /// <summary>
        /// Handed to the photo/audio merger, the video converter and the thumbnail generator, so it
        /// must be set before ConvertFiles or GenerateThumbnail is called.
        /// </summary>
        public string FFMpegEXEPath;
        public string OwnerID;
        public string OwnerName;
        public string OwnerEmail;
        /// <summary>
        /// Written to the XML only when not null; an empty string still produces an empty ThreadID
        /// element.
        /// </summary>
        public string ThreadID;
        /// <summary>
        /// These defaults stay in place when a loaded file has no ThemeMode or ThemeAccentColor
        /// element, and are written back only when non-empty.
        /// </summary>
        public string ThemeMode = "dark";
        public string ThemeAccentColor = "#183466";

        public string PackageDirectory
        {
            get { return m_strPackageDirectory; }
            // File names are appended by plain concatenation (PackageDirectory + name), so the
            // setter forces a trailing separator: "C:\pkg" becomes "C:\pkg\".
            // Substring(value.Length - 1) needs at least one character, so a null or empty value
            // throws here.
            set {
                if (value.Substring(value.Length - 1) != "\\")
                    value += "\\";
                m_strPackageDirectory = value;
            }
        }

        public string TemplatesDirectory { get; set; }
        public string ID { get; set; }
        /// <summary>
        /// Set by loading, saving, converting and data-sheet generation on failure; callers read it
        /// after a false or error result.
        /// </summary>
        public string Error { get; set; }
        /// <summary>
        /// An item counts as present if any one of Source, FilePath or DownloadURL matches an
        /// existing item exactly (case-sensitive). Empty fields on the candidate are ignored, so an
        /// item with all three empty never matches and is always treated as new.
        /// </summary>
        public bool DoesItemExistInPlayList(SSPlayListItem item)
        {
            foreach (SSPlayListItem myItem in PlayListItems)
            {
                // Source is based upon strDownloadListFile
                if (!string.IsNullOrEmpty(item.Source) && myItem.Source == item.Source)
                    return true;
                if (!string.IsNullOrEmpty(item.FilePath) && myItem.FilePath == item.FilePath)
                    return true;
                if (!string.IsNullOrEmpty(item.DownloadURL) && myItem.DownloadURL == item.DownloadURL)
                    return true;
            }
            return false;
        }

        public int GetPlayListFileCount()
        {
            // Same as PlayListItems.Count; a null list would throw here.
            return PlayListItems.Count;
        }

        public void ReplacePlayListItemsWithSortedOnes(List<SSPlayListItem> SortedPlayListItems)
        {
            // The old list instance is emptied before the reference is swapped, so any other
            // holder of that instance sees it empty afterwards.
            PlayListItems.Clear();
            PlayListItems = SortedPlayListItems;
        }

        /// <summary>
        /// Signature of ConvertFilesFinishedEvent, which carries an error string.
        /// </summary>
        public delegate void ConvertFilesFinished(string strError);
        /// <summary>
        /// Returns null only when the file does not exist. An empty file or any exception (bad XML,
        /// missing root) returns a bare playlist whose Error holds the message and whose
        /// PackageDirectory is null, so callers must check Error before using the result.
        /// </summary>
        public static SSPlayList LoadPlaylistFromFile(string strPlaylistFile)
        {
            try
            {
                FileInfo fi = new FileInfo(strPlaylistFile);
                if (!fi.Exists)
                    return null;
                // --- Workaround for bug: Remove trailing newline from playlist.xml ---
                string xmlContent = SSFile.LoadFileIntoString(strPlaylistFile);
                if (string.IsNullOrEmpty(xmlContent))
                {
                    var errPl = new SSPlayList();
                    errPl.Error = "strPlaylistFile is empty";
                    return errPl;
                }

                // A file with leading or trailing whitespace is parsed from the trimmed text and
                // then rewritten on disk, so loading can change the file even though nothing else
                // is edited.
                bool cleaned = false;
                string trimmed = xmlContent.Trim();
                if (trimmed != xmlContent)
                {
                    cleaned = true;
                }

                System.Xml.XmlDocument doc = new XmlDocument();
                // LoadXml throws on malformed markup; the outer catch turns that into an
                // Error-carrying playlist.
                doc.LoadXml(trimmed);

                // If cleaned, save the trimmed XML back to disk
                if (cleaned)
                {
                    // Rewritten through XmlDocument.Save, which re-serializes the whole document,
                    // not just the trimmed edges.
                    doc.Save(strPlaylistFile);
                }
                // --- End workaround ---
                SSNode objPlaylist = new SSNode(doc.ChildNodes[1]);
                // The private constructor passes the loaded file's folder through the
                // PackageDirectory setter, so later draft saves land beside the file that was
                // read.
                SSPlayList newList = new SSPlayList(fi.DirectoryName);
                newList.ID = objPlaylist.GetElementValue("ID");
                newList.Subject = objPlaylist.GetElementValue("Subject");
                newList.Tag = objPlaylist.GetElementValue("Tag");
                newList.ThreadID = objPlaylist.GetElementValue("ThreadID");
                newList.OwnerID = objPlaylist.GetElementValue("SenderID");
                newList.OwnerName = objPlaylist.GetElementValue("SenderName");
                newList.OwnerEmail = objPlaylist.GetElementValue("SenderEmail");
                string strThemeMode = objPlaylist.GetElementValue("ThemeMode");
                // Only a non-empty stored value replaces the default theme.
                if (!string.IsNullOrEmpty(strThemeMode))
                    newList.ThemeMode = strThemeMode;
                string strThemeAccent = objPlaylist.GetElementValue("ThemeAccentColor");
                if (!string.IsNullOrEmpty(strThemeAccent))
                    newList.ThemeAccentColor = strThemeAccent;
                // Creates empty Recipients, ShareOptions and Channels lists so the loops below can
                // Add without null checks; Channels are not stored in the XML, so they always load
                // empty.
                newList.ResetShareOptions();
                // Recipients
                XmlNode ndRecipients = objPlaylist.GetElementNode("Recipients");
                if (ndRecipients != null)
                {
                    // Each child element of Recipients becomes one user built from its ID, Name
                    // and EmailAddress child elements.
                    int c = ndRecipients.ChildNodes.Count;
                    for (int i = 0; i < c; i++)
                    {
                        var recipient = new TelmeTo.ServiceReference.TelmeToUser();
                        SSNode objRecipient = new SSNode(ndRecipients.ChildNodes[i]);
                        recipient.ID = objRecipient.GetElementValue("ID");
                        recipient.Name = objRecipient.GetElementValue("Name");
                        recipient.EmailAddress = objRecipient.GetElementValue("EmailAddress");
                        newList.Recipients.Add(recipient);
                    }
                }
                XmlNode ndShareOptions = objPlaylist.GetElementNode("ShareOptions");
                if (ndShareOptions != null)
                {
                    int c = ndShareOptions.ChildNodes.Count;
                    for (int i = 0; i < c; i++)
                    {
                        // Share options are stored as empty elements whose tag names are the
                        // option names, so only the element name is read back.
                        string strChannelName = ndShareOptions.ChildNodes[i].Name;
                        newList.ShareOptions.Add(strChannelName);
                    }
                }
                // The root is taken as doc.ChildNodes[1], so the file must have exactly one node
                // (such as an XML declaration) ahead of the root element. Only direct children
                // named File become items, in document order.
                foreach (XmlNode eachNode in doc.ChildNodes[1])
                {
                    if (eachNode.Name == "File")
                    {
                        SSNode objFile = new SSNode(eachNode);
                        SSPlayListItem item = new SSPlayListItem();
                        item.Name = objFile.GetElementValue("Name");
                        item.Description = objFile.GetElementValue("Description");
                        item.URL = objFile.GetElementValue("URL");
                        item.FilePath = objFile.GetElementValue("FullName");
                        item.DownloadURL = objFile.GetElementValue("DownloadURL");
                        item.ThumbnailURL = objFile.GetElementValue("ThumbnailURL");
                        item.HtmlFilePath = objFile.GetElementValue("HtmlFilePath");
                        item.PdfFilePath = objFile.GetElementValue("PdfFilePath");
                        item.FileType = objFile.GetElementValue("FileType");
                        item.Info = objFile.GetElementValue("Info");
                        // Goes through the duplicate check, so repeated entries in the file are
                        // dropped, and each accepted item triggers SaveDraft, writing draft.xml
                        // into the loaded folder once per item.
                        newList.AddItemToPlayList(item);
                    }
                }
                return newList;

            }
            catch (Exception e)
            {
                // The parameterless constructor leaves PackageDirectory null, so this instance can
                // only report the error.
                var errPl = new SSPlayList();
                errPl.Error = e.Message;
                return errPl;
            }
        }

        /// <summary>
        /// Returns an empty string on success and the exception message on failure; the document is
        /// parsed and re-saved, so the local copy is re-serialized XML, not a byte copy.
        /// </summary>
        public static string DownloadPlayList(string strURL, string strLocalFile)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null; // do not resolve external resources
            try
            {
                doc.Load(strURL);
                doc.Save(strLocalFile);
                return string.Empty;
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }
        public delegate void ConvertFilesProgress(double progress);

        /// <summary>
        /// The only public constructor; logevent is attached to FireLogEvent so CreatePlayListXML,
        /// CopyFile and conversions can report progress.
        /// </summary>
        public SSPlayList(string strID, string strPackageDirectory, string strUserID, string strTemplatesDirectory, SSManifest.LogEventHandler logevent)
        {
            ID = strID;
            PackageDirectory = strPackageDirectory;
            OwnerID = strUserID;
            TemplatesDirectory = strTemplatesDirectory;
            this.FireLogEvent += logevent;
        }
        /// <summary>
        /// Used only by the loader: the parameterless form for error results, the directory form
        /// for a successful load.
        /// </summary>
        SSPlayList() { }
        SSPlayList(string strPackageDirectory)
        {
            PackageDirectory = strPackageDirectory;
        }
        /// <summary>
        /// Draft saves use the DraftPlaylist root, skip DateCreated, pass the draft flag to each
        /// item, and write draft.xml.
        /// </summary>
        public bool SaveDraft()
        {
            return CreatePlayListXML(true);
        }

        /// <summary>
        /// Final saves use the PlayListItems root, stamp DateCreated and write playlist.xml.
        /// </summary>
        public bool SavePlaylist()
        {
            return CreatePlayListXML();
        }
        /// <summary>
        /// Builds the whole document in memory, then writes it in one pass; any exception is
        /// caught, stored in Error with its stack trace and reported as false, so callers never see
        /// it thrown.
        /// </summary>
        bool CreatePlayListXML(bool bDraft = false)
        {
            try
            {

                XmlDocument doc = new XmlDocument();
                string strFileName;
                // create the root node
                string strNodeName;
                // The root name tells draft and final files apart; the loader does not check it
                // and reads either.
                if (bDraft)
                    strNodeName = "DraftPlaylist";
                else
                    strNodeName = "PlayListItems";
                XmlNode ndPlayLists = doc.CreateElement(strNodeName);
                // add ID info
                XmlNode ndID = doc.CreateElement("ID");
                // ID, SenderID and SenderEmail are assigned to InnerXml without encoding, so their
                // text is parsed as markup and must be valid XML content.
                ndID.InnerXml = ID;
                ndPlayLists.InsertAfter(ndID, ndPlayLists.LastChild);
                // Attributes
                XmlNode ndSubject = doc.CreateElement("Subject");
                // The values are HTML-encoded and then assigned as InnerXml, so a "&" is stored as
                // "&amp;" in the markup. When the file is read back, the parser should turn that
                // entity back into "&".
                ndSubject.InnerXml = HttpUtility.HtmlEncode(Subject);
                ndPlayLists.InsertAfter(ndSubject, ndPlayLists.LastChild);
                XmlNode ndTag = doc.CreateElement("Tag");
                ndTag.InnerXml = HttpUtility.HtmlEncode(Tag);
                ndPlayLists.InsertAfter(ndTag, ndPlayLists.LastChild);
                // Attributes
                XmlNode ndNeedsZENcoding = doc.CreateElement("NeedsZencoding");
                // bool.ToString gives "True" or "False".
                ndNeedsZENcoding.InnerXml = HttpUtility.HtmlEncode(this.NeedsZencoding.ToString());
                ndPlayLists.InsertAfter(ndNeedsZENcoding, ndPlayLists.LastChild);
                // Attributes
                XmlNode ndCanBeViewedWithSilverlight = doc.CreateElement("CanBeViewedWithSilverlight");
                ndCanBeViewedWithSilverlight.InnerXml = HttpUtility.HtmlEncode(this.CanBeViewedWithSilverlight.ToString());
                ndPlayLists.InsertAfter(ndCanBeViewedWithSilverlight, ndPlayLists.LastChild);
                // Attributes
                XmlNode ndVersion = doc.CreateElement("Version");
                // The data sheet also prints this fixed version, so the two must change together.
                ndVersion.InnerXml = "2";           // this is version 2
                ndPlayLists.InsertAfter(ndVersion, ndPlayLists.LastChild);
                if (ThreadID != null)
                {
                    XmlNode ndThreadID = doc.CreateElement("ThreadID");
                    ndThreadID.InnerXml = HttpUtility.HtmlEncode(ThreadID);
                    ndPlayLists.InsertAfter(ndThreadID, ndPlayLists.LastChild);
                }
                if (!string.IsNullOrEmpty(ThemeMode))
                {
                    XmlNode ndThemeMode = doc.CreateElement("ThemeMode");
                    ndThemeMode.InnerXml = HttpUtility.HtmlEncode(ThemeMode);
                    ndPlayLists.InsertAfter(ndThemeMode, ndPlayLists.LastChild);
                }
                if (!string.IsNullOrEmpty(ThemeAccentColor))
                {
                    XmlNode ndThemeAccent = doc.CreateElement("ThemeAccentColor");
                    ndThemeAccent.InnerXml = HttpUtility.HtmlEncode(ThemeAccentColor);
                    ndPlayLists.InsertAfter(ndThemeAccent, ndPlayLists.LastChild);
                }
                // "s" gives a sortable local-style timestamp without offset, taken from UtcNow,
                // e.g. yyyy-MM-ddTHH:mm:ss.
                if (!bDraft)
                {
                    XmlNode ndDateCreated = doc.CreateElement("DateCreated");
                    ndDateCreated.InnerXml = HttpUtility.HtmlEncode(DateTime.UtcNow.ToString("s"));
                    ndPlayLists.InsertAfter(ndDateCreated, ndPlayLists.LastChild);
                }

                XmlNode ndSenderID = doc.CreateElement("SenderID");
                // A null owner field becomes an empty element rather than being omitted, so the
                // loader always finds SenderID, SenderName and SenderEmail in saved files.
                ndSenderID.InnerXml = OwnerID ?? "";
                ndPlayLists.InsertAfter(ndSenderID, ndPlayLists.LastChild);
                XmlNode ndSenderName = doc.CreateElement("SenderName");
                ndSenderName.InnerXml = HttpUtility.HtmlEncode(OwnerName ?? "");
                ndPlayLists.InsertAfter(ndSenderName, ndPlayLists.LastChild);
                XmlNode ndSenderEmail = doc.CreateElement("SenderEmail");
                ndSenderEmail.InnerXml = OwnerEmail ?? "";
                ndPlayLists.InsertAfter(ndSenderEmail, ndPlayLists.LastChild);

                // Null only on a playlist that never had ResetShareOptions or a recipient set; an
                // empty list still writes an empty Recipients element.
                if (Recipients != null)
                {
                    // we have recipients
                    XmlNode ndRecipients = doc.CreateElement("Recipients");
                    foreach (var recipient in Recipients)
                    {
                        XmlNode ndReceipient = SSPackage.CreateRecipientsNode(ref ndRecipients, recipient);
                        // Each new node goes after the current first child, so the first entry
                        // stays first and the rest come out reversed: recipients A, B, C are
                        // written as A, C, B (an empty parent puts the first insert at the start).
                        ndRecipients.InsertAfter(ndReceipient, ndRecipients.FirstChild);
                    }
                    ndPlayLists.InsertAfter(ndRecipients, ndPlayLists.LastChild);
                }
                if (this.ShareOptions != null)
                {
                    XmlNode ndShareOptions = doc.CreateElement("ShareOptions");
                    // we have share options
                    foreach (var item in this.ShareOptions)
                    {
                        // The option text becomes the element name, so it must be a valid XML name
                        // or CreateElement throws and the save fails. The same first-child
                        // insertion reorders options like recipients: A, B, C becomes A, C, B.
                        XmlNode ndChannelItem = doc.CreateElement(item);
                        ndShareOptions.InsertAfter(ndChannelItem, ndShareOptions.FirstChild);
                    }
                    ndPlayLists.InsertAfter(ndShareOptions, ndPlayLists.LastChild);
                }

                int iCounter = 0;
                // Each item serializes itself; the draft flag is passed through so item nodes can
                // differ between draft and final files.
                foreach (SSPlayListItem item in PlayListItems)
                {
                    XmlNode ndPlaylistItem = item.CreateFileNode(doc,bDraft);
                    ndPlayLists.InsertAfter(ndPlaylistItem, ndPlayLists.LastChild);
                    iCounter++;
                }
                // The count logged is the number of item nodes written, i.e. PlayListItems.Count.
                LogEvent(iCounter.ToString() + " added to playlist: " + this.ID);
                // The document is still empty here, so inserting after a null first child makes
                // this node the root.
                doc.InsertAfter(ndPlayLists, doc.FirstChild);
                if (bDraft)
                    strFileName = PackageDirectory + "draft.xml";
                else
                    strFileName = PackageDirectory + "playlist.xml";
                // Creates the package folder if needed so the writer does not fail on a missing
                // directory.
                Directory.CreateDirectory(Path.GetDirectoryName(strFileName));
                System.Xml.XmlWriter xmlWriter = XmlWriter.Create(strFileName);
                doc.WriteTo(xmlWriter);
                xmlWriter.Flush();
                // Closing the writer flushes and releases the file; an exception before this line
                // leaves the writer open until collected.
                xmlWriter.Close();
                LogEvent("Playlist saved to " + strFileName);
                return true;
            }
            catch (Exception ex)
            {
                // Unlike other failures, the save error also records the stack trace; only the
                // message is logged.
                this.Error = ex.Message + "\r\n" + ex.StackTrace;
                LogEvent(ex.Message);
                return false;
            }
        }

        public event SSManifest.LogEventHandler FireLogEvent;
        /// <summary>
        /// A no-op when nothing is subscribed, so logging never fails for playlists built without a
        /// handler.
        /// </summary>
        void LogEvent(string strEvent)
        {
            if (FireLogEvent != null)
                FireLogEvent(strEvent);
        }

        /// <summary>
        /// Builds an item with only FilePath set, so duplicate detection here is by file path
        /// alone; returns false if the path is already listed or the draft save fails.
        /// </summary>
        public bool AddFileToPlayList(string strFilePath)
        {
            SSPlayListItem item = new SSPlayListItem();
            item.FilePath = strFilePath;
            return AddItemToPlayList(item);
        }

        public bool NeedsZencoding
        {
            get
            {
                foreach (SSPlayListItem item in PlayListItems)
                {
                }
                return false;
            }
        }
        /// <summary>
        /// False as soon as any item URL contains "youtube" (case-sensitive); true otherwise,
        /// including for an empty list.
        /// </summary>
        public bool CanBeViewedWithSilverlight
        {
            get
            {
                foreach (SSPlayListItem item in PlayListItems)
                {
                    if (!string.IsNullOrEmpty(item.URL))
                        if (item.URL.Contains("youtube"))
                            return false;
                }
                return true;
            }
        }
        public bool AddReferenceToPlayList(SSPlayListItem item, string strResponseType)
        {
            // Adds only new items and saves a draft right away; false means either a duplicate or
            // a failed save, and in the latter case the item stays in the list.
            if (DoesItemExistInPlayList(item))
                return false;
            PlayListItems.Add(item);
            return SaveDraft();
        }
        public bool AddItemToPlayList(SSPlayListItem item)
        {
            // Same rule as AddReferenceToPlayList: duplicates are rejected, new items are appended
            // and a draft is saved at once.
            if (DoesItemExistInPlayList(item))
                return false;
            PlayListItems.Add(item);
            return SaveDraft();
        }
        private bool IsInsidePackageDirectory(string strPath)
        {
            // Both paths are made absolute and compared as a case-insensitive prefix. Because
            // PackageDirectory ends in a backslash, "C:\pkg\a.mp4" is inside "C:\pkg\" but
            // "C:\pkg2\a.mp4" is not; relative paths resolve against the process working
            // directory.
            string strBase = Path.GetFullPath(PackageDirectory);
            return Path.GetFullPath(strPath).StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Copying a file onto itself is skipped and reported as success; otherwise the target is
        /// overwritten and set to Normal attributes. Copy errors propagate to the caller.
        /// </summary>
        bool CopyFile(string strSource, string strDestination)
        {
            LogEvent("Copying " + strSource + " to " + strDestination);
            if (string.Equals(Path.GetFullPath(strSource), Path.GetFullPath(strDestination), StringComparison.OrdinalIgnoreCase))
                return true;
            File.Copy(strSource, strDestination, true);
            File.SetAttributes(strDestination, FileAttributes.Normal);// remove the readonly attribute
            return true;
        }

        /// <summary>
        /// Linear search of installed encoders by exact MIME type; null when none matches.
        /// </summary>
        static System.Drawing.Imaging.ImageCodecInfo getEncoderInfo(string mimeType)
        {
            System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for (int j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }
        /// <summary>
        /// Scales an image to fit within NewWidth by MaxHeight, keeping aspect ratio with integer
        /// arithmetic, and saves it as JPEG at quality 75. Returns false for a missing source or
        /// missing JPEG encoder; other errors show a message box and return false.
        /// </summary>
        public static bool ResizeImage(string OriginalFile, string NewFile, int NewWidth, int MaxHeight, bool OnlyResizeIfWider)
        {
            try
            {
                if (!File.Exists(OriginalFile))
                    return false;
                System.Drawing.Image fullsizeImage = System.Drawing.Image.FromFile(OriginalFile);

                // Prevent using images internal thumbnail
                fullsizeImage.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                fullsizeImage.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);

                // With OnlyResizeIfWider, a source narrower than the target keeps its width, so
                // small images are never enlarged: an 800-pixel-wide image stays 800 wide against
                // a 1024 target.
                if (OnlyResizeIfWider)
                {
                    if (fullsizeImage.Width <= NewWidth)
                    {
                        NewWidth = fullsizeImage.Width;
                    }
                }

                // Height follows width proportionally: a 4000x3000 image at width 1024 gives
                // 3000*1024/4000 = 768, which fits a 768 limit exactly.
                int NewHeight = fullsizeImage.Height * NewWidth / fullsizeImage.Width;
                // When the height would overflow, width is recomputed from the height limit: a
                // 3000x4000 portrait gives 4000*1024/3000 = 1365 > 768, so width becomes
                // 3000*768/4000 = 576 and height 768.
                if (NewHeight > MaxHeight)
                {
                    // Resize with height instead
                    NewWidth = fullsizeImage.Width * MaxHeight / fullsizeImage.Height;
                    NewHeight = MaxHeight;
                }
                // The null callback and zero pointer are the required abort-callback and
                // callback-data arguments, which this API does not call.
                System.Drawing.Image NewImage = fullsizeImage.GetThumbnailImage(NewWidth, NewHeight, null, IntPtr.Zero);

                //dispose the Images to free up resources
                fullsizeImage.Dispose();

                // Save image
                System.Drawing.Imaging.EncoderParameter myEncoderParameter =
                    new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)75);
                // Quality 75 is attached through a one-entry parameter set; the output is always
                // JPEG whatever extension NewFile has.
                System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo = getEncoderInfo("image/jpeg");
                if (myImageCodecInfo == null)
                    return false;
                System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                myEncoderParameters.Param[0] = myEncoderParameter;
                NewImage.Save(NewFile, myImageCodecInfo, myEncoderParameters);
                return true;
            }
            catch (System.Exception e)
            {
                // Errors are shown to the user in a message box here, so calling this from a
                // non-interactive context still raises UI.
                System.Windows.MessageBox.Show("error converting image:" + e.Message);
                return false;
            }
        }
        public static bool ResizePhoto(string strSource, string strDestination, int Width = 1024, int Height = 768)
        {
            // Fits photos within 1024x768 by default and never enlarges them.
            return ResizeImage(strSource, strDestination, Width, Height, true);
        }
        private bool GenerateThumbnailwithFFMPeg(string strSource, string strThumbnailFile)
        {
            return false;

        }
        private bool ConvertVideo(string strInput, string strOutput, string strConversionParameters)
        {
            return false;
        }

        /// <summary>
        /// Runs in two phases. Phase one copies or transforms each item into PackageDirectory and
        /// reports progress from 0 to 0.5; phase two polls until no item has Converting set and
        /// reports 0.5 to 1. Any thrown exception aborts the rest, stores its message in Error and
        /// returns false.
        /// </summary>
        public bool ConvertFiles()
        {
            // create the files to send to the next step
            try
            {
                // copy the needed files to the package directory
                try
                {
                    // Delete first to avoid bug with playing back some of the old files
                    if (Directory.Exists(PackageDirectory)
                        && !PlayListItems.Any(i => !string.IsNullOrEmpty(i.FilePath) && IsInsidePackageDirectory(i.FilePath)))
                        Directory.Delete(PackageDirectory, true);
                }
                catch (Exception) { }

                // The package folder is deleted first only when no item's file already lives
                // inside it, since deleting would remove those sources; delete errors are ignored
                // and the folder is recreated here either way.
                Directory.CreateDirectory(PackageDirectory);


                // Progress is numComplete/totalItems scaled into the first half; totalItems
                // includes items that are skipped below, so this phase can end below 0.5.
                int numComplete = 0;
                int totalItems = this.PlayListItems.Count;
                // Convert the Files in the PlayList
                foreach (SSPlayListItem item in PlayListItems)
                {
                    // Items with no FilePath (for example pure links) are left untouched and not
                    // counted toward progress.
                    if (!string.IsNullOrEmpty(item.FilePath))
                    {
                        // Text slides are copied as-is and repointed at the package copy; they do
                        // not advance the progress counter.
                        if (item.FileType == "textslide")
                        {
                            // Copy the Text Slide
                            var fi = new FileInfo(item.FilePath);
                            var newPath = this.PackageDirectory + fi.Name;
                            CopyFile(item.FilePath, newPath);
                            item.FilePath = newPath;

                            // Copy the image
                            if (!string.IsNullOrEmpty(item.Info))
                            {
                                try
                                {
                                    // Extract Image (if any)
                                    var ts = Newtonsoft.Json.Linq.JObject.Parse(item.Info);
                                    // Info is JSON; the background image source and target file
                                    // name are read from it. Parse or lookup failures are
                                    // swallowed so a bad slide description never aborts the
                                    // package.
                                    var srcPath = ts.SelectToken("background.image.sourcePath")?.ToString();
                                    var imgFileName = ts.SelectToken("background.image.fileName")?.ToString();
                                    // The copy happens only when the source exists and the target,
                                    // built from a name taken from the JSON, still resolves inside
                                    // the package folder, so names containing ".." segments that
                                    // point elsewhere are skipped.
                                    if (!string.IsNullOrEmpty(srcPath) && File.Exists(srcPath) && !string.IsNullOrEmpty(imgFileName)
                                        && IsInsidePackageDirectory(this.PackageDirectory + imgFileName))
                                        CopyFile(srcPath, this.PackageDirectory + imgFileName);
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            FileInfo fi = new FileInfo(item.FilePath);
                            // Destination keeps the source file name, so two items with the same
                            // name from different folders overwrite each other in the package.
                            string strDestination = PackageDirectory + fi.Name;
                            if (item.FilePath.Contains("test error"))
                                throw new Exception("test error");
                            // The extension is lower-cased so ".JPG" and ".jpg" take the same
                            // branch.
                            switch (fi.Extension.ToLower())
                            {
                                case ".jpg":
                                    // Photos are re-encoded to fit 1024x768; the item still points
                                    // at the original path.
                                    ResizePhoto(item.FilePath, strDestination);
                                    break;
                                case ".mp3":
                                    // A missing audio file aborts the whole conversion, unlike
                                    // other types where the copy failure simply throws.
                                    if (!File.Exists(item.FilePath))
                                    {
                                        this.LogEvent("File not found: " + item.FilePath);
                                        throw new Exception("File not found: " + item.FilePath);
                                    }
                                    // Check for existing Thumbnail File
                                    string strThumbnail = item.FilePath + "_thumbnail.jpg";
                                    // A thumbnail file named like "song.mp3_thumbnail.jpg" next to
                                    // the audio decides between a plain copy and a merge into
                                    // video.
                                    if (!File.Exists(strThumbnail))
                                    {
                                        // We don't have a thumbnailg - just copy the file and don't do anything with it
                                        CopyFile(item.FilePath, strDestination);
                                        item.FilePath = strDestination;
                                        break;
                                    }
                                    else
                                    {
                                        // We do have a thumbnail - merge it with the audio into a video
                                        strDestination = this.PackageDirectory + Path.GetFileNameWithoutExtension(fi.Name) + ".mp4";
                                        // Merges the still image and the audio into "<name>.mp4"
                                        // in the package; for "C:\m\song.mp3" that is
                                        // PackageDirectory + "song.mp4".
                                        PhotoAudioMerge pam = new PhotoAudioMerge(strThumbnail, item.FilePath, strDestination);
                                        pam.FFMpegEXEPath = this.FFMpegEXEPath;
                                        bool mergeSuccess = pam.MergeFiles();
                                        // If merge failed or produced an empty file, copy the original MP3 instead
                                        if (!mergeSuccess || new FileInfo(strDestination).Length == 0)
                                        {
                                            // On a failed or empty merge the original audio is
                                            // copied to the .mp4 destination path and the ffmpeg
                                            // log is opened, so the item still ends up pointing
                                            // into the package.
                                            CopyFile(item.FilePath, strDestination);
                                            item.FilePath = strDestination;
                                            pam.LaunchLogFile();  // Auto-open ffmpeg log for debugging
                                        }
                                        else
                                        {
                                            // The thumbnail is copied as "song.mp4_thumbnail.jpg",
                                            // the name the Thumbnail property derives for the
                                            // original .mp3 item.
                                            CopyFile(strThumbnail, strDestination+"_thumbnail.jpg");
                                            item.FilePath = strDestination;
                                        }
                                    }
                                    break;
                                // These formats are copied without conversion; an existing
                                // "<source>_thumbnail.jpg" is reused, otherwise one is generated
                                // beside the package copy.
                                case ".mp4":
                                case ".mts":
                                case ".mp4-noconverter":
                                    CopyFile(item.FilePath, strDestination);
                                    string sourceThumb = item.FilePath + "_thumbnail.jpg";
                                    if (File.Exists(sourceThumb))
                                        CopyFile(sourceThumb, strDestination + "_thumbnail.jpg");
                                    else
                                        GenerateThumbnail(strDestination);
                                    break;
                                // Formats that must be converted to MP4 before shipping.
                                case ".mpg":
                                case ".avi":
                                case ".wmv":
                                case ".mov":
                                case ".mkv":
                                case ".flv":
                                case ".m4v":
                                case ".mpeg":
                                case ".webm":
                                case ".dvr-ms":
                                    #region Convert Video
                                    // A previous conversion is cached next to the source with
                                    // "_converted.mp4" replacing the extension: "C:\v\clip.avi" is
                                    // looked up as "C:\v\clip_converted.mp4".
                                    string converted = Path.ChangeExtension(item.FilePath, null) + "_converted.mp4";

                                    // An empty cached file is treated as missing, so an
                                    // interrupted earlier conversion is redone.
                                    if (File.Exists(converted) && new FileInfo(converted).Length > 0)
                                    {
                                        // Use the previously converted file
                                        string newDestination = this.PackageDirectory + Path.GetFileName(converted);
                                        // The cached file keeps its "_converted" name in the
                                        // package, and the item is renamed and repointed to that
                                        // copy.
                                        CopyFile(converted, newDestination);

                                        //Copy the thumbnail as well
                                        var thumbnailPath = item.FilePath + "_thumbnail.jpg";
                                        if (File.Exists(thumbnailPath))
                                            CopyFile(thumbnailPath, newDestination + "_thumbnail.jpg");
                                        else
                                            GenerateThumbnail(item.FilePath, newDestination + "_thumbnail.jpg");

                                        item.Name = Path.GetFileName(newDestination);
                                        item.FilePath = newDestination;
                                    }
                                    else
                                    {
                                        // convert the file
                                        string strOutput = strDestination + "_converted.mp4";
                                        // The output keeps the original name plus
                                        // "_converted.mp4", e.g. PackageDirectory +
                                        // "clip.avi_converted.mp4". Converting is set before
                                        // starting so the wait loop below holds until the finish
                                        // callback clears it.
                                        item.Converting = true;
                                        ConvertFile(item, strOutput);
                                    }
                                    #endregion
                                    break;
                                // Matches only a file whose extension is literally
                                // ".wmv_noconvert"; it gets a thumbnail from the source and a
                                // plain copy.
                                case ".wmv_noconvert":
                                    #region no convert

                                    string strFileThumb = strDestination + "_thumbnail.jpg";
                                        GenerateThumbnail(item.FilePath, strFileThumb);
                                        CopyFile(item.FilePath, strDestination);
                                        break;
                    
                                #endregion
                                // Any other type is copied unchanged and keeps pointing at its
                                // source path.
                                default:
                                    // the standard placement of files for playback
                                    CopyFile(item.FilePath, strDestination);
                                    break;

                            }
                            // For example, 2 of 4 items done reports 2/4 * 0.5 = 0.25.
                            numComplete++;
                            // update the progress;
                            if (totalItems > 0)
                                this.ConvertFilesProgressEvent?.Invoke((double)numComplete / (double)totalItems * .5);
                        }
                    }
                }
                // Add generated thumbnails to the playlist

                foreach (string strFilePath in Thumbnails)
                    AddFileToPlayList(strFilePath);

                // Wait for any background conversions to finish
                int bgOperationToWaitFor = this.PlayListItems.Count;
                // The thumbnails collected during phase one have just been added as items, so the
                // wait total counts them too. The wait stops when no item has Converting set, and
                // gives up after the timeout below.
                var launchTime = System.DateTime.Now;
                var timeout = TimeSpan.FromMinutes(60);
                while (true)
                {
                    int numStillConverting = 0;

                    foreach (SSPlayListItem item in this.PlayListItems)
                    {
                        if (item.Converting)
                        {
                            numStillConverting++;
                        }
                    }

                    if (numStillConverting == 0)
                    {
                        break;
                    }

                    // update the progress
                    if (bgOperationToWaitFor > 0)
                    {
                        // With 4 items and 1 still converting this reports 0.5 + 0.5 * 3/4 =
                        // 0.875.
                        double convertFilesProgress = .5 + .5 * (bgOperationToWaitFor - numStillConverting) / bgOperationToWaitFor;
                        this.ConvertFilesProgressEvent?.Invoke(convertFilesProgress);
                    }

                    // On timeout the method returns false with Error set; items still marked
                    // Converting keep that flag.
                    if (System.DateTime.Now - launchTime > timeout)
                    {
                        var msg = "ConvertFiles: Timed out waiting for conversions after " + timeout.TotalMinutes.ToString() + " minutes";
                        LogEvent(msg);
                        this.Error = "File conversion timed out";
                        // treat this as an error - we can try again and maybe it will succeed
                        return false;
                    }
                    // Polls every three seconds; the calling thread is blocked for the whole wait.
                    System.Threading.Thread.Sleep(3000);
                }
                return true;
            }
            catch (Exception e)
            {
                // Only the message is kept here; LogEvent is not called on this path.
                this.Error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Starts an FFmpeg conversion of the item's current file to outputFile. The finish
        /// callback updates the item and always clears Converting, which is what releases the wait
        /// loop in ConvertFiles; if the callback never fires, the item stays marked until that loop
        /// times out.
        /// </summary>
        private void ConvertFile(SSPlayListItem playlistitem, string outputFile)
        {
            string inputFile = playlistitem.FilePath;
            var converter = new FFMpegUtils.VideoConverter(inputFile, outputFile);
            converter.FFMpegEXEPath = this.FFMpegEXEPath;

            converter.ConversionProgress += (strOutput) =>
            {
                // Each line of converter output is forwarded to the log.
                LogEvent(strOutput);
            };

            converter.ConversionFinished += (bSuccess, strOutput, Duration) => {
                if (bSuccess)
                {
                    // Update the playlist file path so that the conversion file will be used for any subsequent actions
                    string strThumbnail = outputFile + "_thumbnail.jpg";
                    // The thumbnail is taken from the original input and named after the output:
                    // "clip.avi_converted.mp4_thumbnail.jpg".
                    GenerateThumbnail(inputFile, strThumbnail);
                    var fi = new FileInfo(outputFile);
                    playlistitem.Name = fi.Name;
                    // On success the item is renamed and repointed to the converted file so later
                    // steps use it.
                    playlistitem.FilePath = outputFile;
                }
                else
                {
                    // just go with original
                    string strThumbnail = outputFile + "_thumbnail.jpg";
                    GenerateThumbnail(playlistitem.FilePath, strThumbnail);
                    // On failure the original bytes are copied to the output path, but the item
                    // keeps pointing at its source file.
                    CopyFile(playlistitem.FilePath, outputFile);
                }
                // Cleared in both branches; a throw earlier in this callback would skip it and
                // leave the item marked.
                playlistitem.Converting = false;
            };
            // Any subscriptions must be attached before this call so early events are not missed.
            converter.Convert();
        }

        private void F_ConversionProgress(string strOutput)
        {
            LogEvent(strOutput);
        }

        /// <summary>
        /// Derives a thumbnail reference from the first item only. A ThumbnailURL wins (absolute
        /// http URLs as-is, otherwise just its file name); else the name depends on the file
        /// extension. Empty lists, empty paths, unknown types and any exception fall back to fixed
        /// generic image URLs.
        /// </summary>
        public string Thumbnail
        {
            get
            {
                try
                {
                    SSPlayListItem item = PlayListItems?.Count > 0 ? PlayListItems[0] : null;
                    if (item == null)
                    {
                        return "https://cdn.example/images/text.png";
                    }

                    // First check if the playlists has a thumbnail file already
                    if (!string.IsNullOrEmpty(item.ThumbnailURL)) 
                    {
                        if (item.ThumbnailURL.StartsWith("http"))
                            return item.ThumbnailURL;
                        else
                            return System.IO.Path.GetFileName(item.ThumbnailURL);
                    }
                    if (string.IsNullOrEmpty(item.FilePath))
                        return "https://cdn.example/images/text.png";

                    // If slide type is file output the filename with no extension
                    var fi = new System.IO.FileInfo(item.FilePath);
                    var fileName = fi.Name;
                    var extension = fi.Extension.ToLower();
                    // Names returned here are relative file names expected inside the package,
                    // matching what ConvertFiles writes.
                    switch (extension)
                    {
                        case ".jpg":
                        case ".bmp":
                        case ".gif":
                        case ".png":
                        case ".svg":
                        case ".jpeg":
                        case ".webp":
                            return fileName;
                        case ".mp4":
                        case ".mpg":
                        case ".wmv":
                        case ".avi":
                        case ".mov":
                        case ".mts":
                        case ".mkv":
                        case ".flv":
                        case ".m4v":
                        case ".webm":
                        case ".mpeg":
                        case ".dvr-ms":
                            return fileName + "_thumbnail.jpg";
                        case ".mp3":
                        case ".wma":
                        case ".m4a":
                        case ".wav":
                        case ".aac":
                        case ".ogg":
                        case ".flac":
                            // The last character of the name is replaced with "4", so "song.mp3"
                            // yields "song.mp4_thumbnail.jpg", the thumbnail name written when
                            // ConvertFiles merges audio and image into "song.mp4".
                            return fileName.Substring(0, fileName.Length - 1) + "4_thumbnail.jpg";
                        default:
                            return "https://cdn.example/images/attachment.png";
                    }
                }
                catch
                {
                    return "https://cdn.example/images/text.png";
                }
            }
        }

                /// <summary>
                /// Expects a lower-case extension with its dot; video maps to blue, audio to red,
                /// images to green and anything else, including an empty string, to gray.
                /// </summary>
                public static Color GetBaseBackgroundColorFromExtension(string strExtension)
                {
                    Color color;
                    switch (strExtension)
                    {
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
                            #region Video
                            color = Colors.Blue;

                            break;
                        #endregion
                        case ".mp3":
                        case ".wma":
                        case ".m4a":
                        case ".wav":
                        case ".aac":
                        case ".ogg":
                        case ".flac":
                            #region Music
                            color = Colors.Red;

                            break;
                        #endregion
                        case ".jpg":
                        case ".bmp":
                        case ".svg":
                        case ".gif":
                        case ".png":
                        case ".webp":
                        case ".jpeg":
                            #region Photo
                            color = Colors.Green;

                            break;
                        #endregion
                        default:
                            #region File
                            color = Colors.Gray;

                            break;
                            #endregion
                    }
                    return color;

                }
                public Color BaseBackgroundColor
                {
                    get
                    {
                        // An empty playlist is purple; otherwise the color comes from the
                        // extension of the first item's ToString() text, lower-cased.
                        if (PlayListItems.Count == 0)
                            return Colors.Purple;
                        else
                            return SSPlayList.GetBaseBackgroundColorFromExtension(Path.GetExtension(PlayListItems[0].ToString()).ToLower());
                    }
                }
                public Brush FolderItemBackground
                {
                    get
                    {
                        // A new brush is built on every read, running top to bottom from black to
                        // the base color at the middle and back to black.
                        var brush = new LinearGradientBrush();
                        brush.StartPoint = new System.Windows.Point(.5, 0);
                        brush.EndPoint = new System.Windows.Point(.5, 1);
                        {
                            var gs = new GradientStop();
                            gs.Offset = 0.0;
                            gs.Color = Colors.Black;
                            brush.GradientStops.Add(gs);
                        }
                        {
                            var gs = new GradientStop();
                            gs.Offset = .50;
                            gs.Color = BaseBackgroundColor;
                            brush.GradientStops.Add(gs);
                        }
                        {
                            var gs = new GradientStop();
                            gs.Offset = 1.0;
                            gs.Color = Colors.Black;
                            brush.GradientStops.Add(gs);
                        }
                        return brush;
                    }
                }
                string tag = "";
                /// <summary>
                /// Tag and Subject start as empty strings, not null, and are written as the Tag and
                /// Subject XML elements; the data sheet shows Tag as the description.
                /// </summary>
                public string Tag
                {
                    get { return tag; }
                    set { tag = value; }
                }
                string subject = "";
                public string Subject
                {
                    get { return subject; }
                    set { subject = value; }
                }
                /// <summary>
                /// Null until ResetShareOptions, SetRecipients or AddRecipient assigns a list; a
                /// null list is simply omitted from saved XML.
                /// </summary>
                public List<TelmeToUser> Recipients { get; set; }
                public void SetRecipients(List<TelmeToUser> recipients)
                {
                    // Replaces the list reference without saving a draft, unlike AddRecipient.
                    Recipients = recipients;
                }
                public void ResetShareOptions()
                {
                    // Replaces all three lists with new empty ones, discarding any recipients as
                    // well as share options and channels.
                    Recipients = new List<TelmeToUser>();
                    ShareOptions = new List<string>();
                    Channels = new List<string>();
                }
                /// <summary>
                /// Skips a recipient whose EmailAddress exactly matches one already listed
                /// (case-sensitive; two null addresses also match); otherwise adds it and saves a
                /// draft.
                /// </summary>
                public void AddRecipient(TelmeToUser Recipient)
                {
                    if (Recipients == null)
                        Recipients = new List<TelmeToUser>();
                    foreach (var recipient in Recipients)
                    {
                        if (recipient.EmailAddress == Recipient.EmailAddress)
                            return;
                    }
                    Recipients.Add(Recipient);
                    this.SaveDraft();
                }
                /// <summary>
                /// Channels live only in memory and the data sheet; they are not written to the
                /// playlist XML.
                /// </summary>
                public List<string> Channels { get; set; }
                public void AddChannel(string strChannelName)
                {
                    // Creates the list on first use, ignores exact duplicates and saves a draft
                    // after each new channel.
                    if (Channels == null)
                        Channels = new List<string>();
                    foreach (var channel in Channels)
                    {
                        if (strChannelName == channel)
                            return;
                    }
                    Channels.Add(strChannelName);
                    this.SaveDraft();
                }
                /// <summary>
                /// Each entry becomes an XML element name on save, so entries must be valid XML
                /// names.
                /// </summary>
                public List<string> ShareOptions { get; set; }
                /// <summary>
                /// The setter swaps the list reference without copying, so the caller's list
                /// becomes the playlist's list.
                /// </summary>
                public List<SSPlayListItem> PlayListItems
                {
                    get { return playListItems; }
                    set { playListItems = value; }
                }
                public string PlayListItemsNarrative
                {
                    // Only the count reaches the result, e.g. three items give "3 attachments"; a
                    // null list throws.
                    get
                    {
                        string strTypes = string.Empty;
                        foreach (var item in PlayListItems)
                        {
                            var strFileType = item.FileType;
                            strTypes += item.FileType + " ,";
                        }
                        return PlayListItems.Count<SSPlayListItem>().ToString() + " attachments";
                    }
                }
                /// <summary>
                /// Starts empty, so item operations work on a new playlist without setup.
                /// </summary>
                List<SSPlayListItem> playListItems = new List<SSPlayListItem>();
                /// <summary>
                /// Filled by GenerateThumbnail with files it newly creates; ConvertFiles adds each
                /// entry to the playlist after phase one.
                /// </summary>
                private ArrayList Thumbnails = new ArrayList();

                public void AddShareOption(string strOption)
                {
                    // Same pattern as AddChannel: lazy list creation, exact-match duplicate check,
                    // then a draft save.
                    if (this.ShareOptions == null)
                        this.ShareOptions = new List<string>();
                    foreach (string s in this.ShareOptions)
                    {
                        if (s == strOption)
                            return;
                    }
                    this.ShareOptions.Add(strOption);
                    SaveDraft();
                }
                /// <summary>
                /// Writes the final playlist.xml. CreatePlayListXML reports its own failures as
                /// false, so the catch here mainly sees directory-creation errors, which are stored
                /// in Error and rethrown.
                /// </summary>
                public bool GenerateTemplates()
                {
                    try
                    {
                        if (!Directory.Exists(PackageDirectory))
                            Directory.CreateDirectory(PackageDirectory);
                        if (!CreatePlayListXML())
                            return false;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        this.Error = ex.Message;
                        throw ex;
                    }
                }

                /// <summary>
                /// Generates a veam.html data sheet: a mobile-responsive HTML file
                /// containing the package metadata — subject, description, sender info,
                /// recipients, share options, channels, playlist items, version,
                /// timestamp and storage path.
                /// The generated file is self-contained (no external CSS or JS).
                /// </summary>
                /// <returns>True if the file was written successfully.</returns>
                public bool GenerateVeamHtml()
                {
                    // Writes into PackageDirectory without creating it, so the folder must exist;
                    // any failure is caught, stored in Error with a prefix, logged and reported as
                    // false.
                    try
                    {
                        // Overwrites any existing data sheet in the package.
                        string strFileName = PackageDirectory + "veam.html";

                        LogEvent("Generating veam.html data sheet...");

                        var sb = new StringBuilder();
                        sb.AppendLine("<!DOCTYPE html>");
                        sb.AppendLine("<html lang=\"en\">");
                        sb.AppendLine("<head>");
                        sb.AppendLine("<meta charset=\"utf-8\" />");
                        sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
                        sb.AppendLine("<title>" + HttpUtility.HtmlEncode(Subject ?? "") + " - Mitaren</title>");
                        // Colors and CSS come from HtmlThemeInfo.Current, not from this playlist's
                        // ThemeMode or ThemeAccentColor.
                        sb.AppendLine("<meta name=\"theme-color\" content=\"" + HttpUtility.HtmlAttributeEncode(HtmlThemeInfo.Current.BackgroundColor) + "\">");
                        sb.AppendLine("<meta name=\"apple-mobile-web-app-capable\" content=\"yes\">");
                        sb.AppendLine("<meta name=\"apple-mobile-web-app-status-bar-style\" content=\"black-translucent\">");
                        sb.AppendLine("<style>");
                        sb.AppendLine(HtmlThemeInfo.Current.GetDataSheetCss());
                        sb.AppendLine("</style>");
                        sb.AppendLine("</head>");
                        sb.AppendLine("<body>");

                        // Header
                        sb.AppendLine("<div class=\"header\">");
                        sb.AppendLine("<h1>Veam Data Sheet</h1>");
                        sb.AppendLine("</div>");

                        sb.AppendLine("<div class=\"sheet\">");

                        // Package Overview
                        sb.AppendLine("<div class=\"section\">");
                        sb.AppendLine("<div class=\"section-title\">Package Overview</div>");
                        sb.AppendLine("<div class=\"section-body\">");
                        // AppendField does not encode values, so every value passed to it is
                        // encoded here first.
                        AppendField(sb, "Subject", HttpUtility.HtmlEncode(Subject ?? ""), "subject");
                        if (!string.IsNullOrEmpty(Tag))
                            AppendField(sb, "Description", HttpUtility.HtmlEncode(Tag), null);
                        AppendField(sb, "Playlist ID", HttpUtility.HtmlEncode(ID ?? ""), null, mono: true);
                        AppendField(sb, "Version", "2", null);
                        // Shows the time the sheet is generated, not the DateCreated stored in
                        // playlist.xml.
                        AppendField(sb, "Date Created", HttpUtility.HtmlEncode(DateTime.UtcNow.ToString("s")), null);
                        if (!string.IsNullOrEmpty(ThreadID))
                            AppendField(sb, "Thread ID", HttpUtility.HtmlEncode(ThreadID), null, mono: true);
                        sb.AppendLine("</div></div>");

                        // Sender
                        sb.AppendLine("<div class=\"section\">");
                        sb.AppendLine("<div class=\"section-title\">Sender</div>");
                        sb.AppendLine("<div class=\"section-body\">");
                        AppendField(sb, "Name", HttpUtility.HtmlEncode(OwnerName ?? ""), null);
                        if (!string.IsNullOrEmpty(OwnerEmail))
                            AppendField(sb, "Email", HttpUtility.HtmlEncode(OwnerEmail), null);
                        AppendField(sb, "Owner ID", HttpUtility.HtmlEncode(OwnerID ?? ""), null, mono: true);
                        sb.AppendLine("</div></div>");

                        // Recipients
                        if (Recipients != null && Recipients.Count > 0)
                        {
                            // Recipients, share options and channels are rendered only when
                            // present and non-empty, each as a row of chips.
                            sb.AppendLine("<div class=\"section\">");
                            sb.AppendLine("<div class=\"section-title\">Recipients (" + Recipients.Count + ")</div>");
                            sb.AppendLine("<div class=\"section-body\"><div class=\"recipient-list\">");
                            foreach (var r in Recipients)
                            {
                                // A recipient without a name is shown by email address, and by
                                // "Unknown" when both are null.
                                string name = string.IsNullOrEmpty(r.Name) ? r.EmailAddress ?? "Unknown" : r.Name;
                                sb.AppendLine("<span class=\"recipient-chip\">" + HttpUtility.HtmlEncode(name) + "</span>");
                            }
                            sb.AppendLine("</div></div></div>");
                        }

                        // Share Options
                        if (this.ShareOptions != null && this.ShareOptions.Count > 0)
                        {
                            sb.AppendLine("<div class=\"section\">");
                            sb.AppendLine("<div class=\"section-title\">Share Options</div>");
                            sb.AppendLine("<div class=\"section-body\"><div class=\"recipient-list\">");
                            foreach (var opt in this.ShareOptions)
                                sb.AppendLine("<span class=\"recipient-chip\">" + HttpUtility.HtmlEncode(opt) + "</span>");
                            sb.AppendLine("</div></div></div>");
                        }

                        // Channels
                        if (Channels != null && Channels.Count > 0)
                        {
                            sb.AppendLine("<div class=\"section\">");
                            sb.AppendLine("<div class=\"section-title\">Channels</div>");
                            sb.AppendLine("<div class=\"section-body\"><div class=\"recipient-list\">");
                            foreach (var ch in Channels)
                                sb.AppendLine("<span class=\"recipient-chip\">" + HttpUtility.HtmlEncode(ch) + "</span>");
                            sb.AppendLine("</div></div></div>");
                        }

                        // Playlist Items
                        if (PlayListItems != null && PlayListItems.Count > 0)
                        {
                            sb.AppendLine("<div class=\"section\">");
                            sb.AppendLine("<div class=\"section-title\">Playlist Items (" + PlayListItems.Count + ")</div>");
                            sb.AppendLine("<div class=\"section-body\">");
                            foreach (var item in PlayListItems)
                            {
                                // The display name starts as Name, then FilePath, then empty, and
                                // is replaced by the bare file name whenever FilePath is set and
                                // parseable.
                                string fileName = item.Name ?? item.FilePath ?? "";
                                if (!string.IsNullOrEmpty(item.FilePath))
                                {
                                    try { fileName = new FileInfo(item.FilePath).Name; } catch { }
                                }

                                // The badge class is "badge-" plus the detected type, e.g.
                                // "badge-video", so the theme CSS must define those classes.
                                string fileType = DetectFileType(fileName, item.URL);
                                string badgeClass = "badge-" + fileType;

                                sb.AppendLine("<div class=\"item-card\">");
                                sb.AppendLine("<div class=\"item-name\"><span class=\"badge " + badgeClass + "\">" + HttpUtility.HtmlEncode(fileType) + "</span> &nbsp;" + HttpUtility.HtmlEncode(fileName) + "</div>");

                                if (!string.IsNullOrEmpty(item.URL))
                                    sb.AppendLine("<div class=\"item-detail\">URL: " + HttpUtility.HtmlEncode(item.URL) + "</div>");
                                if (!string.IsNullOrEmpty(item.Description))
                                    sb.AppendLine("<div class=\"item-detail\">Description: " + HttpUtility.HtmlEncode(item.Description) + "</div>");
                                // A recorded FileSize wins; otherwise the size is read from disk
                                // when the file exists, and omitted if neither is available.
                                if (item.FileSize > 0)
                                    sb.AppendLine("<div class=\"item-detail\">Size: " + FormatFileSize(item.FileSize) + "</div>");
                                else if (!string.IsNullOrEmpty(item.FilePath) && File.Exists(item.FilePath))
                                {
                                    var fi = new FileInfo(item.FilePath); sb.AppendLine("<div class=\"item-detail\">Size: " + FormatFileSize(fi.Length) + "</div>");
                                }
                                if (!string.IsNullOrEmpty(item.DownloadURL))
                                    sb.AppendLine("<div class=\"item-detail\">Download URL: " + HttpUtility.HtmlEncode(item.DownloadURL) + "</div>");
                                if (!string.IsNullOrEmpty(item.HtmlFilePath))
                                    sb.AppendLine("<div class=\"item-detail\">HTML Snapshot: " + HttpUtility.HtmlEncode(item.HtmlFilePath) + "</div>");
                                if (!string.IsNullOrEmpty(item.PdfFilePath))
                                    sb.AppendLine("<div class=\"item-detail\">PDF Snapshot: " + HttpUtility.HtmlEncode(item.PdfFilePath) + "</div>");
                                if (!string.IsNullOrEmpty(item.FileType))
                                    sb.AppendLine("<div class=\"item-detail\">FileType: " + HttpUtility.HtmlEncode(item.FileType) + "</div>");

                                sb.AppendLine("</div>");
                            }
                            sb.AppendLine("</div></div>");
                        }

                        // S3 Storage path
                        sb.AppendLine("<div class=\"section\">");
                        sb.AppendLine("<div class=\"section-title\">Storage</div>");
                        sb.AppendLine("<div class=\"section-body\">");
                        // The storage path is built as "<OwnerID>/playlists/<ID>", e.g. owner "u1"
                        // and ID "p9" give "u1/playlists/p9".
                        AppendField(sb, "S3 Path", HttpUtility.HtmlEncode(this.OwnerID + "/playlists/" + this.ID), null, mono: true);
                        sb.AppendLine("</div></div>");

                        sb.AppendLine("</div>"); // .sheet
                        sb.AppendLine("</body>");
                        sb.AppendLine("</html>");

                        // Written as UTF-8 in one call, replacing the whole file.
                        File.WriteAllText(strFileName, sb.ToString(), Encoding.UTF8);

                        LogEvent("veam.html generated at " + strFileName);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The prefixed message is what callers see in Error.
                        this.Error = "GenerateVeamHtml failed: " + ex.Message;
                        LogEvent(this.Error);
                        return false;
                    }
                }

                /// <summary>
                /// Helper that appends a label/value field pair to the HTML string builder.
                /// Keeps the HTML generation code compact and consistent.
                /// </summary>
                /// <param name="sb">StringBuilder to append to.</param>
                /// <param name="label">Display label (will be HTML-encoded).</param>
                /// <param name="value">Value string (caller is responsible for encoding).</param>
                /// <param name="extraClass">Optional CSS class for special styling (e.g., "subject").</param>
                /// <param name="mono">If true, applies inline monospace styling for IDs and paths.</param>
                private void AppendField(StringBuilder sb, string label, string value,
                    string extraClass = null, bool mono = false)
                {
                    // The label is encoded here but the value is inserted verbatim, so callers
                    // must pass already-encoded text; mono adds an inline monospace, dimmed style
                    // for IDs and paths.
                    string monoStyle = mono
                        ? " style=\"font-family:monospace;font-size:12px;opacity:0.6\""
                        : "";
                    string cssClass = extraClass != null ? " " + extraClass : "";
                    // An extraClass such as "subject" is appended to the value's class list as
                    // "field-value subject".
                    sb.AppendLine("<div class=\"field\"><div class=\"field-label\">" + HttpUtility.HtmlEncode(label) + "</div><div class=\"field-value" + cssClass + "\"" + monoStyle + ">" + value + "</div></div>");
                }

                /// <summary>
                /// Detects file type from extension for badge styling.
                /// </summary>
                private static string DetectFileType(string name, string url)
                {
                    // The caller always passes a non-null name, so the URL is used for the
                    // extension test only when name is null; matching is on the lower-cased text.
                    string ext = (name ?? url ?? "").ToLower();
                    // The patterns are anchored at the end and narrower than the extension lists
                    // elsewhere: "clip.mkv" with no URL comes out as "file", not "video".
                    if (Regex.IsMatch(ext, @"\.(mp4|wmv|avi|mov|mts|flv|mpg)$")) return "video";
                    if (Regex.IsMatch(ext, @"\.(mp3|wav|ogg|m4a|flac|aac|wma|opus)$")) return "audio";
                    if (Regex.IsMatch(ext, @"\.(jpg|jpeg|png|gif|bmp|webp)$")) return "image";
                    // With no matching extension, a URL containing a known video-site host counts
                    // as video, any other URL starting with "http" as a link, and everything else
                    // as a plain file.
                    if (!string.IsNullOrEmpty(url))
                    {
                        if (url.Contains("youtube.com") || url.Contains("youtu.be")) return "video";
                        if (url.StartsWith("http")) return "link";
                    }
                    return "file";
                }

                /// <summary>
                /// Formats bytes into human-readable size.
                /// </summary>
                private static string FormatFileSize(long bytes)
                {
                    // Uses 1024-based units with one decimal: 500 gives "500 B", 1536 gives "1.5
                    // KB", 5242880 gives "5.0 MB"; the decimal separator follows the current
                    // culture.
                    if (bytes < 1024) return bytes + " B";
                    if (bytes < 1024 * 1024) return (bytes / 1024.0).ToString("F1") + " KB";
                    return (bytes / (1024.0 * 1024.0)).ToString("F1") + " MB";
                }
                bool CopyTemplates()
                {
                    try
                    {
                        // Copies only the top-level files of TemplatesDirectory into the package,
                        // overwriting existing ones and clearing read-only attributes.
                        DirectoryInfo dirTemplates = new DirectoryInfo(TemplatesDirectory);


                        foreach (FileInfo fi in dirTemplates.GetFiles())
                        {
                            string strFile = PackageDirectory + fi.Name;
                            File.Copy(fi.FullName, strFile, true);
                            File.SetAttributes(strFile, FileAttributes.Normal);
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure is rethrown as a new exception carrying only the original
                        // message.
                        throw new Exception("Exception in CopyTemplates: " + ex.Message);
                    }

                }

                public bool RemoveFileFromPlayList(string strFile)
                {
                    // Removes only the first item whose FilePath matches exactly and does not save
                    // a draft afterward.
                    foreach (SSPlayListItem item in PlayListItems)
                    {
                        if (item.FilePath == strFile)
                        {
                            PlayListItems.Remove(item);
                            // Returning right after Remove avoids continuing to enumerate a list
                            // that has just changed.
                            return true;
                        }
                    }
                    return false;
                }

                public string GenerateThumbnail(string strSource)
                {
                    // Uses the "<source>_thumbnail.jpg" naming convention that ConvertFiles and
                    // the Thumbnail property expect.
                    string strThumbnailFile = strSource + "_thumbnail.jpg";
                    return GenerateThumbnail(strSource, strThumbnailFile);
                }
                /// <summary>
                /// Returns the thumbnail path, or null if generation failed. A one-argument call
                /// binds to the overload above, so the optional parameter only matters for an
                /// explicit null or empty target.
                /// </summary>
                public string GenerateThumbnail(string strSource, string strThumbnailFile = null)
                {
                    //does it already exist?
                    if (string.IsNullOrEmpty(strThumbnailFile))
                        strThumbnailFile = strSource + "_thumbnail.jpg";
                    // An existing thumbnail is returned as-is and not added to Thumbnails, so only
                    // newly generated ones become playlist items in ConvertFiles.
                    if (File.Exists(strThumbnailFile))
                        return strThumbnailFile;

                    int capturePercent = 3; // capture thumbnail at 3 percent for more unique thumbnails
                    var thumbGenerator = new ThumbnailGenerator(strSource, strThumbnailFile, capturePercent);
                    thumbGenerator.FFMpegEXEPath = this.FFMpegEXEPath;
                    // Success is trusted only if the generator reports it and the file actually
                    // exists afterward.
                    bool bThumbCreated = thumbGenerator.GenerateThumbnail();

                    if (bThumbCreated && File.Exists(strThumbnailFile))
                    {
                        Thumbnails.Add(strThumbnailFile);
                        return strThumbnailFile;
                    }
                    return null;
                }
                public ConvertFilesFinished ConvertFilesFinishedEvent;
                /// <summary>
                /// Invoked by ConvertFiles with values from 0 to 1; it is a public field, so
                /// assigning it replaces any earlier handler.
                /// </summary>
                public ConvertFilesProgress ConvertFilesProgressEvent;

                /// <summary>
                /// Windows file-dialog filter text: label and pattern pairs separated by "|", with
                /// "All files" first and the video patterns joined by ";".
                /// </summary>
                public static string VideoFilesFilterString = "All files (*.*)|*.*|Video Files (avi, mp4, mov, wmv, dvr-ms, flv, mpg, mpeg, mkv, webm, mts, m4v)|*.avi;*.mp4;*.mov;*.dvr-ms;*.wmv;*.flv;*.mpg;*.mpeg;*.mkv;*.webm;*.mts;*.m4v";

            }
        }
