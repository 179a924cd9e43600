/*
 * Shows the Roku devices found on the network, the most recently seen at the top, alongside a log
 * pane, and opens a control page for the device the user clicks. The constructor creates a
 * RokuDevices collection, attaches its change and log events, and sets its storage folder. The
 * search button starts discovery, and results arrive later through those events. Each handler runs
 * its UI update through Dispatcher.Invoke. A clicked device gets a RokuDevicePage, which is given
 * this page so it can navigate back.
 */
using RokuRemoteLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Calrorio
{
    public partial class RokuDeviceListPage : Page
    {


        /// <summary>
        /// Raises the DevicesChanged and LogEntry events that drive every update of this page.
        /// </summary>
        RokuDevices _devices;

        public RokuDeviceListPage()
        {
            InitializeComponent();
            _devices = new RokuDevices();
            _devices.DevicesChanged += _devices_DevicesChanged;
            _devices.LogEntry += _devices_OnLogEntry;
            // The storage path is the MitarenRoku folder under the user's roaming application
            // data.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MitarenRoku");
            _devices.StorageFilePath = folder;


        }

        private void _devices_OnLogEntry(string entry)
        {

            // Inserting at index 0 keeps the newest log entry at the top.
            Action act = new Action(() =>
            {
                LogList.Items.Insert(0, entry);
            });

            // Invoke runs the action on the UI thread and waits for it, so the raising thread can
            // be any thread.
            Dispatcher.Invoke(DispatcherPriority.Normal, act);

        }

        private void _devices_DevicesChanged(List<RokuDevice> devices)
        {

            UpdateDevices(devices);

        }

        /// <summary>
        /// Rebuilds the list on each change. Sorting by LastSeen ascending and then inserting each
        /// device at index 0 reverses the order: LastSeen values 1, 3, 2 sort to 1, 2, 3 and
        /// display as 3, 2, 1.
        /// </summary>
        private void UpdateDevices(List<RokuDevice> devices)
        {
            Action act = new Action(() =>
            {
                DeviceList.Items.Clear();

                var ordered = from d in devices orderby d.LastSeen select d;

                foreach (var device in ordered)
                {
                    DeviceList.Items.Insert(0, device);
                }


                // The "no items" notice is hidden once at least one device is listed.
                if (DeviceList.Items.Count > 0)
                    txtNoItems.Visibility = Visibility.Collapsed;
            });
            Dispatcher.Invoke(DispatcherPriority.Normal, act);
        }



        private void DeviceList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Maps the clicked visual element to its ListBoxItem; a click on empty list space
            // gives null and does nothing.
            var item = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                // The item's DataContext is the RokuDevice itself, because the devices were
                // inserted directly into Items.
                var page = new RokuDevicePage(item.DataContext as RokuDevice, this);
                NavigationService.Navigate(page);
            }

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            // Found devices are not returned here; they arrive through DevicesChanged.
            _devices.SearchForDevices();
        }



        internal void ShowList()
        {
        }
    }
}
