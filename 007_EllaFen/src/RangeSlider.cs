/*
 * Draws a gray bar with two draggable thumbs on a canvas and holds two values clamped to 0 to 1.
 * Dragging turns the pixel change into a fraction of the track, each setter clamps its value and
 * repositions both thumbs, and any size change repositions them again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace EllaFen
{
    /// <summary>
    /// A track with two thumbs giving a range from 0 to 1: LowerValue never passes UpperValue.
    /// Thumb.DragStarted and Thumb.DragCompleted bubble up from the thumbs.
    /// </summary>
    public class RangeSlider : Grid
    {
        readonly Canvas canvas = new Canvas();
        readonly Thumb lowerThumb = new Thumb { Width = 10, Height = 20 };
        readonly Thumb upperThumb = new Thumb { Width = 10, Height = 20 };
        double lowerValue, upperValue = 1.0;

        public RangeSlider()
        {
            Height = 20;
            Children.Add(new Border { Height = 4, Background = Brushes.Gray, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 5, 0) });
            canvas.Children.Add(lowerThumb);
            canvas.Children.Add(upperThumb);
            Children.Add(canvas);
            // A drag stops at the other value. At a width of 210 the track is 200, so a lower
            // value of 0.2 dragged 50 px becomes 0.45, unless UpperValue is smaller.
            lowerThumb.DragDelta += (s, e) => LowerValue = Math.Min(UpperValue, LowerValue + e.HorizontalChange / TrackWidth);
            upperThumb.DragDelta += (s, e) => UpperValue = Math.Max(LowerValue, UpperValue + e.HorizontalChange / TrackWidth);
            SizeChanged += (s, e) => Arrange();
        }

        /// <summary>
        /// This is the track length in pixels, so a value of 1 puts a thumb's left edge at the far
        /// end. The floor of 1 keeps the drag division finite before layout gives a width.
        /// </summary>
        double TrackWidth => Math.Max(1.0, ActualWidth - lowerThumb.Width);

        public double LowerValue
        {
            get { return lowerValue; }
            set { lowerValue = Math.Max(0.0, Math.Min(1.0, value)); Arrange(); }
        }

        public double UpperValue
        {
            get { return upperValue; }
            set { upperValue = Math.Max(0.0, Math.Min(1.0, value)); Arrange(); }
        }

        void Arrange()
        {
            Canvas.SetLeft(lowerThumb, lowerValue * TrackWidth);
            Canvas.SetLeft(upperThumb, upperValue * TrackWidth);
        }
    }
}
