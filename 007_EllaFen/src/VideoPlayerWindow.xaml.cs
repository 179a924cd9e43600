/*
 * Plays a local video file in a window. It polls the player every 250 ms to move two time sliders
 * and a position text, and it raises Tick with a playing or paused state worked out from those
 * polls. Setting Source or calling PlayMedia checks that the file exists, then starts a
 * once-per-second user-action timer, playback and polling. That user-action timer counts seconds
 * since the last mouse activity and calls OnUserAction with true once the count passes
 * SecondsUntilUserAction. Dragging sliderTime pauses playback and seeks on release. Closing the
 * window stops both timers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace EllaFen
{
	/// <summary>
	/// Document Type : Partial Class definition for the VideoPlayerWindow class
	/// XAML file : VideoPlayerWindow.xaml
	/// Description : This Document contains the members related to the VideoPlayerWindow class used to play video files.
	/// VideoPlayerWindow renders a video file specified via a url.
	/// </summary>
	public partial class VideoPlayerWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Started by PlayMedia and DragCompleted, and stopped by Pause, Stop and the Closed
		/// handler.
		/// </summary>
		private DispatcherTimer PositionTimer = null;
		private TimeSpan LastPosition;
		public static DependencyProperty MediaLengthProperty =
			DependencyProperty.Register("MediaLength", typeof(TimeSpan), typeof(MediaPlayer),
										new FrameworkPropertyMetadata(new TimeSpan(0,0,0)));
		public static DependencyProperty PositionProperty =
			DependencyProperty.Register("Position", typeof(TimeSpan), typeof(MediaPlayer),
										new FrameworkPropertyMetadata(new TimeSpan(0,0,0)));
		public static DependencyProperty SourceProperty =
			DependencyProperty.Register("Source", typeof(string), typeof(MediaPlayer),
										new FrameworkPropertyMetadata(""));
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}
		public event PropertyChangedEventHandler PropertyChanged;
		public enum State { playing, paused }
        
		public int SecondsUntilUserAction = 5;
		/// <summary>
		/// Static, so all instances share one count; UserAction resets it to 0, while Source and
		/// the Loaded handler set it to 5.
		/// </summary>
		private static int SecondsSinceLastUserAction = 5;
		public VideoPlayerWindow()
		{       
            InitializeComponent();

			PositionTimer = new DispatcherTimer();
			PositionTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
			PositionTimer.Tick += new EventHandler(PositionTimer_Tick);
			// UserActionTimer stays null until the first PlayMedia call that finds its file, hence
			// the null check.
			Closed += delegate(object s, EventArgs a)
			{
				if (UserActionTimer != null)
					UserActionTimer.Stop();
				PositionTimer.Stop();
			};

			// Clicks on toolbar buttons are raised again through this window's ButtonClicked
			// event.
			packageToolBar.ButtonClicked += new PackageToolBar.ButtonEventHandler(packageToolBar_ButtonClicked);
		}

		void packageToolBar_ButtonClicked(object sender, RoutedEventArgs e)
		{
			if (ButtonClicked != null)
				ButtonClicked(sender, e);
		}

		/// <summary>
		/// Builds a DateTime from the span's ticks, so 1h 2m 3s reads "01:02:03". A span of 24
		/// hours or more wraps within the day, so 25h reads "01:00:00". Negative ticks make
		/// DateTime throw, and the placeholder text is returned.
		/// </summary>
		private string FormatTimeSpan(TimeSpan span)
		{
			try
			{
				DateTime x = new DateTime(span.Ticks);
				return x.ToString("HH:mm:ss");
            }
			catch
			{
				return "H?:m?:s?";
			}
		}

		/// <summary>
		/// Derived, not stored: it reads paused when Position equals LastPosition, the position
		/// seen by the previous poll.
		/// </summary>
		public State CurrentState
		{
			get
			{
				// Polls 250 ms apart that read 00:00:10.000 and then 00:00:10.250 give a nonzero
				// difference and report playing. Two equal readings report paused.
				if (Position - LastPosition == new TimeSpan(0))
					return State.paused;
				else
					return State.playing;
			}
		}


		private void mediaPlayerMain_MouseMove(object sender, MouseEventArgs e)
		{
            UserAction();
		}

		private void PositionTimer_Tick(object sender, EventArgs e)
		{
			// LastPosition must be taken before Position is refreshed, so that CurrentState
			// compares this poll with the one before it.
			LastPosition = Position;
			Position = mediaPlayerMain.Position;
			// While dragging, the poll leaves both sliders alone so the thumb is not pulled from
			// under the pointer; sliderTime is also skipped while it has focus.
			if (!m_bDragging)
			{
				// Slider values are in milliseconds, to match the Maximum values set in the
				// MediaOpened handler.
				sliderTimeElapsed.Value = Position.TotalMilliseconds;
				if (!sliderTime.IsFocused)
					sliderTime.Value = Position.TotalMilliseconds;
			}
			txtPosition.Text = FormatTimeSpan(Position) + " / " + FormatTimeSpan(MediaLength);
			if (Tick != null)
				Tick(CurrentState, Position, MediaLength);
		}

		private bool m_bDragging = false;
		private State _stateBeforeDrag;

		private void sliderTime_DragStarted(object sender, DragStartedEventArgs e)
		{
			// Taken before Pause: once playback halts, consecutive polls match and CurrentState
			// would read paused.
			_stateBeforeDrag = CurrentState;
			m_bDragging = true;
			mediaPlayerMain.Pause();
		}
		private void sliderTime_DragCompleted(object sender, DragCompletedEventArgs e)
		{
		m_bDragging = false;

			// The slider value is truncated to whole milliseconds, so 65432.7 becomes
			// 00:01:05.432.
			int lMilliseconds = (int)sliderTime.Value;
			TimeSpan s = new TimeSpan(0, 0, 0, 0, lMilliseconds);
			mediaPlayerMain.Position = s;
			sliderTimeElapsed.Value = lMilliseconds;
			// Playback and polling resume only if the state read as playing when the drag began;
			// otherwise the player stays paused at the new position.
			if (_stateBeforeDrag == State.playing)
			{
				mediaPlayerMain.Play();
				PositionTimer.Start();
			}
		}

		public delegate void TickEventHandler(State state, TimeSpan position, TimeSpan medialength);
		public event TickEventHandler Tick;

		/// <summary>
		/// A public delegate field rather than an event. Its bool is false while within the idle
		/// limit and true after it, and ToolBarBorder is passed along.
		/// </summary>
		public delegate void OnUserActionEventHandler(bool bFull, Border ToolbarBorder);
		public OnUserActionEventHandler OnUserAction;
		public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);
		public event ButtonEventHandler ButtonClicked;
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (ButtonClicked != null)
				ButtonClicked(sender, e);
		}

		public void Pause()
		{
            mediaPlayerMain.Pause();
            PositionTimer.Stop();
            // Copying Position here makes CurrentState read paused at once, without waiting for a
            // poll.
            LastPosition = Position;
		}

		public void Stop()
		{
            mediaPlayerMain.Stop();
            // Leaves LastPosition as it was, so CurrentState keeps the result of the last poll.
            PositionTimer.Stop();
		}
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
			// Write-only. It also sets the idle count to 5 and calls PlayMedia, which does nothing
			// if the path is empty or not an existing file.
			set
			{
                SetValue(SourceProperty, value);
				SecondsSinceLastUserAction = 5;
				PlayMedia(value);
				
			}
		}

		DispatcherTimer UserActionTimer;
		/// <summary>
		/// Each call creates and starts a new timer; PlayMedia calls this on every play, and
		/// the earlier timer is stopped first.
		/// </summary>
		private void StartUserActionTimer()
		{
			if (UserActionTimer != null)
				UserActionTimer.Stop();
			UserActionTimer = new DispatcherTimer();
			UserActionTimer.Interval = new TimeSpan(0,0,1);
			// A new closure is attached to each new timer. While OnUserAction is null the count
			// does not advance and txtTicks is not updated.
			UserActionTimer.Tick += new EventHandler(delegate(object s, EventArgs a)
			{
				if (OnUserAction != null)
				{
					// The post-increment compares the old count. With both values at 5, the first
					// tick tests 5 <= 5 and passes false (the count becomes 6), and the next tests
					// 6 <= 5 and passes true. After a reset to 0, six ticks pass false before the
					// seventh passes true.
					if (SecondsSinceLastUserAction++ <= SecondsUntilUserAction)
					{
						//This is just to show that the timer is still alive
						txtTicks.Text = new string('.', SecondsSinceLastUserAction);
						OnUserAction(false, ToolBarBorder);
					}
					else
						OnUserAction(true, ToolBarBorder);
				}
			});

			UserActionTimer.Start();
		}

		private void UserAction()
		{
			// Any mouse movement over the player or toolbar comes through here and restarts the
			// idle period.
			SecondsSinceLastUserAction = 0;
			if(OnUserAction != null)
				OnUserAction(false, ToolBarBorder);
		}
        /// <summary>
        /// A relative path is resolved against the current directory by Path.GetFullPath, because
        /// the Uri needs an absolute path.
        /// </summary>
        public void PlayMedia(string strURI)
		{
			if(string.IsNullOrEmpty(strURI))
				return;

			if(File.Exists(strURI) == false)
				return;

			StartUserActionTimer();

			mediaPlayerMain.Source = new Uri(Path.GetFullPath(strURI));
			mediaPlayerMain.Play();
			PositionTimer.Start();
		}

		public delegate void MediaEndedHandler(object sender, EventArgs e);
		public event MediaEndedHandler MediaEnded;
		private void Player_MediaEnded(object sender, EventArgs e)
		{
			if (MediaEnded != null)
				MediaEnded(sender, e);
		}
		UserControl _uc;
        /// <summary>
        /// Sizes the control to the window now and on each resize; every call adds one more
        /// SizeChanged handler.
        /// </summary>
        public void SetWindow(UserControl uc)
        {
            _uc = uc;
            _uc.Width = this.Width;
            _uc.Height = this.Height;
            this.SizeChanged += new SizeChangedEventHandler(W_SizeChanged);
        }

        private void W_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _uc.Height = e.NewSize.Height;
            _uc.Width = e.NewSize.Width;
        }

        private void mediaPlayerMain_MediaEnded(object sender, RoutedEventArgs e)
        {
            // MediaElement.Stop returns the position to the start before MediaEnded is raised.
            mediaPlayerMain.Stop();
            if (MediaEnded != null)
                MediaEnded(sender, e);
        }

        private void mediaPlayerMain_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // NaturalDuration.TimeSpan throws when the media reports no duration. The catch
                // then shows the message, and MediaLength, the slider maximums and the enabled
                // flags all stay unchanged.
                MediaLength = mediaPlayerMain.NaturalDuration.TimeSpan;
                sliderTime.Maximum = mediaPlayerMain.NaturalDuration.TimeSpan.TotalMilliseconds;
                sliderTimeElapsed.Maximum = mediaPlayerMain.NaturalDuration.TimeSpan.TotalMilliseconds;
                sliderTime.IsEnabled = mediaPlayerMain.IsLoaded;
                packageToolBar.sliderVolume.IsEnabled = mediaPlayerMain.IsLoaded;
            }
            catch (Exception ex)
            {
                txtStatus.Text = ex.Message;
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            mediaPlayerMain.Stop();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // Play and Pause are stacked: the order and opacity are swapped so only the applicable
            // button shows.
            Panel.SetZIndex(btnPlay, 2);
            Panel.SetZIndex(btnPause, 1);
            btnPlay.Opacity = 1;
            btnPause.Opacity = 0;
            mediaPlayerMain.Pause();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            Panel.SetZIndex(btnPlay, 1);
            Panel.SetZIndex(btnPause, 2);
            btnPlay.Opacity = 0;
            btnPause.Opacity = 1;
            mediaPlayerMain.Play();
            // Volume is taken from the toolbar slider on every Play.
            mediaPlayerMain.Volume = packageToolBar.sliderVolume.Value;
        }

        private void ucMediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
			mediaPlayerBorder.Visibility = System.Windows.Visibility.Hidden;
			SecondsSinceLastUserAction = 5;
            Style s = FindResource("btn3DStyle") as Style;
            // The style found under btn3DStyle is stored under the ButtonStyle key in this
            // window's resources.
            this.Resources["ButtonStyle"] = s;
        }

        private void SeekToMediaPosition(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            // The two sliders agree when sliderTime has just been synced from sliderTimeElapsed,
            // so this return stops a seek to where the player already is.
            if (sliderTime.Value == sliderTimeElapsed.Value)
                return;

            int lMilliseconds = (int)sliderTime.Value;
            TimeSpan s = new TimeSpan(0, 0, 0, 0, lMilliseconds);
            // During a drag the player seeks live and only the text is updated; sliderTimeElapsed
            // is set in DragCompleted.
            if(m_bDragging == true)
            {
                mediaPlayerMain.Position = s;
                txtPosition.Text = FormatTimeSpan(s) + " / " + FormatTimeSpan(MediaLength);
            }
            else
            {
                mediaPlayerMain.Position = s;
                sliderTimeElapsed.Value = lMilliseconds;
            }
        }

        private void sliderTimeElapsed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // sliderTime follows the elapsed slider except while it has focus.
            if (!sliderTime.IsFocused)
                sliderTime.Value = sliderTimeElapsed.Value;
        }

        private void ChangeMediaVolume(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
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
            // Steps one second back; Play followed by Pause leaves the player paused at the new
            // position.
            mediaPlayerMain.Position -= new TimeSpan(0, 0, 1);
            mediaPlayerMain.Play();
            mediaPlayerMain.Pause();
        }

        private void btnFastForward_Click(object sender, RoutedEventArgs e)
        {
            // Steps one second forward and leaves the player paused, in the same way as rewind.
            mediaPlayerMain.Position += new TimeSpan(0, 0, 1);
            mediaPlayerMain.Play();
            mediaPlayerMain.Pause();
        }

        public bool ShowToolBar
        {
            set
            {
                if (value == true)
                {
                    ToolBarGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    ToolBarGrid.Visibility = Visibility.Collapsed;
                }
                // The height is set to 100 in both branches, but a collapsed grid takes no space.
                ToolBarGrid.Height = 100;
            }
        }

        private void ToolBarBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            UserAction();
            // The toolbar is fully opaque while the pointer is over it and drops to 0.25 once the
            // pointer leaves; both count as user activity.
            ToolBarBorder.Opacity = 1;
        }

        private void ToolBarBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            UserAction();
            ToolBarBorder.Opacity = .25;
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
            // Shows why the media could not be played.
            txtStatus.Text =  e.ErrorException.Message;
        }

        public void HandleCommand(string strCommand, object parameter = null)
        {
        }
	}
}
