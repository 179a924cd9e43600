/*
 * Reads a package description from XML, either package.xml inside a local folder or an open reader
 * paired with a base URL, and copies ID, Subject, DateCreated, Tag, OwnerName and Thumbnail from
 * the package element. LoadPackage returns false and stores parse failures in Error instead of
 * throwing. ThumbnailUrl resolves a relative thumbnail against whichever of folder or base URL was
 * given. A static helper strips characters that are invalid in file names.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml; 
using System.Xml.Linq;

namespace Calrorio
{
    /// <summary>
    /// Handles parsing package.xml file.
    /// </summary>
    public class PackageXMLReader
    {
        public string ID { get; set; }
        public string Subject { get; set; }
        public DateTime DateCreated { get; set; }
        public string Tag { get; set; }
        public string PackagePath;
        public string Thumbnail { get; set; }
        public string ThumbnailUrl
        {
            // An absolute "http" value, matched case-insensitively, is returned as is. With only a
            // base URL, the two parts join with one slash: "base/" and "/t.jpg" give "base/t.jpg".
            // Otherwise the thumbnail is combined with the package folder.
            get
            {
                if (Thumbnail == null)
                    return null;
                if (Thumbnail.ToLower().StartsWith("http"))
                    return Thumbnail;
                else if (this.PackagePath == null && this.BaseURL != null)
                    return this.BaseURL.TrimEnd('/') + "/" + Thumbnail.TrimStart('/');
                else
                    return Path.Combine(this.PackagePath, Thumbnail);
            }
        }
        public System.Collections.Generic.List<TelmeTo.ServiceReference.TelmeToUser> Recipients { get; set; }
        public string OwnerName { get; set; }

        public string Error { get; set; }
        /// <summary>
        /// Set only by the constructor that takes a reader.
        /// </summary>
        private string BaseURL;

        public PackageXMLReader(string strPackagePath)
        {
            this.PackagePath = strPackagePath;

            // The package description is read from package.xml inside the given folder.
            XmlReader reader = XmlReader.Create(strPackagePath + "\\package.xml");
            LoadPackage(reader);
            reader.Close();
        }

        public PackageXMLReader() {}

        public PackageXMLReader(string strBaseURL, XmlReader reader)
        {
            this.BaseURL = strBaseURL;
            LoadPackage(reader);
        }

        public string ReadFileIntoString(string strFileName)
        {
            string strFileContents;
            // The true argument lets the reader detect the encoding from a byte order mark.
            using (StreamReader sr = new StreamReader(strFileName, true))
            {
                strFileContents = sr.ReadToEnd();
                sr.Close();
            }
            return strFileContents;
        }

        /// <summary>
        /// If loading from the reader fails and the reader is in an error state, the file named by
        /// its BaseURI is reread and trimmed, which removes leading whitespace that XML forbids
        /// before a declaration, then parsed again. Any other failure returns null, so
        /// LoadPackage's Descendants call throws and reports an invalid format.
        /// </summary>
        private XDocument LoadXDocumentFromXMLReader(XmlReader reader)
        {
            try
            {
                return XDocument.Load(reader);
            }
            catch (Exception)
            {
                try
                {
                    if (reader.ReadState == ReadState.Error)
                    {
                        string strFile = new Uri(reader.BaseURI).LocalPath;
                        string strPackageContents = ReadFileIntoString(strFile).Trim();
                        return XDocument.Parse(strPackageContents);
                    }
                    return null;
                }
                catch (Exception Ex)
                {
                    this.Error = Ex.Message;
                    return null;
                }                
            }
        }

        private bool LoadPackage(XmlReader reader)
        {
            try
            {
                XDocument xdoc = LoadXDocumentFromXMLReader(reader);

                // Tries "packagelistitem", then "package", then "Package". SingleOrDefault throws
                // on duplicates, and the last Single throws when nothing matches; the outer catch
                // turns either into an Error and false.
                XElement package = (from c in xdoc.Descendants("packagelistitem") select c).SingleOrDefault<XElement>();
                if (package == null)
                    package = (from c in xdoc.Descendants("package") select c).SingleOrDefault<XElement>();
                if (package == null)
                    package = (from c in xdoc.Descendants("Package") select c).Single<XElement>();
                try
                {
                    // Each field is optional; a missing element or an unparsable date leaves the
                    // property unchanged.
                    if (package.Element("ID") != null)
                        this.ID = package.Element("ID").Value;
                    if (package.Element("Subject") != null)
                        this.Subject = package.Element("Subject").Value;
                    DateTime dt;
                    if (package.Element("DateCreated") != null)
                        if (DateTime.TryParse(package.Element("DateCreated").Value, out dt))
                            this.DateCreated = dt;
                    if (package.Element("Tag") != null)
                        this.Tag = package.Element("Tag").Value;
                    if (package.Element("OwnerName") != null)
                        this.OwnerName = package.Element("OwnerName").Value;
                    if (package.Element("Thumbnail") != null)
                        this.Thumbnail = package.Element("Thumbnail").Value;
                }
                catch (Exception Ex)
                {
                    // Appended, so an earlier message from the document load is kept.
                    this.Error += Ex.Message;
                }                
            }
            catch (Exception ex)
            {
                this.Error = "Invalid package format:" + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drops every character that Path.GetInvalidFileNameChars lists and keeps all others in order;
        /// an empty name returns an empty string.
        /// </summary>
        public static string CleanBadCharsFromFileName(string strName)
        {
            // Joined into a string so IndexOf can test each character; e.g. on Windows "a:b?c"
            // becomes "abc".
            string strBadChars = new string(Path.GetInvalidFileNameChars());
            string strNewName = "";

            foreach (char ch in strName)
            {
                if (strBadChars.IndexOf(ch) < 0)
                    strNewName += ch;
            }
            return strNewName;
        }
    }
}
