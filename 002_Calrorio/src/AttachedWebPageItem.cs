/*
 * Displays an attached web page as a list item whose data comes from the AttachmentListItem in its
 * DataContext. The view buttons prepare the app's browser window for this control's window, then
 * navigate to the item's URL, local HTML file or PDF. Preview is handed to the nearest
 * ComposePackagePage up the visual tree. The thumbnail picker extracts images from the page's URL
 * and writes the chosen one into the item's LinkThumbnail.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using EllaFen;

namespace Calrorio
{
	public partial class AttachedWebPageItem : UserControl, System.Windows.Markup.IComponentConnector
	{
		public AttachedWebPageItem()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Does nothing when the DataContext is not an AttachmentListItem or no ComposePackagePage
		/// encloses this control.
		/// </summary>
		private void ViewButton_Click(object sender, RoutedEventArgs e)
		{
			AttachmentListItem item = this.DataContext as AttachmentListItem;
			if (item == null)
				return;

			ComposePackagePage page = ComposePackagePage.FindFromVisualTree(this);
			if (page != null)
				page.OpenPreviewForItem(item);
		}

		private void Thumbnail_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void RatingsAndCommentsAttachment_ButtonClick(RatingsAndCommentsData data)
		{
			// The browser window is initialised against this control's window before each
			// navigation; the button handlers below follow the same order.
			App.InitMitarenBrowserWindow(Window.GetWindow(this));
			App.NavigateURL(data.Url);
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			App.NavigateURL((this.DataContext as AttachmentListItem).URL);
		}

		private void btnView_Click(object sender, RoutedEventArgs e)
		{
			AttachmentListItem item = this.DataContext as AttachmentListItem;
			if (item == null)
				return;

			// Prefers the saved HTML copy over the live URL: an item with both opens the HTML
			// file, one with neither does nothing.
			string urlToNavigate = !string.IsNullOrEmpty(item.HtmlFilePath) ? item.HtmlFilePath : item.URL;
			if (!string.IsNullOrEmpty(urlToNavigate))
			{
				App.InitMitarenBrowserWindow(Window.GetWindow(this));
				App.NavigateURL(urlToNavigate);
			}
		}

		private void btnViewPdf_Click(object sender, RoutedEventArgs e)
		{
			AttachmentListItem item = this.DataContext as AttachmentListItem;
			if (item != null && !string.IsNullOrEmpty(item.PdfFilePath))
			{
				App.InitMitarenBrowserWindow(Window.GetWindow(this));
				App.NavigateURL(item.PdfFilePath);
			}
		}

		private void btnViewHtml_Click(object sender, RoutedEventArgs e)
		{
			AttachmentListItem item = this.DataContext as AttachmentListItem;
			if (item != null && !string.IsNullOrEmpty(item.HtmlFilePath))
			{
				App.InitMitarenBrowserWindow(Window.GetWindow(this));
				App.NavigateURL(item.HtmlFilePath);
			}
		}

		private void btnNavigate_Click(object sender, RoutedEventArgs e)
		{
			AttachmentListItem item = this.DataContext as AttachmentListItem;
			if (item != null && !string.IsNullOrEmpty(item.URL))
			{
				App.InitMitarenBrowserWindow(Window.GetWindow(this));
				App.NavigateURL(item.URL);
			}
		}

		private void Thumbnail_ImageFailed(object sender, ExceptionRoutedEventArgs e)
		{
		}

		/// <summary>
		/// A second click while the picker is open closes it instead of reloading.
		/// </summary>
		private async void ChooseThumbnail_Click(object sender, RoutedEventArgs e)
		{
			if (ThumbnailPickerControl.IsOpen)
			{
				ThumbnailPickerControl.Hide();
				return;
			}

			AttachmentListItem item = this.DataContext as AttachmentListItem;
			if (item == null || string.IsNullOrEmpty(item.URL))
				return;

			// Removing before adding keeps exactly one ImageSelected subscription however often
			// the button is clicked.
			ThumbnailPickerControl.ImageSelected -= ThumbnailPickerControl_ImageSelected;
			ThumbnailPickerControl.ImageSelected += ThumbnailPickerControl_ImageSelected;
			// The loading state shows while the extraction is awaited; if no images are found the
			// picker closes rather than showing an empty list.
			ThumbnailPickerControl.ShowLoading();

			List<string> images = await WebPageImageExtractor.ExtractImagesAsync(item.URL);
			if (images.Count > 0)
				ThumbnailPickerControl.Show(images, item.URL);
			else
				ThumbnailPickerControl.Hide();
		}

		/// <summary>
		/// Writes the chosen image into the item that is bound when the selection arrives; nothing
		/// happens if none is bound.
		/// </summary>
		private void ThumbnailPickerControl_ImageSelected(string imageUrl)
		{
			AttachmentListItem item = this.DataContext as AttachmentListItem;
			if (item == null)
				return;

			item.LinkThumbnail = imageUrl;
		}
	}
}
