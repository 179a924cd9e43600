/*
 * Picks the image for the compose page's current-thumbnail box, runs the theme picker overlay, and
 * animates the embedded preview frame closed. UpdateCurrentThumbnailPreview tries a chain of image
 * sources for the first playlist item and shows the first that decodes, collapsing the border if
 * none do. The theme picker briefly hides the preview frame and brings it back on close only while
 * the shared _previewOpen flag is set. Choosing a mode or accent writes it to the Playlist, saves
 * the draft and rebuilds the preview from index 0. ClosePreviewFrame clears that flag, restores
 * compose-mode controls, releases the inline preview page and runs paired exit and entry
 * animations on the frame and mid panel.
 */
namespace Calrorio {
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    using System.Windows.Shell;
    using EllaFen;
    
    
    /// <summary>
    /// ComposePackagePage
    /// </summary>
    public partial class ComposePackagePage : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        /// <summary>
        /// Sources are tried in order: the first playlist item's ThumbnailURL, the media file
        /// itself if it has a still-image extension, a sibling file named FilePath plus
        /// "_thumbnail.jpg", then the app's default image. Each attempt returns as soon as a bitmap
        /// decodes. A failed attempt is swallowed by its empty catch and the next source is tried.
        /// With no playlist or no items, mediaItem is null and only the default is tried.
        /// </summary>
        private void UpdateCurrentThumbnailPreview() {
            var mediaItem = Playlist?.PlayListItems?.FirstOrDefault();
            string path = mediaItem?.ThumbnailURL;

            if (!string.IsNullOrEmpty(path)) {
                try {
                    BitmapImage bmp;
                    // A local file is read through an explicit stream with OnLoad caching, so the
                    // bitmap is fully decoded before the using block disposes the stream and the
                    // file is not held open. DecodePixelWidth 280 decodes at that width to keep
                    // memory small, and the height follows the aspect ratio.
                    if (System.IO.File.Exists(path)) {
                        bmp = new BitmapImage();
                        using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
                            bmp.BeginInit();
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.DecodePixelWidth = 280;
                            bmp.StreamSource = fs;
                            bmp.EndInit();
                        }
                    }
                    else {
                        // A path that is not an existing file is treated as a URI. A relative or
                        // malformed string throws UriFormatException here, which the catch absorbs
                        // so the fallbacks still run.
                        bmp = new BitmapImage(new Uri(path));
                    }
                    imgCurrentThumbnail.Source = bmp;
                    CurrentThumbnailBorder.Visibility = Visibility.Visible;
                    return;
                }
                catch { }
            }

            // No explicit ThumbnailURL — fall back in priority order:
            if (mediaItem != null && !string.IsNullOrEmpty(mediaItem.FilePath)) {
                // ToLower makes the test case-insensitive, so "photo.JPG" yields ".jpg" and
                // matches. A clip such as "clip.mp4" yields ".mp4", which skips step 1 and goes
                // straight to the sibling thumbnail.
                string ext = System.IO.Path.GetExtension(mediaItem.FilePath).ToLower();

                // 1. Still image — show it directly
                if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".bmp" || ext == ".gif") {
                    if (System.IO.File.Exists(mediaItem.FilePath)) {
                        try {
                            BitmapImage bmp = new BitmapImage();
                            using (var fs = new System.IO.FileStream(mediaItem.FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
                                bmp.BeginInit();
                                bmp.CacheOption = BitmapCacheOption.OnLoad;
                                bmp.DecodePixelWidth = 280;
                                bmp.StreamSource = fs;
                                bmp.EndInit();
                            }
                            imgCurrentThumbnail.Source = bmp;
                            CurrentThumbnailBorder.Visibility = Visibility.Visible;
                            return;
                        }
                        catch { }
                    }
                }

                // 2. Pre-generated thumbnail file adjacent to the media file
                string autoThumb = mediaItem.FilePath + "_thumbnail.jpg";
                // The suffix is appended to the whole file name, extension included. For example,
                // "clip.mp4" looks for "clip.mp4_thumbnail.jpg", not "clip_thumbnail.jpg".
                if (System.IO.File.Exists(autoThumb)) {
                    try {
                        BitmapImage bmp = new BitmapImage();
                        using (var fs = new System.IO.FileStream(autoThumb, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
                            bmp.BeginInit();
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.DecodePixelWidth = 280;
                            bmp.StreamSource = fs;
                            bmp.EndInit();
                        }
                        imgCurrentThumbnail.Source = bmp;
                        CurrentThumbnailBorder.Visibility = Visibility.Visible;
                        return;
                    }
                    catch { }
                }
            }

            // 3. Default fallback — lighthouse thumbnail
            string defaultThumb = App.GetImagePath("lighthouse-dark.png");
            // App.GetImagePath resolves the default image by name. If that file is missing or
            // fails to decode, the border is collapsed below.
            if (System.IO.File.Exists(defaultThumb)) {
                try {
                    BitmapImage bmp = new BitmapImage();
                    using (var fs = new System.IO.FileStream(defaultThumb, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
                        bmp.BeginInit();
                        bmp.CacheOption = BitmapCacheOption.OnLoad;
                        bmp.DecodePixelWidth = 280;
                        bmp.StreamSource = fs;
                        bmp.EndInit();
                    }
                    imgCurrentThumbnail.Source = bmp;
                    CurrentThumbnailBorder.Visibility = Visibility.Visible;
                    return;
                }
                catch { }
            }

            // Reached only when every source was absent or failed, so the border is hidden rather
            // than showing an empty box.
            CurrentThumbnailBorder.Visibility = Visibility.Collapsed;
        }

        // Prevents a click on the thumbnail picker's own panel from bubbling
        // up to its overlay.
        private void ThumbnailPickerPanel_MouseDown(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
        }

        // Hides an option thumbnail whose file failed to decode (corrupt /
        // truncated image on disk) rather than leaving the broken-image X.
        private void ThumbnailOption_ImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e) {
            // Only the Image's immediate parent is collapsed. If the Image has no parent, or the
            // parent is not a FrameworkElement, nothing changes.
            if (sender is Image img && img.Parent is FrameworkElement border) {
                border.Visibility = Visibility.Collapsed;
            }
        }

        private void ChangeTheme_Click(object sender, RoutedEventArgs e) {
            // Toggles on the overlay's current visibility, so the same button both opens and
            // closes the picker.
            if (ThemePickerOverlay.Visibility == Visibility.Visible) HideThemePicker();
            else ShowThemePicker();
        }

        private void ShowThemePicker() {
            // Temporarily hide the live preview (so the picker is visible),
            // but don't tear it down — it reappears when the picker closes.
            PreviewFrame.Visibility = Visibility.Collapsed;
            PreviewGradientOverlay.Visibility = Visibility.Collapsed;
            ThemePickerOverlay.Visibility = Visibility.Visible;
        }

        private void HideThemePicker() {
            ThemePickerOverlay.Visibility = Visibility.Collapsed;
            // The frame is shown again only while a preview is open. Closing the picker from
            // compose mode therefore leaves the frame collapsed.
            if (_previewOpen)
                PreviewFrame.Visibility = Visibility.Visible;
        }

        private void ThemePickerOverlay_MouseDown(object sender, MouseButtonEventArgs e) {
            // Clicking the backdrop (outside the panel) dismisses immediately.
            HideThemePicker();
        }

        private void ThemePickerPanel_MouseDown(object sender, MouseButtonEventArgs e) {
            // Prevents a click on the panel itself from reaching the backdrop's
            // own handler(s), which would dismiss it — same pattern as the
            // thumbnail picker's own panel.
            e.Handled = true;
        }

        private void ThemeModeDark_Click(object sender, RoutedEventArgs e) => ApplyThemeMode("dark");
        private void ThemeModeLight_Click(object sender, RoutedEventArgs e) => ApplyThemeMode("light");

        /// <summary>
        /// Does nothing without a playlist. The mode is stored on Playlist.ThemeMode and persisted
        /// with SaveDraft before the picker closes. The preview is then reopened at index 0, so it
        /// restarts from its first item rather than staying on the one being viewed.
        /// </summary>
        private void ApplyThemeMode(string mode) {
            if (Playlist == null) return;
            Playlist.ThemeMode = mode;
            Playlist.SaveDraft();
            App.LogEvent($"Theme mode changed to: {mode}");
            HideThemePicker();

            // Rebuild the preview so the user sees the change immediately.
            if (_previewOpen)
                OpenPreviewAtIndex(0);
        }

        /// <summary>
        /// The colour comes from the clicked Button's Tag, so each swatch must carry its colour as
        /// a string Tag. A sender that is not a Button, or a Tag that is not a string, is ignored.
        /// After that it follows the same order as ApplyThemeMode: save, close, then reopen at 0.
        /// </summary>
        private void ThemeAccentSwatch_Click(object sender, RoutedEventArgs e) {
            if (sender is Button btn && btn.Tag is string color) {
                if (Playlist == null) return;
                Playlist.ThemeAccentColor = color;
                Playlist.SaveDraft();
                App.LogEvent($"Theme accent color changed to: {color}");
                HideThemePicker();

                if (_previewOpen)
                    OpenPreviewAtIndex(0);
            }
        }

        // Closes the embedded preview Frame and animates this page's own UI
        // back in around it.
        private void ClosePreviewFrame() {
            // The guard makes a call while no preview is open a no-op, so the teardown and exit
            // animation run once per open preview.
            if (!_previewOpen) return;
            App.LogEvent("ClosePreviewFrame: closing preview, cleaning up");

            // Hide the theme picker if it was left open when leaving preview.
            HideAccentPicker();
            ThemePickerOverlay.Visibility = Visibility.Collapsed;
            // Hide the thumbnail picker if it was left open when leaving preview.
            ThumbnailPickerOverlay.Visibility = Visibility.Collapsed;
            // The theme button, the thumbnail button and the current-thumbnail box are used only
            // in preview mode, so all three are hidden on leaving it.
            btnChangeTheme.Visibility = Visibility.Collapsed;
            btnChangeThumbnail.Visibility = Visibility.Collapsed;
            CurrentThumbnailBorder.Visibility = Visibility.Collapsed;

            // Hide the loader and gradient overlays.
            HidePreviewLoaderImmediate();
            HideSpinningGradientOverlay();
            // Clear any lingering animation state on PreviewFrame before
            // animating it out.
            PreviewFrame.BeginAnimation(UIElement.OpacityProperty, null);
            // Passing null removes any running opacity animation so the local value can be set.
            // Opacity 1 keeps the frame fully drawn while the render transform below shrinks it,
            // instead of finishing a half-done fade.
            PreviewFrame.Opacity = 1;

            // Once the flag is cleared, later HideThemePicker calls leave the frame hidden and
            // ApplyThemeMode no longer rebuilds a preview. The mid panel takes mouse input again.
            _previewOpen = false;
            MidPanelScroller.IsHitTestVisible = true;
            // Raises the preview button's opacity from 0.92 to 1 and sets its label back to
            // "preview".
            AnimatePreviewButtonSelected();
            PreviewSubjectOverlay.Visibility = Visibility.Collapsed;

            // Re-enable the title bar.
            if (m_SlidingFrameWindow != null)
                m_SlidingFrameWindow.IsTitleBarEditable = true;

            // Restore the compose-mode left panel and right-panel buttons.
            btnShare.Visibility = Visibility.Visible;
            btnEditCompose.Visibility = Visibility.Collapsed;
            ChannelButtonsPanels.Visibility = Visibility.Collapsed;
            btnSocialMedia.Visibility = Visibility.Collapsed;
            // The left panel status is rebuilt from the playlist's current file count, and the
            // headers are refreshed after it.
            UpdateLeftPanelStatus(Playlist.GetPlayListFileCount());
            UpdateHeaders();

            // Cleanup runs only if an inline page exists, and the field is then nulled so the same
            // page is not cleaned up twice.
            if (_inlinePreviewPage != null) {
                _inlinePreviewPage.Cleanup();
                _inlinePreviewPage = null;
                App.LogEvent("ClosePreviewFrame: preview page cleaned up (virtual host released)");
            }

            // The mid panel starts sliding back in while the frame animates out below, so the 600
            // ms entry and the 500 ms exit overlap.
            AnimateMidPanelContentIn();

            // Builds a 500 ms exit for the frame: rotate 0 to 15 degrees, skew 0 to 90 degrees,
            // translate to (100, 20) and scale 1 to 0. The TransformGroup applies them in that
            // order, each on top of the previous one.
            Duration transitionDuration = new Duration(TimeSpan.FromMilliseconds(500));
            TransformGroup transformGroup = new TransformGroup();
            RotateTransform zoomOut = new RotateTransform();
            DoubleAnimation animateZoomOutAngle = new DoubleAnimation(0, 15, transitionDuration);
            DoubleAnimation animateZoomOutOriginY = new DoubleAnimation(0, 100, transitionDuration);
            transformGroup.Children.Add(zoomOut);
            SkewTransform backFlip = new SkewTransform(0.0, 0.0);
            DoubleAnimation animateBackFlipSkew = new DoubleAnimation(0, 90, transitionDuration);
            transformGroup.Children.Add(backFlip);
            TranslateTransform backFlipPerspective = new TranslateTransform(0.0, 0.0);
            DoubleAnimation animateBackFlipPerspectiveX = new DoubleAnimation(0, 100, transitionDuration);
            DoubleAnimation animateBackFlipPerspectiveY = new DoubleAnimation(0, 20, transitionDuration);
            transformGroup.Children.Add(backFlipPerspective);
            ScaleTransform fade = new ScaleTransform();
            DoubleAnimation animateFade = new DoubleAnimation(1, 0, transitionDuration);
            transformGroup.Children.Add(fade);
            PreviewFrame.RenderTransform = transformGroup;

            // Collapse the frame and reset its transform once the scale-out finishes.
            animateFade.Completed += (s, ev) => {
                PreviewFrame.Visibility = Visibility.Collapsed;
                PreviewFrame.RenderTransform = Transform.Identity;
            };

            zoomOut.BeginAnimation(RotateTransform.AngleProperty, animateZoomOutAngle);
            zoomOut.BeginAnimation(RotateTransform.CenterYProperty, animateZoomOutOriginY);
            backFlip.BeginAnimation(SkewTransform.AngleYProperty, animateBackFlipSkew);
            // One skew animation drives both AngleY and AngleX, so both axes skew together from 0
            // to 90 degrees.
            backFlip.BeginAnimation(SkewTransform.AngleXProperty, animateBackFlipSkew);
            // The 0-to-100 animation also drives the rotation's CenterY and the scale's CenterX
            // and CenterY. The frame therefore shrinks toward a point that moves from (0,0) to
            // (100,100).
            fade.BeginAnimation(ScaleTransform.CenterXProperty, animateZoomOutOriginY);
            fade.BeginAnimation(ScaleTransform.CenterYProperty, animateZoomOutOriginY);
            fade.BeginAnimation(ScaleTransform.ScaleXProperty, animateFade);
            fade.BeginAnimation(ScaleTransform.ScaleYProperty, animateFade);
            backFlipPerspective.BeginAnimation(TranslateTransform.XProperty, animateBackFlipPerspectiveX);
            backFlipPerspective.BeginAnimation(TranslateTransform.YProperty, animateBackFlipPerspectiveY);
        }

        /// <summary>
        /// Removes any render transform left on the frame, such as one from the close animation.
        /// </summary>
        private void ResetPreviewFrameTransform() {
            PreviewFrame.RenderTransform = Transform.Identity;
        }

        /// <summary>
        /// Slides the mid panel left by its current ActualWidth over 600 ms with ease-in, scaling
        /// to 0.7 and fading to opacity 0. ActualWidth is read once when the animation starts. A
        /// width of 0, before layout, gives no slide, only the scale and fade.
        /// </summary>
        private void AnimateMidPanelContentOut() {
            Duration transitionDuration = new Duration(TimeSpan.FromMilliseconds(600));
            TransformGroup transformGroup = new TransformGroup();
            TranslateTransform backFlipPerspective = new TranslateTransform(0.0, 0.0);
            DoubleAnimation animateBackFlipPerspectiveX = new DoubleAnimation(0, -MidPanelScroller.ActualWidth, transitionDuration) {
                EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseIn }
            };
            transformGroup.Children.Add(backFlipPerspective);
            ScaleTransform fade = new ScaleTransform(1, 1);
            DoubleAnimation animateFade = new DoubleAnimation(1, 0.7, transitionDuration);
            transformGroup.Children.Add(fade);
            MidPanelScroller.RenderTransform = transformGroup;
            DoubleAnimation animateOpacity = new DoubleAnimation(1, 0, transitionDuration);
            MidPanelScroller.BeginAnimation(UIElement.OpacityProperty, animateOpacity);
            backFlipPerspective.BeginAnimation(TranslateTransform.XProperty, animateBackFlipPerspectiveX);
            fade.BeginAnimation(ScaleTransform.ScaleXProperty, animateFade);
            fade.BeginAnimation(ScaleTransform.ScaleYProperty, animateFade);
        }

        /// <summary>
        /// Mirror of AnimateMidPanelContentOut: starts offset by -ActualWidth at scale 0.7 and
        /// opacity 0, and eases out to 0, 1 and 1. The constructors set the same start values, so
        /// the panel already sits at the start pose before the animation clocks take over.
        /// </summary>
        private void AnimateMidPanelContentIn() {
            Duration transitionDuration = new Duration(TimeSpan.FromMilliseconds(600));
            TransformGroup transformGroup = new TransformGroup();
            TranslateTransform backFlipPerspective = new TranslateTransform(-MidPanelScroller.ActualWidth, 0.0);
            DoubleAnimation animateBackFlipPerspectiveX = new DoubleAnimation(-MidPanelScroller.ActualWidth, 0, transitionDuration) {
                EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut }
            };
            transformGroup.Children.Add(backFlipPerspective);
            ScaleTransform fade = new ScaleTransform(0.7, 0.7);
            DoubleAnimation animateFade = new DoubleAnimation(0.7, 1, transitionDuration);
            transformGroup.Children.Add(fade);
            MidPanelScroller.RenderTransform = transformGroup;
            DoubleAnimation animateOpacity = new DoubleAnimation(0, 1, transitionDuration);
            MidPanelScroller.BeginAnimation(UIElement.OpacityProperty, animateOpacity);
            backFlipPerspective.BeginAnimation(TranslateTransform.XProperty, animateBackFlipPerspectiveX);
            fade.BeginAnimation(ScaleTransform.ScaleXProperty, animateFade);
            fade.BeginAnimation(ScaleTransform.ScaleYProperty, animateFade);
        }

        /// <summary>
        /// Dims the preview button to 0.92 over 500 ms and relabels its templated text "modify".
        /// The label is looked up by name in the button's template. If no element named txtPreview
        /// is found, only the opacity changes.
        /// </summary>
        private void AnimatePreviewButtonUnselected() {
            Duration buttonDuration = new Duration(TimeSpan.FromMilliseconds(500));
            CubicEase easeOut = new CubicEase() { EasingMode = EasingMode.EaseOut };
            DoubleAnimation reduceOpacity = new DoubleAnimation(1, 0.92, buttonDuration) { EasingFunction = easeOut };
            btnPreview.BeginAnimation(UIElement.OpacityProperty, reduceOpacity);
            var previewText = btnPreview.Template.FindName("txtPreview", btnPreview) as TextBlock;
            if (previewText != null) {
                previewText.Text = "modify";
                previewText.Foreground = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Inverse of AnimatePreviewButtonUnselected: opacity goes from 0.92 to 1 and the label
        /// becomes "preview". The animation starts from 0.92 whatever the button's current opacity
        /// is.
        /// </summary>
        private void AnimatePreviewButtonSelected() {
            Duration buttonDuration = new Duration(TimeSpan.FromMilliseconds(500));
            CubicEase easeOut = new CubicEase() { EasingMode = EasingMode.EaseOut };
            DoubleAnimation raiseOpacity = new DoubleAnimation(0.92, 1, buttonDuration) { EasingFunction = easeOut };
            btnPreview.BeginAnimation(UIElement.OpacityProperty, raiseOpacity);
            var previewText = btnPreview.Template.FindName("txtPreview", btnPreview) as TextBlock;
            if (previewText != null) {
                previewText.Text = "preview";
                previewText.Foreground = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Children are cleared so that a repeated call does not stack a second set of elements.
        /// The running opacity animation is removed so the explicit 1.0 takes effect. A background
        /// alpha of 230 out of 255 makes the overlay about 90% opaque.
        /// </summary>
        private void ShowPreviewLoader(Action onComplete) {
            PreviewLoaderOverlay.Children.Clear();
            PreviewLoaderOverlay.Visibility = Visibility.Visible;
            PreviewLoaderOverlay.Background = new SolidColorBrush(Color.FromArgb(230, 8, 8, 20));
            PreviewLoaderOverlay.BeginAnimation(UIElement.OpacityProperty, null);
            PreviewLoaderOverlay.Opacity = 1.0;

            // The build is queued at Loaded priority, so it runs after the overlay, just made
            // visible, has had a layout pass. onComplete is handed to BuildBeamAnimation
            // unchanged.
            PreviewLoaderOverlay.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, (Action)(() => {
                BuildBeamAnimation(onComplete);
            }));
        }
    }
}
