/*
 * Hosts a page for choosing a YouTube video to attach to a ComposePackagePage, and previews the
 * chosen video in an embedded player. Clicks, the Return key, clipboard paste, hyperlinks and the
 * search options panel all pass their text to HandleYouTubeSearchRequest. Extractor and player
 * callbacks move the page through the State enum. SetState records the new state at once but
 * applies the panel, button and opacity changes later through the dispatcher. A 15-second
 * DispatcherTimer switches the page to a timeout message if resolution has not finished, and the
 * Resolved state stops that timer.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TelmeTo;
using Mitaren;
using System.Net.Http;
using Microsoft.Web.WebView2.Wpf;
using RecorderLibrary;
using Google;
using EllaFen;


namespace Calrorio
{
    /// <summary>
    /// Interaction logic for attachyoutubepage.xaml
    /// </summary>
    public partial class AttachYouTubePage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Owning compose page. Cancel, Attach and category selection do nothing, or throw, while
        /// this is null.
        /// </summary>
        ComposePackagePage PackagePage = null;
        public SSYoutubeExtractor YoutubeExtractor = null;

		/// <summary>
		/// Replaced on each StartCountdownTimer call and read again by the Resolved and failure
		/// paths to stop it.
		/// </summary>
		DispatcherTimer CountdownTimer;

		enum State
		{
			UnSet,
			NoURL,
			Resolving,
			Resolved,
            Playing,
			Buffering,
			Timeout,
			Finished,
		}
		/// <summary>
		/// Starts as UnSet so that the constructor's first SetState(NoURL) gets past the duplicate
		/// check in SetState.
		/// </summary>
		State _State = State.UnSet;

		public AttachYouTubePage(ComposePackagePage Page)
        {
            PackagePage = Page;

            InitializeComponent();

            // Opens the search window over the compose page's sliding frame before the page shows
            // its NoURL layout.
            App.ShowYoutubeSearchWindow(PackagePage.m_SlidingFrameWindow, PackagePage);

			SetState(State.NoURL);
		}

		/// <summary>
		/// A position above zero means playback has begun, so the page leaves preview mode.
		/// SetState ignores a repeated state, so the Playing set by ClosePreview followed by
		/// another Playing has no extra effect, while Buffering replaces it.
		/// </summary>
		private void Player_PositionChanged(TimeSpan Position)
		{
			if (Position.TotalMilliseconds > 0)
			{
				ClosePreview();
			}

			if (Player.IsBuffering)
			{
				SetState(State.Buffering);
			}
			else
			{
				SetState(State.Playing);
			}
		}

        /// <summary>
        /// Public entry that reuses the click handler with null arguments, so it follows the same
        /// early return when there is no PackagePage.
        /// </summary>
        public void Cancel()
        {
            CancelButton_Click(null, null);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (PackagePage == null) return;

			if (YoutubeExtractor != null)
			{
				YoutubeExtractor.Cancel();
				// Clearing the field makes the URL-match checks in Attach and Preview fail until a
				// new extractor is assigned.
				YoutubeExtractor = null;
			}

			Player.Stop();

            PackagePage.ShowItemsList();
        }

		private void AttachButton_Click(object sender, RoutedEventArgs e)
		{
			if (PackagePage == null) return;

			Player.Stop();

			// A resolved extractor is reused only if it was built for exactly the text now in the
			// box. Any edited or new text goes back through HandleYouTubeSearchRequest instead.
			if (YoutubeExtractor != null && YoutubeExtractor.YouTubePageURL == txtURL.Text)
            {
				PackagePage.AttachYouTubeExtractor(YoutubeExtractor);
			}
			else
			{
                HandleYouTubeSearchRequest(txtURL.Text);
			}
		}

		private void PreviewButton_Click(object sender, RoutedEventArgs e)
		{
			// Preview only starts for an extractor resolved from the current text. The thumbnail
			// and preview button are hidden so that the player takes their place.
			if (YoutubeExtractor != null && YoutubeExtractor.YouTubePageURL == txtURL.Text)
            {
                Player.Play();

                ThumbnailImage.Visibility = PreviewButton.Visibility = System.Windows.Visibility.Collapsed;
                Player.Visibility = System.Windows.Visibility.Visible;
			}
		}

		private void GoButton_Click(object sender, RoutedEventArgs e)
		{
            HandleYouTubeSearchRequest(txtURL.Text);
		}

		private bool ProcessYouTubeURL(EllaFen.YoutubeSearchV3.resultEntry searchResult)
        {
            return PackagePage.AttachYouTubeSearchResult(searchResult);
        }

        /// <summary>
        /// Builds a throwaway extractor only to check the URL. A non-null video ID counts as a
        /// recognised YouTube link. With no compose page, the extractor's page URL goes to the main
        /// window's command runner; otherwise the raw string is attached. Returns false for an
        /// unrecognised URL.
        /// </summary>
        private bool ProcessYouTubeURL(string strURL)
        {
			SSYoutubeExtractor extractor = new SSYoutubeExtractor(strURL, null);

			if (extractor.YouTubeVideoID != null)
			{
                if (PackagePage == null)
                {
                    App.MainAppWindow.RunCommand("newyoutubeveam", extractor.YouTubePageURL);
                }
                else
                {
                    PackagePage.AttachYouTube(strURL);
                }

				return true;
			}

            return false;
        }

        /// <summary>
        /// Every text-based request from this page arrives here, and it only plays the ding sound.
        /// </summary>
        public void HandleYouTubeSearchRequest(string strRequest)
        {
            App.PlaySound("ding");
        }

        /// <summary>
        /// Can be called off the UI thread, so all control updates are queued to the dispatcher at
        /// Background priority. Both the queued work and the queuing itself report exceptions
        /// through the status line.
        /// </summary>
        private void extractor_URLResolved(bool bSuccess)
        {
            try
            {
                Action action = new Action(() =>
                {
                    try
                    {
                        if (!bSuccess)
                        {
                            App.PlaySound("beep");
                            // On failure the extractor's error text is shown, and the countdown is
                            // stopped so the timeout message does not appear later.
                            SetStatus(YoutubeExtractor.Error);
                            CountdownTimer.Stop();
                        }
                        else
                        {
                            App.PlaySound("ding");

                            txtTitle.Text = YoutubeExtractor.Name;
                            // The thumbnail URL must be absolute, or the Uri constructor throws
                            // and the inner catch shows that message.
                            ThumbnailImage.Source = new BitmapImage(new Uri(YoutubeExtractor.ThumbnailURL));

                            Player.Source = YoutubeExtractor.DownloadUrl;
                            Player.Play();

							SetStatus("");
							SetState(State.Resolved);

                            // Ends by running the Attach handler, which stops the player and
                            // attaches the extractor if its page URL still equals the text box.
                            AttachButton_Click(null, null);
                        }
                    }
                    catch (Exception ex) { SetStatus(ex.Message); }
                });

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
            }
            catch (Exception ex) { SetStatus(ex.Message); }
        }

		private void StartCountdownTimer()
		{
			CountdownTimer = new DispatcherTimer();
			// Fifteen seconds. The handler stops the timer on its first tick, so Timeout is set
			// only once per timer.
			CountdownTimer.Interval = new TimeSpan(0, 0, 15);

			CountdownTimer.Tick += new EventHandler(delegate (object sender, EventArgs e)
			{
				SetState(State.Timeout);
				CountdownTimer.Stop();
			}
			);
			CountdownTimer.Start();
		}

        /// <summary>
        /// _State changes synchronously, but the visual changes are queued. A second call with the
        /// same state is dropped even if its queued update has not run yet.
        /// </summary>
        private void SetState(State state)
        {
			if (_State == state) return;

			_State = state;

            Action action = new Action(() =>
            {
                switch (state)
                {
                    case State.NoURL:
                        {
                            LeftPanel.Visibility = Visibility.Collapsed;
                            RightPanel.Visibility = Visibility.Visible;
                            URLPanel.Visibility = Visibility.Visible;
                            CategoryPanel.Visibility = Visibility.Visible;
                            ThumbnailImage.Visibility = Visibility.Collapsed;
                            AttachButton.Visibility = Visibility.Collapsed;
                            CancelButton.Visibility = Visibility.Visible;
                            // Opacity 0.01 keeps the player and counter in the layout while they
                            // are almost invisible, unlike Collapsed.
                            Player.Opacity = 0.01f;
                            MovieCounter.Opacity = 0.01f;
                        }
                        break;

                    case State.Resolving:
                        {
                            LeftPanel.Visibility = Visibility.Visible;
                            URLPanel.Visibility = Visibility.Collapsed;
                            CategoryPanel.Visibility = Visibility.Collapsed;
                            ThumbnailImage.Visibility = Visibility.Collapsed;
                            AttachButton.Visibility = Visibility.Collapsed;
                            CancelButton.Visibility = Visibility.Visible;
                            Player.Opacity = 0.01f;
                            MovieCounter.Opacity = 1;

                            txtTitle.Text = "";
							// The URL being resolved is shown as the status, and the 15-second
							// countdown starts with each entry into Resolving.
							SetStatus(txtURL.Text);
							StartCountdownTimer();
                        }
                        break;

					case State.Timeout:
						{
							SetStatus("taking longer than usual...cancel or wait");

							AttachButton.Visibility = Visibility.Collapsed;
							CancelButton.Visibility = Visibility.Visible;
							App.PlaySound("beep");
                        }
                        break;

                    case State.Resolved:
                        {
							// The null check covers reaching Resolved without Resolving having
							// created a timer.
							if (CountdownTimer != null) CountdownTimer.Stop();

							LeftPanel.Visibility = Visibility.Visible;
                            URLPanel.Visibility = Visibility.Collapsed;
                            ThumbnailImage.Visibility = Visibility.Visible;
                            AttachButton.Visibility = Visibility.Visible;
                            // Half opacity dims the thumbnail, which stays under the Attach button
                            // until playback replaces it.
                            ThumbnailImage.Opacity = 0.50;
                        }
                        break;

					case State.Playing:
						{
							LeftPanel.Visibility = Visibility.Visible;
							ThumbnailImage.Visibility = Visibility.Collapsed;
							URLPanel.Visibility = Visibility.Collapsed;
							AttachButton.Visibility = Visibility.Visible;
							CancelButton.Visibility = Visibility.Collapsed;
							Player.Opacity = 1.0;
							MovieCounter.Opacity = 0.01f;
						}
						break;

					case State.Buffering:
						{
							LeftPanel.Visibility = Visibility.Visible;
							ThumbnailImage.Visibility = Visibility.Collapsed;
							URLPanel.Visibility = Visibility.Collapsed;
							AttachButton.Visibility = Visibility.Visible;
							CancelButton.Visibility = Visibility.Collapsed;
							// Buffering keeps the player partly see-through and half shows the
							// counter, between the Resolving and Playing looks.
							Player.Opacity = 0.75;
							MovieCounter.Opacity = 0.5;
						}
						break;

					case State.Finished:
                        {
                            ThumbnailImage.Visibility = Visibility.Visible;
                            AttachButton.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Collapsed;
                        }
                        break;
                
				}

			});

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
        }

		private void ClosePreview()
		{
            SetState(State.Playing);
		}

		/// <summary>
		/// Queues the text change so callers on any thread can use it. Any exception from
		/// BeginInvoke is ignored, so a status update never breaks its caller.
		/// </summary>
		private void SetStatus(string strStatus)
		{
            Action action = new Action(() =>
            {
                txtStatus.Text = strStatus;
            });

            try
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
            }
            catch (Exception)
            {
            }
		}

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        { }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            txtURL.Text = "";
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        { }

        private void ClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            txtURL.Text = System.Windows.Clipboard.GetText();
            HandleYouTubeSearchRequest(txtURL.Text);
        }

        private void Player_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            PreviewButton.Visibility = Visibility.Visible;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Uses the text of the hyperlink's first Run as the request, which assumes the link
            // holds a Run as its first inline.
            Run run = (sender as Hyperlink).Inlines.FirstOrDefault() as Run;
            HandleYouTubeSearchRequest(run.Text);
        }

        private void txtURL_GotFocus(object sender, RoutedEventArgs e)
        {
            txtURLorKeywords.Visibility = Visibility.Collapsed;
        }

        private void txtURL_KeyUp(object sender, KeyEventArgs e)
        {
            // Return with an empty box only beeps. Any other text is passed on as a request.
            if (e.Key == Key.Return)
            {
                if (String.IsNullOrEmpty(txtURL.Text))
                {
                    App.Beep();
                    return;
                }

                HandleYouTubeSearchRequest(txtURL.Text);
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = e.AddedItems[0] as ComboBoxItem;
            if (item == null) return;
            if (item.Content == null) return;
            string strCategory = item.Content.ToString();

            // Skips the placeholder entry and the text produced when an item's content is itself a
            // ComboBoxItem. Any other category text goes to the compose page's "category" command.
            if (strCategory == "select a category" || strCategory == "System.Windows.Controls.ComboBoxItem") return;

            PackagePage.RunCommand("category", strCategory);
        }

        private void btnKeyboard_Click(object sender, RoutedEventArgs e)
        {
            App.ShowOnScreenKeyboard(true);
        }

        /// <summary>
        /// The search type is not used, and only the parameter is passed on as the request.
        /// </summary>
        private void YoutubeSearchOptionsPanel_SearchEvent(string strSearchType, string strParam)
        {
            HandleYouTubeSearchRequest(strParam);
        }
    }
}
