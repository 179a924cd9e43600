using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Calrorio
{
    public class DonePlayingPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        public event ActionHandler Action;
        public delegate void ActionHandler(string strAction, EventArgs e);
        MediaPlayer VideoPlayer;
        int nCallsToFullScreen;
        bool bVideoStarted;
        DispatcherTimer AdTimer;
        static int m_nCurrentAd;

        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.TextBlock txtDiag;
        internal System.Windows.Controls.Grid AdPlayerPanel;
        internal System.Windows.Controls.Border VideoPlayerPanelBorder;
        internal System.Windows.Controls.Grid VideoPlayerPanel;
        internal System.Windows.Controls.Image ThumbnailImageWPF;
        internal System.Windows.Controls.Grid InteractionPanel;
        internal System.Windows.Controls.Image DonePlayingThumbnail;
        internal System.Windows.Controls.TextBlock txtSkipAd;
        internal System.Windows.Controls.StackPanel RatingsPanel;
        internal System.Windows.Controls.Grid ThumbsDown;
        internal System.Windows.Controls.Grid ThumbsUp;
        private bool _contentLoaded;

        public DonePlayingPanel()
        {
            this.InitializeComponent();
            SetupAdPlayer();
            ShowInteractionPanel();
        }
        private void ShowAdPanel()
        {
            InteractionPanel.Opacity = 1.0;
            AdPlayerPanel.Opacity = 1.0;
            PlaylistViewer.ShrinkPanel(InteractionPanel);
            PlaylistViewer.GrowPanel(AdPlayerPanel);
        }
        public void FullScreen(bool bFull)
        {
            if (!bVideoStarted)
            {
                txtDiag.Text = "video hasn't started";
                return;
            }
            InteractionPanel.Opacity = 0.0;
            InteractionPanel.Visibility = Visibility.Visible;
            if (!bFull)
            {
                txtDiag.Text = "not full screen";
                InteractionPanel.Opacity = 0.9;
            }
            else
            {
                txtDiag.Text = "full screen";
                InteractionPanel.Opacity = 0;
            }
            txtDiag.Text += ": " + nCallsToFullScreen.ToString();
        }


        private void ShowInteractionPanel()
        {
            InteractionPanel.Opacity = 0.95;
            AdPlayerPanel.Opacity = 0.6;
            PlaylistViewer.GrowPanel(InteractionPanel);
            PlaylistViewer.ShrinkPanel(AdPlayerPanel);
        }


        /// <summary>
        /// doesnt actually stop video
        /// </summary>
        public void StopAdTimer()
        {
            if (this.AdTimer != null)
                this.AdTimer.Stop();
        }

        /// <summary>
        /// timer for 4 seconds
        /// when timer ends, the ad panel is shown and the next ad (m_nCurrentAd) is played.
        /// </summary>
        public void StartAdTimer()
        {
            SetupAdPlayer();
            bVideoStarted = false;
            string strURI = GetNextAd();
            if (string.IsNullOrEmpty(strURI))
                txtSkipAd.Visibility = System.Windows.Visibility.Hidden;
            else
                txtSkipAd.Visibility = System.Windows.Visibility.Visible;
            StopAdTimer();
            AdTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(4) };
            AdTimer.Tick += (object sender, EventArgs args) =>
            {
                bVideoStarted = true;
                ShowAdPanel();
                if (string.IsNullOrEmpty(strURI))
                    VideoPlayer_MediaEnded(null, null);
                else
                    this.VideoPlayer.PlayMedia(strURI);
                ((DispatcherTimer)sender).Stop();
            };
            AdTimer.Start();
        }

        private string GetNextAd()
        {
            DirectoryInfo di = new DirectoryInfo(App.GetPackageStoragePath("Ads"));
            int dircCount = di.GetDirectories().Count();
            if (dircCount == 0)
                return null;

            if (m_nCurrentAd >= dircCount)
                m_nCurrentAd = 0;
            FileInfo[] fia = di.GetDirectories()[m_nCurrentAd++].GetFiles();
            foreach (FileInfo fi in fia)
            {
                if (fi.Extension.ToLower().EndsWith("mp4"))
                    return fi.FullName;
            }
            return null;
        }

        public void SetupAdPlayer()
        {
            if (VideoPlayer != null)
            {
                VideoPlayer.MediaEnded -= VideoPlayer_MediaEnded;
                VideoPlayer.Stop();
                VideoPlayerPanel.Children.Remove(VideoPlayer);
            }
            VideoPlayer = new MediaPlayer();
            VideoPlayer.ShowToolBar = false;
            VideoPlayer.MediaEnded += VideoPlayer_MediaEnded;
            var width = new System.Windows.Data.Binding
            {
                Source = VideoPlayerPanelBorder,
                Path = new PropertyPath("ActualWidth"),
                Mode = System.Windows.Data.BindingMode.OneWay,
            };
            VideoPlayer.SetBinding(System.Windows.Controls.Control.WidthProperty, width);
            ThumbnailImageWPF.SetBinding(System.Windows.Controls.Control.WidthProperty, width);
            var height = new System.Windows.Data.Binding
            {
                Source = VideoPlayerPanelBorder,
                Path = new PropertyPath("ActualHeight"),
                Mode = System.Windows.Data.BindingMode.OneWay,
            };
            VideoPlayer.SetBinding(System.Windows.Controls.Control.HeightProperty, height);
            ThumbnailImageWPF.SetBinding(System.Windows.Controls.Control.HeightProperty, height);
            VideoPlayerPanel.Children.Add(VideoPlayer);
        }
        void VideoPlayer_MediaEnded(object sender, EventArgs e)
        {
            bVideoStarted = false;
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.InteractionPanel.Opacity = 0.8;
            string strButtonLabel = (sender as System.Windows.Controls.Button).Tag.ToString();
            if (VideoPlayer != null)
                VideoPlayer.Stop();
            if (this.Action != null)
                this.Action(strButtonLabel.ToLower(), null);
            bVideoStarted = false;
        }

        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            ShowInteractionPanel();
        }
        private void LayoutRoot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowInteractionPanel();
        }

        private void RatingControl_RatingChanged(int rating, EventArgs e)
        {
            if (rating > 2)
                this.ThumbsUp.Visibility = System.Windows.Visibility.Visible;
            else
                this.ThumbsDown.Visibility = System.Windows.Visibility.Visible;
            App.PlaySound("beep");
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (object sender, EventArgs args) =>
            {
                if (this.Action != null)
                    this.Action("rating_changed", null);
                timer.Stop();
            };
            timer.Start();
        }

        private void NoRating_Click(object sender, RoutedEventArgs e)
        {
            this.Action?.Invoke("rating_changed", null);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/Mitaren;component/doneplayingpanel.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
                    return;
                case 2:
                    this.txtDiag = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 3:
                    this.AdPlayerPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 4:
                    this.VideoPlayerPanelBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 5:
                    this.VideoPlayerPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 6:
                    this.ThumbnailImageWPF = ((System.Windows.Controls.Image)(target));
                    return;
                case 7:
                    this.InteractionPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 8:
                    this.DonePlayingThumbnail = ((System.Windows.Controls.Image)(target));
                    return;
                case 9:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
                    return;
                case 10:
                    this.txtSkipAd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 11:
                    this.RatingsPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 12:
                    this.ThumbsDown = ((System.Windows.Controls.Grid)(target));
                    return;
                case 13:
                    this.ThumbsUp = ((System.Windows.Controls.Grid)(target));
                    return;
                case 14:
                    ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.NoRating_Click);
                    return;
                case 15:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
                    return;
                case 16:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
                    return;
                case 17:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
                    return;
                case 18:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
                    return;
                case 19:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
                    return;
                case 20:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
