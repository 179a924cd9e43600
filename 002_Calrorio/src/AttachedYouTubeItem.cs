/*
 * Displays an attached YouTube item whose data comes from the AttachmentListItem in its
 * DataContext. It forwards preview requests to the enclosing ComposePackagePage and opens the
 * item's URL from its hyperlink. A fallback logo is collapsed once a thumbnail loads and shown
 * again when the thumbnail fails.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using EllaFen;

namespace Calrorio
{
	public partial class AttachedYouTubeItem : UserControl, System.Windows.Markup.IComponentConnector
	{
		public AttachedYouTubeItem()
		{
			InitializeComponent();
		}

		private void ViewButton_Click(object sender, RoutedEventArgs e)
		{
			AttachmentListItem item = this.DataContext as AttachmentListItem;
			if (item == null)
				return;

			// Preview is handed to the nearest ComposePackagePage in the visual tree; nothing
			// happens if there is none.
			ComposePackagePage page = ComposePackagePage.FindFromVisualTree(this);
			if (page != null)
				page.OpenPreviewForItem(item);
		}

		private void Thumbnail_Loaded(object sender, RoutedEventArgs e)
		{
			Image imgControl = sender as Image;
			// A thumbnail with a null Source leaves the logo's visibility unchanged.
			if ((imgControl != null) && (imgControl.Source != null))
				// Hide the logo when a custom image is set
				YoutubeFallbackLogo.Visibility = Visibility.Collapsed;
		}

		private void Thumbnail_ImageFailed(object sender, ExceptionRoutedEventArgs e)
		{
			// Show the YouTube logo as a fallback when the stored image fails to load
			YoutubeFallbackLogo.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// An unbound item or an empty URL leaves the click without effect.
		/// </summary>
		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			AttachmentListItem item = this.DataContext as AttachmentListItem;
			if (item != null && !string.IsNullOrEmpty(item.URL))
				App.NavigateURL(item.URL);
		}
	}
}
