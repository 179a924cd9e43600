/*
 * Runs the compose page's publish and share panels, the inline preview, the accent picker and the
 * thumbnail picker. Opening a preview first scans the attachments: if any video still needs
 * conversion, it starts those conversions, records how many it is waiting for and shows an overlay
 * instead. Otherwise it builds a VeamPreviewPage over the playlist, fades it in behind a loader
 * and handles the page's messages to close it, open sharing, or change the theme or accent. The
 * thumbnail picker runs ffmpeg frame extraction on a background task, gathers image, frame, URL
 * and bundled options with duplicates removed, and stores the choice on the first playlist item.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Osklib;
using RecorderLibrary;
using TelmeTo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Mitaren;
using EllaFen;
using Calrorio.Controls;

namespace Calrorio
{
	using Application = System.Windows.Application;
	using FlowDirection = System.Windows.FlowDirection;
	using MessageBox = System.Windows.MessageBox;
	using Path = System.IO.Path;

	public partial class ComposePackagePage : Page
	{
		public void OpenPublishFrame()
		{
			App.LogEntry("commands", "ComposePackagePage.OpenPublishFrame()");
			// A fresh list page is created on every call, so channel edits made since the last
			// visit show up.
			m_UserChannelListPage = new UserChannelListPage(this);

			ChannelsFrame.Visibility = System.Windows.Visibility.Visible;
			// Passing null removes any running height animation, so the explicit Height set next
			// takes effect instead of being overridden by the animation.
			ChannelsFrame.BeginAnimation(FrameworkElement.HeightProperty, null);
			ChannelsFrame.Height = AttachmentFrameHeight - 25;
			ChannelsFrame.Navigate(m_UserChannelListPage);

			AnimateOpenPublishFrame();
		}

		public EditUserChannelPage NewUserChannel(UserChannelListPage userchannellistpage)
		{
			// The edit page replaces the channel list in the same frame, and the recipients panel
			// is hidden while it shows; CloseNewUserChannel undoes both.
			EditUserChannelPage editUserChannelPage = new EditUserChannelPage(userchannellistpage, this);
			ChannelsFrame.Navigate(editUserChannelPage);
			RecipientsPanel.Visibility = Visibility.Collapsed;
			AnimateOpenPublishFrame();
			return editUserChannelPage;
		}

		public void CloseNewUserChannel()
		{
			RecipientsPanel.Visibility = Visibility.Visible;
			// Reopening the publish frame navigates to a new UserChannelListPage rather than going
			// back, so the list reflects the channel that was just edited.
			OpenPublishFrame();
		}

		private void PublishChannelButton_Click(object sender, RoutedEventArgs e)
		{
			// The chosen share mode is persisted as a user setting; SelectRecipientsButton_Click
			// stores the other value, "Recipients".
			App.SaveUserSetting("LastShareOption", "Channels");
			App.PlaySound("PanelClose");
			AnimateCloseSendOptionsFrame();
			ClosePreviewFrame();
			OpenPublishFrame();
		}

		private void SelectRecipientsButton_Click(object sender, RoutedEventArgs args)
		{
			App.SaveUserSetting("LastShareOption", "Recipients");
			AnimateOpenSendOptionsFrame();
			AnimateClosePublishFrame();
			ChannelButtonsPanels.Visibility = Visibility.Visible;
			RecipientsPanel.Visibility = Visibility.Visible;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// The current subject is logged before the cancel notice is sent, so the log keeps
			// what was being composed.
			App.LogActivity("Compose: cancel — Subject=\"" + txtSubject.Text + "\"");

			if (PostStatus != null)
			{
				// Only invoked when PostStatus is set; with nothing attached, cancelling does
				// nothing beyond the log entry.
				PostStatus("cancel");
			}
		}

		private void OSKCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			// The keyboard preference is saved before the keyboard is closed, so the choice
			// persists even if closing fails.
			App.SaveUserSetting("UseOSK", false);
			OnScreenKeyboard.Close();
		}

		private void OSKCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			App.SaveUserSetting("UseOSK", true);
			OnScreenKeyboard.Show();
		}

		internal void LoseFocus()
		{
			Tagger.LoseFocus();
		}

		private void UseSpeechCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			App.SaveUserSetting("SpeechOnStartup", false);
		}

		private void UseSpeechCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			App.SaveUserSetting("SpeechOnStartup", true);
		}

		private void btnSocialMediaButton_Click(object sender, RoutedEventArgs e)
		{
			AnimateCloseSendOptionsFrame();
			ClosePreviewFrame();
			OpenSocialMediaFrame();
		}

		private void btnFolder_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(PackageDirectory);
		}

		/// <summary>
		/// Walk the visual tree up from element to find the owning ComposePackagePage.
		/// PackageItemsPage has .PackagePage which holds the reference.
		/// </summary>
		internal static ComposePackagePage FindFromVisualTree(DependencyObject element)
		{
			while (element != null)
			{
				// The starting element itself is checked first. The walk stops at the nearest
				// PackageItemsPage ancestor and returns its PackagePage even if that is null.
				var pip = element as Calrorio.PackageItemsPage;
				if (pip != null) return pip.PackagePage;
				element = VisualTreeHelper.GetParent(element);
			}
			return null;
		}

		/// <summary>
		/// Open preview starting at the item the user clicked on.
		/// </summary>
		public void OpenPreviewForItem(AttachmentListItem item)
		{
			// Kick off any needed conversions (same logic as btnPreview_Click)
			int neededCount = 0;
			// An attachment counts as pending if it is already converting, or if it has no
			// existing converted file and the conversion service says its file needs conversion.
			// Only the second kind starts a new conversion here.
			foreach (var att in ItemsPage.Attachments)
			{
				if (att.IsConverting) { neededCount++; continue; }
				if (!string.IsNullOrEmpty(att.ConvertedFilePath) && System.IO.File.Exists(att.ConvertedFilePath))
					continue;
				if (VideoConversionService.NeedsConversion(att.FilePath))
				{
					neededCount++;
					StartConversionForItem(att);
				}
			}

			if (neededCount > 0)
			{
				// These three fields record that a preview is waiting and for how many
				// conversions. In this case the method returns without opening any preview.
				_waitingForConversionsToPreview = true;
				_totalConversionsNeeded = neededCount;
				_conversionsCompleted = 0;
				ShowConversionOverlay();
				ScrollToActiveConversion();
				return;
			}

			// Find the index of this item in the playlist
			int startIndex = -1;
			if (item?.SourceItem != null && Playlist.PlayListItems != null)
			{
				// IndexOf gives -1 when the clicked item's source is not in the playlist, and the
				// call below then falls back to the first item.
				startIndex = Playlist.PlayListItems.IndexOf(item.SourceItem);
			}

			OpenPreviewAtIndex(startIndex >= 0 ? startIndex : 0);
		}

		public void OpenPreviewAtIndex(int index)
		{
			_hasBeenPreviewed = true;

			// Subject and tag are copied from the editor into the playlist before the preview page
			// is built, so the preview shows the current unsaved text.
			Playlist.Subject = txtSubject.Text;
			Playlist.Tag = Tagger.Text;
			txtPreviewSubject.Text = Playlist.Subject;

			PreviewSubjectOverlay.Visibility = string.IsNullOrWhiteSpace(Playlist.Subject)
				? Visibility.Collapsed : Visibility.Visible;

			// Lock the title while previewing
			if (m_SlidingFrameWindow != null)
				m_SlidingFrameWindow.IsTitleBarEditable = false;

			// If already in preview mode, just navigate to the new item and return
			if (_previewOpen)
			{
				// When a preview is already showing, the old page is cleaned up and replaced by a
				// new page at the requested index. Handlers are attached to the new page only, and
				// none of the panel or animation setup below runs again.
				if (_inlinePreviewPage != null)
				{
					_inlinePreviewPage.Cleanup();
					_inlinePreviewPage = null;
				}
				_inlinePreviewPage = new VeamPreviewPage(Playlist, index);
				_inlinePreviewPage.PlayerMessage += OnPreviewPlayerMessage;
				_inlinePreviewPage.PreviewError += OnPreviewError;
				PreviewFrame.Navigate(_inlinePreviewPage);
				App.LogEvent("OpenPreviewAtIndex: Navigated to index " + index);
				return;
			}

			App.LogEvent("OpenPreviewAtIndex: Opening inline preview at index " + index);

			// Close any open panel first (not full close since we're opening preview)
			if (ShareOptionsPanelOpen)
			{
				CloseShareOptionsFrame();
			}
			else
			{
				AnimateCloseSendOptionsFrame();
				AnimateClosePublishFrame();
			}

			// These lines restore the share buttons. Clearing each height animation with null lets
			// a button show at its local height after a collapse animation.
			SocialMediaFrame.Visibility = Visibility.Collapsed;
			btnShare.Visibility = Visibility.Visible;
			btnEditCompose.Visibility = Visibility.Visible;
			btnSocialMedia.BeginAnimation(FrameworkElement.HeightProperty, null);
			PublishChannelButton.BeginAnimation(FrameworkElement.HeightProperty, null);
			btnSocialMedia.Visibility = Visibility.Visible;
			ChannelButtonsPanels.Visibility = Visibility.Visible;
			PublishChannelButton.Visibility = Visibility.Visible;

			UpdateLeftPanelStatus(Playlist.GetPlayListFileCount());

			// Create VeamPreviewPage with the playlist at the requested index
			_inlinePreviewPage = new VeamPreviewPage(Playlist, index);
			_inlinePreviewPage.PlayerMessage += OnPreviewPlayerMessage;
			_inlinePreviewPage.PreviewError += OnPreviewError;

			ResetPreviewFrameTransform();

			PreviewFrame.Visibility = Visibility.Visible;
			// The frame starts fully transparent and is revealed only in the loader's completion
			// callback, so a half-loaded page is never seen.
			PreviewFrame.Opacity = 0;

			PreviewFrame.BeginAnimation(FrameworkElement.HeightProperty, null);
			PreviewFrame.Height = AttachmentFrameHeight;
			PreviewFrame.Navigate(_inlinePreviewPage);

			AnimateMidPanelContentOut();

			_previewOpen = true;
			// _previewOpen is set before the loader finishes, so a second call during loading
			// takes the replace-page branch above. Hit testing on the scroller is turned off so
			// the content behind the preview cannot be clicked.
			MidPanelScroller.IsHitTestVisible = false;

			// Show player settings buttons in toolbar
			btnChangeTheme.Visibility = Visibility.Visible;
			btnChangeThumbnail.Visibility = Visibility.Visible;
			UpdateCurrentThumbnailPreview();

			// Pulse the Share/Preview toggle to confirm the switch
			AnimatePreviewButtonUnselected();

			ShowPreviewLoader(() =>
			{
				// Clearing any opacity animation before setting Opacity to 1 stops an earlier fade
				// from holding the frame at another value.
				PreviewFrame.BeginAnimation(FrameworkElement.OpacityProperty, null);
				PreviewFrame.Opacity = 1;

				App.LogEvent("OpenPreviewAtIndex: Loader complete, preview revealed");

				ShowSpinningGradientOverlay();
			});
		}

		void btnPreview_Click(object sender, RoutedEventArgs e)
		{
			App.LogEvent("btnPreview_Click: _previewOpen=" + _previewOpen
				+ ", playlistItems=" + (Playlist?.PlayListItems?.Count ?? 0)
				+ ", pkgDir=" + (Playlist?.PackageDirectory ?? "(null)"));

			// The button toggles: when a preview is open, it closes it and does nothing else.
			if (_previewOpen)
			{
				ClosePreviewFrame();
				return;
			}

			// Pre-convert any video files before preview
			int videosNeedingConversion = 0;
			foreach (var att in ItemsPage.Attachments)
			{
				if (att.IsConverting)
				{
					videosNeedingConversion++;
					continue;
				}

				if (!string.IsNullOrEmpty(att.ConvertedFilePath) &&
					System.IO.File.Exists(att.ConvertedFilePath))
					continue;

				if (VideoConversionService.NeedsConversion(att.FilePath))
				{
					videosNeedingConversion++;
					StartConversionForItem(att);
				}
			}

			if (videosNeedingConversion > 0)
			{
				_waitingForConversionsToPreview = true;
				_totalConversionsNeeded = videosNeedingConversion;
				_conversionsCompleted = 0;
				ShowConversionOverlay();
				ScrollToActiveConversion();
				App.LogEvent("btnPreview_Click: " + videosNeedingConversion + " conversions needed, showing overlay");
				return;
			}

			// An empty or null playlist gives index -1, which is passed on unchanged to the
			// preview page.
			int index = Playlist.PlayListItems != null && Playlist.PlayListItems.Count > 0 ? 0 : -1;
			OpenPreviewAtIndex(index);
		}

		private void AnimateOpenPreviewFrame()
		{
			// Every part runs over the same 888 ms. The frame rotates from 15 degrees, skews from
			// -10 degrees on both axes, slides in from an offset of (100, 20) and scales from 0.5
			// to 1, all settling at identity. One DoubleAnimation instance drives several
			// properties at once.
			Duration duration = new Duration(TimeSpan.FromMilliseconds(888));
			TransformGroup transformGroup = new TransformGroup();
			RotateTransform rotateTransform = new RotateTransform();
			DoubleAnimation doubleAnimation = new DoubleAnimation(15, 0, duration);
			DoubleAnimation doubleAnimation2 = new DoubleAnimation(100, 0, duration);
			// The children are added in the order rotate, skew, translate, scale, and a
			// TransformGroup applies them in that order.
			transformGroup.Children.Add(rotateTransform);
			SkewTransform skewTransform = new SkewTransform(0.0, 0.0);
			DoubleAnimation doubleAnimation3 = new DoubleAnimation(-10, 0, duration);
			transformGroup.Children.Add(skewTransform);
			TranslateTransform translateTransform = new TranslateTransform(0.0, 0.0);
			DoubleAnimation doubleAnimation4 = new DoubleAnimation(100, 0, duration);
			DoubleAnimation doubleAnimation5 = new DoubleAnimation(20, 0, duration);
			transformGroup.Children.Add(translateTransform);
			ScaleTransform scaleTransform = new ScaleTransform();
			DoubleAnimation doubleAnimation6 = new DoubleAnimation(0.5, 1, duration);
			transformGroup.Children.Add(scaleTransform);
			PreviewFrame.RenderTransform = transformGroup;
			rotateTransform.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);
			rotateTransform.BeginAnimation(RotateTransform.CenterYProperty, doubleAnimation2);
			skewTransform.BeginAnimation(SkewTransform.AngleYProperty, doubleAnimation3);
			skewTransform.BeginAnimation(SkewTransform.AngleXProperty, doubleAnimation3);
			scaleTransform.BeginAnimation(ScaleTransform.CenterXProperty, doubleAnimation2);
			scaleTransform.BeginAnimation(ScaleTransform.CenterYProperty, doubleAnimation2);
			scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, doubleAnimation6);
			scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, doubleAnimation6);
			translateTransform.BeginAnimation(TranslateTransform.XProperty, doubleAnimation4);
			translateTransform.BeginAnimation(TranslateTransform.YProperty, doubleAnimation5);
		}

		private void OnPreviewError(string message)
		{
			// Surface the error to the user.
			Dispatcher.Invoke(() =>
			{
				App.LogEvent("ComposePackagePage: preview error surfaced to user: " + message);
				MessageBox.Show("The preview couldn't be generated:\n\n" + message,
					"Preview error", MessageBoxButton.OK, MessageBoxImage.Warning);
			});
		}

		private void OnPreviewPlayerMessage(string msgType, string json)
		{
			// Both "closePreview" and "modify" just close the preview. Every branch marshals its
			// UI work onto the dispatcher, because the message can arrive from another thread.
			if (msgType == "closePreview" || msgType == "modify")
			{
				Dispatcher.Invoke(() => ClosePreviewFrame());
			}
			else if (msgType == "sharePreview")
			{
				// Veam player "send" button — close preview and jump into Publish/Share
				Dispatcher.Invoke(() =>
				{
					ClosePreviewFrame();
					OpenShareFromButton();
				});
			}
			else if (msgType == "openThemeSettings")
			{
				Dispatcher.Invoke(() => ShowAccentPicker());
			}
			else if (msgType == "themeChanged")
			{
				// Player settings popup changed theme — persist to playlist preferences
				string theme = "dark";
				// The theme value is pulled out by string search, not by JSON parsing. The search
				// starts after the 7-character "theme" token with its quotes, finds the next
				// quoted string and takes its contents. For {"theme":"light"} the result is light.
				// If the key or the closing quote is missing, it stays "dark".
				int idx = json.IndexOf("\"theme\"");
				if (idx >= 0)
				{
					int start = json.IndexOf("\"", idx + 7);
					int end = start >= 0 ? json.IndexOf("\"", start + 1) : -1;
					if (start >= 0 && end > start)
						theme = json.Substring(start + 1, end - start - 1);
				}
				Dispatcher.Invoke(() =>
				{
					// The new theme is written only when a playlist exists. SaveDraft makes it
					// persist beyond the current preview.
					if (Playlist != null)
					{
						Playlist.ThemeMode = theme;
						Playlist.SaveDraft();
						App.LogEvent("Preview theme changed to: " + theme);
					}
				});
			}
		}

		private void ShowAccentPicker()
		{
			AccentPickerOverlay.Visibility = System.Windows.Visibility.Visible;
		}

		private void HideAccentPicker()
		{
			AccentPickerOverlay.Visibility = System.Windows.Visibility.Collapsed;
		}

		private void AccentPickerOverlay_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			HideAccentPicker();
		}

		private void AccentPickerPanel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Prevent click from bubbling to the overlay (which closes the picker)
			e.Handled = true;
		}

		private void AccentSwatch_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Each swatch button carries its colour in Tag. Buttons whose Tag is not a string are
			// ignored and leave the picker open.
			if (sender is System.Windows.Controls.Button btn && btn.Tag is string accentHex)
			{
				ApplyAccentColor(accentHex);
				HideAccentPicker();
			}
		}

		private void ApplyAccentColor(string accentHex)
		{
			if (Playlist == null) return;

			// The accent is saved to the playlist draft first. Then, if a preview page exists, the
			// page is updated in place by script rather than rebuilt.
			Playlist.ThemeAccentColor = accentHex;
			Playlist.SaveDraft();
			App.LogEvent("Preview accent color changed to: " + accentHex);

			if (_inlinePreviewPage != null)
			{
				// Single quotes are escaped so the value stays inside the single-quoted JavaScript
				// string literal.
				string escaped = accentHex.Replace("'", "\\'");
				_inlinePreviewPage.ExecuteScript($"window.__applyAccentColor('{escaped}')");
			}
		}

		// MARK: - Thumbnail Picker

		static bool IsVideoExtension(string ext) => System.Array.IndexOf(VideoExtensions, ext) >= 0;
		/// <summary>
		/// Both lookups compare exact strings, so callers pass the lowercased extension with its
		/// leading dot, as GetExtension returns it.
		/// </summary>
		static bool IsImageExtension(string ext) => System.Array.IndexOf(ImageExtensions, ext) >= 0;

		/// <summary>Extract video thumbnails synchronously — safe to call from a background thread.</summary>
		static string ExtractVideoThumbnailsSync(string videoPath, string ffmpegPath)
		{
			// Frames are cached in a folder next to the video. A folder that already holds any
			// .jpg counts as done and is returned without running ffmpeg.
			string thumbDir = videoPath + "_thumbs";
			if (System.IO.Directory.Exists(thumbDir) && System.IO.Directory.GetFiles(thumbDir, "*.jpg").Length > 0)
				return thumbDir;

			System.IO.Directory.CreateDirectory(thumbDir);

			// Get duration
			double durationSec = 0;
			try
			{
				var infoStartInfo = new System.Diagnostics.ProcessStartInfo(ffmpegPath)
				{
					UseShellExecute = false,
					CreateNoWindow = true,
					Arguments = $"-i \"{videoPath}\"",
					RedirectStandardError = true
				};
				using (var infoProc = System.Diagnostics.Process.Start(infoStartInfo))
				{
					// With only an input and no output, ffmpeg prints the stream info to standard
					// error. All of stderr is read before waiting, so a full pipe cannot stall the
					// child process. The probe is allowed 10 seconds.
					string infoStr = infoProc.StandardError.ReadToEnd();
					if (!infoProc.WaitForExit(10000))
					{
						try { infoProc.Kill(); infoProc.WaitForExit(3000); } catch { }
					}
					var durMatch = System.Text.RegularExpressions.Regex.Match(infoStr,
						@"[Dd]uration:\s*(\d+):(\d+):(\d+)\.(\d+)");
					if (durMatch.Success)
					{
						// For example, "Duration: 00:01:30.50" gives 0*3600 + 1*60 + 30 + 50/100 =
						// 90.5 seconds. If nothing matches or the probe fails, the duration stays
						// 0.
						durationSec = int.Parse(durMatch.Groups[1].Value) * 3600 +
						              int.Parse(durMatch.Groups[2].Value) * 60 +
						              int.Parse(durMatch.Groups[3].Value) +
						              int.Parse(durMatch.Groups[4].Value) / 100.0;
					}
				}
			}
			catch { }

			// Adaptive interval — cap total extraction time for large videos
			double interval = 0.5;
			if (durationSec > 0)
			{
				// The interval is used as an fps rate and aims for about 12 frames per video. A
				// 60-second video gives 0.2 fps, about 12 frames. A 10-second video would give
				// 1.2, which is capped at 0.5, so about 5 frames. A 1200-second video gives 0.01,
				// raised to the 0.02 floor, so about 24 frames. An unknown duration keeps 0.5.
				double idealInterval = 12.0 / durationSec;
				interval = Math.Min(0.5, idealInterval);
				if (interval < 0.02) interval = 0.02;
			}

			// Invariant culture keeps the decimal point a dot in the filter text. Frames are
			// scaled to 320 px wide with the height keeping the aspect ratio, and get zero-padded
			// numbered names.
			string args = $"-i \"{videoPath}\" -vf fps={interval.ToString(System.Globalization.CultureInfo.InvariantCulture)},scale=320:-1 \"{thumbDir}\\thumb_%03d.jpg\"";

			try
			{
				var info = new System.Diagnostics.ProcessStartInfo(ffmpegPath)
				{
					UseShellExecute = false,
					CreateNoWindow = true,
					Arguments = args,
					RedirectStandardError = true
				};
				using (var process = System.Diagnostics.Process.Start(info))
				{
					process.StandardError.ReadToEnd();
					// Extraction may run for up to 5 minutes before the process is killed.
					// Whatever frames were written by then remain in the folder.
					if (!process.WaitForExit(300000))
					{
						try { process.Kill(); process.WaitForExit(3000); } catch { }
					}
				}
			}
			catch { return null; }

			// Null is returned only when starting or reading the extraction process throws. A
			// finished run returns the folder even if no frames were written.
			return thumbDir;
		}

		private async void ChangeThumbnail_Click(object sender, RoutedEventArgs e)
		{
			// The button toggles: a second click while the picker is visible just hides it.
			if (ThumbnailPickerOverlay.Visibility == System.Windows.Visibility.Visible)
			{
				HideThumbnailPicker();
				return;
			}

			// 1) Pre-collect video file paths that need thumbnail extraction
			var videoPaths = new List<string>();
			if (Playlist?.PlayListItems != null)
			{
				foreach (var item in Playlist.PlayListItems)
				{
					if (string.IsNullOrEmpty(item.FilePath) || !System.IO.File.Exists(item.FilePath)) continue;
					string ext = System.IO.Path.GetExtension(item.FilePath).ToLower();
					if (!IsVideoExtension(ext)) continue;
					videoPaths.Add(item.FilePath);
				}
			}

			// Extraction is needed if at least one video lacks a thumbs folder with a .jpg in it.
			// Videos that are already cached are then skipped inside ExtractVideoThumbnailsSync.
			bool needsExtraction = videoPaths.Any(v =>
			{
				string thumbDir = v + "_thumbs";
				return !System.IO.Directory.Exists(thumbDir) || System.IO.Directory.GetFiles(thumbDir, "*.jpg").Length == 0;
			});

			// 2) Show picker with loading state
			ThumbnailPickerList.ItemsSource = null;

			if (needsExtraction)
				ThumbnailPickerLoading.Visibility = System.Windows.Visibility.Visible;

			ShowThumbnailPicker();

			// 3) Extract missing thumbnails on background thread
			if (needsExtraction)
			{
				// The ffmpeg path and the list are copied into locals before the background task
				// starts, so the task does not read UI state. A missing ffmpeg skips extraction,
				// and the picker then shows whatever options already exist.
				string ffmpegPath = EllaFen.FFMPEGUtilsWrapper.FFMpegPath;
				var pathsToExtract = videoPaths.ToArray();
				await Task.Run(() =>
				{
					if (string.IsNullOrEmpty(ffmpegPath) || !System.IO.File.Exists(ffmpegPath)) return;
					foreach (string videoPath in pathsToExtract)
					{
						try { ExtractVideoThumbnailsSync(videoPath, ffmpegPath); }
						catch { }
					}
				});

				// Await resumes on the UI thread, so the loading indicator and the option list
				// below can be changed directly.
				ThumbnailPickerLoading.Visibility = System.Windows.Visibility.Collapsed;
			}

			// 4) Build thumbnail options list
			var options = new List<ThumbnailOption>();
			// The set ignores case and is shared by local paths, frame files, URLs and bundled
			// images, so each path or URL is offered at most once across all items.
			var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			if (Playlist?.PlayListItems != null)
			{
				foreach (var item in Playlist.PlayListItems)
				{
					if (!string.IsNullOrEmpty(item.FilePath) && System.IO.File.Exists(item.FilePath))
					{
						string ext = System.IO.Path.GetExtension(item.FilePath).ToLower();

						// For images: add the image itself as a thumbnail option
						if (IsImageExtension(ext))
						{
							if (seen.Add(item.FilePath))
								AddThumbnailLocalOption(options, item.FilePath);
						}

						// For videos: add extracted frames from the _thumbs directory
						if (IsVideoExtension(ext))
						{
							string thumbDir = item.FilePath + "_thumbs";
							if (System.IO.Directory.Exists(thumbDir))
							{
								// Zero-padded frame names make the sorted order match frame order.
								var frames = System.IO.Directory.GetFiles(thumbDir, "*.jpg")
									.OrderBy(f => f);
								foreach (string frame in frames)
								{
									if (seen.Add(frame))
										AddThumbnailLocalOption(options, frame);
								}
							}

							// Also add existing thumbnail if any
							string existingThumb = item.FilePath + "_thumbnail.jpg";
							if (System.IO.File.Exists(existingThumb) && seen.Add(existingThumb))
								AddThumbnailLocalOption(options, existingThumb);
						}
					}

					// Add the current item's ThumbnailURL if set
					if (!string.IsNullOrEmpty(item.ThumbnailURL) && seen.Add(item.ThumbnailURL))
					{
						AddThumbnailUrlOption(options, item.ThumbnailURL);
					}
				}
			}

			// Always offer the bundled images as selectable fallback thumbnails.
			foreach (var fixedImg in new[] { "lighthouse-dark.png", "lighthouse-light.png", "LighthouseBlackBG.png", "LighthouseWhiteBG.png", "Television.png", "Blog.png", "world.png", "video.png", "Email.png", "Text.png", "VoiceBubble.png", "youtube.png", "facebook.png", "Twitter.png", "archive.png", "postit.png", "Splash.png" })
			{
				string path = App.GetImagePath(fixedImg);
				if (System.IO.File.Exists(path) && seen.Add(path))
					AddThumbnailLocalOption(options, path);
			}

			// If nothing at all could be loaded, including the bundled fallbacks, the picker is
			// closed again instead of staying open empty.
			if (options.Count == 0)
			{
				App.LogEvent("ChangeThumbnail: No thumbnail options available");
				HideThumbnailPicker();
				return;
			}

			ThumbnailPickerList.ItemsSource = options;
		}

		private void AddThumbnailLocalOption(List<ThumbnailOption> options, string filePath)
		{
			try
			{
				var bmp = new BitmapImage();
				// OnLoad caching decodes the whole image during EndInit, so the stream can be
				// closed right after and the file is not left locked. Decoding at 240 px wide
				// keeps memory low for many options.
				using (var stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					bmp.BeginInit();
					bmp.CacheOption = BitmapCacheOption.OnLoad;
					bmp.DecodePixelWidth = 240;
					bmp.StreamSource = stream;
					bmp.EndInit();
				}
				// Any failure to open or decode the file skips that option without telling the
				// user.
				options.Add(new ThumbnailOption { ImageSource = bmp, Path = filePath });
			}
			catch { }
		}

		private void AddThumbnailUrlOption(List<ThumbnailOption> options, string url)
		{
			try
			{
				// A malformed URL throws here and the option is left out.
				var bmp = new BitmapImage(new Uri(url));
				options.Add(new ThumbnailOption { ImageSource = bmp, Path = url });
			}
			catch { }
		}

		private void ThumbnailPickerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var selected = ThumbnailPickerList.SelectedItem as ThumbnailOption;
			if (selected == null) return;

			// Only the first playlist item receives the thumbnail, and only when it is an
			// SSPlayListItem; otherwise the choice is logged and the picker closes without storing
			// anything.
			SSPlayListItem item = Playlist?.PlayListItems?.FirstOrDefault() as SSPlayListItem;
			if (item != null)
			{
				item.ThumbnailURL = selected.Path;

				// For local files, ensure they're in the package directory
				if (!selected.Path.StartsWith("http", StringComparison.OrdinalIgnoreCase)
					&& System.IO.File.Exists(selected.Path)
					&& !string.IsNullOrEmpty(Playlist.PackageDirectory))
				{
					try
					{
						// The destination is built by plain concatenation, so PackageDirectory is
						// expected to end with a path separator. ThumbnailURL keeps the original
						// path, not this copied path.
						string dest = Playlist.PackageDirectory + System.IO.Path.GetFileName(selected.Path);
						string srcFull = System.IO.Path.GetFullPath(selected.Path);
						string destFull = System.IO.Path.GetFullPath(dest);
						// Comparing full paths skips the copy when the chosen file is already the
						// package copy, since copying a file onto itself would throw. A copy
						// failure is only logged and the selection still stands.
						if (!srcFull.Equals(destFull, StringComparison.OrdinalIgnoreCase))
						{
							System.IO.File.Copy(selected.Path, dest, true);
						}
					}
					catch (Exception ex)
					{
						App.LogEvent("ChangeThumbnail: copy to package dir failed: " + ex.Message);
					}
				}
			}

			HideThumbnailPicker();
			// Clearing the selection lets the same option be picked again. It also raises
			// SelectionChanged once more with a null item, which returns at the null check above.
			ThumbnailPickerList.SelectedItem = null;

			App.LogEvent($"ChangeThumbnail: Selected thumbnail '{selected.Path}'");

			UpdateCurrentThumbnailPreview();

			// If preview is open, reload it to show the new thumbnail
			if (_previewOpen)
			{
				// The preview is rebuilt at the first item, not at the item that was showing.
				OpenPreviewAtIndex(0);
			}
		}

		private void ThumbnailPickerOverlay_MouseDown(object sender, MouseButtonEventArgs e)
		{
			HideThumbnailPicker();
		}

		private void ShowThumbnailPicker()
		{
			// The preview frame and the gradient overlay are hidden while the picker is up. Hiding
			// the picker brings back only the frame, and only if a preview is open.
			PreviewFrame.Visibility = Visibility.Collapsed;
			PreviewGradientOverlay.Visibility = Visibility.Collapsed;
			ThumbnailPickerOverlay.Visibility = Visibility.Visible;
		}

		private void HideThumbnailPicker()
		{
			ThumbnailPickerOverlay.Visibility = Visibility.Collapsed;
			if (_previewOpen)
			{
				PreviewFrame.Visibility = Visibility.Visible;
			}
		}
	}
}
