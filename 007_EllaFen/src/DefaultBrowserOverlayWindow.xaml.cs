/*
 * Hosts overlay controls on top of another window and turns clicks into named overlay events.
 * Buttons and hyperlinks pass their Tag text to OnOverlayEvent, which forwards each name except
 * "log" to OverlayEvent subscribers. "log" instead reveals the event log panel, which stays
 * collapsed from SetWindowToOverlay until then. Actions coming back in through HandleAction are
 * recorded in that log and echoed as the last log entry.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media.Animation;
using System.Web;
using System.Runtime;
using System.Speech.Synthesis;
using System.Net.Security;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for DefaultBrowserOverlayWindow.xaml
    /// </summary>
    public partial class DefaultBrowserOverlayWindow : Window, IOverlayWindow
    {
        private OverlayWindowHelper Helper;

 		public DefaultBrowserOverlayWindow()
        {
            InitializeComponent();
        }

       public void SetWindowToOverlay(Window WindowToOverlay)
        {
            Helper = new OverlayWindowHelper(this, WindowToOverlay, true);
            // The log panel starts hidden and is shown only when a "log" event arrives.
            Events.Visibility = Visibility.Collapsed;
        }

        public void OnOverlayEvent(string strEvent, object param = null)
        {
            // "log" is handled here and returns early, so subscribers never receive it.
            if (strEvent == "log")
            {
                Events.Visibility = Visibility.Visible;
                return;
            }

            if (OverlayEvent != null)
            {
                OverlayEvent(strEvent, param);
            }
        }

        public event OverlayEventHandler OverlayEvent;
        public void HandleAction(string strAction, object param = null)
        {
            Events.LogEvent(strAction, param);
            // A null param still produces the separator, for example "play: ", because
            // concatenating null adds nothing.
            txtLastLogEntry.Text = strAction + ": " + (param == null ? null : param.ToString());
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            OnOverlayEvent("play");
        }

        /// <summary>
        /// The button's Tag text becomes the event name; a sender that is not a Button, or has no
        /// Tag, throws NotImplementedException.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Button;

            if (link == null || link.Tag == null)
            {
                throw new NotImplementedException();
            }

            var strButtonTag = link.Tag.ToString();

            OnOverlayEvent(strButtonTag);
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;

            if (link == null || link.Tag == null)
            {
                throw new NotImplementedException();
            }

            var strButtonTag = link.Tag.ToString();

            OnOverlayEvent(strButtonTag);
        }

    }
}
