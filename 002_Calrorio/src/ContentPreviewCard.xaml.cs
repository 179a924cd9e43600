using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Calrorio
{
    public partial class ContentPreviewCard : UserControl
    {
        public ContentPreviewCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Populate the preview card from a package (Share or Rate scenario).
        /// </summary>
        public void SetPackage(TelmeTo.SSPackageListItem package)
        {
            // A null package leaves the card blank.
            if (package == null) return;

            txtTitle.Text = package.DisplaySubject;
            // Tag stands in for a description; a null tag shows as empty text.
            txtDescription.Text = package.Tag ?? string.Empty;
            txtOwnerName.Text = package.DisplayOwnerName;

            try
            {
                var thumbnailUri = package.ThumbnailUri;
                if (!string.IsNullOrEmpty(thumbnailUri))
                    imgThumbnail.Source = new BitmapImage(new Uri(thumbnailUri, UriKind.RelativeOrAbsolute));
            }
            catch
            {
                // Thumbnail not critical
            }

            try
            {
                imgOwnerAvatar.Source = package.OwnerAvatar;
            }
            catch
            {
                // Avatar not critical
            }
        }

        /// <summary>
        /// Populate the preview card from a channel (Follow scenario).
        /// Uses the channel avatar as the thumbnail and owner avatar and creator info.
        /// </summary>
        public void SetChannel(TelmeTo.SSChannel channel)
        {
            if (channel == null) return;

            txtTitle.Text = channel.Name ?? string.Empty;
            txtDescription.Text = channel.Description ?? string.Empty;
            // Owner name falls back to the email and then to "(Unknown)", so this text is never
            // null.
            txtOwnerName.Text = string.IsNullOrWhiteSpace(channel.OwnerName) ? (channel.OwnerEmail ?? "(Unknown)") : channel.OwnerName;

            try
            {
                if (!string.IsNullOrEmpty(channel.Avatar))
                    imgThumbnail.Source = new BitmapImage(new Uri(channel.Avatar, UriKind.RelativeOrAbsolute));
            }
            catch
            {
                // Thumbnail not critical
            }

            try
            {
                if (!string.IsNullOrEmpty(channel.OwnerAvatar))
                    imgOwnerAvatar.Source = new BitmapImage(new Uri(channel.OwnerAvatar, UriKind.RelativeOrAbsolute));
            }
            catch
            {
                // Avatar not critical
            }
        }

        /// <summary>
        /// Handles load failures that happen after Source is set, which the try blocks above cannot
        /// catch, so a broken image does not raise an unhandled error.
        /// </summary>
        private void Image_ImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            // Swallow
        }
    }
}
