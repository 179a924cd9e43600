/*
 * Wraps one mail account for a WPF view. It builds an EmailTransportModel from the account's saved
 * credentials, relays the transport's log, package and property-change events, and drives periodic
 * syncing from a one-second DispatcherTimer. Each tick refreshes the clock-bound properties.
 * Unless the instance is cancelled or the host reports a logged-off user, the tick then does one
 * of three things: recovers from a long tick gap, writes a diagnostic line, or starts a sync when
 * IsTimeForNextCheck allows it. The download guard is a pair of timestamps,
 * LastTimeDownloadStarted and LastTimeDownloadEnded, which SyncImapAccount stamps and
 * IsDownloading, NextCheck and the watchdogs read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using MailKit;
using TelmeTo;

namespace EmailLibrary
{
    public class EmailAccountViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created once by BuildAndStartImapModel from the constructor. Most proxy properties below
        /// dereference it without a null check, so they rely on construction having completed.
        /// </summary>
        private EmailTransportModel ImapTransportModel;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public delegate void LogEvent(string strEvent);

        /// <summary>
        /// Log lines leave through this event: transport messages relayed by PopModel_OnLogEvent,
        /// the suspension message from Timer_Tick, and the restart notice from IsTimeForNextCheck.
        /// </summary>
        public event LogEvent OnLogEvent;

        private DispatcherTimer Timer;
        /// <summary>
        /// Set only by CancelImapSync and never cleared in this class. Once set, Timer_Tick and
        /// SyncImapAccount both return early for the rest of the instance's life.
        /// </summary>
        private bool _isCancelled = false;

        // Threshold above which a gap between ticks indicates the machine was
        // suspended or the process was otherwise not scheduling event loop work.
        // Detecting the gap here and resetting the stuck-sync state lets the next
        // SyncImapAccount call open a fresh IMAP connection and resume normally.
        private static readonly TimeSpan SuspensionThreshold = TimeSpan.FromSeconds(30);

        // SyncWatchdog interval: log a diagnostic snapshot every N minutes
        // so the log file contains visibility into scheduler state.
        private static readonly TimeSpan DiagnosticInterval = TimeSpan.FromMinutes(5);

        private bool showSettings = false;

        private EmailAccountCredentials credentials;

        public String UserName { get { return credentials.UserName; } }
        /// <summary>
        /// Setting the token or password saves the credentials and pushes the value into the
        /// transport if it exists. During BuildAndStartImapModel the transport is still null, so
        /// only the credentials change.
        /// </summary>
        public String Token { get { return credentials.Token; } set { credentials.Token = value; credentials.Save(); if (ImapTransportModel != null) ImapTransportModel.Token = value; OnPropertyChanged("Token"); } }
        public String Password { get { return credentials.Password;} set { credentials.Password = value; credentials.Save(); if (ImapTransportModel != null) ImapTransportModel.Password = value; OnPropertyChanged("Password"); } }
        public string ServerDomain { get { return credentials.ServerDomain; } }
        public int ServerPort { get { return credentials.ServerPort; } }

        public DateTime Now { get { return DateTime.Now; } }

        public ObservableCollection<EmailFolderViewModel> Folders { get { return ImapTransportModel.Folders; } }
        public string FolderPath { get { return credentials.FolderPath; }  }

        public AccountViewModel Account{ get; set; }
        /// <summary>
        /// Updated only on ticks that get past the cancel and logged-on checks. After a logged-off
        /// stretch, the first logged-on tick therefore sees a large gap and takes the suspension
        /// path.
        /// </summary>
        private DateTime _lastTickTime = DateTime.Now;

        /// <summary>
        /// Account.Credentials must be non-null, because building the transport reads it at once.
        /// The timer starts here, so syncing can begin on the first tick.
        /// </summary>
        public EmailAccountViewModel(AccountViewModel account)
        {
            Account = account;
            credentials = Account.Credentials;
            BuildAndStartImapModel();
        }
        // Expose CondStore capability state for UI binding
        public bool CanCondStore
        {
            get { return ImapTransportModel.CanCondStore; }
        }
        public bool CanQuickResync
        {
            get { return ImapTransportModel.CanQuickResync; }
        }
        public int SyncCycleCount
        {
            get { return ImapTransportModel.SyncCycleCount; }
        }
        public int TotalCyclesCompleted
        {
            get { return ImapTransportModel.TotalCyclesCompleted; }
        }
        /// <summary>
        /// Turns the transport's flag into the display strings Yes or No.
        /// </summary>
        public string IsUpToDate
        {
            get { return ImapTransportModel.IsUpToDate ? "Yes" : "No"; }
        }
        public string IsUpToDateYN
        {
            get { return ImapTransportModel.IsUpToDateYN; }
        }
        public DateTime LastSyncStartTime
        {
            get { return ImapTransportModel.LastSyncStartTime; }
        }
        public string LastSyncDuration
        {
            get { return ImapTransportModel.LastSyncDuration; }
        }
        public string CurrentSyncDuration
        {
            get { return ImapTransportModel.CurrentSyncDuration; }
        }
        public string TotalSyncDuration
        {
            get { return ImapTransportModel.TotalSyncDuration; }
        }
        /// <summary>
        /// With no stored password, the token is used as the password; that assignment goes through
        /// the Password setter and so also saves the credentials. Graph API accounts are checked
        /// every 2 minutes instead of the default 5. The timer starts last, after every handler is
        /// attached.
        /// </summary>
        void BuildAndStartImapModel()
        {
            if (this.Password == null)
            {
                this.Password = this.Token;
            }
            ImapTransportModel = new EmailTransportModel(FolderPath, this.UserName, this.Password, ServerDomain, ServerPort);
            ImapTransportModel.Credentials = credentials;
            ImapTransportModel.OnLogEvent += PopModel_OnLogEvent;
            ImapTransportModel.OnTransportEvent += ImapModel_OnTransportEvent;
            ImapTransportModel.PackageUpdated += ImapModel_PackageUpdated;
            ImapTransportModel.PropertyChanged += PopModel_PropertyChanged;
            if(credentials?.UseGraphApi ?? false) MinutesBetweenChecks = 2;
            StartTimer();
        }
        /// <summary>
        /// Makes cancellation final for this instance: the flag blocks future ticks and
        /// SyncImapAccount calls, the timer stops, and the transport is asked to cancel any sync in
        /// flight. Because the method is async void, callers cannot await the transport's
        /// cancellation.
        /// </summary>
        public async void CancelImapSync()
        {
            _isCancelled = true; // Set the cancellation flag
            Console.WriteLine("CancelImapSync: Set cancellation flag for " + UserName);
            
            // Stop the timer to prevent any further sync attempts
            if (Timer != null)
            {
                Timer.Stop();
                Console.WriteLine("CancelImapSync: Stopped timer for " + UserName);
            }
            
            if (ImapTransportModel != null)
            {
                await ImapTransportModel.CancelSync();
            }
        }

        private void ImapModel_PackageUpdated(EmailFolderViewModel folderViewModel, string strEvent, SSPackageListItem packagelistitem)
        {
            if (PackageUpdated != null)
                PackageUpdated(folderViewModel, strEvent, packagelistitem);
        }

        /// <summary>
        /// Writes through to the transport. A failure also copies
        /// EmailMasterPage.IsLastOAuthErrorImapRelated into IsImapError, which chooses the auth
        /// panel shown. LoginVisibility is re-raised because it is derived from this value.
        /// </summary>
        public bool LoginFailed { get
            {
                return ImapTransportModel.LoginFailed;
            }
            set
            {
                ImapTransportModel.LoginFailed = value;
                if (value == true) IsImapError = EmailMasterPage.IsLastOAuthErrorImapRelated;
                OnPropertyChanged("LoginFailed");
                OnPropertyChanged("LoginVisibility");
            }
        }

        /// <summary>
        /// Only the login event is handled. It re-reads LoginFailed from the transport and
        /// re-raises every property that depends on the login outcome, without writing anything
        /// back to the transport.
        /// </summary>
        private void ImapModel_OnTransportEvent(string strEvent)
        {
            if (strEvent == "login")
            {
                if (LoginFailed == true) IsImapError = EmailMasterPage.IsLastOAuthErrorImapRelated;
                OnPropertyChanged("LoginFailed");
                OnPropertyChanged("LoginVisibility");
                OnPropertyChanged("ImapPanelVisibility");
                OnPropertyChanged("OauthPanelVisibiltyNonImap");
            }
        }

        /// <summary>
        /// Re-raises each transport property name on this object, so bindings to the proxy
        /// properties above refresh whenever the transport raises the same names.
        /// </summary>
        private void PopModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        public delegate void PackageUpdateEvent(EmailFolderViewModel folderViewModel, string strEvent, SSPackageListItem packagelistitem);
        public event PackageUpdateEvent PackageUpdated;

        void StartTimer()
        {
            Timer = new DispatcherTimer();
            Timer.Tick += new EventHandler(Timer_Tick);
            // One-second ticks keep Now and the next-check countdown current. Syncs are gated by
            // IsTimeForNextCheck, not by this interval, and ticks run on the dispatcher thread
            // that created the timer.
            Timer.Interval = new TimeSpan(0, 0, 1);
            Timer.Start();
        }

        /// <summary>
        /// MinValue makes the first eligible tick write a diagnostic snapshot at once.
        /// </summary>
        private DateTime _lastDiagnosticLogTime = DateTime.MinValue;

        /// <summary>
        /// The clock-bound properties are refreshed even when cancelled or logged off, so the
        /// display keeps moving. The sync logic below runs only for an active, logged-on account.
        /// </summary>
        void Timer_Tick(object sender, EventArgs e)
        {
            OnPropertyChanged("Now");
            OnPropertyChanged("LastCheck");
            OnPropertyChanged("NextCheck");
            if (_isCancelled) return;  // Exit immediately if cancelled
            if (!GetIsLoggedOn()) return;

            DateTime now = DateTime.Now;
            TimeSpan tickGap = now - _lastTickTime;
            _lastTickTime = now;

            // Example: after a 10-minute sleep, the first tick sees a gap of about 600 s. Both
            // stuck-state guards are reset, a sync starts unless the transport still reports one
            // running, and the tick returns before the diagnostic and interval checks.
            if (tickGap > SuspensionThreshold)
            {
                string gapMsg = string.Format(
                    "SyncWatchdog [{0}]: tick gap {1:F0}s detected (probable suspension). ",
                    UserName, tickGap.TotalSeconds) +
                    string.Format(
                    "IsDownloading={0}, IsSyncingPublic={1}, ",
                    IsDownloading, ImapTransportModel?.IsSyncingPublic ?? false) +
                    string.Format(
                    "NextCheck={0:HH:mm:ss}",
                    NextCheck);

                EmailMasterPage.LogEvent(gapMsg);
                OnLogEvent?.Invoke(gapMsg);

                // Reset any internal sync counter that would permanently block the next tick.
                if (ImapTransportModel != null)
                    ImapTransportModel.ResetStaleSyncState();

                // Also force-reset the outer download guard.
                if (IsDownloading)
                {
                    EmailMasterPage.LogEvent(
                        "SyncWatchdog [" + UserName + "]: force-resetting IsDownloading after suspension");
                    // Moving the end time to now makes IsDownloading false, because that property
                    // compares end against start.
                    LastTimeDownloadEnded = DateTime.Now;
                }

                // IsSyncingPublic is tested here because SyncImapAccount itself does not look at
                // it.
                if (!(ImapTransportModel?.IsSyncingPublic ?? false)) SyncImapAccount();
                return;
            }

            // With the five-minute interval, a snapshot is written on roughly every 300th
            // logged-on tick.
            TimeSpan elapsed = now - _lastDiagnosticLogTime;
            if (elapsed > DiagnosticInterval)
            {
                _lastDiagnosticLogTime = now;
                string diagMsg = string.Format(
                    "SyncDiag [{0}]: IsLoggedOn={1}, IsDownloading={2}, ",
                    UserName, GetIsLoggedOn(), IsDownloading) +
                    string.Format(
                    "IsSyncingPublic={0}, ",
                    ImapTransportModel?.IsSyncingPublic ?? false) +
                    string.Format(
                    "_isCancelled={0}, NextCheck={1:HH:mm:ss}, ",
                    _isCancelled, NextCheck) +
                    string.Format(
                    "TimeSinceLastEnd={0:F1}min",
                    TimeSinceLastDownloadEnded.TotalMinutes);

                EmailMasterPage.LogEvent(diagMsg);
            }

            if (IsTimeForNextCheck())
            {
                if (!(ImapTransportModel?.IsSyncingPublic ?? false)) SyncImapAccount();
            }
        }
        /// <summary>
        /// Asks the host whether a user is logged on. It uses reflection to look for a public
        /// static IsLoggedOn method, first on the type Zekyn.App, then on Calrorio.App; the first
        /// method found decides. If no type or method is found, or any lookup or call throws, it
        /// returns true, so syncing goes on under other hosts.
        /// </summary>
        private bool GetIsLoggedOn()
        {
            try
            {
                Type t = Type.GetType("Zekyn.App, Zekyn");
                if (t != null)
                {
                    var m = t.GetMethod("IsLoggedOn", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (m != null) return (bool)m.Invoke(null, null);
                }
                t = Type.GetType("Calrorio.App, Calrorio");
                if (t != null)
                {
                    var m = t.GetMethod("IsLoggedOn", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (m != null) return (bool)m.Invoke(null, null);
                }
            }
            catch { }
            return true; // Default to true if we can't determine
        }

        /// <summary>
        /// Messages starting with an opening parenthesis are still forwarded to OnLogEvent but do
        /// not replace LastLogEvent.
        /// </summary>
        private void PopModel_OnLogEvent(string strEvent)
        {
            if (!strEvent.StartsWith("("))
                LastLogEvent = strEvent;
            if (OnLogEvent != null)
                OnLogEvent(strEvent);
        }

        string lastLogEvent;

        /// <summary>
        /// Both timestamps start at DateTime.MinValue. A new instance is therefore not downloading
        /// and TimeSinceLastDownloadEnded is huge, so the first logged-on tick starts a sync.
        /// </summary>
        DateTime LastTimeDownloadStarted { get; set; }
        DateTime LastTimeDownloadEnded { get; set; }

        /// <summary>
        /// Stored on the credentials. With no credentials the getter reads false and the setter
        /// does nothing, not even raising notifications. Setting it re-raises the panel
        /// visibilities derived from it.
        /// </summary>
        public bool IsImapError
        {
            get
            {
                return credentials?.IsImapError ?? false;
            }
            set
            {
                if (credentials != null)
                {
                    credentials.IsImapError = value;
                    OnPropertyChanged("IsImapError");
                    OnPropertyChanged("ImapPanelVisibility");
                    OnPropertyChanged("OauthPanelVisibiltyNonImap");
                    OnPropertyChanged("BasicAuthPanelVisibilty");
                }
            }
        }

        /// <summary>
        /// Each panel visibility is computed by the credentials object and falls back to Collapsed
        /// when there are no credentials.
        /// </summary>
        public Visibility ImapPanelVisibility
        {
            get
            {
                return credentials?.ImapPanelVisibility ?? Visibility.Collapsed;
            }
        }
        public Visibility OauthPanelVisibiltyNonImap
        {
            get
            {
                return credentials?.OauthPanelVisibiltyNonImap ?? Visibility.Collapsed;
            }
        }
        public Visibility OauthPanelVisibilty
        {
            get
            {
                return credentials?.OauthPanelVisibilty ?? Visibility.Collapsed;
            }
        }
        public Visibility BasicAuthPanelVisibilty
        {
            get
            {
                return credentials?.BasicAuthPanelVisibilty ?? Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Guards run in order: cancellation, logged-on state, then credentials. The start time is
        /// stamped before the credential check, so with an empty password and token the method
        /// returns with start later than end, and IsDownloading stays true until the 30-minute
        /// watchdog resets it. Otherwise the current token, password and user name are copied into
        /// the transport, and the end time is stamped when the transport call returns.
        /// </summary>
        public void SyncImapAccount(bool force = false)
        {
            // Check if account is cancelled
            if (_isCancelled)
            {
                Console.WriteLine("SyncImapAccount: Account " + UserName + " is cancelled, skipping sync");
                return;
            }
            // Don't start sync if logged off
            if (!GetIsLoggedOn())
            {
                Console.WriteLine("SyncImapAccount: User logged off, skipping sync for " + UserName);
                return;
            }
            
            LastTimeDownloadStarted = DateTime.Now;
            bool missingPassword = true;
            if(!string.IsNullOrEmpty(credentials.Password))
            {
                missingPassword = false;
            }
            if(!string.IsNullOrEmpty(credentials.Token))
            {
                missingPassword = false;
            }
            if(missingPassword)
            {
                return;
            }
            Account.Status = "syncing";
            ImapTransportModel.Token = Token;
            ImapTransportModel.Password = Password;
            ImapTransportModel.UserName = UserName;
            ImapTransportModel.SyncImapAccount(force);
            LastTimeDownloadEnded = DateTime.Now;
        }

        /// <summary>
        /// Example: a sync ending at 10:00 gives NextCheck 10:05. IsTimeForNextCheck fires on the
        /// first tick after 10:05:00, because it needs strictly more than five minutes.
        /// </summary>
        int MinutesBetweenChecks = 5;
        public DateTime NextCheck { get { return LastTimeDownloadEnded.AddMinutes(MinutesBetweenChecks); } }
        public DateTime LastCheck { get { return LastTimeDownloadStarted; } }

        /// <summary>
        /// Reports zero during a download so the interval test in IsTimeForNextCheck cannot pass
        /// mid-sync.
        /// </summary>
        TimeSpan TimeSinceLastDownloadEnded
        {
            get
            {
                if (IsDownloading) return new TimeSpan(0);
                return DateTime.Now - LastTimeDownloadEnded;
            }
        }
        /// <summary>
        /// True while the last start is later than the last end, so the watchdogs clear it by
        /// writing LastTimeDownloadEnded.
        /// </summary>
        bool IsDownloading
        {
            get
            {
                return (LastTimeDownloadEnded < LastTimeDownloadStarted);
            }
        }
        /// <summary>
        /// A DoItAgain request from the transport overrides both the in-progress guard and the
        /// interval. A download older than 30 minutes is cleared by stamping the end time. The
        /// interval test that follows then sees almost no elapsed time and returns false, so the
        /// next sync waits another MinutesBetweenChecks.
        /// </summary>
        bool IsTimeForNextCheck()
        {
            if(ImapTransportModel.DoItAgain)
            {
                if(OnLogEvent != null)
                    OnLogEvent("Restarting Incomplete Sync");
                return true;
            }
            if (IsDownloading)
            {
                // Watchdog: if IsDownloading has been stuck for more than 30 minutes,
                // force-reset it so a stalled sync cannot permanently block future checks.
                TimeSpan downloadDuration = DateTime.Now - LastTimeDownloadStarted;
                if (downloadDuration.TotalMinutes > 30)
                {
                    EmailMasterPage.LogEvent(string.Format(
                        "SyncWatchdog [{0}]: IsDownloading stuck for {1:F0}min, force-resetting",
                        UserName, downloadDuration.TotalMinutes));
                    LastTimeDownloadEnded = DateTime.Now;
                }
                else
                {
                    return false;
                }
            }
            if (TimeSinceLastDownloadEnded.TotalMinutes > MinutesBetweenChecks)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike CancelImapSync, this only cancels the transport's current sync. The flag and
        /// timer are left alone, so later ticks can sync again.
        /// </summary>
        internal async Task CancelSync()
        {
            if (ImapTransportModel != null)
            {
                await ImapTransportModel.CancelSync();
            }
        }

        private void DeleteAccount()
        {
            IsAccountDeleted = true;
        }

        internal async Task<bool> DownloadMessage(SSPackageListItem packageListItem)
        {
            return await ImapTransportModel.DownloadMessage(packageListItem);
        }

        internal async Task<bool> DownloadGraphMessageAsync(string messageId, string filePath)
        {
            return await ImapTransportModel.DownloadGraphMessageMimeAsync(messageId, filePath);
        }
        public bool IsUsingGraphApi => ImapTransportModel?.IsUsingGraphApi == true;

        public bool TestResults { get; set; }

        /// <summary>
        /// Both tests store their outcome in TestResults before returning it, so a binding can read
        /// the last result.
        /// </summary>
        internal async Task<bool> TestOauth(AccountViewModel account)
        {
            TestResults = await ImapTransportModel.TestOauth(account);
            return TestResults;
        }

        internal async Task<bool> Test()
        {
            TestResults = await ImapTransportModel.Test();
            return TestResults;
        }

        public bool ShowSettings
        {
            get { return showSettings; }
            set
            {
                showSettings = value;
                OnPropertyChanged("SettingsVisibility");
            }
        }

        public Visibility SettingsVisibility
        {
            get
            {
                return (ShowSettings) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The login prompt shows only when the last login failed and the transport is not
        /// throttled.
        /// </summary>
        public Visibility LoginVisibility
        {
            get
            {
                if (LoginFailed && !ImapTransportModel.Throttled)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public string LastLogEvent
        {
            get { return lastLogEvent; }
            set
            {
                lastLogEvent = value;
                OnPropertyChanged("LastLogEvent");
            }
        }

        /// <summary>
        /// Deletion is recorded as an account_deleted.marker file in FolderPath, so it survives
        /// restarts, and every read checks the disk. The setter creates or removes the file only
        /// when needed, then raises both dependent properties.
        /// </summary>
        public bool IsAccountDeleted
        {
            get { return System.IO.File.Exists(System.IO.Path.Combine(this.FolderPath, "account_deleted.marker")); }
            set
            {
                var markerPath = System.IO.Path.Combine(this.FolderPath, "account_deleted.marker");
                if (value)
                {
                    if (!System.IO.File.Exists(markerPath))
                        System.IO.File.Create(markerPath).Close();
                }
                else
                {
                    if (System.IO.File.Exists(markerPath))
                        System.IO.File.Delete(markerPath);
                }

                OnPropertyChanged("IsAccountDeleted");
                OnPropertyChanged("AccountDeletedVisibility");
            }
        }

        public Visibility AccountDeletedVisibility { get { return (IsAccountDeleted) ? Visibility.Visible : Visibility.Collapsed; } }
    }
}
