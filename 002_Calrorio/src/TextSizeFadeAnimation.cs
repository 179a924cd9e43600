/*
 * Shrinks a TextBlock to nothing over three seconds by animating a ScaleTransform that it places
 * on the block. The debounced entry restarts a one-shot timer on every call, so a burst of calls
 * starts the animation once, after a quiet period. The timer fires on a thread-pool thread, so the
 * animation is started through the TextBlock's dispatcher.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calrorio
{
    public class TextSizeFadeAnimation
    {
        private TextBlock textBlock;
        private ScaleTransform scaleTransform;
        private bool isAnimating;
        private System.Timers.Timer debounceTimer;

        public TextSizeFadeAnimation(TextBlock targetTextBlock)
        {
            textBlock = targetTextBlock;

            scaleTransform = new ScaleTransform(1, 1);

            textBlock.RenderTransform = scaleTransform;

            // Centres the transform so the text collapses toward its middle rather than toward the
            // top-left corner.
            textBlock.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
        }

        public void StartFadeAnimation()
        {
            // Passing null removes any animation still running on each axis before the new ones
            // start.
            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);

            DoubleAnimation scaleAnimationX = new DoubleAnimation
            {
                From = 1.0, 
                To = 0.0,   
                Duration = TimeSpan.FromSeconds(3),
                EasingFunction = new QuadraticEase() 
            };

            DoubleAnimation scaleAnimationY = new DoubleAnimation
            {
                From = 1.0,
                To = 0.0,
                Duration = TimeSpan.FromSeconds(3),
                EasingFunction = new QuadraticEase()
            };

            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnimationX);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimationY);
        }

        /// <summary>
        /// The interval is fixed by the first call; later debounceTime values are ignored. Stop
        /// then Start restarts the countdown: three calls 100 ms apart with 300 ms start one
        /// animation 300 ms after the last call.
        /// </summary>
        public void StartFadeAnimationDebounced(int debounceTime = 300)
        {
            if (debounceTimer == null)
            {
                debounceTimer = new System.Timers.Timer(debounceTime);
                debounceTimer.AutoReset = false;
                debounceTimer.Elapsed += (s, e) =>
                {
                    // Invoke moves the start onto the UI thread, which owns the transform.
                    textBlock.Dispatcher.Invoke(() => StartFadeAnimation());
                };
            }

            debounceTimer.Stop();
            debounceTimer.Start();
        }
    }
}
