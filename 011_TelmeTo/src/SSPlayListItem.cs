/*
 * Holds one playlist entry's fields and serialises them into a "File" XML element through
 * CreateFileNode. Fields left null or empty produce no element. The only exception is Description:
 * an empty Description element is added when a file path is set. When a local file path is set,
 * the name, full name, size and a Description can be taken from it. The Thumbnail property picks
 * an image path from ThumbnailURL, or failing that from the file extension.
 */
using System.IO;
using System.Web;
using System.Xml;

namespace TelmeTo
{
    public class SSPlayListItem
    {

        public string Name;
        public string Title;
        string filePath;
        public string URL;
        public string ThumbnailURL;
        public string DownloadURL;
        public string Description;
        public string HtmlFilePath;
        public string PdfFilePath;
        public bool Converting;
        public string ConversionParameters;
        public string CheckSum;
        public long FileSize;
        public string FileSizeString;
        public string Source;
        public string Info;
        /// <summary>
        /// Builds the element from scratch on each call, and nothing on the item is changed. bDraft
        /// only decides whether the local file's full path is written out. Elements appear in the
        /// order of the blocks below.
        /// </summary>
        public XmlNode CreateFileNode(XmlDocument doc, bool bDraft)
        {
            // Counts how far serialisation got, so a failure can be placed. With URL set, a
            // failure while writing CheckSum reports "debug flag:3": 1 after URL, 2 before
            // FileSize, 3 before CheckSum. A successful run ends one higher.
            int FlagForDebugging = 0;
            try
            {
                XmlNode fileNode = doc.CreateElement("File");

                if (!string.IsNullOrEmpty(URL))
                {
                    XmlNode url = doc.CreateElement("URL");
                    // HtmlEncode escapes characters such as & and < first, so assigning to
                    // InnerXml parses the value as text rather than as markup.
                    url.InnerXml = HttpUtility.HtmlEncode(URL);
                    // LastChild is null on an empty element, and InsertAfter with a null reference
                    // inserts at the start; each call therefore appends.
                    fileNode.InsertAfter(url, fileNode.LastChild);
                    FlagForDebugging++;
                }

                if (!string.IsNullOrEmpty(Name))
                {
                    XmlNode name = doc.CreateElement("Name");
                    name.InnerXml = HttpUtility.HtmlEncode(Name);
                    fileNode.InsertAfter(name, fileNode.LastChild);
                }

                // And maybe a FileSize attribute & CheckSum tag

                if (FileSize > 0)
                {
                    FlagForDebugging++;
                    XmlNode fileSize = doc.CreateElement("FileSize");
                    fileSize.InnerXml = FileSize.ToString();
                    fileNode.InsertAfter(fileSize, fileNode.LastChild);
                    FlagForDebugging++;
                    XmlNode checkSum = doc.CreateElement("CheckSum");
                    checkSum.InnerXml = this.CheckSum;
                    fileNode.InsertAfter(checkSum, fileNode.LastChild);
                }



                if (!string.IsNullOrEmpty(DownloadURL))
                {
                    XmlNode downloadURL = doc.CreateElement("DownloadURL");
                    downloadURL.InnerXml = HttpUtility.HtmlEncode(DownloadURL);
                    fileNode.InsertAfter(downloadURL, fileNode.LastChild);
                }

                if (!string.IsNullOrEmpty(ThumbnailURL))
                {
                    XmlNode thumbnailURL = doc.CreateElement("ThumbnailURL");
                    thumbnailURL.InnerXml = HttpUtility.HtmlEncode(ThumbnailURL);
                    fileNode.InsertAfter(thumbnailURL, fileNode.LastChild);
                }

                if (!string.IsNullOrEmpty(Description))
                {
                    XmlNode description = doc.CreateElement("Description");
                    description.InnerXml = HttpUtility.HtmlEncode(Description);
                    fileNode.InsertAfter(description, fileNode.LastChild);
                }

                if (!string.IsNullOrEmpty(HtmlFilePath))
                {
                    XmlNode htmlFilePath = doc.CreateElement("HtmlFilePath");
                    htmlFilePath.InnerXml = HttpUtility.HtmlEncode(HtmlFilePath);
                    fileNode.InsertAfter(htmlFilePath, fileNode.LastChild);
                }

                if (!string.IsNullOrEmpty(PdfFilePath))
                {
                    XmlNode pdfFilePath = doc.CreateElement("PdfFilePath");
                    pdfFilePath.InnerXml = HttpUtility.HtmlEncode(PdfFilePath);
                    fileNode.InsertAfter(pdfFilePath, fileNode.LastChild);
                }


                // Entries derived from the local file. FilePath goes through the property, which
                // simply returns the backing filePath field.
                if (!string.IsNullOrEmpty(FilePath))
                {
                    FileInfo finfo = new FileInfo(FilePath);

                    // The file's own name is used only when Name is empty, so a Name element is
                    // never written twice.
                    if (string.IsNullOrEmpty(Name))
                    {
                        XmlNode name = doc.CreateElement("Name");
                        name.InnerXml = HttpUtility.HtmlEncode(finfo.Name);
                        fileNode.InsertAfter(name, fileNode.LastChild);
                    }

                    // add FullFileName attribute


                    if (bDraft)
                    {
                        // The full path goes only into draft output.
                        XmlNode fullName = doc.CreateElement("FullName");
                        fullName.InnerXml = HttpUtility.HtmlEncode(finfo.FullName);
                        fileNode.InsertAfter(fullName, fileNode.LastChild);
                    }

                    // Size is written only when the file exists on disk. A path that is set but
                    // missing still yields the Name, FullName and Description entries.
                    if (!string.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
                    {
                        XmlNode size = doc.CreateElement("Size");
                        size.InnerXml = SSFile.GetFileSize(FilePath).ToString();
                        fileNode.InsertAfter(size, fileNode.LastChild);

                    }

                    if (string.IsNullOrEmpty(Description))
                    {
                        // Gives items that point at a local file a Description element even when
                        // the text is empty.
                        XmlNode description = doc.CreateElement("Description");
                        description.InnerXml = "";
                        fileNode.InsertAfter(description, fileNode.LastChild);

                    }
                }

                if (!string.IsNullOrEmpty(FileType))
                {
                    XmlNode fileType = doc.CreateElement("FileType");
                    // InnerText escapes the value itself, which is why FileType has no HtmlEncode
                    // call.
                    fileType.InnerText = FileType;
                    fileNode.InsertAfter(fileType, fileNode.LastChild);
                }

                if (!string.IsNullOrEmpty(Info))
                {
                    XmlNode fileType = doc.CreateElement("Info");
                    fileType.InnerXml = HttpUtility.HtmlEncode(Info);
                    fileNode.InsertAfter(fileType, fileNode.LastChild);
                }


                FlagForDebugging++;
                return fileNode;
            }
            catch (System.Exception e)
            {
                // Only the message and the debug flag are kept. The original exception's type and
                // stack trace are not attached to the new exception.
                throw new System.Exception(e.Message + " debug flag:" + FlagForDebugging.ToString());
            }


        }

        public void RefreshDownloadURL()
        {
        }

        public string FileName { get; set; }
        public string FileType { get; set; }
        public string Tag { get; set; }
        public object RatingsAndCommentsData { get; set; }

        public double Size { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// ThumbnailURL wins when it is non-empty. Otherwise the lower-cased last three characters
        /// of FileName choose the result, so FileName must be non-null and at least three
        /// characters long.
        /// </summary>
        public string Thumbnail
        {
            get
            {
                if (!string.IsNullOrEmpty(ThumbnailURL))
                {
                    return ThumbnailURL;
                }

                // Example: "clip_converted.mp4" gives "mp4" and becomes "clip_thumbnail.jpg".
                // "photo.jpeg" gives "peg" and falls to the attachment icon. The extension is
                // lower-cased, but the returned path keeps FileName's original case.
                string ext = FileName.ToLower().Substring(FileName.Length - 3);
                switch (ext)
                {
                    case "jpg":
                    case "png":
                    case "bmp":
                    case "gif":
                        return FileName;

                    case "wmv":
                    case "mov":
                    case "avi":
                    case "mp4":
                    case "mts":
                        string s1 = FileName;
                        // Only the first "_converted.mp4" is cut, together with everything after
                        // it. Other video names just get "_thumbnail.jpg" appended to the full
                        // name, extension included.
                        int index = s1.IndexOf("_converted.mp4");
                        if (index != -1) { s1 = s1.Remove(index); }
                        return s1 + "_thumbnail.jpg";

                    case "mp3":
                        return "Images/VoiceMail.png";

                    default:
                        return "Images/Attachment.png";


                }


            }
        }


        public string FilePath
            {
                get { return filePath; }

                set { filePath = value; }
            }
    }
}
