/*
 * Shows a rating form for either a package or a channel, depending on which constructor is used,
 * and fills the preview card from that item. Submit reads the star control, rejects an empty
 * rating, logs the rating and shows a confirmation. Close forwards the clicked button and this
 * page to ButtonClicked subscribers.
 */
using System.Windows;
using System.Windows.Controls;
using TelmeTo;

namespace Calrorio
{
    public partial class RatePage : Page
    {
        public delegate void ButtonClickedEventHandler(Button b, Page p);
        public event ButtonClickedEventHandler ButtonClicked;

        /// <summary>
        /// Only one of these is set, by whichever constructor ran; Submit_Click checks the package
        /// first.
        /// </summary>
        private SSPackageListItem _packageListItem;
        private SSChannel _channel;

        public RatePage(SSPackageListItem packageListItem)
        {
            InitializeComponent();
            _packageListItem = packageListItem;

            // Set content preview
            PreviewCard.SetPackage(packageListItem);
        }

        public RatePage(SSChannel channel)
        {
            InitializeComponent();
            _channel = channel;

            // Set content preview
            PreviewCard.SetChannel(channel);
        }

        void Submit_Click(object sender, RoutedEventArgs e)
        {
            int rating = RatingStars.RatingValue;

            // Zero or less means no star was chosen; submit stays enabled so the user can pick one
            // and retry.
            if (rating <= 0)
            {
                txtConfirmation.Text = "Please select a rating";
                txtConfirmation.Visibility = Visibility.Visible;
                return;
            }

            string itemName = _packageListItem != null ? _packageListItem.DisplaySubject : (_channel?.Name ?? "Unknown");

            App.LogEvent(string.Format("RatePage: Rated '{0}' with {1} stars", itemName, rating));

            // A rating of 1 reads "Rated 1 star", and 4 reads "Rated 4 stars".
            txtConfirmation.Text = string.Format("Rated {0} star{1} — thank you!", rating, rating > 1 ? "s" : "");
            txtConfirmation.Visibility = Visibility.Visible;
            // Disabling submit stops a second click from logging the same rating again.
            btnSubmit.IsEnabled = false;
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
