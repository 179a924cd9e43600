/*
 * Item template for a video attachment of the package being composed. The view button opens the
 * enclosing compose page's preview of the bound AttachmentListItem. A checkbox shows or hides the
 * conversion parameters, and the cancel button stops a running conversion and resets the item's
 * conversion state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class AttachedVideoItem : UserControl
    {
        public AttachedVideoItem()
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

        private void MiniMediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
        }

        // CONVERTER

        private void ConvertCheckbox_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            var item = DataContext as AttachmentListItem;
            // Unchecking also clears the item's parameters, so no conversion settings stay on the
            // item once the panel is hidden.
            if (checkbox.IsChecked == true)
            {
                ParameterPanel.Visibility = Visibility.Visible;
            }
            else
            {
                ParameterPanel.Visibility = Visibility.Collapsed;
                item.ConversionParameters = string.Empty;
            }
        }

        private void ComboBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            var dropDown = sender as ComboBox;
            var selectedItem = dropDown.SelectedItem;
        }

        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            var item = this.DataContext;
        }

        private void CancelConversion_Click(object sender, RoutedEventArgs e)
        {
            var item = DataContext as AttachmentListItem;
            if (item == null) return;

            // The token cancels the item's own conversion task, and VideoConversionService is told
            // to cancel by the item's file path. Between them, progress drops to zero and the
            // status reads Cancelled for the template to show.
            item.ConversionCts?.Cancel();
            item.IsConverting = false;
            item.ConversionProgress = 0;
            item.ConversionStatusText = "Cancelled";
            VideoConversionService.CancelConversion(item.FilePath);
        }
    }
}
