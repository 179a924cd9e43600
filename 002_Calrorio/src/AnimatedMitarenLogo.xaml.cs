/*
 * Drives a looping animation of a beam and a glow ellipse declared in the XAML, started once the
 * control has loaded. Three key-frame animations share one four-second duration and repeat
 * forever, so they stay in phase. At the quarter and three-quarter marks, the beam's horizontal
 * scale passes through zero while its vertical scale peaks at four and the glow reaches full
 * opacity. Outside the spans from 15% to 35% and from 65% to 85%, the glow stays fully
 * transparent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Calrorio
{
    public partial class AnimatedMitarenLogo : UserControl
    {
        public AnimatedMitarenLogo()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again if the control is re-added to a visual tree; BeginAnimation
            // then replaces the running animations rather than stacking them.
            StartAnimation();
        }

        private void StartAnimation()
        {
            TimeSpan duration = TimeSpan.FromSeconds(4);

            // X: 1 (Right/Green) -> 0 (Center) -> -1 (Left/Blue) -> 0 (Center) -> 1 (Right/Green)
            DoubleAnimationUsingKeyFrames xAnim = new DoubleAnimationUsingKeyFrames()
            {
                Duration = new Duration(duration),
                RepeatBehavior = RepeatBehavior.Forever
            };
            // A negative ScaleX mirrors the beam horizontally, so sweeping from 1 to -1 and back
            // reads as the beam turning over; linear frames change the width at a steady one unit
            // per second.
            xAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.0)));
            xAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.25)));
            xAnim.KeyFrames.Add(new LinearDoubleKeyFrame(-1, KeyTime.FromPercent(0.5)));
            xAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.75)));
            xAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(1.0)));

            // Y: 1 (Bottom) -> 4 (Top - Stadium visibility) -> 1 (Bottom) -> 4 (Top - Stadium visibility) -> 1 (Bottom)
            DoubleAnimationUsingKeyFrames yAnim = new DoubleAnimationUsingKeyFrames()
            {
                Duration = new Duration(duration),
                RepeatBehavior = RepeatBehavior.Forever
            };
            yAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.0)));
            yAnim.KeyFrames.Add(new LinearDoubleKeyFrame(4, KeyTime.FromPercent(0.25)));
            yAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.5)));
            yAnim.KeyFrames.Add(new LinearDoubleKeyFrame(4, KeyTime.FromPercent(0.75)));
            yAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(1.0)));

            // Glow Opacity: 0 (Top) -> 1 (Middle) -> 0 (Bottom) -> 1 (Middle) -> 0 (Top)
            DoubleAnimationUsingKeyFrames glowAnim = new DoubleAnimationUsingKeyFrames()
            {
                Duration = new Duration(duration),
                RepeatBehavior = RepeatBehavior.Forever
            };
            glowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.0)));   // End Top (Blue end)
            glowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.15)));   // Wait at Top
            glowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.25)));   // Center (Green/Right)
            glowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.35)));   // End Bottom (Purple end)
            glowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.65)));   // Wait at Bottom
            glowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.75)));   // Center (Green/Left)
            glowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0.85)));   // End Top again
            glowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(1.0)));

            // All three animations start together with equal durations; changing one duration or
            // key time alone would drift the glow out of step with the beam.
            BeamScale.BeginAnimation(ScaleTransform.ScaleXProperty, xAnim);
            BeamScale.BeginAnimation(ScaleTransform.ScaleYProperty, yAnim);
            GlowEllipse.BeginAnimation(Shape.OpacityProperty, glowAnim);
        }
    }
}
