/*
 * Turns the email notification summary file in the notifications folder into a screensaver list of
 * up to ten unread messages. It returns null when no user email is set or no summary is read.
 */
using System.IO;
using System.Linq;
using TelmeTo;

namespace Calrorio.Screensaver
{
    /// <summary>
    /// The unread mail of the current user, from the email notification summary in the
    /// notifications folder (written by EmailLibrary's EmailNotificationWriter).
    /// </summary>
    public class UnreadEmailDataProvider : IScreensaverDataProvider
    {
        public const string SummaryFileName = "EmailNotificationSummary.xml";
        const int MaxItems = 10;

        public string Id => "unreademail";

        public string DisplayName => "Unread email";

        public ScreensaverDataList Collect()
        {
            if (string.IsNullOrEmpty(App.CurrentUserEmail))
                return null;
            var summary = NotificationSummary.ReadFromFile(Path.Combine(App.GetNotificationsFolder(), SummaryFileName));
            if (summary == null)
                return null;
            // TotalCount comes from the summary's own unread count, not from the items kept below.
            var list = new ScreensaverDataList { Id = Id, Label = DisplayName, TotalCount = summary.UnreadCount };
            // A missing RecentItems list counts as empty; read items are skipped before the first
            // 10 are taken.
            foreach (var item in (summary.RecentItems ?? new System.Collections.Generic.List<NotificationItem>()).Where(i => !i.IsRead).Take(MaxItems))
            {
                // The timestamp uses the round-trip "o" format, an ISO 8601 text that keeps the
                // fraction of a second and the offset or kind.
                list.Items.Add(new ScreensaverDataItem
                {
                    Title = item.Title,
                    Subtitle = item.Subtitle,
                    Detail = item.SourceDetail,
                    Timestamp = item.Timestamp.ToString("o")
                });
            }
            return list;
        }
    }
}
