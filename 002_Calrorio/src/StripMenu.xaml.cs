/*
 * Drives a strip-menu control: background code reports upload, download, package, draft and
 * connection-error state through setters that marshal onto the UI thread, and the control turns
 * those values into counts, colours and visibility, mirroring some onto the lobby and welcome
 * pages. Most setters use Dispatcher.Invoke, so a background caller blocks until the UI thread has
 * applied the change. The error and warning flags are stored first and only read when a transfer
 * count is next set, so set them before the counts. Button clicks pass the button's Tag string to
 * HandleCommand, which handles the more popup itself and forwards every other tag to ButtonClick
 * subscribers.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
	/// <summary>
	/// Interaction logic for StripMenu.xaml
	/// </summary>
	public partial class StripMenu : UserControl
	{
		public delegate void ButtonClickDelegate(string strCommand);

		/// <summary>
		/// These four flags are read only by the MessagesUploading and MessagesDownloading setters;
		/// changing one recolours nothing until the matching count is set again.
		/// </summary>
		public bool UploadErrors;
		public bool DownloadErrors;
		public bool UploadWarnings;
		public bool DownloadWarnings;
		public Button LighthouseButton { get { return MenuButton; } }


		Button SelectedButton = null;
		public StripMenu()
		{
			InitializeComponent();
			// The label only appears for builds whose BuildInfo contains "non-deployed"; clicking
			// it opens the updates settings tab.
			if (App.BuildInfo.Contains("non-deployed"))
			{
				txtNonDeployed.Text = "non-deployed";
			}
		}


		public void SpinLighthouse()
		{
			// Each call restarts from 0 degrees, so one full turn takes 0.6 s with easing at both
			// ends, even if an earlier spin is still running.
			var animation = new DoubleAnimation
			{
				From = 0,
				To = 360,
				Duration = TimeSpan.FromSeconds(0.6),
				EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
			};
			LighthouseRotation.BeginAnimation(RotateTransform.AngleProperty, animation);
		}



		public bool ConnectionErrors
		{
			set
			{
				// Both directions are set at once so the next count updates in either direction
				// turn red; the flag button itself is updated on the UI thread.
				UploadErrors = DownloadErrors = value;

				Action action = () =>
				{
					ShowErrorFlag(value);
				};
				this.Dispatcher.Invoke(DispatcherPriority.Normal, action);
			}
		}

		public void ShowErrorFlag(bool bShow = true)
		{
			if (bShow)
				ErrorFlagButton.Visibility = Visibility.Visible;
			else
				ErrorFlagButton.Visibility = Visibility.Collapsed;
		}

		public void ShowFacebookButton(bool bShow = true)
		{
			// Inverted: hiding the button raises the Facebook error flag, and showing it clears
			// the flag.
			SetFacebookErrorFlag(!bShow);
		}
		public void SetFacebookErrorFlag(bool bSetFlag)
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				if (bSetFlag)
					FacebookErrorFlag.Visibility = Visibility.Visible;
				else
					FacebookErrorFlag.Visibility = Visibility.Collapsed;
				// The welcome page receives the same flag value so both screens agree.
				App.WelcomePage.SetFacebookErrorFlag(bSetFlag);
			}
				));
		}


		public string StatusText
		{
			get => txtStatus.Text;
			set
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					// Both status text blocks always receive the same string; the getter reads
					// only txtStatus.
					txtStatus2.Text = txtStatus.Text = value;
				}));
			}
		}

		public int MessagesDownloading
		{
			set
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					// Counts below 9 are shown as digits and 9 or more as an asterisk, e.g. 12
					// shows "*"; zero or negative values still show their digits.
					if (value < 9)
						txtDownloads.Text = value.ToString();
					else
						txtDownloads.Text = "*";
					// For a positive count the colour priority is errors (red), then warnings
					// (yellow), then lime; zero or less is silver whatever the flags say.
					if (value > 0)
						if (DownloadErrors)
							txtDownloads.Foreground = Brushes.Red;
						else
							if (DownloadWarnings)
							txtDownloads.Foreground = Brushes.Yellow;
						else
							txtDownloads.Foreground = Brushes.Lime;
					else
						txtDownloads.Foreground = Brushes.Silver;

					// The lobby page's arrow takes the same brush, so it always matches this
					// counter.
					App.LobbyPage.DownloadsArrow.Fill = txtDownloads.Foreground;

				}));
			}
		}

		public int MessagesUploading
		{
			set
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					if (value < 9)
						txtUploads.Text = value.ToString();
					else
						txtUploads.Text = "*";
					if (value > 0)
						if (UploadErrors)
							txtUploads.Foreground = Brushes.Red;
						else
							if (UploadWarnings)
							txtUploads.Foreground = Brushes.Yellow;
						else
							txtUploads.Foreground = Brushes.Lime;
					else
						txtUploads.Foreground = Brushes.Silver;

					// The same rules as MessagesDownloading apply here, using the upload flags and
					// the lobby's upload arrow.
					App.LobbyPage.UploadsArrow.Fill = txtUploads.Foreground;

				}));
			}
		}

		public int UnviewedPackages
		{
			set
			{
				// A positive count shows the unviewed grid with the number; zero or less swaps to
				// the viewed grid and clears the text.
				if (value > 0)
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						txtUnviewedPackages.Text = value.ToString();
						UnviewedPackagesGrid.Visibility = Visibility.Visible;
						ViewedPackagesGrid.Visibility = Visibility.Hidden;
					}));
				else
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						txtUnviewedPackages.Text = string.Empty;
						UnviewedPackagesGrid.Visibility = Visibility.Hidden;    
						ViewedPackagesGrid.Visibility = Visibility.Visible;
					}));
			}
		}

		public int QueuedPackages
		{
			set
			{
				// Zero or negative values blank the text rather than showing 0.
				if (value > 0)
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						txtQueuedPackages.Text = value.ToString();
					}));
				else
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						txtQueuedPackages.Text = string.Empty;
					}));
			}
		}

		public int DraftCount
		{
			set
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					if (value > 0)
						txtDraftCount.Text = value.ToString();
					else
						txtDraftCount.Text = string.Empty;
				}));
			}
		}

		public void IncrementDraftCountWithAnimation()
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				int count = 0;
				// An empty or non-numeric badge parses as 0, so a blank badge becomes "1".
				int.TryParse(txtDraftCount.Text, out count);
				count++;
				txtDraftCount.Text = count.ToString();

				// Animate the scale transform if it exists
				if (txtDraftCount.RenderTransform is System.Windows.Media.ScaleTransform scaleTransform)
				{
					var duration = new Duration(TimeSpan.FromMilliseconds(600));
					var easing = new System.Windows.Media.Animation.PowerEase { EasingMode = EasingMode.EaseOut };
					// The badge pops to four times its size and shrinks back to normal over 600
					// ms.
					var scaleXAnimation = new DoubleAnimation(4, 1, duration) { EasingFunction = easing };
					var scaleYAnimation = new DoubleAnimation(4, 1, duration) { EasingFunction = easing };
					scaleTransform.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, scaleXAnimation);
					scaleTransform.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, scaleYAnimation);
				}
			}));
		}

		public void DecrementDraftCount()
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				int count = 0;
				int.TryParse(txtDraftCount.Text, out count);
				count--;
				// Example: "1" drops to 0 and the badge is blanked; a blank badge becomes -1 and
				// also stays blank, so the badge never shows a number below 1.
				if (count > 0)
					txtDraftCount.Text = count.ToString();
				else
					txtDraftCount.Text = string.Empty;
			}));
		}

		/// <summary>
		/// Plays a bold, insanely visible animation on the drafts icon when a draft is saved.
		/// Uses an elastic bounce with extreme scaling and a bright flash.
		/// </summary>
		public void AnimateDraftSaved()
		{
			// Unlike the other members this queues the work with BeginInvoke and returns at once;
			// failures are logged rather than thrown, since no caller waits for the result.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				try
				{
					// 1. Punchy elastic scale - goes to 2.5x then springs back
					var duration = new Duration(TimeSpan.FromMilliseconds(800));
					var elastic = new ElasticEase { EasingMode = EasingMode.EaseOut, Oscillations = 2, Springiness = 4 };
					var scaleX = new DoubleAnimation(2.5, 1.0, duration) { EasingFunction = elastic };
					var scaleY = new DoubleAnimation(2.5, 1.0, duration) { EasingFunction = elastic };
					DraftsButtonScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleX);
					DraftsButtonScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleY);

					// 2. Bright gold flash on the draft count text, fading back
					var colorDuration = new Duration(TimeSpan.FromMilliseconds(1200));
					var flashAnim = new ColorAnimation(
						System.Windows.Media.Colors.Gold,
						System.Windows.Media.Colors.White,
						colorDuration)
					{
						AutoReverse = false,
						EasingFunction = new System.Windows.Media.Animation.PowerEase { EasingMode = EasingMode.EaseIn }
					};
					// Set color immediately on text, then animate back to white
					txtDraftCount.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Gold);
					((SolidColorBrush)txtDraftCount.Foreground).BeginAnimation(SolidColorBrush.ColorProperty, flashAnim);
				}
				catch (Exception ex)
				{
					App.LogException(ex, "AnimateDraftSaved");
				}
			}));
		}

		public int FlaggedPackages
		{
			set
			{
				// Zero or negative values blank the text rather than showing 0.
				if (value > 0)
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						txtFlaggedPackages.Text = value.ToString();
					}));
				else
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						txtFlaggedPackages.Text = string.Empty;
					}));
			}
		}

		/// <summary>
		/// The navigate button and the group of anchored bar, status panel and user button are
		/// alternatives: one is visible while the other is collapsed.
		/// </summary>
		void ShowAnchoredButtons(bool bShow = true)
		{
			if (bShow)
			{
				NavigateButton.Visibility = Visibility.Collapsed;
				StatusPanel.Visibility = UserButton.Visibility = AnchoredButtonsBar.Visibility = Visibility.Visible;
			}
			else
			{
				NavigateButton.Visibility = Visibility.Visible;
				StatusPanel.Visibility = UserButton.Visibility = AnchoredButtonsBar.Visibility = Visibility.Collapsed;
			}
		}

		public bool HandleCommand(string strCommand)
		{
			// Only "more" is handled locally; returning false tells Button_Click to forward the
			// tag to ButtonClick subscribers.
			switch (strCommand)
			{
				case "more":
					ToggleMorePopup();
					return true;
			}
			return false;
		}

		public void ToggleMorePopup()
		{
			MorePopup.IsOpen = !MorePopup.IsOpen;
		}

		public event ButtonClickDelegate ButtonClick;

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedButton == null)
				SelectedButton = HomeButton;

			var button = sender as Button;
			SelectedButton = button;

			// Every button wired to this handler needs a Tag, since its string is the command
			// passed on.
			var tag = button.Tag.ToString();

			if (HandleCommand(tag))
			{
				e.Handled = true;
				return;
			}

			ButtonClick?.Invoke(tag);
			e.Handled = true;
		}

		private void MoreMenuItem_Click(object sender, RoutedEventArgs e)
		{
			string tag = (sender as Button).Tag.ToString();

			// The popup is closed before forwarding, and menu items skip HandleCommand, so their
			// tags always reach ButtonClick.
			MorePopup.IsOpen = false;

			ButtonClick?.Invoke(tag);
			e.Handled = true;
		}

		public Color UnreadCountColor { set { } }

		public void ToggleMenu()
		{
			// Shows the bar when it is collapsed or hidden, otherwise hides it.
			ShowMenu(AnchoredButtonsBar.Visibility != Visibility.Visible);
		}

		public void ShowMenu(bool show = true)
		{
			Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, 180));
			Duration duration2 = new Duration(new TimeSpan(0, 0, 0, 0, 340));

			DoubleAnimation showAnim = new DoubleAnimation(1, duration);
			DoubleAnimation hideAnim = new DoubleAnimation(0, duration);

			if (show)
			{
				AnchoredButtonsBar.Visibility = Visibility.Visible; ;

				// A LayoutTransform, unlike a RenderTransform, makes neighbouring elements reflow
				// as the bar widens from zero over 180 ms.
				ScaleTransform scale = new ScaleTransform(0, 1);
				AnchoredButtonsBar.LayoutTransform = scale;
				scale.BeginAnimation(ScaleTransform.ScaleXProperty, showAnim);

				showAnim.Completed += (s, e) =>
				{
				};
			}
			else
			{
				// Collapsing waits for the shrink to finish, so the bar stays in layout until it
				// has animated to zero width.
				hideAnim.Completed += (s, a) =>
				{
					AnchoredButtonsBar.Visibility = Visibility.Collapsed;
				};
				ScaleTransform scale = new ScaleTransform(1, 1);
				AnchoredButtonsBar.LayoutTransform = scale;
				scale.BeginAnimation(ScaleTransform.ScaleXProperty, hideAnim);
			}
		}

		public void EnableGuideButton(bool bEnable = true)
		{
			if (bEnable)
				NavButtons.Visibility = Visibility.Visible;
			else
				NavButtons.Visibility = Visibility.Collapsed;
		}

		private void StatusText_Click(object sender, MouseButtonEventArgs e)
		{
			// The non-deployed label opens the updates tab; any other status text opens the
			// services tab, and the settings page is then shown.
			if (sender == txtNonDeployed)
				App.SettingsPage.SetTab("updates");
			else
				App.SettingsPage.SetTab("services");
			App.MainAppWindow.FrameNavigate(App.SettingsPage, true);
		}
	}
}
