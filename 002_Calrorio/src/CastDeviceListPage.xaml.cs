/*
 * Shows two device lists, Roku and Google TV, each backed by a library collection that searches
 * the network and raises events for log lines and list changes. Every handler marshals onto the
 * dispatcher before touching controls, so these events can be raised from any thread. Clicking a
 * listed device opens its detail page and passes this page along. Manually entered Google TV
 * addresses and the Android TV setup page also feed back into the lists. Each collection stores
 * its data under its own folder in the roaming application data directory.
 */
using CastLib;
using GoogleCastLib;
using RokuRemoteLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Calrorio
{
    public partial class CastDeviceListPage : Page
    {
        // Roku library
        private RokuDevices _rokuDevicesInner;
        /// <summary>
        /// Wraps the raw Roku collection above so its events carry ICastDevice lists, the same type
        /// the Google TV handlers receive.
        /// </summary>
        private RokuCastDeviceCollectionAdapter _rokuDevices;

        // GoogleTV library
        private GoogleTVDevices _googleTVDevices;

        public CastDeviceListPage()
        {
            InitializeComponent();

            // Initialize Roku devices
            _rokuDevicesInner = new RokuDevices();
            _rokuDevices = new RokuCastDeviceCollectionAdapter(_rokuDevicesInner);

            var rokuAppDataPath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MitarenRoku");
            // The two collections get separate folders, which keeps their saved data apart.
            _rokuDevices.StorageFilePath = rokuAppDataPath;
            _rokuDevices.DevicesChanged += RokuDevices_DevicesChanged;
            _rokuDevices.LogEntry += RokuDevices_LogEntry;

            // Initialize Google TV devices
            _googleTVDevices = new GoogleTVDevices();

            var googleTVAppDataPath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MitarenGoogleTV");
            _googleTVDevices.StorageFilePath = googleTVAppDataPath;
            _googleTVDevices.DevicesChanged += GoogleTVDevices_DevicesChanged;
            _googleTVDevices.LogEntry += GoogleTVDevices_LogEntry;
        }

        // ── Roku handlers ──────────────────────────────────────────────

        private void RokuDevices_LogEntry(string entry)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // New entries are inserted at index 0, so the newest log line is always on top.
                RokuLogList.Items.Insert(0, entry);
            }));
        }

        private void RokuDevices_DevicesChanged(IReadOnlyList<ICastDevice> devices)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The list is rebuilt from scratch on each change, with the most recent LastSeen
                // first. The empty-list message shows only when nothing was added.
                RokuDeviceList.Items.Clear();
                foreach (var device in devices.OrderByDescending(d => d.LastSeen))
                {
                    RokuDeviceList.Items.Add(device);
                }
                txtNoRokuItems.Visibility = RokuDeviceList.Items.Count > 0
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }));
        }

        private void RokuDeviceList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement walks up from the clicked element to its ListBoxItem, so a
            // press anywhere in a row opens that device. A press on empty list space finds no item
            // and does nothing.
            if (ItemsControl.ContainerFromElement(RokuDeviceList, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem)
            {
                if (listBoxItem.DataContext is RokuCastDeviceAdapter adapter)
                {
                    // The detail page receives the raw RokuDevice from the adapter, plus this
                    // page.
                    var page = new RokuDevicePage(adapter.Inner, this);
                    NavigationService.Navigate(page);
                }
            }
        }

        private void RefreshRoku_Click(object sender, RoutedEventArgs e)
        {
            _rokuDevices.SearchForDevices();
        }

        // ── Google TV handlers ─────────────────────────────────────────

        private void GoogleTVDevices_LogEntry(string entry)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                GoogleTVLogList.Items.Insert(0, entry);
            }));
        }

        /// <summary>
        /// Asks each device for its status in turn, so the list is redrawn only after every device
        /// has answered or failed. A failure on one device is ignored and the rest continue.
        /// </summary>
        private async void GoogleTVDevices_DevicesChanged(IReadOnlyList<ICastDevice> devices)
        {
            // Fetch live media status from each device before updating UI
            foreach (var device in devices)
            {
                try
                {
                    await device.UpdatePlayerStatus();
                }
                catch { }
            }

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                GoogleTVDeviceList.Items.Clear();
                foreach (var device in devices.OrderByDescending(d => d.LastSeen))
                {
                    GoogleTVDeviceList.Items.Add(device);
                }
                txtNoGoogleTVItems.Visibility = GoogleTVDeviceList.Items.Count > 0
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }));
        }

        private void GoogleTVDeviceList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(GoogleTVDeviceList, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem)
            {
                if (listBoxItem.DataContext is GoogleTVDevice device)
                {
                    var page = new GoogleTVDevicePage(device, this);
                    NavigationService.Navigate(page);
                }
            }
        }

        private void AddGoogleTVDevice_Click(object sender, RoutedEventArgs e)
        {
            var ip = txtManualIP.Text.Trim();
            var nameVal = txtManualName.Text.Trim();

            if (string.IsNullOrEmpty(ip))
                return;

            int port = 8080;
            // A blank or non-numeric port falls back to 8080; for example "abc" gives 8080.
            if (!int.TryParse(txtManualPort.Text.Trim(), out port))
                port = 8080;

            if (string.IsNullOrEmpty(nameVal))
                nameVal = $"Google TV ({ip})";

            _googleTVDevices.AddManualDevice(nameVal, ip, port);
        }

        private void RefreshGoogleTV_Click(object sender, RoutedEventArgs e)
        {
            _googleTVDevices.SearchForDevices();
        }

        private void SetupAndroidTV_Click(object sender, RoutedEventArgs e)
        {
            // Navigate to Android TV setup page — instructions for the Mitaren receiver app
            var setupPage = new AndroidTVSetupPage(this);
            NavigationService.Navigate(setupPage);
        }

        /// <summary>
        /// Called from Android TV setup page after user installs the app — refresh all device lists.
        /// </summary>
        public void RefreshAll()
        {
            _rokuDevices.SearchForDevices();
            _googleTVDevices.SearchForDevices();
        }
    }
}
