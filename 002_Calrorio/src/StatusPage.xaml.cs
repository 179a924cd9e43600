/*
 * Logs the user on through the web service on a pool thread. The result is then applied on the UI
 * thread: it saves the user, builds the upload and download manifests and starts a timer-driven
 * sync. Each sync fetches user updates, inbox packages, contacts, pushes and channels, then runs
 * both manifests. If the service call throws, a saved local user whose password hash matches may
 * log on offline. The page keeps three newest-first logs capped at 500 lines that any thread can
 * feed, and static sync counters. After logon it connects a notification-hub client whose events
 * trigger more syncs; StopSync halts the timer and drops that client.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using EllaFen;
using TelmeTo;
using TelmeTo.ServiceReference;

namespace Calrorio
{
    /// <summary>
    /// Logon to the web service, the sync of packages and channels on a timer, the notification
    /// hub connection, and the page that shows their events and diagnostics.
    /// </summary>
    public partial class StatusPage : Page
    {
        /// <summary>
        /// Syncing is set only while SyncNow runs. The timer syncs only in WaitingOnTimer, so in
        /// WaitingForManualSync syncs come from the button, hub events and other callers.
        /// </summary>
        public enum ChannelSyncMode { WaitingForManualSync, WaitingOnTimer, Syncing }

        public class DiagnosticEntry
        {
            public string Text { get; set; }
            public string Details { get; set; }
            public Brush Color { get; set; }
        }

        /// <summary>
        /// Cap for each of the three lists; Add drops the oldest entries beyond it.
        /// </summary>
        const int MaxEntries = 500;
        readonly ObservableCollection<string> _events = new ObservableCollection<string>();
        readonly ObservableCollection<string> _channelEvents = new ObservableCollection<string>();
        readonly ObservableCollection<DiagnosticEntry> _diagnostics = new ObservableCollection<DiagnosticEntry>();
        SSChannel _syncChannel;
        /// <summary>
        /// Reentry guard for SyncNow: set on the UI thread when a sync starts and cleared only in
        /// the completion callback posted back to it.
        /// </summary>
        bool _syncing;
        string _logonSecret; // what the logon sent; the syncs send it again (CurrentUser.Password is blanked once saved)

        /// <summary>
        /// Static, so shared across instances; MinValue means no sync has finished yet, and
        /// requests then ask for the last 30 days instead.
        /// </summary>
        public static DateTime LastSyncTime = DateTime.MinValue;
        public static DateTime FirstSyncTime = DateTime.MinValue;
        /// <summary>
        /// Incremented in the completion callback of every SyncNow run, failed or not;
        /// SyncErrorCount counts only the failed ones.
        /// </summary>
        public static int SyncCount;
        public static int SyncErrorCount;

        public DispatcherTimer SyncTimer;
        public MitarenNotificationClient _notificationClient;
        public ChannelSyncMode CurrentChannelSyncMode = ChannelSyncMode.WaitingOnTimer;

        public StatusPage()
        {
            InitializeComponent();
            lstEvents.ItemsSource = _events;
            lstChannelEvents.ItemsSource = _channelEvents;
            lstDiagnostics.ItemsSource = _diagnostics;
            // With the default of true the timer never starts a sync, because its tick requires
            // WaitingOnTimer.
            if (App.GetInstallationSettingBool("SyncManually", true))
                CurrentChannelSyncMode = ChannelSyncMode.WaitingForManualSync;
        }

        #region Log
        /// <summary>
        /// Newest first: inserts at the top and trims from the bottom, so when 500 entries are held
        /// the 501st insert removes the oldest.
        /// </summary>
        static void Add<T>(ObservableCollection<T> list, T item)
        {
            list.Insert(0, item);
            while (list.Count > MaxEntries)
                list.RemoveAt(list.Count - 1);
        }

        /// <summary>
        /// Runs the action inline on the UI thread, or else queues it without waiting; the bound
        /// collections are changed only through here.
        /// </summary>
        void OnUi(Action action)
        {
            if (Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.BeginInvoke(action);
        }

        public void EventLogEntry(string strEvent)
        {
            // The time is taken when the call is made, not when the queued add runs.
            string line = DateTime.Now.ToString("HH:mm:ss") + " " + strEvent;
            OnUi(() => Add(_events, line));
        }

        public void LogChannelManagerEvent(string strEvent)
        {
            string line = DateTime.Now.ToString("HH:mm:ss") + " " + strEvent;
            OnUi(() => Add(_channelEvents, line));
            App.LogEntry("channels", strEvent);
        }

        public void AddDiagnosticEntry(string message, string details, bool isError = false, bool isException = false)
        {
            // An exception entry is orange-red even when isError is also set; errors alone are
            // gold and the rest are white.
            var entry = new DiagnosticEntry
            {
                Text = DateTime.Now.ToString("HH:mm:ss") + " " + message,
                Details = details,
                Color = isException ? Brushes.OrangeRed : isError ? Brushes.Gold : Brushes.White
            };
            OnUi(() => Add(_diagnostics, entry));
        }
        #endregion

        #region Logon
        /// <summary>Points the web-service client at the current address (App.WebServiceURL).</summary>
        public void SetupServiceClient()
        {
            // The static address is set before a client is requested, so the new client uses the
            // current URL; an existing channel manager is switched to the same client.
            SSManifest.ServiceAddress = App.WebServiceURL;
            App.ServiceClient = SSManifest.GetServiceClient();
            if (App._ChannelManager != null)
                App._ChannelManager.ServiceClient = App.ServiceClient;
            EventLogEntry("web service: " + App.WebServiceURL);
        }

        /// <summary>
        /// Logs the user on with the hashed password (bHashedPassword) or a token. When the web
        /// service cannot be reached, the user saved on this machine with the same password logs
        /// on offline.
        /// </summary>
        public void Logon(string email, string secret, bool bHashedPassword = false)
        {
            // The updates window runs from the last sync, or covers the last 30 days before any
            // sync has finished.
            Logon(email, () => App.ServiceClient.GetUser(email, secret, App.InstallationID, LastSyncTime == DateTime.MinValue ? DateTime.Now.AddDays(-30) : LastSyncTime, DateTime.Now), secret);
        }

        /// <summary>Logs on the user of the Facebook page.</summary>
        public void Logon(FacebookPage facebookPage)
        {
            string email = App.CurrentUserEmail;
            string facebookID = App.FacebookID.ToString();
            // Passes no secret, so the offline path skips the password comparison and the
            // credentials request is sent a null secret.
            Logon(email, () => App.ServiceClient.LogonAsFacebook(email, facebookID, App.InstallationID, DateTime.Now.AddDays(-30), DateTime.Now), null);
        }

        /// <summary>
        /// Shared logon path: it checks the email, creates a client if none exists, and runs the
        /// service call on a pool thread so the UI keeps responding. Every outcome, success or
        /// exception, is handed to LogonResult on the UI thread.
        /// </summary>
        void Logon(string email, Func<TelmeToUser> serviceLogon, string secret)
        {
            if (string.IsNullOrEmpty(email))
            {
                App.UpdateLogonStatus("enter your email address");
                return;
            }
            if (App.ServiceClient == null)
                SetupServiceClient();
            // Set before the call so the offline path and later steps see the address even when
            // the logon fails.
            App.CurrentUserEmail = email;
            App.UpdateLogonStatus("logging on " + email + "...");
            txtLogonStatus.Text = "logging on " + email;
            Task.Run(() =>
            {
                TelmeToUser user = null;
                string error = null;
                try
                {
                    user = serviceLogon();
                    // Credentials are fetched only after an accepted logon. A failure at that step
                    // also sets error, but the user still counts as logged on because LogonResult
                    // tests the user first.
                    if (!string.IsNullOrEmpty(user?.ID))
                    {
                        // The S3 upload keys, asked with what the logon sent; SSCredentials reads them through AppCredentials.
                        ServiceCredentials keys = App.ServiceClient.GetServiceCredentials(secret, email, App.InstallationID);
                        AppCredentials.AWSS3AccessKey = keys.AWSS3AccessKey;
                        AppCredentials.AWSS3SecretKey = keys.AWSS3SecretKey;
                        SSCredentials.ReloadCredentials();
                    }
                }
                catch (Exception ex) { error = ex.Message; }
                Dispatcher.BeginInvoke(new Action(() => LogonResult(email, secret, user, error)));
            });
        }

        void LogonResult(string email, string secret, TelmeToUser user, string error)
        {
            // Stored whatever the outcome; SyncNow sends it back with each update request.
            _logonSecret = secret;
            if (user != null && !string.IsNullOrEmpty(user.ID))
            {
                // The returned user carries the secret that was sent; SavedPassword gets it only
                // when saving passwords is switched on.
                if (secret != null)
                    user.Password = secret;
                App.CurrentUser = user;
                App.CurrentUserID = user.ID;
                if (secret != null && App.SavePassword)
                    App.SavedPassword = secret;
                App.WriteCurrentUserToFile();
                App.ConnectionErrors = false;
                CompleteLogon("logged on " + email);
                return;
            }
            // An offline logon needs three things: a thrown error, a saved user file that loads,
            // and either no secret or a secret whose hash equals the cached one. A refusal from
            // the service that throws nothing never goes offline.
            if (error != null)
            {
                // The service did not answer: the user saved here may log on offline.
                App.SetConnectionError(error);
                bool savedUser = App.ReadCurrentUserFromFile() && App.CurrentUser != null
                    && (secret == null || App.HashString(secret) == App.CachedPassword);
                if (savedUser)
                {
                    CompleteLogon("logged on offline " + email);
                    return;
                }
            }
            // Every other outcome clears the user and goes back to the logon screen, showing the
            // error or a generic reason.
            App.CurrentUser = null;
            string reason = error ?? "email address or password not recognised";
            txtLogonStatus.Text = "logon failed: " + reason;
            App.UpdateLogonStatus("logon failed: " + reason);
            App.MainAppWindow?.ShowLogon();
        }

        /// <summary>
        /// Online and offline logons both end here; App.CurrentUser must be non-null, because its
        /// ID and name are read without a check.
        /// </summary>
        void CompleteLogon(string status)
        {
            var user = App.CurrentUser;
            App.LoggedOn = true;
            App.SaveInstallationSetting("UserHasLoggedOnThisSession", true);
            App.SaveUserSetting("UserID", user.ID ?? "");
            App.SaveUserSetting("Name", user.Name ?? "");
            App.SaveUserSetting("LastUpdate", DateTime.Now);
            txtLogonStatus.Text = status;
            App.UpdateLogonStatus(status);
            EventLogEntry(status);

            // New manifests are built on each logon: uploads from the Outgoing transport folder
            // and downloads into the In package folder, both stamped with the same user and
            // installation.
            App.OutgoingManifest = new SSManifest(SSManifest.SyncDirections.Upload, App.GetTransportStoragePath("Outgoing"), null, EventLogEntry);
            App.IncomingManifest = new SSManifest(SSManifest.SyncDirections.Download, App.GetPackageStoragePath("In"), null, EventLogEntry);
            foreach (var manifest in new[] { App.OutgoingManifest, App.IncomingManifest })
            {
                manifest.CurrentUserID = user.ID;
                manifest.CurrentUserEmail = App.CurrentUserEmail;
                manifest.CurrentUserName = App.CurrentUserName;
                manifest.InstallationID = App.InstallationID;
            }
            // Subscribed on the freshly built manifest, so the handler is attached to the current
            // one.
            App.OutgoingManifest.PackageSyncComplete += OutgoingManifest_PackageSyncComplete;
            // A channel manager over this user's incoming manifest, handed to SSChannel as well.
            App.ChannelManager = null;
            App.ChannelManager = App.ChannelManager;

            // The manifests and channel manager have to exist before this first sync, which
            // SyncNow also gates on the LoggedOn flag set above.
            StartSync();
            ReconnectNotificationClient();
            App.MainAppWindow?.LogonComplete();
        }

        /// <summary>Creates the account on the web service; the answer is shown to the user.</summary>
        public string NewUser(string email, string password, string name)
        {
            try
            {
                if (App.ServiceClient == null)
                    SetupServiceClient();
                // Only the hash of the password is sent. The service's reply is returned as is,
                // and a failure returns a message instead of throwing.
                string result = App.ServiceClient.NewUser(email, App.HashString(password), name);
                EventLogEntry("new user " + email + ": " + result);
                return result;
            }
            catch (Exception ex)
            {
                App.SetConnectionError(ex.Message);
                return "could not create the account: " + ex.Message;
            }
        }

        /// <summary>Fetches the current user again (with the Facebook logon when bFacebook is set).</summary>
        public void CallServiceToSyncUser(bool bFacebook)
        {
            // The FacebookPage branch runs a whole new logon; the other branch only runs a sync.
            if (bFacebook)
                Logon(App.FacebookPage);
            else
                SyncNow();
        }
        #endregion

        #region Sync
        /// <summary>
        /// The timer and its tick handler are created once, so a later logon only resets the
        /// interval and restarts it without adding a second handler.
        /// </summary>
        void StartSync()
        {
            if (SyncTimer == null)
            {
                SyncTimer = new DispatcherTimer();
                // A tick syncs only in WaitingOnTimer and, when SyncMode is "schedule only", only
                // inside the channel manager's schedule.
                SyncTimer.Tick += (s, e) => { if (CurrentChannelSyncMode == ChannelSyncMode.WaitingOnTimer && (App.GetInstallationSetting("SyncMode") != "schedule only" || App.ChannelManager.IsCurrentTimeInSchedule)) SyncNow(); };
            }
            // The setting is floored at one minute: 0 or a negative value gives 1, and the default
            // is 5.
            SyncTimer.Interval = TimeSpan.FromMinutes(Math.Max(1, App.GetInstallationSettingInt("SyncIntervalMinutes", 5)));
            SyncTimer.Start();
            // One immediate sync, so the first one does not wait a full interval.
            SyncNow();
        }

        public void StopSync()
        {
            SyncTimer?.Stop();
            // Disposal errors are swallowed so stopping always completes.
            try { _notificationClient?.Dispose(); } catch { }
            _notificationClient = null;
        }

        /// <summary>One sync: the user's updates from the service, the channels, and the package uploads and downloads.</summary>
        public void SyncNow()
        {
            // Returns at once when not logged on, without a user, or while a sync is still
            // running; such a call is dropped, not queued.
            if (!App.LoggedOn || _syncing || App.CurrentUser == null)
                return;
            _syncing = true;
            var previousMode = CurrentChannelSyncMode;
            CurrentChannelSyncMode = ChannelSyncMode.Syncing;
            // Captured before the task starts; with no finished sync it asks for 30 days back from
            // now.
            DateTime since = LastSyncTime == DateTime.MinValue ? DateTime.Now.AddDays(-30) : LastSyncTime;
            Task.Run(() =>
            {
                string error = null;
                try
                {
                    var updated = App.ServiceClient.GetUserChannelUpdates(App.CurrentUserEmail, _logonSecret, App.InstallationID, since, DateTime.Now);
                    // An answer without an ID counts as a refusal and jumps to the catch, so
                    // nothing else in this sync runs.
                    if (string.IsNullOrEmpty(updated?.ID))
                        throw new Exception("refused: " + (updated?.Result?.Message ?? "no answer"));
                    // Dispatcher.Invoke waits for the UI work, so an exception thrown there also
                    // ends this sync through the catch.
                    if (updated.Packages != null)
                        Dispatcher.Invoke(() => SyncInbox(updated)); // the inbox list is bound on the UI thread
                    // The user's contacts first (they load the lobby's list), then the pending pushes for HandleDrop.
                    if (updated.Contacts != null)
                        Dispatcher.Invoke(() => App.ContactsBook?.LoadContactsFromSync(updated.Contacts));
                    if (updated.PushNotifications != null)
                        PushNotificationManager.SyncNotifications(updated.PushNotifications.ToList());
                    // With a channel selected, the channel work covers only that channel's
                    // packages; otherwise every channel in the update is synced.
                    if (_syncChannel != null)
                        App.ChannelManager.SyncAllPackagesForChannelInNewThread(_syncChannel);
                    else
                        App.ChannelManager.SyncChannels(updated);
                    // The manifests run last, after the inbox has queued its new downloads.
                    App.OutgoingManifest?.Synchronize();
                    App.IncomingManifest?.Synchronize();
                }
                catch (Exception ex) { error = ex.Message; }
                // The state is restored on the UI thread whether or not the sync failed: the guard
                // is released and the mode goes back to its value before Syncing.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _syncing = false;
                    CurrentChannelSyncMode = previousMode;
                    SyncCount++;
                    // Set after a failure too, so the next request's window starts from this
                    // attempt.
                    LastSyncTime = DateTime.Now;
                    if (FirstSyncTime == DateTime.MinValue)
                        FirstSyncTime = LastSyncTime;
                    if (error != null)
                    {
                        SyncErrorCount++;
                        App.SetConnectionError(error);
                        EventLogEntry("sync failed: " + error);
                    }
                    else
                    {
                        // A success clears the connection-error flag left by an earlier failure.
                        if (App.ConnectionErrors)
                            App.ConnectionErrors = false;
                        EventLogEntry("sync done");
                    }
                    SetSyncTimeTextBoxes();
                }));
            });
        }

        /// <summary>The packages sent to the user go into the inbox list ("In"); those not yet downloaded start downloading through the incoming manifest.</summary>
        void SyncInbox(TelmeToUser updated)
        {
            // Runs on the UI thread; the package list is read from the In folder's XML only the
            // first time and is then kept on the manifest.
            var inbox = App.IncomingManifest.PackageList ?? (App.IncomingManifest.PackageList = SSPackageList.ReadPackageListFromXML(App.CurrentUserEmail, App.GetPackageStoragePath("In"), App.GetRootContactsStoragePath(), App.GetImagePath(string.Empty)));
            inbox.UpdatePackages(updated);
            // Queues only items that are not fully downloaded and whose ID appears in this update.
            // ToList takes a copy before AddInboundPackage runs.
            foreach (var item in inbox.PackageListItems.Where(i => !i.FullDownload && updated.Packages.Any(p => p.ID == i.ID)).ToList())
                App.IncomingManifest.AddInboundPackage(item, false);
        }

        public void SetSyncTimeTextBoxes()
        {
            txtSyncMode.Text = CurrentChannelSyncMode.ToString();
            txtLastSync.Text = LastSyncTime == DateTime.MinValue ? "not yet" : LastSyncTime.ToString("T");
            // The next sync is the last sync plus the interval, or now plus the interval before
            // any sync. For example, a last sync at 10:00:00 with 5 minutes shows 10:05:00; manual
            // mode or a stopped timer shows "on demand".
            txtNextSync.Text = SyncTimer != null && SyncTimer.IsEnabled && CurrentChannelSyncMode == ChannelSyncMode.WaitingOnTimer
                ? (LastSyncTime == DateTime.MinValue ? DateTime.Now : LastSyncTime).Add(SyncTimer.Interval).ToString("T")
                : "on demand";
            txtPackages.Text = "uploading " + (App.OutgoingManifest?.Packages.Count ?? 0) + ", downloading " + (App.IncomingManifest?.Packages.Count ?? 0);
        }

        /// <summary>The channel the next syncs are about (none: all channels).</summary>
        public void SetSyncChannel(SSChannel channel)
        {
            // Takes effect from the next SyncNow; null goes back to syncing all channels.
            _syncChannel = channel;
            txtSyncChannel.Text = channel?.Name ?? "all channels";
        }

        public void ChannelManager_ChannelSetUpdateComplete(SSChannelManager.ChannelSet set, string strSet)
        {
            LogChannelManagerEvent("channel set updated: " + set + " " + strSet);
        }

        public void OutgoingManifest_PackageSyncComplete(SSPackage package)
        {
            EventLogEntry("sent " + package?.ID);
            // Goes through OnUi, so it also works when raised on another thread.
            OnUi(SetSyncTimeTextBoxes);
        }

        private void btnSyncNow_Click(object sender, RoutedEventArgs e)
        {
            SyncNow();
        }
        #endregion

        #region Packages
        /// <summary>A new playlist (package) in the outgoing transport folder of the current user.</summary>
        public SSPlayList NewPlayList()
        {
            // One new GUID names both the playlist and its folder under the Outgoing transport
            // path.
            string id = App.GetNewGUID();
            string directory = App.CreateDirectoryIfItDoesntExist(App.GetTransportStoragePath("Outgoing") + id);
            return new SSPlayList(id, directory, App.CurrentUserID, App.GetPlaylistTemplatesDirectory(), EventLogEntry);
        }

        /// <summary>Hands a finished playlist to the outgoing manifest, which uploads it.</summary>
        public void AddOutboundPlaylist(SSPlayList playList)
        {
            try
            {
                // package.xml: the package's upload description, written into its folder.
                string packageXmlPath = SSPackage.CreateUploadPackageXML(playList, App.GetTransportStoragePath("Outgoing"), EventLogEntry);
                // The description just written to disk is loaded back, so the package is built
                // from that same XML.
                var doc = new XmlDocument();
                doc.Load(packageXmlPath);
                // The package registers itself with the outgoing manifest; the subject, recipients,
                // channels and share options go into its description for the service.
                var package = new SSPackage(doc.DocumentElement, App.OutgoingManifest, EventLogEntry);
                package.Subject = playList.Subject;
                // Recipients, channels and share options are each optional, and a null list is
                // skipped.
                playList.Recipients?.ForEach(r => package.AddRecipient(doc.DocumentElement, r));
                playList.Channels?.ForEach(c => package.AddChannel(doc.DocumentElement, c));
                playList.ShareOptions?.ForEach(o => package.AddShareOption(doc.DocumentElement, o));
                // Synchronize runs on the calling thread; any failure in this method is logged and
                // not rethrown.
                App.OutgoingManifest.Synchronize();
                EventLogEntry("queued for upload: " + playList.ID);
            }
            catch (Exception ex)
            {
                App.LogException(ex, "AddOutboundPlaylist");
            }
        }

        /// <summary>Action on a package from the file trees: cancel, remove, or sync again.</summary>
        public void UpdateOutgoingPackage(string strAction, string strID)
        {
            UpdatePackage(App.OutgoingManifest, strAction, strID);
        }

        public void UpdateIncomingPackage(string strAction, string strID)
        {
            UpdatePackage(App.IncomingManifest, strAction, strID);
        }

        void UpdatePackage(SSManifest manifest, string strAction, string strID)
        {
            // No manifest exists before logon, so actions are ignored until then.
            if (manifest == null)
                return;
            EventLogEntry(strAction + " " + strID);
            // Matching ignores case; a null or unknown action falls through to another synchronize
            // of the manifest.
            switch ((strAction ?? "").ToLowerInvariant())
            {
                case "cancel":
                case "abort":
                    manifest.AbortPackageDownload(strID);
                    break;
                case "remove":
                case "delete":
                    manifest.RemovePackage(strID);
                    break;
                default:
                    manifest.Synchronize();
                    break;
            }
        }

        /// <summary>After a package's read, flag or archive state changed: the counts in the menu.</summary>
        public void ProcessPackageFlag(string strPackageID)
        {
            App.LogEntry("activity", "package flags changed " + strPackageID);
            // Counts are taken from a copy on the calling thread, and only the menu and folder
            // updates go to the UI thread. Unread means neither read nor archived: three unread
            // items, one of them archived, count as 2.
            var items = App.IncomingManifest?.PackageList?.PackageListItems?.ToList();
            if (items == null)
                return;
            int unread = items.Count(i => !i.Read && !i.Archived);
            int flagged = items.Count(i => i.FollowUp);
            int queued = items.Count(i => i.Queued);
            OnUi(() =>
            {
                App.MainAppWindow.StripMenu.UnviewedPackages = unread;
                App.MainAppWindow.StripMenu.FlaggedPackages = flagged;
                App.MainAppWindow.StripMenu.QueuedPackages = queued;
                App.FoldersPage.UpdateFolderCounts(unread, flagged, queued);
            });
        }

        /// <summary>A rating or comment on a web page is sent as a package holding that page.</summary>
        public void PostComment(RatingsAndCommentsData data)
        {
            // Null data is ignored; if NewPackage gives back null, nothing is attached.
            if (data == null)
                return;
            var page = App.MainAppWindow.NewPackage("Multimedia", data.Subject);
            page?.AttachWebPage(data.WebPageData, data);
        }
        #endregion

        #region Notification hub
        /// <summary>(Re)connects to the notification hub at App.AIApiUrl for the current user.</summary>
        public async void ReconnectNotificationClient()
        {
            // An async void method, so every failure is caught here and shown as a diagnostic
            // entry instead of escaping.
            try
            {
                // An existing client is disconnected and disposed before a new one is made, so
                // only one connection is open at a time.
                if (_notificationClient != null)
                {
                    await _notificationClient.DisconnectAsync();
                    _notificationClient.Dispose();
                    _notificationClient = null;
                }
                // After logout, or without a user ID, the old connection is only dropped.
                if (!App.LoggedOn || string.IsNullOrEmpty(App.CurrentUserID))
                    return;
                var client = new MitarenNotificationClient();
                // Package and channel events log a line and then sync on the UI thread; SyncNow's
                // guard drops them while a sync is running.
                client.PackageReceived += args => OnUi(() => { EventLogEntry("package received " + args.PackageId); SyncNow(); });
                client.ChannelUpdated += args => OnUi(() => { LogChannelManagerEvent("channel updated " + args.ChannelName); SyncNow(); });
                client.TokenValidated += args => OnUi(() => App.SystemMessage("tokenvalidation"));
                client.ChatMessageReceived += PushNotificationManager.HandleHubChatMessage;
                client.CallNotificationReceived += PushNotificationManager.HandleHubCallNotification;
                client.ConnectionStateChanged += connected => EventLogEntry("notification hub " + (connected ? "connected" : "disconnected"));
                // Stored before connecting, so StopSync or a later reconnect can dispose it even
                // when connecting fails.
                _notificationClient = client;
                await client.ConnectAsync(App.AIApiUrl, App.CurrentUserID, App.InstallationID);
            }
            catch (Exception ex)
            {
                AddDiagnosticEntry("notification hub", ex.ToString(), isError: true);
            }
        }
        #endregion
    }
}
