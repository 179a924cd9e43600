/*
 * A self-contained media player control that loads a local file, plays, pauses, stops and seeks
 * it, and animates its own size with playback state. A 250 ms timer copies the player's position
 * into the Position dependency property and the elapsed slider. Each change of Position above zero
 * enlarges the video area and raises PositionChanged. Pause, Stop and media end shrink it back to
 * the size measured at load and stop the timer. The timer's enabled state doubles as the "is
 * playing" flag used when a seek drag finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Windows.Media.Animation;

namespace Calrorio
{
    public partial class MiniMediaPlayer : UserControl
    {
        /// <summary>
        /// Ticks every 250 ms while running; it is started by Play and by a successful LoadMedia,
        /// and stopped by Pause and Stop.
        /// </summary>
        private DispatcherTimer PositionTimer;
        /// <summary>
        /// True while the user drags the elapsed slider, so UpdatePosition does not move the thumb
        /// out from under the mouse.
        /// </summary>
        private bool _isDragging;
        private bool _wasPlayingBeforeDrag;
        /// <summary>
        /// Base video size captured at load; the large size is twice these and the normal size is
        /// these values.
        /// </summary>
        private double _height;
        private double _width;
        private bool _FullScreen = false;
        public MiniMediaPlayer()
        {
            InitializeComponent();
            PositionTimer = new DispatcherTimer();
            PositionTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            PositionTimer.Tick += new EventHandler(UpdatePosition);
            this.mediaPlayerMain.BufferingStarted += new RoutedEventHandler(mediaPlayerMain_BufferingStarted);
            this.mediaPlayerMain.BufferingEnded += new RoutedEventHandler(mediaPlayerMain_BufferingEnded);
        }

        private void mediaPlayerMain_BufferingEnded(object sender, RoutedEventArgs e)
        {
        }

        private void mediaPlayerMain_BufferingStarted(object sender, RoutedEventArgs e)
        {
        }

        public bool IsBuffering
        {
            get
            {
                return mediaPlayerMain.IsBuffering;
            }
        }
        private string FormatTimeSpan(TimeSpan span)
        {
            // Only the time-of-day part is formatted, so 1 h 2 min 3 s prints "01:02:03" and any
            // whole days are not shown.
            DateTime dt = new DateTime(span.Ticks);
            return dt.ToString("HH:mm:ss");
        }

        public void UpdatePosition(object sender, EventArgs e)
        {
            // Setting Position here runs OnPositionPropertyChanged on every tick, which keeps the
            // large size and notifies PositionChanged listeners.
            Position = mediaPlayerMain.Position;
            if (!_isDragging)
            {
                this.sliderTimeElapsed.Value = this.Position.TotalMilliseconds;
            }
            // Example: 65 s into a 200 s file gives "(00:01:05/00:03:20)", with "***" appended
            // while buffering.
            txtPosition.Text = "(" + FormatTimeSpan(this.Position) + "/" + FormatTimeSpan(this.MediaLength) + ")";
            if (this.mediaPlayerMain.IsBuffering)
            {
                txtPosition.Text += "***";
            }
        }

        /// <summary>
        /// Holds the length taken from the opened media; it is zero until MediaOpened succeeds.
        /// </summary>
        public static DependencyProperty MediaLengthProperty = DependencyProperty.Register("MediaLength", typeof(TimeSpan), typeof(MiniMediaPlayer), new FrameworkPropertyMetadata(new TimeSpan(0, 0, 0)));

        private void sliderTimeElapsed_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            _isDragging = true;
            // A running timer is taken as "playing", so a file loaded by LoadMedia but never
            // started also resumes after the drag.
            _wasPlayingBeforeDrag = PositionTimer.IsEnabled;
            mediaPlayerMain.Pause();
        }
        private void sliderTimeElapsed_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            _isDragging = false;
            // Slider values are milliseconds; 90500.7 truncates to 90500, so the seek lands at 1
            // min 30.5 s.
            int pos = (int)sliderTimeElapsed.Value;
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, pos);
            mediaPlayerMain.Position = ts;
            if (_wasPlayingBeforeDrag)
            {
                Play();
            }
        }

        public void Stop()
        {
            mediaPlayerMain.Stop();
            // Shrinks to the normal size before the timer stops; with no video the resize does
            // nothing.
            ResizeMediaPlayerHeight(false);
            PositionTimer.Stop();
        }

        public bool FullScreen
        {
            get
            {
                return _FullScreen;
            }
            set
            {
                // The resize runs while the old FullScreen value is still in place, so it uses the
                // previous mode's target size.
                ResizeMediaPlayerHeight(false);
                _FullScreen = value;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Pins the border to its first laid-out size so later animations have a fixed base to
            // double or restore.
            this.mediaPlayerBorder.Height = _height = this.mediaPlayerBorder.ActualHeight;
            this.mediaPlayerBorder.Width = _width = this.mediaPlayerBorder.ActualWidth;
        }

        private void ResizeMediaPlayerHeight(bool bLarge = false)
        {
            // Audio-only media keeps its current size, since there is no video area to grow.
            if (this.mediaPlayerMain.HasVideo == false)
                return;
            double dHeight;
            double dWidth;
            if (FullScreen)
            {
                // Full screen takes priority over bLarge and uses the application's screen size.
                dHeight = App.ScreenHeight;
                dWidth = App.ScreenWidth;
            }
            else if (bLarge)
            {
                // Example: a 200 x 150 base becomes 400 x 300.
                dHeight = _height * 2;
                dWidth = _width * 2;
            }
            else
            {
                dHeight = _height;
                dWidth = _width;
            }

            TimeSpan ts = new TimeSpan(0, 0, 0, 0, 600);
            // Each animation starts at the current rendered size, so a resize begun mid-animation
            // continues smoothly from where it is.
            var heightAnimation = new DoubleAnimation(this.mediaPlayerBorder.ActualHeight, dHeight, new Duration(ts));
            this.mediaPlayerBorder.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
            // The same animation drives both the border and the control itself, so the control
            // grows with its video area.
            this.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);

            var widthAnimation = new DoubleAnimation(this.mediaPlayerBorder.ActualWidth, dWidth, new Duration(ts));
            this.mediaPlayerBorder.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
            this.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
        }
        public void Pause()
        {
            mediaPlayerMain.Pause();
            ResizeMediaPlayerHeight(false);
            PositionTimer.Stop();
        }
        public TimeSpan MediaLength
        {
            get { return (TimeSpan)GetValue(MediaLengthProperty); }
            set { SetValue(MediaLengthProperty, value); }
        }

        public static DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(TimeSpan), typeof(MiniMediaPlayer), new FrameworkPropertyMetadata(OnPositionPropertyChanged));
        public delegate void PositionChangedEventHandler(TimeSpan Position);
        public event PositionChangedEventHandler PositionChanged;
        public void FirePositionChanged()
        {
            if (this.PositionChanged != null)
            {
                this.PositionChanged(this.Position);
            }
        }
        /// <summary>
        /// Sizing and the event are skipped at zero, so resetting Position to the start neither
        /// enlarges the player nor notifies listeners.
        /// </summary>
        private static void OnPositionPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MiniMediaPlayer mmp = (source as MiniMediaPlayer);
            if (mmp.Position.TotalMilliseconds > 0)
            {
                mmp.ResizeMediaPlayerHeight(true);
                mmp.FirePositionChanged();
            }
        }

        public TimeSpan Position
        {
            get { return (TimeSpan)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(MiniMediaPlayer), new FrameworkPropertyMetadata(OnSourcePropertyChanged));

        public string Source
        {
            get
            {
                if (GetValue(SourceProperty) == null)
                {
                    return null;
                }
                return GetValue(SourceProperty).ToString();
            }
            // When set from code, SetValue already loads through OnSourcePropertyChanged and
            // LoadMedia runs again afterwards; a binding sets the dependency property directly, so
            // only the callback loads.
            set
            {
                SetValue(SourceProperty, value);
                if (value == null)
                {
                    return;
                }
                LoadMedia(value);
            }
        }

        private static void OnSourcePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as MiniMediaPlayer).LoadMedia((source as MiniMediaPlayer).Source);
        }

        public void Play()
        {
            mediaPlayerMain.Play();
            PositionTimer.Start();
            // The volume is reapplied on every play because ChangeMediaVolume runs only when the
            // slider moves.
            mediaPlayerMain.Volume = sliderVolume.Value;
        }

        public void LoadMedia(string strURI)
        {
            if (strURI == null)
            {
                return;
            }
            // The check ignores case, so ".MP3" also shows the audio image in place of video.
            if (strURI.ToLower().EndsWith(".mp3"))
            {
                this.AudioImage.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.AudioImage.Visibility = System.Windows.Visibility.Hidden;
            }
            // Only existing local files are loaded; otherwise the previous source and timer state
            // stay as they were.
            if (System.IO.File.Exists(strURI))
            {
                // The path is made absolute because the Uri constructor used here needs an
                // absolute location.
                mediaPlayerMain.Source = new Uri(System.IO.Path.GetFullPath(strURI));
                PositionTimer.Start();
            }
        }

        public delegate void MediaEndedHandler(object sender, EventArgs e);
        public event MediaEndedHandler MediaEnded;

        private void mediaPlayerMain_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Stops and shrinks first, then forwards the player's own sender and arguments to
            // subscribers.
            Stop();
            if (this.MediaEnded != null)
            {
                MediaEnded(sender, e);
            }
        }
        private void mediaPlayerMain_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // NaturalDuration.TimeSpan throws when the media reports no duration; the catch
                // shows that message instead of letting it escape the handler.
                MediaLength = mediaPlayerMain.NaturalDuration.TimeSpan;
                // Both sliders work in milliseconds, so their maximum is the length in
                // milliseconds.
                sliderTime.Maximum = mediaPlayerMain.NaturalDuration.TimeSpan.TotalMilliseconds;
                sliderTimeElapsed.Maximum = mediaPlayerMain.NaturalDuration.TimeSpan.TotalMilliseconds;
                sliderTimeElapsed.IsEnabled = mediaPlayerMain.IsLoaded;
                sliderTime.IsEnabled = mediaPlayerMain.IsLoaded;
                sliderVolume.IsEnabled = mediaPlayerMain.IsLoaded;
            }
            catch (Exception ex)
            {
                txtMessage.Text = ex.Message;
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            this.Stop();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            this.Pause();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            this.Play();
        }

        private void ucMediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the video border hidden at load, and replaces the "ButtonStyle" resource with
            // the "btn3DStyle" resource.
            this.mediaPlayerBorder.Visibility = Visibility.Hidden;
            Style btn3DStyle = this.FindResource("btn3DStyle") as Style;
            Resources["ButtonStyle"] = btn3DStyle;
        }

        /// <summary>
        /// Seeks whenever sliderTime's value changes, whether by user input or by code, using whole
        /// milliseconds.
        /// </summary>
        private void SeekToMediaPosition(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            int pos = (int)sliderTime.Value;
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, pos);
            mediaPlayerMain.Position = ts;
        }

        private void ChangeMediaVolume(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            mediaPlayerMain.Volume = sliderVolume.Value;
        }

        private void btnMediaPlayerMain_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
