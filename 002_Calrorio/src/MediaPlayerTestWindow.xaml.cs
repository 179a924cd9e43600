/*
 * A test window that loads a theme, then plays a video from a fixed local path once the window has
 * loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Calrorio
{
    public partial class MediaPlayerTestWindow : Window
    {
        public MediaPlayerTestWindow()
        {
            // The theme loads before InitializeComponent so its resources are present when the
            // XAML is parsed.
            App.LoadTheme("Prism");
            InitializeComponent();
        }

        private void MediaElement_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string strPath = @"C:\Users\SampleUser\Desktop\Media\Notes\Thoughts on Business Model.wmv";
            // A missing file only raises a message; the source is still assigned.
            if (!File.Exists(strPath))
            {
                MessageBox.Show("A valid path to a wmv file needs to be indicated in TestWindow.xaml.cs.\r\n\r\nOther file formats might be tested");
            }
            this.Player.Source = strPath;

        }
    }
}
