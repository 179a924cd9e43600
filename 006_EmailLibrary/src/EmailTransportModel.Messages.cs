/*
 * Keeps per-account sync bookkeeping and carries out single-message and batch operations against
 * the mail server for one account model. The sync flag and its start time are guarded by
 * _syncLock. UI-bound statistics raise PropertyChanged, and the lifetime cycle count is kept in a
 * text file under FolderPath. Each message operation picks a route per call: when UseGraphApi is
 * set and _mailProvider is a GraphMailProvider it goes through that provider, otherwise it opens
 * its own IMAP client through ConnectImapClientAsync. The provider wrappers at the end share one
 * _mailProvider, reconnect through ConnectWithProviderAsync when it is missing or disconnected,
 * and turn exceptions into log events with empty, null or false results.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using File = System.IO.File;
using TelmeTo.ServiceReference;
using EllaFen;
using TelmeTo;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Microsoft.Identity.Client;
using MailKit.Net.Pop3;
using EmailLibrary.Providers;

namespace EmailLibrary
{
    public partial class EmailTransportModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised from EmailFolderViewModel_PackageUpdateEvent with the same folder, event text and
        /// item it received, for every event type, not only new mail.
        /// </summary>
        public event PackageUpdateEvent PackageUpdated;

        /// <summary>
        /// Resets isSyncing under _syncLock when the sync thread is dead or has run longer than MaxSyncDuration.
        /// </summary>
        public void ResetStaleSyncState()
        {
            // The test and the reset both happen inside the lock, so code that also takes
            // _syncLock to start a sync cannot slip in between reading isSyncing and clearing it.
            lock (_syncLock)
            {
                if (isSyncing)
                {
                    // A missing SyncThread counts as dead, so a flag left set with no thread
                    // object is reset too.
                    bool threadDead = SyncThread == null || !SyncThread.IsAlive;
                    // A syncStartedAt of DateTime.MinValue means no start time was recorded; that
                    // turns the timeout test off and leaves the dead-thread test to decide. With a
                    // 30-minute MaxSyncDuration, a sync begun 45 minutes ago gives hung = true.
                    bool hung = syncStartedAt != DateTime.MinValue &&
                               (DateTime.Now - syncStartedAt) > MaxSyncDuration;

                    if (threadDead || hung)
                    {
                        // A dead thread takes precedence in the message; otherwise the elapsed
                        // minutes are rounded to a whole number, so 44.6 minutes logs as "hung
                        // 45min".
                        string reason = threadDead ? "thread dead" : $"hung {(DateTime.Now - syncStartedAt).TotalMinutes:F0}min";
                        EmailMasterPage.LogEvent($"ResetStaleSyncState: Resetting isSyncing for {UserName} ({reason})");
                        FireLogEvent($"ResetStaleSyncState: Resetting isSyncing ({reason})");
                        isSyncing = false;
                        // Returned to MinValue so the timeout test stays off until the next sync
                        // records a new start.
                        syncStartedAt = DateTime.MinValue;
                    }
                }
            }
        }

        // Sync statistics properties for UI binding
        public int SyncCycleCount
        {
            get => syncCycleCount;
            private set
            {
                syncCycleCount = value;
                OnPropertyChanged(nameof(SyncCycleCount));
            }
        }

        public int TotalCyclesCompleted
        {
            get => totalCyclesCompleted;
            // Every assignment rewrites total_cycles.txt, so each increment of the lifetime count
            // costs one file write.
            private set
            {
                totalCyclesCompleted = value;
                OnPropertyChanged(nameof(TotalCyclesCompleted));
                SaveTotalCyclesCompleted();
            }
        }

        /// <summary>
        /// Returns null while FolderPath is unset. Load and save both treat null as "do nothing",
        /// so the count then lives only in memory.
        /// </summary>
        private string GetTotalCyclesFilePath()
        {
            if (string.IsNullOrEmpty(FolderPath))
                return null;
            return Path.Combine(FolderPath, "total_cycles.txt");
        }

        private void LoadTotalCyclesCompleted()
        {
            try
            {
                string filePath = GetTotalCyclesFilePath();
                if (filePath != null && File.Exists(filePath))
                {
                    string content = File.ReadAllText(filePath);
                    // File text that is not a valid int, such as an empty file, leaves the
                    // in-memory count unchanged. Read failures are only logged, never thrown.
                    if (int.TryParse(content, out int loadedCycles))
                    {
                        // Writes the backing field rather than the property, so loading does not
                        // trigger SaveTotalCyclesCompleted and write the same value straight back.
                        totalCyclesCompleted = loadedCycles;
                        OnPropertyChanged(nameof(TotalCyclesCompleted));
                    }
                }
            }
            catch (Exception ex)
            {
                FireLogEvent($"Error loading total cycles count: {ex.Message}");
            }
        }

        private void SaveTotalCyclesCompleted()
        {
            try
            {
                string filePath = GetTotalCyclesFilePath();
                if (filePath != null)
                {
                    // Stored as the bare decimal number, so 42 becomes the text "42", which is the
                    // form int.TryParse in LoadTotalCyclesCompleted reads back.
                    File.WriteAllText(filePath, totalCyclesCompleted.ToString());
                }
            }
            catch (Exception ex)
            {
                FireLogEvent($"Error saving total cycles count: {ex.Message}");
            }
        }

        public string CurrentSyncDuration
        {
            get => currentSyncDuration;
            // TotalSyncDuration is computed and has no setter, so it is re-announced here. Bound
            // views refresh it each time CurrentSyncDuration changes.
            private set
            {
                currentSyncDuration = value;
                OnPropertyChanged(nameof(CurrentSyncDuration));
                OnPropertyChanged(nameof(TotalSyncDuration));
            }
        }

        public bool IsUpToDate
{
            get => isUpToDate;
            private set
            {
                isUpToDate = value;
                OnPropertyChanged(nameof(IsUpToDate));
                // IsUpToDateYN is derived from isUpToDate, so it has to be notified alongside it
                // or bound "Y"/"N" text would go stale.
                OnPropertyChanged(nameof(IsUpToDateYN));
            }
        }

        public string IsUpToDateYN
        {
            get => isUpToDate ? "Y" : "N";
        }

        public string TotalSyncDuration
        {
            get
            {
                // MinValue means no sync has started yet. A placeholder is shown instead of the
                // elapsed time since year one.
                if (lastSyncStartTime == DateTime.MinValue)
                    return "--:--";

                TimeSpan duration = DateTime.Now - lastSyncStartTime;
                // Only the Minutes and Seconds components are used and hours are dropped, so 1 h 5
                // min 7 s elapsed shows as "05:07".
                return $"{duration.Minutes:D2}:{duration.Seconds:D2}";
            }
        }

        public string LastSyncDuration
        {
            get => lastSyncDuration;
            private set
            {
                lastSyncDuration = value;
                OnPropertyChanged(nameof(LastSyncDuration));
            }
        }

        /// <summary>
        /// Builds a new path on each call: the session log directory, or a fixed fallback under
        /// local application data when that is null, then an "imap" subfolder, then a name of the
        /// form imap_yyyyMMdd_HHmmss_fff.log.
        /// </summary>
        private string GetLogFile()
        {
            string logdir = EmailMasterPage.GetSessionLogDirectory();
            if (logdir == null)
            {
                logdir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mitaren", "System Info", "Logs");
                // Directory.CreateDirectory does not fail when the folder already exists, so this
                // runs unconditionally on every call.
                Directory.CreateDirectory(logdir);
            }

            string imapDir = Path.Combine(logdir, "imap");
            Directory.CreateDirectory(imapDir);
            string strDate = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            string strFilename = "imap_" + strDate + ".log";

            // Flat file per call - no locks, no state
            return Path.Combine(imapDir, strFilename);
        }

		public bool Throttled
		{
			get;

			set;
		}

		/// <summary>
		/// A folder view model's package update arrives here. A "New" event in any folder whose
		/// name contains "inbox" in any letter case ("INBOX" or "Inbox/Archive") queues a newmail
		/// transport event, and the update is then passed on through PackageUpdated.
		/// </summary>
		private void EmailFolderViewModel_PackageUpdateEvent(EmailFolderViewModel folderViewModel, string strEvent, SSPackageListItem packagelistitem)
		{
            // Fire a newmail transport event for messages newly arriving in an inbox.
            if (strEvent == "New" && folderViewModel.Name.ToLower().Contains("inbox"))
            {
                // With no WPF Application or dispatcher, the newmail event is skipped while
                // PackageUpdated below still fires. BeginInvoke only queues FireTransportEvent on
                // the UI thread, so this handler does not wait for newmail listeners.
                if (Application.Current?.Dispatcher != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FireTransportEvent("newmail");
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
            }

            // The null check keeps the re-raise from throwing when nobody has subscribed.
            if (PackageUpdated != null)
				PackageUpdated(folderViewModel, strEvent, packagelistitem);
		}

		private void EmailFolderViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The folder's property name is forwarded unchanged, so a folder change notifies this
			// model's property of the same name.
			OnPropertyChanged(e.PropertyName);
		}

		private void EmailFolderViewModel_OnLogEvent(string strEvent)
		{
			FireLogEvent(strEvent);
		}

		/// <summary>
		/// Looks up two host application types by assembly-qualified name and invokes the first
		/// public static IsLoggedOn it finds. The result is cast to bool, so that method must
		/// return bool.
		/// </summary>
		private bool GetIsLoggedOn()
		{
			// Use reflection to avoid direct reference to App (which is in a separate assembly)
			// Module is determined by the app being run (Zekyn or Calrorio)
			try
			{
				// Try Zekyn first
				Type appType = Type.GetType("Zekyn.App, Zekyn");
				// Type.GetType returns null when the named assembly cannot be loaded, so an absent
				// host falls through to the second lookup.
				if (appType != null)
				{
					var method = appType.GetMethod("IsLoggedOn", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
					if (method != null)
						return (bool)method.Invoke(null, null);
				}

				// Try Calrorio if Zekyn not found
				appType = Type.GetType("Calrorio.App, Calrorio");
				if (appType != null)
				{
					var method = appType.GetMethod("IsLoggedOn", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
					if (method != null)
						return (bool)method.Invoke(null, null);
				}
			}
			catch
			{
				// If reflection fails, assume logged on
				return true;
			}

			// Reached when neither host type nor method exists. Like the catch above, it treats
			// the user as logged on.
			return true;
		}

        /// <summary>
        /// Overwrites the file with the message and swallows any write error. It is called from
        /// catch blocks, where a second exception would escape the caller.
        /// </summary>
        private void WriteToErrorFile(string filePath, string error)
        {
            try
            {
                File.WriteAllText(filePath, error);
            }
            catch (Exception)
            {
            }
        }

        // Downloads a message from the server into its message file
        internal async Task<bool> DownloadMessage(SSPackageListItem packageListItem)
        {
            // Each download uses its own IMAP connection, closed in the inner finally, so no
            // client outlives the call. Every failure leaves its reason in the item's error file
            // and returns false.
            try
            {
                MailKit.Net.Imap.ImapClient Client = await ConnectImapClientAsync();
                if (Client == null)
                {
                    WriteToErrorFile(packageListItem.EmailMessageErrorFilePath, "Failed to connect to IMAP server");
                    return false;
                }

                try
                {
                    MailKit.IMailFolder folder = await Client.GetFolderAsync(packageListItem.FolderName);
                    // Covers a lookup that yields no folder. If GetFolderAsync throws instead, the
                    // outer catch records the exception.
                    if (folder == null)
                    {
                        WriteToErrorFile(packageListItem.EmailMessageErrorFilePath, "folder not found: " + packageListItem.FolderName);
                        return false;
                    }

                    await folder.OpenAsync(FolderAccess.ReadOnly);
                    // The item ID holds the IMAP UID as decimal text, so "1234" becomes UniqueId
                    // 1234. Non-numeric text makes uint.Parse throw, which the outer catch writes
                    // to the error file.
                    MimeMessage mimeMessage = await folder.GetMessageAsync(new UniqueId(uint.Parse(packageListItem.ID)));
                    await mimeMessage.WriteToAsync(packageListItem.EmailMessageFilePath);
                    // Listeners are told only after WriteToAsync has finished writing the message
                    // file.
                    packageListItem.NotifyMessageDownloaded();
                    await folder.CloseAsync();
                    return true;
                }
                finally
                {
                    // Runs on success, early return and exception alike. The outer catch writes
                    // its error only after this disconnect.
                    if (Client != null && Client.IsConnected)
                    {
                        await Client.DisconnectAsync(true);
                    }
                }
            }
            catch (Exception e)
            {
                // e.ToString() records the exception type and stack trace as well as the message.
                WriteToErrorFile(packageListItem.EmailMessageErrorFilePath, e.ToString());
                return false;
            }
        }

        internal bool LinkOutlookAccount()
        {
            return true;
        }

        /// <summary>
        /// Graph is tested only when UseGraphApi is set and ServerDomain is exactly
        /// "outlook.office365.com"; every other account takes the IMAP test. There, success just
        /// means TestOauthImapClient returned a client, and any exception becomes false after
        /// logging.
        /// </summary>
        internal async Task<bool> TestOauth(AccountViewModel account)
        {
            try
            {
                EmailMasterPage.LogEvent($"TestOauth: Starting OAuth test for {account.Email} on {ServerDomain}, UseGraphApi={UseGraphApi}");

                // For outlook.office365.com, if UseGraphApi is set, use Graph API instead of IMAP.
                if (UseGraphApi && ServerDomain == "outlook.office365.com")
                {
                    EmailMasterPage.LogEvent($"TestOauth: Using Graph API path for {account.Email}");
                    return await TestGraphApiAsync(account);
                }

                // Use IMAP for all other accounts
                var client = await TestOauthImapClient(account);
                if (client == null)
                {
                    EmailMasterPage.LogEvent($"TestOauth: FAILED - TestOauthImapClient returned null for {account.Email}");
                    return false;
                }

                EmailMasterPage.LogEvent($"TestOauth: SUCCESS - Connected successfully for {account.Email}");
                return true;
            }
            catch (Exception e)
            {
                EmailMasterPage.LogEvent($"TestOauth: Exception testing OAuth for {account.Email}: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Test OAuth using Microsoft Graph API instead of IMAP.
        /// </summary>
        private async Task<bool> TestGraphApiAsync(AccountViewModel account)
        {
            try
            {
                EmailMasterPage.LogEvent($"TestGraphApiAsync: Starting Graph API test for {account.Email}");

                // The sign-in identity is the credentials' MicrosoftAccountEmail when present,
                // otherwise UserName.
                string oauthEmail = !string.IsNullOrEmpty(account.Credentials?.MicrosoftAccountEmail) ? account.Credentials.MicrosoftAccountEmail : UserName;
                // Force reauth if the account has no stored token yet
                bool isNewAccount = string.IsNullOrEmpty(account.Credentials?.Token);
                EmailMasterPage.LogEvent($"TestGraphApiAsync: Getting Graph token for {oauthEmail} (isNewAccount={isNewAccount})");
                // forceInteractive is set only when no token has been saved yet, so existing accounts
                // reuse their cached sign-in. Graph scopes are asked for, since this tests Graph.
                Token = await OutlookToken.GetAccessTokenAsync(oauthEmail, null, false, forceInteractive: isNewAccount, useGraphScopes: true);

                // Token is a field of this model, not a local, so whatever the fetch returned,
                // including an empty result, has already replaced the previous token before this
                // check.
                if (string.IsNullOrEmpty(Token))
                {
                    EmailMasterPage.LogEvent($"TestGraphApiAsync: FAILED - Could not get Graph token for {oauthEmail}");
                    // LastOAuthError is set on each failure branch, so a caller that gets false
                    // can show a reason.
                    EmailMasterPage.LastOAuthError = "Failed to get Microsoft Graph API token. Please try signing in again.";
                    return false;
                }

                EmailMasterPage.LogEvent($"TestGraphApiAsync: Got token, length={Token.Length}");

                // Test with a simple API call to verify token
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Token);
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    // Runs two calls in order. /me proves the token is accepted, then a mail
                    // folder query with $top=5 proves mail access while keeping the reply small.
                    // Only both succeeding counts as success.
                    var response = await httpClient.GetAsync("https://graph.microsoft.com/v1.0/me");

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        EmailMasterPage.LogEvent($"TestGraphApiAsync: SUCCESS - Graph API /me call succeeded");

                        // Also test that we can access mail folders
                        var foldersResponse = await httpClient.GetAsync("https://graph.microsoft.com/v1.0/me/mailFolders?$top=5");
                        if (foldersResponse.IsSuccessStatusCode)
                        {
                            EmailMasterPage.LogEvent($"TestGraphApiAsync: SUCCESS - Graph API mail folder access verified");

                            // Save the Graph token to credentials
                            if (account.Credentials != null)
                            {
                                // Saving happens only after both calls pass, and the account and
                                // credential names are overwritten with this model's UserName, not
                                // oauthEmail. When Credentials is null, nothing is saved but the
                                // method still returns true.
                                account.Email = UserName;
                                account.Token = Token;
                                account.Credentials.UserName = UserName;
                                account.Credentials.Token = Token;
                                account.Credentials.Save();
                                EmailMasterPage.LogEvent($"TestGraphApiAsync: Saved Graph token to credentials for {UserName} (length={Token.Length})");
                            }

                            // The ?. skips the admin notification when no master page instance
                            // exists.
                            EmailMasterPage.MasterPage?.FireAdminNotification(oauthEmail, true, $"Email login successful (Graph API)");

                            return true;
                        }
                        else
                        {
                            var folderError = await foldersResponse.Content.ReadAsStringAsync();
                            EmailMasterPage.LogEvent($"TestGraphApiAsync: FAILED - Mail folder access failed: {foldersResponse.StatusCode} - {folderError}");
                            // The status code and response body go to the log, while
                            // LastOAuthError carries a shorter text meant for the user.
                            EmailMasterPage.LastOAuthError = $"Graph API mail access failed: {foldersResponse.StatusCode}. You may need to grant Mail.Read permission.";
                            return false;
                        }
                    }
                    else
                    {
                        var error = await response.Content.ReadAsStringAsync();
                        EmailMasterPage.LogEvent($"TestGraphApiAsync: FAILED - Graph API /me call failed: {response.StatusCode} - {error}");
                        EmailMasterPage.LastOAuthError = $"Graph API authentication failed: {response.StatusCode}";
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                EmailMasterPage.LogEvent($"TestGraphApiAsync: Exception - {e.Message}");
                EmailMasterPage.LastOAuthError = $"Graph API test failed: {e.Message}";
                return false;
            }
        }

        /// <summary>
        /// Succeeds whenever ConnectImapClientAsync yields any client; no folder or message access
        /// is checked.
        /// </summary>
        internal async Task<bool> Test()
        {
            var client = await ConnectImapClientAsync();
            if (client == null)
                return false;

            return true;
        }

        /// <summary>
        /// Mark a message's read status on the server.
        /// For Graph API accounts, uses Graph API. For IMAP accounts, uses IMAP flags.
        /// </summary>
        public async Task<bool> MarkMessageReadStatus(SSPackageListItem packageListItem, bool isRead, CancellationToken cancellationToken = default)
        {
            // packageListItem must not be null. The ?. guards only this log line, and the ID check
            // below dereferences it outside the try, so a null reaches the caller as an exception.
            EmailMasterPage.LogEvent($"MarkMessageReadStatus: ENTERED - ID={packageListItem?.ID}, FolderName={packageListItem?.FolderName}");
            if (string.IsNullOrEmpty(packageListItem.ID) || string.IsNullOrEmpty(packageListItem.FolderName))
            {
                EmailMasterPage.LogEvent($"MarkMessageReadStatus: EARLY RETURN - ID='{packageListItem?.ID}', FolderName='{packageListItem?.FolderName}'");
                FireLogEvent("Cannot mark message: Invalid ID or folder name");
                return false;
            }

            try
            {
                // A token already cancelled stops here; the catch logs it and returns false.
                cancellationToken.ThrowIfCancellationRequested();
                EmailMasterPage.LogEvent($"MarkMessageReadStatus: UseGraphApi={UseGraphApi}, _mailProvider type={_mailProvider?.GetType().Name}");

                // Use Graph API if configured
                if (UseGraphApi)
                {
                    // When UseGraphApi is set but the provider is null or of another type,
                    // execution falls through to the IMAP path below.
                    IMailProvider provider = _mailProvider;
                    var graphProvider = provider as GraphMailProvider;
                    if (graphProvider != null)
                    {
                        EmailMasterPage.LogEvent($"MarkMessageReadStatus: Calling Graph API for folder={packageListItem.FolderName}, id={packageListItem.ID}, isRead={isRead}");
                        // Update Graph API first — only update local state if it succeeds
                        await graphProvider.SetMessageReadStatusAsync(packageListItem.FolderName, packageListItem.ID, isRead, cancellationToken);
                        // Reached only if the Graph call returned without throwing. A failure
                        // skips it, and the catch returns false with EmailViewed unchanged.
                        packageListItem.EmailViewed = isRead;
                        EmailMasterPage.LogEvent($"Graph API: Marked message as " + (isRead ? "read" : "unread") + " successfully");
                        return true;
                    }
                }

                // The IMAP client below is opened for this call only and disposed by the using
                // block.
                EmailMasterPage.LogEvent($"MarkMessageReadStatus: NOT using Graph API, falling back to IMAP");
                // Use IMAP if not using Graph API (or provider wasn't GraphMailProvider)
                using (MailKit.Net.Imap.ImapClient client = await ConnectImapClientAsync())
                {
                    if (client == null)
                    {
                        FireLogEvent("Failed to connect to IMAP server");
                        return false;
                    }

                    MailKit.IMailFolder folder = client.GetFolder(packageListItem.FolderName);
                    if (folder == null)
                    {
                        FireLogEvent($"Folder '{packageListItem.FolderName}' not found");
                        return false;
                    }

                    // ReadWrite access is required to change flags. silent: true asks the server
                    // not to send back the updated flags.
                    folder.Open(MailKit.FolderAccess.ReadWrite);
                    // Uses the same decimal UID format as DownloadMessage. A non-numeric ID throws
                    // here and returns false through the catch.
                    UniqueId uniqueId = new UniqueId(uint.Parse(packageListItem.ID));

                    if (isRead)
                    {
                        folder.AddFlags(uniqueId, MessageFlags.Seen, silent: true);
                        FireLogEvent($"Marked message {packageListItem.ID} as read");
                    }
                    else
                    {
                        folder.RemoveFlags(uniqueId, MessageFlags.Seen, silent: true);
                        FireLogEvent($"Marked message {packageListItem.ID} as unread");
                    }

                    packageListItem.EmailViewed = isRead;

                    folder.Close();
                    // The counts are re-announced only on this IMAP path; the Graph branch above
                    // returns without notifying them.
                    OnPropertyChanged(nameof(UnviewedCount));
                    OnPropertyChanged(nameof(Count));

                    return true;
                }
            }
            catch (Exception e)
            {
                FireLogEvent($"Error marking message read status: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Deletes a message on the server: Graph accounts through the provider, IMAP accounts by
        /// moving it to the Trash folder, or, where the server names none (or it is the Trash
        /// already), by flagging it deleted and expunging.
        /// </summary>
        public async Task<bool> DeleteMessage(SSPackageListItem packageListItem)
        {
            try
            {
                // Graph deletes go to the provider with the item's folder and ID. Nothing is
                // logged or changed locally on that path.
                if (UseGraphApi && _mailProvider is GraphMailProvider graphProvider)
                {
                    await graphProvider.DeleteMessageAsync(packageListItem.FolderName, packageListItem.ID);
                    return true;
                }
                using (MailKit.Net.Imap.ImapClient client = await ConnectImapClientAsync())
                {
                    if (client == null)
                    {
                        FireLogEvent("Failed to connect to IMAP server");
                        return false;
                    }
                    MailKit.IMailFolder folder = client.GetFolder(packageListItem.FolderName);
                    folder.Open(MailKit.FolderAccess.ReadWrite);
                    UniqueId uid = new UniqueId(uint.Parse(packageListItem.ID));
                    MailKit.IMailFolder trash = null;
                    // The Trash folder is looked up only when the server advertises SPECIAL-USE or
                    // XLIST. Without either, trash stays null and the message is expunged instead
                    // of moved.
                    if ((client.Capabilities & (ImapCapabilities.SpecialUse | ImapCapabilities.XList)) != 0)
                        trash = client.GetFolder(MailKit.SpecialFolder.Trash);
                    // Comparing FullName keeps a message that is already in Trash from being moved
                    // onto itself; there it is flagged and expunged for good.
                    if (trash != null && trash.FullName != folder.FullName)
                    {
                        folder.MoveTo(uid, trash);
                    }
                    else
                    {
                        folder.AddFlags(uid, MessageFlags.Deleted, silent: true);
                        // Expunging with a UID set removes only this message and leaves any other
                        // \Deleted messages in the folder untouched.
                        folder.Expunge(new[] { uid });
                    }
                    folder.Close();
                    client.Disconnect(true);
                    FireLogEvent($"Deleted message {packageListItem.ID} from {packageListItem.FolderName}");
                    return true;
                }
            }
            catch (Exception e)
            {
                FireLogEvent($"Error deleting message: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Mark multiple messages read/unread on the server in bulk.
        /// For Graph API accounts, uses Graph API per-message. For IMAP accounts, uses IMAP bulk flags.
        /// </summary>
        public async Task<int> MarkMessagesReadStatus(IEnumerable<SSPackageListItem> packageListItems, bool isRead, CancellationToken cancellationToken = default)
        {
            // Null or empty input returns 0 before any connection is opened.
            if (packageListItems == null || !packageListItems.Any())
                return 0;

            int successCount = 0;

            try
            {
                // Use Graph API if configured
                if (UseGraphApi)
                {
                    var provider = _mailProvider;
                    var graphProvider = provider as GraphMailProvider;
                    if (graphProvider != null)
                    {
                        // Each item is a separate Graph call. A failure is logged and the loop
                        // moves on, so the return value counts only items the server accepted.
                        foreach (var item in packageListItems)
                        {
                            // A cancellation raised inside the Graph call is caught per item and
                            // logged as a failure. This check at the start of the next item is
                            // what stops the loop, and the outer catch then returns the count
                            // reached so far.
                            cancellationToken.ThrowIfCancellationRequested();
                            try
                            {
                                // Graph API: update local state only after successful server call
                                await graphProvider.SetMessageReadStatusAsync(item.FolderName, item.ID, isRead, cancellationToken);
                                item.EmailViewed = isRead;
                                successCount++;
                            }
                            catch (Exception e)
                            {
                                FireLogEvent($"Graph API: Failed to mark message {item.ID}: {e.Message}");
                            }
                        }
                        // Returns here even when some or all items failed; the caller compares the
                        // count with the number it passed in.
                        FireLogEvent($"Graph API: Marked {successCount} messages as {(isRead ? "read" : "unread")}");
                        return successCount;
                    }
                }

                // Use IMAP if not using Graph API
                using (MailKit.Net.Imap.ImapClient client = await ConnectImapClientAsync())
                {
                    if (client == null)
                    {
                        FireLogEvent("Failed to connect to IMAP server");
                        return 0;
                    }

                    // Group by folder for efficiency (one folder open per batch)
                    var groupedByFolder = packageListItems.GroupBy(p => p.FolderName);

                    // Items are grouped by FolderName so each folder is opened once per batch.
                    // Groups with an empty folder name are skipped entirely.
                    foreach (var folderGroup in groupedByFolder)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        string folderName = folderGroup.Key;
                        if (string.IsNullOrEmpty(folderName))
                            continue;

                        MailKit.IMailFolder folder = client.GetFolder(folderName);
                        if (folder == null)
                        {
                            FireLogEvent($"Folder '{folderName}' not found");
                            continue;
                        }

                        folder.Open(MailKit.FolderAccess.ReadWrite);

                        // Build UID set from all IDs in this folder
                        var uidList = folderGroup.Where(p => !string.IsNullOrEmpty(p.ID))
                                                 .Select(p => new UniqueId(uint.Parse(p.ID)))
                                                 .ToList();

                        // uidList holds only items with a non-empty ID, parsed as UIDs. A
                        // non-numeric ID throws out of the whole method, which returns the count
                        // from groups already finished.
                        if (uidList.Count == 0)
                            continue;

                        if (isRead)
                        {
                            folder.AddFlags(uidList, MessageFlags.Seen, silent: true);
                            FireLogEvent($"Marked {uidList.Count} messages as read in folder '{folderName}'");
                        }
                        else
                        {
                            folder.RemoveFlags(uidList, MessageFlags.Seen, silent: true);
                            FireLogEvent($"Marked {uidList.Count} messages as unread in folder '{folderName}'");
                        }

                        // Update local tracking
                        foreach (var item in folderGroup)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // EmailViewed is set on every item of the group, including any left
                            // out of uidList because its ID was empty.
                            item.EmailViewed = isRead;
                        }
                        folder.Close();
                        // Adds the number of UIDs flagged, not items, so a group of three with one
                        // empty ID adds 2.
                        successCount += uidList.Count;
                    }

                    OnPropertyChanged(nameof(UnviewedCount));
                    OnPropertyChanged(nameof(Count));
                    return successCount;
                }
            }
            catch (Exception e)
            {
                FireLogEvent($"Error marking messages read status: {e.Message}");
                // A partial result: the total counted before the failure.
                return successCount;
            }
        }

        // ============================================================================
        // MULTI-PROVIDER METHODS
        // ============================================================================

        /// <summary>
        /// Gets the mail provider for this account.
        /// </summary>
        public IMailProvider MailProvider => _mailProvider;

        /// <summary>
        /// Encodes a Graph API ID for use as a file/directory path segment.
        /// </summary>
private static string SanitizeGraphIdForPath(string graphId)
        {
            // Delegates to SSPackageListItem's version, so path segments built here match those
            // the item builds.
            return SSPackageListItem.SanitizeGraphIdForPath(graphId);
        }

/// <summary>
        /// Determines if this account should use Graph API instead of IMAP.
        /// </summary>
        public bool UseGraphApi => Credentials?.UseGraphApi ?? false;

        /// <summary>
        /// Determines if this account should use the new multi-provider system.
        /// </summary>
        public bool UseProviderApi => UseGraphApi;

        /// <summary>
        /// Connects to the mail server using the appropriate provider.
        /// </summary>
        public async Task<bool> ConnectWithProviderAsync()
        {
            // Always ends up with a new provider. Any old one is disposed first, then the factory
            // builds one for Credentials.ProviderType, defaulting to "outlook". Handlers are
            // attached before connecting, so errors raised during ConnectAsync are logged. A
            // missing token or a false ConnectAsync leaves the new, unconnected provider in
            // _mailProvider and returns false.
            try
            {
                // Dispose existing provider if any - prevents leaked provider state across reconnects
                if (_mailProvider != null)
                {
                    _mailProvider.Dispose();
                    _mailProvider = null;
                }
                string providerType = Credentials?.ProviderType ?? "outlook";
                FireLogEvent($"Connecting with provider: {providerType}");
                EmailMasterPage.LogProviderEvent("[Transport] ConnectWithProvider: provider=" + providerType + ", user=" + UserName);

                _mailProvider = MailProviderFactory.CreateProvider(providerType);

                // Hook up events
                _mailProvider.Error += (s, e) =>
                {
                    FireLogEvent($"Provider error [{e.ErrorCode}]: {e.Message}");
                };

                // A disconnect only raises PropertyChanged for IsConnected; the provider is not
                // replaced until ConnectWithProviderAsync runs again.
                _mailProvider.ConnectionStateChanged += (s, e) =>
                {
                    FireLogEvent($"Provider connection: {(e.IsConnected ? "connected" : "disconnected")} - {e.Reason}");

                    // Fire transport event for UI update
                    if (!e.IsConnected)
                    {
                        // Let UI know account is disconnected
                        OnPropertyChanged(nameof(IsConnected));
                    }
                };

                // Get OAuth token
                string token = await GetCurrentToken();
                if (string.IsNullOrEmpty(token))
                {
                    EmailMasterPage.LogProviderEvent("[Transport] ConnectWithProvider: FAILED - no token for " + UserName);
                    FireLogEvent("Failed to get OAuth token for provider connection");
                    return false;
                }
                EmailMasterPage.LogProviderEvent("[Transport] ConnectWithProvider: got token len=" + (token?.Length ?? 0));

                // Set Microsoft account email for Outlook IMAP providers
                if (_mailProvider is OutlookImapProvider outlookProvider)
                {
                    // Use Microsoft account email from credentials if available
                    if (!string.IsNullOrEmpty(Credentials?.MicrosoftAccountEmail))
                    {
                        // Only an OutlookImapProvider receives the separate Microsoft account
                        // email. Other provider types connect with UserName and the token alone.
                        outlookProvider.SetMicrosoftAccountEmail(Credentials.MicrosoftAccountEmail);
                    }
                }

                bool connected = await _mailProvider.ConnectAsync(UserName, token);

                if (connected)
                {
                    EmailMasterPage.LogProviderEvent("[Transport] ConnectWithProvider: SUCCESS via " + _mailProvider.DisplayName);
                    FireLogEvent($"Connected via {_mailProvider.DisplayName}");
                }
                else
                {
                    EmailMasterPage.LogProviderEvent("[Transport] ConnectWithProvider: FAILED via " + _mailProvider.DisplayName);
                    FireLogEvent($"Failed to connect via {_mailProvider.DisplayName}");
                }

                return connected;
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogProviderEvent("[Transport] ConnectWithProvider: EXCEPTION " + ex.GetType().Name + ": " + ex.Message);
                FireLogEvent($"Provider connection error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Disconnects from the mail provider.
        /// </summary>
        public async Task DisconnectProviderAsync()
        {
            // Does nothing when no provider exists. Otherwise the provider is disposed and cleared
            // even if DisconnectAsync throws, so MailProvider reads null afterwards.
            if (_mailProvider != null)
            {
                try
                {
                    await _mailProvider.DisconnectAsync();
                }
                catch (Exception ex)
                {
                    FireLogEvent($"Error disconnecting provider: {ex.Message}");
                }
                finally
                {
                    _mailProvider.Dispose();
                    _mailProvider = null;
                }
            }
        }

        /// <summary>
        /// Lists folders using the mail provider.
        /// </summary>
        public async Task<IReadOnlyList<EmailLibrary.Providers.MailFolder>> ListFoldersWithProviderAsync()
        {
            // Reconnects first when there is no provider or it reports not connected. An empty
            // list comes back both when reconnecting fails and when listing throws.
            if (_mailProvider == null || !_mailProvider.IsConnected)
            {
                if (!await ConnectWithProviderAsync())
                {
                    return new List<EmailLibrary.Providers.MailFolder>();
                }
            }

            try
            {
                return await _mailProvider.ListFoldersAsync();
            }
            catch (Exception ex)
            {
                FireLogEvent($"Error listing folders via provider: {ex.Message}");
                return new List<EmailLibrary.Providers.MailFolder>();
            }
        }

        /// <summary>
        /// Fetches messages using the mail provider.
        /// </summary>
        public async Task<IReadOnlyList<EmailLibrary.Providers.MailMessage>> FetchMessagesWithProviderAsync(string folderName, int count, int offset = 0)
        {
            // Follows the same reconnect-then-call pattern; folderName, count and offset go to the
            // provider unchanged.
            if (_mailProvider == null || !_mailProvider.IsConnected)
            {
                if (!await ConnectWithProviderAsync())
                {
                    return new List<EmailLibrary.Providers.MailMessage>();
                }
            }

            try
            {
                return await _mailProvider.FetchMessagesAsync(folderName, count, offset);
            }
            catch (Exception ex)
            {
                FireLogEvent($"Error fetching messages via provider: {ex.Message}");
                return new List<EmailLibrary.Providers.MailMessage>();
            }
        }

        /// <summary>
        /// Fetches a single message using the mail provider.
        /// </summary>
        public async Task<EmailLibrary.Providers.MailMessage> FetchMessageWithProviderAsync(string folderName, string messageId)
        {
            // null is returned both when reconnecting fails and when the fetch throws; only the
            // log tells them apart.
            if (_mailProvider == null || !_mailProvider.IsConnected)
            {
                if (!await ConnectWithProviderAsync())
                {
                    return null;
                }
            }

            try
            {
                return await _mailProvider.FetchMessageAsync(folderName, messageId);
            }
            catch (Exception ex)
            {
                FireLogEvent($"Error fetching message via provider: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Sends a message using the mail provider.
        /// </summary>
        public async Task<bool> SendMessageWithProviderAsync(EmailLibrary.Providers.MailMessage message)
        {
            // Connection failures and send failures both come back as false, with details only in
            // the log.
            if (_mailProvider == null || !_mailProvider.IsConnected)
            {
                if (!await ConnectWithProviderAsync())
                {
                    return false;
                }
            }

            try
            {
                return await _mailProvider.SendMessageAsync(message);
            }
            catch (Exception ex)
            {
                FireLogEvent($"Error sending message via provider: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Marks a message as read/unread using the mail provider.
        /// </summary>
        public async Task SetMessageReadStatusWithProviderAsync(string folderName, string messageId, bool isRead)
        {
            // Returns quietly when reconnecting fails, and a failed update is only logged, so the
            // caller gets no success or failure signal from this method.
            if (_mailProvider == null || !_mailProvider.IsConnected)
            {
                if (!await ConnectWithProviderAsync())
                {
                    return;
                }
            }

            try
            {
                await _mailProvider.SetMessageReadStatusAsync(folderName, messageId, isRead);
            }
            catch (Exception ex)
            {
                FireLogEvent($"Error setting read status via provider: {ex.Message}");
            }
        }
    }
}
