/*
 * A list item template for a channel that passes button clicks and overlay events to its owner
 * through one OverlayEvent. Each event carries the event name, the current DataContext and the
 * template itself. The template also shows download progress and falls back to a stock image when
 * the thumbnail fails to load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace Calrorio
{
    /// <summary>
    /// Interaction logic for VeamChannelListTemplate.xaml
    /// </summary>
    public partial class VeamChannelListTemplate : UserControl
    {
        public delegate void OverlayEventHandler(string strEvent, object DataContext, object Template);
        public event OverlayEventHandler OverlayEvent;

        private void ShareToolbarOverlay_OverlayEvent(string strEvent)
        {
            // The null check skips raising the event when no handler is subscribed.
            if (OverlayEvent != null)
                OverlayEvent(strEvent, this.DataContext, this);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A button with no tag, or with an empty tag, still raises the event, using this
            // placeholder name.
            string strTag = "no command tag";
            Button b = sender as Button;
            if (b != null && b.Tag != null && !String.IsNullOrEmpty(b.Tag.ToString()))
            {
                strTag = b.Tag.ToString();
            }
            ShareToolbarOverlay_OverlayEvent(strTag);
        }
        public VeamChannelListTemplate()
        {
            this.InitializeComponent();
        }

        private void Package_PercentChanged(float percent)
        {

            Action action = delegate
            {
                PercentCompleteProgressBar.Value = percent;
                PercentCompleteProgressBarText.Text = percent.ToString("P0");
            };

            // The progress callback may arrive on another thread, so the UI update is queued to
            // this control's dispatcher. P0 formats a fraction, so 0.5 shows as 50 percent.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }

        private void DownloadNowButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void selectedthumb_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            try
            {
                // If the fallback image cannot be loaded either, the thumbnail is hidden.
                selectedthumb.Source = new BitmapImage(new Uri(App.GetImagePath("Television.png")));
            }
            catch
            {
                selectedthumb.Visibility = Visibility.Collapsed;
            }


        }

        private void ShareToolbarOverlay_OverlayEvent(string strEvent, object param)
        {
            // The overlay's extra parameter is dropped; only the event name is forwarded.
            ShareToolbarOverlay_OverlayEvent(strEvent);
        }
    }
}
