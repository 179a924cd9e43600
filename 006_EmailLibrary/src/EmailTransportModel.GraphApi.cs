using System;
using MailKit;
using MailKit.Search;
using MailKit.Net.Imap;
using MimeKit;
using System.Threading.Tasks;
using TelmeTo.ServiceReference;
using System.ComponentModel;
using System.Net.Http;
using EmailLibrary.Providers;
using TelmeTo;
using Microsoft.Web.WebView2.Core;
using System.Runtime.Remoting.Messaging;
using System.Windows;



namespace EmailLibrary
{
    /// <summary>
    /// EmailTransportModel is the main "controller" that coordinates the email application.
    /// It owns and manages:
    ///   - Mail provider connection
    ///   - Sync workflow for all folders
    ///   - UI folder view models
    /// </summary>
    public partial class EmailTransportModel : INotifyPropertyChanged
    {
        #region Graph API Message Download

        /// <summary>
        /// Downloads a message as MIME format to the specified file path.
        /// </summary>
        public async Task<bool> DownloadGraphMessageMimeAsync(string messageId, string filePath)
        {
            // Two attempts at most. The second disconnects first and clears the token refresh
            // time, so it reconnects with a newly fetched token.
            const int maxAttempts = 2;
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                FireLogEvent($"DownloadGraphMessageMime: Attempt {attempt}");
                if (attempt > 1)
                {
                    FireLogEvent("DownloadGraphMessageMime: Refreshing token and reconnecting...");
                    await DisconnectProviderAsync();
                    _tokenLastRefreshTime = DateTime.MinValue; // Force fresh token fetch
                }
                // Connects only when there is no provider or it is disconnected. A failed connect
                // uses up an attempt, so two failed connects end in the "All attempts failed"
                // result.
                if (_mailProvider == null || !_mailProvider.IsConnected)
                {
                    bool connected = await ConnectWithProviderAsync();
                    if (!connected)
                    {
                        FireLogEvent($"DownloadGraphMessageMime: Failed to connect (attempt {attempt})");
                        continue;
                    }
                }

                try
                {
                    // A provider other than Graph returns false at once without using the second
                    // attempt. The loop goes on only when the Graph download itself fails or
                    // throws.
                    if (_mailProvider is Providers.GraphMailProvider graphProvider)
                    {
                        FireLogEvent($"DownloadGraphMessageMime: Downloading message {messageId}...");
                        var downloadResult = await graphProvider.DownloadMimeContentAsync(messageId, filePath);
                        // A false result from the provider is retried like an exception. Both fall
                        // through to the reconnect path on the next attempt.
                        if (downloadResult)
                        {
                            FireLogEvent($"DownloadGraphMessageMime: Success - saved to {filePath}");
                            return true;
                        }
                        else
                        {
                            FireLogEvent($"DownloadGraphMessageMime: Failed to download message {messageId} (attempt {attempt})");
                            continue;
                        }
                    }
                    else
                    {
                        FireLogEvent("DownloadGraphMessageMime: Provider is not Graph API");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    FireLogEvent($"DownloadGraphMessageMime: Error (attempt {attempt}) - {ex.Message}");
                    continue;
                }
            }

            FireLogEvent("DownloadGraphMessageMime: All attempts failed");
            return false;
        }

        #endregion

        #region Graph API Methods

        /// <summary>
        /// True when the account uses the Microsoft Graph API
        /// </summary>
        public bool IsUsingGraphApi => Credentials?.ProviderType == "graph" || _mailProvider is EmailLibrary.Providers.GraphMailProvider;

        public void SwitchToGraphApi()
        {
            // Only accounts on this exact host can switch. For any other server, or with no
            // credentials, nothing is changed, saved or logged.
            if (Credentials != null && ServerDomain == "outlook.office365.com")
            {
                Credentials.ProviderType = "graph";
                // The new provider type is saved before the disconnect starts. The disconnect is
                // not awaited, so this method returns before it finishes.
                Credentials.Save();
                FireLogEvent("Switched to Microsoft Graph API");

                // Force reconnection to use Graph API
                _ = DisconnectProviderAsync();
            }
        }

        public void SwitchToImap()
        {
            // Uses the same host check as SwitchToGraphApi. "outlook" is the provider type value
            // used for IMAP access.
            if (Credentials != null && ServerDomain == "outlook.office365.com")
            {
                Credentials.ProviderType = "outlook";
                Credentials.Save();
                FireLogEvent("Switched to Outlook IMAP");

                // Force reconnection to use IMAP
                _ = DisconnectProviderAsync();
            }
        }

        private static readonly TimeSpan MaxSyncDuration = TimeSpan.FromMinutes(30);

        #endregion

        private void PersistRefreshedToken()
        {
            // A failed save is logged and not thrown, so callers carry on with the refreshed token
            // held only in memory.
            try
            {
                // Save the updated token to credentials immediately
                Credentials.Save();
                // Only the token length is logged, never the token text.
                FireLogEvent($"Refreshed token saved to credentials (length: {Token.Length})");
            }
            catch (Exception ex)
            {
                FireLogEvent($"Error saving refreshed token: {ex.Message}");
            }
        }

        /// <summary>
        /// Notifies UI of folder changes so the folder tree can update.
        /// </summary>
        private void NotifyFoldersChanged()
        {
            OnPropertyChanged(nameof(Folders));
        }

        /// <summary>
        /// Saves the first-sync-complete flag in the credentials.
        /// </summary>
        private void MarkFirstSyncComplete()
        {
            // Failures are logged and not thrown. If the save fails, the flag may exist only in
            // memory.
            try
            {
                // Save the updated flag to credentials
                Credentials.Save();
                FireLogEvent("First sync completed - flag saved");
                FireLogEvent("EmailTransportModel: FirstSyncComplete flag saved to disk");
            }
            catch (Exception ex)
            {
                FireLogEvent($"Error saving FirstSyncComplete flag: {ex.Message}");
                FireLogEvent($"EmailTransportModel: Error saving FirstSyncComplete flag: {ex.Message}");
            }
        }

        /// <summary>
        /// Saves the credentials, ignoring any error.
        /// </summary>
        private void SaveHistoryWatermarkIfPresent()
        {
            // Unlike the other save methods, a failure here is not logged.
            try { Credentials.Save(); } catch { /* best-effort */ }
        }


            /// <summary>
        /// Stops this account's work: the running sync is told to cancel and IDLE is stopped.
        /// </summary>
        public async Task CancelSync()
        {
            _syncCts?.Cancel();
            DoItAgain = false;
            _pendingIdleSync = false;
            await StopIdleAsync();
        }

        /// <summary>
        /// Counts the senders and recipients of newly synced messages in the contacts list (UI
        /// thread), then saves the list once for the whole batch.
        /// </summary>
        internal void UpdateContactsFromBatch(System.Collections.Generic.List<(MailboxAddress, SSPackageListItem)> batch)
        {
            var home = EmailMasterPage.HomePage;
            if (home?.ContactsManager == null) return;
            foreach (var (address, package) in batch)
                home.AddContactToQueue(address, package, null);
            home.ContactsManager.Flush();
        }

        /// <summary>Hands a batch of new senders to UpdateContactsFromBatch on the UI thread.</summary>
        internal void QueueContactsFromBatch(System.Collections.Generic.List<(MailboxAddress, SSPackageListItem)> batch)
        {
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() => UpdateContactsFromBatch(batch)));
        }

        /// <summary>Unread messages over all of this account's folders.</summary>
        public int UnviewedCount => System.Linq.Enumerable.Sum(Folders, f => f.UnviewedCount);

        /// <summary>Messages stored over all of this account's folders.</summary>
        public int Count => System.Linq.Enumerable.Sum(Folders, f => f.Count);

        /// <summary>True while the mail provider connection is up.</summary>
        public bool IsConnected => _mailProvider?.IsConnected ?? false;
    }
}
