/*
 * Provides a small window owned by the main window that mirrors the playback controls of whichever
 * playlist viewer is active, either a PlaylistViewer or an HtmlPlaylistViewer. A NowPlaying
 * overload stores the viewer and copies its reader and button data contexts, then fills in channel
 * details taken from the folders page. Previous, next and play/pause clicks are forwarded to the
 * stored viewer. Channel buttons start a channel directly through App.PlayChannel.
 */
using TelmeTo;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrorio
{

    public partial class NowPlayingWindow : Window
    {

        /// <summary>
        /// At most one of these is non-null, because each NowPlaying overload sets one and clears
        /// the other. Forwarded clicks therefore reach the viewer passed in last.
        /// </summary>
        PlaylistViewer Viewer;
        HtmlPlaylistViewer HtmlViewer;

        public NowPlayingWindow()
        {
            // Owner and size limits come from the main window once, at construction, so that
            // window must already exist. Later resizes of the main window are not followed.
            Owner = App.MainAppWindow;
            MaxHeight = App.MainAppWindow.Height;
            MaxWidth = App.MainAppWindow.Width;
            InitializeComponent();
            // Runs after InitializeComponent, which creates these buttons. Both navigation buttons
            // get the same "deactivateinactivity" command.
            btnNext.HandleCommand("deactivateinactivity", null);
            btnPrevious.HandleCommand("deactivateinactivity", null);

        }

        public void Hide_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        public void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (Viewer != null)
            {
                Viewer.btnPrevious_Click(sender, e);
            }
            else if (HtmlViewer != null)
            {
                HtmlViewer.btnPrevious_Click(sender, e);
            }
            // Marked handled even when no viewer is attached, so the click never bubbles past this
            // window.
            e.Handled = true;
        }

        public void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (Viewer != null)
            {
                Viewer.btnNext_Click(sender, e);
            }
            else if (HtmlViewer != null)
            {
                HtmlViewer.btnNext_Click(sender, e);
            }
            e.Handled = true;
        }

        public string CurrentChannel { get; set; } = null;

        void SetVisibility()
        {
            // With no viewer attached, the window is left as it is. Both NowPlaying overloads
            // store a viewer before calling this, so from there it always hides the window.
            if (Viewer == null && HtmlViewer == null) return;

            Hide();
        }

        /// <summary>
        /// Shares the viewer's data contexts instead of copying values, so these buttons bind to
        /// the same objects as the viewer's own buttons. It returns true in every case.
        /// </summary>
        public bool NowPlaying(PlaylistViewer viewer)
        {
            Viewer = viewer;
            HtmlViewer = null;
            SetVisibility();

            DataContext = viewer.m_PlayListReader;
            btnNext.DataContext = viewer.btnNext.DataContext;
            btnPrevious.DataContext = viewer.btnPrevious.DataContext;
            btnNextChannel.DataContext = viewer.btnNextChannel.DataContext;
            // A missing neighbour channel collapses its button; it is shown again once a later
            // item has one.
            btnNextChannel.Visibility = btnNextChannel.DataContext == null ? Visibility.Collapsed : Visibility.Visible;
            btnPreviousChannel.DataContext = viewer.btnPreviousChannel.DataContext;
            btnPreviousChannel.Visibility = btnPreviousChannel.DataContext == null ? Visibility.Collapsed : Visibility.Visible;
            
            SetChannelInfo();
            // Only the WPF viewer supplies a thumbnail. The HTML overload leaves whatever image
            // was shown before.
            ThumbnailImage.Source = viewer.ThumbnailImageWPF.Source;
            return true;
        }

        private void SetChannelInfo()
        {
            // Any null link in this chain yields a null channel. The channel button then collapses
            // and every name and description becomes an empty string.
            var channelInfoPage = App.FoldersPage?.ChannelListPage?.CurrentChannelInfoPage;
            var chnl = channelInfoPage?.CurrentChannel;
            btnChannel.DataContext = chnl;
            if (chnl == null)
            {
                btnChannel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                btnChannel.Visibility = System.Windows.Visibility.Visible;
            }

            txtChannelName.Text = channelInfoPage?.CurrentChannel?.Name ?? "";
            txtChannelOwner.Text = channelInfoPage?.CurrentChannel?.Description ?? "";

            // Both side panels show the current channel, not the neighbour channels held in the
            // channel buttons' data contexts.
            PrevPanelChannelAvatar.DataContext = channelInfoPage?.CurrentChannel;
            txtPrevPanelChannelName.Text = channelInfoPage?.CurrentChannel?.Name ?? "";
            NextPanelChannelAvatar.DataContext = channelInfoPage?.CurrentChannel;
            txtNextPanelChannelName.Text = channelInfoPage?.CurrentChannel?.Name ?? "";
        }

        public bool NowPlaying(HtmlPlaylistViewer viewer)
        {
            Viewer = null;
            HtmlViewer = viewer;
            SetVisibility();

            DataContext = viewer.m_PlayListReader;
            btnNext.DataContext = viewer.btnNext.DataContext;
            btnPrevious.DataContext = viewer.btnPrevious.DataContext;
            btnNextChannel.DataContext = viewer.btnNextChannel.DataContext;
            btnNextChannel.Visibility = btnNextChannel.DataContext == null ? Visibility.Collapsed : Visibility.Visible;
            btnPreviousChannel.DataContext = viewer.btnPreviousChannel.DataContext;
            btnPreviousChannel.Visibility = btnPreviousChannel.DataContext == null ? Visibility.Collapsed : Visibility.Visible;

            SetChannelInfo();

            return true;
        }

        public void btnPrevNextChannel_Click(object sender, RoutedEventArgs e)
        {
            // The channel comes from the DataContext copied from the viewer. A button without one
            // passes null to PlayChannel.
            App.PlayChannel((sender as Button).DataContext as SSChannel);
        }

        public void SetVideoTime(string strTime)
        {
            txtVideoTime.Text = strTime;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }




        private void PlayerButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
            {
                App.Beep("playerbutton is null");
                return;
            }
            // The tag both picks which button to show and names the command sent to the viewer.
            // For example, "play" collapses btnPlay, shows btnPause and then sends "play". Any
            // other tag is sent without changing either button.
            var tag = button.Tag?.ToString();
            if (string.IsNullOrEmpty(tag))
            {
                App.LogException(new Exception("Playbutton has no tag"), null);
                return;
            }
            switch(tag)
            {
                case "play":
                    btnPlay.Visibility = Visibility.Collapsed;
                    btnPause.Visibility = Visibility.Visible;
                    break;
                case "pause":
                    btnPause.Visibility = Visibility.Collapsed;
                    btnPlay.Visibility = Visibility.Visible;
                    break;
            }

            // Lets pending UI work, such as the button swap above, run before the viewer handles
            // the command.
            App.DoEventsWPF();
            if (Viewer != null)
            {
                Viewer.RunCommand(tag);
            }
            else if (HtmlViewer != null) 
            {
                HtmlViewer.RunCommand(tag);
            }
        }
    }
}
