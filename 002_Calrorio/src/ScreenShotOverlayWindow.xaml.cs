/*
 * Provides a topmost overlay, hidden from the taskbar and spanning all monitors, that captures a
 * dragged screen region to a PNG file. Mouse down starts a red rectangle and mouse move resizes
 * it. On release, a region of at least 5 by 5 pixels hides the window and waits briefly. It then
 * copies those screen pixels into a timestamped PNG in the current directory, raises FileSaved
 * with the name, and closes. Escape or a 10-second one-shot timer closes the window without
 * capturing.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System;

namespace Calrorio
{
    public partial class ScreenShotOverlayWindow : Window
    {
        private System.Timers.Timer timer;
        private Point startPoint;
        private System.Windows.Shapes.Rectangle rect;

        // Region fields
        public double RectLeft;
        public double RectTop;
        public double RectWidth;
        public double RectHeight;

        /// <summary>
        /// Holds the relative path of the last PNG written; it is set only inside CaptureAndSave.
        /// </summary>
        public string FileName;

        // Callback delegate
        public delegate void FileSavedCallback(string fileName);
        public event FileSavedCallback FileSaved;

        public ScreenShotOverlayWindow()
        {
            InitializeComponent();

            // Cover all monitors
            var bounds = System.Windows.Forms.Screen.AllScreens
                .Select(x => x.Bounds)
                .Aggregate(System.Drawing.Rectangle.Union);

            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;

            ShowInTaskbar = false;
            Topmost = true;

            // Activating and focusing on load lets PreviewKeyDown receive Escape without the user
            // clicking first.
            Loaded += (s, e) =>
            {
                Activate();
                Focus();
            };

            PreviewKeyDown += ScreenShotOverlayWindow_PreviewKeyDown;
            MouseDown += ScreenShotOverlayWindow_MouseDown;
            MouseUp += ScreenShotOverlayWindow_MouseUp;
            MouseMove += ScreenShotOverlayWindow_MouseMove;

            timer = new System.Timers.Timer(10000);
            timer.Elapsed += Timer_Elapsed;
            timer.AutoReset = false;
            timer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread; it disposes and clears the timer before marshalling Close
        /// to the UI thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            Dispatcher.Invoke(() => Close());
        }

        private void ScreenShotOverlayWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Marking the key handled stops Escape from routing any further before the window
                // closes.
                e.Handled = true;
                Close();
            }
        }
        private void ScreenShotOverlayWindow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (rect != null)
            {
                var currentPoint = e.GetPosition(this);
                double x = Math.Min(startPoint.X, currentPoint.X);
                double y = Math.Min(startPoint.Y, currentPoint.Y);
                double width = Math.Abs(currentPoint.X - startPoint.X);
                double height = Math.Abs(currentPoint.Y - startPoint.Y);
                Canvas.SetLeft(rect, x);
                Canvas.SetTop(rect, y);
                rect.Width = width;
                rect.Height = height;
            }
        }

        private void ScreenShotOverlayWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(this);

            rect = new System.Windows.Shapes.Rectangle
            {
                Stroke = System.Windows.Media.Brushes.Red,
                StrokeThickness = 2,
                Width = 0,
                Height = 0
            };

            canvas.Children.Add(rect);
            Canvas.SetLeft(rect, startPoint.X);
            Canvas.SetTop(rect, startPoint.Y);
        }

        /// <summary>
        /// A release smaller than 5 pixels on either side returns early, leaving the window open
        /// and the small rectangle on the canvas.
        /// </summary>
        private async void ScreenShotOverlayWindow_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Point endPoint = e.GetPosition(this);
            double x = Math.Min(startPoint.X, endPoint.X);
            double y = Math.Min(startPoint.Y, endPoint.Y);
            double w = Math.Abs(endPoint.X - startPoint.X);
            double h = Math.Abs(endPoint.Y - startPoint.Y);

            if (w < 5 || h < 5)
                return;

            int screenLeft = (int)(Left + x);
            int screenTop = (int)(Top + y);
            int screenWidth = (int)w;
            int screenHeight = (int)h;

            // The timer is torn down before the await, so it cannot close the window during the
            // delay or the capture.
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            // Hiding the window and waiting 250 ms takes the overlay and red outline off screen
            // before the pixels are copied.
            Hide();
            await Task.Delay(250);

            CaptureAndSave(screenLeft, screenTop, screenWidth, screenHeight);
            Close();
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private void CaptureAndSave(int screenLeft, int screenTop, int width, int height)
        {
            // CopyFromScreen copies the width-by-height block starting at the desktop point into
            // the bitmap's origin.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.CopyFromScreen(screenLeft, screenTop, 0, 0, new System.Drawing.Size(width, height));
                // GetHbitmap creates a separate GDI handle that the Bitmap does not free, so the
                // finally block releases it with DeleteObject even if encoding throws.
                IntPtr hBitmap = bitmap.GetHbitmap();
                try
                {
                    System.Windows.Media.Imaging.BitmapSource bmpSource =
                        System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                            hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                    // The timestamp has one-second resolution, so two captures in the same second
                    // get the same name, and FileMode.Create overwrites the first.
                    FileName = "Screenshot_" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";

                    using (FileStream stream = new FileStream(FileName, FileMode.Create))
                    {
                        PngBitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmpSource));
                        encoder.Save(stream);
                    }

                    // FileSaved is raised only after the stream is closed; if writing throws, it
                    // is not raised.
                    FileSaved?.Invoke(FileName);
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }
    }
}
