/*
 * Loads a playlist package description from XML into a reader object. It exposes the header
 * fields, the owner, the recipients and a list of playable items, plus display helpers for a WPF
 * list. There are two ways to load. The folder constructor reads playlist.xml inside a package
 * folder and resolves files against that folder. The other constructor takes an already opened
 * XmlReader and resolves names against a base URL. Both end in LoadPlayList. It fills the header
 * fields, then walks every File element and turns each into a PlayListItem. On any failure it
 * records text in Error instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using TelmeTo.ServiceReference;


namespace Calrorio
{
    public class PlayListReader
    {
        /// <summary>
        /// Also the switch between the two modes: it stays null when the base URL constructor is
        /// used, and LoadPlayList checks it to decide between local paths and URLs.
        /// </summary>
        public string PackagePath;

        /// <summary>
        /// Only set by the XmlReader constructor; it is prefixed to a bare file name when an item
        /// has no URL of its own.
        /// </summary>
        private string BaseURL;
        public string ID { get; set; }

        /// <summary>
        /// Falls back to ID when the playlist has no ThreadID element.
        /// </summary>
        public string ThreadID { get; set; }
        public string Subject { get; set; }

        /// <summary>
        /// Left at DateTime.MinValue when DateCreated is missing or does not parse.
        /// </summary>
        public System.DateTime DateCreated { get; set; }

        public string Tag { get; set; }

        public List<TelmeToUser> Recipients { get; set; }

        /// <summary>
        /// Created up front so LoadPlayList can assign its ID, Name and EmailAddress without a null
        /// check.
        /// </summary>
        public TelmeToUser Owner = new TelmeToUser();

        public string OwnerName
        {
            get
            {
                // Shows "?" both for a null owner and for an owner whose name is null or empty.
                if (Owner == null || String.IsNullOrEmpty(Owner.Name))
                {
                    return "?";
                }

                else
                {
                    return Owner.Name;
                }
            }
        }

        public System.Windows.Media.ImageSource OwnerAvatar
        {
            get
            {
                // Builds a new Contact on every read, so each access derives the image again from
                // the current Owner.
                Calrorio.Contact contact = new Contact(Owner);

                return contact.AvatarImage;
            }
        }

        /// <summary>
        /// LoadPlayList replaces it when the whole load fails but appends to it when only header
        /// fields fail, so it can hold several messages.
        /// </summary>
        public string Error
        {
            get;
            set;
        }

        public List<PlayListItem> PlayListItems = new List<PlayListItem>();

        /// <summary>
        /// Reads playlist.xml from the package folder; BaseURL stays null, so items whose files are
        /// missing resolve only through their own URL.
        /// </summary>
        public PlayListReader(string strPackagePath)
        {
            this.PackagePath = strPackagePath;

            XmlReader reader = XmlReader.Create(Path.Combine(strPackagePath, "playlist.xml"));

            LoadPlayList(reader);

            // The reader is closed only after LoadPlayList has finished. The bool that
            // LoadPlayList returns is discarded, so callers must check Error.
            reader.Close();

        }

        public PlayListReader()
        {
        }

        /// <summary>
        /// The caller owns the reader and must close it, since it is not closed here; PackagePath
        /// stays null, so no item is filtered out by folder.
        /// </summary>
        public PlayListReader(string strBaseURL, XmlReader reader)
        {
            this.BaseURL = strBaseURL;

            LoadPlayList(reader);
        }

        public string ReadFileIntoString(string strFileName)
        {
            string strFile;

            // The true argument lets StreamReader pick the encoding from a byte order mark.
            using (StreamReader sr = new StreamReader(strFileName, true))
            {
                strFile = sr.ReadToEnd();
                sr.Close();
            }

            return strFile;
        }

        /// <summary>
        /// Returns null when parsing fails and cannot be retried; LoadPlayList then fails on the
        /// null document and reports through its outer catch.
        /// </summary>
        XDocument LoadXDocumentFromXMLReader(XmlReader reader)
        {
            try
            {
                return XDocument.Load(reader);
            }

            catch (Exception)
            {
                try
                {
                    // Retries only when the reader itself broke, for example on whitespace before
                    // the XML declaration, which XmlReader rejects. The retry reads the file named
                    // by the reader's BaseURI and trims the text before parsing.
                    if (reader.ReadState == ReadState.Error)
                    {
                        System.Uri uri = new Uri(reader.BaseURI);

                        string strFileName = uri.LocalPath;

                        string strFile = ReadFileIntoString(strFileName);

                        return XDocument.Parse(strFile.Trim());
                    }

                    // A failure while the reader is not in the Error state is not retried, and
                    // Error is left untouched here.
                    return null;
                }

                catch (Exception ex)
                {
                    this.Error = ex.Message;

                    return null;
                }

            }
        }

        bool LoadPlayList(XmlReader reader)
        {
            try
            {
                XDocument doc = LoadXDocumentFromXMLReader(reader);

                // Single throws when there is no PlayListItems element or more than one, which
                // ends the load through the outer catch with a false result.
                XElement xePlayList = (from e in doc.Descendants("PlayListItems") select e).Single();

                // Header fields read with .Value (ID, Subject, Tag, SenderID, SenderName,
                // SenderEmail) are required. A missing one throws here, so the fields after it
                // stay unset, but the File elements below are still read.
                try
                {
                    this.ID = xePlayList.Element("ID").Value;

                    if (xePlayList.Element("ThreadID") == null)
                    {
                        this.ThreadID = this.ID;
                    }
                    else

                    {
                        this.ThreadID = xePlayList.Element("ThreadID").Value;
                    }

                    this.Subject = xePlayList.Element("Subject").Value;

                    System.DateTime result;

                    // The element is checked before parsing because reading Value on a missing
                    // element would throw and skip the remaining header fields.
                    if (xePlayList.Element("DateCreated") != null
                         && DateTime.TryParse(xePlayList.Element("DateCreated").Value, out result) == true)
                    {
                        this.DateCreated = result;
                    }

                    this.Tag = xePlayList.Element("Tag").Value;

                    // Overwrites the fields of the Owner object created with this reader rather
                    // than replacing the object.
                    this.Owner.ID = xePlayList.Element("SenderID").Value;
                    this.Owner.Name = xePlayList.Element("SenderName").Value;
                    this.Owner.EmailAddress = xePlayList.Element("SenderEmail").Value;

                    this.Recipients = new List<TelmeToUser>();

                    // Each Recipient under each Recipients element becomes one user. Missing ID,
                    // EmailAddress or Name sub-elements leave that field at its default rather
                    // than failing.
                    foreach (var xeRecipients in xePlayList.Descendants("Recipients"))
                    {
                        foreach (var xeRecipient in xeRecipients.Descendants("Recipient"))
                        {

                            TelmeToUser recip = new TelmeToUser();

                            if (xeRecipient.Element("ID") != null)
                            {
                                recip.ID = xeRecipient.Element("ID").Value;
                            }

                            if (xeRecipient.Element("EmailAddress") != null)
                            {
                                recip.EmailAddress = xeRecipient.Element("EmailAddress").Value;
                            }

                            if (xeRecipient.Element("Name") != null)
                            {
                                recip.Name = xeRecipient.Element("Name").Value;
                            }

                            // The avatar address is built from the recipient ID; with no ID
                            // element the ID part is empty.
                            recip.Avatar = "https://userfiles.example/" + recip.ID + "/userprofile/Avatar.jpg";

                            this.Recipients.Add(recip);
                        }

                    }


                }

                catch (Exception ex)
                {
                    // Appends rather than replaces, so an earlier message from the document load
                    // stays in front.
                    this.Error += ex.Message;
                }

                // Searches File elements anywhere in the document, not only under PlayListItems.
                foreach (var xeFile in from e in doc.Descendants("File") select e)
                {
                    Calrorio.PlayListItem item = new PlayListItem();

                    if (xeFile.Element("URL") != null)
                    {
                        item.URL = xeFile.Element("URL").Value;
                    }

                    if (xeFile.Element("Description") != null)
                    {
                        item.Description = xeFile.Element("Description").Value;
                    }

                    if (xeFile.Element("Name") != null)
                    {
                        String name = xeFile.Element("Name").Value;
                        item.FileName = PlayListReader.CleanBadCharsFromFileName(name);
                    }

                    if (xeFile.Element("DownloadURL") != null)
                    {
                        item.DownloadURL = xeFile.Element("DownloadURL").Value;
                    }

                    if (xeFile.Element("ThumbnailURL") != null)
                    {
                        item.ThumbnailURL = xeFile.Element("ThumbnailURL").Value;
                    }

                    // Candidate local path inside the package. With PackagePath null this starts
                    // with a bare backslash and only serves the folder check below.
                    String fn = this.PackagePath + "\\" + item.FileName;

                    bool bInPackage = IsInsidePackageFolder(fn);

                    // In package mode a name that resolves outside the folder, such as one
                    // containing "..\", drops the item entirely. In URL mode nothing is dropped
                    // here.
                    if (!bInPackage && this.PackagePath != null)
                    {
                        continue;
                    }

                    if (!bInPackage || !File.Exists(fn))
                    {
                        if (String.IsNullOrEmpty(item.URL))
                        {
                            fn = this.BaseURL + item.FileName;
                        }

                        else
                        {
                            fn = item.URL;
                        }
                    }

                    /* guess file type */
                    item.FileType = fn.Substring(fn.Length - 4).ToLower();

                    /* if added, specify file type */
                    if (xeFile.Element("FileType") != null)
                    {
                        // An explicit FileType replaces the guess taken from the last four
                        // characters of fn, where "clip.MP4" gives ".mp4". An fn shorter than four
                        // characters makes that guess throw, which fails the whole load.
                        item.FileType = xeFile.Element("FileType").Value;
                    }

                    // Files named like "x_thumbnail.jpg" are not added as items; PlayListItem
                    // derives these names itself through Thumbnail and AlternateThumbnail.
                    if (item.FileName == null || !item.FileName.EndsWith("_thumbnail.jpg"))
                    {
                        if (this.PackagePath != null)
                        {
                            // In package mode FileName changes from the bare name to the resolved
                            // path or URL held in fn.
                            item.FileName = fn;     // give full path file name

                            int nSize = 0;

                            if (xeFile.Element("Size") != null)
                            {
                                // A missing or unparsable Size leaves 0, since TryParse writes 0
                                // on failure.
                                Int32.TryParse(xeFile.Element("Size").Value, out nSize);
                            }

                            item.Size = nSize;
                        }

                        else if (item.URL != null && item.URL.Contains("youtube.com"))
                        {
                            // URL mode only: a link containing youtube.com is tagged "youtube" and
                            // keeps its URL as given.
                            item.FileType = "youtube";
                        
                        }

                        else

                        {
                            // Other URL mode items get the resolved address in URL, while FileName
                            // keeps the cleaned bare name.
                            item.URL = fn;
                        }

                        this.PlayListItems.Add(item);
                    }
                }
            }

            catch (Exception ex)
            {

                // Replaces any earlier Error text; the items added before the failure stay in
                // PlayListItems.
                this.Error = "Invalid playlist format:" + ex.Message;

                return false;
            }

            return true;
        }


        /// <summary>
        /// Checks whether strPath resolves inside PackagePath, or inside the current directory when
        /// PackagePath is empty.
        /// </summary>
        private bool IsInsidePackageFolder(string strPath)
        {
            try
            {
                string strBase = Path.GetFullPath(String.IsNullOrEmpty(this.PackagePath) ? "." : this.PackagePath);
                // The trailing separator stops a sibling folder from matching. With base
                // "C:\pkg\", the path "C:\pkg2\a.mp4" is rejected, while "C:\pkg\a.mp4" passes.
                strBase = strBase.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

                string strFull = Path.GetFullPath(strPath);

                // Compared case-insensitively, as Windows paths are.
                return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
            }

            catch (Exception)
            {
                // A path that GetFullPath cannot resolve counts as outside the folder.
                return false;
            }
        }

        /// <summary>
        /// Removes only the characters Path.GetInvalidPathChars reports, for example a tab, so
        /// "a\tb.mp4" becomes "ab.mp4". Separators and ".." remain, which is why LoadPlayList also
        /// checks the folder.
        /// </summary>
        public static string CleanBadCharsFromFileName(string strName)
        {
            String strBadChars = new string(System.IO.Path.GetInvalidPathChars());

            string strNewName = string.Empty;

            foreach (char ch in strName)
            {
                // Builds the result one character at a time, so the cost grows with the square of
                // the name length.
                if (strBadChars.IndexOf(ch) < 0)
                {
                    strNewName += ch;
                }
            }

            return strNewName;
        }


        /// <summary>
        /// Picks a color from the extension of the first item only: blue for video, red for mp3,
        /// green for images, gray otherwise.
        /// </summary>
        public System.Windows.Media.Color BaseBackgroundColor
        {
            get
            {
                System.Windows.Media.Color col;

                // The empty case is checked first so that the index access below cannot go out of
                // range.
                if (this.ItemCount == 0)
                {
                    return System.Windows.Media.Colors.Purple;
                }

                // Uses the path text rather than the item FileType, so a "youtube" item gets the
                // color that its URL's last four characters select.
                String fn = PlayListItems[0].FileName ?? PlayListItems[0].URL;
                String fileType = fn.Substring(fn.Length - 4).ToLower();

                switch (fileType)
                {
                    case ".wmv":
                    case ".mov":
                    case ".mp4":
                    case ".avi":
                    case ".mts":
                        {
                            col = System.Windows.Media.Colors.Blue;

                            break;
                        }

                    case ".mp3":
                        {
                            col = System.Windows.Media.Colors.Red;

                            break;
                        }

                    case ".jpg":
                    case ".png":
                    case ".gif":
                    case ".bmp":
                        {
                            col = System.Windows.Media.Colors.Green;

                            break;
                        }

                    default:
                        {
                            col = System.Windows.Media.Colors.Gray;

                            break;
                        }
                }

                return col;
            }
        }

        /// <summary>
        /// Builds a new vertical brush on each read: black at the top and bottom, with
        /// BaseBackgroundColor in the middle.
        /// </summary>
        public System.Windows.Media.Brush FolderItemBackground
        {
            get
            {
                System.Windows.Media.LinearGradientBrush backgroundBrush = new System.Windows.Media.LinearGradientBrush();

                backgroundBrush.StartPoint = new System.Windows.Point(0.5, 0);
                backgroundBrush.EndPoint = new System.Windows.Point(0.5, 1);

                System.Windows.Media.GradientStop backgroundGradient0 = new System.Windows.Media.GradientStop();

                backgroundGradient0.Offset = 0.0;
                backgroundGradient0.Color = System.Windows.Media.Colors.Black;
                backgroundBrush.GradientStops.Add(backgroundGradient0);

                System.Windows.Media.GradientStop backgroundGradient = new System.Windows.Media.GradientStop();

                backgroundGradient.Offset = 0.5;
                backgroundGradient.Color = this.BaseBackgroundColor;
                backgroundBrush.GradientStops.Add(backgroundGradient);

                System.Windows.Media.GradientStop backgroundGradient1 = new System.Windows.Media.GradientStop();

                backgroundGradient1.Offset = 1.0;
                backgroundGradient1.Color = System.Windows.Media.Colors.Black;
                backgroundBrush.GradientStops.Add(backgroundGradient1);

                return backgroundBrush;
            }
        }

        /// <summary>
        /// Indexes the list directly, so an index outside 0 to ItemCount - 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public PlayListItem GetItem(int nIndex)
        {
            return this.PlayListItems[nIndex];
        }

        public Int32 ItemCount
        {
            get
            {
                return this.PlayListItems.Count;
            }
        }
    }


    /// <summary>
    /// One playable entry filled in by PlayListReader.LoadPlayList; the thumbnail properties derive
    /// image paths from its FileName.
    /// </summary>
    public class PlayListItem
    {
        public void RefreshDownloadURL()
        {

        }

        public string URL
        {
            get;
            set;
        }

        public string DownloadURL
        {
            get;
            set;
        }

        public string ThumbnailURL
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public string FileType
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string Tag
        {
            get;
            set;
        }

        public double Size
        {
            get;
            set;
        }

        public bool Selected
        {
            get;
            set;
        }

        public string Thumbnail
        {
            get
            {
                if (!String.IsNullOrEmpty(this.ThumbnailURL))
                {
                    return this.ThumbnailURL;
                }

                else
                {
                    // Uses the last three characters of FileName, with no dot, so "clip.MP4" gives
                    // "mp4". A null FileName throws here.
                    String fn = this.FileName;

                    String fileType = fn.Substring(fn.Length - 3);

                    switch (fileType.ToLower())
                    {
                        case "jpg":
                        case "png":
                        case "bmp":
                        case "gif":
                            {
                                return fn;
                            }

                        case "wmv":
                        case "mov":
                        case "avi":
                        case "mp4":
                        case "mts":
                            {
                                // Video thumbnails sit beside the video with a suffix, so
                                // "clip.mp4" maps to "clip.mp4_thumbnail.jpg".
                                return fn + "_thumbnail.jpg";
                            }

                        case "mp3":
                            {
                                return App.GetImagePath("VoiceMail.png");
                            }

                        default:
                            {
                                return App.GetImagePath("Attachment.png");
                            }
                    }

                }

            }
        }

        /// <summary>
        /// Same as Thumbnail, except that for video it removes a "_converted.mp4" suffix before
        /// adding "_thumbnail.jpg".
        /// </summary>
        public string AlternateThumbnail
        {
            get
            {
                if (!String.IsNullOrEmpty(this.ThumbnailURL))
                {
                    return this.ThumbnailURL;
                }

                else
                {
                    String fn = this.FileName;

                    String fileType = fn.Substring(fn.Length - 3);

                    switch (fileType.ToLower())
                    {
                        case "jpg":
                        case "png":
                        case "bmp":
                        case "gif":
                            {
                                return fn;
                            }

                        case "wmv":
                        case "mov":
                        case "avi":
                        case "mp4":
                        case "mts":
                            {
                                String thumbnail = fn;

                                // Everything from the first "_converted.mp4" on is removed, so
                                // "clip.mov_converted.mp4" maps to "clip.mov_thumbnail.jpg".
                                int nIndex = thumbnail.IndexOf("_converted.mp4");

                                if (nIndex != -1)
                                {
                                    thumbnail = thumbnail.Remove(nIndex);
                                }

                                thumbnail += "_thumbnail.jpg";

                                return thumbnail;
                            }


                        case "mp3":
                            {
                                return App.GetImagePath("VoiceMail.png");
                            }

                        default:
                            {
                                return App.GetImagePath("Attachment.png");
                            }
                    }

                }

            }
        }

    }
}
