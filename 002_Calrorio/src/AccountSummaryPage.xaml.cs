/*
 * Lists the current user's notification summaries. On load, on the refresh button and after calls
 * are marked read, it writes the channel summary into the notifications folder, then reads back
 * every *NotificationSummary.xml file there and binds the ones that parse.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TelmeTo;

namespace Calrorio
{
    /// <summary>
    /// The notification summaries of the current user (calls, channels, email: the
    /// *NotificationSummary.xml files of the notifications folder), with their unread counts and
    /// latest items.
    /// </summary>
    public partial class AccountSummaryPage : Page
    {
        public AccountSummaryPage()
        {
            InitializeComponent();
            Loaded += (s, e) => RefreshSummary();
        }

        public void RefreshSummary()
        {
            // With no user logged on, the list is cleared instead of keeping entries read earlier.
            if (string.IsNullOrEmpty(App.CurrentUserEmail))
            {
                lstSummaries.ItemsSource = null;
                return;
            }
            string folder = App.GetNotificationsFolder();
            // The channel summary is written before the folder is listed, so its file is among
            // those read.
            ChannelNotificationWriter.WriteSummary(folder);
            lstSummaries.ItemsSource = Directory.GetFiles(folder, "*NotificationSummary.xml")
                .Select(NotificationSummary.ReadFromFile)
                .Where(s => s != null)
                .ToList();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshSummary();
        }

        private void btnCallsRead_Click(object sender, RoutedEventArgs e)
        {
            // Calls are marked read in their files first; the refresh then reads those files
            // again, so the shown unread counts follow.
            CallNotificationWriter.MarkAllRead(App.GetNotificationsFolder());
            RefreshSummary();
        }
    }
}
