/*
 * Hosts a ShareLinkPanel with an empty base URL, so the user types the URL to tag. OK and a
 * completed "Mark as Posted" both close the page through ButtonClicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class ShareLinkPage : Page
    {
        public delegate void ButtonClickedEventHandler(Button b, ShareLinkPage p);
        public event ButtonClickedEventHandler ButtonClicked;

        public ShareLinkPage()
        {
            InitializeComponent();

            // Initialize ShareLinkPanel
            string storagePath = App.GetUserRootStoragePath();
            // When there is no user root storage path, the app data path holds the UTM history and
            // saved links.
            if (string.IsNullOrEmpty(storagePath))
            {
                storagePath = App.GetDataPath();
            }

            var utmHistory = new UtmHistory(storagePath);
            var store = new ShareLinkStore(storagePath);
            var vm = new ShareLinkViewModel(utmHistory, string.Empty) { ShowUrlInput = true };
            ShareLinkControl.Initialize(vm, store);
            // Posting passes a null button, so subscribers must not rely on the sender to tell
            // which action closed the page.
            ShareLinkControl.PostedClicked += () =>
            {
                // Auto-close once posted
                FireButtonClicked(null);
            };
        }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClicked(sender as Button);
        }

        void FireButtonClicked(Button button)
        {
            ButtonClicked?.Invoke(button, this);
        }
    }
}
