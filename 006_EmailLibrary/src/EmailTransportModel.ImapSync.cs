/*
 * Runs one background synchronization pass for an IMAP mail account, or hands off to the Graph API
 * path when UseGraphApi is set. It checks logon, throttling and credentials, connects, and on a
 * failed connect retries once with a silently refreshed OAuth token for the Outlook and Gmail
 * hosts before reporting login failure or asking the UI to re-authenticate. After login it loops
 * over sync cycles: cycle 1 shows the cached inbox, quick-syncs the newest inbox messages, then
 * processes every folder, and later cycles revisit only folders whose status starts with
 * "yielding", for at most 50 cycles. Folder view models are shared between _syncFolderCache and
 * the UI-bound Folders collection, and changes to Folders go through the dispatcher. On finishing
 * it disconnects, starts IDLE monitoring, always disposes the client and clears the syncing flags,
 * and starts a new sync if an IDLE notification arrived meanwhile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MailKit.Search;
using Microsoft.Win32;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using MimeKit.Utils;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Microsoft.Identity.Client;
using MailKit.Net.Proxy;
using System.Text.RegularExpressions;
using System.Net.Mail;

// Explicitly specify which InternetAddress to use
using EmailAddress = MimeKit.InternetAddress;

namespace EmailLibrary
{
    public partial class EmailTransportModel : INotifyPropertyChanged
    {

        private async Task SyncImapAccountWorker()
        {
            // Each milestone is written to two sinks, the shared EmailMasterPage log and this
            // account's own log event, so the same text shows up in both places.
            EmailMasterPage.LogEvent($"SyncImapAccountWorker: ENTERED for {UserName}, GetIsLoggedOn()={GetIsLoggedOn()}, isSyncing={isSyncing}");
            FireLogEvent($"SyncImapAccountWorker: ENTERED for {UserName}, GetIsLoggedOn()={GetIsLoggedOn()}, isSyncing={isSyncing}");

            // This check sits outside the try block, so an early return here skips the finally
            // clause: isSyncing must be cleared by hand and a pending IDLE sync is not picked up.
            if (!GetIsLoggedOn())
            {
                FireLogEvent("SyncImapAccountWorker canceled: User logged off");
                isSyncing = false;
                StopIdleAsync(); // Stop IDLE if user logged off
                return;
            }

            ImapClient? client = null;

            try
            {
                // From here on every return passes through the finally clause, which disposes any
                // client, resets isSyncing and syncStartedAt, and may start a fresh sync.
                if (!GetIsLoggedOn())
                {
                    FireLogEvent("SyncImapAccountWorker canceled: User logged off during sync start");
                    isSyncing = false;
                    StopIdleAsync();
                    return;
                }

                // Check if throttled
                if (DateTime.Now < ThrottledUntil)
                {
                    FireLogEvent("SyncImapAccountWorker canceled: Throttled Until: " + ThrottledUntil.ToString("HH:mm:ss"));
                    isSyncing = false;
                    return;
                }

                // Only the token length and whether a password exists are logged, never the
                // credential values.
                EmailMasterPage.LogEvent($"SyncImapAccountWorker: Token length={Token?.Length ?? 0}, HasPassword={!string.IsNullOrEmpty(Password)}, UseGraphApi={UseGraphApi}");
                FireLogEvent($"SyncImapAccountWorker: Token length={Token?.Length ?? 0}, HasPassword={!string.IsNullOrEmpty(Password)}, UseGraphApi={UseGraphApi}");

                // Allow sync if we have EITHER a Token (OAuth) OR a Password (app password for Yahoo/AOL)
                if (string.IsNullOrEmpty(Token) && string.IsNullOrEmpty(Password))
                {
                    EmailMasterPage.LogEvent($"SyncImapAccountWorker canceled: No Token or Password");
                    FireLogEvent("SyncImapAccountWorker canceled: No Token or Password");
                    return;
                }

                EmailMasterPage.LogEvent("Starting SyncImapAccountWorker : " + DateTime.Now.ToString());
                FireLogEvent("Starting SyncImapAccountWorker : " + DateTime.Now.ToString());

                // Ok, so here's the thing. A worker could have gotten queued up when sync was disabled... double-check here
                LoginFailed = false;
                FireTransportEvent("login");
                DoItAgain = false;

                // Start a stopwatch to benchmark the speed
                var stopWatch = new Stopwatch();
                stopWatch.Start();

                // Check if we should use Graph API instead of IMAP
                if (UseGraphApi)
                {
                    EmailMasterPage.LogEvent("SyncImapAccountWorker: Using Graph API path");
                    FireLogEvent("SyncImapAccountWorker: Using Graph API path");

                    // Use Graph API for Microsoft accounts
                    await SyncWithGraphApiAsync(stopWatch, _syncCts?.Token ?? CancellationToken.None);
                    // The Graph path replaces the whole IMAP flow; client is still null, so the
                    // finally clause only resets the syncing state.
                    return; // Skip IMAP sync entirely
                }

                // Connect the client... if the access token is expired, it will be refreshed and reconnected automatically
                client = await ConnectImapClientAsync();

                // If connection failed, try to refresh the token silently (OAuth accounts only)
                if (client == null)
                {
                    // Only these two hosts get a silent token refresh and a second connect. Any
                    // other host, such as an app-password account, goes straight to the failure
                    // checks with a null client.
                    switch (ServerDomain)
                    {
                        case "outlook.office365.com":
                            // The pattern picks the non-empty MicrosoftAccountEmail when there is
                            // one and falls back to UserName otherwise, so a sign-in name that
                            // differs from the mailbox name is used for token lookup.
                            string? email = Credentials?.MicrosoftAccountEmail is not null and var cred && !string.IsNullOrEmpty(cred)
                                ? Credentials.MicrosoftAccountEmail : UserName;
                            if (!string.IsNullOrEmpty(Credentials?.MicrosoftAccountEmail) && !string.IsNullOrEmpty(UserName))
                            {
                                // Recording the UserName-to-account mapping before the token call
                                // links the mailbox name to the Microsoft account used for the
                                // token.
                                OutlookToken.SetEmailMapping(UserName, Credentials.MicrosoftAccountEmail);
                            }
                            // Use acquireSilentOnly=true for background refresh - don't show OAuth window
                            Token = await OutlookToken.GetAccessTokenAsync(email,
                                null, true, false, UseGraphApi);
                            client = await ConnectImapClientAsync();
                            break;
                        case "imap.gmail.com":
                            // The boolean argument is passed as true here, mirroring the
                            // silent-only background refresh used for Outlook above.
                            Token = await GmailToken.GetAccessTokenAsync(UserName, true);
                            client = await ConnectImapClientAsync();
                            break;
                    }
                }

                // If still null after refresh attempt, set failed
                if (client == null && string.IsNullOrEmpty(Token))
                {
                    // The re-authentication prompt is used only when the client is still missing
                    // and the refresh left Token empty. If a token came back but the connect still
                    // failed, execution falls through to the generic failure handling below.
                    if (ServerDomain == "outlook.office365.com" || ServerDomain == "imap.gmail.com")
                    {
                        // For OAuth accounts, show a "needs re-authentication" message
                        FireLogEvent($"SyncImapAccountWorker: Token refresh failed silently for {UserName} - user needs to re-authenticate");
                        LoginFailedReason = $"Token refresh failed silently for {UserName} — re-authentication required";
                        LoginFailed = true;
                        FireTransportEvent("login");

                        // Show micro-login dialog to prompt re-auth
                        var email = this.UserName;
                        // The provider label is chosen by a substring test, so any host containing
                        // "outlook" is reported as Microsoft and every other host as Google.
                        string provider = ServerDomain.Contains("outlook") ? "Microsoft" : "Google";
                        // The dialog request is queued to the UI thread with BeginInvoke, so this
                        // worker returns without waiting for the user.
                        EmailMasterPage.MasterPage.Dispatcher.BeginInvoke(() => {
                            var parameters = new System.Collections.Generic.Dictionary<string, string>
                            {
                                { "provider", provider },
                                { "email", email }
                            };
                            EmailMasterPage.MasterPage.MailCommand("oauth_needs_reauth", parameters);
                        });
                        return;
                    }
                }

                // The outcome of the connect is written to LoginFailed, and one more "login" event
                // publishes the result whichever way it went.
                if (client == null)
                {
                    LoginFailedReason = $"IMAP client connection failed for {UserName} on {ServerDomain}";
                    LoginFailed = true;
                }
                else
                {
                    LoginFailed = false;
                }

                FireTransportEvent("login");

                // Error Handling
                if (LoginFailed)
                {
                    // Throttled is set by the throttling branch of the folder-sync error handler,
                    // so this case only appears after an earlier run hit a throttling error.
                    if (Throttled)
                    {
                        EmailMasterPage.MasterPage.Dispatcher.BeginInvoke(() => {
                            // When Throttled, we need to display the uncensored log parameters to find the timeout.
                            EmailMasterPage.MasterPage.ShowLogs();
                        });
                        FireLogEvent($"Login Failed Due to Throttling");
                    }
                    else
                    {
                        // For OAuth accounts (Gmail/Outlook), show error page instead of silent failure
                        if (ServerDomain == "outlook.office365.com" || ServerDomain == "imap.gmail.com")
                        {
                            var email = this.UserName;
                            // _lastImapError holds the last IMAP error text; when it is null,
                            // "unknown error" is logged and "Authentication failed" is shown.
                            EmailMasterPage.LogEvent($"SyncImapAccountWorker: OAuth login failed for {UserName} - {_lastImapError ?? "unknown error"}");

                             // Set a more detailed error message for the UI
                            var errorDetail = _lastImapError ?? "Authentication failed";
                            EmailMasterPage.LastOAuthError = $"IMAP Authentication Failed: {errorDetail}";

                            // Matching is case-insensitive on loose substrings. Any error
                            // containing "bad", for example "BAD command", is treated as
                            // IMAP-related and replaces the message set just above.
                            if (errorDetail.ToLower().Contains("authenticated but not connected") ||
                                errorDetail.ToLower().Contains("bad") || errorDetail.ToLower().Contains("not connected"))
                            {
                                EmailMasterPage.IsLastOAuthErrorImapRelated = true;
                                EmailMasterPage.LastOAuthError = $"IMAP Error: {errorDetail}\n\nThis could means IMAP access is not enabled for your account.  It could also be disabled by Microsoft";
                            }

                            // Fire admin notification
                            EmailMasterPage.MasterPage?.FireAdminNotification(UserName, false,
                                $"Provider: {ServerDomain}\nError: {errorDetail}");

                            // Show micro-login dialog for re-auth
                            var providerName = ServerDomain.Contains("outlook") ? "Microsoft" : "Google";
                            EmailMasterPage.MasterPage.Dispatcher.BeginInvoke(() => {
                                var parameters = new System.Collections.Generic.Dictionary<string, string>
                                {
                                    { "provider", providerName },
                                    { "email", email }
                                };
                                EmailMasterPage.MasterPage.MailCommand("oauth_needs_reauth", parameters);
                            });
                        }

                        // Reset the token so it is fetched again
                        if (!string.IsNullOrEmpty(Token))
                        {
                            Token = string.Empty;
                            FireLogEvent("Login Failed... Token reset");
                        }
                    }

                    return;
                }

                //==============================================================================================================================================
                //==============================================================================================================================================
                //==============================[  Log In Successful...  ]======================================================================================
                //==============================================================================================================================================

                // Fully sync inboxes... This will loop if it encounters a folder that has new messages that were not there before
                // this first ... initial ... space...
                SyncCycleCount = 0;

                do
                {
                    // Check if user logged off during sync
                    if (!GetIsLoggedOn())
                    {
                        FireLogEvent("=== Sync cycle aborted: User logged off ===");
                        return;
                    }

                    // DoItAgain is cleared first and is set again only when some folder is still
                    // yielding at the end of this cycle.
                    DoItAgain = false;
                    SyncCycleCount++;

                    if (SyncCycleCount > 1)
                    {
                        FireLogEvent($"=== STARTING SYNC CYCLE {SyncCycleCount} ===");
                    }                    
                    try
                    {
                        EmailMasterPage.LogEvent($"SyncImapAccountWorker: About to enumerate folders for {UserName}");
                        // Only the first personal namespace is listed, and the result is used for
                        // the inbox choice, the folder ordering and as the folder list passed to
                        // each sync call.
                        var folders = client.GetFolders(client.PersonalNamespaces[0]);
                        EmailMasterPage.LogEvent($"SyncImapAccountWorker: Found {folders.Count} folders");

                        FireLogEvent($"Ignoring {Folders.Where(f => f.Ignore).Count()} Folders");
                        FireLogEvent($"Loading {folders.Count} Folders");
                        FireLogEvent($"DEBUG: Looking for Inbox in {folders.Count} folders");

                        // DEBUG: List all folder names to see what we're searching
                        foreach (var f in folders)
                        {
                            FireLogEvent($"DEBUG: Folder found: '{f.Name}'");
                        }

                        // The inbox is the first server folder whose name contains "inbox" in any
                        // case. Other folders with "inbox" in their name are left out of both
                        // lists below and are never synced in this pass.
                        var inboxFolder = folders.FirstOrDefault(p => p.Name.ToLower().Contains("inbox"));
                        if (inboxFolder == null)
                        {
                            FireLogEvent("WARNING: No Inbox folder found!");
                        }

                        // "out" also matches any name containing those letters, so a folder like
                        // "Outgoing" counts as preferred. Example: "Sent Items" and "Drafts" go
                        // first, then "Archive" and "Junk".
                        var preferredFolderNames = new[] { "draft", "sent", "outbox", "out" };
                        var preferredFolders = folders
                            .Where(f => !f.Name.ToLower().Contains("inbox") && preferredFolderNames.Any(pref => f.Name.ToLower().Contains(pref)))
                            .ToList();

                        // Other folders (process after preferred ones)
                        var otherFolders = folders
                            .Where(f => !f.Name.ToLower().Contains("inbox") && !preferredFolderNames.Any(pref => f.Name.ToLower().Contains(pref)))
                            .ToList();

                        // Combine: preferred folders first, then others
                        // Note: Inbox is handled separately with fast-first approach
                        var orderedFolders = preferredFolders.Concat(otherFolders).ToList();
                        FireLogEvent("=== Starting Fast Inbox Loading with Round-Robin Sync ===");
                        FireLogEvent("Strategy: Quick 100 messages first, then quick updates between folders, full sync at end");
                        FireLogEvent($"Preferred folders: {string.Join(", ", preferredFolders.Select(f => f.Name))}");

                        // OPTIMIZATION: Quick inbox sync first for instant display
                        if (inboxFolder != null && SyncCycleCount == 1)
                        {
                            FireLogEvent($"=== INITIAL INBOX SYNC (CYCLE 1 ONLY): Initializing '{inboxFolder.Name}' ===");

                            // The view model is looked up first in _syncFolderCache, then in the
                            // UI Folders collection by name. A new one is built only when neither
                            // has it, which keeps its message list across runs.
                            if (!_syncFolderCache.TryGetValue(inboxFolder.Name, out var folder))
                            {
                                folder = Folders.Where(f => f.Name == inboxFolder.Name).FirstOrDefault()!;
                            }

                            if (folder == null)
                            {
                                folder = new EmailFolderViewModel(this, inboxFolder);
                                // The new view model's log, package-update and property events are
                                // wired to this transport before it is published, so events raised
                                // while it syncs are not lost.
                                folder.LogEvent += this.EmailFolderViewModel_OnLogEvent;
                                folder.PackageUpdated += this.EmailFolderViewModel_PackageUpdateEvent!;
                                folder.PropertyChanged += this.EmailFolderViewModel_PropertyChanged!;
                                // Add Inbox to UI IMMEDIATELY so user can see it while cached messages load
                                EmailMasterPage.LogEvent($"SyncImapAccountWorker: Adding Inbox folder to Folders collection");
                                // The cache entry is written at once on this thread, while the UI
                                // add is queued. The name check inside the queued action stops a
                                // second copy from being added if another queued add got there
                                // first.
                                _syncFolderCache[inboxFolder.Name] = folder;
                                var vm = folder;
                                var folderName = inboxFolder.Name;
                                // Use Background priority for collection changes from background thread
                                EmailMasterPage.MasterPage.Dispatcher.BeginInvoke(() => {
                                    if (!Folders.Any(f => f.Name == folderName))
                                    {
                                        Folders.Add(vm);
                                        EmailMasterPage.LogEvent($"SyncImapAccountWorker: Inbox folder added, Folders.Count={Folders.Count}");
                                    }
                                }, System.Windows.Threading.DispatcherPriority.Background);
                                FireLogEvent($"Adding Inbox Folder");
                            }
                            else
                            {
                                // Folder exists in cache — update its folder reference but PRESERVE
                                // PackageList (which was rebuilt from other folders during earlier sync)
                                folder.SetFolder(inboxFolder);
                            }

                            // STEP 1a: Instant display from local inbox cache + preloaded cache for instant startup
                            FireLogEvent("=== STEP 1a: Loading inbox cache (INSTANT) ===");
                            // The local cache under FolderPath is loaded before any server fetch,
                            // so messages stored earlier are visible before the network work
                            // begins.
                            folder.LoadPackageList(FolderPath, false);
                            FireLogEvent("=== Cached messages now visible in UI ===");
                            // Trigger UI refresh after cached messages load
                            if (System.Windows.Application.Current?.Dispatcher != null)
                            {
                                // Raising a change for Folders on the UI dispatcher makes bindings
                                // refresh after the cached messages load. When no application
                                // dispatcher exists, this step is skipped.
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    OnPropertyChanged(nameof(Folders));
                                }, System.Windows.Threading.DispatcherPriority.Normal);
                            }

                            // STEP 1b: Quick sync inbox for new messages (300 most recent)
                            // This runs AFTER cached messages are displayed, so user sees cache immediately
                            FireLogEvent("=== STEP 1b: Quick sync latest 300 inbox messages (checking for new) ===");
                            // The limit of 300 newest inbox messages keeps this step short; the
                            // full inbox pass in the folder loop below picks up the rest.
                            QuickSyncInbox(inboxFolder, folders, FolderPath, 300);
                            FireLogEvent("=== Inbox quick sync complete - new messages merged ===");

                            FireLogEvent("=== Inbox quick sync complete - continuing with other folders ===");
                        }

                        // Full sync for remaining updates
                        if (SyncCycleCount == 1)
                        {
                            FireLogEvent("=== Starting full sync of all folders (1000 messages per cycle) ===");
                        }
                        else
                        {
                            FireLogEvent($"=== Cycle {SyncCycleCount}: Syncing only yielding folders ===");
                        }

                        var foldersToSync = new List<MailKit.IMailFolder>();

                        // On cycle 1 the inbox goes first, then the preferred folders, then the
                        // rest. Example: Inbox, Sent, Drafts, Archive.
                        if (SyncCycleCount == 1)
                        {
                            // First cycle: sync all folders
                            if (inboxFolder != null)
                            {
                                foldersToSync.Add(inboxFolder);
                            }
                            foldersToSync.AddRange(orderedFolders);
                        }
                        else
                        {
                            // Subsequent cycles: only sync folders that are currently yielding (have more messages)
                            var yieldingFolderNames = new HashSet<string>(
                                Folders
                                    .Where(f => f.Status.ToLower().StartsWith("yielding"))
                                    .Select(f => f.Name)
                            );

                            // Always include inbox if it's yielding
                            if (inboxFolder != null && yieldingFolderNames.Contains(inboxFolder.Name))
                            {
                                foldersToSync.Add(inboxFolder);
                            }

                            // Add other yielding folders
                            foreach (var folder in orderedFolders)
                            {
                                if (yieldingFolderNames.Contains(folder.Name))
                                {
                                    foldersToSync.Add(folder);
                                }
                            }

                            FireLogEvent($"=== Found {foldersToSync.Count} yielding folders to sync: {string.Join(", ", foldersToSync.Select(f => f.Name))} ===");
                        }

                        foreach (var folder in foldersToSync)
                        {
                            // Check if user logged off during folder sync
                            if (!GetIsLoggedOn())
                            {
                                FireLogEvent("=== Sync aborted: User logged off ===");
                                return;
                            }

                            FireLogEvent($"=== Syncing Folder '{folder.Name}' ===");
                            // ProcessFolder is called with false, the same flag passed to
                            // LoadPackageList above, and the shared server folder list is passed
                            // along with each folder.
                            ProcessFolder(folder, folders, FolderPath, false);
                            // Only the minutes and seconds parts are formatted, so 75 seconds
                            // shows as "01:15", while 1 hour 2 minutes 3 seconds shows as "02:03".
                            CurrentSyncDuration = string.Format("{0:D2}:{1:D2}", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds);
                        }

                        FireLogEvent("=== All folders synced ===");

                        CurrentSyncDuration = string.Format("{0:D2}:{1:D2}", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds);

                        // Increment total cycle counter
                        TotalCyclesCompleted++;

                        // Invoke blocks until the UI thread has built the list, so the yielding
                        // check sees the state left by this cycle's folder work.
                        var yieldingFolders = EmailMasterPage.MasterPage.Dispatcher.Invoke(() => Folders.Where(f => f.Status.ToLower().StartsWith("yielding")).ToList());
                        if (yieldingFolders.Any())
                        {
                            FireLogEvent($"Cycle {SyncCycleCount} complete (total: {TotalCyclesCompleted}, duration: {CurrentSyncDuration}): {yieldingFolders.Count} folders yielding: {string.Join(", ", yieldingFolders.Select(f => f.Name))}");
                            // One or more yielding folders means there are more messages to fetch,
                            // so another cycle is requested and the account is marked as not up to
                            // date.
                            DoItAgain = true;
                            IsUpToDate = false;
                        }
                        else
                        {
                            FireLogEvent($"Sync complete: {stopWatch.Elapsed} (total cycles: {TotalCyclesCompleted})");
                            IsUpToDate = true;

                            // Mark first sync as complete when all cycles are done and all folders are synced
                            if (Credentials != null && !Credentials.FirstSyncComplete)
                            {
                                FireLogEvent("EmailTransportModel: Setting FirstSyncComplete = true");
                                Credentials.FirstSyncComplete = true;
                                FireLogEvent($"EmailTransportModel: FirstSyncComplete is now {Credentials.FirstSyncComplete}");
                                _ = Task.Run(() => {
                                    try
                                    {
                                        Credentials.Save();
                                        FireLogEvent("First sync completed - flag saved");
                                        FireLogEvent("EmailTransportModel: FirstSyncComplete flag saved to disk");
                                    }
                                    catch (Exception ex)
                                    {
                                        FireLogEvent("Error saving FirstSyncComplete flag: " + ex.Message);
                                        FireLogEvent("EmailTransportModel: Error saving FirstSyncComplete flag: " + ex.Message);
                                    }
                                });
                            }
                            else
                            {
                                FireLogEvent($"EmailTransportModel: Not setting FirstSyncComplete (Credentials={Credentials != null}, FirstSyncComplete={Credentials?.FirstSyncComplete})");
                            }
                        }
                    }
                    catch (MailKit.Net.Imap.ImapCommandException icerr)
                    {
                        FireLogEvent($"IMAP Error trying to sync folders: {icerr.Message}");
                        EmailMasterPage.LogEvent($"SyncImapAccountWorker: IMAP command error during folder sync: {icerr.Message}");

                        // For OAuth accounts, show error page
                        EmailMasterPage.LastOAuthError = $"IMAP Command Error During Folder Sync: {icerr.Message}";
                        // The inner exception's message is appended when present, giving more
                        // detail on the error screen.
                        if (icerr.InnerException != null)
                        {
                            EmailMasterPage.LastOAuthError += $"\n\nDetails: {icerr.InnerException.Message}";
                        }

                        // Check if throttled
                        if (icerr.Message.ToLower().Contains("throttled"))
                        {
                            Throttled = true;
                            Match dataSize = Regex.Match(icerr.Message, @"\d+");
                            if (dataSize.Success && int.TryParse(dataSize.Value, out var milliseconds))
                            {
                                ThrottledUntil = DateTime.Now.AddMilliseconds(milliseconds);
                                EmailMasterPage.MasterPage.Dispatcher.BeginInvoke(() => {
                                    EmailMasterPage.MasterPage.ShowLogs();
                                });
                            }
                        }

                        // Every catch here returns without looping, so the finally clause still
                        // disposes the client, and disconnect and IDLE start are skipped.
                        return;
                    }
                    catch (MailKit.Net.Imap.ImapProtocolException ipcerr)
                    {
                        FireLogEvent($"Protocol error while trying to sync folders: {ipcerr.Message}");
                        EmailMasterPage.LogEvent($"SyncImapAccountWorker: IMAP protocol error during folder sync: {ipcerr.Message}");

                        EmailMasterPage.LastOAuthError = $"IMAP Protocol Error During Folder Sync: {ipcerr.Message}";
                        if (ipcerr.InnerException != null)
                        {
                            EmailMasterPage.LastOAuthError += $"\n\nDetails: {ipcerr.InnerException.Message}";
                        }

                        return;
                    }
                    catch (MailKit.ServiceNotConnectedException notConnErr)
                    {
                        // A dropped connection or lost authentication during folder sync is logged
                        // only, with no error page and no re-auth prompt; the next sync attempt
                        // connects again.
                        FireLogEvent($"IMAP client not connected during folder sync: {notConnErr.Message}");
                        EmailMasterPage.LogEvent($"SyncImapAccountWorker: Client disconnected during folder sync (no popup): {notConnErr.Message}");
                        // Don't show popup - just silently stop this sync
                        return;
                    }
                    catch (MailKit.ServiceNotAuthenticatedException notAuthErr)
                    {
                        FireLogEvent($"IMAP client not authenticated during folder sync: {notAuthErr.Message}");
                        EmailMasterPage.LogEvent($"SyncImapAccountWorker: Client not authenticated during folder sync (no popup): {notAuthErr.Message}");
                        // Don't show popup - just silently stop this sync
                        return;
                    }
                    catch (Exception uerr)
                    {
                        FireLogEvent($"Error while trying to sync folders: {uerr.Message}");
                        EmailMasterPage.LogEvent($"SyncImapAccountWorker: General exception during folder sync: {uerr.Message}");

                        // Check if this is a connection-related error - don't show popup for these
                        if (uerr.Message.ToLower().Contains("not connected") ||
                            uerr.Message.ToLower().Contains("not authenticated") ||
                            uerr.Message.ToLower().Contains("connection") ||
                            uerr.Message.ToLower().Contains("disconnected"))
                        {
                            EmailMasterPage.LogEvent($"SyncImapAccountWorker: Connection error detected, skipping error popup");
                            return;
                        }

                        // For OAuth accounts, show error page
                        string errorDetails = uerr.Message;
                        if (uerr.InnerException != null)
                        {
                            errorDetails += $"\n\nDetails: {uerr.InnerException.Message}";
                        }
                        EmailMasterPage.LastOAuthError = $"Error During Folder Sync: {errorDetails}";
                        FireLogEvent("SyncImapAccountWorker: Dispatching error page navigation (non-blocking)");
                        // Use BeginInvoke for non-blocking UI update instead of Invoke
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                            EmailMasterPage.LogEvent($"SyncImapAccountWorker: Navigating to error page due to folder sync failure");
                            EmailMasterPage.ShowFolderSyncError(UserName, errorDetails);
                        }));
                        FireLogEvent($"SyncImapAccountWorker: AFTER BeginInvoke for error page");

                        return;
                    }

                    // Safety check: prevent infinite loops
                    if (SyncCycleCount >= 50)
                    {
                        FireLogEvent($"WARNING: Reached maximum sync cycles ({50}), stopping to prevent infinite loop");
                        DoItAgain = false;
                        IsUpToDate = false;
                    }

                    // If DoItAgain is set, we'll loop and sync again for folders with more messages
                    if (DoItAgain)
                    {
                        FireLogEvent($"=== CYCLE {SyncCycleCount} COMPLETE - Continuing with next cycle ===");
                        // Small delay between cycles so UI gets cycles to process folder removal
                        await Task.Delay(500);
                    }

                } while (DoItAgain);

                // This is the last thing that happens
                stopWatch.Stop();
                // LastSyncDuration uses the same minutes and seconds format as
                // CurrentSyncDuration, so the two read the same once sync ends.
                LastSyncDuration = string.Format("{0:D2}:{1:D2}", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds);
                CurrentSyncDuration = LastSyncDuration;
                FireLogEvent($"=== ALL SYNC CYCLES COMPLETE ({SyncCycleCount} session cycles, {TotalCyclesCompleted} total cumulative, {stopWatch.Elapsed.TotalSeconds:F1}s) ===");

                try
                {
                    if (client != null && client.IsConnected)
                    {
                        // Disconnect(true) sends LOGOUT before closing. If it throws, the return
                        // skips the completion stamp and IDLE start, but the finally clause still
                        // cleans up.
                        client.Disconnect(true);
                    }
                }
                catch (Exception oerr)
                {
                    FireLogEvent($"Error while trying to disconnect: {oerr.Message}");
                    return;
                }

                // Track when sync completes to prevent immediate refilling
                LastSuccessfulSyncStartTime = DateTime.Now;

                // Start IDLE for real-time inbox monitoring (only if not already idling)
                if (!IsIdling)
                {
                    FireLogEvent("Starting IDLE for real-time inbox monitoring...");
                    EmailMasterPage.LogEvent($"SyncImapAccountWorker: Starting IDLE for {UserName}...");
                    // The call is not awaited, so this worker goes on to its finally clause while
                    // IDLE starts.
                    StartIdleAsync(); // Fire and forget - runs in background
                }
            }
            catch (Exception ex)
            {
                FireLogEvent($"Exception in SyncImapAccountWorker: {ex.Message}");
            }
            finally
            {
                // CRITICAL: Clean up ImapClient to prevent memory leaks
                if (client != null)
                {
                    // Disconnect and Dispose are each wrapped in their own empty catch, so a
                    // failure in one does not stop the other or the flag resets below.
                    try
                    {
                        if (client.IsConnected)
                        {
                            client.Disconnect(true);
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        client.Dispose();
                    }
                    catch
                    {
                    }
                    client = null;
                }
                // Resetting isSyncing and syncStartedAt here covers every path inside the try,
                // including throttled, missing-credential and failed-login returns.
                isSyncing = false;
                syncStartedAt = DateTime.MinValue;

                // If an IDLE notification arrived mid-sync, re-sync now to catch new messages
                if (_pendingIdleSync)
                {
                    _pendingIdleSync = false;
                    FireLogEvent("SyncImapAccountWorker: Pending IDLE sync detected — starting fresh sync");
                    EmailMasterPage.LogEvent($"SyncImapAccountWorker: Re-syncing for pending IDLE notification ({UserName})");
                    SyncImapAccount(false);
                }
            }
        }
    }
}
