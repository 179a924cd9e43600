/*
 * Shows a playlist reference in the attachment list; its view button asks the ComposePackagePage
 * above it in the visual tree to preview the item, doing nothing when item or page is missing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class AttachedPlaylistReferenceItem : UserControl
    {
        public AttachedPlaylistReferenceItem()
        {
            InitializeComponent();
        }

        private void ViewButton_Click(object sender, RoutedEventArgs e)
        {
            var item = this.DataContext as AttachmentListItem;
            if (item == null)
                return;

            var page = ComposePackagePage.FindFromVisualTree(this);
            if (page != null)
                page.OpenPreviewForItem(item);
        }
    }
}
