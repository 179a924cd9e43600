/*
 * Drives the hover, press and click animations of a channel list item's play and more buttons, its
 * slide-out toolbar and its pulsing loading overlay. Mouse handlers build short eased opacity,
 * scale and skew animations through shared helpers. Clicks run FlashAndBounce, then a one-shot 80
 * ms timer fires the real action. Play raises OverlayEvent with "open" after turning loading on,
 * and More flips the toolbar. Two flags hold state across calls: _toolbarExpanded chooses the next
 * toolbar direction, and _isLoading keeps the loading pulse looping until SetLoading(false) clears
 * it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calrorio
{
    public partial class VerticalChannelListTemplate : UserControl
    {
        /// <summary>
        /// Listeners receive the event name, this control's current DataContext, and the control
        /// itself.
        /// </summary>
        public delegate void OverlayEventHandler(string strEvent, object DataContext, object Template);
        public event OverlayEventHandler OverlayEvent;

        /// <summary>
        /// Flipped as soon as a toolbar animation starts, not when it ends. A second toggle during
        /// an animation restarts from the fixed start value of the opposite direction.
        /// </summary>
        private bool _toolbarExpanded = false;
        /// <summary>
        /// Checked by PulseLoadingOverlay before each half-cycle, so clearing it ends the loop
        /// after the current half-cycle.
        /// </summary>
        private bool _isLoading = false;

        public VerticalChannelListTemplate()
        {
            InitializeComponent();
        }

        private void ShareToolbarOverlay_OverlayEvent(string strEvent)
        {
            if (OverlayEvent != null)
            {
                OverlayEvent(strEvent, this.DataContext, this);
            }
        }

        /// <summary>
        /// The param argument is not passed on; listeners get the same three values as the
        /// string-only overload.
        /// </summary>
        private void ShareToolbarOverlay_OverlayEvent(string strEvent, object param)
        {
            if (OverlayEvent != null)
            {
                OverlayEvent(strEvent, this.DataContext, this);
            }
        }

        // ==================== ANIMATION HELPER ====================

        private void AnimateOpacity(FrameworkElement element, double from, double to, int durationMs)
        {
            // The animation starts at the given from value, not the current opacity.
            // BeginAnimation replaces any animation already running on the property.
            var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs));
            anim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            element.BeginAnimation(OpacityProperty, anim);
        }

        private void AnimateScale(ScaleTransform transform, double from, double to, int durationMs, Action completed = null)
        {
            var animX = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs));
            animX.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            if (completed != null)
            {
                // Only the X animation reports completion; Y has the same duration and easing, so
                // both axes finish together.
                animX.Completed += (s, e) => completed();
            }
            transform.BeginAnimation(ScaleTransform.ScaleXProperty, animX);

            var animY = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs));
            animY.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, animY);
        }

        private void AnimateSkew(SkewTransform transform, double from, double to, int durationMs, Action completed = null)
        {
            var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(durationMs));
            anim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            if (completed != null)
            {
                anim.Completed += (s, e) => completed();
            }
            // Only AngleX is animated; AngleY stays untouched.
            transform.BeginAnimation(SkewTransform.AngleXProperty, anim);
        }

        /// <summary>
        /// Starting the scale and skew from their current values lets the bounce continue from the
        /// pressed 0.88 and -4 state. Traced for scale: 0.88 to 1.15 in 120 ms, then 1.15 to 1.0 in
        /// 100 ms. The flash rises to 0.4 in 60 ms, and the timer then fades it out over 180 ms,
        /// about 240 ms in all.
        /// </summary>
        private void FlashAndBounce(Border flash, ScaleTransform scale, SkewTransform skew)
        {
            // Flash on
            AnimateOpacity(flash, 0, 0.4, 60);

            // Scale bounce: grow then settle
            AnimateScale(scale, scale.ScaleX, 1.15, 120, () =>
            {
                // Read inside the callback, ScaleX holds the animated 1.15, so the settle starts
                // where the grow ended.
                AnimateScale(scale, scale.ScaleX, 1.0, 100);
            });

            // Skew bounce snap
            AnimateSkew(skew, skew.AngleX, 5, 120, () =>
            {
                AnimateSkew(skew, skew.AngleX, 0, 100);
            });

            // Flash fade out
            var flashTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
            // Stopping first makes this timer tick only once.
            flashTimer.Tick += (s, ev) =>
            {
                flashTimer.Stop();
                AnimateOpacity(flash, 0.4, 0, 180);
            };
            flashTimer.Start();
        }

        // ==================== PLAY BUTTON ====================

        private void PlayArea_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover: brighten the icon area
            AnimateOpacity(PlayIconGrid, 0.75, 1.0, 120);
            AnimateScale(PlayIconScale, PlayIconScale.ScaleX, 1.35, 200);
            // The skew starts from 0 rather than its current angle, so any leftover skew snaps
            // back before tilting to 8 degrees.
            AnimateSkew(PlayIconSkew, 0, 8, 200);
        }

        private void PlayArea_MouseLeave(object sender, MouseEventArgs e)
        {
            AnimateOpacity(PlayIconGrid, 1.0, 0.75, 150);
            AnimateScale(PlayIconScale, PlayIconScale.ScaleX, 1.0, 200);
            AnimateSkew(PlayIconSkew, PlayIconSkew.AngleX, 0, 200);
        }

        private void PlayArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Press: darken overlay, shrink + skew inward
            AnimateOpacity(PlayOverlay, 0, 0.25, 50);
            // A 50 ms squeeze to 0.88 scale and -4 degrees skew shows the press; MouseUp's bounce
            // then starts from these values.
            AnimateScale(PlayIconScale, PlayIconScale.ScaleX, 0.88, 50);
            AnimateSkew(PlayIconSkew, PlayIconSkew.AngleX, -4, 50);
        }

        /// <summary>
        /// Loading is switched on right away, but the open event waits 80 ms so the click animation
        /// is seen first.
        /// </summary>
        private void PlayArea_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Click: flash + bounce
            FlashAndBounce(PlayFlash, PlayIconScale, PlayIconSkew);
            // Fade overlay back
            AnimateOpacity(PlayOverlay, 0.25, 0, 200);

            // Show loading overlay until playback starts
            SetLoading(true);

            // Delay the actual open so animation plays
            var clickTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(80) };
            clickTimer.Tick += (s, ev) =>
            {
                clickTimer.Stop();
                // With no subscriber nothing happens, yet the loading overlay keeps pulsing until
                // someone calls SetLoading(false).
                OverlayEvent?.Invoke("open", this.DataContext, this);
            };
            clickTimer.Start();
        }

        // ==================== MORE BUTTON ====================

        private void MoreArea_MouseEnter(object sender, MouseEventArgs e)
        {
            AnimateOpacity(MoreIconGrid, 0.75, 1.0, 120);
            AnimateScale(MoreIconScale, MoreIconScale.ScaleX, 1.35, 200);
            AnimateSkew(MoreIconSkew, 0, 8, 200);
        }

        private void MoreArea_MouseLeave(object sender, MouseEventArgs e)
        {
            AnimateOpacity(MoreIconGrid, 1.0, 0.75, 150);
            AnimateScale(MoreIconScale, MoreIconScale.ScaleX, 1.0, 200);
            AnimateSkew(MoreIconSkew, MoreIconSkew.AngleX, 0, 200);
        }

        private void MoreArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AnimateOpacity(MoreOverlay, 0, 0.25, 50);
            AnimateScale(MoreIconScale, MoreIconScale.ScaleX, 0.88, 50);
            AnimateSkew(MoreIconSkew, MoreIconSkew.AngleX, -4, 50);
        }

        private void MoreArea_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike Play, More sets no loading state and raises no event; it only toggles the
            // toolbar after the same 80 ms delay.
            FlashAndBounce(MoreFlash, MoreIconScale, MoreIconSkew);
            AnimateOpacity(MoreOverlay, 0.25, 0, 200);

            // Delay toggle so animation plays
            var clickTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(80) };
            clickTimer.Tick += (s, ev) =>
            {
                clickTimer.Stop();
                ToggleToolbar();
            };
            clickTimer.Start();
        }

        // ==================== TOOLBAR TOGGLE ====================

        private void ToggleToolbar()
        {
            // On expand, the z-index and hit testing are set before the animation, so the panel
            // sits on top and takes clicks while it grows. Both animations run from 0 to 1 over
            // 300 ms.
            if (!_toolbarExpanded)
            {
                // Expand
                Panel.SetZIndex(ToolbarPanel, 10);
                ToolbarPanel.IsHitTestVisible = true;

                var scaleAnim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300));
                scaleAnim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                ToolbarScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);

                var opacAnim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300));
                opacAnim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                ToolbarPanel.BeginAnimation(OpacityProperty, opacAnim);

                _toolbarExpanded = true;
            }
            else
            {
                // Collapse
                var scaleAnim = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(250));
                scaleAnim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn };
                // On collapse, the panel stays clickable and on top until the 250 ms shrink
                // completes; only then is it lowered and made hit-test invisible.
                scaleAnim.Completed += (s, e) =>
                {
                    ToolbarPanel.IsHitTestVisible = false;
                    Panel.SetZIndex(ToolbarPanel, 0);
                };
                ToolbarScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);

                var opacAnim = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(250));
                opacAnim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn };
                ToolbarPanel.BeginAnimation(OpacityProperty, opacAnim);

                _toolbarExpanded = false;
            }
        }

        // ==================== LOADING OVERLAY ====================

        public void SetLoading(bool loading)
        {
            // The flag is set before animating, so a pulse half-cycle still running will not
            // schedule another one after this call turns loading off.
            _isLoading = loading;
            if (loading)
            {
                PulseLoadingOverlay(true);
            }
            else
            {
                // Fade out the loading overlay
                AnimateOpacity(LoadingOverlay, LoadingOverlay.Opacity, 0, 200);
            }
        }

        private void PulseLoadingOverlay(bool up)
        {
            if (!_isLoading) return;

            // Each call runs one 800 ms half-cycle: up goes 0.34 to 1.0 and down goes 1.0 to 0.34.
            // That gives a 1.6 s full pulse that keeps running while _isLoading is true.
            double target = up ? 1.0 : 0.34;
            double from = up ? 0.34 : 1.0;

            var anim = new DoubleAnimation(from, target, TimeSpan.FromMilliseconds(800));
            anim.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut };
            // Each completion starts the opposite half-cycle, making a self-scheduling loop with
            // no timer.
            anim.Completed += (s, e) => PulseLoadingOverlay(!up);
            LoadingOverlay.BeginAnimation(OpacityProperty, anim);
        }
    }
}
