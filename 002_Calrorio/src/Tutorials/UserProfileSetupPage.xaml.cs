/*
 * Fills in the profile step of the setup wizard with the account's display name and avatar
 * picture. The name comes from App.CurrentUserName when the page is built, and again on load if
 * the box is still blank. Edits in the box are written back there. The avatar is read from
 * Avatar.jpg in the user's profile storage folder. If the file is not there yet, a one-second
 * timer retries up to ten times and stops as soon as a load succeeds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace Calrorio.Tutorials
{
    public partial class UserProfileSetupPage : Page
    {
        private System.Windows.Threading.DispatcherTimer _avatarPollTimer;
        /// <summary>
        /// Ticks counted since polling started; StartAvatarPolling resets it.
        /// </summary>
        private int _avatarPollAttempts = 0;

        public UserProfileSetupPage()
        {
            InitializeComponent();
            // Pre-populate display name from account if available
            string acct = App.CurrentUserName;
            if (!String.IsNullOrEmpty(acct))
                txtDisplayName.Text = acct;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-check display name now that the page is active (CurrentUser should be set)
            if (String.IsNullOrEmpty(txtDisplayName.Text))
            {
                string acct = App.CurrentUserName;
                if (!String.IsNullOrEmpty(acct))
                    txtDisplayName.Text = acct;
            }
            // Try immediately, then poll if avatar not yet available
            if (!TryLoadAvatar())
                StartAvatarPolling();
        }

        private bool TryLoadAvatar()
        {
            try
            {
                string avatarPath = App.GetUserProfileStoragePath() + "\\Avatar.jpg";
                FileInfo fi = new FileInfo(avatarPath);
                // A zero-length file counts as not yet available, so polling continues.
                if (fi.Exists && fi.Length > 0)
                {
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();
                    // OnLoad reads the whole file at EndInit instead of keeping it open.
                    // IgnoreImageCache makes each attempt read the file again rather than reuse an
                    // earlier decoded copy for the same path.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    img.UriSource = new Uri(avatarPath);
                    img.EndInit();
                    AvatarBrush.ImageSource = img;
                    AvatarEllipse.Visibility = System.Windows.Visibility.Visible;
                    FallbackIcon.Visibility = System.Windows.Visibility.Collapsed;
                    StopAvatarPolling();
                    return true;
                }
            }
            catch { }
            // Any failure while reading or decoding counts as not loaded, which lets the timer try
            // again.
            return false;
        }

        private void StartAvatarPolling()
        {
            // Stopping first means there is at most one active timer and one Tick subscription.
            StopAvatarPolling();
            _avatarPollAttempts = 0;
            _avatarPollTimer = new System.Windows.Threading.DispatcherTimer();
            _avatarPollTimer.Interval = TimeSpan.FromSeconds(1);
            _avatarPollTimer.Tick += AvatarPollTimer_Tick;
            _avatarPollTimer.Start();
        }

        private void AvatarPollTimer_Tick(object sender, EventArgs e)
        {
            _avatarPollAttempts++;
            // The tenth tick stops polling whether or not the avatar appeared, about ten seconds
            // after polling began.
            if (TryLoadAvatar() || _avatarPollAttempts >= 10)
                StopAvatarPolling();
        }

        private void StopAvatarPolling()
        {
            if (_avatarPollTimer != null)
            {
                _avatarPollTimer.Stop();
                _avatarPollTimer.Tick -= AvatarPollTimer_Tick;
                _avatarPollTimer = null;
            }
        }

        private void txtDisplayName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank or whitespace-only input is not written back, so clearing the box leaves the
            // previous name in App.CurrentUserName.
            string name = txtDisplayName.Text.Trim();
            if (!String.IsNullOrEmpty(name))
                App.CurrentUserName = name;
        }
    }
}
