/*
 * Item template for a file attachment. Its view button passes the bound AttachmentListItem to the
 * enclosing ComposePackagePage's preview; it does nothing when either is missing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class AttachedFileItem : UserControl
    {
        public AttachedFileItem()
        {
            InitializeComponent();
        }

        private void ViewButton_Click(object sender, RoutedEventArgs e)
        {
            var item = DataContext as AttachmentListItem;
            if (item == null) return;

            var parent = ComposePackagePage.FindFromVisualTree(this);
            parent?.OpenPreviewForItem(item);
        }

    }
}
