/*
 * Keeps two notification summary files and models an address-book contact for WPF binding.
 * CallNotificationWriter updates the call summary by reading, changing and rewriting it under one
 * lock. ChannelNotificationWriter rebuilds the channel summary from the channel manager on every
 * call. Both go through NotificationSummary's file read and write. Contact keeps per-contact state
 * as files in its own folder: the avatar image and the edited and deleted flags. It finds that
 * folder from ID, or from the contacts book by email when ID is empty. Contact also keeps a
 * selection flag for each hosting page, and ContactSelectedConverter reads it after first pointing
 * the contact at the page from its bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;

using System.Diagnostics;
using System.ComponentModel;
using System.Globalization;


using H.NotifyIcon; // H.NotifyIcon.Wpf serves the Hardcodet TaskbarIcon API under this namespace
using System.Windows.Controls.Primitives;
using Mitaren;
using System.Xml.Serialization;
using System.Net.Http;
using System.Windows.Data;
using TelmeTo;
using System.Windows.Media.Imaging;
using Facebook;
using System.Web;
using EmailLibrary;
using TelmeTo.ServiceReference;
using System.Windows.Threading;

namespace Calrorio
{
    // Static utility class. Records incoming call notifications in
    // CallNotificationSummary.xml in the notifications folder, newest
    // first, and lets the user mark all of them as read.
    public static class CallNotificationWriter
    {
        /// <summary>
        /// Cap on stored call items; with 50 items present, a new insert makes 51 and the oldest
        /// one, at the end of the list, is dropped.
        /// </summary>
        private const int MaxRecentItems = 50;
        private const string FileName = "CallNotificationSummary.xml";
        /// <summary>
        /// Serializes the read, change and write of the call summary across threads in this
        /// process, so two Record or MarkAllRead calls cannot lose each other's update.
        /// </summary>
        private static readonly object _gate = new object();

        // Called every time a new incoming call notification appears.
        // Inserts the call into the RecentItems list (newest first),
        // skips ids that are already there, and trims to MaxRecentItems.
        // UnreadCount is recomputed from the items that are not read yet.
        public static void Record(string notificationsFolder, string id, string title, string subtitle, DateTime timestamp)
        {
            // Without a folder there is nowhere to write, so the call is dropped with no record
            // and no error.
            if (string.IsNullOrEmpty(notificationsFolder)) return;
            try
            {
                lock (_gate)
                {
                    string path = Path.Combine(notificationsFolder, FileName);
                    // Gives a summary with a non-null RecentItems list even when the file is
                    // absent or ReadFromFile returns null.
                    NotificationSummary summary = ReadOrCreate(path);

                    // Dedupe by id if a previous record with the same id is
                    // already present.
                    if (!string.IsNullOrEmpty(id) && summary.RecentItems.Any(i => i.Id == id))
                        return;

                    // A blank id gets a fresh GUID, so such calls are never deduplicated; a
                    // default timestamp is replaced by the current time, and the subtitle fills
                    // both Subtitle and SourceDetail.
                    NotificationItem item = new NotificationItem
                    {
                        Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id,
                        Title = string.IsNullOrEmpty(title) ? "(unknown)" : title,
                        Subtitle = subtitle ?? "",
                        Timestamp = timestamp == default(DateTime) ? DateTime.Now : timestamp,
                        Source = "Calls",
                        SourceDetail = subtitle ?? "",
                        IsRead = false
                    };
                    // Index 0 keeps the list newest first, which is why trimming with Take keeps
                    // the front and drops the oldest.
                    summary.RecentItems.Insert(0, item);
                    if (summary.RecentItems.Count > MaxRecentItems)
                        summary.RecentItems = summary.RecentItems.Take(MaxRecentItems).ToList();

                    // Counted from the list rather than incremented, so trimmed items stop
                    // counting; 50 unread items plus one new call leave 50 unread, not 51.
                    summary.UnreadCount = summary.RecentItems.Count(i => !i.IsRead);
                    summary.LastUpdated = DateTime.Now;

                    NotificationSummary.WriteToFile(summary, path);
                }
            }
            catch (Exception ex)
            {
                // A missed notification record is better than an app crash.
                Debug.WriteLine("[CallNotificationWriter] Record failed: " + ex.Message);
            }
        }

        // Called when the user clears the incoming-call banner. Marks
        // every item in RecentItems as read and zeroes UnreadCount.
        public static void MarkAllRead(string notificationsFolder)
        {
            if (string.IsNullOrEmpty(notificationsFolder)) return;
            try
            {
                lock (_gate)
                {
                    string path = Path.Combine(notificationsFolder, FileName);
                    if (!File.Exists(path)) return; // nothing to mark
                    NotificationSummary summary = ReadOrCreate(path);
                    // Relies on the stored UnreadCount; when it is already zero the file is left
                    // as it is, LastUpdated included.
                    if (summary.UnreadCount == 0) return;
                    foreach (NotificationItem item in summary.RecentItems)
                        item.IsRead = true;
                    summary.UnreadCount = 0;
                    summary.LastUpdated = DateTime.Now;
                    NotificationSummary.WriteToFile(summary, path);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[CallNotificationWriter] MarkAllRead failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Treats a null result from ReadFromFile as no file and builds an empty Calls summary, and
        /// replaces a null item list, so callers can add items without null checks.
        /// </summary>
        private static NotificationSummary ReadOrCreate(string filePath)
        {
            NotificationSummary summary = NotificationSummary.ReadFromFile(filePath);
            if (summary == null)
            {
                summary = new NotificationSummary { ServiceName = "Calls" };
            }
            if (summary.RecentItems == null)
            {
                summary.RecentItems = new List<NotificationItem>();
            }
            return summary;
        }
    }

    // Static utility class.
    // Reads every channel in the channel manager's ChannelSubscriptions,
    // counts unviewed packages and, if any are present, adds up to five
    // unviewed packages per channel as NotificationItem rows. Writes a single
    // ChannelNotificationSummary.xml in the Notifications folder.
    public static class ChannelNotificationWriter
    {
        // Rebuild and write ChannelNotificationSummary.xml from scratch.
        // Idempotent -- safe to call as often as the service wants.
        public static void WriteSummary(string notificationsFolder)
        {
            // Nothing is built or written without a folder.
            if (string.IsNullOrEmpty(notificationsFolder)) return;

            try
            {
                SSChannelManager manager = SSChannel.ChannelManager;
                int totalUnread = 0;
                var items = new List<NotificationItem>();

                // With no manager or no subscriptions the loop is skipped, and an empty summary
                // with zero unread is still written.
                if (manager?.ChannelSubscriptions != null)
                {
                    // ToList copies the subscriptions first, so the loop walks a snapshot rather
                    // than the live collection.
                    foreach (SSChannel channel in manager.ChannelSubscriptions.ToList())
                    {
                        int perChannelUnread = channel.UnviewedPackageCount;
                        // The total counts every unviewed package while only some become items, so
                        // UnreadCount can exceed the item count; three channels with ten unviewed
                        // each give 30 unread but 15 items.
                        totalUnread += perChannelUnread;
                        if (perChannelUnread > 0 && channel.PackageList != null)
                        {
                            // At most five unviewed packages per channel are taken, in the order
                            // GetUnviewedItems returns them, before the sort across channels.
                            foreach (SSPackageListItem pkg in channel.PackageList.GetUnviewedItems().Take(5))
                            {
                                // A package with no ID gets a new GUID on every rebuild, so its
                                // item id differs between writes.
                                items.Add(new NotificationItem
                                {
                                    Id = pkg.ID ?? Guid.NewGuid().ToString(),
                                    Title = pkg.Subject ?? "(no title)",
                                    Subtitle = channel.Name,
                                    Timestamp = pkg.DateCreated,
                                    Source = "Channels",
                                    SourceDetail = channel.Name,
                                    IsRead = false
                                });
                            }
                        }
                    }
                }

                // Sort newest-first across all channels and cap at 20 total.
                items = items.OrderByDescending(i => i.Timestamp).Take(20).ToList();

                // Built fresh on each call, so nothing in the previous file, such as item read
                // state, carries over.
                var summary = new NotificationSummary
                {
                    ServiceName = "Channels",
                    UnreadCount = totalUnread,
                    LastUpdated = DateTime.Now,
                    RecentItems = items
                };

                string filePath = Path.Combine(notificationsFolder, "ChannelNotificationSummary.xml");
                NotificationSummary.WriteToFile(summary, filePath);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[ChannelNotificationWriter] WriteSummary failed: " + ex.Message);
            }
        }
    }
    /// <summary>
    /// Address-book contact that raises PropertyChanged for its bound properties and keeps its
    /// avatar and its edited and deleted flags as files in a per-contact folder.
    /// </summary>
    public class Contact : INotifyPropertyChanged
    {
        /// <summary>
        /// Wraps the path from GetAvatarFromContact in a BitmapImage, so a contact without an
        /// avatar shows the default image.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage GetAvatarBitmapFromContact(Contact contact)
        {
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(GetAvatarFromContact(contact)));
        }

        /// <summary>
        /// Returns the contact's Avatar.jpg path, first restoring it from Avatar.jpg.backup when
        /// only the backup exists; a null contact, an empty folder or no file at all gives the
        /// default Avatar.png.
        /// </summary>
        public static string GetAvatarFromContact(Contact contact)
        {
            if (contact != null)
            {
                // ContactDirectory may look up and set ID and creates the folder, so even this
                // check can change state.
                if (!String.IsNullOrEmpty(contact.ContactDirectory()))
                {
                    string avatarPath = contact.ContactDirectory() + "\\Avatar.jpg";
                    if (File.Exists(avatarPath))
                    {
                        return avatarPath;
                    }
                    else
                    {
                        string avatarBackupPath = avatarPath + ".backup";
                        if (File.Exists(avatarBackupPath))
                        {
                            File.Copy(avatarBackupPath, avatarPath);
                            return avatarPath;
                        }
                    }
                }
            }
            return App.GetImagePath("Avatar.png");
        }
        /// <summary>
        /// UpdateAvatar returns false without doing any work while this is set.
        /// </summary>
        bool Updating = false;

        public Contact()
        {
            
        }

        /// <summary>
        /// Builds the folder path from the contacts root and ID, first filling an empty ID from the
        /// contacts book by email, which raises PropertyChanged for ID. Creates the folder if it is
        /// missing, and every flag and avatar path goes through here.
        /// </summary>
        public string ContactDirectory()
        {
            if (String.IsNullOrEmpty(ID))
            {
                ID=App.ContactsBook.GetUserIDFromEmail(EmailAddress);
            }
            string contactDir = App.GetRootContactsStoragePath() + "\\" + ID;
            if (!Directory.Exists(contactDir))
                Directory.CreateDirectory(contactDir);
            return contactDir;
        }

        /// <summary>
        /// The presence of this file, not its contents, marks the contact deleted.
        /// </summary>
        private string DeletedFlagPath
        {
            get
            {
                return ContactDirectory() + "\\deleted.flag";
            }
        }

        private string EditedFlagPath
        {
            get
            {
                return ContactDirectory() + "\\edited.flag";
            }
        }

        /// <summary>
        /// This identifies the user as the client who added, or edited a contact and therefore should not be overwritten by the service.
        /// or an old contactsbook entry that should be re-interpreted and transfered to the service
        /// </summary>
        public bool IsEdited
        {
            // The state is only whether the flag file exists; the setter writes the current time
            // into it or deletes it.
            get
            {
                return File.Exists(EditedFlagPath);
            }
            set
            {
                if (value)
                {
                    //responsibility for this identity is transferred to the contact
                    //clear the IsEdit key to release
                    App.WriteStringToFile(DateTime.Now.ToString(), EditedFlagPath);
                }
                else
                {
                    // Deletion errors are swallowed, so clearing a flag that is absent or locked
                    // leaves no trace.
                    try
                    {
                        //responsibilty is transferred back to the service
                        File.Delete(EditedFlagPath);
                    }
                    catch { }
                }
            }
        }


        public bool IsDeleted
        {
            get
            {
                // Checked before DeletedFlagPath, so a contact without ID reports not deleted
                // instead of causing a lookup and creating a folder.
                if (String.IsNullOrEmpty(ID))
                    return false;
                return File.Exists(DeletedFlagPath);
            }
            set
            {
                if (value)
                {
                    App.WriteStringToFile(DateTime.Now.ToString(), DeletedFlagPath);
                }
                else
                {
                    try
                    {
                        File.Delete(DeletedFlagPath);
                    }
                    catch { }
                }
            }
        }

        public System.Windows.Media.ImageSource AvatarImage
        {
            get
            {
                // Uses ID, or the contacts book lookup by email when ID is empty and a contacts
                // book exists; unlike ContactDirectory it neither stores the looked-up ID nor
                // creates the folder.
                string contactDir = ID;
                if(App.ContactsBook!=null)
                if (String.IsNullOrEmpty(contactDir))
                {
                    contactDir = App.ContactsBook.GetUserIDFromEmail(EmailAddress);
                }

                string avatarFilePath = App.GetRootContactsStoragePath() + "\\" + contactDir + "\\Avatar.jpg";
                // A non-empty local Avatar.jpg is used first; an empty file returns null without
                // trying the Facebook picture, and a missing file falls through to it.
                if (!String.IsNullOrEmpty(contactDir))
                {
                    FileInfo fi = new FileInfo(avatarFilePath);
                    if (fi.Exists && fi.Length > 0)
                    {
                        try
                        {
                            BitmapImage bi = new BitmapImage();
                            bi.BeginInit();
                            // OnLoad reads the whole image during EndInit, so the file is not held
                            // open afterwards and a later download can overwrite it.
                            bi.CacheOption = BitmapCacheOption.OnLoad;
                            bi.UriSource = new Uri(avatarFilePath);
                            bi.EndInit();
                            return bi;
                        }
                        catch(Exception exx){
                            App.LogException(exx);
                            return null;
                        }
                    }
                    else
                        if (fi.Exists && fi.Length == 0)
                    {
                        return null;
                    }
                }


                // The fallback to the cached Facebook picture needs both SmallAvatar and
                // FacebookID.
                string urlPath = SmallAvatar;


                if (String.IsNullOrEmpty(urlPath))
                {
                    return null;
                }
                if (String.IsNullOrEmpty(FacebookID))
                    return null;

                // Takes the text after the last backslash as the file name; a SmallAvatar ending
                // in \pics\a.jpg gives root\Facebook\<FacebookID>\a.jpg, and a value with no
                // backslash is used whole.
                int iLastSlash = urlPath.LastIndexOf('\\');
                String fileName;
                if (iLastSlash > 0)
                    fileName = urlPath.Substring(iLastSlash + 1);
                else
                    fileName = urlPath;
                String filePath = App.GetRootContactsStoragePath() + "\\Facebook" + "\\" + FacebookID + "\\" + fileName;
                if (!File.Exists(filePath))
                    return null;
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(filePath));
            }
        }

        /// <summary>
        /// Refreshes bindings for Name, EmailAddress and LastContact, then checks whether the
        /// avatar needs downloading.
        /// </summary>
        public void Update()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                PropertyChanged(this, new PropertyChangedEventArgs("EmailAddress"));
                PropertyChanged(this, new PropertyChangedEventArgs("LastContact"));
            }
            UpdateAvatar();
        }

        /// <summary>
        /// Raises AvatarImage so bindings reload the current file, and starts a download when
        /// Avatar.jpg is missing, empty or older than 24 hours. DownloadDone raises AvatarImage
        /// again when the download reports back. Returns true when the check ran and false when it
        /// was skipped or failed.
        /// </summary>
        public bool UpdateAvatar()
        {
            if (Updating)
            {
                //Just so time isn't wasted
                return false;
            }

            Updating = true;

            try
            {
                if (String.IsNullOrEmpty(ContactDirectory()))
                    return false;

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AvatarImage"));

                string avatarFilePath = ContactDirectory() + "\\Avatar.jpg";

                bool bDownload = false;
                FileInfo fi = new FileInfo(avatarFilePath);

                TimeSpan ts = DateTime.Now - fi.LastWriteTime;
                // Exists is tested first because FileInfo.Length throws for a missing file, and
                // the || stops before reaching it; for a missing file LastWriteTime is a far-past
                // date, so ts is large anyway.
                if (!fi.Exists || ts.TotalHours > 24 || fi.Length == 0)
                    bDownload = true;

                if (bDownload)
                    SSFile.DownloadUserAvatar(avatarFilePath, ID,
                        new SSManifest.LogEventHandler(DownloadDone));

                return true;
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Callback passed to DownloadUserAvatar; its string argument is not used.
        /// </summary>
        void DownloadDone(string str)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("AvatarImage"));
        }

        /// <summary>
        /// Matches on ID, email address or FacebookID
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public bool IsMatch(Contact contact)
        {
            // Fields that are empty on this contact are skipped, so two contacts with blank emails
            // do not match on email; the argument must not be null.
            if (!String.IsNullOrEmpty(ID) && contact.ID == ID)
                return true;
            if (!String.IsNullOrEmpty(EmailAddress) && contact.EmailAddress == EmailAddress)
                return true;
            if (!String.IsNullOrEmpty(FacebookID) && contact.FacebookID == FacebookID)
                return true;
            return false;
        }

        /// <summary>
        /// Builds a contact from a Facebook friend, using the picture URL under avatar data.url for
        /// the small, large and regular avatar alike; a null email becomes empty.
        /// </summary>
        public Contact(FriendResult user)
        {
            FacebookID = user.id;
            Name = user.name;
            EmailAddress = user.email;
            if (String.IsNullOrEmpty(EmailAddress))
                EmailAddress = string.Empty;

            JsonObject jo = user.avatar["data"] as JsonObject;
            SmallAvatar = LargeAvatar = Avatar = jo["url"].ToString();
        }

        /// <summary>
        /// Copies the service user's fields, then calls Update so bindings refresh and the avatar
        /// is checked.
        /// </summary>
        public Contact(TelmeToUser user)
        {
            user.PropertyChanged += PropertyChanged;
            EmailAddress = user.EmailAddress;
            Name = user.Name;
            ID = user.ID;
            LastUpdate = user.LastUpdate;
            DateCreated = user.DateCreated;
            FacebookID = user.FacebookID;
            Password = user.Password;
            LastContact = user.LastContact;
            Update();
        }
        /// <summary>
        /// Picks the largest unit whose total exceeds one and prints that component; 90 minutes
        /// gives TotalHours 1.5 and "1 hours ago", and 30 hours gives "1 days ago".
        /// </summary>
        public string LastNotificationAgo
        {
            get
            {
                TimeSpan ts = DateTime.Now - LastNotification;
                if (ts.TotalDays > 1)
                    return ts.Days.ToString() + " days ago";
                if (ts.TotalHours > 1)
                    return ts.Hours.ToString() + " hours ago";
                if (ts.TotalMinutes > 1)
                    return ts.Minutes.ToString() + " minutes ago";
                return ts.Seconds.ToString() + " seconds ago";
            }
        }
        /// <summary>
        /// Also raises LastNotificationAgo, because that text is derived from this value and has no
        /// setter of its own.
        /// </summary>
        public DateTime LastNotification
        {
            set
            {
                m_LastNotification = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("LastNotification"));
                    PropertyChanged(this, new PropertyChangedEventArgs("LastNotificationAgo"));
                }
            }
            get
            {
                return m_LastNotification;
            }
        }

        private DateTime m_LastNotification;

        public DateTime LastContact
        {
            set
            {
                m_LastContact = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("LastContact"));
                }
            }
            get
            {
                return m_LastContact;
            }
        }
        private DateTime m_LastContact;

        public Contact(string strRecipient)
        {
            Recipient = strRecipient;
        }

        /// <summary>
        /// Write-only property that parses a recipient string into Name and EmailAddress.
        /// </summary>
        private string Recipient
        {
            set
            {
                string strNewName = value;

                // Brackets and parentheses become spaces, so forms such as name <address> or name
                // (address) reduce to words separated by spaces.
                strNewName = strNewName.Replace('<', ' ');
                strNewName = strNewName.Replace('>', ' ');
                strNewName = strNewName.Replace('[', ' ');
                strNewName = strNewName.Replace(']', ' ');
                strNewName = strNewName.Replace('(', ' ');
                strNewName = strNewName.Replace(')', ' ');
                strNewName = strNewName.Trim();


                int idx = strNewName.IndexOf('@');
                // An '@' that is missing or at index 0 or 1 throws, so the string must be
                // validated before it gets here.
                if (idx < 2)
                {
                    throw new Exception("Invalid email address... it should be validated by the time it reaches here");
                }

                // Scans left from '@' to the nearest space; the address runs from there on and the
                // name is the text before it. With no space idx reaches 0, so the whole string
                // becomes EmailAddress and Name is empty.
                while (idx > 0)
                {
                    if (strNewName[idx] == ' ')
                        break;
                    idx--;
                }
                EmailAddress = strNewName.Substring(idx).Trim();
                Name = strNewName.Substring(0, idx).Trim();
            }
        }


        /// <summary>
        /// ID defaults to empty, which leaves ContactDirectory to resolve it later by email.
        /// </summary>
        public Contact(string strName, string strEmailAddress, string strID="")
        {
            Name = strName;
            EmailAddress = strEmailAddress;
            ID = strID;
        }

        public string Name
        {
            set
            {
                m_Name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }

            get
            {
                return m_Name;
            }
        }

        string m_Name;
 
        public string ID
        {
            set
            {
                m_ID = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ID"));
                }
            }

            get
            {
                return m_ID;
            }
        }

        public string m_ID;

        public string EmailAddress
        {
            set
            {
                m_EmailAddress = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("EmailAddress"));
                }
            }
            get
            {
                return m_EmailAddress;
            }
        }


        private string m_EmailAddress;
        public string FacebookID;
        public string SmallAvatar;
        private string avatar;
        public string LargeAvatar;

        public System.DateTime LastUpdate;

        public System.DateTime DateCreated;

        // Password
        public string Password;

        // Events

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; the event is null until a handler attaches.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        object m_LastPage;
        object m_Page;

        /// <summary>
        /// Setting Page keeps the previous page in m_LastPage, which ReverseLastSelection uses.
        /// </summary>
        public object Page { get { return m_Page; } 
            set { 
                m_LastPage = m_Page; 
                m_Page = value; 
            } }

        /// <summary>
        /// Clears the selection stored for the previous page, adding a false entry if there was
        /// none; returns false when nothing is stored yet or there was no previous page.
        /// </summary>
        public bool ReverseLastSelection()
        {
            if ((Selections.Count > 0) && (m_LastPage != null))
            {
                Selections[m_LastPage] = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selection state for each page object, so one contact can be selected on one page and not
        /// on another.
        /// </summary>
        Dictionary<object, bool> Selections = new System.Collections.Generic.Dictionary<object, bool>();
        bool _selected = false;

        /// <summary>
        /// Reads the entry for the current Page; no page or no entry gives false.
        /// </summary>
        public bool Selected
        {
            get
            {
                if (Page == null)
                    return false;

                return ((Selections.ContainsKey(Page) && (Selections[Page])));
            }
            set
            {
                // The assigned value is stored as the state for this page.
                bool bApply = value;

                // With no Page, the value goes to _selected, which the getter never reads, so
                // Selected stays false.
                if (Page == null)
                    _selected = bApply;
                else
                {
                    // Adds or overwrites the entry for the current page.
                    if (Selections.ContainsKey(Page))
                    {
                        Selections[Page] = bApply;
                    }
                    else
                    {
                        Selections.Add(Page, bApply);
                    }
                    ComposePackagePage cpp;
                    cpp = Page as ComposePackagePage;
                    string s = "Setting Selection state for " + this.Name + " on page:" + cpp.txtSubject.Text;
                }

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                }
                return;
            }
        }

        public string Avatar
        {
            get
            {
                return avatar;
            }
            set
            {
                avatar = value;
                OnPropertyChanged("Avatar");
            }
        }

    }

    
    /// <summary>
    /// Multi-binding converter that returns a contact's selection for a given page; it expects the
    /// contact in values[1] and the page in values[2], and never reads values[0].
    /// </summary>
    public class ContactSelectedConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Keeps the last contact and page between calls, so ConvertBack answers for the most
        /// recent Convert, and a shorter values array reuses the earlier ones.
        /// </summary>
        Contact Contact;
        Page Page;

        // Methods
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length > 1)
            {
                Contact = values[1] as Contact;
            }

            if (values.Length > 2)
            {
                Page = values[2] as Page;
            }

            if (Contact == null)
                return false;

            // Setting Page moves the contact's previous page into m_LastPage, so each Convert
            // changes what ReverseLastSelection clears.
            Contact.Page = Page;

            return Contact.Selected;
        }

        /// <summary>
        /// Returns three slots in binding order, with the first read from Contact.Selected rather
        /// than from the incoming value; Contact must have been set by an earlier Convert.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            object[] objArray1 = new object[3];
            if (objArray1.Length > 0)
            {
                objArray1[0] = Contact.Selected;
            }
            if (objArray1.Length > 1)
            {
                objArray1[1] = Contact;
            }
            if (objArray1.Length > 2)
            {
                objArray1[2] = Page;
            }
            return objArray1;
        }

    }
}
