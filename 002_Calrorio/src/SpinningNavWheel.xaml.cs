/*
 * Spins a wheel declared in the XAML endlessly once the control has loaded, one full turn every
 * six seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calrorio
{
    public partial class SpinningNavWheel : UserControl
    {
        public SpinningNavWheel()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            StartAnimation();
        }

        private void StartAnimation()
        {
            // The sine ease slows each turn near 0 and 360 degrees, which are the same position,
            // so each loop restart shows as a brief slowdown rather than a jump.
            DoubleAnimation rotationAnim = new DoubleAnimation()
            {
                From = 0,
                To = 360,
                Duration = new Duration(TimeSpan.FromSeconds(6)),
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase() { EasingMode = EasingMode.EaseInOut }
            };

            WheelRotation.BeginAnimation(RotateTransform.AngleProperty, rotationAnim);
        }
    }
}
