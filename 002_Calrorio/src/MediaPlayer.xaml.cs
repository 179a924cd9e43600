/*
 * Wraps a WPF MediaElement in a user control with toolbar, seek slider, elapsed-time slider,
 * volume slider and keyboard shortcuts. PlayMedia (or assigning Source) loads a local file and,
 * once the element is loaded, starts playback, a one-second position timer and a one-second
 * inactivity timer. Each position tick copies the element's position into the Position property,
 * the sliders and the time text, then raises Tick. The inactivity timer counts seconds since the
 * last mouse activity and reports through OnUserAction whether the player has gone idle. Moving
 * the seek slider starts a one-second timer that seeks once the slider has stopped changing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.ComponentModel;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for MediaPlayer.xaml
    /// </summary>
    public partial class MediaPlayer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Setting this through the wrapper raises PropertyChanged only when the colour differs;
        /// bindings and styles call SetValue directly, so they do not raise it.
        /// </summary>
        public static readonly DependencyProperty OverlayBackgroundColorProperty = DependencyProperty.Register("OverlayBackgroundColor", typeof(Color), typeof(MediaPlayer), new FrameworkPropertyMetadata(default(Color)));
        public static DependencyProperty MediaLengthProperty = DependencyProperty.Register("MediaLength", typeof(TimeSpan), typeof(MediaPlayer), new FrameworkPropertyMetadata(new TimeSpan(0, 0, 0)));
        /// <summary>
        /// Holds the position read on the last timer tick; assigning it does not move the player,
        /// since nothing here maps it back to the MediaElement.
        /// </summary>
        public static DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(TimeSpan), typeof(MediaPlayer), new FrameworkPropertyMetadata(new TimeSpan(0, 0, 0)));
        public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(MediaPlayer), new FrameworkPropertyMetadata(""));

        public delegate void OnUserActionEventHandler(bool bFull, Border ToolbarBorder);
        /// <summary>
        /// A public delegate field rather than an event, so an assignment replaces every handler
        /// already attached. It receives true once the idle limit is passed, otherwise false.
        /// </summary>
        public OnUserActionEventHandler OnUserAction;

        /// <summary>
        /// Idle limit in seconds; see the inactivity timer for how the count is compared with it.
        /// </summary>
        public int SecondsUntilUserAction = 5;

        private DispatcherTimer PositionTimer;
        private DispatcherTimer UserActionTimer;
        private DispatcherTimer SeekTimer;

        private TimeSpan LastPosition;

        public Color OverlayBackgroundColor
        {
            get
            {
                return (Color)GetValue(OverlayBackgroundColorProperty);
            }
            set
            {
                if (value != (Color)GetValue(OverlayBackgroundColorProperty))
                {
                    SetValue(OverlayBackgroundColorProperty, value);
                    OnPropertyChanged(new PropertyChangedEventArgs("OverlayBackgroundColor"));
                }
            }
        }

        //dependency property changed
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        //"Intercept" Routed Events
        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);
        public event ButtonEventHandler ButtonClicked;
        void Button_Click(object sender, RoutedEventArgs e)
        {
            ButtonClicked?.Invoke(sender, e);
        }

        #region CTOR
        public MediaPlayer()
        {
            InitializeComponent();

            PositionTimer = new DispatcherTimer();
            PositionTimer.Interval = new TimeSpan(0, 0, 1);
            PositionTimer.Tick += PositionTimer_Tick;

        }

        string FormatTimeSpan(TimeSpan span)
        {
            try
            {
                // Only the time-of-day part of this DateTime is formatted, so a span of a day or
                // more wraps: 1h 2m 3s gives "01:02:03", while 25h gives "01:00:00". Negative
                // ticks make the DateTime constructor throw, which lands in the fallback.
                DateTime d = new DateTime(span.Ticks);
                return d.ToString("HH:mm:ss");
            }
            catch
            {
                return "H?:m?:s?";
            }

        }

        public State CurrentState
        {
            get
            {
                // Playing versus paused is inferred from movement: if Position has not changed
                // since LastPosition the state reads as paused. LastPosition holds the position
                // from the previous tick, so the state reflects movement over the last second.
                return ((Position - LastPosition) == new TimeSpan(0) ? State.paused : State.playing);
            }
        }



        private void mediaPlayerMain_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UserAction();
        }

        private void PositionTimer_Tick(object sender, EventArgs e)
        {
            // LastPosition must be saved before Position is overwritten, because CurrentState
            // compares the two.
            LastPosition = Position;
            Position = mediaPlayerMain.Position;
            sliderTimeElapsed.Value = Position.TotalMilliseconds;
            // The seek slider is left alone while it has focus so a value the user is dragging to
            // is not overwritten before the seek timer applies it.
            if (!sliderTime.IsFocused)
            {
                sliderTime.Value = Position.TotalMilliseconds;
            }         
            txtPosition.Text = FormatTimeSpan(Position) + " / " + FormatTimeSpan(MediaLength);
            Tick?.Invoke(CurrentState, Position, MediaLength);
        }

        public delegate void TickEventHandler(State state, TimeSpan position, TimeSpan medialength);
        public event TickEventHandler Tick;

        public void Stop()
        {
            mediaPlayerMain.Stop();
            IsPlaying = false;
            PositionTimer.Stop();
        }


        public enum State { playing, paused }

        public TimeSpan MediaLength
        {
            get { return (TimeSpan)GetValue(MediaLengthProperty); }
            set { SetValue(MediaLengthProperty, value); }
        }

        public TimeSpan Position
        {
            get { return (TimeSpan)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public string Source
        {
            set
            {
                SetValue(SourceProperty, value);
                // Starting the idle count at the limit rather than at 0 makes the player report
                // idle on the second tick instead of the seventh, unless the mouse moves first.
                SecondsSinceLastUserAction = 5;
                PlayMedia(value);

            }
        }

        /// <summary>
        /// Static, so one count is shared by every MediaPlayer instance.
        /// </summary>
        private static int SecondsSinceLastUserAction = 5;
        private void StartUserActionTimer()
        {
            // A new timer is created on each call; the earlier one is stopped first.
            if (UserActionTimer != null)
                UserActionTimer.Stop();
            UserActionTimer = new DispatcherTimer();
            UserActionTimer.Interval = new TimeSpan(0, 0, 1);
            UserActionTimer.Tick += delegate
            {

                if (OnUserAction != null)
                {
                    // The comparison uses the value before the increment. With the limit at 5 and
                    // the count reset to 0, ticks one to six report false and show one to six
                    // dots; the seventh sees 6 > 5 and reports true, and so does every later tick
                    // until activity resets the count. While OnUserAction is null nothing is
                    // counted.
                    if (SecondsSinceLastUserAction++ > SecondsUntilUserAction)
                    {
                        OnUserAction.Invoke(true, ToolBarBorder);
                        return;
                    }
                    txtTicks.Text = new System.String('.', SecondsSinceLastUserAction);
                    OnUserAction.Invoke(false, ToolBarBorder);
                    return;
                }

            };
            UserActionTimer.Start();
        }

        private void UserAction()
        {
            // Resets the shared idle count and reports activity at once, without waiting for the
            // next timer tick.
            SecondsSinceLastUserAction = 0;
            OnUserAction?.Invoke(false, ToolBarBorder);  
        }

        #endregion CTOR

        #region METHODS
        public void PlayMedia(string strURI)
        {
            // Empty input and paths that do not name an existing file are ignored with no status
            // message.
            if (String.IsNullOrEmpty(strURI))
            {
                return;
            }


            // Verify we have the file
            if (!System.IO.File.Exists(strURI))
            {
                return;
            }

            // Play starts from the element's Loaded event, so playback begins only once the
            // MediaElement is loaded; if it is already loaded, playback starts at once. The
            // handler is added on every call and never removed, so
            // each assignment adds another handler if Loaded fires again.
            mediaPlayerMain.Loaded += MediaPlayerMain_Loaded;
            // GetFullPath resolves a relative path against the process's current directory before
            // it becomes a URI.
            mediaPlayerMain.Source = new System.Uri(System.IO.Path.GetFullPath(strURI));
            if (mediaPlayerMain.IsLoaded)
            {
                MediaPlayerMain_Loaded(mediaPlayerMain, new RoutedEventArgs());
            }

        }

        private void MediaPlayerMain_Loaded(object sender, RoutedEventArgs e)
        {

            mediaPlayerMain.Play();
            IsPlaying = true;
            // The position timer only runs while playback is started through this method, Play or
            // the Loaded handler; the toolbar buttons do not start or stop it.
            PositionTimer.Start();
            // Each call replaces the inactivity timer, so loading a second file does not leave two
            // timers counting.
            StartUserActionTimer();
        }


        public delegate void MediaEndedHandler(object sender, EventArgs e);
        public event MediaEndedHandler MediaEnded;
        private void Player_MediaEnded(object sender, EventArgs e)
        {
            MediaEnded?.Invoke(sender, e);
        }

        #endregion METHODS

        #region EVENT HANDLERS
        private void mediaPlayerMain_MediaEnded(object sender, RoutedEventArgs e)
        {
            mediaPlayerMain.Stop();
            IsPlaying = false;
            if (MediaEnded != null)
                MediaEnded(sender, e);
        }

        private void mediaPlayerMain_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // Duration.TimeSpan throws when the duration has no time value, for example before
                // it is known or for a stream; the catch puts that message in the status text and
                // leaves the sliders unchanged.
                MediaLength = mediaPlayerMain.NaturalDuration.TimeSpan;
                // Both sliders work in milliseconds, matching the values the position timer
                // writes.
                sliderTime.Maximum = mediaPlayerMain.NaturalDuration.TimeSpan.TotalMilliseconds;
                sliderTimeElapsed.Maximum = mediaPlayerMain.NaturalDuration.TimeSpan.TotalMilliseconds;
                sliderTime.IsEnabled = mediaPlayerMain.IsLoaded;
                sliderVolume.IsEnabled = mediaPlayerMain.IsLoaded;
            }
            catch (Exception ex)
            {
                txtStatus.Text = ex.Message;
                return;
            }

        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            mediaPlayerMain.Stop();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            mediaPlayerMain.Pause();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            mediaPlayerMain.Play();
            // The volume is taken from the slider again here, so playback resumes at whatever
            // level the slider shows.
            mediaPlayerMain.Volume = (Double)sliderVolume.Value;
        }

        #endregion EVENT HANDLERS

        private void ucMediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            // The border is hidden once on load; the toolbar itself is shown or collapsed through
            // ShowToolBar.
            mediaPlayerBorder.Visibility = Visibility.Hidden;
            SecondsSinceLastUserAction = 5;
            // FindResource throws if no resource with this key is reachable from the control.
            Style buttonStyle = FindResource("btn3DStyle") as Style;
            Resources["ButtonStyle"] = buttonStyle;

        }

        private void SeekToMediaPosition(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            // Equal values mean the change came from the position timer keeping the two sliders in
            // step, not from the user, so no seek is scheduled.
            if (sliderTime.Value == sliderTimeElapsed.Value)
                return;

            if (SeekTimer != null)
            {
                SeekTimer.Stop();
            }
            // Each slider change restarts a fresh one-second timer, so the seek runs only after
            // the slider has been still for a second.
            SeekTimer = new DispatcherTimer();
            SeekTimer.Interval = new TimeSpan(0, 0, 1);
            SeekTimer.Tick += delegate
            {
                mediaPlayerMain.Stop();
                // The slider value is in milliseconds; casting to int drops any fraction, so
                // 1234.9 seeks to 1.234 s.
                int SliderValue = (int)sliderTime.Value;
                TimeSpan ts = new TimeSpan(0, 0, 0, 0, SliderValue);
                mediaPlayerMain.Position = ts;
                mediaPlayerMain.Play();
                // Moving focus to the other slider lets the position timer update the seek slider
                // again.
                sliderTimeElapsed.Focus();
                SeekTimer.Stop();
            };
            SeekTimer.Start();

        }

        private void sliderTimeElapsed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // While the user holds the seek slider, copying playback values into it would fight
            // the drag.
            if (sliderTime.IsFocused)
                return;
            sliderTime.Value = sliderTimeElapsed.Value;
        }

        private void ChangeMediaVolume(object sender,
            RoutedPropertyChangedEventArgs<double> args)
        {
            mediaPlayerMain.Volume = (Double)sliderVolume.Value;
        }

        private void btnMediaPlayerMain_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SetPlayerSize(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void btnRewind_Click(object sender, RoutedEventArgs e)
        {
            // Moves one second; the Play then Pause that follow leave the player paused at the new
            // position.
            mediaPlayerMain.Position -= new TimeSpan(0, 0, 1);
            mediaPlayerMain.Play();
            mediaPlayerMain.Pause();
        }

        private void btnFastForward_Click(object sender, RoutedEventArgs e)
        {
            // Same as rewind but one second forward; the position timer is not touched, so
            // IsPlaying and the timer state stay as they were.
            mediaPlayerMain.Position += new TimeSpan(0, 0, 1);
            mediaPlayerMain.Play();
            mediaPlayerMain.Pause();
        }

        public bool ShowToolBar
        {
            set
            {
                if (!value)
                {
                    ToolBarGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ToolBarGrid.Visibility = Visibility.Visible;
                }
            }
        }

        private void ToolBarBorder_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UserAction();
            // The toolbar is fully opaque while the mouse is over it and drops to a quarter
            // opacity when it leaves.
            ToolBarBorder.Opacity = 1.00;
        }

        private void ToolBarBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UserAction();
            ToolBarBorder.Opacity = 0.25;
        }

        private void ToolBarBorder_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UserAction();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void mediaPlayerMain_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // The failure is shown in the status text and passed to the application's exception
            // log; playback state and timers are not changed.
            txtStatus.Text = e.ErrorException.Message;
            App.LogException(e.ErrorException, null);
        }

        #region Members the playlist viewer uses
        /// <summary>
        /// Set by Play, Pause, Stop, PlayMedia's Loaded handler and MediaEnded; the toolbar buttons
        /// change playback without updating it.
        /// </summary>
        public bool IsPlaying { get; private set; }

        public void Play()
        {
            mediaPlayerMain.Play();
            IsPlaying = true;
            PositionTimer.Start();
        }

        public void Pause()
        {
            mediaPlayerMain.Pause();
            IsPlaying = false;
            PositionTimer.Stop();
        }

        /// <summary>
        /// Shown behind the video until the first frame covers it.
        /// </summary>
        public void SetThumbnail(ImageSource source)
        {
            Thumbnail.Source = source;
        }

        public delegate void VolumeChangedDelegate(double volume);
        public event VolumeChangedDelegate VolumeChanged;
        /// <summary>
        /// 0 to 1, kept in step with the volume slider.
        /// </summary>
        public double Volume
        {
            get { return mediaPlayerMain.Volume; }
            set
            {
                // The player and the slider are both set so they agree whichever of them was
                // changed last.
                mediaPlayerMain.Volume = value;
                sliderVolume.Value = value;
                VolumeChanged?.Invoke(value);
            }
        }

        public delegate void IsMutedChangedDelegate(bool IsMuted);
        public event IsMutedChangedDelegate IsMutedChanged;
        public bool IsMuted
        {
            get { return mediaPlayerMain.IsMuted; }
            set
            {
                mediaPlayerMain.IsMuted = value;
                IsMutedChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// The viewer's activity commands show or hide the toolbar; others are ignored.
        /// </summary>
        public void HandleCommand(string strCommand)
        {
            // Matching is exact and case-sensitive.
            if (strCommand == "activity")
                ShowToolBar = true;
            else if (strCommand == "inactivity")
                ShowToolBar = false;
        }

        /// <summary>
        /// Space plays or pauses, Left/Right step a second, Up/Down change the volume, M mutes.
        /// </summary>
        public void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Space:
                    if (IsPlaying) Pause(); else Play();
                    break;
                case System.Windows.Input.Key.Left:
                    // The rewind and fast-forward handlers ignore their event arguments, so
                    // passing null is accepted.
                    btnRewind_Click(sender, null);
                    break;
                case System.Windows.Input.Key.Right:
                    btnFastForward_Click(sender, null);
                    break;
                case System.Windows.Input.Key.Up:
                    // Steps of 0.1 clamped to the 0 to 1 range: from 0.95 one press gives 1.0, and
                    // from 0.05 a Down press gives 0.0.
                    Volume = Math.Min(1.0, Volume + 0.1);
                    break;
                case System.Windows.Input.Key.Down:
                    Volume = Math.Max(0.0, Volume - 0.1);
                    break;
                case System.Windows.Input.Key.M:
                    IsMuted = !IsMuted;
                    break;
                default:
                    // Returning here leaves Handled false, so keys not listed keep routing to
                    // other handlers.
                    return;
            }
            e.Handled = true;
        }
        #endregion
    }
}
