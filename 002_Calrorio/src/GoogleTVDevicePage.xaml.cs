/*
 * Shows one discovered TV or cast device and drives what is played on it. The constructor binds
 * the device, picks the layout by discovery source, then starts LaunchPackage and a 3-second
 * status poll. LaunchPackage moves any pending content from CastPackagePage's static fields into
 * this page's static fields and clears the source. It then checks reachability and casts either a
 * YouTube id or the first playlist item. Timer ticks refresh the status text and push the device
 * to the open CastPackagePage. Remote buttons send key presses named by their Uid, and failures
 * surface through Device.LastError.
 */
using GoogleCastLib;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for GoogleTVDevicePage.xaml
    /// </summary>
    public partial class GoogleTVDevicePage : Page
    {
        GoogleTVDevice Device;
        DispatcherTimer Timer;
        CastDeviceListPage DeviceListPage = null;

        public static string CurrentYoutubeId = null;
        public static TelmeTo.SSPackageListItem CurrentPackageListItem = null;
        public static PlayListItem CurrentPlaylistItem = null;
        public static PlayListReader CurrentPlaylistReader = null;


        public GoogleTVDevicePage(GoogleTVDevice device, CastDeviceListPage deviceListPage)
        {
            this.DataContext = device;
            Device = device;
            DeviceListPage = deviceListPage;
            InitializeComponent();

            // Forward diagnostics from the device/discovery layers into the app debug log
            device.LogEntry += msg => App.LogEvent("Cast: " + msg);

            // Google Cast devices get the cast-only note and the setup button, and the remote
            // panel is hidden; every other source keeps the layout defined in XAML.
            if (device.Source == DeviceDiscoverySource.GoogleCast)
            {
                txtDeviceType.Text = "Google Cast Device";
                txtCastOnlyNote.Visibility = Visibility.Visible;
                btnSetupThisTV.Visibility = Visibility.Visible;
                RemoteControlPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtDeviceType.Text = "Mitaren TV";
            }

            if (CastPackagePage.CurrentCastPackagePage != null)
                CastPackagePage.CurrentCastPackagePage.ShowPlaylist(true);

            // LaunchPackage is async void, so the constructor does not wait for it and the timer
            // starts while the first status check may still be running.
            LaunchPackage();
            StartTimer();
        }

        private void StartTimer()
        {
            this.Timer = new DispatcherTimer();

            Timer.Interval = TimeSpan.FromSeconds(3);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        /// <summary>
        /// Runs on the UI thread every 3 seconds; once the page is no longer visible the timer
        /// stops, and this page has no path that restarts it.
        /// </summary>
        private async void Timer_Tick(object sender, EventArgs e)
        {
            // Stop the timer when the page is no longer visible
            if (!this.IsVisible)
            {
                Timer.Stop();
                return;
            }

            await Device.UpdatePlayerStatus();
            txtStatus.Text = Device.PlayerStatus;
            if (CastPackagePage.CurrentCastPackagePage != null)
                CastPackagePage.CurrentCastPackagePage.UpdateDevice(Device);
        }

        private async void LaunchPackage()
        {
            // The handoff clears CastPackagePage's fields, so a later page built without new
            // content finds nothing to cast and shows the connected message instead.
            CurrentYoutubeId = CastPackagePage.YouTubeId;
            CurrentPackageListItem = CastPackagePage.PackageListItem;
            CurrentPlaylistReader = CastPackagePage.PlayListReader;
            CastPackagePage.YouTubeId = string.Empty;
            CastPackagePage.PackageListItem = null;
            CastPackagePage.PlayListReader = null;

            txtStatus.Text = "Connecting...";
            await Device.UpdatePlayerStatus();
            txtStatus.Text = Device.PlayerStatus;

            // Only these two exact status strings stop the launch; any other value, including an
            // unexpected one, goes on to casting.
            bool unavailable = Device.PlayerStatus == "offline" ||
                               Device.PlayerStatus == "unreachable";
            if (unavailable)
            {
                txtStatus.Text = Device.Source == DeviceDiscoverySource.GoogleCast
                    ? "Device unreachable — check that the TV is powered on"
                    : "Device unreachable — check that Mitaren is running on the TV";
                return;
            }

            // A YouTube id takes priority over a package; a package always starts at playlist item
            // 0.
            if (!string.IsNullOrEmpty(CurrentYoutubeId))
            {
                txtStatus.Text = "Casting YouTube...";
                bool success = await Device.CastYoutube(CurrentYoutubeId);
                txtStatus.Text = success ? "Playing on " + Device.FriendlyName : CastFailedMessage();
            }
            else if (CurrentPackageListItem != null)
            {
                await LaunchPlaylistItem(0);
            }
            else
            {
                txtStatus.Text = Device.Source == DeviceDiscoverySource.GoogleCast
                    ? "Connected — select content to cast"
                    : "Connected — use remote to control TV";
            }
        }

        /// <summary>
        /// Returns without any status change when there is no reader, no item list, or the index is
        /// at or past the end of the list.
        /// </summary>
        private async Task LaunchPlaylistItem(int i)
        {
            if (CurrentPlaylistReader == null)
                return;
            if (CurrentPlaylistReader.PlayListItems == null)
                return;
            if (i >= CurrentPlaylistReader.PlayListItems.Count)
                return;

            CurrentPlaylistItem = CurrentPlaylistReader.PlayListItems[i];

            // Handle YouTube URLs directly
            string youtubeId = EllaFen.YoutubeURLParser.GetYoutubeIDFromURL(CurrentPlaylistItem.URL);
            // An item whose URL yields a YouTube id is cast as YouTube; otherwise its file is cast
            // from the storage bucket.
            if (!string.IsNullOrEmpty(youtubeId))
            {
                txtStatus.Text = "Casting YouTube...";
                bool success = await Device.CastYoutube(youtubeId);
                txtStatus.Text = success ? "Playing on " + Device.FriendlyName : CastFailedMessage();
            }
            else
            {
                string filename = System.IO.Path.GetFileName(CurrentPlaylistItem.FileName);
                string ext = System.IO.Path.GetExtension(filename);
                // The extension match is case-sensitive: "clip.wmv" becomes
                // "clip.wmv_converted.mp4", but "clip.WMV" is left unchanged.
                if (ext == ".wmv" || ext == ".avi")
                {
                    filename = filename + "_converted.mp4";
                }

                // Escaping keeps the name a single path segment, e.g. "my clip.mp4" becomes
                // "my%20clip.mp4", before it is appended as bucket root +
                // OwnerID/playlists/ID/filename.
                filename = Uri.EscapeDataString(filename);
                string fileurl = TelmeTo.S3.S3URL.GetBucketRootURL("telmeto") + CurrentPackageListItem.OwnerID + "/playlists/" + CurrentPackageListItem.ID + "/" + filename;

                txtStatus.Text = "Casting...";
                bool success = await Device.CastUrl(fileurl);
                txtStatus.Text = success ? "Playing on " + Device.FriendlyName : CastFailedMessage();
            }
        }
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each remote button's Uid holds the key name sent to the device; a button with no Uid
            // does nothing.
            Button button = sender as Button;

            string uid = button.Uid;
            if (string.IsNullOrEmpty(uid))
                return;

            bool sent = await Device.KeyPress(uid);
            // Device.LastError is shown when set; otherwise the generic offline message is used.
            if (!sent)
                txtStatus.Text = Device.LastError ?? "Command failed — device may be offline";
        }

        private string CastFailedMessage()
        {
            return string.IsNullOrEmpty(Device.LastError)
                ? "Cast failed — device did not accept the request"
                : "Cast failed — " + Device.LastError;
        }

        private void Change_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the same device list page instance that was passed in, not a new one.
            this.NavigationService.Navigate(DeviceListPage);
        }

        private void SetupThisTV_Click(object sender, RoutedEventArgs e)
        {
            AndroidTVSetupPage setupPage = new AndroidTVSetupPage(DeviceListPage, Device.Host);
            this.NavigationService.Navigate(setupPage);
        }
    }
}
