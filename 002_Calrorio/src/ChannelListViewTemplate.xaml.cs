/*
 * Shows one channel as a tile in a list. It keeps the error or pending panel in step with the
 * bound SSChannel and picks a toolbar mode from who owns the channel. Commands from the toolbar
 * overlay go one of three ways: to App.FoldersPage.ChannelListPage, to local dialogs, or out
 * through OverlayEvent. The ToolbarMode dependency property feeds ChannelToolbarOverlay.Mode in
 * three places: the constructor, the change callback and the DataContext handler. The _mouseOver
 * flag ties together MouseEnter, MouseLeave, LostMouseCapture and the fade-out completion, which
 * together decide when the play button shows, hides and takes hits.
 */
using RecorderLibrary;
using SpeechLibrary;
using TelmeTo;
using TelmeTo.ServiceReference;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ChannelListViewTemplate.xaml
    /// </summary>
    public partial class ChannelListViewTemplate : UserControl
    {
        /// <summary>
        /// Defaults to "channels". Changes are pushed to the overlay by OnToolbarModeChanged, and
        /// UserControl_DataContextChanged reads the value to decide whether the overlay may switch
        /// to "userchannels" and whether an ownerless channel is claimed for the current user.
        /// </summary>
        public static readonly DependencyProperty ToolbarModeProperty =
            DependencyProperty.Register(
                nameof(ToolbarMode),
                typeof(string),
                typeof(ChannelListViewTemplate),
                new PropertyMetadata("channels", OnToolbarModeChanged));

        /// <summary>
        /// The cast expects PlayButton's RenderTransform to be a ScaleTransform, whose ScaleX and
        /// ScaleY the hover animations drive.
        /// </summary>
        private ScaleTransform PlayButtonScale => (ScaleTransform)PlayButton.RenderTransform;
        /// <summary>
        /// True between TileArea MouseEnter and MouseLeave. It is read after capture loss and after
        /// the fade-out, so the button is not hidden or made hit-transparent while the pointer is
        /// back over the tile.
        /// </summary>
        private bool _mouseOver;

        public string ToolbarMode
        {
            get => (string)GetValue(ToolbarModeProperty);
            set => SetValue(ToolbarModeProperty, value);
        }

        private static void OnToolbarModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The push is skipped while the named overlay element is absent; the constructor
            // copies the current value once the element exists.
            if (d is ChannelListViewTemplate ctrl && ctrl.ChannelToolbarOverlay != null)
            {
                ctrl.ChannelToolbarOverlay.Mode = e.NewValue as string;
            }
        }

        /// <summary>
        /// Raised for any overlay command that HandleOverlayEvent does not handle itself, with the
        /// command, the current DataContext and this control.
        /// </summary>
        public event OverlayEventHandler OverlayEvent;

        public delegate void OverlayEventHandler(string strEvent, object DataContext, object Template);

        public ChannelListViewTemplate()
        {
            InitializeComponent();
            // The error panel starts hidden, and SetError shows it again.
            ErrorPanel.Visibility = System.Windows.Visibility.Collapsed;
            // Brings the overlay in line with the current ToolbarMode, which is "channels" unless
            // it has already been set.
            ChannelToolbarOverlay.Mode = ToolbarMode;
            // Lets the button hide once a press that ended outside the tile releases capture.
            PlayButton.LostMouseCapture += PlayButton_LostMouseCapture;

            // The shimmer runs only while the image fallback panel is visible, so the endless
            // animation does not keep running on tiles that have an image.
            ImageFallbackPanel.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                    StartShimmerAnimation();
                else
                    StopShimmerAnimation();
            };
        }

        private void StartShimmerAnimation()
        {
            // Nothing animates unless ShimmerHighlight exists and carries a TranslateTransform.
            if (ShimmerHighlight?.RenderTransform is TranslateTransform highlight)
            {
                // Sweeps the highlight's X offset from -100 to 260 every 3 seconds until
                // StopShimmerAnimation clears it.
                var anim = new DoubleAnimation
                {
                    From = -100,
                    To = 260,
                    Duration = TimeSpan.FromSeconds(3),
                    RepeatBehavior = RepeatBehavior.Forever
                };
                highlight.BeginAnimation(TranslateTransform.XProperty, anim);
            }
        }

        private void StopShimmerAnimation()
        {
            if (ShimmerHighlight?.RenderTransform is TranslateTransform highlight)
            {
                // Passing null removes the running animation, so X falls back to its base value.
                highlight.BeginAnimation(TranslateTransform.XProperty, null);
            }
        }

        /// <summary>
        /// Swaps the button bar for the status text. Nothing in this class swaps them back, so it
        /// is called just before an action that changes the channel.
        /// </summary>
        private void DisplayStatus(string strStatus)
        {
            StatusGrid.Visibility = System.Windows.Visibility.Visible;
            ButtonBar.Visibility = System.Windows.Visibility.Collapsed;
            txtStatus.Text = strStatus;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                // An "unsubscribe" button first shows the status and marks the event handled;
                // every click, whatever its tag, is still forwarded to the channel list page.
                if (button.Tag.ToString() == "unsubscribe")
                {
                    DisplayStatus("unsubscribing");
                    e.Handled = true;
                }

                App.FoldersPage.ChannelListPage.Button_Click(sender, e);
            }
            catch(Exception ex)
            {
                // Any exception, including one from the forwarded handler, is logged instead of
                // shown.
                App.LogException(ex);
            }
            
        }

        /// <summary>
        /// Walks every descendant of the visual depth-first through VisualTreeHelper, doing nothing
        /// with each one except recursing.
        /// </summary>
        public static void EnumVisual(Visual myVisual)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                // Retrieve child visual at specified index value.
                Visual childVisual = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                EnumVisual(childVisual);
            }
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Both overloads route only the command string onward, and the second one ignores its
        /// extra parameter.
        /// </summary>
        private void ShareToolbarOverlay_OverlayEvent(string strEvent)
        {
            HandleOverlayEvent(strEvent);
        }

        private void ShareToolbarOverlay_OverlayEvent(string strEvent, object param)
        {
            HandleOverlayEvent(strEvent);
        }

        private void HandleOverlayEvent(string strEvent)
        {
            // Matching lowers the command, so case does not matter; strEvent must not be null.
            switch (strEvent.ToLower())
            {
                // Removal needs an SSChannel DataContext and a Yes answer, then sends
                // "removechannel" to the page. A break inside the try leaves the whole switch.
                case "confirmremovefromchannel":
                        try
                        {
                        SSChannel channel = this.DataContext as SSChannel;
                        if (channel == null) break;

                        if (MessageWindow.ShowMessageWindow("remove " + channel.Name + "?", "remove channel", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            DisplayStatus("removing");
                            App.FoldersPage.ChannelListPage.HandleChannelCommand("removechannel", this.DataContext);
                        }
                    }
                    catch (Exception e)
                    {
                        App.LogException(e);
                    }
                    break;
                // These five commands go straight to the page with strEvent in its original case;
                // only "removechannel" shows "unsubscribing" first.
                case "playall":
                case "publish":
                case "info":
                case "moderate":
                case "removechannel":
                    try
                    {
                        if (strEvent.ToLower() == "removechannel")
                        {
                            DisplayStatus("unsubscribing");
                        }
                        App.FoldersPage.ChannelListPage.HandleChannelCommand(strEvent, this.DataContext);
                    }
                    catch (Exception e)
                    {
                        App.LogException(e);
                    }
                    break;
                // Opens the package options page for the bound channel, and only when the
                // DataContext is an SSChannel.
                case "link":
                    try
                    {
                        SSChannel channel = this.DataContext as SSChannel;
                        if (channel == null) break;

                        MessageWindow.ShowPackageOptionsPage(new PackageOptionsPage(channel), "channel link");
                    }
                    catch (Exception e)
                    {
                        App.LogException(e);
                    }
                    break;
                // Unknown commands bubble up to OverlayEvent subscribers; with none attached they
                // are dropped.
                default:
                    if (OverlayEvent != null) OverlayEvent(strEvent, DataContext, this);
                    break;
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // The play button uses the same "playall" path as the overlay.
            HandleOverlayEvent("playall");
        }

        private void FolderInfoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts the shell on the channel's storage path. The button's DataContext must be
                // a TelmeToChannel, and any failure is shown as a message.
                System.Diagnostics.Process.Start(App.GetChannelStoragePath(((sender as Button).DataContext as TelmeToChannel).Name));
            }
            catch (Exception ex)
            {
                MessageWindow.ShowMessageWindow(ex.Message);
            }
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (sender as StackPanel).Visibility = System.Windows.Visibility.Visible;
            }
            catch
            {

            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clears earlier error state first so a reused tile does not keep the previous
            // channel's message.
            ErrorPanel.Visibility = Visibility.Collapsed;
            AcknowledgeButton.Visibility = Visibility.Collapsed;
            txtError.Text = string.Empty;

            // A DataContext that is not an SSChannel, including null, shows an acknowledgeable
            // error and stops here.
            if (!(this.DataContext is SSChannel channel))
            {
                SetError("channel is null", true);
                return;
            }

            // A deactivated channel shows its reason and skips the toolbar and owner steps.
            if (!string.IsNullOrEmpty(channel.DeactivationReason))
            {
                SetError(channel.DeactivationReason, true);
                return;
            }

            if (ToolbarMode == "channels" && App.CurrentUser != null &&
                !string.IsNullOrEmpty(channel.OwnerEmail) &&
                string.Equals(channel.OwnerEmail, App.CurrentUser.EmailAddress, StringComparison.OrdinalIgnoreCase))
            {
                ChannelToolbarOverlay.Mode = "userchannels";
            }
            else if (ToolbarMode == "channels")
            {
                ChannelToolbarOverlay.Mode = "channels";
            }

            // A channel without OwnerID is either claimed locally or re-read in the background.
            if (string.IsNullOrEmpty(channel.OwnerID))
            {
                // In user or moderate mode the current user is taken as the owner and written onto
                // the bound channel object itself.
                if (App.CurrentUser != null && !string.IsNullOrEmpty(App.CurrentUser.ID) &&
                    (ToolbarMode == "userchannels" || ToolbarMode == "moderatechannels"))
                {
                    channel.OwnerID = App.CurrentUser.ID;
                    channel.OwnerEmail = App.CurrentUser.EmailAddress;
                    channel.OwnerName = App.CurrentUser.Name;
                    return;
                }

                // Shown without the acknowledge button while the background read runs.
                SetError("pending... open to update");

                // Captured here so the background task never reads DataContext off the UI thread,
                // and so the callback can tell whether the tile has been rebound.
                string channelName = channel.Name;
                SSChannel pendingChannel = channel;

                // ReadChannelXML runs on the thread pool, and its result is applied through the
                // dispatcher at Background priority.
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        SSChannel loaded = App.ChannelManager.ReadChannelXML(channelName);
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            new Action(() =>
                            {
                                // Drops the result if the tile now shows a different channel.
                                if (this.DataContext != pendingChannel) return;
                                // A loaded owner is copied onto the bound instance and the pending
                                // message is hidden. If the read finds neither an owner nor a
                                // deactivation reason, the pending message stays.
                                if (loaded != null && !string.IsNullOrEmpty(loaded.OwnerID))
                                {
                                    pendingChannel.OwnerID = loaded.OwnerID;
                                    pendingChannel.OwnerEmail = loaded.OwnerEmail;
                                    pendingChannel.OwnerName = loaded.OwnerName;
                                    ErrorPanel.Visibility = Visibility.Collapsed;
                                }
                                else if (loaded != null && !string.IsNullOrEmpty(loaded.DeactivationReason))
                                {
                                    SetError(loaded.DeactivationReason, true);
                                }
                            }));
                    }
                    catch (Exception ex) { App.LogException(ex); }
                });

                return;
            }
        }

        /// <summary>
        /// Shows the text. The acknowledge button is shown only when asked for, and is otherwise
        /// collapsed explicitly so an earlier one does not linger.
        /// </summary>
        private void SetError(string strError, bool bShowAck = false)
        {
            txtError.Text = strError;
            ErrorPanel.Visibility = Visibility.Visible;
            if (bShowAck)
            {
                AcknowledgeButton.Visibility = Visibility.Visible;
            }
            else
            {
                AcknowledgeButton.Visibility = Visibility.Collapsed;
            }
        }

        #region Animation Helpers

        /// <summary>
        /// Fades opacity with a quadratic ease-out, replacing any running opacity animation on the
        /// element.
        /// </summary>
        private void AnimateOpacity(FrameworkElement element, double from, double to, int durationMs)
        {
            var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            element.BeginAnimation(OpacityProperty, anim);
        }

        /// <summary>
        /// X and Y get separate but identical animations, and the completion callback sits only on
        /// the X one, which ends at the same time.
        /// </summary>
        private void AnimateScale(ScaleTransform transform, double from, double to, int durationMs, Action completed = null)
        {
            var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            if (completed != null) anim.Completed += (s, e) => completed();
            transform.BeginAnimation(ScaleTransform.ScaleXProperty, anim);

            var animY = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, animY);
        }

        /// <summary>
        /// Animates only AngleX with the same ease-out, and calls completed when it finishes.
        /// </summary>
        private void AnimateSkew(SkewTransform transform, double from, double to, int durationMs, Action completed = null)
        {
            var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            if (completed != null) anim.Completed += (s, e) => completed();
            transform.BeginAnimation(SkewTransform.AngleXProperty, anim);
        }

        /// <summary>
        /// The flash fades 0 to 0.4 in 60 ms, then back to 0 in 180 ms. Scale goes to 1.15 over 120
        /// ms, then back to 1.0 over 100 ms, and skew goes to 5 and back to 0 on the same timing.
        /// Starting from the current ScaleX and AngleX lets a repeated call carry on from wherever
        /// the previous bounce was.
        /// </summary>
        private void FlashAndBounce(Border flash, ScaleTransform scale, SkewTransform skew)
        {
            AnimateOpacity(flash, 0, 0.4, 60);
            AnimateScale(scale, scale.ScaleX, 1.15, 120, () =>
            {
                AnimateScale(scale, scale.ScaleX, 1.0, 100);
            });
            AnimateSkew(skew, skew.AngleX, 5, 120, () =>
            {
                AnimateSkew(skew, skew.AngleX, 0, 100);
            });

            // The timer stops on its first tick, so the fade-out starts once, right after the 60
            // ms fade-in.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                AnimateOpacity(flash, 0.4, 0, 180);
            };
            timer.Start();
        }

        #endregion

        #region Play Button Hover

        /// <summary>
        /// Hit testing is turned on before the grow so the button can be clicked while it appears.
        /// </summary>
        private void TileArea_MouseEnter(object sender, MouseEventArgs e)
        {
            _mouseOver = true;
            PlayButton.IsHitTestVisible = true;

            // Scales 0.5 to 1.0 over 350 ms; the BackEase with amplitude 0.3 overshoots slightly
            // before settling.
            var scaleX = new DoubleAnimation(0.5, 1.0, TimeSpan.FromMilliseconds(350))
            {
                EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 }
            };
            PlayButtonScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleX);

            var scaleY = new DoubleAnimation(0.5, 1.0, TimeSpan.FromMilliseconds(350))
            {
                EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 }
            };
            PlayButtonScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleY);

            AnimateOpacity(PlayButton, 0, 1.0, 250);
        }

        private void TileArea_MouseLeave(object sender, MouseEventArgs e)
        {
            _mouseOver = false;
            // While the button holds mouse capture during a press, hiding waits for
            // PlayButton_LostMouseCapture.
            if (PlayButton.IsMouseCaptured) return;
            HidePlayButton();
        }

        private void PlayButton_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Hides only if the pointer has not come back over the tile by the time capture is
            // released.
            if (!_mouseOver)
            {
                HidePlayButton();
            }
        }

        /// <summary>
        /// Shrinks to 0.5 and fades to 0 over 200 ms. The start values are fixed at 1.0, so a hide
        /// during a grow jumps to full size first.
        /// </summary>
        private void HidePlayButton()
        {
            var scaleX = new DoubleAnimation(1.0, 0.5, TimeSpan.FromMilliseconds(200));
            PlayButtonScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleX);

            var scaleY = new DoubleAnimation(1.0, 0.5, TimeSpan.FromMilliseconds(200));
            PlayButtonScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleY);

            var opacity = new DoubleAnimation(1.0, 0.0, TimeSpan.FromMilliseconds(200));
            opacity.Completed += (s, e) =>
            {
                // Checked again because the pointer may re-enter within the 200 ms, and MouseEnter
                // has then already turned hit testing back on.
                if (!_mouseOver)
                {
                    PlayButton.IsHitTestVisible = false;
                }
            };
            PlayButton.BeginAnimation(OpacityProperty, opacity);
        }

        #endregion
    }
}
