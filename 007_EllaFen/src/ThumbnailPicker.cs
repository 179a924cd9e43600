/*
 * Shows image files as clickable thumbnail buttons in a wrap panel, inside a scroll viewer capped
 * at 140 pixels high. Whenever the DataContext changes, ReloadThumbnails clears the panel. If the
 * new context is a VideoEditorViewModel whose ThumbnailsPath exists, it adds each image file
 * there, in path order, through AddThumbnail. Each button keeps its own ThumbnailViewModel, and
 * its click handler passes that model to ThumbnailClickedEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EllaFen
{
    /// <summary>
    /// A row of thumbnail images: those in the bound VideoEditorViewModel's Thumbnails folder and
    /// those added by AddThumbnail. Clicking one raises ThumbnailClickedEvent.
    /// </summary>
    public class ThumbnailPicker : UserControl
    {
        public class ThumbnailViewModel
        {
            public string FilePath { get; set; }
            public Brush BackgroundBrush { get; set; }
        }

        public delegate void ThumbnailClickedEventHandler(ThumbnailViewModel thumbnailViewModel);
        public event ThumbnailClickedEventHandler ThumbnailClickedEvent;

        static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
        readonly WrapPanel panel = new WrapPanel();

        public ThumbnailPicker()
        {
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 140 };
            DataContextChanged += (s, e) => ReloadThumbnails();
        }

        public void ReloadThumbnails()
        {
            panel.Children.Clear();
            VideoEditorViewModel model = DataContext as VideoEditorViewModel;
            if (model == null || !Directory.Exists(model.ThumbnailsPath))
                return;
            // Only files directly in the folder are listed. The extension test lower-cases first,
            // so "Shot.PNG" matches. The files are sorted by full path, which within one folder
            // means by file name.
            foreach (string file in Directory.GetFiles(model.ThumbnailsPath).Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLower())).OrderBy(f => f))
                AddThumbnail(file);
        }

        public void AddThumbnail(string strFilePath)
        {
            ThumbnailViewModel thumbnail = new ThumbnailViewModel { FilePath = strFilePath, BackgroundBrush = new SolidColorBrush(Colors.Black) };
            Button button = new Button { Width = 96, Height = 54, Margin = new Thickness(2), Background = thumbnail.BackgroundBrush, Tag = thumbnail };
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not kept open
                // afterwards. Decoding at 96 pixels wide matches the button width and keeps the
                // memory each thumbnail uses small.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.DecodePixelWidth = 96;
                image.UriSource = new Uri(strFilePath);
                image.EndInit();
                button.Content = new Image { Source = image, Stretch = Stretch.Uniform };
            }
            catch (Exception)
            {
                // When the path cannot form a Uri or the image cannot be loaded, the button shows
                // the file name instead. It stays clickable and keeps the same click handler.
                button.Content = Path.GetFileName(strFilePath);
            }
            button.Click += (s, e) => ThumbnailClickedEvent?.Invoke(thumbnail);
            panel.Children.Add(button);
        }
    }
}
