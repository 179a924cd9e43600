/*
 * Records an open window's name, title, kind, size, position, state and monitor, plus an optional
 * PNG thumbnail, and gathers these records into a timestamped snapshot that round-trips through an
 * indented camelCase JSON file. CreateFromCurrentState asks WindowStateManager for every manager,
 * turns each live window into a WindowInfo through FromWindow and collects the results. SaveToFile
 * and LoadFromFile then write and restore that list. Thumbnails are stored only as Base64 text so
 * they serialize with the rest, and the Thumbnail property decodes them on demand while being kept
 * out of JSON. Query helpers filter a snapshot by name, type or visibility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Calrorio
{
    /// <summary>
    /// Width and height of a window
    /// </summary>
    public class WindowSize
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public WindowSize()
        {
        }

        public WindowSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public override string ToString()
        {
            return $"{Width}x{Height}";
        }
    }

    /// <summary>
    /// Left and top position of a window
    /// </summary>
    public class WindowPosition
    {
        public double Left { get; set; }

        public double Top { get; set; }

        public WindowPosition()
        {
        }

        public WindowPosition(double left, double top)
        {
            Left = left;
            Top = top;
        }

        public override string ToString()
        {
            return $"({Left},{Top})";
        }
    }

    /// <summary>
    /// Information about a tracked window
    /// </summary>
    public class WindowInfo
    {
        /// <summary>
        /// Name/identifier of the window
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Window title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Base64-encoded thumbnail image
        /// </summary>
        public string ThumbnailBase64 { get; set; }

        /// <summary>
        /// Type of window (MainWindow, SlidingFrameWindow, etc.)
        /// </summary>
        public WindowType Type { get; set; }

        /// <summary>
        /// Window width and height
        /// </summary>
        public WindowSize Size { get; set; }

        /// <summary>
        /// Window position (Left, Top)
        /// </summary>
        public WindowPosition Position { get; set; }

        /// <summary>
        /// Window state (Normal, Minimized, Maximized, Hidden)
        /// </summary>
        public TrackedWindowState State { get; set; }

        /// <summary>
        /// Screen/monitor identifier (DeviceName from WpfScreen)
        /// </summary>
        public string ScreenDeviceName { get; set; }

        /// <summary>
        /// Timestamp when window was last captured
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Whether the window is currently visible
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Metadata about the window (custom properties)
        /// </summary>
        public Dictionary<string, string> Metadata { get; set; }

        /// <summary>
        /// System.Text.Json calls this constructor before setting the properties found in the file,
        /// so Size, Position and Metadata stay non-null and IsVisible stays true when the JSON
        /// omits them.
        /// </summary>
        public WindowInfo()
        {
            Size = new WindowSize();
            Position = new WindowPosition();
            Metadata = new Dictionary<string, string>();
            LastUpdated = DateTime.Now;
            IsVisible = true;
        }

        /// <summary>
        /// Create WindowInfo from an existing window
        /// </summary>
        public static WindowInfo FromWindow(Window window, string name = null)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            // The name falls back from the argument to window.Name to the runtime type name. Width
            // or Height is NaN when the window sizes itself, so the rendered size is used instead;
            // for example, Width NaN with ActualWidth 640 records 640.
            var info = new WindowInfo
            {
                Name = name ?? window.Name ?? window.GetType().Name,
                Title = window.Title ?? string.Empty,
                Size = new WindowSize(double.IsNaN(window.Width) ? window.ActualWidth : window.Width,
                    double.IsNaN(window.Height) ? window.ActualHeight : window.Height),
                Position = new WindowPosition(window.Left, window.Top),
                IsVisible = window.IsVisible,
                LastUpdated = DateTime.Now
            };

            // Determine window type
            if (window is MainWindow)
            {
                info.Type = WindowType.MainWindow;
            }
            else if (window is SlidingFrameWindow)
            {
                // The title checks run in order and are case-sensitive, so a title holding both
                // "Email" and "Browser" becomes EmailWindow. A null title or one with no match
                // keeps SlidingFrameWindow.
                info.Type = WindowType.SlidingFrameWindow;
                
                // Try to determine frame type by title
                var frameWindow = window as SlidingFrameWindow;
                if (frameWindow.Title?.Contains("Email") == true)
                    info.Type = WindowType.EmailWindow;
                else if (frameWindow.Title?.Contains("Browser") == true)
                    info.Type = WindowType.BrowserWindow;
                else if (frameWindow.Title?.Contains("Message") == true)
                    info.Type = WindowType.MessageWindow;
            }
            else
            {
                // Only Maximized and Minimized are mapped directly, so Hidden is never produced
                // here and any other WPF state becomes Normal.
                info.Type = WindowType.Other;
            }

            // Get window state
            if (window.WindowState == WindowState.Maximized)
                info.State = TrackedWindowState.Maximized;
            else if (window.WindowState == WindowState.Minimized)
                info.State = TrackedWindowState.Minimized;
            else
                info.State = TrackedWindowState.Normal;

            // Get screen device name
            try
            {
                // A null screen or a lookup that throws records "Unknown" instead of aborting the
                // whole capture.
                var wpfScreen = EllaFen.WpfScreen.GetScreenFrom(window);
                info.ScreenDeviceName = wpfScreen?.DeviceName ?? "Unknown";
            }
            catch
            {
                info.ScreenDeviceName = "Unknown";
            }

            return info;
        }

        /// <summary>
        /// Capture a thumbnail of the window
        /// </summary>
        public void CaptureThumbnail(Window window, int maxWidth = 200, int maxHeight = 150)
        {
            try
            {
                // A null or hidden window clears any earlier thumbnail rather than leaving a stale
                // image.
                if (window == null || !window.IsVisible)
                {
                    ThumbnailBase64 = null;
                    return;
                }

                // Calculate scaled dimensions
                double scaleX = maxWidth / window.ActualWidth;
                // The smaller ratio keeps the aspect ratio and the cap of 1 prevents enlargement.
                // An 800x600 window gives 0.25 and 0.25, so 200x150; 1000x300 gives 0.2 and 0.5,
                // so 200x60; 100x80 gives 2 and 1.875, capped to 1, so 100x80.
                double scaleY = maxHeight / window.ActualHeight;
                double scale = Math.Min(scaleX, scaleY);
                scale = Math.Min(scale, 1.0); // Don't upscale

                // The cast truncates, so a fractional size such as 199.6 becomes 199.
                int thumbWidth = (int)(window.ActualWidth * scale);
                int thumbHeight = (int)(window.ActualHeight * scale);

                // Render window to bitmap
                var rtb = new RenderTargetBitmap(
                    thumbWidth, thumbHeight,
                    96, 96, // DPI
                    PixelFormats.Pbgra32);

                // A VisualBrush of the window fills a rectangle the size of the whole window, and
                // the pushed scale transform shrinks it into the smaller bitmap. Drawing through
                // this DrawingVisual is what lets the transform apply before rendering.
                var dv = new DrawingVisual();
                using (var ctx = dv.RenderOpen())
                {
                    var vb = new VisualBrush(window);
                    ctx.PushTransform(new ScaleTransform(scale, scale));
                    ctx.DrawRectangle(vb, null, new Rect(0, 0, window.ActualWidth, window.ActualHeight));
                }

                // The bitmap uses 96 DPI, so one device-independent unit maps to one pixel in the
                // thumbnail.
                rtb.Render(dv);

                // Encode to PNG and convert to Base64
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtb));

                // The PNG bytes are encoded as Base64 text so the thumbnail can sit in the JSON as
                // a plain string.
                using (var ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    byte[] imageBytes = ms.ToArray();
                    ThumbnailBase64 = Convert.ToBase64String(imageBytes);
                }
            }
            catch (Exception ex)
            {
                // Any rendering or encoding error is logged and leaves the thumbnail null, so the
                // caller gets no image instead of an exception.
                App.LogException(ex, $"CaptureThumbnail for {Name}");
                ThumbnailBase64 = null;
            }
        }

        /// <summary>
        /// Get thumbnail as BitmapImage for WPF binding
        /// </summary>
        [JsonIgnore]
        public BitmapImage Thumbnail
        {
            // Each read decodes a new bitmap from the stored text; nothing is cached between
            // reads.
            get
            {
                if (string.IsNullOrEmpty(ThumbnailBase64))
                    return null;

                try
                {
                    byte[] imageBytes = Convert.FromBase64String(ThumbnailBase64);
                    var bitmap = new BitmapImage();
                    using (var ms = new MemoryStream(imageBytes))
                    {
                        bitmap.BeginInit();
                        // OnLoad reads the whole image during EndInit, which lets the stream be
                        // disposed straight after. Freeze then makes the bitmap read-only so it
                        // can be used from other threads.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = ms;
                        bitmap.EndInit();
                    }
                    bitmap.Freeze();
                    return bitmap;
                }
                catch
                {
                    // Malformed Base64 or undecodable image data yields null, matching the empty
                    // case.
                    return null;
                }
            }
        }

        public override string ToString()
        {
            return $"{Name} ({Type}) - {Title} [{State}] @ {Position} {Size}";
        }
    }

    /// <summary>
    /// Snapshot of all tracked windows
    /// </summary>
    public class WindowStateSnapshot
    {
        /// <summary>
        /// All tracked windows
        /// </summary>
        public List<WindowInfo> Windows { get; set; }

        /// <summary>
        /// Timestamp when snapshot was taken
        /// </summary>
        public DateTime SnapshotTime { get; set; }

        /// <summary>
        /// Application version
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Number of windows in snapshot
        /// </summary>
        public int WindowCount => Windows?.Count ?? 0;

        /// <summary>
        /// The list starts empty so Add works at once. SnapshotTime defaults to construction time
        /// unless it is overwritten.
        /// </summary>
        public WindowStateSnapshot()
        {
            Windows = new List<WindowInfo>();
            SnapshotTime = DateTime.Now;
        }

        /// <summary>
        /// Save snapshot to JSON file
        /// </summary>
        public void SaveToFile(string filePath)
        {
            try
            {
                // With WhenWritingNull, null properties such as a missing thumbnail are left out
                // of the file. Thumbnail is skipped through JsonIgnore, while the read-only
                // WindowCount is still written.
                var options = new System.Text.Json.JsonSerializerOptions
                {
                    WriteIndented = true,
                    PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                };

                string json = System.Text.Json.JsonSerializer.Serialize(this, options);
                File.WriteAllText(filePath, json);

                App.LogEvent($"Window state snapshot saved to {filePath} ({WindowCount} windows)");
            }
            catch (Exception ex)
            {
                App.LogException(ex, $"SaveToFile: {filePath}");
                // After logging, the error is rethrown so callers learn that the save failed,
                // unlike LoadFromFile, which swallows errors.
                throw;
            }
        }

        /// <summary>
        /// Load snapshot from JSON file
        /// </summary>
        public static WindowStateSnapshot LoadFromFile(string filePath)
        {
            try
            {
                // A missing file returns null, the same result as a read or parse failure, so
                // callers cannot tell these cases apart.
                if (!File.Exists(filePath))
                    return null;

                string json = File.ReadAllText(filePath);

                // Case-insensitive matching also accepts files whose property names are not
                // camelCase.
                var options = new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
                    PropertyNameCaseInsensitive = true
                };

                // A file holding the JSON literal null deserializes to null, which is why the log
                // line guards with a null check.
                var snapshot = System.Text.Json.JsonSerializer.Deserialize<WindowStateSnapshot>(json, options);

                App.LogEvent($"Window state snapshot loaded from {filePath} ({snapshot?.WindowCount ?? 0} windows)");

                return snapshot;
            }
            catch (Exception ex)
            {
                App.LogException(ex, $"LoadFromFile: {filePath}");
                return null;
            }
        }

        /// <summary>
        /// Create a snapshot from currently tracked windows
        /// </summary>
        public static WindowStateSnapshot CreateFromCurrentState()
        {
            // The version comes from the executing assembly and becomes "Unknown" when none is
            // available.
            var snapshot = new WindowStateSnapshot
            {
                SnapshotTime = DateTime.Now,
                AppVersion = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetName().Version?.ToString() ?? "Unknown"
            };

            try
            {
                // Managers with no current window are skipped, and each manager's WindowId becomes
                // the record's Name instead of the window's own name.
                foreach (var manager in WindowStateManager.GetAllManagers())
                {
                    var window = manager.GetWindow();
                    if (window != null)
                    {
                        var info = WindowInfo.FromWindow(window, manager.WindowId);
                      snapshot.Windows.Add(info);
                    }
                }

                App.LogEvent($"Created snapshot with {snapshot.WindowCount} windows");
            }
            catch (Exception ex)
            {
                // An exception partway through stops the loop but still returns the windows
                // gathered so far.
                App.LogException(ex, "CreateFromCurrentState");
            }

            return snapshot;
        }

        /// <summary>
        /// Get window by name
        /// </summary>
        public WindowInfo GetWindow(string name)
        {
            // Matching ignores case and returns the first hit, so with duplicate names the earlier
            // entry wins. No match returns null.
            return Windows?.FirstOrDefault(w => 
                string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Get all windows of a specific type
        /// </summary>
        public List<WindowInfo> GetWindowsByType(WindowType type)
        {
            // A null Windows list, which a file containing "windows": null can produce, yields an
            // empty list rather than null.
            return Windows?.Where(w => w.Type == type).ToList() ?? new List<WindowInfo>();
        }

        /// <summary>
        /// Get visible windows only
        /// </summary>
        public List<WindowInfo> GetVisibleWindows()
        {
            // A window must be both marked visible and not in the Hidden state to be included.
            return Windows?.Where(w => w.IsVisible && w.State != TrackedWindowState.Hidden).ToList() 
                ?? new List<WindowInfo>();
        }

        public override string ToString()
        {
            // The time uses a 24-hour clock, for example 14:05:09.
            return $"WindowStateSnapshot: {WindowCount} windows at {SnapshotTime:yyyy-MM-dd HH:mm:ss}";
        }
    }
}
