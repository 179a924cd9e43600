/*
 * A WPF user control that plays one media source with its own controls: two position sliders, play
 * and pause, ten-second skips, speed steps, volume and mute. Setting Source calls PlayMedia, which
 * marks a play as pending, points the media element at the new Uri and attaches a Loaded handler
 * that may rotate portrait local files. MediaOpened then fills in the duration and slider maxima,
 * clears the pending flag and calls Play. Play starts a 250 ms PositionTimer whose ticks copy the
 * element's position into Position, the sliders and the text readout, and raise Tick. A second
 * timer counts ticks since the last mouse activity and reports through OnUserAction whether the
 * toolbar should be shown or treated as idle.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Runtime.Serialization.Json;
using System.IO;
using Unosquare.FFME;
using Unosquare.FFME.Common;
using Microsoft.WindowsAPICodePack.Shell;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for MediaPlayer.xaml
    /// </summary>
    public partial class MediaPlayer:UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at zero. It is set from the element's natural duration in MediaOpened and forms
        /// the right half of the "position / length" readout.
        /// </summary>
        public static System.Windows.DependencyProperty MediaLengthProperty = System.Windows.DependencyProperty.Register(
  "MediaLength",
  typeof(TimeSpan),
  typeof(MediaPlayer),
  new System.Windows.FrameworkPropertyMetadata(new System.TimeSpan(0, 0, 0)));
        /// <summary>
        /// Holds the position last copied from the element by PositionTimer_Tick or SeekTo. It can
        /// trail the element by up to one 250 ms tick, whereas MediaPosition reads the element
        /// directly.
        /// </summary>
        public static System.Windows.DependencyProperty PositionProperty = System.Windows.DependencyProperty.Register(
  "Position",
  typeof(TimeSpan),
  typeof(MediaPlayer),
  new System.Windows.FrameworkPropertyMetadata(new System.TimeSpan(0, 0, 0)));
        /// <summary>
        /// The CLR Source setter writes both this property and the source field and starts
        /// playback. A value set only through SetValue or a binding reaches this property but does
        /// not call PlayMedia.
        /// </summary>
        public static System.Windows.DependencyProperty SourceProperty = System.Windows.DependencyProperty.Register(
  "Source",
  typeof(string),
  typeof(MediaPlayer),
  new System.Windows.FrameworkPropertyMetadata("")); //set default to an empty string
        private DispatcherTimer PositionTimer;
        /// <summary>
        /// CurrentState compares Position with this value. While both are equal, for example both
        /// zero before the first tick, the state reads as paused.
        /// </summary>
        private System.TimeSpan LastPosition;
       
        private State _CurrentState;
        /// <summary>
        /// Keeps the string last passed to the Source setter; it is only read for log messages and
        /// the Source getter.
        /// </summary>
        private string source;
        /// <summary>
        /// Called with false while the user counts as active and with true once the idle threshold
        /// is passed; ToolBarBorder is passed so the handler can fade or hide it.
        /// </summary>
        public OnUserActionEventHandler OnUserAction;
        private DispatcherTimer UserActionTimer;
        /// <summary>
        /// Static, so every MediaPlayer instance shares one counter. UserAction resets it to 0, the
        /// Source setter and Loaded set it to 5, and each user-action tick adds one.
        /// </summary>
        private static int SecondsSinceLastUserAction = 3;
        /// <summary>
        /// Set by PlayMedia and cleared by MediaOpened or MediaFailed. While it is true the Loaded
        /// handler does not call Play, so a freshly set source starts playing from MediaOpened.
        /// </summary>
        private bool _playPending = false; // deferred play until MediaOpened
        private string _pendingMediaURI;   // URI of the media currently being opened
        /// <summary>
        /// True between DragStarted and DragCompleted. While it is set, ticks and SeekTo leave the
        /// slider values alone so the thumb does not jump back under the pointer.
        /// </summary>
        private bool m_bDragging = false;
        /// <summary>
        /// Captured in DragStarted and read in DragCompleted to decide whether playback resumes
        /// after the drag.
        /// </summary>
        private State _stateBeforeDrag;
        /// <summary>
        /// Hides VolumeGrid five seconds after the last volume interaction; StartHideVolumeTimer
        /// replaces it on every call.
        /// </summary>
        private DispatcherTimer Timer;
        /// <summary>
        /// Kept so PlayMedia can detach the previous source's handler. Without this, each source
        /// change would add another closure, and older closures would rerun on later Loaded events
        /// with their old paths.
        /// </summary>
        private RoutedEventHandler _loadedHandler; // Loaded handler for the current source

        public event PropertyChangedEventHandler PropertyChanged;

        
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, e);
        }

        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);
        public event ButtonEventHandler ButtonClicked;

        public delegate void OnUserActionEventHandler(bool bFull, Border ToolbarBorder);

        public enum State
        {
            playing,
            paused
        }

        /// <summary>
        /// A button whose Tag reads "rotate" rotates the video here; clicks from any other button
        /// are forwarded unchanged through ButtonClicked.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b != null && b.Tag.ToString() == "rotate")
                this.RotateVideoPlayer();
            else
            {
                if (ButtonClicked != null)
                    ButtonClicked(sender, e);
            }
        }
        /// <summary>
        /// Used both as the user-action timer's interval in seconds and as the threshold for the
        /// tick counter, so the counter measures ticks rather than seconds.
        /// </summary>
        public int SecondsUntilUserAction = 6;
        public MediaPlayer()
        {
            InitializeComponent();
            // The timer is only created here; Play starts it and Pause and Stop halt it.
            PositionTimer = new DispatcherTimer(); //set interval for updating the property to bind to the slider for remaining time
            PositionTimer.Interval = new TimeSpan(0, 0, 0, 0, 250); //this will update the slider 4x per second
            PositionTimer.Tick += new EventHandler(PositionTimer_Tick);

            // Forward packageToolBar button events so external controllers
            // can subscribe to MediaPlayer.ButtonClicked.
            packageToolBar.ButtonClicked += packageToolBar_ButtonClicked;

            // Stop playback when the control is unloaded.
            this.Unloaded += (s, e) => Stop();
        }

        /// <summary>
        /// Forwards toolbar clicks with the toolbar button as sender, so subscribers can tell the
        /// buttons apart.
        /// </summary>
        private void packageToolBar_ButtonClicked(object sender, RoutedEventArgs e)
        {
            if (ButtonClicked != null)
                ButtonClicked(sender, e);
        }
        /// <summary>
        /// Builds a DateTime from the span's ticks and prints its time of day, so hours wrap at 24.
        /// For example, 1 h 2 m 3 s gives "01:02:03" and 25 h gives "01:00:00". A negative span
        /// makes the DateTime constructor throw, which yields the placeholder text.
        /// </summary>
        private string FormatTimeSpan(TimeSpan span)
        {
            try
            {
                DateTime date = new DateTime(span.Ticks);
                return date.ToString("HH:mm:ss");
            }
            catch
            {
                return "H?:m?:s?";
            }
        }
        /// <summary>
        /// Reports paused whenever Position equals LastPosition; otherwise it returns the value
        /// last stored by Play, Pause or the setter.
        /// </summary>
        public State CurrentState
        {
            get
            {
                if (this.Position - LastPosition == new TimeSpan(0))
                    return MediaPlayer.State.paused;
                return _CurrentState;
            }
            set { _CurrentState = value; }
        }
        private void mediaPlayerMain_MouseMove(object sender, MouseEventArgs e)
        {
            UserAction();
        }

        /// <summary>
        /// Returns false only when the elapsed slider and the element's live position agree to the
        /// millisecond; any difference reads as playing.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if (this.sliderTimeElapsed.Value == this.mediaPlayerMain.Position.TotalMilliseconds)
                    return false;
                return true;
            }
        }
        private void PositionTimer_Tick(object sender, EventArgs e)
        {
            Position = this.mediaPlayerMain.Position; //update the position property in this control; used to push data to the slider and media elapsed timer


            // The tick still updates Position and the readout during a drag, but not the slider
            // thumbs.
            if (!m_bDragging)
            {
                this.sliderTimeElapsed.Value = this.Position.TotalMilliseconds;
                // Skipped while sliderTime has keyboard focus, so keyboard adjustment of the
                // slider is not overwritten four times a second.
                if (!this.sliderTime.IsFocused)
                    this.sliderTime.Value = this.Position.TotalMilliseconds;
            }
            
            this.txtPosition.Text = FormatTimeSpan(this.Position) + " / " + FormatTimeSpan(this.MediaLength);   

            // The state passed here goes through the CurrentState getter, so subscribers see
            // paused whenever the position has not moved from LastPosition.
            if (this.Tick != null)  //in the event that there are subscribers, push them an update
                this.Tick(this.CurrentState, this.Position, this.MediaLength);
        }

        public delegate void TickEventHandler(State state, TimeSpan position, TimeSpan medialength);
        public event TickEventHandler Tick;
        /// <summary>
        /// Errors are shown in a message box and not rethrown, so callers cannot tell whether
        /// playback started.
        /// </summary>
        public void Play()
        {
            try
            {
                MitarenLogger.LogEvent($"[MediaPlayer] Play: source={this.source}");
                this.CurrentState = State.playing;
                this.mediaPlayerMain.Play();
                this.PositionTimer.Start(); //starts updating timer and elapsed time
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message);
            }
        }
        public void Pause()
        {
            try
            {
                MitarenLogger.LogEvent($"[MediaPlayer] Pause: source={this.source}, position={this.Position}");
                this.CurrentState = State.paused;
                this.mediaPlayerMain.Pause();
                // With the timer stopped, Position and the sliders freeze at the last tick's
                // values.
                this.PositionTimer.Stop(); //stops updating timer and elapsed time
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message);
            }
        }
        /// <summary>
        /// Unlike Pause, this leaves CurrentState unchanged. The constructor also wires it to run
        /// when the control is unloaded.
        /// </summary>
        public void Stop()
        {
            try
            {
                MitarenLogger.LogEvent($"[MediaPlayer] Stop: source={this.source}, position={this.Position}");
                this.mediaPlayerMain.Stop();
                this.PositionTimer.Stop(); //stop counting
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message);
            }
        }

        public TimeSpan MediaLength
        {
            get
            {
                return (TimeSpan)this.GetValue(MediaLengthProperty);
            }
            set
            {
                SetValue(MediaLengthProperty, value);
            }
        }

        public TimeSpan Position
        {
            get
            {
                return (TimeSpan)this.GetValue(PositionProperty);
            }
            set
            {
                SetValue(PositionProperty, value);
            }
        }
        /// <summary>
        /// Gets the numeric value representing the current position that the media is playing
        /// </summary>
        public TimeSpan MediaPosition
        {
            get
            {
                return mediaPlayerMain.Position;
            }
        }

        /// <summary>
        /// False until the element knows the media's length. NaturalDuration.TimeSpan throws in
        /// that state, so callers should check this first.
        /// </summary>
        public bool HasDuration => mediaPlayerMain.NaturalDuration.HasTimeSpan;

        /// <summary>
        /// Clamps negative targets to zero but not targets past the end. It writes the element, the
        /// Position property and, unless a drag is in progress, both sliders. Any exception is
        /// swallowed, leaving the earlier position in place.
        /// </summary>
        public void SeekTo(System.TimeSpan ts)
        {
            try
            {
                if (ts < TimeSpan.Zero) ts = TimeSpan.Zero;
                mediaPlayerMain.Position = ts;
                this.Position = ts;
                // Sync slider positions immediately so UI shows updated position without
                // waiting for PositionTimer tick (especially visible when paused).
                if (!m_bDragging)
                {
                    sliderTimeElapsed.Value = ts.TotalMilliseconds;
                    if (!sliderTime.IsFocused)
                        sliderTime.Value = ts.TotalMilliseconds;
                }
            }
            catch (Exception)
            {
                // Seek failed (e.g. media not loaded or codec doesn't support seeking).
                // Silently ignore — caller is in a best-effort seek loop.
            }
        }
        /// <summary>
        /// Setting the same value again reloads and restarts the media. A null or empty value is
        /// stored, but PlayMedia returns at once and leaves the current media untouched.
        /// </summary>
        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
                SetValue(SourceProperty, value);
                // Five puts the idle counter close to the threshold, so after a source change the
                // toolbar is reported idle a few ticks later unless the mouse moves.
                SecondsSinceLastUserAction = 5;
                PlayMedia(value);
            }
        }

        /// <summary>
        /// Stops and replaces any earlier timer, so only one user-action timer runs per control.
        /// </summary>
        private void StartUserActionTimer()
        {
            if (UserActionTimer != null) UserActionTimer.Stop();
            UserActionTimer = new DispatcherTimer();
            UserActionTimer.Interval = new TimeSpan(0, 0, SecondsUntilUserAction);
            UserActionTimer.Tick += (s, e) => {
                if (this.OnUserAction != null)
                {
                    // Worked trace with SecondsUntilUserAction 6, starting from a reset to 0:
                    // values 0 to 6 pass the check and report active, showing one to seven dots.
                    // The eighth tick sees 7 and reports idle, which at 6 s per tick is about 48
                    // s. Starting from 5, the third tick already reports idle.
                    if (SecondsSinceLastUserAction++ <= SecondsUntilUserAction)
                    {
                        txtTicks.Text = new String('.', SecondsSinceLastUserAction);
                        OnUserAction(false, ToolBarBorder);
                    }
                    else
                        OnUserAction(true, ToolBarBorder);
                }
            };
            UserActionTimer.Start();
        }

        private void UserAction()
        {
            // Any mouse movement resets the shared idle counter and immediately reports activity.
            SecondsSinceLastUserAction = 0;
            if (this.OnUserAction != null)
                OnUserAction(false, ToolBarBorder);
        }

        enum VideoOrientation
        {
            LANDSCAPE,
            PORTRAIT
        }

        /// <summary>
        /// Maintain the orientation and aspect ratio in cale the playback window needs to rotate
        /// </summary>
        VideoOrientation Orientation
        {
            set;
            get;
        }
        /// <summary>
        /// Width divided by height, from the most recent Loaded handler run; it defaults to 0 until
        /// then.
        /// </summary>
        double Aspect
        {
            set;
            get;
        }
        public void PlayMedia(string strURI)
        {
            // An empty or null URI leaves the current media playing.
            if (string.IsNullOrEmpty(strURI))
            {
                return;
            }

            // Only a rooted path is checked for existence; relative names and URLs go straight on
            // to the Uri below.
            if (System.IO.Path.IsPathRooted(strURI) && !File.Exists(strURI))
            {
                this.txtStatus.Text = "File not found: " + strURI;
                MitarenLogger.LogEvent("[MediaPlayer] PlayMedia: File not found: " + strURI);
                return;
            }

            MitarenLogger.LogEvent("[MediaPlayer] PlayMedia: " + strURI);

            // Each new media restarts the idle timer.
            StartUserActionTimer();


            _pendingMediaURI = strURI;

            // Defer Play() to MediaOpened so the newly-loaded media is confirmed ready before autoplay.
            this._playPending = true;
            // An existing file is turned into an absolute path. Any other string must already be
            // an absolute URI, because the Uri constructor throws on a relative one, and that
            // exception is not caught here.
            this.mediaPlayerMain.Source = new Uri(File.Exists(strURI) ? System.IO.Path.GetFullPath(strURI) : strURI);
            // Once the element is loaded, adjust orientation for local files and play if nothing is pending.
            if (_loadedHandler != null)
                mediaPlayerMain.Loaded -= _loadedHandler;
            // The closure captures strURI, which is why the previous handler must be removed
            // before a new one is attached.
            _loadedHandler = (s, e) =>
            {
                if (System.IO.Path.IsPathRooted(strURI))
                {
                    try
                    {
                        var file = ShellFile.FromFilePath(strURI);
                        _ = file.Properties.System.Size;
                        var videowidth = file.Properties.System.Video.FrameWidth;
                        var videoheight = file.Properties.System.Video.FrameHeight;

                        // A missing frame width or height counts as 0, which sends images and
                        // files without video properties to the thumbnail branch.
                        double w = videowidth?.Value ?? 0, h = videoheight?.Value ?? 0;

                        if (w > 0 && h > 0)
                        {
                            // Example: 1920×1080 gives LANDSCAPE with Aspect ≈ 1.78, and 1080×1920
                            // gives PORTRAIT with Aspect 0.5625. A square frame fails w > h and
                            // counts as portrait.
                            Orientation = w > h ? VideoOrientation.LANDSCAPE : VideoOrientation.PORTRAIT;
                            Aspect = w / h;
                        }
                        else
                        {
                            // image or animated GIF
                            var bitmap = file.Thumbnail.BitmapSource;
                            // The thumbnail is used only for its width-to-height ratio, not for
                            // its pixel size.
                            double bw = bitmap.Width;
                            double bh = bitmap.Height;
                            Orientation = bw > bh ? VideoOrientation.LANDSCAPE : VideoOrientation.PORTRAIT;
                            Aspect = bw / bh;
                        }

                        // Any failure while reading shell properties is swallowed below, so the
                        // orientation and aspect from the previous media stay in effect.
                        if (Orientation == VideoOrientation.PORTRAIT)
                            RotateVideoPlayer();
                    }
                    catch (Exception)
                    {
                    }
                }

                // While a play is still pending, MediaOpened owns autoplay. Once that flag has
                // been cleared, a later Loaded, such as when the control is reattached, starts
                // playback.
                if (!this._playPending)
                {
                    this.Play();
                    this.PositionTimer.Start();
                }
            };
            mediaPlayerMain.Loaded += _loadedHandler;
            // If the element is already loaded, Loaded will not fire for this source, so the
            // handler is run directly; it ignores its arguments, so passing null is acceptable.
            if (mediaPlayerMain.IsLoaded)
                _loadedHandler(mediaPlayerMain, null);
        }

        /// <summary>
        /// Set the source for the thumbnail - may or may not be populated
        /// </summary>
        /// <param name="t"></param>
        public void SetThumbnail(ImageSource t)
        {
            this.Thumbnail.Source = t;
        }

        /// <summary>
        /// rotates the MediaElement by 90 degrees
        /// </summary>
        public void RotateVideoPlayer()
        {
            // Set the height and width of the MediaElement
            // here. With no width and no height, the
            // MediaElement won't render a video after
            // it's rotated.
            mediaPlayerMain.Height=this.Height* Aspect;
            // Example: if the control is 600 high and Aspect is 0.5625, the element height becomes
            // 337.5. Each call creates a new 90-degree transform, so repeated calls do not add up
            // to 180 degrees.
            var w = mediaPlayerMain.Width * Aspect; 
            RotateTransform rotate = new RotateTransform(90);
            // Set the CenterX and CenterY property of
            // the RotateTransform so that the MediaElement
            // will rotate around its center.
            rotate.CenterX = (this.Width - w) / 2;
            rotate.CenterY = mediaPlayerMain.Height / 2;
            // The origin is set on the control itself; the element's pivot comes from CenterX and
            // CenterY above.
            this.RenderTransformOrigin = new Point(0.5, 0.5);

            // Now, set the RenderTransform property of
            // the MediaElement to the RotateTransform 
            // you just created.
            mediaPlayerMain.RenderTransform = rotate;
        }


        public delegate void MediaEndedHandler(object sender, EventArgs e);
        public event MediaEndedHandler MediaEnded;
        private void Player_MediaEnded(object sender, EventArgs e)
        {
            if (this.MediaEnded != null)
                this.MediaEnded(sender, e);
        }

        private void mediaPlayerMain_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Only the element is stopped, so PositionTimer keeps ticking; subscribers to
            // MediaEnded decide what plays next.
            mediaPlayerMain.Stop();

            if (this.MediaEnded != null)
                this.MediaEnded(sender, e);
        }

        private void mediaPlayerMain_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // NaturalDuration.TimeSpan throws when the length is unknown. The catch below puts
                // the message in txtStatus, and the autoplay further down still runs because it
                // sits outside the try.
                this.MediaLength = this.mediaPlayerMain.NaturalDuration.TimeSpan;
                this.sliderTime.Maximum = this.mediaPlayerMain.NaturalDuration.TimeSpan.TotalMilliseconds;
                this.sliderTimeElapsed.Maximum = this.mediaPlayerMain.NaturalDuration.TimeSpan.TotalMilliseconds;

                this.sliderTime.IsEnabled = this.mediaPlayerMain.IsLoaded;
                packageToolBar.sliderVolume.IsEnabled = this.mediaPlayerMain.IsLoaded;
            }
            catch (Exception x)
            {
                this.txtStatus.Text = x.Message;
            }

            // Autoplay the newly opened media.
            if (this._playPending)
            {
                // Cleared before Play so a later Loaded event does not see a pending play.
                this._playPending = false;
                this.Play();
                this.PositionTimer.Start();
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            mediaPlayerMain.Stop();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // The play and pause buttons are stacked; their Z-order and opacity are swapped so
            // that only one is visible and on top. This calls the element directly, so
            // CurrentState stays playing and the timer keeps running.
            Panel.SetZIndex(btnPlay, 2);
            Panel.SetZIndex(btnPause,1);
            btnPlay.Opacity = 1;
            btnPause.Opacity = 0;
            mediaPlayerMain.Pause();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            Panel.SetZIndex(btnPlay, 1);
            Panel.SetZIndex(btnPause,2);

            btnPlay.Opacity = 0;
            btnPause.Opacity = 1;

            // After Play, the element's volume is copied from the toolbar slider.
            Play();
            mediaPlayerMain.Volume = packageToolBar.sliderVolume.Value; //keep the volumes in sync
        }

        private void ucMediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            mediaPlayerBorder.Visibility = Visibility.Hidden;

            // Gives a newly loaded control a short idle countdown, the same as a source change
            // does.
            SecondsSinceLastUserAction = 5;

            // FindResource throws if the style key cannot be found, so btn3DStyle must exist in
            // the resource chain.
            Style btnstyle = FindResource("btn3DStyle") as Style;
            Resources["ButtonStyle"] = btnstyle;
        }

        private void ChangeMediaVolume(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            // Writes the element directly rather than the Volume property, so VolumeChanged is not
            // raised and VolumeSlider is not updated.
            mediaPlayerMain.Volume = packageToolBar.sliderVolume.Value;
        }

        private void btnMediaPlayerMain_Click(object sender, RoutedEventArgs e)
        {
        }


        private void SetPlayerSize(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void btnRewind_Click(object sender, RoutedEventArgs e)
        {
            // Rewind and fast forward reuse the ten-second skip handlers.
            btnSkipBack_Click(sender, e);
        }

        private void btnFastForward_Click(object sender, RoutedEventArgs e)
        {
            btnSkipForward_Click(sender, e);
        }

        public bool ShowToolBar
        {
            set
            {
                
                if (value == false)
                    this.ToolBarGrid.Visibility = Visibility.Collapsed;
                else
                    this.ToolBarGrid.Visibility = Visibility.Visible;
                // The height is set to 50 whether the toolbar is shown or hidden; when hidden,
                // Collapsed makes the height irrelevant.
                this.ToolBarGrid.Height = 50;                
                
            }
        }

        private void ToolBarBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            UserAction();
            // Entering the toolbar makes it fully opaque, and leaving fades it to 0.34; both count
            // as user activity.
            ToolBarBorder.Opacity = 1;
        }

        private void ToolBarBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            UserAction();
            ToolBarBorder.Opacity = 0.34;
        }

        private void ToolBarBorder_MouseMove(object sender, MouseEventArgs e)
        {
            UserAction();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

       
        private void mediaPlayerMain_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            MitarenLogger.LogEvent("[MediaPlayer] MediaFailed: " + e.ErrorException?.Message + ", source=" + this.source);

            this.txtStatus.Text = "Media error: " + e.ErrorException?.Message;
            // Clearing the flag means a later Loaded run of the current handler would call Play.
            _playPending = false;

            // A failure is reported through MediaEnded, so subscribers handle it the same way as a
            // finished item.
            if (this.MediaEnded != null)
                this.MediaEnded(sender, e);
        }

        /// <summary>
        /// Handles external commands from controllers (activity, inactivity)
        /// </summary>
        public void HandleCommand(string strCommand, object parameter = null)
        {
            // "activity" shows the toolbar. "inactivity" hides it and lifts this control to
            // Z-index 100 within its parent panel. "ended", "paused" and any other command do
            // nothing, and the parameter is not read.
            switch (strCommand)
            {
                case "activity":
                    ShowToolBar = true;
                    break;
                case "inactivity":
                    ShowToolBar = false;
                    Panel.SetZIndex(this, 100);
                    break;
                case "ended":
                    break;
                case "paused":
                    break;
                default:
                    break;
            }
        }

        private void sliderTime_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            m_bDragging = false;
            // The slider value is in milliseconds and is truncated to an int. For example, 83250.7
            // becomes 83250, which is 1 min 23.25 s.
            int to = (int)sliderTime.Value;
            System.TimeSpan ts = new TimeSpan(0, 0, 0, 0, to);
            // Playback resumes only if it was running when the drag began; in both cases the
            // elapsed slider is synced to the drop point.
            switch (_stateBeforeDrag)
            {
                case State.playing:
                    this.mediaPlayerMain.Position = ts;
                    sliderTimeElapsed.Value = to;
                    this.Play();
                    break;
                case State.paused:
                    this.mediaPlayerMain.Position = ts;
                    sliderTimeElapsed.Value = to;
                    break;
                default:
                    break;

            }
        }

        private void sliderTime_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Read through the CurrentState getter, so a position that has not moved since
            // LastPosition counts as paused and will not be resumed.
            _stateBeforeDrag = this.CurrentState;
            m_bDragging = true;
            // The element is paused directly, so the timer keeps ticking and the readout stays
            // live during the drag.
            mediaPlayerMain.Pause();
        }
        
        private void SeekToMediaPosition(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            // This early return stops tick-driven updates from seeking. The tick sets
            // sliderTimeElapsed, whose ValueChanged copies the same value into sliderTime, so the
            // two sliders match and nothing is seeked.
            if (sliderTime.Value == sliderTimeElapsed.Value) return; //the slider already matches the elapsed position
            int to = (int)sliderTime.Value;                            
            System.TimeSpan ts = new TimeSpan(0, 0, 0, 0, to);
            // During a drag each move seeks the element and updates the readout, which gives live
            // scrubbing.
            if (m_bDragging)
            {
                this.mediaPlayerMain.Position = ts;
                txtPosition.Text = FormatTimeSpan(ts) + " / " + FormatTimeSpan(this.MediaLength);
            }
            else
            {
                // A click or key step on the slider seeks, syncs the elapsed slider and resumes
                // the element if the state reads as playing.
                this.mediaPlayerMain.Position = ts;
                sliderTimeElapsed.Value = to;
                switch (this.CurrentState)
                {
                    case State.playing:
                        mediaPlayerMain.Play();
                        break;
                    default:
                        break;
                }
            }
        }

        private void sliderTimeElapsed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Mirrors the elapsed value into the seek slider unless that slider has keyboard
            // focus.
            if (!this.sliderTime.IsFocused)
                sliderTime.Value = sliderTimeElapsed.Value;
        }

        private void btnVolume_Click(object sender, RoutedEventArgs e)
        {
            // Muting hides the volume panel and unmuting shows it; the hide timer then collapses
            // the panel five seconds later.
            if (this.ToggleMute() == true)
                this.VolumeGrid.Visibility = Visibility.Hidden;
            else
                this.VolumeGrid.Visibility = Visibility.Visible;

            StartHideVolumeTimer();
        }

        private bool ToggleMute()
        {
            this.IsMuted = !this.IsMuted;
            return this.IsMuted;
        }
      
        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            System.Windows.Controls.Slider s = sender as System.Windows.Controls.Slider;
            // The slider runs from 0 to 10 and the element from 0 to 1, so slider 7 gives volume
            // 0.7. The setter writes 7 back to the slider, which is an unchanged value and raises
            // no further ValueChanged.
            this.Volume = s.Value / 10;

            StartHideVolumeTimer();
        }

        public delegate void VolumeChangedDelegate(double volume);
        public event VolumeChangedDelegate VolumeChanged;
        public double Volume
        {
            get { return mediaPlayerMain.Volume; }
            set
            {
                mediaPlayerMain.Volume = value;
                // Keeps VolumeSlider on the 0–10 scale when volume is set from code or from the
                // arrow keys.
                VolumeSlider.Value = value * 10;

                if (this.VolumeChanged != null)
                    this.VolumeChanged(value);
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

                // The mute icon tracks the element's muted state, including changes made with the
                // M key.
                if (value == true)
                    this.MuteIcon.Visibility = Visibility.Visible;
                else
                    this.MuteIcon.Visibility = Visibility.Collapsed;

                if (this.IsMutedChanged != null)
                    this.IsMutedChanged(value);
            }
        }

        /// <summary>
        /// Each call stops the old timer and starts a new one, so every interaction pushes the hide
        /// deadline five seconds further out.
        /// </summary>
        private void StartHideVolumeTimer()
        {
            if (this.Timer != null) Timer.Stop();
            this.Timer = new DispatcherTimer();
            this.Timer.Interval = new TimeSpan(0, 0, 5);
            this.Timer.Tick += Timer_Tick;
            this.Timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            this.VolumeGrid.Visibility = Visibility.Collapsed;
            this.Timer.Stop();
        }

        private void mediaPlayerMain_KeyDown(object sender, KeyEventArgs e)            
        {
            switch (e.Key)
            {
                case Key.Space:
                    // Space toggles playback according to CurrentState, so a position that has not
                    // moved reads as paused and pressing Space starts playback.
                    if (this.CurrentState == State.paused)
                        this.Play();
                    else
                        this.Pause();
                    e.Handled = true;
                    break;
                case Key.Left:
                    // Passing null is acceptable because the skip handlers do not read their event
                    // arguments.
                    btnSkipBack_Click(sender, null);
                    e.Handled = true;
                    break;
                case Key.Right:
                    btnSkipForward_Click(sender, null);
                    e.Handled = true;
                    break;
                case Key.Up:
                    // Volume moves in steps of 0.1 and is clamped to 0–1; for example, 0.95 rises
                    // to 1.0 rather than 1.05.
                    this.Volume = Math.Min(1.0, this.Volume + 0.1);
                    e.Handled = true;
                    break;
                case Key.Down:
                    this.Volume = Math.Max(0.0, this.Volume - 0.1);
                    e.Handled = true;
                    break;
                case Key.M:
                    this.ToggleMute();
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Public so a host window can forward key presses it receives to the same key handling.
        /// </summary>
        public void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            mediaPlayerMain_KeyDown(sender, e);
        }

        private void ShowMoreControlsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.MoreControlsPanel.Visibility == Visibility.Collapsed)
                MoreControlsPanel.Visibility = Visibility.Visible;
            else
                MoreControlsPanel.Visibility = Visibility.Collapsed;
        }

        private void VolumeGrid_MouseMove(object sender, MouseEventArgs e)
        {
            StartHideVolumeTimer();
        }

        private void mediaPlayerMain_MediaOpened(object sender, MediaOpenedEventArgs e)
        {
        }

        private void mediaPlayerMain_MediaEnded(object sender, EventArgs e)
        {
        }

        private void mediaPlayerMain_MediaFailed(object sender, MediaFailedEventArgs e)
        {
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // A checked toggle means paused, and an unchecked toggle means playing.
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == true)
            {
                this.Pause();
            }
            else
            {
                this.Play();
            }
        }

        private void btnSkipBack_Click(object sender, RoutedEventArgs e)
        {
            TimeSpan newPos = mediaPlayerMain.Position - TimeSpan.FromSeconds(10);
            // Example: at 4 s, skipping back lands on 0 rather than a negative position.
            if (newPos < TimeSpan.Zero) newPos = TimeSpan.Zero;
            mediaPlayerMain.Position = newPos;
        }

        private void btnSkipForward_Click(object sender, RoutedEventArgs e)
        {
            TimeSpan newPos = mediaPlayerMain.Position + TimeSpan.FromSeconds(10);
            // The clamp to the end applies only when the duration is known; otherwise the element
            // receives the unclamped target.
            if (mediaPlayerMain.NaturalDuration.HasTimeSpan && newPos > mediaPlayerMain.NaturalDuration.TimeSpan)
                newPos = mediaPlayerMain.NaturalDuration.TimeSpan;
            mediaPlayerMain.Position = newPos;
        }

        private static readonly double[] SpeedSteps = { 0.5, 0.75, 1.0, 1.25, 1.5, 2.0 };
        /// <summary>
        /// Index 2 points to 1.0, so playback starts at normal speed.
        /// </summary>
        private int _speedIndex = 2;

        private void btnSpeed_Click(object sender, MouseButtonEventArgs e)
        {
            // Each click advances one step and wraps from 2.0 back to 0.5. The label prints 0.75
            // as "0.75x", 1.5 as "1.5x" and 2.0 as "2x".
            _speedIndex = (_speedIndex + 1) % SpeedSteps.Length;
            double speed = SpeedSteps[_speedIndex];
            mediaPlayerMain.SpeedRatio = speed;
            txtSpeed.Text = speed == 1.0 ? "1x" : speed.ToString("0.##") + "x";
        }
    }
}
