/*
 * Offers share actions for a package or a channel: a preview card, a ShareLinkPanel, forwarding,
 * and copying a link. A package seeds the panel's base URL with its thumbnail URI, while a channel
 * starts empty. Forward notifies the host and then starts a "Forward" response package. Posting a
 * share link closes the page through ButtonClicked with a null button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelmeTo;

namespace Calrorio
{
    public partial class SharePage : Page
    {
        public delegate void ButtonClickedEventHandler(Button b, Page p);
        public event ButtonClickedEventHandler ButtonClicked;

        /// <summary>
        /// Exactly one is set, depending on the constructor; the package takes precedence wherever
        /// both are tested.
        /// </summary>
        private SSPackageListItem _packageListItem;
        private SSChannel _channel;

        public SharePage(SSPackageListItem packageListItem)
        {
            InitializeComponent();
            _packageListItem = packageListItem;

            // Set content preview
            PreviewCard.SetPackage(packageListItem);

            // Initialize the ShareLinkPanel with the item's thumbnail as the base URL
            InitializeShareLinkPanel(packageListItem.ThumbnailUri);
        }

        public SharePage(SSChannel channel)
        {
            InitializeComponent();
            _channel = channel;

            // Set content preview
            PreviewCard.SetChannel(channel);

            InitializeShareLinkPanel(null);
        }

        /// <summary>
        /// Any failure while building the history, store or view model is logged and swallowed. The
        /// page still opens, with an uninitialized panel.
        /// </summary>
        void InitializeShareLinkPanel(string baseUrl)
        {
            try
            {
                string storagePath = App.GetUserRootStoragePath();
                if (string.IsNullOrEmpty(storagePath))
                {
                    storagePath = App.GetDataPath();
                }

                var utmHistory = new UtmHistory(storagePath);
                var store = new ShareLinkStore(storagePath);
                // A null base URL, as in the channel case, becomes an empty string, leaving the
                // user to type a URL.
                var vm = new ShareLinkViewModel(utmHistory, baseUrl ?? string.Empty) { ShowUrlInput = true };
                ShareLinkControl.Initialize(vm, store);
                ShareLinkControl.PostedClicked += () =>
                {
                    FireButtonClicked(null);
                };
            }
            catch (Exception ex)
            {
                App.LogException(ex);
            }
        }

        /// <summary>
        /// The host is notified before forwarding. A channel only triggers the notification.
        /// FoldersPage may be null, in which case the folder update is skipped.
        /// </summary>
        void Forward_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClicked(sender as Button);

            // If there's a packageListItem, forward it for response
            if (_packageListItem != null)
            {
                App.FoldersPage?.UpdateFolderForItem(_packageListItem);
                App.MainAppWindow.NewResponsePackage(_packageListItem, "Forward");
            }
        }

        void CopyLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string link = null;

                // The package thumbnail URI wins over the channel avatar. A null or empty link
                // copies nothing, and clipboard errors are logged.
                if (_packageListItem != null)
                {
                    link = _packageListItem.ThumbnailUri;
                }
                else if (_channel != null)
                {
                    link = _channel.Avatar;
                }

                if (!string.IsNullOrEmpty(link))
                {
                    System.Windows.Clipboard.SetText(link);
                    App.LogEvent("SharePage: Link copied to clipboard");
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex);
            }
        }

        void Close_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClicked(sender as Button);
        }

        void FireButtonClicked(Button button)
        {
            ButtonClicked?.Invoke(button, this);
        }
    }
}
