/*
 * When the control loads, it builds three key-frame animations that share one repeating 4-second
 * cycle and starts them on the BeamScale transform and the GlowEllipse opacity. StartAnimation
 * runs from UserControl_Loaded. ScaleX swings from 1 through 0 to -1 and back, which mirrors the
 * beam horizontally. ScaleY stretches to 4 each time ScaleX crosses 0, and the glow flashes at
 * those same two moments.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EllaFen
{
    public partial class AnimatedMitarenLogo : UserControl
    {
        public AnimatedMitarenLogo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calling BeginAnimation again replaces the animations already running on these
        /// properties, so a repeated Loaded event restarts the cycle instead of stacking
        /// animations.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            StartAnimation();
        }

        private void StartAnimation()
        {
            // All three animations use this duration, so their percentages line up: 0.25 is 1 s,
            // 0.5 is 2 s and 0.75 is 3 s.
            TimeSpan totalDuration = TimeSpan.FromSeconds(4); // 4-second cycle

            // Beam Scale X (horizontal movement)
            DoubleAnimationUsingKeyFrames scaleXAnimation = new DoubleAnimationUsingKeyFrames
            {
                Duration = new Duration(totalDuration),
                RepeatBehavior = RepeatBehavior.Forever
            };
            // Frames interpolate linearly, so at 0.5 s (12.5%) ScaleX is 0.5, and at 2 s it
            // reaches -1, a full horizontal mirror.
            scaleXAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.0)));
            scaleXAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.25)));
            scaleXAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(-1, KeyTime.FromPercent(0.5)));
            scaleXAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.75)));
            scaleXAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(1.0)));

            // Beam Scale Y (vertical movement)
            DoubleAnimationUsingKeyFrames scaleYAnimation = new DoubleAnimationUsingKeyFrames
            {
                Duration = new Duration(totalDuration),
                RepeatBehavior = RepeatBehavior.Forever
            };
            // ScaleY reaches 4 exactly when ScaleX passes 0, so the beam is fourfold tall at its
            // narrowest.
            scaleYAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.0)));
            scaleYAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(4, KeyTime.FromPercent(0.25)));
            scaleYAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.5)));
            scaleYAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(4, KeyTime.FromPercent(0.75)));
            scaleYAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(1.0)));

            // Glow Opacity (fade in middle)
            DoubleAnimationUsingKeyFrames opacityAnimation = new DoubleAnimationUsingKeyFrames
            {
                Duration = new Duration(totalDuration),
                RepeatBehavior = RepeatBehavior.Forever
            };
            // Opacity is non-zero only from 0.6 s to 1.4 s and from 2.6 s to 3.4 s, each window
            // centred on a ScaleX zero crossing.
            opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.0)));
            opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.15))); // start fade
            opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.25))); // peak
            opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.35))); // fade out
            opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.65))); // start fade in end
            opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.75))); // second peak
            opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.85))); // fade out
            opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(1.0))); // end

            // Apply animations
            BeamScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXAnimation);
            // The three BeginAnimation calls run back to back, so all clocks start together and
            // stay in step across repeats.
            BeamScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleYAnimation);
            GlowEllipse.BeginAnimation(UIElement.OpacityProperty, opacityAnimation);
        }
    }
}
