/*
 * Builds WPF DoubleAnimations and Storyboards for sliding, fading, scaling and moving elements,
 * and all of them reuse a small set of static easing functions. The single-value factory methods
 * differ only in their easing. The storyboard builders combine them: each one first replaces the
 * element's RenderTransform with a fresh TransformGroup, with a ScaleTransform at index 0 and a
 * TranslateTransform at index 1. It then points each animation at those children through
 * index-based property paths. Entrance, exit and screen-transition storyboards are returned
 * without being started, so the caller must call Begin; ApplyPopAnimation builds and starts its
 * own.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calrorio
{
    public static class ImprovedAnimations
    {
        /// <summary>
        /// Cubic ease-out: progress is fast at the start and slows into the end value, because
        /// Power = 3 makes it follow a cube curve. Each easing instance here is static and shared
        /// by every animation that uses it.
        /// </summary>
        private static readonly PowerEase EaseOut = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 3 };
        /// <summary>
        /// Cubic ease-in: starts slow and speeds up into the end value.
        /// </summary>
        private static readonly PowerEase EaseIn = new PowerEase { EasingMode = EasingMode.EaseIn, Power = 3 };
        /// <summary>
        /// Cubic ease-in-out: slow at both ends and fastest at the midpoint; every fade built here
        /// uses it.
        /// </summary>
        private static readonly PowerEase EaseInOut = new PowerEase { EasingMode = EasingMode.EaseInOut, Power = 3 };
        /// <summary>
        /// Elastic ease-out: passes the target and swings around it twice before settling. Only
        /// CreateScaleAnimation uses it, and only when isElastic is true.
        /// </summary>
        private static readonly ElasticEase ElasticOut = new ElasticEase { EasingMode = EasingMode.EaseOut, Oscillations = 2, Springiness = 3 };
        /// <summary>
        /// Back ease-out: runs slightly past the target and then returns to it, with Amplitude 0.3
        /// keeping the overshoot small. Only the screen slide uses it.
        /// </summary>
        private static readonly BackEase BackOut = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 };

        /// <summary>
        /// Animates from one value to another over durationMs with the cubic ease-out. The
        /// animation has no target, so the caller must attach it to a property. Its settings match
        /// CreateMoveAnimation.
        /// </summary>
        public static DoubleAnimation CreateSlideDownAnimation(double from, double to, int durationMs = 300)
        {
            return new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = TimeSpan.FromMilliseconds(durationMs),
                EasingFunction = EaseOut
            };
        }

        /// <summary>
        /// Same shape as the slide-down factory but with the ease-in, so motion speeds up toward
        /// the end value instead of slowing into it.
        /// </summary>
        public static DoubleAnimation CreateSlideUpAnimation(double from, double to, int durationMs = 300)
        {
            return new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = TimeSpan.FromMilliseconds(durationMs),
                EasingFunction = EaseIn
            };
        }

        /// <summary>
        /// Because the ease-in-out is symmetric, a fade from 0 to 1 reaches 0.5 at half the
        /// duration and changes slowest at both ends.
        /// </summary>
        public static DoubleAnimation CreateFadeAnimation(double from, double to, int durationMs = 300)
        {
            return new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = TimeSpan.FromMilliseconds(durationMs),
                EasingFunction = EaseInOut
            };
        }

        /// <summary>
        /// isElastic selects the shared elastic ease, which overshoots and swings around the end
        /// value before settling; otherwise the cubic ease-out is used. The cast to IEasingFunction
        /// gives both branches of the conditional one common type.
        /// </summary>
        public static DoubleAnimation CreateScaleAnimation(double from, double to, int durationMs = 300, bool isElastic = false)
        {
            return new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = TimeSpan.FromMilliseconds(durationMs),
                EasingFunction = isElastic ? (IEasingFunction)ElasticOut : EaseOut
            };
        }

        public static DoubleAnimation CreateMoveAnimation(double from, double to, int durationMs = 300)
        {
            return new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = TimeSpan.FromMilliseconds(durationMs),
                EasingFunction = EaseOut
            };
        }

        /// <summary>
        /// Prepares an element to appear. It is set at once to 80% scale, 20 units below its place
        /// and fully transparent, so it stays hidden until the returned storyboard is started.
        /// Running the storyboard brings the scale to 1, the Y offset to 0 and the opacity to 1
        /// over durationMs. Any RenderTransform the element already had is replaced.
        /// </summary>
        public static Storyboard CreateEntranceStoryboard(FrameworkElement element, int durationMs = 400)
        {
            Storyboard storyboard = new Storyboard();

            // Create initial transform
            TransformGroup transform = new TransformGroup();
            ScaleTransform scaleTransform = new ScaleTransform(0.8, 0.8);
            TranslateTransform translateTransform = new TranslateTransform(0, 20);
            // Order matters: the property paths below address the scale as Children[0] and the
            // translate as Children[1], so swapping these two adds would send each animation to
            // the wrong transform.
            transform.Children.Add(scaleTransform);
            transform.Children.Add(translateTransform);
            element.RenderTransform = transform;
            element.Opacity = 0;

            // Scale animation
            DoubleAnimation scaleXAnimation = CreateScaleAnimation(0.8, 1.0, durationMs);
            DoubleAnimation scaleYAnimation = CreateScaleAnimation(0.8, 1.0, durationMs);
            // The target is the element itself and the path walks down through its
            // RenderTransform, so these animations reach the transforms built above only while
            // that group is still the element's RenderTransform.
            Storyboard.SetTarget(scaleXAnimation, element);
            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.Children[0].ScaleX"));
            Storyboard.SetTarget(scaleYAnimation, element);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.Children[0].ScaleY"));

            // Translate animation
            DoubleAnimation translateAnimation = CreateMoveAnimation(20, 0, durationMs);
            // Y runs from 20 down to 0, so the element rises into place while it grows and fades
            // in.
            Storyboard.SetTarget(translateAnimation, element);
            Storyboard.SetTargetProperty(translateAnimation, new PropertyPath("RenderTransform.Children[1].Y"));

            // Opacity animation
            DoubleAnimation opacityAnimation = CreateFadeAnimation(0, 1, durationMs);
            Storyboard.SetTarget(opacityAnimation, element);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(FrameworkElement.OpacityProperty));

            // All four animations share durationMs and start together, so the scale, slide and
            // fade finish at the same moment.
            storyboard.Children.Add(scaleXAnimation);
            storyboard.Children.Add(scaleYAnimation);
            storyboard.Children.Add(translateAnimation);
            storyboard.Children.Add(opacityAnimation);

            return storyboard;
        }

        /// <summary>
        /// Mirror of the entrance: scale goes from 1 to 0.8, Y from 0 to 20 and opacity from 1 to 0
        /// over durationMs. Opacity is not preset here; the fade's explicit From of 1 sets it to
        /// fully opaque as soon as the storyboard starts. The transform is reset to identity, which
        /// drops any offset left by an earlier transform.
        /// </summary>
        public static Storyboard CreateExitStoryboard(FrameworkElement element, int durationMs = 300)
        {
            Storyboard storyboard = new Storyboard();

            // Create initial transform
            TransformGroup transform = new TransformGroup();
            ScaleTransform scaleTransform = new ScaleTransform(1, 1);
            TranslateTransform translateTransform = new TranslateTransform(0, 0);
            transform.Children.Add(scaleTransform);
            transform.Children.Add(translateTransform);
            element.RenderTransform = transform;

            // Scale animation
            DoubleAnimation scaleXAnimation = CreateScaleAnimation(1.0, 0.8, durationMs);
            DoubleAnimation scaleYAnimation = CreateScaleAnimation(1.0, 0.8, durationMs);
            Storyboard.SetTarget(scaleXAnimation, element);
            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.Children[0].ScaleX"));
            Storyboard.SetTarget(scaleYAnimation, element);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.Children[0].ScaleY"));

            // Translate animation
            DoubleAnimation translateAnimation = CreateMoveAnimation(0, 20, durationMs);
            Storyboard.SetTarget(translateAnimation, element);
            Storyboard.SetTargetProperty(translateAnimation, new PropertyPath("RenderTransform.Children[1].Y"));

            // Opacity animation
            DoubleAnimation opacityAnimation = CreateFadeAnimation(1, 0, durationMs);
            Storyboard.SetTarget(opacityAnimation, element);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(FrameworkElement.OpacityProperty));

            storyboard.Children.Add(scaleXAnimation);
            storyboard.Children.Add(scaleYAnimation);
            storyboard.Children.Add(translateAnimation);
            storyboard.Children.Add(opacityAnimation);

            return storyboard;
        }

        /// <summary>
        /// Slides the element sideways by 100 units and dims it to 30% opacity; it is not hidden.
        /// isMovingRight picks the sign: true moves X from 0 to 100, and false moves it from 0 to
        /// -100. The scale is reset but not animated.
        /// </summary>
        public static Storyboard CreateScreenTransitionStoryboard(FrameworkElement element, bool isMovingRight, int durationMs = 400)
        {
            Storyboard storyboard = new Storyboard();

            // Create initial transform
            TransformGroup transform = new TransformGroup();
            ScaleTransform scaleTransform = new ScaleTransform(1, 1);
            TranslateTransform translateTransform = new TranslateTransform(0, 0);
            transform.Children.Add(scaleTransform);
            transform.Children.Add(translateTransform);
            element.RenderTransform = transform;

            // Slide animation with elastic effect
            double direction = isMovingRight ? 1 : -1;
            // With the back ease, X passes slightly beyond ±100 near the end and then comes back
            // to it.
            DoubleAnimation slideAnimation = new DoubleAnimation
            {
                From = 0,
                To = direction * 100,
                Duration = TimeSpan.FromMilliseconds(durationMs),
                EasingFunction = BackOut
            };
            Storyboard.SetTarget(slideAnimation, element);
            // Children[1] is the TranslateTransform, the second child added above.
            Storyboard.SetTargetProperty(slideAnimation, new PropertyPath("RenderTransform.Children[1].X"));

            // Fade animation
            DoubleAnimation fadeAnimation = CreateFadeAnimation(1, 0.3, durationMs);
            Storyboard.SetTarget(fadeAnimation, element);
            Storyboard.SetTargetProperty(fadeAnimation, new PropertyPath(FrameworkElement.OpacityProperty));

            storyboard.Children.Add(slideAnimation);
            storyboard.Children.Add(fadeAnimation);

            return storyboard;
        }

        /// <summary>
        /// Builds and starts the storyboard at once instead of returning it. The RenderTransform
        /// becomes a bare ScaleTransform, so the paths go straight to RenderTransform.ScaleX and
        /// ScaleY with no Children index. Any TransformGroup set by the other builders is dropped.
        /// With the elastic ease the scale swings around 1.1 and settles there, and the animation's
        /// default fill behavior holds 1.1 afterwards.
        /// </summary>
        public static void ApplyPopAnimation(FrameworkElement element, int durationMs = 300)
        {
            // Create transform
            ScaleTransform scaleTransform = new ScaleTransform(1, 1);
            element.RenderTransform = scaleTransform;

            // Create scale animation with elastic effect
            DoubleAnimation scaleXAnimation = CreateScaleAnimation(1.0, 1.1, durationMs, true);
            DoubleAnimation scaleYAnimation = CreateScaleAnimation(1.0, 1.1, durationMs, true);

            Storyboard storyboard = new Storyboard();
            Storyboard.SetTarget(scaleXAnimation, element);
            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTarget(scaleYAnimation, element);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.ScaleY"));

            storyboard.Children.Add(scaleXAnimation);
            storyboard.Children.Add(scaleYAnimation);

            storyboard.Begin();
        }
    }
}
