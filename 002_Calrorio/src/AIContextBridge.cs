/*
 * Reads email data already loaded into the app's account pages and returns it as summaries, folder
 * counts, message bodies or a prepared text block for AI requests. HandleRequestAsync maps an
 * action name and a loosely typed parameter dictionary onto the query methods, while
 * BuildContextForQuery combines the same methods according to a ContextHint. Each query walks the
 * accounts from EmailMasterPage.AccountsPage, reads each account's view model on its page's UI
 * thread, and then scans every folder's PackageListItems, skipping any level that is null.
 * Exceptions are swallowed, so callers get empty lists, empty strings or null instead of errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EmailLibrary;
using MimeKit;
using TelmeTo;
using TelmeTo.ServiceReference;

namespace Calrorio
{
    /// <summary>
    /// A single email result from app data.
    /// </summary>
    public class EmailSummary
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public string From { get; set; }
        public string FromName { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// Alias for DateCreated: both properties read and write the same value, and ToSummary
        /// fills it through Date.
        /// </summary>
        public DateTime Date
        {
            get => DateCreated;
            set => DateCreated = value;
        }
        public bool IsRead { get; set; }
        public string Account { get; set; }
        public string Folder { get; set; }
    }

    /// <summary>
    /// A folder summary from app data.
    /// </summary>
    public class FolderSummary
    {
        public string Account { get; set; }
        public string Name { get; set; }
        public int MessageCount { get; set; }
        public int UnreadCount { get; set; }
    }

    /// <summary>
    /// Main AI context bridge. Handles AI_Request messages and returns app data.
    /// </summary>
    public class AIContextBridge
    {
        /// <summary>
        /// Caps: searches return at most 20 items, recent and unread lists at most 50, and bodies
        /// are cut after 10000 characters.
        /// </summary>
        private const int MaxSearchResults = 20;
        private const int MaxRecentEmails = 50;
        private const int MaxBodyChars = 10000;

        /// <summary>
        /// Main entry point. Handles all AI_Request actions.
        /// </summary>
        public async Task<object> HandleRequestAsync(string action, Dictionary<string, object> param)
        {
            // A missing or non-numeric "limit" falls back to 20 through GetInt. Only getEmailBody
            // is awaited; the other actions run synchronously on the caller's thread. sendToAI and
            // unknown actions return a message in an AIResult<string> rather than throwing.
            switch (action)
            {
                case "searchEmails":
                    return SearchEmails(GetString(param, "query"), GetInt(param, "limit", MaxSearchResults));
                case "getRecentEmails":
                    return GetRecentEmails(GetInt(param, "limit", MaxSearchResults), GetString(param, "folder"));
                case "getUnreadEmails":
                    return GetUnreadEmails(GetInt(param, "limit", MaxSearchResults));
                case "getEmailFolders":
                    return GetEmailFolders();
                case "getEmailBody":
                    return await GetEmailBodyAsync(GetString(param, "id"), GetString(param, "folder"));
                case "sendToAI":
                    return new AIResult<string>("sendToAI is handled by the stream handler");
                default:
                    return new AIResult<string>("Unknown action: " + action);
            }
        }

        /// <summary>
        /// Search emails across all accounts and folders.
        /// </summary>
        public List<EmailSummary> SearchEmails(string query, int limit = MaxSearchResults)
        {
            var results = new List<EmailSummary>();
            if (string.IsNullOrWhiteSpace(query)) return results;

            // A larger requested limit is lowered to 20. A limit of zero or less makes every Take
            // below empty, so nothing is returned.
            limit = Math.Min(limit, MaxSearchResults);

            try
            {
                var accounts = GetAccounts();
                if (accounts == null) return results;

                foreach (var account in accounts)
                {
                    var acctPage = EmailMasterPage.AccountsPage.GetAccountPage(account);
                    if (acctPage == null) continue;

                    var acctModel = GetAccountViewModel(acctPage);
                    if (acctModel?.Folders == null) continue;

                    foreach (var folder in acctModel.Folders)
                    {
                        if (folder?.PackageList == null) continue;

                        // Matches are sorted newest first only within each folder, and only the
                        // remaining capacity is taken. Results are therefore grouped by account
                        // and folder in enumeration order, not sorted globally: with a limit of 20
                        // and 25 matches in the first folder, that folder's 20 newest fill the
                        // list and later folders are never read.
                        var items = folder.PackageList.PackageListItems?
                            .Where(p => MatchesQuery(p, query))
                            .OrderByDescending(p => p.DateCreated)
                            .Take(limit - results.Count);

                        if (items != null)
                        {
                            foreach (var item in items)
                            {
                                results.Add(ToSummary(item, account.Email, folder.Name));
                                // Stops as soon as the list is full and leaves the remaining
                                // folders and accounts unvisited.
                                if (results.Count >= limit) return results;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Data not loaded or inaccessible
            }

            // results is declared outside the try block, so an exception partway through returns
            // the matches gathered up to that point.
            return results;
        }

        /// <summary>
        /// Get most recent emails across all accounts.
        /// </summary>
        public List<EmailSummary> GetRecentEmails(int limit = MaxSearchResults, string folderFilter = null)
        {
            var results = new List<EmailSummary>();
            // The default of 20 comes from MaxSearchResults, but an explicit limit may go up to
            // 50.
            limit = Math.Min(limit, MaxRecentEmails);

            try
            {
                // Every candidate from every account is gathered before sorting, so the output
                // holds the newest items across all folders.
                var all = new List<(SSPackageListItem item, string account, string folder)>();
                var accounts = GetAccounts();
                if (accounts == null) return results;

                foreach (var account in accounts)
                {
                    var acctPage = EmailMasterPage.AccountsPage.GetAccountPage(account);
                    if (acctPage == null) continue;

                    var acctModel = GetAccountViewModel(acctPage);
                    if (acctModel?.Folders == null) continue;

                    foreach (var folder in acctModel.Folders)
                    {
                        if (folder?.PackageList?.PackageListItems == null) continue;
                        // The folder filter is a case-insensitive substring test, so "in" keeps
                        // "Inbox" and any other folder whose name contains "in".
                        if (!string.IsNullOrEmpty(folderFilter) &&
                            !folder.Name.ToLower().Contains(folderFilter.ToLower()))
                            continue;

                        foreach (var item in folder.PackageList.PackageListItems)
                        {
                            // Items with no subject are left out here and in GetUnreadEmails.
                            if (string.IsNullOrEmpty(item.Subject)) continue;
                            all.Add((item, account.Email, folder.Name));
                        }
                    }
                }

                // Sort by date descending
                foreach (var (item, account, folder) in all.OrderByDescending(x => x.item.DateCreated).Take(limit))
                {
                    results.Add(ToSummary(item, account, folder));
                }
            }
            catch (Exception)
            {
                // Data not loaded
            }

            // Summaries are built only after all items are collected, so an exception while
            // collecting returns an empty list.
            return results;
        }

        /// <summary>
        /// Get all unread emails.
        /// </summary>
        public List<EmailSummary> GetUnreadEmails(int limit = MaxSearchResults)
        {
            var results = new List<EmailSummary>();
            // Same 50-item cap as GetRecentEmails. No folder filter is applied.
            limit = Math.Min(limit, MaxRecentEmails);

            try
            {
                var all = new List<(SSPackageListItem item, string account, string folder)>();
                var accounts = GetAccounts();
                if (accounts == null) return results;

                foreach (var account in accounts)
                {
                    var acctPage = EmailMasterPage.AccountsPage.GetAccountPage(account);
                    if (acctPage == null) continue;

                    var acctModel = GetAccountViewModel(acctPage);
                    if (acctModel?.Folders == null) continue;

                    foreach (var folder in acctModel.Folders)
                    {
                        if (folder?.PackageList?.PackageListItems == null) continue;

                        foreach (var item in folder.PackageList.PackageListItems)
                        {
                            // An item counts as unread when EmailViewed is false.
                            if (item.EmailViewed) continue;
                            if (string.IsNullOrEmpty(item.Subject)) continue;
                            all.Add((item, account.Email, folder.Name));
                        }
                    }
                }

                foreach (var (item, account, folder) in all.OrderByDescending(x => x.item.DateCreated).Take(limit))
                {
                    results.Add(ToSummary(item, account, folder));
                }
            }
            catch (Exception)
            {
                // Data not loaded
            }

            return results;
        }

        /// <summary>
        /// Get list of all email folders.
        /// </summary>
        public List<FolderSummary> GetEmailFolders()
        {
            var results = new List<FolderSummary>();

            try
            {
                var accounts = GetAccounts();
                if (accounts == null) return results;

                foreach (var account in accounts)
                {
                    var acctPage = EmailMasterPage.AccountsPage.GetAccountPage(account);
                    if (acctPage == null) continue;

                    var acctModel = GetAccountViewModel(acctPage);
                    if (acctModel?.Folders == null) continue;

                    foreach (var folder in acctModel.Folders)
                    {
                        // Adds one entry per folder, including folders with no package list; for
                        // those both counts are 0. UnreadCount counts the items whose EmailViewed
                        // is false.
                        results.Add(new FolderSummary
                        {
                            Account = account.Email,
                            Name = folder.Name,
                            MessageCount = folder.PackageList?.PackageListItems?.Count ?? 0,
                            UnreadCount = folder.PackageList?.PackageListItems?.Count(p => !p.EmailViewed) ?? 0
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Data not loaded
            }

            return results;
        }

        /// <summary>
        /// Get full email body by file ID.
        /// </summary>
        public async Task<string> GetEmailBodyAsync(string id, string folderName)
        {
            // An empty string means either a missing id or no body found, so callers cannot tell
            // the two apart.
            if (string.IsNullOrEmpty(id)) return "";

            try
            {
                var accounts = GetAccounts();
                if (accounts == null) return "";

                foreach (var account in accounts)
                {
                    var acctPage = EmailMasterPage.AccountsPage.GetAccountPage(account);
                    if (acctPage == null) continue;

                    var acctModel = GetAccountViewModel(acctPage);
                    if (acctModel?.Folders == null) continue;

                    foreach (var folder in acctModel.Folders)
                    {
                        if (folder?.PackageList?.PackageListItems == null) continue;

                        // Takes the first item whose ID equals id, searching accounts and then
                        // folders in enumeration order.
                        var item = folder.PackageList.PackageListItems.FirstOrDefault(p => p.ID == id);
                        if (item == null) continue;

                        // Try to load EML file
                        var folderPath = item.LocalStoragePath;
                        // LocalStoragePath is used as a directory that holds the message's .eml
                        // file.
                        if (string.IsNullOrEmpty(folderPath)) continue;

                        // Find EML files in the folder
                        var emlFiles = Directory.GetFiles(folderPath, "*.eml");
                        // If this folder yields no .eml file, the search moves on to the remaining
                        // folders. If Directory.GetFiles throws, the outer catch ends the whole
                        // search with "".
                        if (emlFiles.Length == 0) continue;

                        // MimeKit loading and parsing run on the thread pool so file I/O does not
                        // block the caller. A parse failure yields "" and is not retried with
                        // other files.
                        var body = await Task.Run(() =>
                        {
                            try
                            {
                                var message = MimeMessage.Load(emlFiles[0]);
                                // The plain-text part is preferred and HTML is the fallback. Only
                                // the first path returned by GetFiles is read.
                                return message.TextBody ?? message.HtmlBody ?? "";
                            }
                            catch
                            {
                                return "";
                            }
                        });

                        // A 12000-character body becomes its first 10000 characters followed by a
                        // newline and "[Content truncated]", so the reader can tell the text was
                        // cut.
                        if (body.Length > MaxBodyChars)
                            body = body.Substring(0, MaxBodyChars) + "\n[Content truncated]";
                        return body;
                    }
                }
            }
            catch (Exception)
            {
                // Email not found
            }

            return "";
        }

        /// <summary>
        /// Build context string from local data based on query.
        /// </summary>
        public string BuildContextForQuery(ContextHint hint)
        {
            // Sections are added in a fixed order: unread, search results, recent emails as a
            // fallback, then the folder list.
            var parts = new List<string>();

            // Only email hints produce content, so a hint with NeedsEmail false always returns
            // null.
            if (hint.NeedsEmail)
            {
                if (hint.WantsUnread)
                {
                    var unread = GetUnreadEmails(MaxSearchResults);
                    if (unread.Count > 0)
                        parts.Add(FormatEmailList("Unread emails", unread));
                }

                // Each term is searched on its own with a limit of 15, so the same email can
                // appear under several headings.
                if (hint.IsSearch && hint.SearchTerms.Count > 0)
                {
                    foreach (var term in hint.SearchTerms)
                    {
                        var found = SearchEmails(term, 15);
                        if (found.Count > 0)
                            parts.Add(FormatEmailList($"Search results for \"{term}\"", found));
                    }
                }

                // Recent emails are added only when neither the unread section nor the search
                // section produced anything, which is why this step must come after both.
                if (parts.Count == 0)
                {
                    var recent = GetRecentEmails(MaxSearchResults);
                    if (recent.Count > 0)
                        parts.Add(FormatEmailList("Recent emails", recent));
                }

                // The folder list is added whenever any folder exists, even when none of the
                // earlier sections found emails.
                var folders = GetEmailFolders();
                if (folders.Count > 0)
                    parts.Add("Email folders:\n" + string.Join("\n", folders.Select(f =>
                        $"  - {f.Account} / {f.Name}: {f.MessageCount} messages ({f.UnreadCount} unread)")));
            }

            // Returns null rather than an empty string when no data was found.
            if (parts.Count == 0) return null;

            return string.Join("\n\n", parts);
        }


        /// <summary>
        /// Returns null when AccountsPage is not set; every caller treats null as "no data".
        /// </summary>
        private static List<AccountViewModel> GetAccounts()
        {
            return EmailMasterPage.AccountsPage?.Accounts;
        }

        /// <summary>
        /// Get the EmailAccountViewModel from an account page's UI thread.
        /// Handles the findname of FoldersList and its DataContext.
        /// </summary>
        private static EmailAccountViewModel GetAccountViewModel(EmailAccountHomePage page)
        {
            // The view model is the DataContext of the page's "FoldersList" ListView, so it is
            // read through Dispatcher.Invoke, which runs the lambda on the page's UI thread and
            // blocks the caller until it finishes. A null page, dispatcher or control, a
            // DataContext of another type, or any exception all yield null.
            try
            {
                return page?.Dispatcher?.Invoke(() =>
                {
                    var foldersList = page.FindName("FoldersList") as System.Windows.Controls.ListView;
                    return foldersList?.DataContext as EmailAccountViewModel;
                });
            }
            catch
            {
                return null;
            }
        }

        private static bool MatchesQuery(SSPackageListItem item, string query)
        {
            // Case-insensitive substring match on subject, sender name and sender email; for
            // example, "bob" matches the sender name "Bobby". A null field never matches.
            if (item == null || string.IsNullOrEmpty(query)) return false;
            var q = query.ToLower();
            return item.Subject?.ToLower().Contains(q) == true ||
                   item.OwnerName?.ToLower().Contains(q) == true ||
                   item.OwnerEmail?.ToLower().Contains(q) == true;
        }

        private static EmailSummary ToSummary(SSPackageListItem item, string account, string folder)
        {
            // From prefers the sender's email, then the name, then ""; a missing subject becomes
            // "(no subject)".
            return new EmailSummary
            {
                Id = item.ID,
                Subject = item.Subject ?? "(no subject)",
                From = item.OwnerEmail ?? item.OwnerName ?? "",
                FromName = item.OwnerName ?? "",
                Date = item.DateCreated,
                IsRead = item.EmailViewed,
                Account = account,
                Folder = folder,
            };
        }

        private static string FormatEmailList(string header, List<EmailSummary> emails)
        {
            // Produces a header such as "Recent emails (3):" and then one indented line per email
            // with its date as yyyy-MM-dd HH:mm, the sender, the subject and " [UNREAD]" for
            // unread items.
            var lines = new List<string> { $"{header} ({emails.Count}):" };
            foreach (var e in emails)
            {
                var readMark = e.IsRead ? "" : " [UNREAD]";
                lines.Add($"  - [{e.Date:yyyy-MM-dd HH:mm}] From: {e.From} | Subject: {e.Subject}{readMark}");
            }
            return string.Join("\n", lines);
        }

        // === Helpers ===

        private static string GetString(Dictionary<string, object> dict, string key)
        {
            // A null dictionary or a missing key gives null; values that are not strings are
            // converted with ToString.
            if (dict != null && dict.TryGetValue(key, out var val))
                return val?.ToString();
            return null;
        }

        private static int GetInt(Dictionary<string, object> dict, string key, int defaultValue = 0)
        {
            // Parses the value's string form, so both the int 5 and the string "5" give 5, while
            // "5.0", text or out-of-range numbers fall back to defaultValue.
            if (dict != null && dict.TryGetValue(key, out var val) && val != null)
                if (int.TryParse(val.ToString(), out int result))
                    return result;
            return defaultValue;
        }
    }
}
