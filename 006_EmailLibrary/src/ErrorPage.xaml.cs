/*
 * Shows a failed email step to the user: a title and message, the caller's technical details
 * followed by the last 100 lines of an email.log file, provider-specific setup instructions, and
 * buttons for retry, giving up, opening the logs folder and copying settings pages. Callers
 * construct the page and call Initialize to set the texts, callbacks and log path. They may then
 * call SetProvider with a provider name and the raw error text to pick one instruction panel and
 * an icon. Initialize fills the details box at once and again half a second later through a
 * one-shot timer. Log reading falls back from the session's file to the newest logs_* folder under
 * the local application data logs base, and many steps write their own line through
 * EmailMasterPage.LogEvent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
namespace EmailLibrary
{
    /// <summary>
    /// Interaction logic for ErrorPage.xaml - Shows errors with logs
    /// </summary>
    public partial class ErrorPage : Page
    {
        /// <summary>
        /// Run by BtnRetry_Click. It stays null if Initialize was given null or never called, and
        /// then Retry only logs.
        /// </summary>
        private Action _retryCallback;
        /// <summary>
        /// Run by BtnCancel_Click before the window is asked to close. Null is allowed.
        /// </summary>
        private Action _cancelCallback;
        /// <summary>
        /// Set in Initialize to the session's email.log, or to email.log directly under the shared
        /// logs base when no session directory is known. GetRecentLogEntries tries this path first.
        /// </summary>
        private string _logFilePath;
        /// <summary>
        /// Caller-supplied details, stored as an empty string instead of null so RefreshLogs can
        /// append to it.
        /// </summary>
        private string _technicalDetails;
        /// <summary>
        /// One-shot timer created by Initialize. Its handler stops it before refreshing, so it
        /// fires only once.
        /// </summary>
        private DispatcherTimer _refreshTimer;
        
        public ErrorPage()
        {
            // Named controls such as txtErrorTitle and txtDetails only exist after this runs, so
            // Initialize and SetProvider must come after construction.
            InitializeComponent();
        }
        
        /// <summary>
        /// Passes a null button text, which leaves the cancel button showing whatever content the
        /// XAML gives it.
        /// </summary>
        public void Initialize(string title, string message, string details, Action retryCallback, Action cancelCallback)
        {
            /// Initialize(string, string, string, Action, Action) : Initializes the error page with title, message, details, and callbacks for retry and cancel actions.
            Initialize(title, message, details, retryCallback, cancelCallback, null);
        }
        
        public void Initialize(string title, string message, string details, Action retryCallback, Action cancelCallback, string cancelButtonText)
        {
            /// Initialize(string, string, string, Action, Action, string) : Initializes the error page with title, message, details, callbacks, and an optional custom cancel button text.
            txtErrorTitle.Text = title;
            txtErrorMessage.Text = message;
            _retryCallback = retryCallback;
            _cancelCallback = cancelCallback;
            
            // A null or empty text keeps the existing label rather than blanking the button.
            if (!string.IsNullOrEmpty(cancelButtonText))
            {
                btnSkipEmail.Content = cancelButtonText;
            }

            /// Get log file location
            var sessionDir = EmailMasterPage.GetSessionLogDirectory();
            // Null means no session directory is known. The fallback path may not exist, which
            // GetRecentLogEntries handles by searching the logs_* folders.
            if (sessionDir != null)
            {
                _logFilePath = Path.Combine(sessionDir, "email.log");
            }
            else
            {
                _logFilePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Mitaren", "System Info", "Logs",
                    "email.log"
                );
            }
            
            _technicalDetails = details ?? "";
            // First fill of the details box, done synchronously so the box has content as soon as
            // Initialize returns. Anything written to the log after this read can only appear
            // through the timed refresh half a second later.
            RefreshLogs();
            
            EmailMasterPage.LogEvent($"ErrorPage: Initialized with error - {message}");
            
            /// Start auto-refresh timer
            _refreshTimer = new DispatcherTimer();
            _refreshTimer.Interval = TimeSpan.FromMilliseconds(500);
            _refreshTimer.Tick += (s, e) =>
            {
                // Stopping first turns the repeating DispatcherTimer into a single delayed
                // refresh.
                _refreshTimer.Stop();
                RefreshLogs();
            };
            _refreshTimer.Start();
        }
        
        private void RefreshLogs()
        {
            // Controls may only be touched on the page's dispatcher thread. A call from another
            // thread is re-run there synchronously, and this call then returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => RefreshLogs());
                return;
            }
            // Rebuilt from the stored details on every call, so each refresh replaces the box text
            // instead of adding to it. Example: details "Timeout" with log lines "a" and "b" give
            // "Timeout\n\n--- Recent Log Entries ---\na\nb".
            var displayText = _technicalDetails ?? "";
            var recentLogs = GetRecentLogEntries(100);
            
            EmailMasterPage.LogEvent($"ErrorPage.RefreshLogs: technicalDetails length={displayText.Length}, recentLogs length={recentLogs?.Length ?? 0}");
            
            // Null (no file found or a read error) and an empty string (a file with no non-blank
            // lines) both take the no-entries branch.
            if (!string.IsNullOrEmpty(recentLogs))
            {
                if (!string.IsNullOrEmpty(displayText))
                {
                    displayText += "\n\n";
                }
                displayText += "--- Recent Log Entries ---\n" + recentLogs;
            }
            else
            {
                // This marker is appended even when the details are empty, so the text then starts
                // with two blank lines.
                displayText += "\n\n--- No log entries found ---";
            }
            
            /// If still empty, show log file path
            if (string.IsNullOrWhiteSpace(displayText))
            {
                displayText = $"Log file path: {_logFilePath}\n" + "No log entries found.";
            }
            
            txtDetails.Text = displayText;
            EmailMasterPage.LogEvent($"ErrorPage.RefreshLogs: Set txtDetails.Text, length={displayText.Length}");
        }
        
        /// <summary>
        /// Returns up to maxLines non-blank lines from the end of the chosen log, joined with "\n".
        /// It returns null when no log file can be found or when reading throws, and logs the
        /// reason instead of passing the exception on.
        /// </summary>
        private string GetRecentLogEntries(int maxLines)
        {
            /// Retrieve the most recent log entries
            try
            {
                /// First try the session-specific log directory
                var logFile = _logFilePath;
                
                /// If session-specific log doesn't exist, find the most recent logs folder
                if (string.IsNullOrEmpty(logFile) || !File.Exists(logFile))
                {
                    // Covers both a null path and a missing file at the expected location.
                    logFile = FindMostRecentEmailLog();
                }
                
                if (string.IsNullOrEmpty(logFile) || !File.Exists(logFile))
                {
                    EmailMasterPage.LogEvent($"ErrorPage: No email.log found at {_logFilePath}");
                    return null;
                }
                
                EmailMasterPage.LogEvent($"ErrorPage: Reading logs from {logFile}");
                
                /// Use FileStream with FileShare.ReadWrite to allow reading while file is being written
                string[] lines;
                // FileShare.ReadWrite lets this open succeed while another handle still has the
                // file open for writing.
                using (var fileStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(fileStream))
                {
                    // Splitting on both characters with RemoveEmptyEntries treats "\r\n" as one
                    // break and drops blank lines, so maxLines counts only lines that have text.
                    lines = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
                
                var startIndex = Math.Max(0, lines.Length - maxLines);
                var recentLines = new string[lines.Length - startIndex];
                Array.Copy(lines, startIndex, recentLines, 0, recentLines.Length);
                
                EmailMasterPage.LogEvent($"ErrorPage: Read {lines.Length} total lines, returning {recentLines.Length} recent lines");
                return string.Join("\n", recentLines);
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent($"ErrorPage: Error reading log file: {ex.Message}");
                return null;
            }
        }
        
        /// <summary>
        /// Walks the logs_* folders newest first and returns the first email.log it finds. It
        /// returns null when the base folder is missing, when no folder holds the file, or when any
        /// file-system call throws.
        /// </summary>
        private string FindMostRecentEmailLog()
        {
            /// Find the email.log file in the most recently created logs folder
            try
            {
                var logsBase = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Mitaren", "System Info", "Logs"
                );
                
                if (!Directory.Exists(logsBase))
                    return null;
                
                // Creation time decides the order, not the folder name, and a newer folder without
                // email.log is passed over for an older one that has it.
                var logsFolders = Directory.GetDirectories(logsBase, "logs_*")
                    .OrderByDescending(d => Directory.GetCreationTime(d))
                    .ToList();
                
                foreach (var folder in logsFolders)
                {
                    var candidate = Path.Combine(folder, "email.log");
                    if (File.Exists(candidate))
                        return candidate;
                }
                
                return null;
            }
            catch
            {
                return null;
            }
        }
        
        public void SetProvider(string provider)
        {
            /// SetProvider(string) : Sets the error page to display instructions for the specified email provider. Defaults to Outlook if provider is not specified.
            SetProvider(provider, null);
        }
        
        /// <summary>
        /// Hides all six panels, then shows exactly one chosen from the provider name and sets the
        /// matching icon. The error message only feeds the logged isImapError flag and does not
        /// change which panel appears.
        /// </summary>
        public void SetProvider(string provider, string errorMessage)
        {
            /// SetProvider(string, string) : Sets the error page to display instructions for the specified email provider and logs whether the error message suggests IMAP is not enabled.
            EmailMasterPage.LogEvent($"ErrorPage.SetProvider: provider='{provider}', errorMessage='{errorMessage}'");
            
            /// Hide all instruction panels first
            OutlookInstructions.Visibility = Visibility.Collapsed;
            // Hiding everything first lets SetProvider be called again on the same page without
            // two panels showing at once.
            OutlookImapInstructions.Visibility = Visibility.Collapsed;
            GmailInstructions.Visibility = Visibility.Collapsed;
            YahooInstructions.Visibility = Visibility.Collapsed;
            AolInstructions.Visibility = Visibility.Collapsed;
            OtherInstructions.Visibility = Visibility.Collapsed;
            
            /// Check if error message suggests IMAP not enabled
            var isImapError = IsLikelyImapNotEnabledError(errorMessage);
            
            EmailMasterPage.LogEvent($"ErrorPage.SetProvider: isImapError={isImapError}");
            
            /// If no provider specified, default to showing Outlook/Hotmail IMAP instructions
            if (string.IsNullOrEmpty(provider))
            {
                OutlookImapInstructions.Visibility = Visibility.Visible;
                SetProviderIcon("outlook");
                EmailMasterPage.LogEvent("ErrorPage: No provider specified, showing IMAP instructions as default");
                return;
            }
            
            // Matching is case-insensitive and by substring, in the order below, so the first
            // branch that matches wins. Example: "Hotmail.com" hits "hotmail" and gets the Outlook
            // IMAP panel, and "GoogleMail" hits "google" and gets Gmail. A name containing both
            // "live" and "yahoo" goes to Outlook because that check comes first.
            var lowerProvider = provider.ToLowerInvariant();
            
            if (lowerProvider.Contains("outlook") || lowerProvider.Contains("microsoft") || 
                lowerProvider.Contains("office365") || lowerProvider.Contains("hotmail") || 
                lowerProvider.Contains("live"))
            {
                OutlookImapInstructions.Visibility = Visibility.Visible;
                SetProviderIcon("outlook");
                EmailMasterPage.LogEvent($"ErrorPage: Showing IMAP instructions for Outlook");
            }
            else if (lowerProvider.Contains("gmail") || lowerProvider.Contains("google"))
            {
                GmailInstructions.Visibility = Visibility.Visible;
                SetProviderIcon("gmail");
            }
            else if (lowerProvider.Contains("yahoo"))
            {
                YahooInstructions.Visibility = Visibility.Visible;
                SetProviderIcon("yahoo");
            }
            else if (lowerProvider.Contains("aol"))
            {
                AolInstructions.Visibility = Visibility.Visible;
                SetProviderIcon("aol");
            }
            else
            {
                // Any name that matches none of the keywords lands here with the generic panel and
                // icon.
                OtherInstructions.Visibility = Visibility.Visible;
                SetProviderIcon("other");
                EmailMasterPage.LogEvent($"ErrorPage: Unknown provider '{provider}', showing generic instructions");
            }
            
            EmailMasterPage.LogEvent($"ErrorPage: Set provider to {provider}, isImapError={isImapError}");
        }
        
        /// SetProviderIcon(string) : Sets the provider icon based on the email provider name.
        private void SetProviderIcon(string provider)
        {
            // The switch lowers the key again, and a null provider throws inside the try and is
            // only logged. FindResource throws when a key isn't found, so a missing icon resource
            // is logged and the previous icon stays in place.
            try
            {
                Geometry iconGeometry = null;
                var flipHorizontal = false;
                
                switch (provider.ToLowerInvariant())
                {
                    case "outlook":
                    case "microsoft":
                        iconGeometry = (Geometry)FindResource("OutlookIconPath");
                        flipHorizontal = true;
                        break;
                    case "gmail":
                    case "google":
                        iconGeometry = (Geometry)FindResource("GmailIconPath");
                        break;
                    case "yahoo":
                        iconGeometry = (Geometry)FindResource("YahooIconPath");
                        break;
                    case "aol":
                        iconGeometry = (Geometry)FindResource("AolIconPath");
                        break;
                    default:
                        iconGeometry = (Geometry)FindResource("OtherIconPath");
                        break;
                }
                
                if (iconGeometry != null)
                {
                    ProviderIcon.Data = iconGeometry;
                    
                    /// Adjust the scale transform to flip horizontally for Outlook icon
                    var scaleTransform = ProviderIcon.RenderTransform as ScaleTransform;
                    if (scaleTransform != null)
                    {
                        // ScaleX is reset to 1 for other icons so a flip from an earlier call
                        // doesn't carry over. Nothing changes if RenderTransform isn't a
                        // ScaleTransform.
                        scaleTransform.ScaleX = flipHorizontal ? -1 : 1;
                    }
                }
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent($"ErrorPage.SetProviderIcon: Error setting icon for {provider}: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Case-insensitive keyword test in which the first matching rule returns true, and null or
        /// empty input returns false. Example: "Authentication failed" returns false, because
        /// "authentication" does not contain "authenticate" and there is no "exception".
        /// "AuthenticationException: failed" returns true through the authentication-and-exception
        /// rule.
        /// </summary>
        private bool IsLikelyImapNotEnabledError(string errorMessage)
        {
            if (string.IsNullOrEmpty(errorMessage))
                return false;
            
            var lowerError = errorMessage.ToLowerInvariant();
            
            /// Outlook-specific errors
            /// "Authenticated but not Connected" is a specific MailKit error for IMAP namespace issues
            if (lowerError.Contains("authenticated but not connected"))
                return true;

            /// "The IMAP server replied to the 'NAMESPACE' command with a 'BAD' response"
            /// This error almost always indicates IMAP is disabled or misconfigured in Outlook/Exchange
            if (lowerError.Contains("namespace") && lowerError.Contains("bad"))
                return true;
            
            /// General IMAP auth errors
            if (lowerError.Contains("authenticate") && (lowerError.Contains("failed") || lowerError.Contains("error")))
                return true;
            
            /// MailKit exceptions related to authentication
            if (lowerError.Contains("authentication") && lowerError.Contains("exception"))
                return true;
            
            /// IMAP-specific keywords
            if (lowerError.Contains("imap") && (lowerError.Contains("disabled") || lowerError.Contains("not enabled")))
                return true;
            
            /// SASL/OAuth errors during IMAP auth
            if (lowerError.Contains("sasl") && lowerError.Contains("oauth"))
                return true;
            
            return false;
        }
        
        private void BtnRetry_Click(object sender, RoutedEventArgs e)
        {
            EmailMasterPage.LogEvent("ErrorPage: User clicked Retry");
            // With no callback set, clicking Retry only writes the log line.
            _retryCallback?.Invoke();
        }
        
        /// <summary>
        /// The cancel callback runs before the close command, so its cleanup happens while the
        /// window is still open. If the callback throws, the close is skipped and only the error is
        /// logged.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            EmailMasterPage.LogEvent("ErrorPage: User clicked Continue Without Email - closing email window");
            try
            {
                /// Call the cancel callback to clean up the email process
                _cancelCallback?.Invoke();
                
                /// Close the entire window
                EmailMasterPage.MasterPage?.runCommand("Close", null);
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent($"ErrorPage: Error closing email window: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Opens the session log folder if it exists, otherwise the shared logs base, even when
        /// that base doesn't exist. Any failure from Process.Start is logged and shown in a message
        /// box.
        /// </summary>
        private void LinkLogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                /// Get the session-specific log directory
                var sessionDir = EmailMasterPage.GetSessionLogDirectory();
                if (sessionDir != null && Directory.Exists(sessionDir))
                {
                    EmailMasterPage.LogEvent($"ErrorPage: Opening logs folder at {sessionDir}");
                    // UseShellExecute hands the folder path to the shell, which opens it in the
                    // system file browser. Starting a directory directly as a program would fail.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = sessionDir,
                        UseShellExecute = true
                    });
                }
                else
                {
                    /// Fallback to main logs folder
                    var logsFolder = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Mitaren", "System Info", "Logs"
                    );
                    EmailMasterPage.LogEvent($"ErrorPage: Opening main logs folder at {logsFolder}");
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = logsFolder,
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent($"ErrorPage: Error opening logs folder: {ex.Message}");
                MessageBox.Show(
                    "Failed to open logs folder:\n" + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }
        
        private void BtnCopyImapUrl_Click(object sender, RoutedEventArgs e)
        {
            // Each copy button passes a fixed settings-page address and itself, so
            // CopyUrlToClipboard can change and restore that same button's label.
            CopyUrlToClipboard("https://outlook.live.com/mail/0/options/mail/sync-email", btnCopyImapUrl);
        }
        
        private void BtnCopyYahooUrl_Click(object sender, RoutedEventArgs e)
        {
            CopyUrlToClipboard("https://login.yahoo.com/myaccount/security/", btnCopyYahooUrl);
        }
        
        private void BtnCopyAolUrl_Click(object sender, RoutedEventArgs e)
        {
            CopyUrlToClipboard("https://login.aol.com/myaccount/security/", btnCopyAolUrl);
        }
        
        private void CopyUrlToClipboard(string url, Button button)
        {
            try
            {
                // If setting the clipboard throws, the label is never changed and only the error
                // is logged.
                Clipboard.SetText(url);
                EmailMasterPage.LogEvent($"ErrorPage: Copied URL to clipboard: {url}");
                
                /// Brief visual feedback
                var originalContent = button.Content?.ToString() ?? "Copy";
                button.Content = "Copied!";
                
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                // The handler captures this button and its earlier label, and stops the timer so
                // the label is restored only once.
                timer.Tick += (s, args) =>
                {
                    button.Content = originalContent;
                    timer.Stop();
                };
                timer.Start();
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent($"ErrorPage: Error copying URL: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Opens the hyperlink's absolute address in the system's default handler through the
        /// shell.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                EmailMasterPage.LogEvent($"ErrorPage: Opening URL: {e.Uri.AbsoluteUri}");
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                // Handled is set only after a successful start. On failure it stays false and the
                // event keeps routing.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent($"ErrorPage: Error opening URL: {ex.Message}");
            }
        }
    }
}
