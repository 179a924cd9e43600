/*
 * Tab-list entry control that turns clicks on its buttons into ButtonClick events, and shows a
 * default thumbnail when its image fails to load. Each button's Uid is the command string, and the
 * button itself is passed on as the parameter.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for BrowserTabListItem.xaml
    /// </summary>
    public partial class BrowserTabListItem : UserControl
    {
        public event ButtonClickDelegate ButtonClick;
        public delegate void ButtonClickDelegate(string strCommand, object param);

        public BrowserTabListItem()
        {
            InitializeComponent();
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            string strCommand = button.Uid.ToString();

            if (this.ButtonClick != null)
                this.ButtonClick(strCommand, button);

            // Marking the event handled stops it from bubbling on to parent elements.
            e.Handled = true;
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            var image = sender as Image;
            // When the error message contains "resolved", the image is left as it is instead of
            // being replaced.
            if (e.ErrorException.Message.Contains("resolved"))
                return;

            image.Source = new BitmapImage(new Uri(WebPageData.defaultThumbnail));            
        }
    }
}
