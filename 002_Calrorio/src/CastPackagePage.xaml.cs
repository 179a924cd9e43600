/*
 * Shows a content package as a thumbnail or as its playlist, and drives a connected cast device
 * from the same page. The package constructor loads the package's file data, fetches the playlist
 * if it is not stored locally, and binds a PlayListReader over the local storage path. The static
 * fields expose the latest page, package, reader and YouTube id to other code. UpdateDevice sends
 * Roku adapters to the Roku overload. That overload fills the app and channel lists once and picks
 * the visible panel from the active app's name, and AppsList selections then launch apps on the
 * stored device.
 */
using CastLib;
using MailKit.Search;
using RokuRemoteLib;
using RokuRemoteLib.Channels;
using TelmeTo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using static RokuRemoteLib.RokuDevice;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for CastPackagePage.xaml
    /// </summary>
    public partial class CastPackagePage : Page
    {
        RokuDevice Device;
        ICastDevice CastDevice;
        /// <summary>
        /// Static fields keep the values from the most recent constructor that set them; a page
        /// built from a YouTube id leaves PackageListItem and PlayListReader from an earlier page
        /// in place.
        /// </summary>
        public static string YouTubeId;
        public static SSPackageListItem PackageListItem;
        public static PlayListReader PlayListReader;
        public static CastPackagePage CurrentCastPackagePage;

        public CastPackagePage(string youtubeId)
        {
            InitializeComponent();

            YouTubeId = youtubeId;
            CurrentCastPackagePage = this;
            // Pages start on the thumbnail view; calling ShowPlaylist() with no argument switches
            // to the list.
            ShowPlaylist(false);
        }

        /// <summary>
        /// Lets LoadAllApps fill the app and channel lists only once; the lists are appended to and
        /// never cleared, so a second fill would add every entry again.
        /// </summary>
        bool bFirstTime = true;

        public CastPackagePage(SSPackageListItem packageListItem)
        {
            InitializeComponent();
            CurrentCastPackagePage = this;

            if (packageListItem != null)
            {

                string storagePath = packageListItem.LocalStoragePath;

                packageListItem.LoadFileInformation();
                // A non-empty message means failure: it is shown and the constructor returns
                // before any binding, so PackageListItem and PlayListReader keep their earlier
                // values.
                string err = packageListItem.DownloadPlaylistIfNotLocal();


                if (!string.IsNullOrEmpty(err))
                {
                    MessageWindow.ShowMessageWindow(err);
                    return;
                }
                PackageListItem = packageListItem;
                PlayListReader = new PlayListReader(storagePath);
                this.DataContext = PlayListReader;
                this.Thumbnail.DataContext = packageListItem;
                this.Playlist.DataContext = PlayListReader.PlayListItems;
                ShowPlaylist(false);
            }

        }

        public void ShowPlaylist(bool bShow = true)
        {
            if (bShow)
            {
                Thumbnail.Visibility = Visibility.Hidden;
                Playlist.Visibility = Visibility.Visible;
            }
            else
            {
                Thumbnail.Visibility = Visibility.Visible;
                Playlist.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stores the device on every call, but only the first call queries apps and channels.
        /// Being async void, it cannot be awaited, so the lists fill in after the caller has moved
        /// on.
        /// </summary>
        async void LoadAllApps(RokuDevice device)
        {
            this.Device = device;

            if (!bFirstTime)
                return;

            bFirstTime = false;

            List<RokuAppModel> apps = await device.GetAllApps();
            if (apps != null)
            {
                foreach (RokuAppModel app in apps)
                {
                    AppsList.Items.Add(app);
                }
            }

            var channels = await device.GetAllChannels();

            foreach (var channel in channels)
            {
                ChannelsList.Items.Add(channel);
            }
        }

        /// <summary>
        /// OnLoad caching decodes the whole image inside EndInit, so the stream can be disposed
        /// when the using block ends. Any failure, including null or undecodable data, returns null
        /// and the image shows nothing.
        /// </summary>
        internal BitmapImage BitmapImageFromData(byte[] data)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                using (MemoryStream stream = new MemoryStream(data))
                {
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                return image;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Roku adapters unwrap to the RokuDevice overload. Any other cast device goes straight to
        /// the Mitaren panel. CastDevice keeps the adapter, not the inner device.
        /// </summary>
        internal void UpdateDevice(ICastDevice castDevice)
        {
            this.CastDevice = castDevice;

            if (castDevice is RokuCastDeviceAdapter rokuCast)
            {
                UpdateDevice(rokuCast.Inner);
                return;
            }

            try
            {
                CurrentAppPanel.Visibility = Visibility.Hidden;
                MitarenAppPanel.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                App.LogException(e);
            }

        }

        /// <summary>
        /// LoadAllApps is not awaited, so the active-app query runs alongside it. If no app is
        /// active, the name, image and panels keep what the last call showed. Exceptions are logged
        /// because an async void method has no caller to receive them.
        /// </summary>
        internal async void UpdateDevice(RokuDevice device)
        {
            try
            {
                this.Device = device;

                LoadAllApps(device);
                RokuAppModel app = await device.GetActiveApp();

                if (app == null)
                    return;

                RokuChannelModel channel = await device.GetActiveChannel();

                this.txtAppName.Text = app.Name;
                this.AppImage.Source = BitmapImageFromData(app.AppImage);

                // Only an exact match on the app name shows the Mitaren panel.
                if (app.Name == "Mitaren")
                {
                    CurrentAppPanel.Visibility = Visibility.Hidden;
                    MitarenAppPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    CurrentAppPanel.Visibility = Visibility.Visible;
                    MitarenAppPanel.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                App.LogException(e);
            }

        }

        private void AppsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;
            // Only the first newly selected item is used, and its Id goes as a string to the
            // device stored by UpdateDevice.
            RokuAppModel model = e.AddedItems[0] as RokuAppModel;
            Device.RunApp(model.Id.ToString());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The Apps button toggles the AppsPanel grid between Visible and Hidden.
            if (this.AppsPanel.Visibility == Visibility.Visible)
            {
                // Hidden keeps the panel's layout space reserved, so toggling it does not move the
                // surrounding controls.
                this.AppsPanel.Visibility = Visibility.Hidden;
                return;
            }

            this.AppsPanel.Visibility = Visibility.Visible;


        }
    }
}
