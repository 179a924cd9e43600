using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TelmeTo;

namespace EmailLibrary
{
    /// <summary>
    /// Keeps EmailNotificationSummary.xml in the notifications folder (read by the screensaver and
    /// the welcome page): the unread inbox messages of every open account, newest first.
    /// Requests made while a write is pending are folded into that write.
    /// </summary>
    public static class EmailNotificationWriter
    {
        private const string FileName = "EmailNotificationSummary.xml";
        private const int MaxRecentItems = 50;
        private static readonly object _gate = new object();
        private static bool _pending;

        public static string NotificationsFolderPath { get; set; }

        /// <summary>Raised after the summary was written.</summary>
        public static event Action CountsChanged;

        public static void RequestUpdate()
        {
            lock (_gate)
            {
                if (_pending) return;
                _pending = true;
            }
            Task.Delay(2000).ContinueWith(_ =>
            {
                lock (_gate) _pending = false;
                var inboxes = new List<(string, IEnumerable<SSPackageListItem>)>();
                try
                {
                    foreach (var page in EmailMasterPage.AccountsPage?.GetOpenAccountPages() ?? new List<EmailAccountHomePage>())
                    {
                        var inbox = page.ViewModel?.Folders.ToList().FirstOrDefault(f => f.Name.ToLower().Contains("inbox"));
                        if (inbox?.PackageList != null)
                            inboxes.Add((page.Account.Email, inbox.PackageList.PackageListItems.ToList()));
                    }
                    WriteSummary(NotificationsFolderPath, inboxes);
                }
                catch (Exception ex)
                {
                    EmailMasterPage.LogEvent("EmailNotificationWriter: " + ex.Message);
                }
            });
        }

        /// <summary>Writes the summary of the given inboxes (account address, messages).</summary>
        public static void WriteSummary(string notificationsFolder, IEnumerable<(string Account, IEnumerable<SSPackageListItem> Items)> inboxes)
        {
            if (string.IsNullOrEmpty(notificationsFolder)) return;
            var unread = inboxes.SelectMany(i => i.Items.Where(p => !p.EmailViewed).Select(p => (i.Account, Item: p)))
                .OrderByDescending(x => x.Item.DateCreated).ToList();
            var summary = new NotificationSummary
            {
                ServiceName = "Email",
                UnreadCount = unread.Count,
                LastUpdated = DateTime.Now,
                RecentItems = unread.Take(MaxRecentItems).Select(x => new NotificationItem
                {
                    Id = x.Item.ID,
                    Title = x.Item.Subject ?? "(No Subject)",
                    Subtitle = x.Item.OwnerName ?? x.Item.OwnerEmail ?? "",
                    Timestamp = x.Item.DateCreated,
                    Source = "Email",
                    SourceDetail = x.Account,
                    IsRead = false
                }).ToList()
            };
            NotificationSummary.WriteToFile(summary, Path.Combine(notificationsFolder, FileName));
            CountsChanged?.Invoke();
        }
    }
}
