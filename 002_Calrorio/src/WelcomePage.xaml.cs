using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using TelmeTo;

namespace Calrorio
{
    /// <summary>
    /// The home page after logon: the user, the unread counts of the notification summaries,
    /// and a tile for each main command.
    /// </summary>
    public partial class WelcomePage : Page
    {
        public WelcomePage()
        {
            InitializeComponent();
            // Filled on every Loaded, so the values are fresh each time the page is shown again.
            Loaded += (s, e) => { UpdateUserInfo(); RefreshEmailCount(); };
        }

        public void UpdateUserInfo()
        {
            txtUserName.Text = App.CurrentUserName ?? "";
            txtUserEmail.Text = App.CurrentUserEmail;
            try
            {
                string avatar = App.GetUserSetting("AvatarImage", "");
                // A missing custom avatar falls back to the stock image. If that is missing too,
                // no image is shown.
                if (string.IsNullOrEmpty(avatar) || !File.Exists(avatar))
                    avatar = App.GetImagePath("Avatar.png");
                AvatarImage.Source = File.Exists(avatar) ? new BitmapImage(new Uri(avatar)) : null;
            }
            catch (Exception ex)
            {
                App.LogException(ex, "WelcomePage.UpdateUserInfo");
            }
            txtChannelCount.Text = UnreadText("ChannelNotificationSummary.xml");
            UpdateWakeWordStatus();
        }

        /// <summary>Called when the email notification writer has new counts.</summary>
        public void RefreshEmailCount()
        {
            // Posted to the page's dispatcher, so this may be called from any thread.
            Dispatcher.BeginInvoke(new Action(() => txtEmailCount.Text = UnreadText(Screensaver.UnreadEmailDataProvider.SummaryFileName)));
        }

        static string UnreadText(string summaryFile)
        {
            // Before logon there are no counts to show.
            if (string.IsNullOrEmpty(App.CurrentUserEmail))
                return "";
            var summary = NotificationSummary.ReadFromFile(Path.Combine(App.GetNotificationsFolder(), summaryFile));
            // A null summary shows nothing rather than "0 unread".
            return summary == null ? "" : summary.UnreadCount + " unread";
        }

        public void UpdateWakeWordStatus()
        {
            bool listening = App.WakeWordListener != null && App.WakeWordListener.IsListening;
            txtWakeWordStatus.Text = listening ? "listening for \"" + App.GetUserSetting("WakeWordPhrase", "Hey Mitaren") + "\"" : "";
        }

        public void SetFacebookErrorFlag(bool bSetFlag)
        {
            txtFacebookError.Visibility = bSetFlag ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Tile_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the element actually clicked. Only one whose Tag is a non-empty
            // string runs a command.
            var tag = (e.OriginalSource as FrameworkElement)?.Tag as string;
            if (!string.IsNullOrEmpty(tag))
                App.MainAppWindow.RunCommand(tag, null);
        }
    }
}
