/*
 * Item template for an audio attachment of the package being composed. Its view button asks the
 * enclosing ComposePackagePage to preview the bound AttachmentListItem.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class AttachedAudioItem : UserControl
    {
        public AttachedAudioItem()
        {
            InitializeComponent();
        }

        private void ViewButton_Click(object sender, RoutedEventArgs e)
        {
            var item = DataContext as AttachmentListItem;
            if (item == null) return;

            // Without an enclosing compose page, the click does nothing.
            var parent = ComposePackagePage.FindFromVisualTree(this);
            parent?.OpenPreviewForItem(item);
        }

        private void MediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            var mediaElement = sender as MediaElement;
            // Starting and at once pausing opens the media without letting it play on.
            mediaElement.Play();
            mediaElement.Pause();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
