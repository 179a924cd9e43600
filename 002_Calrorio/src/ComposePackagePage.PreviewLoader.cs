/*
 * Drives two preview overlays on the page: a one-shot light-beam sweep drawn on
 * PreviewLoaderOverlay and a looping, spinning tinted gradient on PreviewGradientOverlay.
 * BuildBeamAnimation adds a clipped canvas holding two wedge-shaped beams from CreateBeamGeometry,
 * a source glow and a halo, and animates them over 1300 ms. It then invokes the caller's callback
 * and fades the overlay out through HidePreviewLoader. Both hide paths for the loader end by
 * collapsing the overlay and clearing its children and background, so the next run starts from an
 * empty overlay. ShowSpinningGradientOverlay and HideSpinningGradientOverlay pair the same way for
 * the gradient overlay.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using UIElement = System.Windows.UIElement;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ComposePackagePage.xaml
    /// </summary>
    public partial class ComposePackagePage : Page
    {
        /// <summary>
        /// Sizes everything from the overlay's ActualWidth and ActualHeight, so it must run after
        /// layout has measured the overlay; onComplete is called before the fade-out starts, not
        /// after it ends.
        /// </summary>
        private void BuildBeamAnimation(Action onComplete)
        {
            double w = PreviewLoaderOverlay.ActualWidth;
            double h = PreviewLoaderOverlay.ActualHeight;
            // An overlay that has not been laid out yet has zero size, so nothing could be drawn;
            // the callback runs at once and the overlay is hidden instead of animating.
            if (w <= 0 || h <= 0)
            {
                onComplete?.Invoke();
                HidePreviewLoader();
                return;
            }

            double cx = w / 2;
            double cy = h / 2;
            // Example: an 800x600 overlay gives cx 400, cy 300 and length 760, so the beam reaches
            // past the top edge and relies on the canvas clipping.
            double length = Math.Max(w, h) * 0.95;

            // ClipToBounds keeps the rotated beams and the oversized halo from drawing outside the
            // overlay's area.
            var beamCanvas = new Canvas { Width = w, Height = h, ClipToBounds = true };
            PreviewLoaderOverlay.Children.Add(beamCanvas);

            // Broad outer glow
            var outerBeam = new Path
            {
                Data = CreateBeamGeometry(cx, cy, length, 12, 90),
                Fill = new LinearGradientBrush(
                    new GradientStopCollection
                    {
                new GradientStop(Color.FromArgb(40, 255, 240, 150), 0.0),
                new GradientStop(Color.FromArgb(8, 255, 240, 150), 0.6),
                new GradientStop(Color.FromArgb(0, 255, 240, 150), 1.0)
                    },
                    new Point(0.5, 1), new Point(0.5, 0)),
                Effect = new BlurEffect { Radius = 45 },
                Opacity = 0
            };
            // The pivot is (cx, cy), where the beam's narrow end sits, so the beam swings around
            // its own source; it starts at 120 degrees, matching the sweep's first value.
            var outerRotate = new RotateTransform(120, cx, cy);
            outerBeam.RenderTransform = outerRotate;
            beamCanvas.Children.Add(outerBeam);

            // Inner hot core
            var innerBeam = new Path
            {
                Data = CreateBeamGeometry(cx, cy, length, 4, 35),
                Fill = new LinearGradientBrush(
                    new GradientStopCollection
                    {
                new GradientStop(Color.FromArgb(220, 255, 252, 230), 0.0),
                new GradientStop(Color.FromArgb(90, 255, 235, 160), 0.4),
                new GradientStop(Color.FromArgb(0, 255, 230, 150), 1.0)
                    },
                    new Point(0.5, 1), new Point(0.5, 0)),
                Effect = new BlurEffect { Radius = 10 },
                Opacity = 0
            };
            var innerRotate = new RotateTransform(120, cx, cy);
            innerBeam.RenderTransform = innerRotate;
            beamCanvas.Children.Add(innerBeam);

            // Source glow
            double glowSize = 30;
            var sourceGlow = new Ellipse
            {
                Width = glowSize,
                Height = glowSize,
                Opacity = 0,
                Fill = new RadialGradientBrush(
                    new GradientStopCollection
                    {
                new GradientStop(Color.FromArgb(255, 255, 255, 250), 0.0),
                new GradientStop(Color.FromArgb(120, 255, 230, 150), 0.5),
                new GradientStop(Color.FromArgb(0, 255, 200, 50), 1.0)
                    })
            };
            // Offsetting by half the size centres the 30-unit glow on the pivot, e.g. left = 400 -
            // 15 = 385 for an 800-wide overlay.
            Canvas.SetLeft(sourceGlow, cx - glowSize / 2);
            Canvas.SetTop(sourceGlow, cy - glowSize / 2);
            beamCanvas.Children.Add(sourceGlow);

            // Ambient halo
            double haloSize = Math.Max(w, h) * 2.2;
            // The diameter is 2.2 times the larger side, e.g. 1760 for 800x600, placed at left
            // -480 and top -580 so that it is centred on the pivot and covers the whole canvas.
            var halo = new Ellipse
            {
                Width = haloSize,
                Height = haloSize,
                Opacity = 0,
                Fill = new RadialGradientBrush(
                    Color.FromArgb(240, 255, 255, 250),
                    Color.FromArgb(0, 255, 255, 220))
            };
            Canvas.SetLeft(halo, cx - haloSize / 2);
            Canvas.SetTop(halo, cy - haloSize / 2);
            beamCanvas.Children.Add(halo);

            // Timing: peak lands at about 700ms
            int sweepDuration = 1300;
            // All key-frame percentages below are fractions of this 1300 ms, e.g. 54% is about 702
            // ms and 75% is 975 ms.
            var duration = new Duration(TimeSpan.FromMilliseconds(sweepDuration));
            var ease = new CubicEase { EasingMode = EasingMode.EaseInOut };

            // Shared sweep animations
            var innerRotateAnim = new DoubleAnimation(120, -40, duration) { EasingFunction = ease };
            // Both beams turn from 120 to -40 degrees, a 160-degree counter-clockwise sweep, with
            // the same duration and easing, so they stay aligned; only the inner animation's
            // Completed event is used.
            var outerRotateAnim = new DoubleAnimation(120, -40, duration) { EasingFunction = ease };

            // innerBeam peak at 54%
            var innerOpacityAnim = new DoubleAnimationUsingKeyFrames { Duration = duration };
            // The inner core rises to 0.3 by 195 ms, then eases to full opacity at about 702 ms
            // and fades through 0.5 at 975 ms to 0 at the end.
            innerOpacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromPercent(0.0)));
            innerOpacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.3, KeyTime.FromPercent(0.15)));
            innerOpacityAnim.KeyFrames.Add(new SplineDoubleKeyFrame(1.0, KeyTime.FromPercent(0.54),
                new KeySpline(0.4, 0.0, 0.2, 1.0)));
            innerOpacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.5, KeyTime.FromPercent(0.75)));
            innerOpacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromPercent(1.0)));

            // outerBeam peak at 54%
            var outerOpacityAnim = new DoubleAnimationUsingKeyFrames { Duration = duration };
            // The outer glow follows the same timing as the core but at lower levels, peaking at
            // 0.7, so the blurred edge never outshines the core.
            outerOpacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromPercent(0.0)));
            outerOpacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.15, KeyTime.FromPercent(0.15)));
            outerOpacityAnim.KeyFrames.Add(new SplineDoubleKeyFrame(0.7, KeyTime.FromPercent(0.54),
                new KeySpline(0.4, 0.0, 0.2, 1.0)));
            outerOpacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.2, KeyTime.FromPercent(0.75)));
            outerOpacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromPercent(1.0)));

            // sourceGlow peak at 54%
            var sourceGlowAnim = new DoubleAnimationUsingKeyFrames { Duration = duration };
            sourceGlowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromPercent(0.0)));
            sourceGlowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.2, KeyTime.FromPercent(0.3)));
            // The source glow reaches full opacity with the beams' peak, is gone by 975 ms and
            // then holds 0 for the remaining quarter, since its last key frame is at 75%.
            sourceGlowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1.0, KeyTime.FromPercent(0.54)));
            sourceGlowAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromPercent(0.75)));

            // halo peak at 56%
            var haloAnim = new DoubleAnimationUsingKeyFrames { Duration = duration };
            haloAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromPercent(0.0)));
            // The halo stays invisible until 650 ms, then the steep spline brings it to 0.85 by
            // about 728 ms, giving a short flash, and it fades to 0 by 1040 ms.
            haloAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromPercent(0.5)));
            haloAnim.KeyFrames.Add(new SplineDoubleKeyFrame(0.85, KeyTime.FromPercent(0.56),
                new KeySpline(0.0, 0.0, 0.2, 1.0)));
            haloAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromPercent(0.8)));

            // Fires when the 1300 ms rotation ends. At that point the beam animations hold their
            // final values until the canvas is cleared by the fade's completion handler.
            innerRotateAnim.Completed += (s, e) =>
            {
                onComplete?.Invoke();
                HidePreviewLoader();
            };

            // All six animations start within this one method call, so their key times share a
            // common starting point.
            innerRotate.BeginAnimation(RotateTransform.AngleProperty, innerRotateAnim);
            outerRotate.BeginAnimation(RotateTransform.AngleProperty, outerRotateAnim);
            innerBeam.BeginAnimation(UIElement.OpacityProperty, innerOpacityAnim);
            outerBeam.BeginAnimation(UIElement.OpacityProperty, outerOpacityAnim);
            sourceGlow.BeginAnimation(UIElement.OpacityProperty, sourceGlowAnim);
            halo.BeginAnimation(UIElement.OpacityProperty, haloAnim);
        }

        // --------------------------------------------------------
        //  HELPER: Create a path geometry for the beam shape
        //  Narrow at origin, wide at far end
        // --------------------------------------------------------
        private PathGeometry CreateBeamGeometry(double cx, double cy,
                                                double length, double narrowHalf, double wideHalf)
        {
            // Builds a closed wedge pointing straight up from (cx, cy) before rotation: the narrow
            // base spans cx ± narrowHalf at cy and the wide end spans cx ± wideHalf at cy -
            // length. For the outer beam at cx 400, cy 300 and length 760, the base runs from 388
            // to 412 and the far edge runs from 310 to 490 at y -460.
            var geometry = new PathGeometry();
            var figure = new PathFigure
            {
                StartPoint = new Point(cx - narrowHalf, cy),
                IsClosed = true
            };

            // Far edge (wide)
            figure.Segments.Add(new LineSegment(new Point(cx - wideHalf, cy - length), true));
            // Points go left base, left far, right far, right base; IsClosed joins the last point
            // back to the start.
            figure.Segments.Add(new LineSegment(new Point(cx + wideHalf, cy - length), true));

            // Near edge (narrow)
            figure.Segments.Add(new LineSegment(new Point(cx + narrowHalf, cy), true));

            geometry.Figures.Add(figure);
            return geometry;
        }

        // --------------------------------------------------------
        //  HELPER: Fade out overlay
        // --------------------------------------------------------
        private void HidePreviewLoader()
        {
            // Returns without animating if the overlay is already collapsed or hidden, so repeated
            // calls start no new fade.
            if (PreviewLoaderOverlay.Visibility != Visibility.Visible)
                return;

            // Always fades from 1 to 0 over 300 ms, whatever the current opacity is.
            var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(300));
            fadeOut.Completed += (s, e) =>
            {
                // The fade holds Opacity at 0 after it ends (WPF's default HoldEnd), until an
                // opacity animation is replaced or removed on the overlay.
                PreviewLoaderOverlay.Visibility = Visibility.Collapsed;
                PreviewLoaderOverlay.Children.Clear();
                PreviewLoaderOverlay.Background = null;
            };

            PreviewLoaderOverlay.BeginAnimation(UIElement.OpacityProperty, fadeOut);
        }
        /// <summary>
        /// Removing the opacity animation with null lets the overlay's base Opacity value apply
        /// again. It then sets the same collapsed, empty state as the fade's completion handler,
        /// without waiting 300 ms.
        /// </summary>
        private void HidePreviewLoaderImmediate()
        {
            // Stop the opacity animation immediately
            PreviewLoaderOverlay.BeginAnimation(
                UIElement.OpacityProperty, null);

            PreviewLoaderOverlay.Visibility = Visibility.Collapsed;
            PreviewLoaderOverlay.Children.Clear();
            PreviewLoaderOverlay.Background = null;
        }

        private void ShowSpinningGradientOverlay()
        {
            // Clearing first keeps repeated calls from stacking gradient rectangles.
            PreviewGradientOverlay.Children.Clear();
            PreviewGradientOverlay.Visibility = Visibility.Visible;

            PreviewGradientOverlay.Opacity = 1;
            // The rectangle stretches to fill the overlay, so the gradient covers it whatever its
            // size.
            var overlayGradient = new Rectangle
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            // Multi-stop gradient with transparent passages between each stop
            var brush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1),
                GradientStops = new GradientStopCollection
    {
        new GradientStop(Color.FromArgb(0,   80,  120, 220), 0.00),
        new GradientStop(Color.FromArgb(30, 100, 140, 255), 0.25),
        new GradientStop(Color.FromArgb(50, 160, 120, 255), 0.45),
        new GradientStop(Color.FromArgb(0,  200, 180, 255), 0.55),
        new GradientStop(Color.FromArgb(30, 255, 200, 120), 0.75),
        new GradientStop(Color.FromArgb(0,  255, 240, 180), 1.00),
    },
                RelativeTransform = new RotateTransform(0, 0.5, 0.5)
            };

            // The stops at 0, 0.55 and 1 are fully transparent, leaving clear bands between the
            // tinted ones. The relative centre (0.5, 0.5) rotates the diagonal gradient about the
            // rectangle's middle at any size.
            overlayGradient.Fill = brush;
            PreviewGradientOverlay.Children.Add(overlayGradient);

            // One full turn every 6 s, repeating forever; it is never stopped explicitly, because
            // the hide method and the next show call remove the rectangle that uses the brush.
            var spinAnim = new DoubleAnimation(0, 360,
                new Duration(TimeSpan.FromSeconds(6)))
            {
                RepeatBehavior = RepeatBehavior.Forever
            };
            ((RotateTransform)brush.RelativeTransform)
                .BeginAnimation(RotateTransform.AngleProperty, spinAnim);
        }

        private void HideSpinningGradientOverlay()
        {
            // Clears any opacity animation on the overlay before collapsing it and dropping the
            // gradient rectangle.
            PreviewGradientOverlay.BeginAnimation(UIElement.OpacityProperty, null);
            PreviewGradientOverlay.Visibility = Visibility.Collapsed;
            PreviewGradientOverlay.Children.Clear();
        }
    }
}
