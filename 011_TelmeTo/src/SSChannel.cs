/*
 * Wraps a channel record received from the TelmeTo service so a WPF view can bind to it. The
 * copying constructor takes the service fields, records the shared channel manager and builds a
 * local package list. Setters raise PropertyChanged so bound controls refresh. The package list
 * decides what to play, sync or post next and backs the count properties. The static
 * ChannelManager is shared by every instance and supplies storage paths and the current user, so
 * it must be set before ChannelDirectory, UserOwned, Subscribed or the package list are used. Sync
 * times live in a flag file in the channel's folder, and share option strings are parsed into
 * ShareOption objects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TelmeTo
{
    /// <summary>
    /// Marked as a data contract, with the service channel type registered as a known type so the
    /// data contract serializer can handle both.
    /// </summary>
    [DataContract(Name = "SSChannel")]
    [KnownType(typeof(ServiceReference.TelmeToChannel))]
    public class SSChannel : ServiceReference.TelmeToChannel, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Static, so every channel shares one manager; each call to the copying constructor
        /// replaces it for all instances, and the name-only constructor leaves it untouched.
        /// </summary>
        public static SSChannelManager ChannelManager;
        /// <summary>
        /// Raises PropertyChanged synchronously; every notifying setter below funnels through here,
        /// so handlers run on whatever thread changed the value.
        /// </summary>
        public virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
			if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public delegate void LogEventHandler(string strEvent);
        public event LogEventHandler FireLogEvent;

        public string ChannelDirectory
        {
            get {
                // Returns null when no manager has been set; otherwise it joins the storage root
                // and the channel name with a backslash, so root Store and name News give
                // Store\News.
                if (ChannelManager == null) return null;
                return ChannelManager.ChannelStoragePath + "\\" + Name; }
        }

        /// <summary>
        /// Sets only the name; ChannelManager, PackageList and the rest keep their defaults, so
        /// members that read PackageList return zero or null, and the play lookups need a list
        /// assigned first.
        /// </summary>
        public SSChannel(string strName)
        {
            this.Name = strName;
        }
 
        public SSChannel(ServiceReference.TelmeToChannel channel, SSChannelManager manager)
        {
            // Must come before LoadPackageList, which reads the inbound storage path from the
            // manager.
            ChannelManager = manager;
            this.ID = channel.ID;
            this.Name = channel.Name;
            this.LCName = channel.LCName;
            this.Avatar = channel.Avatar;
            this.Description = channel.Description;
            this.DeactivationReason = channel.DeactivationReason;
            this.Packages = channel.Packages;
            this.DateCreated = channel.DateCreated;
            this.LastUpdate = channel.LastUpdate;
            this.Featured = channel.Featured;
            this.OwnerID = channel.OwnerID;
            this.OwnerAvatar = channel.OwnerAvatar;
            this.OwnerEmail = channel.OwnerEmail;
            this.OwnerName = channel.OwnerName;
            this.PackageCount = channel.PackageCount;
            this.DeletedPackageCount = channel.DeletedPackageCount;
            // Local-only state starts as now and "pending..." until a sync reports back; these go
            // through the notifying setters.
            this.LocalLastUpdateTime = DateTime.Now;
            this.LocalLastSyncResult = "pending...";
            this.CurrentStatus = "pending...";
            this.ShareOptions = channel.ShareOptions;
            this.AdsensePublisherID = channel.AdsensePublisherID;
            this.Moderators = channel.Moderators;
            this.VerticalBanner = channel.VerticalBanner;
            this.HorizontalBanner = channel.HorizontalBanner;
            this.BannerURL = channel.BannerURL;
            CurrentlySyncing = false;
            LoadPackageList();
        }

        /// <summary>
        /// Derives the newest and oldest package update times from the service packages and builds
        /// the local list under the inbound storage folder; with no packages it uses an empty list,
        /// so the copying constructor never leaves PackageList null.
        /// </summary>
        private void LoadPackageList()
        {
            if (this.Packages != null && this.Packages.Count() > 0)
            {

                this.LatestPackageUpdateTime = SSPackageList.GetLatestPackageUpdateTime(this.Packages.ToList());
                this.OldestPackageUpdateTime = SSPackageList.GetOldestPackageUpdateTime(this.Packages.ToList());

                this.PackageList = SSPackageList.GetPackageListFromPackages(ChannelManager.InboundPackageStoragePath, this.Packages);
            }
            else
            {
                this.PackageList = new SSPackageList();
            }
        }

        // sets the downloaded value to false for the packages that were canceled
        public void ResetCanceledDownloads()
        {
            // Channels built by name only have no list, so there is nothing to reset.
            if (PackageList == null) return;

            foreach (SSPackageListItem item in PackageList.GetItemsWithDownloadCanceled()) {
                item.DownloadCanceled = false;
            }
        }
        public void AbortSync()
        {
            // Acts only while a package is syncing: the manager aborts it and the subject shown to
            // the user is set to an empty string, while CurrentlySyncingPackage keeps its value.
            if (this.CurrentlySyncingPackage != null) {
                ChannelManager.AbortPackageSync(CurrentlySyncingPackage);
                PackageCurrentlySyncingSubject = string.Empty;
            }
        }

        string _PackageCurrentlySyncingSubject = string.Empty;
        public string PackageCurrentlySyncingSubject
        {
            get
            {
                return _PackageCurrentlySyncingSubject;
            }
            // Private setter, so callers change the subject through CurrentlySyncingPackage or
            // AbortSync.
            private set
            {
                _PackageCurrentlySyncingSubject = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PackageCurrentlySyncingSubject"));
            }
        }

        float _CurrentlySyncingPackagePercent;
        public float CurrentlySyncingPackagePercent
        {
            get {
                return _CurrentlySyncingPackagePercent; }
            set {
                // The setter takes a fraction and stores a percentage, so setting 0.25 makes the
                // getter return 25; writing the getter's value back would scale it a second time.
                _CurrentlySyncingPackagePercent = value * 100;
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentlySyncingPackagePercent")); }

        }

        SSPackage _CurrentlySyncingPackage;
        public SSPackage CurrentlySyncingPackage
        {
            get {
                return _CurrentlySyncingPackage; }
            // Raises the subject notification first, through its setter, and then the package
            // notification; a null package sets the subject to null, whereas AbortSync uses an
            // empty string.
            set {
                _CurrentlySyncingPackage = value;
                if (value != null)  {
                    this.PackageCurrentlySyncingSubject = _CurrentlySyncingPackage.Subject;
                }
                else {
                    this.PackageCurrentlySyncingSubject = null;
                }
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentlySyncingPackage")); }
        }

        /// <summary>
        /// Guards WriteStringToFile per instance, so writes from two different channel objects to
        /// the same file are not serialized against each other.
        /// </summary>
        private object lockobject = new object();

        /// <summary>
        /// Tries three tiers in turn: cached and unviewed, then any cached, then uncached. Within a
        /// tier, items with FullDownload true sort first, because descending order on a bool puts
        /// true before false. Ties go to the oldest LastAccessTime. Returns null when all three
        /// tiers are empty. PackageList must not be null here.
        /// </summary>
        public SSPackageListItem GetNextPackageToPlay()
        {
            // find an eccelerated package to play
            List<SSPackageListItem> items = PackageList.GetCachedAndUnviewedItems()
                .OrderByDescending(p => p.FullDownload)
                .ThenBy(p => p.LastAccessTime).ToList();
            if (items.Count() > 0) return items.FirstOrDefault();

            items = PackageList.GetCachedItems()
                .OrderByDescending(p => p.FullDownload)
                .ThenBy(p => p.LastAccessTime).ToList();
            if (items.Count() > 0) return items.FirstOrDefault();

            items = PackageList.GetUncachedItems()
                .OrderByDescending(p => p.FullDownload)
                .ThenBy(p => p.LastAccessTime).ToList();
            return items.FirstOrDefault();
        }

        /// <summary>
        /// Uses the same ordering as GetNextPackageToPlay but returns every item. The tiers are
        /// joined, nulls are dropped and repeats are removed, keeping the first place an item
        /// appears. A cached unviewed item shows up in both of the first two tiers and stays in the
        /// first. The Contains check scans the growing list, so cost grows with the square of the
        /// item count.
        /// </summary>
        public List<SSPackageListItem> GetPackagesToPlay()
        {
            // note:  FullDownload returns false for results that have never been downloaded, because the file doesn't exist.

            // find an eccelerated package to play
            var cachedunviewed = PackageList.GetCachedAndUnviewedItems()
                .OrderByDescending(p => p.FullDownload)
                .ThenBy(p => p.LastAccessTime);

            var cached = PackageList.GetCachedItems()
                .OrderByDescending(p => p.FullDownload)
                .ThenBy(p => p.LastAccessTime);

            var uncached = PackageList.GetUncachedItems()
                .OrderByDescending(p => p.FullDownload)
                .ThenBy(p => p.LastAccessTime);

            var items = new List<SSPackageListItem>();

            foreach (var item in cachedunviewed.Concat(cached).Concat(uncached))
            {
                if(item != null && !items.Contains(item))
                {
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Delegates entirely to the package list's own posting rule.
        /// </summary>
        public SSPackageListItem GetNextPackageToPost()
        {
            // find the next item available for posting
            return PackageList.GetNextItemToPost();
        }

        // get the next package for syncing.  It's 
        // a package that is not cached, with the most recent date.
        // Don't download packages that therefore cannot be played by the user immediately
        public SSPackageListItem GetNextPackageToSync()
        {
            // apparently no packages have been set up yet
            if (this.PackageList == null) return null;

            // find an unviewed package to sync
            var item = this.PackageList.GetUnviewedAndUncachedItems().FirstOrDefault();
            if (item != null) return item;

            // if there's not one, return any uncached item
            var uncacheditem = this.PackageList.GetUncachedItems().FirstOrDefault();
            if (uncacheditem != null) return uncacheditem;

            // all packages exist locally
            return null;
        }

        // true if the publish page is displaying a package in the channel 
        public bool PublishPanelShowing { get; set; }
        public Page PublishPage { get; set; }

        string _WaitMessage;
        public string WaitMessage
        {
            get { return _WaitMessage; }
            set {
                // Returns early on an unchanged value so no notifications fire; otherwise
                // WaitMessageExists is recalculated as true for any non-empty text, and both
                // properties are announced.
                if (_WaitMessage == value) return;

                _WaitMessage = value;
                this.WaitMessageExists = String.IsNullOrEmpty(_WaitMessage) == false;
                this.OnPropertyChanged(new PropertyChangedEventArgs("WaitMessage"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("WaitMessageExists"));
            }
        }

        public bool UserOwned
        {
            get {
                // False when no manager or no signed-in user is known; ownership is decided by
                // owner email, not by OwnerID.
                if (ChannelManager == null || ChannelManager.User == null) return false;
                return IsUserOwned(ChannelManager.User);
            }
        }
        /// <summary>
        /// Public fields, not properties: the WaitMessageExists notification comes only from the
        /// WaitMessage setter, so writing either field directly raises nothing.
        /// </summary>
        public bool WaitMessageExists;
        public SSPackageList PackageList;

        public bool IsUserOwned(ServiceReference.TelmeToUser user)
        {
            if (user == null) return false;
            // Ordinal comparison ignoring case, so emails that differ only in letter case match; a
            // null owner email and a null user email also compare equal.
            return string.Equals(this.OwnerEmail, user.EmailAddress, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsModerator(string userID)
        {
            if (Moderators == null || string.IsNullOrEmpty(userID)) return false;
            // Moderators holds objects, so each entry is compared through ToString with
            // case-sensitive equality. Null entries are skipped, and a null list or an empty id is
            // never a moderator.
            return Moderators.Any(m => m != null && m.ToString() == userID);
        }

        /// <summary>
        /// Only the owner may add: requestingOwnerID must equal OwnerID exactly. Returns false for
        /// empty ids, a different requester or an existing moderator. Otherwise a new array with
        /// the id appended replaces Moderators, with no change notification and no service call in
        /// this method.
        /// </summary>
        public bool AddModerator(string userID, string requestingOwnerID)
        {
            if (string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(requestingOwnerID)) return false;
            if (OwnerID != requestingOwnerID) return false;
            if (IsModerator(userID)) return false;

            var list = Moderators != null ? Moderators.ToList() : new List<object>();
            list.Add(userID);
            Moderators = list.ToArray();
            return true;
        }

        /// <summary>
        /// Uses the same owner check as AddModerator, then removes the first entry whose ToString
        /// equals the id, so if the array held that id twice one copy would remain; returns false
        /// when nothing matched.
        /// </summary>
        public bool RemoveModerator(string userID, string requestingOwnerID)
        {
            if (string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(requestingOwnerID)) return false;
            if (OwnerID != requestingOwnerID) return false;
            if (Moderators == null) return false;

            var list = Moderators.ToList();
            var item = list.FirstOrDefault(m => m != null && m.ToString() == userID);
            if (item == null) return false;
            list.Remove(item);
            Moderators = list.ToArray();
            return true;
        }

        public bool Subscribed
        {
            get {
                // Checks the manager and user first, so IsSubscribed, which reads the user without
                // a null check, is only reached with a user.
                if (ChannelManager == null || ChannelManager.User == null) return false;
                return IsSubscribed(ChannelManager.User);
            }
        }

        public bool IsSubscribed(ServiceReference.TelmeToUser user)
        {
            // not logged in
            if (user.ChannelSubscriptions == null) return false;

            // Matches by channel name with case-sensitive equality, not by ID; each subscription
            // entry is cast to string as the loop runs.
            foreach (string channelname in user.ChannelSubscriptions)
            {
                if (this.Name == channelname) return true;
            }
            return false;
        }

        /// <summary>
        /// Plain auto-property with no notification, so bound views do not see changes to it.
        /// </summary>
        public bool CurrentlySyncing
        {
            get;
            set;
        }

        string SyncFlagPath
        {
            // A marker file in the channel directory whose last write time doubles as the last
            // sync time.
            get { return this.ChannelDirectory + "\\sync.flg"; }
        }

        DateTime LastSyncFlagDate
        {
            get
            {
                // FileInfo does not throw for a missing file; it reports a fixed early placeholder
                // time instead.
                FileInfo info = new FileInfo(SyncFlagPath);
                return info.LastWriteTime;
            }
        }

        DateTime _LocalLastSyncTime;
        public DateTime LocalLastSyncTime
        {
            get {
                // Loaded lazily from the flag file on first read. The missing-file placeholder is
                // not default(DateTime), so the file is read at most once per instance unless the
                // field is set back to default.
                if (_LocalLastSyncTime == default(DateTime))
                {
                    _LocalLastSyncTime = LastSyncFlagDate;
                }
                return _LocalLastSyncTime; } 
            set {
                _LocalLastSyncTime = value;
                // Appends the value as a new line, so the flag file grows by one line per set. Its
                // write time moves to the moment of writing, and that moment, not the value
                // written, is what a fresh instance reads back.
                WriteStringToFile(value.ToString(), SyncFlagPath);
                this.OnPropertyChanged(new PropertyChangedEventArgs("LocalLastSyncTime")); }
        }

        /// <summary>
        /// Appends one line, creating the file if absent; any failure, such as a missing channel
        /// folder, is ignored and the caller is not told.
        /// </summary>
        public void WriteStringToFile(string str2Write, string strFile)
        {
            try
            {
                // the channel could possibly be synchronized from several different asynchronous threads, so lock this section off
                lock (lockobject)
                {
                    using (StreamWriter sw = new StreamWriter(strFile, true))
                    {
                        sw.WriteLine(str2Write);
                    }
                }
            }
            catch (Exception)
            {
                // eat the exception - not too critical
            }
        }

        DateTime _LocalLastUpdateTime;
        public DateTime LocalLastUpdateTime
        {
            get { return _LocalLastUpdateTime; } 
            set {
                _LocalLastUpdateTime = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("LocalLastUpdateTime"));
            }
        }

        DateTime _LocalLastPlayTime;
        public DateTime LocalLastPlayTime
        {
            get { return _LocalLastPlayTime; } 
            set {
                _LocalLastPlayTime = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("LocalLastPlayTime"));
            }
        }

        /// <summary>
        /// Public backing fields: assigning them directly bypasses the property's notification.
        /// </summary>
        public string _LocalLastSyncResult;
        public string LocalLastSyncResult
        {
            get { return _LocalLastSyncResult; } 
            set {
                _LocalLastSyncResult = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("LocalLastSyncResult"));
            }
        }

        public string _CurrentStatus;
        public string CurrentStatus
        {
            get { return _CurrentStatus; } 
            set {
                _CurrentStatus = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("CurrentStatus"));
            }
        }

        public int TotalPackageCount
        {
            get {
                // Counts the raw service packages, which can differ from the local PackageList
                // after SyncPackages merges packages without rebuilding the list.
                if (this.Packages == null) return 0;
                return this.Packages.Count();
            }
        }

        /// <summary>
        /// Each count queries the package list afresh on every read and returns zero when the list
        /// is absent.
        /// </summary>
        public int UnviewedPackageCount
        {
            get {
                if (this.PackageList == null) return 0;
                return this.PackageList.GetUnviewedItems().Count();
            }
        }

        public int CachedAndUnviewedPackageCount
        {
            get
            {
                if (this.PackageList == null) return 0;
                return this.PackageList.GetCachedAndUnviewedItems().Count();
            }
        }

        public int CanceledPackageCount
        {
            get
            {
                if (this.PackageList == null) return 0;
                return this.PackageList.GetCanceledItems().Count();
            }
        }

        public int CannotBeDownloadedPackageCount
        {
            get
            {
                if (this.PackageList == null) return 0;
                return this.PackageList.GetItemsThatCannotBeDownloaded().Count();
            }
        }

        public int CachedPackageCount
        {
            get
            {
                if (this.PackageList == null) return 0;
                return this.PackageList.GetCachedItems().Count();
            }
        }

        public int QueuedPackageCount
        {
            get
            {
                if (this.PackageList == null) return 0;
                return this.PackageList.GetQueuedItems().Count();
            }
        }

        /// <summary>
        /// Same query as CachedAndUnviewedPackageCount under another name.
        /// </summary>
        public int UnviewedAndCachedPackageCount
        {
            get
            {
                if (this.PackageList == null) return 0;
                return this.PackageList.GetCachedAndUnviewedItems().Count();
            }
        }

        /// <summary>
        /// Announces the counts so bound views re-read them; CachedAndUnviewedPackageCount and
        /// CannotBeDownloadedPackageCount are not included, so views bound to those are not told
        /// here.
        /// </summary>
        public void RefreshCounts()
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs("TotalPackageCount"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("UnviewedPackageCount"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("CanceledPackageCount"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("CachedPackageCount"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("QueuedPackageCount"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("UnviewedAndCachedPackageCount"));
        }

        // Needed to display properly in the channel list view, for both channel and package icons
        public bool Read { get { return false; } }
        public bool FollowUp  { get { return false; } }
        public bool FullDownload  { get { return false; } }
        public bool Queued  { get { return false; } }
        public bool CannotBeDownloaded  { get { return false; } }
        public bool CurrentlyDownloading  { get { return false; } }
        public bool Archived  { get { return false; } }
        public Brush VeamColor { get { return Brushes.Transparent; } }

        #region Facebook AutoPost related logic

        /// <summary>
        /// Static, so one gap applies to every channel; a value of zero or less lets every post
        /// through.
        /// </summary>
        public static int MinutesBetweenChannelPosts;

        public string ReasonCannotPost()
        {
            // don't post auto-service channel items unless enough minutes have passed since the last one
            if ((DateTime.Now - LastFacebookAutoPost).TotalMinutes < MinutesBetweenChannelPosts) return "channel post attempted less than " + MinutesBetweenChannelPosts.ToString() + " minutes ago";

            return string.Empty;
        }

        #endregion

        #region Packages

        /// <summary>
        /// Merges another channel's packages into this one. A null incoming list leaves this
        /// channel unchanged, and any exception is swallowed, leaving Packages as it stood at that
        /// point. Only Packages changes; PackageList, the update times and the counts are neither
        /// rebuilt nor announced.
        /// </summary>
        public void SyncPackages(SSChannel currentChannel)
		{
            try
            {
                if(currentChannel.Packages == null)
                {
                    return;
                }
                // Union relies on the package type's equality, so the same package fetched twice
                // can survive it. The group-by-ID step below collapses those, and entries already
                // in this channel win over ones from currentChannel. If this channel has no
                // packages yet, the incoming packages are taken on their own.
                this.Packages =
                    (from p in (this.Packages ?? Enumerable.Empty<ServiceReference.TelmeToPackage>()).Union(currentChannel.Packages) as IEnumerable<ServiceReference.TelmeToPackage>
                        select p).ToArray();
                if(this.Packages == null)
                {
                    return;
                }
                // Grouping keeps groups in the order their IDs first appear and takes the first
                // package of each, so for an ID present in both lists, this channel's copy wins
                // and keeps its position.
                this.Packages =
                    (from p in this.Packages
                        group p by p.ID into g
                        select g.First()).ToArray();

            }
            catch(Exception)
            {
                // swallow exception
            }
		}
		#endregion

        #region ShareOption related code
        /// <summary>
        /// Parsed form of one share option string made of dash-separated parts: the service, the
        /// kind, then kind-specific fields.
        /// </summary>
        public class ShareOption
        {
            public ShareOption()
            {
            }

            public ShareOption(string strShareOption)
            {
                // Split always yields at least one token, so tokens[0] is safe, but a null string
                // throws. Parts that contain a dash are split too and shift the later fields.
                // Example: facebook-page-12-News-main gives ServiceName facebook, ServiceDesc
                // page, PageID 12, PageName News and Channel main.
                List<string> tokens = strShareOption.Split('-').ToList();
                this.ServiceName = tokens[0];
                if (tokens.Count() > 1)
                {
                    this.ServiceDesc = tokens[1];
                }
                // Only facebook gets an avatar image; other services leave it null.
                if (this.ServiceName == "facebook")
                {
                    this.Avatar = "/Images/facebook.png";
                }
                // An unknown or missing kind sets nothing further. Missing names and friend ids
                // get placeholder text, while missing group and page ids stay null.
                switch (this.ServiceDesc)
                {
                    case "group":
                        if (tokens.Count() > 2)
                            this.GroupID = tokens[2];
                        if (tokens.Count() > 3)
                            this.GroupName = tokens[3];
                        else
                            this.GroupName = "missing groupname";
                        break;
                    case "page":
                        if (tokens.Count() > 2)
                            this.PageID = tokens[2];
                        if (tokens.Count() > 3)
                            this.PageName = tokens[3];
                        else
                            this.PageName = "missing pagename";
                        if (tokens.Count() > 4)
                            this.Channel = tokens[4];
                        break;
                    case "friend":
                        if (tokens.Count() > 2)
                            this.FriendID = tokens[2];
                        else
                            this.FriendID = "missing friend id";
                        break;
                }
            }
            /// <summary>
            /// DisplayName and AutoPostResult are not filled in by the parser.
            /// </summary>
            public string DisplayName { get; set; }
            public string ServiceName { get; set; }
            public string ServiceDesc { get; set; }
            public string Avatar { get; set; }
            public string GroupID { get; set; }
            public string GroupName { get; set; }
            public string PageID { get; set; }
            public string PageName { get; set; }
            public string FriendID { get; set; }
            public string Channel { get; set; }
            public string AutoPostResult { get; set; }
        }

        /// <summary>
        /// Plain property without notification; default(DateTime) means never posted, which
        /// ReasonCannotPost treats as allowed.
        /// </summary>
        DateTime _LastFacebookAutoPost;
        public DateTime LastFacebookAutoPost
        {
            get { return _LastFacebookAutoPost; }
            set { _LastFacebookAutoPost = value; }
        }

        /// <summary>
        /// Visible if any share option's kind is page, whatever the service; Hidden otherwise,
        /// which keeps the control's layout space. Each read reparses every option string, and a
        /// null entry throws.
        /// </summary>
        public System.Windows.Visibility IsAssociatedWithFacebookPage
        {
            get
            {
                if (this.ShareOptions == null)
                    return System.Windows.Visibility.Hidden;
                foreach (string optionstring in this.ShareOptions)
                {
                    ShareOption option = new ShareOption(optionstring);
                    if (option.ServiceDesc == "page")
                        return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Hidden;
            }
        }

        #endregion
    }

}
