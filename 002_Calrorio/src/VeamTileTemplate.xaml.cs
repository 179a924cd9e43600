/*
 * Drives one WPF list tile for a package item, reacting to its data context, hover and clicks.
 * When the data context changes, the play button is set up: video and YouTube items keep it
 * visible, while other items hide it and grow it in on hover. Three flags (_mouseOver,
 * _toolbarExpanded, _alwaysShowPlayButton) are shared by the mouse handlers, delay timers and
 * animation callbacks so the toolbar expands once and hides when the pointer leaves. Clicks are
 * passed up as string events through OverlayEvent with the data context, and StartTimer polls
 * until it can attach to the matching package's progress events.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TelmeTo;
using TelmeTo.ServiceReference;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Input;
using System.Windows.Media;
using EllaFen;
using System.Linq.Expressions;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for VeamTileTemplate.xaml
    /// </summary>
    public partial class VeamTileTemplate : UserControl
    {
        /// <summary>
        /// True for video or YouTube items; hover then only delays the toolbar, and hiding leaves
        /// the play button alone.
        /// </summary>
        private bool _alwaysShowPlayButton = false;
        private SSPackageListItem PackageListItem;
        private SSPackage Package;
        /// <summary>
        /// Starts as "folders"; the setter below allows only four values, and UserControl_Loaded
        /// copies the result to ShareToolBar.Mode.
        /// </summary>
        private string _ShareToolBarMode = "folders";
        DispatcherTimer Timer;
        /// <summary>
        /// Set as soon as ExpandToolbar starts and cleared by HidePlayButtonAndToolbar, so pending
        /// hover callbacks do not expand twice.
        /// </summary>
        private bool _toolbarExpanded = false;
        private bool _mouseOver = false;
        /// <summary>
        /// Requires PlayButton.RenderTransform to be a ScaleTransform; the cast throws
        /// InvalidCastException otherwise.
        /// </summary>
        private ScaleTransform PlayButtonScale => (ScaleTransform)PlayButton.RenderTransform;
        /// <summary>
        /// Static, so all tiles share one field; each double-click gives it a new timer.
        /// </summary>
        private static DispatcherTimer Timer2;

        public VeamTileTemplate()
        {
            InitializeComponent();
            // Runs again whenever the tile is bound to a different item, so the play button setup
            // follows the current model.
            this.DataContextChanged += OnDataContextChanged;
            // Covers the pointer leaving while the play button holds capture, which
            // TileArea_MouseLeave leaves alone.
            PlayButton.LostMouseCapture += PlayButton_LostMouseCapture;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Anything that is not an SSPackageListItem becomes null and is handled like a cleared
            // context.
            var model = e.NewValue as SSPackageListItem;

            // Reset animation state for any new model
            PlayButton.ResetState();

            if (model is null)
            {
                _alwaysShowPlayButton = false;
                PlayButton.IsYouTube = false;
                PlayButton.Opacity = 0;
                PlayButton.IsHitTestVisible = false;
                return;
            }

            bool youtube = model.IsYouTubeContent;

            if (model.IsVideoContent || youtube)
            {
                _alwaysShowPlayButton = true;
                PlayButton.IsYouTube = youtube;
                // YouTube items show at full opacity and other video at 0.88.
                PlayButton.Opacity = youtube ? 1.0 : 0.88;
                PlayButton.IsHitTestVisible = true;
                // Video starts at full size, so there is no grow animation; the else branch starts
                // at 0.5, where TileArea_MouseEnter grows it from.
                PlayButtonScale.ScaleX = 1.0;
                PlayButtonScale.ScaleY = 1.0;
            }
            else
            {
                _alwaysShowPlayButton = false;
                PlayButton.IsYouTube = false;
                PlayButton.Opacity = 0;
                PlayButton.IsHitTestVisible = false;
                PlayButtonScale.ScaleX = 0.5;
                PlayButtonScale.ScaleY = 0.5;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs at load, so the mode must be set before the control loads to reach
            // ShareToolBar.
            if (!string.IsNullOrEmpty(_ShareToolBarMode))
            {
                ShareToolBar.Mode = _ShareToolBarMode;
            }
        }



        public string ShareToolBarMode
        {
            set
            {
                // Comparison is exact and case-sensitive: "channels" is stored, while "Channels"
                // or null throws.
                if (value == "folders" || value == "channels" || value == "userchannels" || value == "sentitems")
                {
                    _ShareToolBarMode = value;
                }
                else
                {
                    throw new Exception("invalid ToolBarType");
                }
            }
        }

        public bool IsChannelMode
        {
            get
            {
                // True for both channel modes; "folders" and "sentitems" give false.
                return _ShareToolBarMode == "channels" || _ShareToolBarMode == "userchannels";
            }
        }
        private void StartTimer()
        {
            // Polls once a second until both a bound item and App.IncomingManifest exist.
            Timer = new DispatcherTimer();
            Timer.Interval = new TimeSpan(0, 0, 1);
            Timer.Tick += (sender, e) =>
            {
                PackageListItem = this.DataContext as SSPackageListItem;
                if (PackageListItem == null)
                    return;

                if (App.IncomingManifest == null)
                    return;

                // SingleOrDefault throws if two packages share the ID and gives null when none
                // match.
                Package = App.IncomingManifest.Packages.SingleOrDefault(p => p.ID == PackageListItem.ID);
                if (Package != null)
                {
                    Package.PercentChanged += Package_PercentChanged;
                    Package.PackageSyncComplete += Package_PackageSyncComplete;
                }

                // Reached only after both checks above pass, so the timer stops whether or not a
                // package matched.
                Timer.Stop();
            };
            Timer.Start();
        }

        void Package_PackageSyncComplete(SSPackage package)
        {
        }

        void Package_PercentChanged(float percent)
        {
            // Runs through the control's Dispatcher with BeginInvoke, so the controls are updated
            // on their own thread and the caller does not wait.
            Action a = () =>
            {
                PercentCompleteProgressBar.Value = percent;
                // "P0" treats the value as a fraction: 0.5 shows about 50 percent, with the exact
                // format set by the current culture.
                PercentCompleteProgressBarText.Text = percent.ToString("P0");
            };
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, a);
        }

        /// <summary>
        /// Carries an event name, the tile's data context and a template argument, which is the
        /// tile itself or its Template depending on the caller.
        /// </summary>
        public delegate void OverlayEventHandler(string strEvent, object DataContext, object Template);
        public event OverlayEventHandler OverlayEvent;

        /// <summary>
        /// The param argument is dropped; only the event name, the data context and this control
        /// are passed on.
        /// </summary>
        private void ShareToolbarOverlay_OverlayEvent(string strEvent, object param)
        {
            if (OverlayEvent != null)
            {
                OverlayEvent(strEvent, this.DataContext, this);
            }
        }

        private void DownloadNowButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TryAgain_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink l = sender as Hyperlink;
            // Needs the sender to be a Hyperlink whose parent is a TextBlock; hiding that
            // TextBlock keeps the link from being clicked again.
            TextBlock tb = l.Parent as TextBlock;
            tb.Visibility = System.Windows.Visibility.Collapsed;
            object o = this.DataContext;


            if (OverlayEvent != null)
            {
                // Unlike the other raises, this passes this.Template, not the control.
                OverlayEvent("requeue", this.DataContext, this.Template);
            }

        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // A single click on an already selected row walks up the visual tree to its
            // ListBoxItem and deselects it; Handled stops the ListBox from selecting it again.
            if (e.ClickCount == 1)
            {
                System.Windows.DependencyObject obj = sender as System.Windows.DependencyObject;
                while (obj != null && !(obj is ListBoxItem))
                {
                    obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
                }

                ListBoxItem container = obj as ListBoxItem;
                if (container != null && container.IsSelected)
                {
                    container.IsSelected = false;
                    e.Handled = true;
                }
            }
            else if (e.ClickCount == 2)
            {
                // A double click raises "open" after 188 ms; the tick stops its own timer, so the
                // event fires once per double click.
                Timer2 = new DispatcherTimer();
                Timer2.Interval = new TimeSpan(0, 0, 0, 0, 188);
                Timer2.Tick += (sender2, e2) =>
                {
                    ShareToolbarOverlay_OverlayEvent("open", null);
                    ((DispatcherTimer)sender2).Stop();
                };
                Timer2.Start();

            }
        }


        private void Folder(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always allows the command, and ContinueRouting false keeps it from reaching bindings
            // further up the tree.
            e.CanExecute = true;
            e.ContinueRouting = false;
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
 
            if (OverlayEvent != null)
            {
                OverlayEvent("open", this.DataContext, this);
            }

        }

        private void Unselect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DependencyObject obj = sender as DependencyObject;
            // Same visual-tree walk as the single-click path, but it deselects whether or not the
            // row was selected and always marks the event handled.
            while (obj != null && !(obj is ListBoxItem))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }

            ListBoxItem container = obj as ListBoxItem;
            if (container != null)
            {
                container.IsSelected = false;
            }
            e.Handled = true;
        }


        private void AnimateOpacity(FrameworkElement element, double from, double to, int durationMs)
        {
            var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            element.BeginAnimation(UIElement.OpacityProperty, anim);
        }

        /// <summary>
        /// X and Y get separate timelines of the same length; only X carries the completion
        /// callback, which fires when both are finished.
        /// </summary>
        private void AnimateScale(ScaleTransform transform, double from, double to, int durationMs, Action completed = null)
        {
            var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            if (completed != null)
                anim.Completed += (s, e) => completed();
            transform.BeginAnimation(ScaleTransform.ScaleXProperty, anim);

            var animY = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, animY);
        }

        private void AnimateSkew(SkewTransform transform, double from, double to, int durationMs, Action completed = null)
        {
            var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            if (completed != null)
                anim.Completed += (s, e) => completed();
            transform.BeginAnimation(SkewTransform.AngleXProperty, anim);
        }

        /// <summary>
        /// Flash opacity rises 0 to 0.4 in 60 ms, then a 60 ms timer fades it back over 180 ms.
        /// Scale grows to 1.15 and skew to 5 degrees over 120 ms, then both return in 100 ms. Each
        /// starts from the current value, so calling again mid-animation carries on without a jump.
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
            var flashTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
            flashTimer.Tick += (s, e) =>
            {
                flashTimer.Stop();
                AnimateOpacity(flash, 0.4, 0, 180);
            };
            flashTimer.Start();
        }



        private void TileArea_MouseEnter(object sender, MouseEventArgs e)
        {
            _mouseOver = true;
            // Hit testing is enabled at once so the button can be clicked while it is still fading
            // in.
            PlayButton.IsHitTestVisible = true;
            if (_alwaysShowPlayButton)
            {
                // Video tiles wait 350 ms and expand only if the pointer is still over the tile;
                // each entry makes its own timer.
                var delayTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
                delayTimer.Tick += (s, ev) =>
                {
                    delayTimer.Stop();
                    if (_mouseOver && !_toolbarExpanded)
                    {
                        ExpandToolbar();
                    }
                };
                delayTimer.Start();
            }
            else
            {
                // Animate in for non-video
                var anim = new DoubleAnimation(0.5, 1.0, TimeSpan.FromMilliseconds(350))
                {
                    EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 }
                };
                // For other tiles, the toolbar expands after the button's 350 ms grow, again only
                // if the pointer stayed.
                anim.Completed += (s, ev) =>
                {
                    if (_mouseOver && !_toolbarExpanded)
                    {
                        ExpandToolbar();
                    }
                };
                PlayButtonScale.BeginAnimation(ScaleTransform.ScaleXProperty, anim);

                var animY = new DoubleAnimation(0.5, 1.0, TimeSpan.FromMilliseconds(350))
                {
                    EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 }
                };
                PlayButtonScale.BeginAnimation(ScaleTransform.ScaleYProperty, animY);

                // Opacity reaches 1 after 250 ms, before the 350 ms scale finishes.
                AnimateOpacity(PlayButton, 0, 1, 250);
            }
        }


        private void TileArea_MouseLeave(object sender, MouseEventArgs e)
        {
            _mouseOver = false;
            // Don't hide if mouse was captured by play button click
            if (PlayButton.IsMouseCaptured)
                return;

            // Reached on leave unless capture is held; PlayButton_LostMouseCapture covers the
            // captured case.
            HidePlayButtonAndToolbar();
        }

        private void PlayButton_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // If the mouse is no longer over the tile once capture is released, clean up the toolbar.
            if (!_mouseOver)
                HidePlayButtonAndToolbar();
        }

        private void HidePlayButtonAndToolbar()
        {
            // Removing the animations first matters: finished animations keep holding their end
            // values, so the zero values below would otherwise have no effect.
            ToolbarPanel.BeginAnimation(UIElement.OpacityProperty, null);
            ToolbarScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            ToolbarPanel.Opacity = 0;
            ToolbarScale.ScaleX = 0;
            ToolbarPanel.IsHitTestVisible = false;
            _toolbarExpanded = false;

            // Video tiles keep their button; only other tiles shrink it to 0.5 and fade it out
            // over 200 ms.
            if (!_alwaysShowPlayButton)
            {
                var collapseAnimX = new DoubleAnimation(1.0, 0.5, TimeSpan.FromMilliseconds(200));
                PlayButtonScale.BeginAnimation(ScaleTransform.ScaleXProperty, collapseAnimX);

                var collapseAnimY = new DoubleAnimation(1.0, 0.5, TimeSpan.FromMilliseconds(200));
                PlayButtonScale.BeginAnimation(ScaleTransform.ScaleYProperty, collapseAnimY);

                var fadeAnim = new DoubleAnimation(1.0, 0, TimeSpan.FromMilliseconds(200));
                fadeAnim.Completed += (s, ev) =>
                {
                    // The pointer may have come back during the fade, in which case the button
                    // stays clickable.
                    if (!_mouseOver)
                        PlayButton.IsHitTestVisible = false;
                };
                PlayButton.BeginAnimation(UIElement.OpacityProperty, fadeAnim);
            }
        }



        private void ExpandToolbar()
        {
            // Enabled before the 300 ms scale and fade so the toolbar can be clicked while it
            // opens.
            ToolbarPanel.IsHitTestVisible = true;

            var anim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            ToolbarScale.BeginAnimation(ScaleTransform.ScaleXProperty, anim);

            var fade = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            ToolbarPanel.BeginAnimation(UIElement.OpacityProperty, fade);

            // Set when the animation starts, not when it ends, so later hover callbacks see it and
            // do not start a second expansion.
            _toolbarExpanded = true;
        }

    }
}
