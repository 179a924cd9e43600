/*
 * Plays a list of slide-show elements one at a time in a WPF page. PlayElement is the hub: it
 * takes the element at CurrentElementIndex, advances the index, loads credits into the top
 * WebView2, shows text, image or video, and arranges what triggers the next call: a ten-second
 * DispatcherTimer for text and images, the player's MediaEnded event for video, a delayed retry
 * for missing files, or an immediate call from LoadAlert. Toolbar buttons move the index and
 * restart playback, or pause it through _paused, which the timer tick and MediaEnded both check.
 * Errors are shown on the page and appended to errors.log under MediaPath.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace EllaFen
{
    public partial class ViewSlideShowElementPage : Page
    {
        public double PageHeight;
        public double PageWidth;

        private SlideShowElement CurrentElement;
        /// <summary>
        /// Index of the next element to play, not the current one: PlayElement reads
        /// Elements[CurrentElementIndex] and then increments it.
        /// </summary>
        private int CurrentElementIndex;

        /// <summary>
        /// Set by the cancel button and cleared by every other button; the slide timer tick and
        /// player_MediaEnded do not advance while it is true.
        /// </summary>
        private bool _paused = false;
        /// <summary>
        /// Holds the one pending advance timer; each code path stops the previous timer before
        /// replacing or clearing it.
        /// </summary>
        private DispatcherTimer _slideTimer;

		/// <summary>
		/// Set on the first PlayElement call and compared with EndTime once the list runs out,
		/// giving the total run time shown in elapsedTime.
		/// </summary>
		private DateTime StartTime;
		private DateTime EndTime;
		private TimeSpan ElapsedTime;

		private string _errorText;


		public List<SlideShowElement> Elements
        {
            get
            {
                return _Elements;
            }
            set
            {
                // Assigning a list refreshes the thumbnail at once, so MediaPath must already be
                // set for the thumbnail to resolve.
                _Elements = value;
                Thumbnail();
            }
        }

        /// <summary>
        /// Uses the first element that has an image file; with no such element, no MediaPath, or a
        /// missing file on disk, the thumbnail is cleared.
        /// </summary>
        void Thumbnail()
        {
            var first = _Elements?.FirstOrDefault(el => !String.IsNullOrEmpty(el.ImageFileName));
            var path = (first == null || String.IsNullOrEmpty(MediaPath)) ? null : System.IO.Path.Combine(MediaPath, first.ImageFileName);
            ThumbnailImage.Source = (path != null && System.IO.File.Exists(path)) ? new BitmapImage(new Uri(path)) : null;
        }
        /// <summary>
        /// Hides the player and shows s in large centred text, then every 340 ms swaps the page
        /// background between black and white-smoke, with the logo in the opposite colour; the
        /// first tick paints black.
        /// </summary>
        void FlashText(string s)
        {
            player.Visibility = Visibility.Hidden;
            text.Text = s;
            text.Background = Brushes.Transparent;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.FontSize = 88;

            DispatcherTimer flashtimer = new DispatcherTimer()
            {
                Interval = new TimeSpan(0, 0, 0, 0, 340)
            };
            bool black = true;
            flashtimer.Tick += (sender2, e2) =>
            {
                SolidColorBrush bg = this.Background as SolidColorBrush;
                if (black)
				{
                    this.Background = Brushes.Black;
                    aniLogo.Foreground = Brushes.White;
                }
                else
				{
                    this.Background = Brushes.WhiteSmoke;
                    aniLogo.Foreground = Brushes.Black;
                }
                black = !black;
            };
            flashtimer.Start();
        }

        public string MediaPath { get; set; }

        List<SlideShowElement> _Elements = new List<SlideShowElement>();

        public ViewSlideShowElementPage()
        {
            InitializeComponent();
            toolbar.ButtonClicked += Toolbar_ButtonClicked;
        }

        /// <summary>
        /// Initialises the top WebView2 on the shared environment, then renders the credits. An
        /// http or https URL is not navigated to; it is HTML-encoded and shown as text in a
        /// 34-pixel strip. Any other value is treated as HTML and gets the current element's
        /// Height, or 134 when Height is zero or less. Null or empty hides the view.
        /// </summary>
        private async void LoadCredits(string html)
        {
            // Set up WebView2
            var environment = await WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
            await topWebView.EnsureCoreWebView2Async(environment);

            if (Uri.TryCreate(html, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                topWebView.Height = 34;
                html = "<body style='overflow:hidden' bgcolor=black><div style='font-size:18px;color:white;padding:6px 34px;border: white 1px ridge'>" + System.Net.WebUtility.HtmlEncode(html) + "</div></body>";
			}
            else
            {
                if (CurrentElement.Height > 0)
				{
                    topWebView.Height = CurrentElement.Height;
                }
                else
                {
                    topWebView.Height = 134;
                }
            }
            if (!String.IsNullOrEmpty(html))
            {
                topWebView.NavigateToString(html);
                topWebView.Visibility = Visibility.Visible;
            }
            else
            {
                topWebView.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Cancel stops the countdown, the media and the slide timer and pauses; every other button
        /// clears the pause, adjusts the index and plays from there.
        /// </summary>
        private void Toolbar_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            LogEvent(button.Uid + " Toolbar_ButtonClicked " + CurrentElementIndex.ToString());
            if (button.Uid == "cancel")
            {
                toolbar.StopCountdown();
                player.Stop();
                if (_slideTimer != null)
                {
                    _slideTimer.Stop();
                    _slideTimer = null;
                }
                _paused = true;
            }
            else
            {
                _paused = false;

                switch (button.Uid)
                {
                    case "next":
                        // Do nothing, CurrentElementIndex will advance when we PlayElement at the bottom of this method
                        break;
                    case "prev":
                        CurrentElementIndex -= 2; // PlayElement advances by one, so we land on the previous index
                        break;
                    default: // replay
                        CurrentElementIndex = 0;
                        break;
                }
                // Out-of-range indexes restart at the first element. Example: while the first
                // element shows the index is 1, so prev gives -1 and replays element 0; after the
                // last of 5 elements the index is 5, so next wraps to 0.
                if (CurrentElementIndex >= Elements.Count() || CurrentElementIndex < 0) CurrentElementIndex = 0;
                player.Stop();
                PlayElement();
            }
        }

        /// <summary>
        /// Shows the message on the page and hands it to LogError; there is no getter.
        /// </summary>
        public string errorText
        {
            set
            {
                error.Text = value;
                LogError(value);
            }
        }

        /// <summary>
        /// Errors may not be seen so redundantly save them here for debugging
        /// </summary>
        private void LogError(string s)
		{
            // Nothing is written while MediaPath is unset; otherwise each message, an empty one
            // included, becomes one line in errors.log.
            if (!String.IsNullOrEmpty(MediaPath))
            {
                string path = System.IO.Path.Combine(MediaPath, "errors.log");
                System.IO.File.AppendAllText(path, s + Environment.NewLine);
            }
        }

        /// <summary>
        /// Same for successes
        /// </summary>
        private void LogEvent(string e)
        {
        }

        /// <summary>
        /// Sizes the right WebView2 from the element's Width and Height where they are non-zero,
        /// then schedules the alert HTML to appear after Delay seconds plus 500 ms, e.g. Delay 2
        /// gives 2500 ms. PlayElement is called straight away, so the element after the alert plays
        /// while the alert waits; the one-shot timer stops itself after showing it.
        /// </summary>
        private async void LoadAlert()
        {
            // ENSURES THE WEBVIEW2 IS DISPLAYED
            var environment = await WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
            await rightWebView.EnsureCoreWebView2Async(environment);

            DispatcherTimer timer1 = new DispatcherTimer();
            timer1.Interval = new TimeSpan(0, 0, 0, 0, (CurrentElement.Delay * 1000) + 500);
            string html = CurrentElement.Alert;
            if (CurrentElement.Width != 0)
            {
                rightWebView.Width = CurrentElement.Width;
            }
            if (CurrentElement.Height != 0)
            {
                rightWebView.Height = CurrentElement.Height;
            }

            timer1.Tick += (sender2, e2) =>
            {
                rightWebView.NavigateToString(html);
                rightWebView.Visibility = Visibility.Visible;
                timer1.Stop();
            };
            timer1.Start();

            PlayElement();
        }

        /// <summary>
        /// Called after each timed or media-ended advance, so a shown alert stays up until the next
        /// such advance.
        /// </summary>
        private void HideAlert()
        {
            rightWebView.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Plays the element at CurrentElementIndex and sets up whatever will trigger the next
        /// call; callers position the index beforehand.
        /// </summary>
        private void PlayElement()
        {
            if (StartTime == default(DateTime))
			{
                StartTime = DateTime.Now;
            }
            // Past the end nothing wraps: the run time is shown and playback stays on the last
            // element until a toolbar button resets the index.
            if (CurrentElementIndex >= Elements.Count)
			{
                EndTime = DateTime.Now;
                ElapsedTime = EndTime - StartTime;
                elapsedTime.Text = ElapsedTime.ToString();
                return;
            }

            // Clears any earlier error; through LogError this also appends an empty line to
            // errors.log when MediaPath is set.
            errorText = string.Empty;

            // The post-increment leaves the index one-based, which the counter uses: the first of
            // 5 elements shows "1 of 5".
            CurrentElement = Elements[CurrentElementIndex++];
			LogEvent("Playing element " + CurrentElementIndex.ToString() + " " + CurrentElement.Text + " " + CurrentElement.ImageFileName + " " + CurrentElement.VideoFileName);

			// Credits are derived from a template passed in from the creator of the element, a web page
			LoadCredits(CurrentElement.Credits);

            toolbar.Counts = CurrentElementIndex.ToString() + " of " + Elements.Count.ToString();

            // ALERTS are delivered as full html in the "Alert" property.
            text.VerticalAlignment = CurrentElement.VerticalTextAlignment;
			string s = string.Empty; // Must have something for text so it will be justified
            if(!String.IsNullOrEmpty(CurrentElement.Text))
			{
                s = CurrentElement.Text;
			}
            int l = s.Length;
            // Hidden only for elements without an image file; the Image case makes it visible
            // again.
            if (String.IsNullOrEmpty(CurrentElement.ImageFileName))
            {
                image.Visibility = Visibility.Hidden;
            }

            switch (CurrentElement.Type)
            {
                case SlideShowElement.ElementType.Alert:
                    LoadAlert();
                    return; // LoadAlert shows otherwise hidden WebView2 and then recursively calls us to show credits and click through any nonalert children

                case SlideShowElement.ElementType.Text:
                    // Text elements are always centred vertically, overriding the
                    // VerticalTextAlignment applied above.
                    text.VerticalAlignment = VerticalAlignment.Center;
                    player.Visibility = Visibility.Hidden;
                    break;

                case SlideShowElement.ElementType.Video:
                    { player.Visibility = Visibility.Visible;
                        string path = System.IO.Path.Combine(MediaPath, CurrentElement.VideoFileName);
                        // A missing file shows the error and schedules a single PlayElement after
                        // 8.8 seconds; since the index has already moved, that plays the following
                        // element. Keeping the timer in _slideTimer lets the toolbar stop this
                        // retry.
                        if (!System.IO.File.Exists(path))
                        {
                            string e = "Video Path not found: " + CurrentElement.VideoFileName;
                            errorText = e;
                            LogEvent(e);
                            _slideTimer?.Stop();
                            var timer = _slideTimer = new DispatcherTimer();
                            timer.Interval = new TimeSpan(0, 0, 0, 0, 8800);
                            timer.Tick += (sender2, e2) =>
                            {
                                LogEvent("Playing element because video not found");
                                PlayElement();
                                timer.Stop();
                            };
                            timer.Start();
                            return;
                        }
                        player.PlayMedia(path);
					}
                    break;

                case SlideShowElement.ElementType.Image:
                    {
                        player.Visibility = Visibility.Hidden;
                        image.Visibility = Visibility.Visible;
                        string path = System.IO.Path.Combine(MediaPath, CurrentElement.ImageFileName);
                        // Same 8.8-second skip as for a missing video, and the previous picture is
                        // cleared so it does not linger.
                        if (!System.IO.File.Exists(path))
                        {
                            string e = "Image Path not found: " + CurrentElement.ImageFileName;
                            errorText = e;
                            LogEvent(e);
                            _slideTimer?.Stop();
                            var timer = _slideTimer = new DispatcherTimer();
                            timer.Interval = new TimeSpan(0, 0, 0, 0, 8800);
                            timer.Tick += (sender2, e2) =>
                            {
                                LogEvent("Playing element because image not found");
                                PlayElement();
                                timer.Stop();
                            };
                            timer.Start();
                            image.Source = null;
                            return;
                        }
                        image.Source = new BitmapImage(new Uri(path));
                    }
                    break;
            }
            // Reached only for text, video and image elements whose files exist; alerts and
            // missing files returned earlier.
            player.Margin = new Thickness(
                CurrentElement.LeftMargin, CurrentElement.TopMargin, CurrentElement.RightMargin, CurrentElement.BottomMargin);
            text.Text = CurrentElement.Text;
			text.Opacity = 0.88;

            // Display time in seconds, shared by the toolbar countdown and the advance timer.
            var sec = 10;

            toolbar.StartCountdown(sec);
            if (_slideTimer != null)
            {
                _slideTimer.Stop();
                _slideTimer = null;
            }
            // Videos get no timer because player_MediaEnded advances them.
            if (CurrentElement.Type == SlideShowElement.ElementType.Text || CurrentElement.Type == SlideShowElement.ElementType.Image)
            {
                // Begin element advance timer
                _slideTimer = new DispatcherTimer();
                _slideTimer.Interval = TimeSpan.FromSeconds(sec);
                _slideTimer.Tick += (sender, e) =>
                {
                    // Stopped on its first tick so each timer advances once; the _paused check
                    // keeps a paused show from moving on.
                    _slideTimer.Stop();
                    if (!_paused)
                    {
                        LogEvent("Slide timer elapsed, advancing");
                        PlayElement();
						HideAlert();
                    }
                };
                _slideTimer.Start();
            }
            LogEvent("showing element " + CurrentElementIndex.ToString() + " for " + sec.ToString() + " s.");
        }

        /// <summary>
        /// Scales the image horizontally from 88% to full width over 3.4 seconds around its centre;
        /// only ScaleX is animated.
        /// </summary>
        private void AnimateImage()
        {
            var storyboard = new Storyboard();

            var scale = new ScaleTransform(1, 1);
            image.RenderTransformOrigin = new Point(0.5, 0.5);
            image.RenderTransform = scale;

            // Zoom In
            var zoomInAnimation = new DoubleAnimation
            {
                Duration = (Duration)TimeSpan.FromMilliseconds(3400),
                From = 0.88,
                To = 1
            };
            storyboard.Children.Add(zoomInAnimation);
            Storyboard.SetTargetProperty(zoomInAnimation, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTarget(zoomInAnimation, image);

            storyboard.Begin();
        }



		/// <summary>
		/// Parses WPF path markup into the background path's geometry; markup that Geometry.Parse
		/// rejects throws.
		/// </summary>
		public string BackgroundPathData
		{
			set
			{
				BackgroundPath.Data = Geometry.Parse(value);
            }
        }

        /// <summary>
        /// Ends a video element by advancing, unless cancel has paused the show, then hides any
        /// alert.
        /// </summary>
        private void player_MediaEnded(object sender, EventArgs e)
        {
            if (_paused) return;
            LogEvent("player.MediaEnded...element " + CurrentElementIndex.ToString() + " calling PlayElement");
            PlayElement();
			HideAlert();
		}

        /// <summary>
        /// The toolbar becomes more opaque (0.8) under the mouse and fades back to 0.34 when the
        /// mouse leaves.
        /// </summary>
        private void toolbar_MouseEnter(object sender, MouseEventArgs e)
        {
            toolbar.Opacity = 0.8;
        }

        private void toolbar_MouseLeave(object sender, MouseEventArgs e)
        {
            toolbar.Opacity = 0.34;
        }
	}
}
