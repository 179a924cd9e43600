using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EllaFen
{
    /// <summary>
    /// Shows a web page's images to pick one from; the picked image's absolute URL is raised as
    /// ImageSelected and the panel closes.
    /// </summary>
    public class ImagePickerPanel : UserControl
    {
        public delegate void ImageSelectedHandler(string imageUrl);
        public event ImageSelectedHandler ImageSelected;

        readonly WrapPanel panel = new WrapPanel();

        public ImagePickerPanel()
        {
            // The picker is capped at 300 pixels high, and any further images scroll.
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 300 };
            Visibility = Visibility.Collapsed;
        }

        public bool IsOpen => Visibility == Visibility.Visible;

        public void ShowLoading()
        {
            panel.Children.Clear();
            panel.Children.Add(new TextBlock { Text = "Loading images...", Margin = new Thickness(4) });
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Relative image URLs are resolved against pageUrl.
        /// </summary>
        public void Show(List<string> imageUrls, string pageUrl)
        {
            panel.Children.Clear();
            // A page URL that is not absolute leaves baseUri null, so only absolute image URLs get
            // a button.
            Uri.TryCreate(pageUrl, UriKind.Absolute, out Uri baseUri);
            foreach (string url in imageUrls)
            {
                Uri uri;
                // An absolute URL is used as it is. Otherwise it is resolved against the page, and
                // a URL that fails both is skipped.
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri) && (baseUri == null || !Uri.TryCreate(baseUri, url, out uri)))
                    continue;
                string imageUrl = uri.AbsoluteUri;
                Button button = new Button { Width = 120, Height = 90, Margin = new Thickness(2), ToolTip = imageUrl };
                try
                {
                    // If creating the image throws, the button shows the URL as text instead of a
                    // thumbnail.
                    button.Content = new Image { Source = new BitmapImage(uri), Stretch = Stretch.Uniform };
                }
                catch (Exception)
                {
                    button.Content = imageUrl;
                }
                button.Click += (s, e) =>
                {
                    // Hiding first clears the buttons, so the handler sees the panel already
                    // closed. imageUrl is captured per button, so the event still carries the
                    // right address.
                    Hide();
                    ImageSelected?.Invoke(imageUrl);
                };
                panel.Children.Add(button);
            }
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
            panel.Children.Clear();
        }
    }
}
