/*
 * Provides a borderless window spanning the union of all monitors, in which the user drags out a
 * screen region. Each mouse press starts a new dashed cyan rectangle, moves resize it, and release
 * either discards it or reports it. A region at least 100 by 100 raises RegionSelected with
 * desktop coordinates and closes the window. Escape or a 10-second one-shot timer closes the
 * window without reporting anything.
 */
using System;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calrorio
{
    public partial class ScreenRegionSelectorWindow : Window
    {
        private Point startPoint;
        private System.Windows.Shapes.Rectangle rect;
        public event RegionSelectedHandler RegionSelected;
        public delegate void RegionSelectedHandler(int left, int top, int width, int height);

        private System.Timers.Timer timer;

        public ScreenRegionSelectorWindow()
        {
            InitializeComponent();

            // Cover all monitors
            var bounds = System.Windows.Forms.Screen.AllScreens
                .Select(x => x.Bounds)
                .Aggregate(System.Drawing.Rectangle.Union);

            // The window takes the union of all monitor bounds; e.g. two 1920x1080 screens side by
            // side at x 0 and 1920 give Left 0 and Width 3840.
            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;

            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;

            // The one-shot timer fires 10 seconds after the window opens, even in the middle of a
            // drag. Elapsed runs on a thread-pool thread, so Close is marshalled through the
            // Dispatcher.
            timer = new System.Timers.Timer(10000);
            timer.Elapsed += (s, e) =>
            {
                Dispatcher.Invoke(() => Close());
            };
            timer.AutoReset = false;
            timer.Start();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
                Close();
        }
        /// <summary>
        /// A new press drops any earlier rectangle, so only one selection is ever on the canvas.
        /// </summary>
        private void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(this);
            if (rect != null)
                canvas.Children.Remove(rect);

            rect = new System.Windows.Shapes.Rectangle
            {
                Stroke = System.Windows.Media.Brushes.Cyan,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection { 6, 3 },
                Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 0, 229, 255)),
                Width = 0,
                Height = 0
            };

            canvas.Children.Add(rect);
            Canvas.SetLeft(rect, startPoint.X);
            Canvas.SetTop(rect, startPoint.Y);
        }

        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (rect == null)
                return;

            var currentPoint = e.GetPosition(this);
            // Min and Abs let the drag go in any direction: start (300,200) to (100,50) gives left
            // 100, top 50, width 200, height 150.
            double x = Math.Min(startPoint.X, currentPoint.X);
            double y = Math.Min(startPoint.Y, currentPoint.Y);
            double width = Math.Abs(currentPoint.X - startPoint.X);
            double height = Math.Abs(currentPoint.Y - startPoint.Y);
            Canvas.SetLeft(rect, x);
            Canvas.SetTop(rect, y);
            rect.Width = width;
            rect.Height = height;
        }

        private void OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (rect == null)
                return;

            var endPoint = e.GetPosition(this);
            double x = Math.Min(startPoint.X, endPoint.X);
            double y = Math.Min(startPoint.Y, endPoint.Y);
            double w = Math.Abs(endPoint.X - startPoint.X);
            double h = Math.Abs(endPoint.Y - startPoint.Y);

            // A selection under 100 pixels in either direction is thrown away, and the window
            // stays open for another try until the timer fires.
            if (w < 100 || h < 100)
            {
                canvas.Children.Remove(rect);
                rect = null;
                return;
            }

            // Send screen coordinates to the callback
            int screenLeft = (int)(Left + x);
            // Adding the window's Left and Top turns window-relative points into desktop
            // coordinates; the int casts truncate any fractional part.
            int screenTop = (int)(Top + y);
            int screenWidth = (int)w;
            int screenHeight = (int)h;

            // Stopping the timer first keeps it from closing the window while RegionSelected
            // handlers run.
            if (timer != null)
            {
                timer.Stop();
            }

            RegionSelected?.Invoke(screenLeft, screenTop, screenWidth, screenHeight);
            Close();
        }
    }
}
