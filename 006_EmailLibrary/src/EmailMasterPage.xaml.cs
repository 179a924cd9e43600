/*
 * Hosts the email UI as a WPF page and acts as its hub. It keeps static references to the shared
 * sub-pages and routes string commands through runCommand, which swaps what PageFrame shows.
 * Settings, log lines, the current user and notifications are exchanged with the host through
 * events, so the static helpers work only after a page has been constructed and assigned to
 * MasterPage. When the "email" command finds no accounts, auto-configuration builds an account
 * from the host's OAuth token or stored app password. Its outcome is kept in static fields that
 * later commands read to choose between opening an account, adding one, or showing an error page.
 * Log lines are appended to email.log and provider.log in a per-session folder.
 */
using EmailLibrary.Properties;
using MimeKit;
using SpeechLibrary;
using TelmeTo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace EmailLibrary
{
    /// <summary>
    /// Interaction logic for EmailMasterPage.xaml
    /// </summary>
    public partial class EmailMasterPage : Page
    {
        /// <summary>
        /// Serialises appends to email.log, because LogEvent is called both from the UI thread and
        /// from background tasks started in this class.
        /// </summary>
        private static readonly object _logLock = new object();
        /// <summary>
        /// Cached result of GetEmailLogFilePath. It stays null until a session folder can be
        /// resolved, so the lookup is retried on each log call until it succeeds.
        /// </summary>
        private static string _emailLogFilePath = null;
        /// <summary>
        /// Set once by GetSessionLogDirectory and reused for the rest of the process. Both log
        /// files are placed inside this folder.
        /// </summary>
        private static string _sessionLogDirectory = null;  // Shared session folder path

        /// <summary>
        /// Separate lock for provider.log, so provider logging and email logging do not wait on
        /// each other.
        /// </summary>
        private static readonly object _providerLogLock = new object();
        /// <summary>
        /// Cached path of provider.log. Like the email log path, it stays null until the session
        /// folder resolves.
        /// </summary>
        private static string _providerLogFilePath = null;

        /// <summary>
        /// A non-empty value here replaces the generic failure text that AutoConfigureEmailAccount
        /// returns when an OAuth link test fails.
        /// </summary>
        public static string LastOAuthError = null;
        public static bool IsLastOAuthErrorImapRelated = false;
        /// <summary>
        /// Checked once after a successful background auto-config started by the "email" command.
        /// When true, the first account is not opened and the flag is set back to false, so it
        /// suppresses only one automatic open.
        /// </summary>
        public static bool SuppressAutoOpenAfterConfig = false;

        // Background auto-config status tracking
        public enum AutoConfigStatus
        {
            /// <summary>
            /// Initial state, restored by the IMAP error page's Retry and by the "retryemailconfig"
            /// command.
            /// </summary>
            NotStarted,
            /// <summary>
            /// Set at the start of AutoConfigureOnLoginBackground. While it holds, a second
            /// background run returns at once, and the "email" command waits instead of starting
            /// another run.
            /// </summary>
            InProgress,
            /// <summary>
            /// Set both when an account for the current user already exists and when a new one was
            /// configured and added.
            /// </summary>
            Success,
            /// <summary>
            /// Also set when no OAuth token or user is available. In that case no error message is
            /// stored, and the later flow shows the add-account page instead of an error page.
            /// </summary>
            FailedSilently  // IMAP failed but no dialog shown yet
        }

        /// <summary>
        /// Static, so the status survives page instances and is visible to every command that reads
        /// it.
        /// </summary>
        private static AutoConfigStatus _autoConfigStatus = AutoConfigStatus.NotStarted;
        /// <summary>
        /// Kept together with the next two fields after a failed background run, so the error page
        /// can be built later when the user issues the "email" command.
        /// </summary>
        private static string _autoConfigErrorMessage = null;
        private static string _autoConfigUserEmail = null;
        private static string _autoConfigOAuthProvider = null;

        // Track if initial setup/loading has been done
        private bool _hasLoadedOnce = false;
        /// <summary>
        /// Set true after auto-config succeeds, is skipped, or (in the background variant) fails.
        /// Both auto-config entry points return early while it is true, so the retry paths reset it
        /// first.
        /// </summary>
        private bool _hasAutoConfigured = false;  // Track if auto-config has already run this session
        /// <summary>
        /// Raised at the start of an auto-config run and lowered on each exit path of the two
        /// auto-config methods.
        /// </summary>
        private bool _isAutoConfiguring = false;  // Track if auto-config is currently running
        private Task _autoConfigTask = null;     // Track the auto-config task to wait on it
        /// <summary>
        /// Raised just before ShowAutoConfigError is dispatched. It is cleared again by that page's
        /// Retry and Continue actions.
        /// </summary>
        private bool _showingAutoConfigError = false;  // Track if we're showing an error page to user

        public delegate void LinkClickDelegate(string strLink, object param);
        public event LinkClickDelegate LinkClicked;

        /// <summary>
        /// When the host subscribes to LinkClicked, it decides how to open the link. Otherwise the
        /// link is handed to the operating system with UseShellExecute, so its default handler
        /// opens it (a web link opens in the default browser).
        /// </summary>
        internal void LinkClick(string strLink, object param)
        {
            if (LinkClicked != null)
                LinkClicked(strLink, param);
            else System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strLink) { UseShellExecute = true });
        }

        /// <summary>
        /// Passed to MitarenOAuthHelper.Initialize in the constructor. It may be null, because the
        /// constructor parameter defaults to null.
        /// </summary>
        public string CredentialsDirectory { get; set; }
        /// <summary>
        /// The directory two levels above this root is treated as the folder that holds one
        /// subfolder per account, both for OAuth logging and for PreloadEmailMappings.
        /// </summary>
        public string EmailRootDirectory { get; set; }
        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed page.
        /// GetSetting, SaveSetting, GetCurrentUserEmail, RunCommand, OpenWebView and
        /// ShowFolderSyncError all go through it, so a page must exist before they are called.
        /// </summary>
        public static EmailMasterPage MasterPage;
        /// <summary>
        /// The account page being shown. It is set by OpenAccount and by a search-result
        /// double-click, and "settings", "logs", "refresh" and PackageUpdate act on it.
        /// </summary>
        public static EmailAccountHomePage CurrentAccountPage;
        public static EmailAccountsPage AccountsPage;
        public static EmailHomePage HomePage;
        /// <summary>
        /// Created when the type is initialised, so the speech page exists before any page instance
        /// does.
        /// </summary>
        public static SpeechRecogntionPage SpeechPage = new SpeechRecogntionPage();
        /// <summary>
        /// Created on the first StartDictation call and reused afterwards.
        /// </summary>
        public static DictationPage DictationPage;
        public static AskPage AskPage = new AskPage();
        /// <summary>
        /// Replaced with a new instance by each "addaccount"/"newaccount" command and by the
        /// basic-auth error page's Retry. The new instance is always wired to
        /// NewAccountPage_OnCredentialsEntered before it is shown.
        /// </summary>
        public AddEmailAccountPage NewAccountPage;

        /// <summary>
        /// Names the per-session log folder. The constructor sets it, and GetSessionLogDirectory
        /// fills it in first if logging happens before any page is constructed.
        /// </summary>
        public static DateTime StartTime { get; internal set; }

        /// <summary>
        /// Forwards navigate, compose, restart and close requests to the host. When nobody has
        /// subscribed, the command is dropped without error.
        /// </summary>
        internal void MailCommand(string cmd, object param = null)
        {
            if (MailCommandEvent != null)
                MailCommandEvent(cmd, param);
        }

        public delegate void MailEventDelegate(string mailevent, object value);
        public event MailEventDelegate NewMailEvent;
        public event MailEventDelegate MailErrorEvent;
        public event MailEventDelegate MailCommandEvent;

        public delegate void AdminNotificationDelegate(string email, bool success, string details);
        public event AdminNotificationDelegate AdminNotification;

        public void FireAdminNotification(string email, bool success, string details)
        {
            AdminNotification?.Invoke(email, success, details);
        }

        /// <summary>
        /// The value is passed by ref so that a host handler can overwrite it. GetSetting depends
        /// on this to return the stored value.
        /// </summary>
        public delegate void SettingDelegate(string setting, ref string value);
        public event SettingDelegate SaveSettingRequest;
        public event SettingDelegate GetSettingRequest;
        public delegate void LogEventDelegate(string logMessage);
        /// <summary>
        /// Receives each timestamped line that LogEvent writes, so the host can mirror email
        /// logging.
        /// </summary>
        public event LogEventDelegate LogEventRequest;

        public delegate void DiagnosticEventDelegate(string summary, string details);
        public event DiagnosticEventDelegate DiagnosticEventRequest;

        /// <summary>
        /// Lets pages report a diagnostic summary with details to the host. Nothing is raised when
        /// no handler is attached.
        /// </summary>
        public void FireDiagnosticEvent(string summary, string details)
        {
            DiagnosticEventRequest?.Invoke(summary, details);
        }

        public delegate string GetCurrentUserEmailDelegate();
        public event GetCurrentUserEmailDelegate GetCurrentUserEmailRequest;

        /// <summary>
        /// The second argument is a default that the host handler may overwrite through ref. If a
        /// handler exists but leaves it unchanged, the default comes back. With no handler at all,
        /// the result is an empty string rather than the default. For example, GetSetting("x",
        /// "fallback") with no subscriber returns "", not "fallback".
        /// </summary>
        public static string GetSetting(string strSetting, string strValue)
        {
            if (MasterPage.GetSettingRequest != null)
            {
                MasterPage.GetSettingRequest(strSetting, ref strValue);
                return strValue;
            }
            else return string.Empty;
        }

        /// <summary>
        /// With no host handler, the value is discarded. Any change the handler makes to the ref
        /// value is ignored here.
        /// </summary>
        public static void SaveSetting(string strSetting, string strValue)
        {
            if (MasterPage.SaveSettingRequest != null)
                MasterPage.SaveSettingRequest(strSetting, ref strValue);
        }

        /// <summary>
        /// Host-supplied folder for session logs. It is used only if it already exists on disk when
        /// GetSessionLogDirectory first resolves.
        /// </summary>
        public static string SessionLogFolder { get; set; }

        /// <summary>
        /// The first successful result is cached, so both log files share one folder for the whole
        /// process. A failure returns null without caching, so the next log call tries again.
        /// </summary>
        public static string GetSessionLogDirectory()
        {
            if (_sessionLogDirectory != null) return _sessionLogDirectory;
            try
            {
                // If host provided a shared session log folder, use it
                if (!string.IsNullOrEmpty(SessionLogFolder) && System.IO.Directory.Exists(SessionLogFolder))
                {
                    _sessionLogDirectory = SessionLogFolder;
                    return _sessionLogDirectory;
                }

                // Without this guard, a log call made before any page is constructed would name
                // the folder after DateTime.MinValue.
                if (StartTime == DateTime.MinValue)
                    StartTime = DateTime.Now;
                string strTime = StartTime.ToString("yyyy-MM-ddTHH-mm-ss");
                string strMyDoc = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // The session folder looks like ...\LocalApplicationData\Mitaren\System
                // Info\Logs\logs_2024-05-01T09-30-00. The time format uses dashes instead of
                // colons because colons are not allowed in Windows paths.
                string strLogsDirectory = System.IO.Path.Combine(strMyDoc, "Mitaren", "System Info", "Logs", "logs_" + strTime);
                // CreateDirectory also creates the missing intermediate folders, and does nothing
                // if the folder already exists.
                System.IO.Directory.CreateDirectory(strLogsDirectory);
                _sessionLogDirectory = strLogsDirectory;
                return _sessionLogDirectory;
            }
            catch
            {
                // Any failure, such as a denied or invalid path, makes LogEvent and
                // LogProviderEvent skip file output for that call.
                return null;
            }
        }

        /// <summary>
        /// Resolves email.log inside the session folder and caches the path only once the folder
        /// exists.
        /// </summary>
        private static string GetEmailLogFilePath()
        {
            if (_emailLogFilePath != null) return _emailLogFilePath;
            try
            {
                string sessionDir = GetSessionLogDirectory();
                if (sessionDir == null) return null;
                string strEmailLogFile = System.IO.Path.Combine(sessionDir, "email.log");
                _emailLogFilePath = strEmailLogFile;
                return _emailLogFilePath;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The timestamp format separates milliseconds with a colon, so a line reads like
        /// "HH:mm:ss:fff - message" after the date. The file append is attempted first with its I/O
        /// errors swallowed, then the same line is passed to the host even when the file could not
        /// be written.
        /// </summary>
        public static void LogEvent(string logMessage)
        {
            string message = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff") + " - " + logMessage;
            string logFile = GetEmailLogFilePath();
            if (logFile != null)
            {
                try
                {
                    lock (_logLock)
                    {
                        // AppendAllText opens and closes the file on each call. The lock keeps
                        // concurrent callers in this process from interleaving or colliding on
                        // that file.
                        System.IO.File.AppendAllText(logFile, message + Environment.NewLine);
                    }
                }
                catch { }
            }

            // Notify master host
            if (MasterPage != null)
            {
                MasterPage.LogEventRequest?.Invoke(message);
            }
        }

        private static string GetProviderLogFilePath()
        {
            if (_providerLogFilePath != null) return _providerLogFilePath;
            try
            {
                string sessionDir = GetSessionLogDirectory();
                if (sessionDir == null) return null;
                string strProviderLogFile = System.IO.Path.Combine(sessionDir, "provider.log");
                _providerLogFilePath = strProviderLogFile;
                return _providerLogFilePath;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same formatting and locking as LogEvent, but it writes to provider.log and is not
        /// forwarded to the host's LogEventRequest.
        /// </summary>
        public static void LogProviderEvent(string logMessage)
        {
            string message = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff") + " - " + logMessage;
            string logFile = GetProviderLogFilePath();
            if (logFile != null)
            {
                try
                {
                    lock (_providerLogLock)
                    {
                        System.IO.File.AppendAllText(logFile, message + Environment.NewLine);
                    }
                }
                catch { }
            }
        }


        /// <summary>
        /// Without a host handler this returns an empty string, which both auto-config methods
        /// treat as having no user and skip configuring.
        /// </summary>
        public static string GetCurrentUserEmail()
        {
            if (MasterPage.GetCurrentUserEmailRequest != null)
                return MasterPage.GetCurrentUserEmailRequest();
            else return string.Empty;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strEmailRootDirectory">email root directory</param>
        public EmailMasterPage(string strEmailRootDirectory, string strCredentialsDirectory = null)
        {
            CredentialsDirectory = strCredentialsDirectory;
            EmailRootDirectory = strEmailRootDirectory;
            // MasterPage is assigned right after the XAML is loaded, before the logging and
            // preload steps that read it. No host handler can be attached to this instance yet, so
            // lines logged during construction reach only the session log file.
            InitializeComponent();
            MasterPage = this;
            // This resets the session start time. If an earlier log call already created and
            // cached a session folder, that folder is kept.
            StartTime = DateTime.Now;

            // Initialize MitarenOAuthHelper with logging directory
            // Logs will go in the parent EMail directory's logs folder
            string emailDir = System.IO.Directory.GetParent(System.IO.Directory.GetParent(strEmailRootDirectory).FullName).FullName;
            // Must run before PreloadEmailMappings, which registers mappings through the same
            // helper.
            MitarenOAuthHelper.Initialize(emailDir, strCredentialsDirectory);
            LogEvent("EmailMasterPage: Initialized MitarenOAuthHelper");

            // PRE-LOAD: Scan all existing accounts and register email mappings BEFORE auto-config
            // This ensures nothing requires VM login
            PreloadEmailMappings();

            // PackageUpdated from the accounts page is re-raised through
            // AccountsPage_PackageUpdated, so the host needs only one subscription on this page.
            AccountsPage = new EmailAccountsPage();
            AccountsPage.PackageUpdated += AccountsPage_PackageUpdated;
            HomePage = new EmailHomePage();

            // Only do basic setup at initialization, not account management
            this.Loaded += EmailMasterPage_Loaded;
            // At this point _loadingOverlay is still null, so only the outer background brush is
            // themed.
            ApplyEmailTheme();
        }

        /// <summary>
        /// Pre-load email mappings for all existing accounts to ensure no VM login is required.
        /// Scans all account folders and registers email mappings before auto-config runs.
        /// </summary>
        private void PreloadEmailMappings()
        {
            try
            {
                // Uses the same two-levels-up folder as the constructor. Each subfolder is read as
                // an account with its credentials at EMail\credentials.xml.
                string accountsDir = System.IO.Directory.GetParent(System.IO.Directory.GetParent(EmailRootDirectory).FullName).FullName;
                if (!System.IO.Directory.Exists(accountsDir))
                {
                    LogEvent("PreloadEmailMappings: Accounts directory does not exist");
                    return;
                }

                var accountDirs = System.IO.Directory.GetDirectories(accountsDir);
                LogEvent($"PreloadEmailMappings: Scanning {accountDirs.Length} account directories");

                int mappingsLoaded = 0;
                foreach (var accountDir in accountDirs)
                {
                    var credentialsPath = System.IO.Path.Combine(accountDir, "EMail", "credentials.xml");
                    if (System.IO.File.Exists(credentialsPath))
                    {
                        try
                        {
                            var credentials = EmailAccountCredentials.LoadCredentialsFromFile(credentialsPath);
                            // Only Office 365 entries that have both an IMAP user name and a
                            // Microsoft account email are registered. All other credential files
                            // are skipped without a log line.
                            if (credentials != null &&
                                !string.IsNullOrEmpty(credentials.MicrosoftAccountEmail) &&
                                !string.IsNullOrEmpty(credentials.UserName) &&
                                credentials.ServerDomain == "outlook.office365.com")
                            {
                                // Register the mapping: imap_email -> microsoft_account_email
                                MitarenOAuthHelper.SetEmailMapping(credentials.UserName, credentials.MicrosoftAccountEmail);
                                mappingsLoaded++;
                                LogEvent($"PreloadEmailMappings: Registered {credentials.UserName} -> {credentials.MicrosoftAccountEmail}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad credentials file is logged and skipped, so the remaining
                            // accounts still get their mappings.
                            LogEvent($"PreloadEmailMappings: Error loading credentials from {credentialsPath}: {ex.Message}");
                        }
                    }
                }

                LogEvent($"PreloadEmailMappings: Loaded {mappingsLoaded} email mappings");
            }
            catch (Exception ex)
            {
                // Catches failures of the directory scan itself, such as an EmailRootDirectory too
                // shallow to have two parents.
                LogEvent($"PreloadEmailMappings: Error: {ex.Message}");
            }
        }

        public delegate void PackageUpdateEvent(AccountViewModel account, EmailFolderViewModel folderViewModel, string strEvent, SSPackageListItem packagelistitem);

        public event PackageUpdateEvent PackageUpdated;
        /// <summary>
        /// Reports the account of CurrentAccountPage with no folder, so it expects an account page
        /// to be open whenever a handler is attached.
        /// </summary>
        public void PackageUpdate(string strEvent, SSPackageListItem packagelistitem)
        {
            if (PackageUpdated != null)
                PackageUpdated(CurrentAccountPage.Account, null, strEvent, packagelistitem);
        }

        /// <summary>
        /// Re-raises the accounts page's update with its own account and folder, then always
        /// requests a notification update, whether or not anyone subscribed.
        /// </summary>
        private void AccountsPage_PackageUpdated(AccountViewModel account, EmailFolderViewModel folderViewModel, string strEvent, SSPackageListItem packagelistitem)
        {
            if (PackageUpdated != null)
                PackageUpdated(account, folderViewModel, strEvent, packagelistitem);
        
            EmailNotificationWriter.RequestUpdate();

        }

        /// <summary>
        /// Gets the status of the last auto-config attempt.
        /// </summary>
        public static AutoConfigStatus GetAutoConfigStatus()
        {
            return _autoConfigStatus;
        }

        /// <summary>
        /// Gets the error message from the last failed auto-config attempt.
        /// </summary>
        public static string GetAutoConfigError()
        {
            return _autoConfigErrorMessage;
        }

        /// <summary>
        /// Auto-configures email account when MitaRen user logs in
        /// Detects OAuth credentials from MitaRen authentication and sets up corresponding email
        /// </summary>
        public async Task AutoConfigureOnLogin()
        {
            // GUARD: Don't run auto-config more than once per session
            if (_hasAutoConfigured)
            {
                LogEvent("AutoConfigureOnLogin: Already ran, skipping");
                return;
            }

            // Foreground auto-config, used by the retry paths. It leaves _autoConfigStatus
            // unchanged. On failure it shows ShowAutoConfigError and leaves _hasAutoConfigured
            // false, so a later call tries again.
            _isAutoConfiguring = true;
            LogEvent("AutoConfigureOnLogin: Starting auto-configuration check");

            string currentUser = GetCurrentUserEmail();
            string oauthToken = GetSetting("mitaren_oauth_token", "");
            string oauthProvider = GetSetting("mitaren_oauth_provider", "");

            // GUARD: Don't run if account already exists
            int accountCount = AccountsPage.Accounts.Count();
            // The match ignores case. With an empty current user, no account with a non-empty
            // address matches, and the flow goes on to the credential checks.
            var existingAccount = AccountsPage.Accounts.FirstOrDefault(a => a.Email.Equals(currentUser, StringComparison.OrdinalIgnoreCase));

            if (accountCount > 0 && existingAccount != null)
            {
                LogEvent($"AutoConfigureOnLogin: Account already exists for {currentUser}, skipping auto-config");
                _hasAutoConfigured = true;
                _isAutoConfiguring = false;
                return;
            }

            LogEvent($"AutoConfigureOnLogin: CurrentUser={currentUser}");
            // Only the presence of the token is logged, never its value.
            LogEvent($"AutoConfigureOnLogin: OAuth Token={(!string.IsNullOrEmpty(oauthToken) ? "PRESENT" : "MISSING")}");
            LogEvent($"AutoConfigureOnLogin: OAuth Provider={oauthProvider}");

            // Only auto-configure if OAuth token is present
            if (!string.IsNullOrEmpty(oauthToken) && !string.IsNullOrEmpty(currentUser))
            {
                LogEvent($"AutoConfigureOnLogin: Auto-configuring email account");

                // Attempt to configure the email account
                var (createdAccount, errorMessage) = await AutoConfigureEmailAccount(currentUser, oauthProvider);

                if (createdAccount != null)
                {
                    LogEvent($"AutoConfigureOnLogin: Email account configured successfully: {createdAccount.Email}");

                    // Reload the account list to ensure UI shows the correct accounts
                    HomePage.LoadAccounts();

                    // Mark auto-config as completed for this session
                    _hasAutoConfigured = true;

                    // DON'T open the account here - let user navigate manually
                    // The account will show in the accounts list
                }
                else
                {
                    // OAuth setup failed - DON'T fall back to IMAP with OAuth credentials
                    // This causes phantom accounts where IMAP tries to use the OAuth token as a password
                    LogEvent($"AutoConfigureOnLogin: Auto-configuration FAILED - {errorMessage}");

                    // Show error page instead of auto-opening email
                    LogEvent($"AutoConfigureOnLogin: About to call ShowAutoConfigError via Dispatcher.Invoke");
                    // Mark that we're showing error page - don't let other processes override it
                    _showingAutoConfigError = true;
                    // Invoke blocks until the error page has been navigated to on the UI thread.
                    // This works whether the continuation after the await runs on the UI thread or
                    // not.
                    this.Dispatcher.Invoke(() =>
                    {
                        LogEvent($"AutoConfigureOnLogin: Inside Dispatcher.Invoke, calling ShowAutoConfigError");
                        ShowAutoConfigError(currentUser, oauthProvider, errorMessage);
                        LogEvent($"AutoConfigureOnLogin: ShowAutoConfigError call completed");
                    });
                    LogEvent($"AutoConfigureOnLogin: After Dispatcher.Invoke");
                }
            }
            else
            {
                LogEvent("AutoConfigureOnLogin: No OAuth credentials, skipping auto-config");

                // Mark as completed even without credentials
                _hasAutoConfigured = true;
            }

            _isAutoConfiguring = false;
        }

        /// <summary>
        /// Non-blocking background auto-config.
        /// Google/Microsoft use OAuth; Yahoo/AOL use IMAP with a stored app password.
        /// </summary>
        public async Task AutoConfigureOnLoginBackground()
        {
            // Background auto-config used by the "email" command. It tries, in order: an existing
            // account for the user, Yahoo/AOL with a stored app password, then Google/Microsoft
            // OAuth. Each branch sets a final status that the caller reads once this task
            // completes.
            if (_hasAutoConfigured || _autoConfigStatus == AutoConfigStatus.InProgress)
            {
                LogEvent("AutoConfigureOnLoginBackground: Already configured or in progress");
                return;
            }

            _autoConfigStatus = AutoConfigStatus.InProgress;
            _isAutoConfiguring = true;
            LogEvent("AutoConfigureOnLoginBackground: Starting");

            string currentUser = GetCurrentUserEmail();
            string oauthToken = GetSetting("mitaren_oauth_token", "");
            string oauthProvider = GetSetting("mitaren_oauth_provider", "");
            // Read under this single setting name for both Yahoo and AOL accounts.
            string yahooPassword = GetSetting("YahooPassword", "");

            // Check if account already exists
            var existingAccount = AccountsPage.Accounts.FirstOrDefault(a =>
                a.Email.Equals(currentUser, StringComparison.OrdinalIgnoreCase));

            if (existingAccount != null)
            {
                LogEvent($"AutoConfigureOnLoginBackground: Account exists for {currentUser}");
                _hasAutoConfigured = true;
                _autoConfigStatus = AutoConfigStatus.Success;
                _isAutoConfiguring = false;
                try
                {
                    // PreOpenAccountForCountSync works with the UI-owned accounts page. It is
                    // called directly when already on the dispatcher thread, and marshalled with
                    // InvokeAsync otherwise.
                    bool isUI = this.Dispatcher.CheckAccess();
                    if (isUI)
                    {
                        PreOpenAccountForCountSync(existingAccount);
                    }
                    else
                    {
                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            PreOpenAccountForCountSync(existingAccount);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // A pre-open failure is only logged. The status stays Success because the
                    // account itself exists.
                    LogEvent($"AutoConfigureOnLoginBackground: Pre-open for count sync failed - {ex.Message}");
                }
                return;
            }

            // Yahoo/AOL with OAuth: Use IMAP with app password (existing IMAP code works)
            if ((oauthProvider == "Yahoo" || oauthProvider == "AOL") && !string.IsNullOrEmpty(yahooPassword) && !string.IsNullOrEmpty(currentUser))
            {
                LogEvent($"AutoConfigureOnLoginBackground: Found Yahoo/AOL credentials for {currentUser}");
                var (createdAccount, errorMessage) = await AutoConfigureYahooAccount(currentUser, yahooPassword, oauthProvider);

                if (createdAccount != null)
                {
                    LogEvent($"AutoConfigureOnLoginBackground: SUCCESS - {createdAccount.Email}");
                    _hasAutoConfigured = true;
                    _autoConfigStatus = AutoConfigStatus.Success;
                    // DON'T save email_oauth_configured - IMAP uses the same app password credentials
                    // This way token refresh continues to work and IMAP keeps working
                    await this.Dispatcher.InvokeAsync(() => HomePage?.LoadAccounts());
                }
                else
                {
                    LogEvent($"AutoConfigureOnLoginBackground: Yahoo IMAP FAILED - {errorMessage}");
                    _hasAutoConfigured = true;
                    // The user, provider and message are stored so that the IMAP error page can be
                    // rebuilt when the "email" command is next run.
                    _autoConfigStatus = AutoConfigStatus.FailedSilently;
                    _autoConfigErrorMessage = errorMessage;
                    _autoConfigUserEmail = currentUser;
                    _autoConfigOAuthProvider = oauthProvider;
                }
                _isAutoConfiguring = false;
                return;
            }

            // Google/Microsoft OAuth: Use MitarenWebMailProvider
            if (string.IsNullOrEmpty(oauthToken) || string.IsNullOrEmpty(currentUser))
            {
                LogEvent("AutoConfigureOnLoginBackground: No OAuth credentials");
                _hasAutoConfigured = true;
                // No error message is stored on this path, so the "email" flow that awaited this
                // run shows the add-account page rather than an error page.
                _autoConfigStatus = AutoConfigStatus.FailedSilently;
                _isAutoConfiguring = false;
                return;
            }

            var (account, errorMsg) = await AutoConfigureEmailAccount(currentUser, oauthProvider);

            if (account != null)
            {
                LogEvent($"AutoConfigureOnLoginBackground: SUCCESS - {account.Email}");
                _hasAutoConfigured = true;
                _autoConfigStatus = AutoConfigStatus.Success;
                await this.Dispatcher.InvokeAsync(() => HomePage?.LoadAccounts());
            }
            else
            {
                LogEvent($"AutoConfigureOnLoginBackground: IMAP FAILED - {errorMsg}");
                _hasAutoConfigured = true;
                _autoConfigStatus = AutoConfigStatus.FailedSilently;
                _autoConfigErrorMessage = errorMsg;
                _autoConfigUserEmail = currentUser;
                _autoConfigOAuthProvider = oauthProvider;
                // Only the OAuth failure path records email_oauth_configured as "false". The Yahoo
                // failure path above leaves that setting untouched.
                SaveSetting("email_oauth_configured", "false");
            }
            _isAutoConfiguring = false;
        }

        /// <summary>
        /// Navigates PageFrame, so it must run on the UI thread, which is why AutoConfigureOnLogin
        /// dispatches it. Retry restarts the foreground auto-config without awaiting it, and
        /// Continue closes the hosting window.
        /// </summary>
        private void ShowAutoConfigError(string userEmail, string oauthProvider, string errorMessage)
        {
            LogEvent($"ShowAutoConfigError: Displaying error page to user for {userEmail}, provider: {oauthProvider}");

            var errorPage = new ErrorPage();

            Action retry = () =>
            {
                LogEvent("ShowAutoConfigError: User clicked Retry");
                // Reset state and try again
                _showingAutoConfigError = false;  // Clear flag so new flow can proceed
                // Without clearing this, the guard at the top of AutoConfigureOnLogin would return
                // at once and the retry would do nothing.
                _hasAutoConfigured = false;
                _isAutoConfiguring = false;
                // Navigate back to home page first
                if (HomePage != null)
                {
                    PageFrame.Navigate(HomePage);
                }
                // Retry
                _ = AutoConfigureOnLogin();
            };

            Action continueWithoutEmail = () =>
            {
                LogEvent("ShowAutoConfigError: User clicked Continue Without Email - closing email window");
                // Clear flag BEFORE closing so future operations work
                _showingAutoConfigError = false;
                // Marking auto-config as done stops later calls from re-running it after the user
                // has declined.
                _hasAutoConfigured = true;  // Mark auto config as complete
                // Close the Email window instead of navigating to HomePage
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    LogEvent("ShowAutoConfigError: Closing window");
                    window.Close();
                }
            };

            errorPage.Initialize(
                "Email Setup Needs Attention",
                $"We couldn't connect to your email account ({userEmail}).\nThis is usually easy to fix - see the instructions below.",
                errorMessage,
                retry,
                continueWithoutEmail
            );

            // Set the helper to the specific provider
            errorPage.SetProvider(oauthProvider, errorMessage);

            PageFrame.Navigate(errorPage);
        }

        /// <summary>
        /// Shown by the "email" command after a failed background run. Unlike ShowAutoConfigError,
        /// its Retry also clears the static status and message, and its Continue action stays in
        /// the app and opens the account list.
        /// </summary>
        private void ShowImapErrorWithAccountsOption(string userEmail, string oauthProvider, string errorMessage)
        {
            LogEvent($"ShowImapErrorWithAccountsOption: Displaying IMAP error for {userEmail}");
            LogEvent($"ShowImapErrorWithAccountsOption: Error details: {errorMessage}");

            var errorPage = new ErrorPage();

            Action retry = () =>
            {
                LogEvent("ShowImapErrorWithAccountsOption: User clicked Retry");
                // Reset state and try again
                _hasAutoConfigured = false;
                _autoConfigStatus = AutoConfigStatus.NotStarted;
                _autoConfigErrorMessage = null;
                // Navigate back to home page first
                if (HomePage != null)
                {
                    PageFrame.Navigate(HomePage);
                }
                // The retry uses the foreground AutoConfigureOnLogin. A second failure therefore
                // leads to ShowAutoConfigError rather than back to this page.
                _ = AutoConfigureOnLogin();
            };

            Action continueWithAccounts = () =>
            {
                LogEvent("ShowImapErrorWithAccountsOption: User clicked Continue - going to accounts page");
                _hasAutoConfigured = true;
                HomePage?.LoadAccounts();
                PageFrame.Navigate(HomePage);
            };

            errorPage.Initialize(
                "Email Connection Failed",
                $"Could not connect to email for {userEmail}.\n\nThe IMAP server rejected the connection. This usually means IMAP access is disabled for this account.",
                $"Technical Details:\n{errorMessage}\n\nYou can:\n• Retry after enabling IMAP in your email provider settings\n• Continue to add a different email account",
                retry,
                continueWithAccounts,
                "Continue without Email"
            );

            // Set the helper to the specific provider
            errorPage.SetProvider(oauthProvider, errorMessage);

            PageFrame.Navigate(errorPage);
        }

        /// <summary>
        /// Shows ErrorPage when folder sync fails.
        /// </summary>
        public static void ShowFolderSyncError(string userEmail, string errorMessage)
        {
            LogEvent($"ShowFolderSyncError: Displaying error page for {userEmail}");

            if (MasterPage == null)
            {
                LogEvent("ShowFolderSyncError: ERROR - EmailMasterPage.MasterPage is null");
                return;
            }

            var errorPage = new ErrorPage();

            Action retry = () =>
            {
                LogEvent("ShowFolderSyncError: User clicked Retry - navigating to home page");
                // Navigate back to home page first
                if (HomePage != null)
                {
                    MasterPage.PageFrame.Navigate(HomePage);
                }
            };

            Action continueWithoutEmail = () =>
            {
                LogEvent("ShowFolderSyncError: User clicked Continue Without Email - closing email window");
                // Close the Email window
                var window = Window.GetWindow(MasterPage);
                if (window != null)
                {
                    LogEvent("ShowFolderSyncError: Closing window");
                    window.Close();
                }
            };

            errorPage.Initialize(
                "Email Sync Needs Attention",
                $"We couldn't sync your email folders ({userEmail}).\nThis is usually easy to fix - see the instructions below.",
                errorMessage,
                retry,
                continueWithoutEmail
            );

            // Detect provider and set appropriate instructions
            string provider = "outlook"; // default
            // The provider is guessed from substrings anywhere in the lower-cased address, checked
            // as gmail/google, then yahoo, then aol, with outlook as the fallback. A
            // googlemail.com address contains "google" and gets the gmail instructions, and an
            // empty address stays on outlook.
            if (!string.IsNullOrEmpty(userEmail))
            {
                var emailLower = userEmail.ToLowerInvariant();
                if (emailLower.Contains("gmail") || emailLower.Contains("google"))
                    provider = "gmail";
                else if (emailLower.Contains("yahoo"))
                    provider = "yahoo";
                else if (emailLower.Contains("aol"))
                    provider = "aol";
            }

            errorPage.SetProvider(provider);

            MasterPage.PageFrame.Navigate(errorPage);
        }

        /// <summary>
        /// Uses TryFindResource, so a missing "BK" brush leaves the background unchanged instead of
        /// throwing. The overlay is recoloured only if ShowLoadingIndicator has already built it.
        /// Alpha 221 of 255 gives about 87% opacity over the accent colour.
        /// </summary>
        public void ApplyEmailTheme()
        {
            var outerBorder = Content as Border;
            if (outerBorder != null)
            {
                var bkBrush = TryFindResource("BK") as Brush;
                if (bkBrush != null)
                {
                    outerBorder.Background = bkBrush;
                }
            }

            if (_loadingOverlay != null
                && Application.Current.Resources.Contains("AccentColor"))
            {
                var accent = (Color)Application.Current.Resources["AccentColor"];
                _loadingOverlay.Background = new SolidColorBrush(
                    Color.FromArgb(221, accent.R, accent.G, accent.B));
            }
        }

        /// <summary>
        /// Event handler for when the Loaded event, occurs.
        /// Only handles basic UI setup, not account management
        /// </summary>
        private void EmailMasterPage_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded again when a page re-enters the visual tree. This flag makes
            // the handler run its setup only once per instance.
            if (_hasLoadedOnce)
            {
                LogEvent("EmailMasterPage_Loaded: Already loaded once, skipping");
                return;
            }

            _hasLoadedOnce = true;
            LogEvent("EmailMasterPage_Loaded: First load, doing basic setup only");

            // Don't do any account management here - defer until user actually interacts
        }


        /// <summary>
        /// Automatically configures an email account based on MitaRen OAuth credentials
        /// Supports Google (Gmail) and Microsoft (Outlook) OAuth authentication
        /// </summary>
        /// <param name="userEmail">User's email address from MitaRen</param>
        /// <param name="oauthProvider">OAuth provider name (Google, Microsoft, etc.)</param>
        private async Task<(AccountViewModel account, string errorMessage)> AutoConfigureEmailAccount(string userEmail, string oauthProvider)
        {
            // Builds OAuth credentials, chooses server settings from the provider name or address,
            // and verifies them with the matching link test. On success it adds and persists the
            // account. Any exception is returned as (null, message) instead of being thrown.
            try
            {
                LogEvent($"AutoConfigureEmailAccount: Starting for {userEmail} with provider {oauthProvider}");

                // Create email account credentials with OAuth enabled
                var credentials = new EmailAccountCredentials();
                credentials.UserName = userEmail;
                // Do NOT set Password - leave it empty for OAuth
                credentials.OAuth = true;

                // IMPORTANT: Set the OAuth token in credentials BEFORE testing
                string oauthToken = GetSetting("mitaren_oauth_token", "");
                credentials.Token = oauthToken;
                // Only the token length is logged, which is 0 when no token is stored.
                LogEvent($"AutoConfigureEmailAccount: Setting OAuth token in credentials (length={oauthToken.Length})");

                // Set common OAuth email server settings
                // All modern providers use OAuth with IMAP
                string provider = oauthProvider.ToLower();

                // Google is checked first, and the address suffix is part of the same condition.
                // For example, provider "Microsoft" with a gmail.com address takes the Gmail path.
                if (provider.Contains("google") || userEmail.ToLower().EndsWith("@gmail.com"))
                {
                    credentials.ServerDomain = "imap.gmail.com";
                    credentials.ServerPort = 993;
                    credentials.SSL = true;
                    provider = "google";
                }
                else if (provider.Contains("microsoft") ||
                         provider.Contains("outlook") ||
                         userEmail.ToLower().EndsWith("@outlook.com") ||
                         userEmail.ToLower().EndsWith("@hotmail.com") ||
                         userEmail.ToLower().EndsWith("@live.com"))
                {
                    credentials.ServerDomain = "outlook.office365.com";
                    credentials.ServerPort = 993;
                    credentials.SSL = true;
                    // Outlook accounts are marked for the graph provider, while the IMAP host and
                    // port are still filled in.
                    credentials.ProviderType = "graph"; // Use graph provider for OAuth
                    provider = "outlook";

                    // Check if we have a Microsoft account email mapping
                    // MitaRen SDK doesn't provide the actual Microsoft account - need manual configuration
                    string msAccountEmail = GetSetting("microsoft_account_email", "");
                    if (!string.IsNullOrEmpty(msAccountEmail))
                    {
                        LogEvent($"AutoConfigureEmailAccount: Found Microsoft account email mapping: {userEmail} -> {msAccountEmail}");
                        credentials.MicrosoftAccountEmail = msAccountEmail;

                        // Register the mapping immediately
                        var mitarenAuthType = Type.GetType("EmailLibrary.MitarenOAuthHelper, EmailLibrary");
                        if (mitarenAuthType != null)
                        {
                            var setEmailMethod = mitarenAuthType.GetMethod("SetEmailMapping",
                                BindingFlags.Public | BindingFlags.Static);
                            if (setEmailMethod != null)
                            {
                                setEmailMethod.Invoke(null, new object[] { userEmail, msAccountEmail });
                                LogEvent($"AutoConfigureEmailAccount: Registered email mapping {userEmail} -> {msAccountEmail}");
                            }
                        }
                    }
                }
                else
                {
                    LogEvent($"AutoConfigureEmailAccount: Unsupported provider: {oauthProvider}");
                    return (null, $"Unsupported email provider: {oauthProvider}");
                }

                LogEvent($"AutoConfigureEmailAccount: Configuring {provider} account for {userEmail}");

                // Test connection to verify OAuth works
                bool testResult = false;
                // After the branch above, provider is either "google" or "outlook", so exactly one
                // of these tests sets testResult.
                if (provider == "google")
                {
                    LogEvent($"AutoConfigureEmailAccount: Testing Gmail OAuth...");
                    testResult = await AccountsPage.LinkGmailAccount(credentials);
                    LogEvent($"AutoConfigureEmailAccount: Gmail OAuth test result: {testResult}");
                }
                else if (provider == "outlook")
                {
                    LogEvent($"AutoConfigureEmailAccount: Testing Outlook OAuth...");
                    testResult = await AccountsPage.LinkOutlookAccount(credentials);
                    LogEvent($"AutoConfigureEmailAccount: Outlook OAuth test result: {testResult}");
                }

                if (!testResult)
                {
                    // Use the detailed error from OAuth flow if available, otherwise use generic message
                    string specificError;
                    // The detailed error from the OAuth flow is preferred. The generic text below
                    // is used only when that is null or empty.
                    if (!string.IsNullOrEmpty(LastOAuthError))
                    {
                        specificError = LastOAuthError;
                        LogEvent($"AutoConfigureEmailAccount: OAuth test failed - Using detailed error from LastOAuthError: {LastOAuthError}");
                    }
                    else
                    {
                        // The provider name appears in lower case in this message, for example
                        // "google".
                        specificError = $"Failed to connect to {provider} email server.\n\nPossible causes:\n• IMAP access is not enabled in your {provider} account\n• Internet connection issues\n• Email server is temporarily down\n\nCheck the logs for more details.";
                        LogEvent($"AutoConfigureEmailAccount: OAuth test failed - Using generic error (LastOAuthError was null or empty)");
                    }
                    LogEvent($"AutoConfigureEmailAccount: Returning error message: {specificError}");

                    return (null, specificError);
                }

                LogEvent($"AutoConfigureEmailAccount: OAuth test successful, adding account");

                // Use EmailAccountsPage to add and persist the account
                AccountsPage.AddAccount(credentials);

                // Mark as OAuth configured in settings
                SaveSetting("email_oauth_configured", "true");
                SaveSetting("email_sync_enabled", "true");

                LogEvent($"AutoConfigureEmailAccount: Successfully configured {provider} account");

                // Get the newly created account
                var createdAccount = AccountsPage.Accounts.FirstOrDefault(a => a.Email.Equals(userEmail, StringComparison.OrdinalIgnoreCase));

                if (createdAccount != null)
                {
                    LogEvent($"AutoConfigureEmailAccount: Found account in list: {createdAccount.Email}");
                }
                else
                {
                    LogEvent($"AutoConfigureEmailAccount: WARNING - Account not found in list after adding");
                }

                return (createdAccount, null);
            }
            catch (Exception ex)
            {
                LogEvent($"AutoConfigureEmailAccount: Exception: {ex.Message}");
                LogEvent($"AutoConfigureEmailAccount: Stack trace: {ex.StackTrace}");
                return (null, $"Error configuring email account: {ex.Message}");
            }
        }

        /// <summary>
        /// Auto-configures a Yahoo or AOL email account using IMAP with stored app password.
        /// Both providers share the same authentication system and IMAP servers.
        /// </summary>
        private async Task<(AccountViewModel account, string errorMessage)> AutoConfigureYahooAccount(string userEmail, string password, string provider)
        {
            // Configures Yahoo or AOL with a stored app password over IMAP on port 993 with SSL,
            // and tests it with TestAccount before adding it. Failures and exceptions come back as
            // (null, message) instead of being thrown.
            try
            {
                LogEvent($"AutoConfigureYahooAccount: Starting for {userEmail} with provider {provider}");

                // Create email account credentials with password (NO OAuth)
                var credentials = new EmailAccountCredentials();
                credentials.UserName = userEmail;
                credentials.Password = password;
                credentials.OAuth = false;  // NOT OAuth - using app password

                // Use correct IMAP server based on provider
                if (provider == "AOL" || userEmail.ToLower().Contains("@aol."))
                {
                    credentials.ServerDomain = "imap.aol.com";
                }
                else
                {
                    credentials.ServerDomain = "imap.mail.yahoo.com";
                }
                credentials.ServerPort = 993;
                credentials.SSL = true;

                LogEvent($"AutoConfigureYahooAccount: Configuring {provider} account for {userEmail} on {credentials.ServerDomain}");

                // Test connection using TestAccount (IMAP)
                LogEvent($"AutoConfigureYahooAccount: Testing IMAP connection...");
                bool testResult = await AccountsPage.TestAccount(credentials);
                LogEvent($"AutoConfigureYahooAccount: IMAP test result: {testResult}");

                if (!testResult)
                {
                    // The same fixed message is returned whatever made the IMAP test fail.
                    string errorMessage = "Failed to connect to email server. Please verify your App Password is correct.";
                    LogEvent($"AutoConfigureYahooAccount: IMAP test failed - {errorMessage}");
                    return (null, errorMessage);
                }

                // Add and persist the account
                LogEvent($"AutoConfigureYahooAccount: IMAP test successful, adding account");
                AccountsPage.AddAccount(credentials);
                // Runs the "refreshaccounts" command on MasterPage. That command refreshes the
                // list and opens the account that RefreshAccounts returns, or shows HomePage when
                // it returns none.
                MasterPage.runCommand("refreshaccounts");

                LogEvent($"AutoConfigureYahooAccount: Successfully configured {provider} account");

                // Get the newly created account
                var createdAccount = AccountsPage.Accounts.FirstOrDefault(a => a.Email.Equals(userEmail, StringComparison.OrdinalIgnoreCase));

                if (createdAccount != null)
                {
                    LogEvent($"AutoConfigureYahooAccount: Found account in list: {createdAccount.Email}");
                }
                else
                {
                    LogEvent($"AutoConfigureYahooAccount: WARNING - Account not found in list after adding");
                }

                return (createdAccount, null);
            }
            catch (Exception ex)
            {
                LogEvent($"AutoConfigureYahooAccount: Exception: {ex.Message}");
                LogEvent($"AutoConfigureYahooAccount: Stack trace: {ex.StackTrace}");
                return (null, $"Error configuring email account: {ex.Message}");
            }
        }

        public event EventHandler LighthouseClicked;

        /// <summary>
        /// Raises LighthouseClicked before starting the animation. The animation turns the icon
        /// from 0 to 360 degrees over 0.6 seconds with a cubic ease-in-out.
        /// </summary>
        private void Lighthouse_Click(object sender, RoutedEventArgs e)
        {
            LighthouseClicked?.Invoke(this, EventArgs.Empty);

            // Play spin animation on lighthouse icon
            var spinAnim = new System.Windows.Media.Animation.DoubleAnimation(0, 360, TimeSpan.FromSeconds(0.6))
            {
                EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut }
            };
            LighthouseRotation.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, spinAnim);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each command button carries its command name in Uid. The sender must be a Button for
            // this cast to succeed.
            string strCommand = (sender as Button).Uid.ToString();
            runCommand(strCommand);
        }

        /// <summary>
        /// Static entry point for other pages. It runs the command on MasterPage, and command names
        /// are case-insensitive because runCommand lowercases them.
        /// </summary>
        public static void RunCommand(string cmd, object param = null)
        {
            MasterPage.runCommand(cmd, param);

        }
        /// <summary>
        /// Delegates the OAuth check to the account's page, which GetAccountPage supplies.
        /// </summary>
        public async Task<bool> TestOauthAccount(AccountViewModel account)
        {
            return await AccountsPage.GetAccountPage(account).TestOauth();
        }

        public async Task<bool> TestAccount(AccountViewModel account)
        {
            return await AccountsPage.GetAccountPage(account).Test();

        }

        /// <summary>
        /// Makes sure the account page exists before sync counts are queried, without navigating to it.
        /// </summary>
        private void PreOpenAccountForCountSync(AccountViewModel account)
        {
            // Only obtains the account page and requests a notification update. CurrentAccountPage
            // and PageFrame are left untouched, so the user stays where they are.
            var emailAccountHomePage = AccountsPage.GetAccountPage(account);
            if (emailAccountHomePage == null)
            {
                LogEvent($"EmailMasterPage: PreOpenAccountForCountSync - GetAccountPage returned null for {account.Email}");
                return;
            }

            LogEvent($"EmailMasterPage: PreOpenAccountForCountSync - sync started for {account.Email} (no navigation)");

            EmailNotificationWriter.RequestUpdate();
        }

        public void OpenAccount(AccountViewModel account)
        {
            // The timestamp is recorded before the page lookup, so it is set even if that lookup
            // then fails.
            account.LastTimeSelected = DateTime.Now;

            LogEvent($"EmailMasterPage: OpenAccount called for {account.Email}");
            CurrentAccountPage = AccountsPage.GetAccountPage(account);

            // On failure CurrentAccountPage is left null, which NotificationEvent checks after
            // calling this method.
            if (CurrentAccountPage == null)
            {
                LogEvent($"EmailMasterPage: ERROR - GetAccountPage returned null for {account.Email}");
                return;
            }

            LogEvent($"EmailMasterPage: Got account page, calling NavigateToInbox");

            // Navigate to Inbox FIRST so CurrentAccountFrame has content
            CurrentAccountPage.NavigateToInbox();

            if (HomePage != null)
            {
                // The account page is placed inside HomePage, and PageFrame then shows HomePage
                // rather than the account page itself.
                HomePage.NavigateToAccount(CurrentAccountPage);
            }

            LogEvent($"EmailMasterPage: Navigating PageFrame to HomePage which contains account page for {account.Email}");
            // Navigate to HomePage (which contains the account page)
            PageFrame.Navigate(HomePage);
            // Records the opened address under "openemailaccount" through the host's settings
            // handler.
            SaveSetting("openemailaccount", account.Email);
            LogEvent($"EmailMasterPage: OpenAccount completed for {account.Email}");
        }

        private void StartSpeech()
        {
            PageFrame.Visibility = Visibility.Visible;
            PageFrame.Navigate(SpeechPage);
        }

        /// <summary>
        /// The first call creates the page, and later calls reuse it and call RandomFace. PageFrame
        /// is made visible after the navigation has been requested.
        /// </summary>
        private void StartDictation()
        {
            if (DictationPage == null)
                DictationPage = new DictationPage();
            else DictationPage.RandomFace();
            PageFrame.Navigate(DictationPage);

            PageFrame.Visibility = Visibility.Visible;
        }

        private bool IsSearchOpen()
        {
            return SearchPanel.Visibility == Visibility.Visible;
        }
        private bool IsSpeechOpen()
        {
            return SpeechPage.Visibility == Visibility.Visible;

        }


        /// <summary>
        /// Async void, so callers do not wait for it. Each command first clears Title, closes
        /// account settings (except for "settings"), and hides the search panel and the unavailable
        /// overlay. The name is lowercased, so "CloseSearch" and "closesearch" run the same case.
        /// </summary>
        public async void runCommand(string cmd, object param = null)
        {
            System.Console.WriteLine("EmailMasterPage::runCommand" + cmd);

            Title = string.Empty;
            string strCommand = cmd.ToLower();

            if (strCommand != "settings")
            {
                CurrentAccountPage?.ShowSettings(false);
            }

            SearchPanel.Visibility = Visibility.Hidden;
            EmailUnavailableOverlay.Visibility = Visibility.Hidden;

            System.Console.WriteLine("EmailMasterPage::runCommand : " + cmd);

            // TopPanel stays visible only for "email", "accounts" and "contacts". The
            // "refreshaccounts" case turns it back on itself.
            if (strCommand != "email" && strCommand != "accounts" && strCommand != "contacts")
                TopPanel.Visibility = Visibility.Hidden;

            switch (strCommand)
            {
                case "emailconsent":
                    var consentPage = new EmailSyncConsentPage();
                    PageFrame.Navigate(consentPage);
                    break;
                case "newaccount":
                case "addaccount":
                    // A fresh page means a fresh subscription, so OnCredentialsEntered is never
                    // wired twice to the same instance.
                    NewAccountPage = new AddEmailAccountPage();
                    NewAccountPage.OnCredentialsEntered += NewAccountPage_OnCredentialsEntered;
                    PageFrame.Navigate(NewAccountPage);
                    LogEvent("EmailMasterPage: Showing add account provider selection");
                    break;
                case "logs":
                case "refresh":
                    // "logs" and "refresh" go to the speech page when it is visible, then to the
                    // current account page, then to the add-account page. The last of these is
                    // awaited.
                    if (IsSpeechOpen())
                        SpeechPage.RunCommand(cmd);
                    if (CurrentAccountPage != null)
                        CurrentAccountPage.RunCommand(cmd);
                    if (NewAccountPage != null)
                        await NewAccountPage.runCommand(cmd);
                    break;
                case "opencontact":
                    // Opens the search panel through the "search" case with the contact as a
                    // parameter, then starts the search at once by calling the click handler with
                    // null arguments.
                    RunCommand("search", param);

                    SearchButton_Click(null, null);
                    break;
                case "search":
                    if (IsSearchOpen())
                    {
                        RunCommand("closesearch");
                    }
                    else
                    {
                        RunCommand("opensearch", param);
                    }
                    break;
                case "opensearch":
                    // A contact parameter pre-fills the From/To box. Any other parameter leaves it
                    // as it was.
                    if (param is EmailContact)
                        txtFromTo.Text = (param as EmailContact).EmailAddress;

                    SearchPanel.Visibility = Visibility.Visible;
                    break;
                case "closesearch":
                    SearchPanel.Visibility = Visibility.Hidden;
                    // Closing clears only the keywords box, so a From/To filter remains for the
                    // next search.
                    txtKeywords.Text = "";
                    break;
                case "folders":
                    // Without an open account page, this falls back to the master "contacts" case,
                    // which shows HomePage.
                    if (CurrentAccountPage != null)
                        CurrentAccountPage.RunCommand("contacts");

                    else RunCommand("contacts");
                    break;
                case "navigate":
                    MailCommand("navigate", param);

                    break;
                case "compose":
                    MailCommand("compose", param);
                    break;

                case "email":
                    // Close MessageWindow if open (for taskbar scenarios)
                    try
                    {
                        // Looks up a MessageWindow type by its assembly-qualified name.
                        // Type.GetType returns null when the type cannot be found, and then the
                        // HideMessage call is skipped.
                        var calrorioMessageWindowType = Type.GetType("Calrorio.MessageWindow, Calrorio");
                        if (calrorioMessageWindowType != null)
                        {
                            var hideMessageMethod = calrorioMessageWindowType.GetMethod("HideMessage",
                                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                            hideMessageMethod?.Invoke(null, null);
                            LogEvent("EmailMasterPage: Email command - Called MessageWindow.HideMessage()");
                        }

                        // Force remove any blur effects from MainWindow and StripMenu
                        if (Application.Current?.MainWindow != null)
                        {
                            var mainWindow = Application.Current.MainWindow;
                            // Clearing Effect removes any blur or other effect set on the main
                            // window, whoever set it.
                            mainWindow.Effect = null;

                            // Also remove blur from StripMenu
                            var stripMenuProperty = mainWindow.GetType().GetProperty("StripMenu");
                            if (stripMenuProperty != null)
                            {
                                var stripMenu = stripMenuProperty.GetValue(mainWindow) as FrameworkElement;
                                if (stripMenu != null)
                                {
                                    stripMenu.Effect = null;
                                }
                            }

                            LogEvent("EmailMasterPage: Email command - Removed blur effects from MainWindow");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogEvent($"EmailMasterPage: Email command - Error removing blur: {ex.Message}");
                    }

                    // CRITICAL: Load accounts from disk to see accounts created by other app instances
                    LogEvent("EmailMasterPage: Email command - loading accounts from disk");
                    AccountsPage.LoadAccounts();

                    // A null account list counts as zero accounts.
                    int accountCount = AccountsPage.Accounts?.Count() ?? 0;
                    LogEvent($"EmailMasterPage: Email command - found {accountCount} account(s)");

                    // CRITICAL: Run auto-config FIRST if we have OAuth credentials but NO accounts
                    // This must happen BEFORE trying to navigate to any account page
                    if (accountCount == 0 && !_hasAutoConfigured)
                    {
                        // Check if auto-config is already running in background
                        if (_autoConfigStatus == AutoConfigStatus.InProgress)
                        {
                            // Show loading indicator and poll until auto-config completes
                            LogEvent("EmailMasterPage: Email command - auto-config in progress");
                            ShowLoadingIndicator("Checking email configuration...");
                            // Poll for auto-config completion instead of starting new auto-config
                            _ = Task.Run(async () =>
                            {
                                // Wait a bit for auto-config to complete
                                await Task.Delay(2000);
                                await Dispatcher.InvokeAsync(() =>
                                {
                                    HideLoadingIndicator();
                                    AccountsPage.LoadAccounts();
                                    if (AccountsPage.Accounts?.Count() > 0)
                                    {
                                        var account = AccountsPage.SortedAccounts.FirstOrDefault();
                                        if (account != null) OpenAccount(account);
                                    }
                                    else
                                    {
                                        RunCommand("newaccount");
                                    }
                                });
                            });
                            break;
                        }

                        // Check if auto-config failed - show error page
                        if (_autoConfigStatus == AutoConfigStatus.FailedSilently)
                        {
                            LogEvent("EmailMasterPage: Email command - IMAP failed, showing error page");
                            LogEvent($"EmailMasterPage: Error: {_autoConfigErrorMessage}");
                            // Each missing stored value falls back separately: to the current
                            // user, to the provider setting, or to a fixed message.
                            ShowImapErrorWithAccountsOption(_autoConfigUserEmail ?? GetCurrentUserEmail(), _autoConfigOAuthProvider ?? GetSetting("mitaren_oauth_provider", ""), _autoConfigErrorMessage ?? "Unknown error connecting to email server");
                            break;
                        }

                        // Auto-config hasn't started - start it in background (NON-BLOCKING)
                        LogEvent("EmailMasterPage: Email command - starting background auto-config (non-blocking)");

                        string userEmail = GetCurrentUserEmail();
                        string loadingMessage = string.IsNullOrEmpty(userEmail) ? "Configuring your email account..." : $"Configuring {userEmail}...";
                        ShowLoadingIndicator(loadingMessage);

                        // Run auto-config in background - page will load in background
                        _ = Task.Run(async () =>
                        {
                            await Dispatcher.InvokeAsync(async () =>
                            {
                                await AutoConfigureOnLoginBackground();

                                // After auto-config completes, hide loading and show accounts
                                HideLoadingIndicator();

                                AccountsPage.LoadAccounts();
                                int newAccountCount = AccountsPage.Accounts?.Count() ?? 0;

                                // Only open account if auto-config succeeded and we have an account
                                if (_autoConfigStatus == AutoConfigStatus.Success && newAccountCount > 0)
                                {
                                    if (SuppressAutoOpenAfterConfig)
                                    {
                                        LogEvent($"EmailMasterPage: SuppressAutoOpenAfterConfig is true, not opening account");
                                        SuppressAutoOpenAfterConfig = false; // Reset flag after checking
                                    }
                                    else
                                    {
                                        var account = AccountsPage.SortedAccounts.FirstOrDefault();
                                        if (account != null)
                                        {
                                            LogEvent($"EmailMasterPage: Opening account {account.Email}");
                                            // The overlay was already hidden just above. The
                                            // delayed call hides it again and re-invokes
                                            // HideMessage after 10 seconds. ContinueWith runs on a
                                            // pool thread, hence BeginInvoke.
                                            OpenAccount(account);
                                            // Dismiss the "connecting" loader after a short delay
                                            _ = Task.Delay(10000).ContinueWith(_ =>
                                            {
                                                Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    HideLoadingIndicator();
                                                }));
                                            });
                                        }
                                        else
                                        {
                                            RunCommand("newaccount");
                                        }
                                    }
                                }
                                else
                                {
                                    LogEvent($"EmailMasterPage: Auto-config status: {_autoConfigStatus}, showing error page");
                                    // A failure with no stored message, as on the no-credentials
                                    // path, goes to the add-account page instead of an error page.
                                    if (_autoConfigStatus == AutoConfigStatus.FailedSilently && !string.IsNullOrEmpty(_autoConfigErrorMessage))
                                    {
                                        ShowImapErrorWithAccountsOption(_autoConfigUserEmail ?? GetCurrentUserEmail(), _autoConfigOAuthProvider ?? GetSetting("mitaren_oauth_provider", ""), _autoConfigErrorMessage);
                                    }
                                    else
                                    {
                                        RunCommand("newaccount");
                                    }
                                }
                            });
                        });
                        break;
                    }

                    if (CurrentAccountPage != null)
                    {
                        // If we already have an open account, show it
                        LogEvent("EmailMasterPage: Email command - showing existing account page");
                        // Re-shows an already open account without reloading it: settings are
                        // closed, the inbox is shown, and HomePage hosts the page again.
                        HideLoadingIndicator();
                        CurrentAccountPage.ShowSettings(false);

                        CurrentAccountPage.NavigateToInbox();
                        HomePage.NavigateToAccount(CurrentAccountPage);
                        PageFrame.Navigate(HomePage);
                    }
                    else if (accountCount > 0)
                    {
                        // Open the first available account
                        var firstAccount = AccountsPage.SortedAccounts.FirstOrDefault();
                        if (firstAccount != null)
                        {
                            LogEvent($"EmailMasterPage: Email command - opening account {firstAccount.Email}");
                            // The loader covers the account while it opens. A DispatcherTimer
                            // hides it 800 ms later on the UI thread.
                            ShowLoadingIndicator($"Loading {firstAccount.Email}...");
                            OpenAccount(firstAccount);
                            var hideTimer = new System.Windows.Threading.DispatcherTimer();
                            hideTimer.Interval = TimeSpan.FromMilliseconds(800);
                            hideTimer.Tick += (s3, e3) =>
                            {
                                hideTimer.Stop();
                                HideLoadingIndicator();
                            };
                            hideTimer.Start();
                        }
                        else
                        {
                            // No accounts - show accounts page to add one
                            LogEvent("EmailMasterPage: Email command - no accounts after sort, showing accounts page");
                            HideLoadingIndicator();
                            // Redirects through the "accounts" case, which reloads HomePage's
                            // account list and shows it.
                            RunCommand("accounts");
                        }
                    }
                    else
                    {
                        // IMPORTANT: User wants to start email - show add account page
                        LogEvent("EmailMasterPage: Email command - no accounts, showing add account");
                        // Reached when there are no accounts and auto-config already ran on this
                        // page, so the user is asked to add an account by hand.
                        RunCommand("newaccount");
                    }
                    break;

                // Without an open account, a placeholder page is shown. Its background is black at
                // alpha 34 (about 13%) and its border white at alpha 51 (20%). FindResource throws
                // if "BaseForeground" is missing, unlike the TryFindResource used in
                // ApplyEmailTheme.
                case "settings":
                    // Check if CurrentAccountPage is available
                    if (CurrentAccountPage == null)
                    {
                        // Show a helpful message page instead of crashing
                        var messageContent = new System.Windows.Controls.Border
                        {
                            Background = new System.Windows.Media.SolidColorBrush(
                                System.Windows.Media.Color.FromArgb(34, 0, 0, 0)),
                            BorderBrush = new System.Windows.Media.SolidColorBrush(
                                System.Windows.Media.Color.FromArgb(51, 255, 255, 255)),
                            BorderThickness = new System.Windows.Thickness(1),
                            CornerRadius = new System.Windows.CornerRadius(12),
                            Padding = new System.Windows.Thickness(40),
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center
                        };
                        messageContent.Child = new System.Windows.Controls.TextBlock
                        {
                            Text = "Open an email account to access settings",
                            FontSize = 22,
                            Foreground = (System.Windows.Media.Brush)FindResource("BaseForeground"),
                            Opacity = 0.7
                        };

                        var messagePage = new System.Windows.Controls.Page
                        {
                            Content = messageContent
                        };
                        PageFrame.Navigate(messagePage);
                        break;
                    }

                    // The prelude skipped ShowSettings(false) for this command, so ToggleSettings
                    // flips from the current state.
                    CurrentAccountPage.ToggleSettings();
                    PageFrame.Navigate(CurrentAccountPage);
                    break;

                case "retryemailconfig":
                    // User can manually trigger email config retry
                    LogEvent($"EmailMasterPage: User requested manual email config retry");
                    // Both the page flag and the static status are cleared, so the foreground
                    // auto-config below runs instead of returning at its guard. It is not awaited.
                    _hasAutoConfigured = false;  // Reset so we can try again
                    _autoConfigStatus = AutoConfigStatus.NotStarted;
                    _autoConfigErrorMessage = null;
                    _ = AutoConfigureOnLogin();
                    break;

                case "refreshaccounts":
                    TopPanel.Visibility = Visibility.Visible;
                    // Opens the account that RefreshAccounts returns, if any; otherwise PageFrame
                    // returns to HomePage. AutoConfigureYahooAccount and RemoveAccount rely on
                    // this case.
                    var account = AccountsPage.RefreshAccounts();
                    HomePage.LoadAccounts();

                    if (account != null)
                    {
                        LogEvent($"EmailMasterPage: Opening newly created account: {account.Email}");
                        OpenAccount(account);
                    }
                    else
                    {
                        PageFrame.Navigate(HomePage);
                    }

                    break;

                // These four commands all show HomePage with a freshly loaded account list and the
                // top panel visible.
                case "cancellogin":
                case "accounts":
                case "contacts":
                case "accountdeleted":
                    TopPanel.Visibility = Visibility.Visible;
                    HomePage.LoadAccounts();
                    PageFrame.Navigate(HomePage);
                    LogEvent($"EmailMasterPage: Running '{strCommand}' command, TopPanel visible");
                    break;
                case "speech":
                case "voice":
                    StartSpeech();
                    break;

                case "restart":
                case "close":
                    // Passes the original, un-lowercased command name to the host.
                    MailCommand(cmd);
                    break;
                default:
                    // The message shows the command as it was passed in, before lowercasing.
                    MessageBox.Show("invalid master command :" + cmd);
                    break;
            }
            // A short yield at the end of each command. Callers still do not wait, because the
            // method is async void.
            await Task.Delay(1);
        }


        /// <summary>
        /// Chooses the check from the credentials: Gmail provider type uses the Gmail link, Graph
        /// API uses the Outlook link, and anything else uses a plain IMAP test. The callback runs
        /// last, after any navigation, with the same result and status on both outcomes.
        /// </summary>
        private async void NewAccountPage_OnCredentialsEntered(EmailAccountCredentials Credentials, Action<bool, string> callback)
        {
            string strStatus = "logging on...";

            // OAuth accounts (Gmail, Outlook over Graph) are tested through their sign-in path.
            bool blnResult = Credentials.ProviderType == "gmail" ? await AccountsPage.LinkGmailAccount(Credentials)
                : Credentials.UseGraphApi ? await AccountsPage.LinkOutlookAccount(Credentials)
                : await AccountsPage.TestAccount(Credentials);

            // The status becomes either "success" or "failure". The initial "logging on..." value
            // is never passed to the callback.
            strStatus = blnResult ? "success" : "failure";

            if (blnResult)
            {
                AccountsPage.AddAccount(Credentials);
                HomePage.LoadAccounts();
                LogEvent($"NewAccountPage_OnCredentialsEntered: Navigating to inbox for {Credentials.UserName}");
                // Find and open the account instead of navigating to page directly
                var account = AccountsPage.Accounts.FirstOrDefault(a => a.Email.Equals(Credentials.UserName, StringComparison.OrdinalIgnoreCase));
                if (account != null) 
                {
                    LogEvent($"NewAccountPage_OnCredentialsEntered: Found account, calling OpenAccount");
                    OpenAccount(account);

                }
                else {
                    LogEvent($"NewAccountPage_OnCredentialsEntered: No account found, showing HomePage");
                    PageFrame.Navigate(HomePage);

                } 
            }
            else
            {
                // The error page receives only the word "failure" as its detail text.
                ShowBasicAuthError(Credentials.UserName, Credentials.ServerDomain, strStatus);
            }

            callback(blnResult, strStatus);
        }

        /// <summary>
        /// Builds the login error page. The provider hint comes from the server name or address:
        /// yahoo, then aol, otherwise "other". Retry reopens the add-account flow at that
        /// provider's step, and Continue returns to the account list.
        /// </summary>
        private void ShowBasicAuthError(string userEmail, string serverDomain, string errorMessage)
        {
            LogEvent($"ShowBasicAuthError: Displaying error page for {userEmail}, server: {serverDomain}");

            var errorPage = new ErrorPage();

            // Determine provider for helper panel
            string provider = "other";
            var serverDomainLower = (serverDomain ?? "").ToLowerInvariant();
            var userEmailLower = (userEmail ?? "").ToLowerInvariant();

            // Yahoo is checked before AOL. For example, server imap.aol.com with any address gives
            // "aol", and a yahoo address on an unknown server gives "yahoo".
            if (serverDomainLower.Contains("yahoo") || userEmailLower.Contains("@yahoo"))
            {
                provider = "yahoo";
            }
            else if (serverDomainLower.Contains("aol") || userEmailLower.Contains("@aol"))
            {
                provider = "aol";
            }

            // An async lambda assigned to Action runs as async void, so the error page does not
            // wait for the delayed provider step.
            Action retry = async () =>
            {
                LogEvent($"ShowBasicAuthError: User clicked Try Again for {provider}");
                // Navigate to New Account Page with provider helper shown
                NewAccountPage = new AddEmailAccountPage();
                NewAccountPage.OnCredentialsEntered += NewAccountPage_OnCredentialsEntered;
                PageFrame.Navigate(NewAccountPage);

                // Wait a moment for page to load, then navigate to provider step
                await Task.Delay(100);
                await NewAccountPage.runCommand(provider);
            };

            Action continueWithoutEmail = () =>
            {
                LogEvent($"ShowBasicAuthError: User clicked Continue Without Email");
                if (HomePage != null)
                {
                    HomePage.LoadAccounts();
                    PageFrame.Navigate(HomePage);
                }
            };

            errorPage.Initialize(
                "Email Login Failed",
                $"Could not connect to {userEmail}.\n\nThis is usually because an App Password is required.",
                errorMessage,
                retry,
                continueWithoutEmail
            );

            // Set the helper to the specific provider
            errorPage.SetProvider(provider, errorMessage);

            PageFrame.Navigate(errorPage);
        }

        private async void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DoEventsWPF lets the indicator paint before the search starts. The text box
                // values are read here on the UI thread because the loop below runs off it.
                LoadingIndicator.Visibility = Visibility.Visible;
                SSManifest.DoEventsWPF();
                string fromtoText = txtFromTo.Text;
               string keywordsText = txtKeywords.Text;
                List<EmailAccountHomePage.EmailSearchResults> results = new List<EmailAccountHomePage.EmailSearchResults>();

                // The items are copied to a list on the UI thread, because the ItemsControl
                // collection must not be enumerated from the background task.
                var accountItems = AccountsPage.AccountList.Items.Cast<object>().ToList();
                // Run search on background thread to keep UI responsive
                await Task.Run(async () =>
                {
                    foreach (var item in accountItems)
                    {
                        var accountVM = item as AccountViewModel;
                        EmailAccountHomePage accountPage = null;
                        // Getting each account page and running its search are marshalled to the
                        // owning dispatchers, so only the loop itself runs on the pool thread.
                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            accountPage = AccountsPage.GetAccountPage(accountVM);
                        });

                        if (accountPage != null)
                        {
                            var _results = await accountPage.Dispatcher.InvokeAsync(() =>
                            {
                                return accountPage.Search(fromtoText, keywordsText, true);
                            });
                            if (_results != null && _results.Count() > 0)
                            {
                                // Results from every account are merged into one list under a lock
                                // before it is bound to the view.
                                lock (results)
                                {
                                    results.AddRange(_results);
                                }
                            }
                        }
                    }
                });
            

                SearchResultsMessageList.ItemsSource = results;

                CloseSearchButton.Visibility = Visibility.Visible;
                SearchResultsMessageList.Visibility = Visibility.Visible;
                // With three matches across all accounts, this shows "Found 3 matching emails".
                txtSearchResults.Text = $"Found {results.Count} matching emails";
            }
            catch (Exception err)
            {
                MessageBox.Show("Search error: " + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The indicator is hidden in finally, so it clears after both a completed and a
                // failed search.
                LoadingIndicator.Visibility = Visibility.Hidden;
            }

        }

        private void CloseSearchButton_Click(object sender, RoutedEventArgs e)
        {

            // Mixed case is fine here, because runCommand lowercases the name to "closesearch".
            RunCommand("CloseSearch");
        }

        private void OpenSearchButton_Click(object sender, RoutedEventArgs e)
        {
            RunCommand("OpenSearch");
        }

        private void ViewButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SmallLogsButton_Click(object sender, RoutedEventArgs e)
        {
            RunCommand("logs");
        }

        private void FolderIcon_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // The folder to open comes from the button's Tag, which must be a package item
                // with an existing LocalStoragePath. Any other Tag does nothing.
                var button = sender as Button;
                if (button == null)
                {

                    return;
                }
                var package = button.Tag as SSPackageListItem;
                if (package != null && !string.IsNullOrEmpty(package.LocalStoragePath))
                {
                    if (Directory.Exists(package.LocalStoragePath))
                    {

                        // Open the directory in Windows Explorer
                        System.Diagnostics.Process.Start("explorer.exe", package.LocalStoragePath);
                        LogEvent($"FolderIcon_Click: Opened directory '{package.LocalStoragePath}'");
                    }
                    else
                    {
                        LogEvent($"FolderIcon_Click: Directory does not exist - '{package.LocalStoragePath}'");
                    }
                }

            }
            catch (Exception ex)
            {
                LogEvent($"FolderIcon_Click: Error opening directory - {ex.Message}");
            }
        }



        internal void RemoveAccount(AccountViewModel account)
        {
            AccountsPage.RemoveAccount(account);
            // After removal, "refreshaccounts" opens whichever account RefreshAccounts returns, or
            // shows HomePage.
            runCommand("refreshaccounts");
        }



        public async void NotificationEvent(AccountViewModel account, EmailFolderViewModel folderViewModel, string strEvent, SSPackageListItem packageListItem)
        {
            // A notification opens its account first, so the message is shown inside that
            // account's page.
            OpenAccount(account);
            // OpenAccount leaves CurrentAccountPage null when it cannot get the page, so no
            // message is shown in that case.
            if (CurrentAccountPage == null)
                return;
            await CurrentAccountPage.ViewMessage(packageListItem, MessageViewerPage.SlideDirection.None);

        }

        internal static void OpenWebView(string url)
        {
            // Each call creates a new browser page and shows it in MasterPage's frame, so it needs
            // a constructed page.
            var page = new BrowserPage(url);
            MasterPage.PageFrame.Navigate(page);
        }

        private void SearchResultsMessageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private async void SearchResultsMessageList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only search results that carry a Package can be opened. Double-clicking elsewhere in
            // the list does nothing.
            var item = (SearchResultsMessageList.SelectedItem as EmailAccountHomePage.EmailSearchResults)?.Package;

            if (item != null)
            {
                RunCommand("closesearch");
                var account = AccountsPage.GetAccount(item.AccountName);
                // The account is found by the package's AccountName. Unlike OpenAccount, the
                // account page is shown directly in PageFrame rather than inside HomePage.
                CurrentAccountPage = AccountsPage.GetAccountPage(account);
                MasterPage.PageFrame.Navigate(CurrentAccountPage);
                await CurrentAccountPage.ViewMessage(item, MessageViewerPage.SlideDirection.None);
            }

        }

        internal void ShowLogs()
        {
            // Assumes an account page is open, because it calls CurrentAccountPage without
            // checking for null.
            CurrentAccountPage.ShowLogs(true);
        }

        /// <summary>
        /// Built on the first ShowLoadingIndicator call and reused afterwards. It stays null until
        /// then, so ApplyEmailTheme skips it.
        /// </summary>
        private Grid _loadingOverlay;

        /// <summary>
        /// Runs through Dispatcher.Invoke, so it can be called from any thread. It builds the
        /// overlay once with the accent colour at alpha 221 (black if no AccentColor resource
        /// exists) and a z-index of 2000. Later calls only swap the message text.
        /// </summary>
        private void ShowLoadingIndicator(string message)
        {

            this.Dispatcher.Invoke(() =>
            {
                if (_loadingOverlay == null)
                {
                    Color accentColor = System.Windows.Media.Colors.Black;
                    if (Application.Current.Resources.Contains("AccentColor"))
                    {
                        accentColor = (Color)Application.Current.Resources["AccentColor"];
                    }

                    _loadingOverlay = new Grid
                    {
                        Background = new SolidColorBrush(Color.FromArgb(221, accentColor.R, accentColor.G, accentColor.B)),
                        Visibility = Visibility.Hidden
                    };
                    // A z-index of 2000 keeps the overlay above the other children of the grid it
                    // joins.
                    Panel.SetZIndex(_loadingOverlay, 2000);

                    var mainStack = new StackPanel
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };

                    // Message text
                    var loadingText = new TextBlock
                    {
                        Name = "LoadingText",
                        Text = message,
                        FontSize = 24,
                        Foreground = Brushes.White,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(20)
                    };
                    mainStack.Children.Add(loadingText);

                    _loadingOverlay.Children.Add(mainStack);

                    
                    // The overlay is attached only when the content is a Border holding a Grid.
                    // Otherwise it is never added, and making it visible shows nothing.
                    var border = Content as Border;
                    if (border != null)
                    {
                        var grid = border.Child as Grid;
                        if (grid != null)
                        {
                            Grid.SetRow(_loadingOverlay, 0);
                            // The overlay spans rows 0 to 2 of that grid so it covers them
                            // together.
                            Grid.SetRowSpan(_loadingOverlay, 3);
                            grid.Children.Add(_loadingOverlay);
                        }
                    }
                }
                else
                {
                    var loadingText = LogicalTreeHelper.FindLogicalNode(_loadingOverlay, "LoadingText") as TextBlock;
                    if (loadingText != null)
                    {
                        loadingText.Text = message;
                    }
                }

                _loadingOverlay.Visibility = Visibility.Visible;
                LogEvent($"ShowLoadingIndicator: {message}");
            });
        }

        private void HideLoadingIndicator()
        {
            // Runs on the dispatcher, so it can be called from the timers and background
            // continuations above. It also calls HideMessage every time, even when no overlay
            // exists yet.
            this.Dispatcher.Invoke(() =>
            {
                if (_loadingOverlay != null)
                {
                    _loadingOverlay.Visibility = Visibility.Hidden;
                    LogEvent("HideLoadingIndicator: Loading indicator hidden");
                }

                // Also call MessageWindow.HideMessage() to remove blur from MainWindow
                try
                {
                    // Uses the same reflected MessageWindow lookup as the "email" command. When
                    // the type is not found, the call is skipped.
                    var calrorioMessageWindowType = Type.GetType("Calrorio.MessageWindow, Calrorio");
                    if (calrorioMessageWindowType != null)
                    {
                        var hideMessageMethod = calrorioMessageWindowType.GetMethod("HideMessage",
                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                        hideMessageMethod?.Invoke(null, null);
                        LogEvent("HideLoadingIndicator: Called MessageWindow.HideMessage() to remove blur");
                    }
                }
                catch (Exception ex)
                {
                    LogEvent($"HideLoadingIndicator: Error removing blur: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Public entry for other pages. It simply calls HideLoadingIndicator, which does nothing
        /// to the overlay if it was never built.
        /// </summary>
        public void HideLoadingIndicatorIfVisible()
        {
            HideLoadingIndicator();
        }
    }
}
