/*
 * Represents one contact as a TelmeToUser with local disk state, WPF change notifications and
 * per-page selection. Each contact owns a folder named by its ID under the shared contacts root.
 * Edited and deleted status live there as flag files, and the avatar is cached there as
 * Avatar.jpg. UpdateAvatar refreshes that file through SSFile when it is missing, empty or over a
 * day old, and PropertyChanged tells bound views to reload it. Selection is kept per page object,
 * and the previous page is remembered so its selection can be cleared.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.IO;
using TelmeTo.ServiceReference;

namespace TelmeTo
{
    [Serializable()]
    [DataContract(Name = "SSContact", Namespace = "http://www.mitaren.com")]
    public class SSContact : TelmeToUser, INotifyPropertyChanged
    {
        private SSPackageList PackageList;
        /// <summary>
        /// Selection state keyed by page object; a page that is not in the map counts as not
        /// selected.
        /// </summary>
        private Dictionary<Object, bool> Selections = new Dictionary<Object, bool>();

        public SSContact(SSPackageList packageList)
        {
            PackageList = packageList;
        }

        public string ContactDirectory()
        {
            // Creates the folder on demand, so every caller, including the flag path getters, has
            // the side effect of making it. With an empty ID the path is the root plus a trailing
            // separator.
            string strDir = SSPackageList.RootContactsStoragePath + "\\" + ID;
            if (!Directory.Exists(strDir))
                Directory.CreateDirectory(strDir);
            return strDir;
        }

        private string DeletedFlagPath
        {
            get { return ContactDirectory() + "\\" + "deleted.flag"; }
        }

        private string EditedFlagPath
        {
            get { return ContactDirectory() + "\\" + "edited.flag"; }
        }

        public bool IsEdited
        {
            // Edited state is whether the flag file exists, not what it contains.
            get { return File.Exists(EditedFlagPath); }
            set
            {
                if (value == true)
                {
                    // WriteStringToFile appends, so setting true again adds another timestamp line
                    // while the state stays the same.
                    WriteStringToFile(DateTime.Now.ToString(), EditedFlagPath);
                }
                else
                {
                    try
                    {
                        // Delete errors are swallowed, so a failed clear leaves IsEdited reading
                        // true.
                        File.Delete(EditedFlagPath);
                    }
                    catch
                    {
                    }
                }
            }

        }

        public bool IsDeleted
        {
            get
            {
                // Returns before the path is built, so a contact without an ID reports not deleted
                // and no folder is created.
                if (string.IsNullOrEmpty(ID)) return false;
                return File.Exists(DeletedFlagPath);
            }
            set
            {
                if (value == true)
                {
                    WriteStringToFile(DateTime.Now.ToString(), DeletedFlagPath);
                }
                else
                {
                    try
                    {
                        File.Delete(DeletedFlagPath);
                    }
                    catch
                    {
                    }
                }
            }

        }

        static public TelmeToUser GetContactFromEmailAddress(string strEmail)
        {
            try
            {
                // Any exception, whether from getting the client or from the call itself, becomes
                // a null result.
                return SSManifest.GetServiceClient().GetContact(strEmail);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public System.Windows.Media.ImageSource ContactAvatar
        {
            get
            {
                string strPath = null;
                // Builds the path directly instead of through ContactDirectory, so reading the
                // avatar never creates a folder.
                if (!string.IsNullOrEmpty(SSPackageList.RootContactsStoragePath))
                {
                    strPath = SSPackageList.RootContactsStoragePath + "\\" + ID + "\\" + "Avatar.jpg";
                }

                if (!string.IsNullOrEmpty(strPath) && File.Exists(strPath))
                {
                    try
                    {
                        BitmapImage bi = new BitmapImage();
                        bi.BeginInit();
                        // OnLoad decodes the whole file during EndInit and releases it, so a later
                        // download can overwrite Avatar.jpg. IgnoreImageCache stops WPF from
                        // returning a bitmap cached earlier for the same path.
                        bi.CacheOption = BitmapCacheOption.OnLoad;
                        bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        bi.UriSource = new Uri(strPath);
                        bi.EndInit();
                        return bi;
                    }
                    catch
                    {
                        // A missing root, a missing file or an undecodable image all give null.
                        return null;
                    }
                }

                return null;
            }
        }

        public void Update()
        {
            if (PropertyChanged != null)
            {
                // Raises change notices for the displayed fields, then refreshes the avatar.
                PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                PropertyChanged(this, new PropertyChangedEventArgs("EmailAddress"));
                PropertyChanged(this, new PropertyChangedEventArgs("LastContact"));
            }
            UpdateAvatar();
        }

        bool Updating;
        public bool UpdateAvatar()
        {
            if (Updating) return false;
            Updating = true;
            try
            {
                // Notifies first so bindings show the cached file right away, before any download
                // starts.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AvatarImage"));
                string destFile = ContactDirectory() + "\\" + "Avatar.jpg";
                bool Download = false;
                FileInfo fi = new FileInfo(destFile);
                var timespan = DateTime.Now - fi.LastWriteTime;
                // For example, a file last written 30 hours ago gives TotalHours 30, which is
                // above 24, so it is fetched again. A zero-length file is refetched whatever its
                // age.
                if (!fi.Exists || (timespan.TotalHours > 24) || fi.Length == 0)
                {
                    Download = true;
                }

                if (Download)
                {
                    // SSFile calls DownloadDone when it finishes, which raises the same notice so
                    // the new image is read.
                    SSFile.DownloadUserAvatar(destFile, ID, DownloadDone);
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception, such as failing to create the folder, returns false. True only
                // means no exception occurred, not that a download happened.
                return false;
            }
        }

        private void DownloadDone(string str)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("AvatarImage"));
        }


        public bool IsMatch(SSContact contact)
        {
            // Only non-empty values on this contact are compared, so two contacts that both lack
            // an ID do not match on ID. The comparison is ordinal and case-sensitive, and any one
            // equal identifier among ID, email and FacebookID is enough.
            if (!string.IsNullOrEmpty(ID) && contact.ID == ID)
                return true;
            if (!string.IsNullOrEmpty(EmailAddress) && contact.EmailAddress == EmailAddress)
                return true;
            if (!string.IsNullOrEmpty(FacebookID) && contact.FacebookID == FacebookID)
                return true;

            return false;
        }

        public SSContact(TelmeToUser user)
        {
            // Copies the service user's fields; PackageList is left null.
            EmailAddress = user.EmailAddress;
            Name = user.Name;
            ID = user.ID;
            LastUpdate = user.LastUpdate;
            DateCreated = user.DateCreated;
            FacebookID = user.FacebookID;
            Password = user.Password;
            Result = user.Result;
        }

        /// <summary>
        /// Exposes LastUpdate under another name and announces changes to it.
        /// </summary>
        public DateTime LastContact
        {
            set
            {
                LastUpdate = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("LastContact"));
            }
            get
            {
                return LastUpdate;
            }
        }

        public SSContact(string strRecipient)
        {
            Recipient = strRecipient;
        }

        private string Recipient
        {
            set
            {
                string strRecipient = value;

                strRecipient = strRecipient.Replace('<', ' ');
                strRecipient = strRecipient.Replace('>', ' ');
                strRecipient = strRecipient.Replace('[', ' ');
                strRecipient = strRecipient.Replace(']', ' ');
                strRecipient = strRecipient.Replace('(', ' ');
                strRecipient = strRecipient.Replace(')', ' ');
                strRecipient = strRecipient.Trim();

                int nIndex = strRecipient.IndexOf('@');
                // An '@' at index 0 or 1 throws, so the text before '@' must be at least two
                // characters long.
                if (nIndex < 2) throw new Exception("Invalid email address... it should be validated by the time it reaches here");

                // Walks back from '@' to the nearest space, which separates the display name from
                // the address. For example, "Name <ab@c>" becomes "Name  ab@c" with '@' at 8; the
                // walk stops at the space at 5, giving address "ab@c" and name "Name". A bare
                // "ab@c" walks down to 0 and leaves an empty name.
                while (nIndex > 0)
                {
                    if (strRecipient[nIndex] == ' ') break;
                    nIndex--;
                }

                EmailAddress = strRecipient.Substring(nIndex).Trim();
                Name = strRecipient.Substring(0, nIndex).Trim();
            }
        }

        public SSContact(string strName, string strEmailAddress)
        {
            Name = strName;
            EmailAddress = strEmailAddress;
            // When the display name is just the address, the part before '@' is used instead;
            // "ab@c" for both gives the name "ab".
            if (Name == EmailAddress)
            {
                Name = EmailAddress.Substring(0, EmailAddress.IndexOf('@'));
            }
            OnPropertyChanged("Name");
            OnPropertyChanged("EmailAddress");
            OnPropertyChanged("AvatarImage");
        }

        public SSContact()
        {
        }

        private void OnPropertyChanged(string str)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(str));
        }
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// m_LastPage holds the page that was assigned before the current one.
        /// </summary>
        object m_LastPage;
        object m_Page;

        public object Page
        {
            get { return m_Page; }
            set
            {
                // Each assignment shifts the current page into m_LastPage, even when the same page
                // is assigned twice.
                m_LastPage = m_Page;
                m_Page = value;
            }
        }

        public bool ReverseLastSelection()
        {
            // Needs at least one recorded selection and a previous page. Writing false adds an
            // entry for that page if it had none, and no change notice is raised.
            if (Selections.Count > 0 && m_LastPage != null)
            {
                Selections[m_LastPage] = false;
                return true;
            }
            return false;
        }

        private bool _selected;
        public bool Selected
        {
            get
            {
                if (Page == null)
                    return false;
                else
                {
                    // A page that was never assigned a value reads as unselected.
                    return Selections.ContainsKey(Page) && Selections[Page];
                }
            }
            set
            {
                {
                    // The assigned value is stored as the state for this page.
                    bool current = value;
                    // With no page the value lands in _selected, which the getter never reads, so
                    // Selected stays false.
                    if (Page == null)
                        _selected = current;
                    else if (Selections.ContainsKey(Page))
                        Selections[Page] = current;
                    else
                        Selections.Add(Page, current);
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                }
            }
        }

        public static string LoadFileIntoString(string strFileName)
        {
            // A missing file yields an empty string. The content is trimmed, so the trailing
            // newline that WriteStringToFile adds is removed.
            if (!File.Exists(strFileName)) return "";
            string str;
            using (StreamReader reader = new StreamReader(strFileName))
            {
                str = reader.ReadToEnd();
            }
            return str.Trim();
        }
        /// <summary>
        /// Static, so writes from all contacts are serialized, not only writes from one instance.
        /// </summary>
        static object lockobject = new object();
        public void WriteStringToFile(string str2Write, string strFile)
        {
            lock (lockobject)
            {
                // The true argument appends to the file and creates it if it is absent.
                using (StreamWriter sw = new StreamWriter(strFile, true))
                {
                    sw.WriteLine(str2Write);
                }
            }
        }
    }
}
