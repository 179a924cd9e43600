using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using EmailLibrary.Providers;
using MimeKit;
using TelmeTo;

namespace EmailLibrary
{
    public partial class EmailTransportModel : INotifyPropertyChanged
    {
        #region Graph API Sync
        /// <summary>
        /// Syncs messages from Microsoft Graph API using delta sync for incremental updates.
        /// Creates FolderViewModels for each Graph API folder and updates PackageLists.
        /// </summary>
        private async Task SyncWithGraphApiAsync(Stopwatch sw, CancellationToken cancellationToken)
        {
            try
            {
                try
                {
                    EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Starting Graph API sync");
                    FireLogEvent("SyncWithGraphApiAsync: Starting Graph API sync");

                    bool connected = await ConnectWithProviderAsync();
                    if (!connected)
                    {
                        _tokenLastRefreshTime = DateTime.MinValue;
                        EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Failed to connect to Graph API (token refresh forced for next attempt)");
                        EmailMasterPage.LogProviderEvent("[Transport] SyncWithGraphApiAsync: FAILED to connect for " + UserName);
                        FireLogEvent("SyncWithGraphApiAsync: Failed to connect to Graph API");
                        LoginFailedReason = "Graph API connection failed for " + UserName + " — token refresh forced";
                        LoginFailed = true;
                        FireTransportEvent("login");
                        string provider = ServerDomain.Contains("outlook") ? "Microsoft" : "Google";
                        EmailMasterPage.MasterPage?.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var commandArgs = new Dictionary<string, string> { { "provider", provider }, { "email", UserName } };
                            EmailMasterPage.MasterPage.MailCommand("oauth_needs_reauth", commandArgs);
                        }));
                        return;
                    }

                    EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Connected to Graph API successfully");
                    FireTransportEvent("login_success");

                    IReadOnlyList<MailFolder> folders;
                    bool folderCountsFresh = false;
                    bool folderListExpired = DateTime.Now - _folderListLastRefreshTime > FolderListRefreshInterval;
                    if (_cachedFolderList != null && !folderListExpired)
                    {
                        folders = _cachedFolderList;
                        EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Using cached folder list ({0} folders)", folders.Count));
                        FireLogEvent(string.Format("SyncWithGraphApiAsync: Using cached folder list ({0} folders)", folders.Count));
                    }
                    else
                    {
                        // The folder list is refreshed at most once per FolderListRefreshInterval;
                        // between refreshes the cached list is reused, so server-side counts on
                        // each MailFolder may lag by up to that interval.
                        folders = await _mailProvider.ListFoldersAsync(cancellationToken);
                        folderCountsFresh = true;
                        _cachedFolderList = folders;
                        _folderListLastRefreshTime = DateTime.Now;
                        EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Fetched {0} folders from Graph API (cache refreshed)", folders.Count));
                        FireLogEvent(string.Format("SyncWithGraphApiAsync: Fetched {0} folders from server", folders.Count));
                    }

                    string existingFolders = string.Join(", ", Folders.Select(f => "'" + f.Name + "'"));
                    EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Existing folders in collection ({0}): {1}", Folders.Count, existingFolders));

                    bool inboxProcessed = false;
                    // Ordering by the Inbox test puts the Inbox first (true sorts before false in
                    // descending order), so the most-watched folder is synced before any pacing
                    // delays or throttling pauses.
                    foreach (var graphFolder in folders.OrderByDescending(f => f.FolderType == MailFolderType.Inbox))
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Folders whose name starts with "[" or contains "deleted" or "sync
                        // issues" (case-insensitive) are never synced or added to Folders.
                        if (graphFolder.Name.StartsWith("[") || graphFolder.Name.ToLower().Contains("deleted") || graphFolder.Name.ToLower().Contains("sync issues"))
                            continue;

                        // Every folder after the Inbox waits an extra 100 ms on top of the
                        // per-folder wait at the end of the loop, spreading requests to reduce
                        // throttling.
                        if (inboxProcessed && graphFolder.FolderType != MailFolderType.Inbox)
                            await Task.Delay(100, cancellationToken);

                        if (graphFolder.FolderType == MailFolderType.Inbox)
                            inboxProcessed = true;

                        EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Processing folder '" + graphFolder.Name + "'");
                        FireLogEvent("SyncWithGraphApiAsync: Processing folder " + graphFolder.Name);

                        EmailFolderViewModel folderViewModel;
                        // The sync cache is checked before Folders because Folders is only updated
                        // later on the dispatcher; without it a folder created in an earlier pass,
                        // but not yet added to the UI collection, would be created twice.
                        if (!_syncFolderCache.TryGetValue(graphFolder.Name, out folderViewModel))
                            folderViewModel = EmailMasterPage.MasterPage.Dispatcher.Invoke(() => Folders.FirstOrDefault(f => f.Name == graphFolder.Name));

                        if (folderViewModel == null)
                        {
                            EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Creating NEW folder: '{0}' ({1} messages, {2} unread)", graphFolder.Name, graphFolder.TotalCount, graphFolder.UnreadCount));
                            FireLogEvent(string.Format("SyncWithGraphApiAsync: Creating folder: {0} ({1} messages, {2} unread)", graphFolder.Name, graphFolder.TotalCount, graphFolder.UnreadCount));
                            folderViewModel = new EmailFolderViewModel(this, graphFolder);
                            folderViewModel.LogEvent += EmailFolderViewModel_OnLogEvent;
                            folderViewModel.PackageUpdated += EmailFolderViewModel_PackageUpdateEvent;
                            folderViewModel.PropertyChanged += EmailFolderViewModel_PropertyChanged;
                            folderViewModel.AccountFolderPath = FolderPath;
                            _syncFolderCache[graphFolder.Name] = folderViewModel;
                            var vm = folderViewModel;
                            string name = graphFolder.Name;
                            // Folders is bound to the UI, so the add runs on the dispatcher. The
                            // name check inside the callback stops a duplicate when two queued
                            // adds for the same name run back to back.
                            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                            {
                                if (!Folders.Any(f => f.Name == name))
                                    Folders.Add(vm);
                            }), DispatcherPriority.Background);
                        }
                        else
                        {
                            EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Reusing folder: '" + folderViewModel.Name + "'");
                            // A folder found in Folders but not in the cache is recorded now, so
                            // later cycles resolve it without a linear search.
                            if (!_syncFolderCache.ContainsKey(graphFolder.Name))
                                _syncFolderCache[graphFolder.Name] = folderViewModel;
                            folderViewModel.UpdateGraphFolderCounts(graphFolder.TotalCount, graphFolder.UnreadCount);
                            if (string.IsNullOrEmpty(folderViewModel.AccountFolderPath))
                                folderViewModel.AccountFolderPath = FolderPath;
                        }

                        // IsSyncing guards against a second overlapping sync of the same
                        // folder. The check sits outside the try, so skipping does not run the
                        // finally below and does not clear the first sync's flag.
                        if (folderViewModel.IsSyncing)
                        {
                            EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Skipping '" + graphFolder.Name + "' - already syncing");
                            continue;
                        }

                        try
                        {
                            folderViewModel.IsSyncing = true;
                            folderViewModel.Syncing = true;

                            // A MaxMessagesPerFolder of zero or less falls back to 500.
                            int maxMessages = MaxMessagesPerFolder > 0 ? MaxMessagesPerFolder : 500;
                            string deltaLink = folderViewModel.DeltaLink;
                            // A missing delta link means no baseline exists on the server side, so
                            // the delta call returns the folder's full contents up to maxMessages.
                            bool isInitialSync = string.IsNullOrEmpty(deltaLink);

                            // On an initial sync the local cache is loaded before the delta call,
                            // so messages already on disk are matched by ID and counted as updates
                            // instead of being duplicated.
                            if (isInitialSync && folderViewModel.PackageList == null)
                            {
                                folderViewModel.LoadPackageList(FolderPath, false);
                                if (folderViewModel.PackageList == null)
                                {
                                    folderViewModel.PackageList = new SSPackageList();
                                    folderViewModel.PackageList.LocalStoragePath = folderViewModel.FolderPath;
                                }
                                int loadedCount = folderViewModel.PackageList?.PackageListItems?.Count ?? 0;
                                if (loadedCount > 0)
                                    EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Loaded {0} cached messages for '{1}'", loadedCount, graphFolder.Name));

                                int cachedCount = folderViewModel.PackageList?.PackageListItems?.Count ?? 0;
                                int expectedCount = Math.Min(maxMessages, graphFolder.TotalCount);
                                // Worked example: with maxMessages 500 and a server TotalCount of
                                // 1200, expectedCount is 500, and fewer than 250 cached items is
                                // logged as depleted. This only logs; the supplemental fetch below
                                // does the refill.
                                if (cachedCount < expectedCount / 2 && graphFolder.TotalCount > 0)
                                    EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Cache severely depleted for '{0}' ({1} vs {2} expected)", graphFolder.Name, cachedCount, expectedCount));
                            }

                            if (isInitialSync)
                                EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Starting INITIAL delta sync for '{0}' (max={1})...", graphFolder.Name, maxMessages));
                            else
                                EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Starting INCREMENTAL delta sync for '" + graphFolder.Name + "'...");

                            // Delta and paged fetches exist only on GraphMailProvider. For any
                            // other provider the folder is skipped, and the finally still clears
                            // the syncing flags.
                            var graphProvider = _mailProvider as GraphMailProvider;
                            if (graphProvider == null)
                            {
                                EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Provider is not GraphMailProvider, skipping delta sync for " + graphFolder.Name);
                                continue;
                            }

                            DeltaSyncResult deltaResult = await graphProvider.FetchMessagesDeltaAsync(graphFolder.Name, deltaLink, maxMessages, cancellationToken);

                            int newCount = 0;
                            int updatedCount = 0;
                            int deletedCount = 0;
                            bool hasChanges = deltaResult.ChangedMessages.Count > 0 || deltaResult.DeletedMessageIds.Count > 0;
                            bool cacheLoaded = false;

                            // For incremental syncs the cache may not be in memory yet. Loading it
                            // with items counts as a package change, so the view refreshes even
                            // when the delta is empty.
                            if (folderViewModel.PackageList == null)
                            {
                                if (hasChanges)
                                    EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Loading cache for '{0}' — {1} changed, {2} deleted", graphFolder.Name, deltaResult.ChangedMessages.Count, deltaResult.DeletedMessageIds.Count));

                                folderViewModel.LoadPackageList(FolderPath, false);
                                if (folderViewModel.PackageList == null)
                                {
                                    folderViewModel.PackageList = new SSPackageList();
                                    folderViewModel.PackageList.LocalStoragePath = folderViewModel.FolderPath;
                                }
                                int loadedCount = folderViewModel.PackageList?.PackageListItems?.Count ?? 0;
                                if (loadedCount > 0)
                                {
                                    EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Loaded {0} cached messages for '{1}'", loadedCount, graphFolder.Name));
                                    cacheLoaded = true;
                                }
                            }

                            var contactBatch = new List<(MailboxAddress, SSPackageListItem)>();
                            if (hasChanges)
                                folderViewModel.PackageList?.EnsurePackageIndex();

                            var newPackages = new List<SSPackageListItem>();
                            foreach (var message in deltaResult.ChangedMessages)
                            {
                                if (string.IsNullOrEmpty(message.Id))
                                {
                                    FireLogEvent("Graph delta: Skipping message with null/empty ID, Subject='" + message.Subject + "'");
                                    continue;
                                }

                                var existing = folderViewModel.PackageList?.GetPackageById(message.Id);
                                // For a cached message only the mutable state is refreshed. An
                                // empty subject in the delta is treated as "not sent" and does not
                                // overwrite the stored subject.
                                if (existing != null)
                                {
                                    existing.EmailViewed = message.IsRead;
                                    existing.EmailFlag = message.IsFlagged;
                                    existing.EmailHasAttachments = message.HasAttachments;
                                    if (!string.IsNullOrEmpty(message.Subject))
                                        existing.Subject = message.Subject;
                                    existing.LastUpdate = DateTime.Now;
                                    if (string.IsNullOrEmpty(existing.FolderName))
                                        existing.FolderName = folderViewModel.Name;
                                    updatedCount++;
                                    continue;
                                }

                                // A delta entry for an uncached message with no sender, subject or
                                // date carries only changed properties. Storing it would create a
                                // blank header, so it is dropped.
                                if (message.From == null && string.IsNullOrEmpty(message.Subject) && !message.ReceivedDate.HasValue)
                                {
                                    // The ID is cut to at most 30 characters for the log only.
                                    FireLogEvent("Graph delta: Skipping partial update (no subject/from/date) for uncached message ID=" + message.Id?.Substring(0, Math.Min(30, message.Id?.Length ?? 0)) + "...");
                                    continue;
                                }

                                string safeId = SSPackageListItem.SanitizeGraphIdForPath(message.Id);
                                var package = new SSPackageListItem
                                {
                                    ID = message.Id,
                                    FolderName = folderViewModel.Name,
                                    Subject = message.Subject ?? "(No Subject)",
                                    OwnerName = message.From?.DisplayName ?? message.From?.Email,
                                    OwnerEmail = message.From?.Email,
                                    ReplyToEmail = message.ReplyTo?.Email,
                                    ReplyToName = message.ReplyTo?.DisplayName,
                                    DateCreated = message.ReceivedDate.HasValue ? message.ReceivedDate.Value.LocalDateTime : DateTime.Now,
                                    EmailViewed = message.IsRead,
                                    EmailFlag = message.IsFlagged,
                                    EmailHasAttachments = message.HasAttachments,
                                    LastUpdate = DateTime.Now,
                                    EmailStoragePath = Path.Combine(folderViewModel.FolderPath ?? "", safeId),
                                    IsStoragePathComplete = true
                                };
                                newPackages.Add(package);
                                newCount++;

                                // Contact harvesting is best-effort. Any failure, such as a
                                // MailboxAddress rejecting an address, is swallowed so it cannot
                                // lose the package that was already added.
                                try
                                {
                                    if (!string.IsNullOrEmpty(message.From?.Email))
                                        contactBatch.Add((new MailboxAddress(message.From.DisplayName ?? message.From.Email, message.From.Email), package));

                                    // Only the first three To recipients are harvested per
                                    // message, which limits contact growth from large distribution
                                    // mails.
                                    foreach (var recipient in message.To.Take(3))
                                    {
                                        if (!string.IsNullOrEmpty(recipient.Email))
                                            contactBatch.Add((new MailboxAddress(recipient.DisplayName ?? recipient.Email, recipient.Email), package));
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }

                            if (newPackages.Count > 0)
                            {
                                FireLogEvent(string.Format("SyncWithGraphApiAsync: Batch-adding {0} new packages for '{1}'", newPackages.Count, graphFolder.Name));
                                folderViewModel.PackageList.AddNewPackagesBatch(newPackages);
                            }

                            if (contactBatch.Count > 0 && Application.Current?.Dispatcher != null)
                            {
                                // Contact updates are deferred to the dispatcher at background
                                // priority, so they do not delay the sync loop and they touch
                                // UI-bound contact data on its own thread.
                                var batchToProcess = contactBatch;
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UpdateContactsFromBatch(batchToProcess);
                                }), DispatcherPriority.Background);
                            }

                            foreach (string deletedId in deltaResult.DeletedMessageIds)
                            {
                                // Deletions use a linear search over the list, so removals cost
                                // O(n) each. A deleted ID that is not cached locally is ignored.
                                var deleted = folderViewModel.PackageList?.PackageListItems?.FirstOrDefault(p => p.ID == deletedId);
                                if (deleted != null)
                                {
                                    folderViewModel.PackageList.PackageListItems.Remove(deleted);
                                    deletedCount++;
                                }
                            }

                            // The new delta link is saved only when the server returned one. On an
                            // initial sync it is kept even when few messages arrived, because the
                            // supplemental fetch below fills the gap without restarting the delta.
                            if (!string.IsNullOrEmpty(deltaResult.DeltaLink))
                            {
                                folderViewModel.DeltaLink = deltaResult.DeltaLink;
                                int savedCount = folderViewModel.PackageList?.PackageListItems?.Count ?? 0;
                                int expectedCount = Math.Min(maxMessages, graphFolder.TotalCount);
                                // The low-count warning is limited to folders with more than 100
                                // messages, which keeps small folders from being reported.
                                if (isInitialSync && savedCount < expectedCount / 2 && graphFolder.TotalCount > 100)
                                    EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Saved deltaLink for '{0}' despite low count ({1} vs {2} expected) — supplemental fetch will backfill.", graphFolder.Name, savedCount, expectedCount));
                            }

                            if (isInitialSync)
                                EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Initial sync complete for '{0}' - {1} messages loaded (total local: {2})", graphFolder.Name, newCount, folderViewModel.PackageList?.PackageListItems?.Count ?? 0));
                            else
                                EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Delta sync complete for '{0}' - {1} new, {2} updated, {3} deleted", graphFolder.Name, newCount, updatedCount, deletedCount));

                            FireLogEvent(string.Format("SyncWithGraphApiAsync: {0} - {1} new, {2} updated, {3} deleted", graphFolder.Name, newCount, updatedCount, deletedCount));

                            int localCount = folderViewModel.PackageList?.PackageListItems?.Count ?? 0;
                            int targetCount = Math.Min(maxMessages, graphFolder.TotalCount);
                            // The backfill target is the smaller of maxMessages and the server's
                            // total. Worked example: 500 cap, 320 on the server and 200 local
                            // gives needed = 120.
                            if (localCount < targetCount && graphProvider != null)
                            {
                                int needed = targetCount - localCount;
                                string fetchMode = isInitialSync ? "initial" : "backfill";
                                EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Supplemental fetch ({0}) for '{1}' — have {2}, need {3}, fetching {4} via messages endpoint", fetchMode, graphFolder.Name, localCount, targetCount, needed));

                                try
                                {
                                    int skip = 0;
                                    int processed = 0;
                                    int added = 0;
                                    folderViewModel.PackageList?.EnsurePackageIndex();

                                    while (processed < needed)
                                    {
                                        // The page size is capped at 50 and shrinks for the last
                                        // page. With needed = 120, the pages are 50, 50 and 20.
                                        int pageSize = Math.Min(50, needed - processed);
                                        var page = await graphProvider.FetchMessagesAsync(graphFolder.Name, pageSize, skip, cancellationToken);
                                        if (page == null || page.Count == 0)
                                            break;

                                        var pagePackages = new List<SSPackageListItem>();
                                        foreach (var pageMessage in page)
                                        {
                                            if (string.IsNullOrEmpty(pageMessage.Id))
                                                continue;

                                            // Messages that are already cached count toward
                                            // processed but not added, so the loop ends even when
                                            // the server returns mostly known messages.
                                            if (folderViewModel.PackageList?.GetPackageById(pageMessage.Id) != null)
                                            {
                                                processed++;
                                                continue;
                                            }

                                            string pageSafeId = SSPackageListItem.SanitizeGraphIdForPath(pageMessage.Id);
                                            pagePackages.Add(new SSPackageListItem
                                            {
                                                ID = pageMessage.Id,
                                                FolderName = folderViewModel.Name,
                                                Subject = pageMessage.Subject ?? "(No Subject)",
                                                OwnerName = pageMessage.From?.DisplayName ?? pageMessage.From?.Email,
                                                OwnerEmail = pageMessage.From?.Email,
                                                ReplyToEmail = pageMessage.ReplyTo?.Email,
                                                ReplyToName = pageMessage.ReplyTo?.DisplayName,
                                                DateCreated = pageMessage.ReceivedDate.HasValue ? pageMessage.ReceivedDate.Value.LocalDateTime : DateTime.Now,
                                                EmailViewed = pageMessage.IsRead,
                                                EmailFlag = pageMessage.IsFlagged,
                                                LastUpdate = DateTime.Now,
                                                EmailStoragePath = Path.Combine(folderViewModel.FolderPath ?? "", pageSafeId),
                                                IsStoragePathComplete = true
                                            });
                                            processed++;
                                            added++;
                                        }

                                        // Skip advances by the raw page size, including skipped
                                        // empty-ID entries, so the offset stays aligned with the
                                        // server's paging.
                                        skip += page.Count;
                                        if (pagePackages.Count > 0)
                                        {
                                            folderViewModel.PackageList.AddNewPackagesBatch(pagePackages);
                                            newCount += pagePackages.Count;
                                        }

                                        // A short page means the server has no more messages,
                                        // which ends the loop even if fewer than needed were
                                        // processed.
                                        if (page.Count < pageSize)
                                            break;
                                    }

                                    EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Supplemental fetch for '{0}' complete — {1} new messages added", graphFolder.Name, added));
                                }
                                catch (Exception supplementalEx)
                                {
                                    EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Supplemental fetch error for '" + graphFolder.Name + "': " + supplementalEx.Message);
                                }
                            }

                            // The cache is written to disk only when something changed, which
                            // avoids rewriting large XML files on idle cycles.
                            if (newCount > 0 || updatedCount > 0 || deletedCount > 0)
                            {
                                try
                                {
                                    folderViewModel.PackageList?.SaveToXML();
                                    EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Saved {0} messages to cache for '{1}'", folderViewModel.PackageList?.PackageListItems?.Count ?? 0, graphFolder.Name));
                                }
                                catch (Exception saveEx)
                                {
                                    EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Error saving cache for '" + graphFolder.Name + "': " + saveEx.Message);
                                }
                            }

                            if (folderViewModel.IsGraphFolder && folderViewModel.PackageList != null)
                            {
                                var emailItems = folderViewModel.PackageList.GetEmailItems();
                                if (emailItems != null)
                                {
                                    int localUnread = emailItems.Count(p => !p.EmailViewed);
                                    int totalCount = folderViewModel.PackageList.PackageListItems.Count;
                                    int serverUnread = graphFolder.UnreadCount;
                                    // The local unread count is corrected only when the folder
                                    // counts were just fetched, the cycle changed nothing and the
                                    // server reports fewer unread. Only a
                                    // server count of zero marks local items read, because the
                                    // server does not say which items were read otherwise.
                                    if (folderCountsFresh && newCount == 0 && updatedCount == 0 && deletedCount == 0 && serverUnread < localUnread)
                                    {
                                        if (serverUnread == 0)
                                        {
                                            foreach (var item in emailItems.Where(p => !p.EmailViewed))
                                                item.EmailViewed = true;

                                            try
                                            {
                                                folderViewModel.PackageList.SaveToXML();
                                            }
                                            catch (Exception persistEx)
                                            {
                                                EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Error persisting reconciled read-state for '" + graphFolder.Name + "': " + persistEx.Message);
                                            }
                                        }
                                        EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Reconciled stale unread for '{0}' — local {1} -> server {2}", graphFolder.Name, localUnread, serverUnread));
                                        // The displayed unread count follows the server even when
                                        // it is non-zero, while the local items keep their read
                                        // flags.
                                        localUnread = serverUnread;
                                    }
                                    folderViewModel.UpdateGraphFolderCounts(totalCount, localUnread);
                                }
                            }

                            // The non-short-circuit | is used, and the result matches ||, since
                            // both sides are plain bools.
                            bool packagesChanged = (newCount > 0 || deletedCount > 0) | cacheLoaded;
                            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                            {
                                folderViewModel.OnSyncCompleted(packagesChanged);
                            }), DispatcherPriority.Background);
                        }
                        catch (Exception folderEx)
                        {
                            EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Error fetching messages from " + graphFolder.Name + ": " + folderEx.Message);
                            FireLogEvent("SyncWithGraphApiAsync: Error fetching messages from " + graphFolder.Name + ": " + folderEx.Message);

                            // Errors are classified by message text. A 429 sets a process-wide 30
                            // s throttle and also waits 30 s here before moving on.
                            if (folderEx.Message.Contains("429") || folderEx.Message.Contains("Too Many Requests"))
                            {
                                GraphMailProvider.SetGlobalThrottle(TimeSpan.FromSeconds(30));
                                EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Rate limited (429), pausing sync for 30 seconds");
                                await Task.Delay(30000, cancellationToken);
                            }
                            else if (folderEx.Message.Contains("504") || folderEx.Message.Contains("Gateway Timeout"))
                            {
                                EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Gateway timeout (504), pausing 5 seconds before next folder");
                                await Task.Delay(5000, cancellationToken);
                            }
                            else if (folderEx.Message.Contains("410") || folderEx.Message.Contains("Gone"))
                            {
                                EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Delta link expired for '" + graphFolder.Name + "', clearing for full resync next cycle");
                                // Clearing the delta link makes the next cycle run an initial sync
                                // for this folder, which reloads the cache and re-fetches up to
                                // maxMessages.
                                folderViewModel.DeltaLink = null;
                            }
                            else if (folderEx.Message.Contains("Not connected"))
                            {
                                EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Provider not connected, aborting remaining folders");
                                FireLogEvent("SyncWithGraphApiAsync: Provider not connected, aborting sync");
                                // A lost connection stops the whole loop. Sync statistics below
                                // still run and mark the account up to date.
                                break;
                            }
                        }
                        finally
                        {
                            folderViewModel.IsSyncing = false;
                            folderViewModel.Syncing = false;
                        }

                        // The global throttle wait, which other syncs may also set, replaces the
                        // normal 200 ms gap between folders.
                        TimeSpan throttleWait = GraphMailProvider.GetThrottleWaitTime();
                        if (throttleWait > TimeSpan.Zero)
                        {
                            EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Waiting {0:F1}s for rate limit cooldown", throttleWait.TotalSeconds));
                            await Task.Delay((int)throttleWait.TotalMilliseconds, cancellationToken);
                        }
                        else
                        {
                            await Task.Delay(200, cancellationToken);
                        }
                    }

                    sw.Stop();
                    EmailMasterPage.LogEvent(string.Format("SyncWithGraphApiAsync: Completed in {0}ms", sw.ElapsedMilliseconds));
                    FireLogEvent(string.Format("SyncWithGraphApiAsync: Completed in {0}ms", sw.ElapsedMilliseconds));
                    // The successful start time only advances after the loop, so a cancel or
                    // exception leaves the previous successful time unchanged.
                    LastSuccessfulSyncStartTime = LastSyncStartTime;
                    SyncCycleCount++;
                    TotalCyclesCompleted++;
                    IsUpToDate = true;
                    FireTransportEvent("synced");

                    if (!IsIdling)
                    {
                        FireLogEvent("SyncWithGraphApiAsync: Starting IDLE for real-time inbox notifications...");
                        EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Starting IDLE for " + UserName + "...");
                        // This call is fire-and-forget: the sync does not await the idle listener,
                        // so it keeps running after this method returns.
                        StartIdleAsync();
                    }
                    else
                    {
                        EmailMasterPage.LogEvent("SyncWithGraphApiAsync: IDLE already running for " + UserName);
                    }
                }
                catch (OperationCanceledException)
                {
                    EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Cancelled");
                    FireLogEvent("SyncWithGraphApiAsync: Cancelled");
                }
                catch (Exception ex)
                {
                    EmailMasterPage.LogEvent("SyncWithGraphApiAsync: Error - " + ex.Message + "\n" + ex.StackTrace);
                    FireLogEvent("SyncWithGraphApiAsync: Error - " + ex.Message);
                    FireTransportEvent("sync_error");
                }
            }
            finally
            {
                // These steps run on every exit, including early returns and cancellation, so the
                // next sync can start. The token source is disposed here, which means this method
                // owns _syncCts.
                isSyncing = false;
                syncStartedAt = DateTime.MinValue;
                if (sw.IsRunning)
                    sw.Stop();
                CurrentSyncDuration = string.Format("{0:D2}:{1:D2}", sw.Elapsed.Minutes, sw.Elapsed.Seconds);
                _syncCts?.Dispose();
                _syncCts = null;
                // The large-object heap is compacted once after each cycle, freeing the large
                // lists and XML buffers built during sync.
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect(2, GCCollectionMode.Optimized);
            }
        }
        #endregion
    }
}
