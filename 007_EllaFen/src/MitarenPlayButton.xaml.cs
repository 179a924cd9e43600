/*
 * A WPF control that animates a play icon through normal, hover, pressed and selected looks and
 * raises its own Click event. The mouse handlers record pointer and press state in fields, and
 * every visual change goes through AnimateScale and AnimateOpacity, whose new animations replace
 * any running ones on the same property. Selection and pressing each run a timer loop that re-arms
 * itself and cross-fades two shimmer layers in opposite directions. A release ends the press loop,
 * plays a bounce and a flash, and raises Click 90 ms later only if the pointer was inside the
 * bounds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace EllaFen
{
    public partial class MitarenPlayButton : UserControl
    {
        /// <summary>
        /// Changing the value calls ApplySelectedState with the new value; the default is false.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                "IsSelected",
                typeof(bool),
                typeof(MitarenPlayButton),
                new PropertyMetadata(false, OnIsSelectedChanged));

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MitarenPlayButton)d).ApplySelectedState((bool)e.NewValue);
        }

        /// <summary>
        /// Affects only the control's own Opacity: 1.00 when true, 0.88 otherwise.
        /// </summary>
        public static readonly DependencyProperty IsYouTubeProperty =
            DependencyProperty.Register(
                "IsYouTube",
                typeof(bool),
                typeof(MitarenPlayButton),
                new PropertyMetadata(false, OnIsYouTubeChanged));

        public bool IsYouTube
        {
            get => (bool)GetValue(IsYouTubeProperty);
            set => SetValue(IsYouTubeProperty, value);
        }

        private static void OnIsYouTubeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MitarenPlayButton)d).ApplyBaseOpacity();
        }

        /// <summary>
        /// Factors applied to IconScale on both axes; 1.00 is the icon's layout size.
        /// </summary>
        private const double NormalScale = 1.00;
        private const double HoverScale = 1.45;
        private const double SelectedScale = 1.15;
        private const double PressedScale = 0.82;
        private const double BounceScale = 1.25;

        private const double NormalIconOpacity = 0.85;
        private const double HoverIconOpacity = 1.00;
        private const double BaseOpacity = 0.88;
        private const double YouTubeOpacity = 1.00;

        private const double ShimmerHigh = 0.55;
        private const double ShimmerLow = 0.08;
        private const double GlowHigh = 0.85;
        private const double GlowLow = 0.35;

        /// <summary>
        /// Animation and timer durations in milliseconds.
        /// </summary>
        private const int HoverInMs = 280;
        private const int HoverOutMs = 220;
        private const int PressMs = 60;
        private const int BounceMs = 160;
        private const int BounceSettleMs = 120;
        private const int FlashInMs = 50;
        private const int FlashOutMs = 220;
        private const int SelectedPulseMs = 1000;

        private bool _isMouseOver;
        private bool _isPressed;
        /// <summary>
        /// Set from a counted release until its delayed Click timer fires.
        /// </summary>
        private bool _clickPending;
        private DispatcherTimer _pulseTimer;
        /// <summary>
        /// True while the selected pulse step fades ShimmerA down and ShimmerB up; flipped on each
        /// tick.
        /// </summary>
        private bool _pulsePhase;

        private bool _isPressedPulsing;
        private DispatcherTimer _pressedPulseTimer;
        /// <summary>
        /// The same phase flag for the pressed pulse, kept apart so the two loops do not disturb
        /// each other's phase.
        /// </summary>
        private bool _pressedPulsePhase;

        public event RoutedEventHandler Click;

        public MitarenPlayButton()
        {
            InitializeComponent();
            MouseEnter += OnMouseEnterHandler;
            MouseLeave += OnMouseLeaveHandler;
            MouseLeftButtonDown += OnMouseDownHandler;
            MouseLeftButtonUp += OnMouseUpHandler;
            SizeChanged += OnSizeChanged;
            // The default IsYouTube value never triggers its callback, so the base opacity is
            // applied here once.
            ApplyBaseOpacity();
        }

        private void ApplyBaseOpacity()
        {
            Opacity = IsYouTube ? YouTubeOpacity : BaseOpacity;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The icon takes 42% of the smaller side, with a floor of 24; for example, 100x80
            // gives 33.6 and 40x40 gives 24. Zero-sized layout passes are skipped.
            double size = Math.Min(e.NewSize.Width, e.NewSize.Height);
            if (size <= 0) return;
            double iconSize = Math.Max(24, size * 0.42);
            PlayIcon.Width = iconSize;
            PlayIcon.Height = iconSize;
        }

        private void OnMouseEnterHandler(object sender, MouseEventArgs e)
        {
            _isMouseOver = true;
            // During a press the press animation keeps the icon. A leave and re-entry only updates
            // the flag, so the release settle step can read it.
            if (_isPressed) return;

            // With the current constants, Math.Max(1.45, 1.15) is 1.45, so both branches give
            // HoverScale. The Max stops hover from ever shrinking a selected icon.
            double targetScale = IsSelected
                ? Math.Max(HoverScale, SelectedScale)
                : HoverScale;

            AnimateScale(IconScale, targetScale, HoverInMs,
                new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.4 });
            AnimateOpacity(IconGrid, HoverIconOpacity, 150);
            AnimateOpacity(ShimmerA, 0.14, 180);

            // Hover widens the shadow blur to 15 and raises its opacity to 0.5; leaving returns
            // them to 4 and 0.30.
            var glowAnim = new DoubleAnimation(15, TimeSpan.FromMilliseconds(220))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            IconShadow.BeginAnimation(DropShadowEffect.BlurRadiusProperty, glowAnim);

            var shadowOpacityAnim = new DoubleAnimation(0.5, TimeSpan.FromMilliseconds(220))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            IconShadow.BeginAnimation(DropShadowEffect.OpacityProperty, shadowOpacityAnim);
        }

        private void OnMouseLeaveHandler(object sender, MouseEventArgs e)
        {
            _isMouseOver = false;
            if (_isPressed) return;

            // Clears any pressed pulse timer and fades the shimmer out unless the control is
            // selected.
            StopPressedPulse();

            // A selected button keeps its glow ring, shimmer and icon opacity and only shrinks
            // back to SelectedScale.
            if (IsSelected)
            {
                AnimateScale(IconScale, SelectedScale, HoverOutMs,
                    new QuadraticEase { EasingMode = EasingMode.EaseOut });
            }
            else
            {
                AnimateScale(IconScale, NormalScale, HoverOutMs,
                    new QuadraticEase { EasingMode = EasingMode.EaseOut });
                AnimateOpacity(IconGrid, NormalIconOpacity, 180);
                AnimateOpacity(ShimmerA, 0.0, 180);
                AnimateOpacity(ShimmerB, 0.0, 180);
            }

            var glowAnim = new DoubleAnimation(4, TimeSpan.FromMilliseconds(200))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            IconShadow.BeginAnimation(DropShadowEffect.BlurRadiusProperty, glowAnim);

            var shadowOpacityAnim = new DoubleAnimation(0.30, TimeSpan.FromMilliseconds(200))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            IconShadow.BeginAnimation(DropShadowEffect.OpacityProperty, shadowOpacityAnim);
        }

        private void OnMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            _isPressed = true;
            // Capture sends the mouse-up here even if the pointer left the control, which is why
            // the release position is checked against the bounds below.
            CaptureMouse();

            AnimateScale(IconScale, PressedScale, PressMs,
                new QuadraticEase { EasingMode = EasingMode.EaseOut });
            AnimateOpacity(IconGrid, 1.0, PressMs);

            StartPressedPulse();
        }

        private void OnMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            bool wasPressed = _isPressed;
            _isPressed = false;
            ReleaseMouseCapture();

            // Mouse-up also arrives for a press that began elsewhere; that release is ignored. This
            // flag drops a second release while a click is still waiting, so one press raises at
            // most one Click.
            if (!wasPressed) return;
            if (_clickPending) return;
            _clickPending = true;

            // The position is relative to this control, and the bounds include the edges.
            Point upPoint = e.GetPosition(this);
            bool releasedInside = upPoint.X >= 0 && upPoint.Y >= 0 &&
                upPoint.X <= ActualWidth && upPoint.Y <= ActualHeight;

            StopPressedPulse();

            // The flash rises from 0 to 0.45 over 50 ms. flashTimer then fades it back to 0 over
            // 220 ms once that rise is done.
            AnimateOpacity(FlashBorder, 0, 0.45, FlashInMs);

            // The bounce goes to 1.25. The settle target is chosen when the bounce completes, so a
            // selection or leave during the bounce changes where it lands.
            AnimateScale(IconScale, BounceScale, BounceMs,
                new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.5 },
                () =>
                {
                    double finalScale;
                    if (IsSelected)
                        finalScale = SelectedScale;
                    else if (_isMouseOver)
                        finalScale = HoverScale;
                    else
                        finalScale = NormalScale;

                    AnimateScale(IconScale, finalScale, BounceSettleMs,
                        new QuadraticEase { EasingMode = EasingMode.EaseOut });
                });

            var flashTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(FlashInMs) };
            flashTimer.Tick += (s, ev) =>
            {
                flashTimer.Stop();
                AnimateOpacity(FlashBorder, 0.45, 0, FlashOutMs);
            };
            flashTimer.Start();

            // Click fires 90 ms after release, partway through the 160 ms bounce. The pending flag
            // clears even for an outside release, which raises nothing.
            var clickTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(90) };
            clickTimer.Tick += (s, ev) =>
            {
                clickTimer.Stop();
                _clickPending = false;
                if (releasedInside)
                    Click?.Invoke(this, new RoutedEventArgs());
            };
            clickTimer.Start();
        }

        /// <summary>
        /// The explicit starting values match the From values of the first step, so the pulse
        /// begins without a jump.
        /// </summary>
        private void StartPressedPulse()
        {
            _isPressedPulsing = true;
            _pressedPulsePhase = true;

            ShimmerA.Opacity = ShimmerHigh;
            ShimmerB.Opacity = ShimmerLow;

            RunPressedPulseStep();
        }

        /// <summary>
        /// Each step fades ShimmerA and ShimmerB in opposite directions over 800 ms; with phase
        /// true, A goes 0.55 to 0.08 and B goes 0.08 to 0.55. A one-shot timer then flips the phase
        /// and runs the next step. The loop ends when the flag is false at a tick.
        /// </summary>
        private void RunPressedPulseStep()
        {
            if (!_isPressedPulsing) return;

            double targetA = _pressedPulsePhase ? ShimmerLow : ShimmerHigh;
            double fromA = _pressedPulsePhase ? ShimmerHigh : ShimmerLow;
            double targetB = _pressedPulsePhase ? ShimmerHigh : ShimmerLow;
            double fromB = _pressedPulsePhase ? ShimmerLow : ShimmerHigh;

            AnimateOpacity(ShimmerA, fromA, targetA, 800);
            AnimateOpacity(ShimmerB, fromB, targetB, 800);

            // Stopping the old timer before making a new one leaves at most one press timer live.
            _pressedPulseTimer?.Stop();
            _pressedPulseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };
            _pressedPulseTimer.Tick += (s, ev) =>
            {
                _pressedPulseTimer.Stop();
                _pressedPulsePhase = !_pressedPulsePhase;
                RunPressedPulseStep();
            };
            _pressedPulseTimer.Start();
        }

        private void StopPressedPulse()
        {
            _isPressedPulsing = false;
            _pressedPulseTimer?.Stop();
            _pressedPulseTimer = null;

            // The selected pulse uses the same shimmer layers, so they are left running when the
            // control is selected.
            if (!IsSelected)
            {
                AnimateOpacity(ShimmerA, ShimmerA.Opacity, 0, 200);
                AnimateOpacity(ShimmerB, ShimmerB.Opacity, 0, 200);
            }
        }

        /// <summary>
        /// Selecting grows the icon, lights the glow ring and starts the pulse loop. Deselecting
        /// stops the loop and fades the ring and shimmer out.
        /// </summary>
        private void ApplySelectedState(bool selected)
        {
            if (selected)
            {
                AnimateScale(IconScale, SelectedScale, 320,
                    new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 });
                AnimateOpacity(IconGrid, HoverIconOpacity, 200);

                AnimateOpacity(GlowRing, GlowHigh, 350);
                StartSelectedPulse();
            }
            else
            {
                StopSelectedPulse();

                AnimateOpacity(GlowRing, 0.0, 250);
                AnimateOpacity(ShimmerA, 0.0, 200);
                AnimateOpacity(ShimmerB, 0.0, 200);

                // When deselected under the pointer, the icon drops to hover size and keeps full
                // icon opacity instead of the normal look.
                if (_isMouseOver)
                {
                    AnimateScale(IconScale, HoverScale, 220,
                        new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 });
                }
                else
                {
                    AnimateScale(IconScale, NormalScale, 220,
                        new QuadraticEase { EasingMode = EasingMode.EaseOut });
                    AnimateOpacity(IconGrid, NormalIconOpacity, 200);
                }
            }
        }

        /// <summary>
        /// Both pulse loops drive ShimmerA and ShimmerB, and whichever step calls BeginAnimation
        /// last holds those layers.
        /// </summary>
        private void StartSelectedPulse()
        {
            _pulsePhase = true;
            ShimmerA.Opacity = ShimmerHigh;
            ShimmerB.Opacity = ShimmerLow;
            RunSelectedPulseStep();
        }

        /// <summary>
        /// The loop reads IsSelected at each tick, so deselection ends it even without
        /// StopSelectedPulse. Each step also swings GlowRing between 0.85 and 0.35 over 1000 ms.
        /// </summary>
        private void RunSelectedPulseStep()
        {
            if (!IsSelected) return;

            double targetA = _pulsePhase ? ShimmerLow : ShimmerHigh;
            double fromA = _pulsePhase ? ShimmerHigh : ShimmerLow;
            double targetB = _pulsePhase ? ShimmerHigh : ShimmerLow;
            double fromB = _pulsePhase ? ShimmerLow : ShimmerHigh;

            AnimateOpacity(ShimmerA, fromA, targetA, SelectedPulseMs);
            AnimateOpacity(ShimmerB, fromB, targetB, SelectedPulseMs);

            double glowFrom = _pulsePhase ? GlowHigh : GlowLow;
            double glowTo = _pulsePhase ? GlowLow : GlowHigh;
            AnimateOpacity(GlowRing, glowFrom, glowTo, SelectedPulseMs);

            _pulseTimer?.Stop();
            _pulseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(SelectedPulseMs) };
            _pulseTimer.Tick += (s, ev) =>
            {
                _pulseTimer.Stop();
                _pulsePhase = !_pulsePhase;
                RunSelectedPulseStep();
            };
            _pulseTimer.Start();
        }

        /// <summary>
        /// Only the timer stops; running 1000 ms fades go on until they are replaced, as
        /// ApplySelectedState does right after this.
        /// </summary>
        private void StopSelectedPulse()
        {
            _pulseTimer?.Stop();
            _pulseTimer = null;
        }

        /// <summary>
        /// Returns every animated layer to its resting value. This does not change _isMouseOver or
        /// the control's base Opacity.
        /// </summary>
        public void ResetState()
        {
            StopPressedPulse();
            StopSelectedPulse();
            _clickPending = false;
            _isPressed = false;

            // Removing the animations with null is needed because an active animation outranks the
            // local values set below, including the shimmer fades StopPressedPulse just started.
            ShimmerA.BeginAnimation(OpacityProperty, null);
            ShimmerB.BeginAnimation(OpacityProperty, null);
            GlowRing.BeginAnimation(OpacityProperty, null);
            FlashBorder.BeginAnimation(OpacityProperty, null);
            IconGrid.BeginAnimation(OpacityProperty, null);
            IconScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            IconScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);

            ShimmerA.Opacity = 0;
            ShimmerB.Opacity = 0;
            GlowRing.Opacity = 0;
            FlashBorder.Opacity = 0;
            IconGrid.Opacity = NormalIconOpacity;
            IconScale.ScaleX = NormalScale;
            IconScale.ScaleY = NormalScale;
        }

        /// <summary>
        /// Shrinks the icon to 0.30 scale and 0.30 opacity with no animation, so a later animation
        /// can grow it from there.
        /// </summary>
        public void PrepareReveal()
        {
            IconScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            IconScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            IconGrid.BeginAnimation(OpacityProperty, null);

            IconScale.ScaleX = 0.30;
            IconScale.ScaleY = 0.30;
            IconGrid.Opacity = 0.30;
        }

        /// <summary>
        /// Both axes share one easing object and reach the same target. The callback is hooked only
        /// to the X animation, so it runs once, and it runs only if that animation is not replaced
        /// first.
        /// </summary>
        private void AnimateScale(ScaleTransform transform, double to, int ms,
            IEasingFunction easing = null, Action completed = null)
        {
            if (easing == null)
                easing = new QuadraticEase { EasingMode = EasingMode.EaseOut };

            var animX = new DoubleAnimation(to, TimeSpan.FromMilliseconds(ms)) { EasingFunction = easing };
            var animY = new DoubleAnimation(to, TimeSpan.FromMilliseconds(ms)) { EasingFunction = easing };

            if (completed != null)
            {
                animX.Completed += (s, e) => completed();
            }

            transform.BeginAnimation(ScaleTransform.ScaleXProperty, animX);
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, animY);
        }

        /// <summary>
        /// With no From value, the animation starts from the property's current value, including a
        /// value another animation is still producing.
        /// </summary>
        private void AnimateOpacity(UIElement element, double to, int ms)
        {
            var anim = new DoubleAnimation(to, TimeSpan.FromMilliseconds(ms))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            element.BeginAnimation(OpacityProperty, anim);
        }

        /// <summary>
        /// The explicit From value makes the property jump to that value first, whatever it showed
        /// before.
        /// </summary>
        private void AnimateOpacity(UIElement element, double from, double to, int ms)
        {
            var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(ms))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            element.BeginAnimation(OpacityProperty, anim);
        }
    }
}
