/*
 * Shows one attached email in a list with two ways to view it: the view button asks the enclosing
 * ComposePackagePage to preview the item, and the hyperlink toggles an inline viewer that loads
 * the item's file. _isViewerOpen tracks the inline viewer, and CloseViewer is the one place that
 * hides it, used by the toggle, a load error and the viewer's own close request.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class AttachedEmailItem : UserControl
    {
        private bool _isViewerOpen;

        public AttachedEmailItem()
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

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var item = this.DataContext as AttachmentListItem;
            if (item == null || string.IsNullOrEmpty(item.FilePath))
                return;

            if (_isViewerOpen)
            {
                CloseViewer();
            }
            else
            {
                // Shown and flagged before loading, so a click while the file still loads closes
                // the panel.
                ViewerPanel.Visibility = Visibility.Visible;
                _isViewerOpen = true;
                try
                {
                    await emlViewer.LoadEmlFile(item.FilePath);
                }
                catch (Exception ex)
                {
                    // After a load error the panel is closed again, so the next click tries a
                    // fresh load.
                    MessageBox.Show("Error loading email: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    CloseViewer();
                }
            }
        }

        private void EmlViewer_CloseRequested(object sender, EventArgs e)
        {
            CloseViewer();
        }

        private void CloseViewer()
        {
            ViewerPanel.Visibility = Visibility.Collapsed;
            _isViewerOpen = false;
        }
    }
}
