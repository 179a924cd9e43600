/*
 * Shows the details of one package: a preview card, metadata fields, the number of cached files, a
 * download status, and an Open-folder button that appears only when the storage folder exists.
 * Everything is computed once in the constructor, so later changes to the item are not reflected.
 * Close raises ButtonClicked with the button and this page and leaves navigation to the listener.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Deployment;
using System.Deployment.Application;
using System.Windows.Threading;
using System.Diagnostics;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;

namespace Calrorio
{
    public partial class InfoPage : Page
    {
        /// <summary>
        /// The listener gets both the clicked button and the page, so one handler can serve several
        /// pages.
        /// </summary>
        public delegate void ButtonClickedEventHandler(Button b, Page p);
        public event ButtonClickedEventHandler ButtonClicked = null;
        private TelmeTo.SSPackageListItem _packageListItem;

        public InfoPage(TelmeTo.SSPackageListItem packageListItem)
        {
            InitializeComponent();
            _packageListItem = packageListItem;
            PreviewCard.SetPackage(packageListItem);
            // The card receives the item before PopulateMetadata's null check. With a null item
            // every field keeps its XAML content.
            PopulateMetadata();
        }

        private void PopulateMetadata()
        {
            if (_packageListItem == null)
                return;

            txtFrom.Text = _packageListItem.DisplayOwnerName;
            // DateTime.MinValue stands for an unset date. Otherwise HH gives 24-hour time, so 2:05
            // PM is shown as 14:05.
            txtDate.Text = _packageListItem.DateCreated == DateTime.MinValue
                ? "(Unknown)"
                : _packageListItem.DateCreated.ToString("yyyy-MM-dd HH:mm");
            txtChannel.Text = _packageListItem.PrimaryChannelName ?? "(None)";

            // Count cached files
            try
            {
                if (!string.IsNullOrEmpty(_packageListItem.LocalStoragePath) &&
                    Directory.Exists(_packageListItem.LocalStoragePath))
                {
                    // Counts the files in all subfolders. An access error, or the folder
                    // disappearing during the scan, lands in the catch and shows "(Error)".
                    int fileCount = Directory.GetFiles(_packageListItem.LocalStoragePath, "*", SearchOption.AllDirectories).Length;
                    txtFiles.Text = fileCount.ToString();
                }
                else
                {
                    txtFiles.Text = "(Not cached)";
                }
            }
            catch
            {
                txtFiles.Text = "(Error)";
            }

            // Status
            if (_packageListItem.FullDownload)
                txtStatus.Text = "Downloaded";
            else if (_packageListItem.CurrentlyDownloading)
                txtStatus.Text = "Downloading";
            else if (_packageListItem.Queued)
                txtStatus.Text = "Queued";
            else
                txtStatus.Text = "Pending";

            // PackageID is preferred and ID is the fallback. ?? skips only null, so an empty
            // PackageID is shown as empty.
            txtID.Text = _packageListItem.PackageID ?? _packageListItem.ID ?? "(None)";

            // Uses the same folder test as the file count. When the folder exists, the button
            // keeps its XAML visibility.
            if (string.IsNullOrEmpty(_packageListItem.LocalStoragePath) ||
                !Directory.Exists(_packageListItem.LocalStoragePath))
            {
                btnOpenFolder.Visibility = Visibility.Collapsed;
            }
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks the folder again because it may be removed after the page was built. ?.
                // allows a null item. Failures are logged but not shown to the user.
                if (!string.IsNullOrEmpty(_packageListItem?.LocalStoragePath) &&
                    Directory.Exists(_packageListItem.LocalStoragePath))
                {
                    Process.Start(new ProcessStartInfo(_packageListItem.LocalStoragePath));
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClicked(sender as Button);
        }

        private void FireButtonClicked(Button button)
        {
            if (ButtonClicked != null)
                this.ButtonClicked(button, this);
        }

    }
}
