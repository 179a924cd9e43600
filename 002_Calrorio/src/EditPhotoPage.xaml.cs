/*
 * Provides a photo editing page that loads an image file and lets the user rotate, flip, crop,
 * pick a named colour filter and adjust brightness, contrast and saturation, then writes the
 * result to a new file beside the original. Every change funnels into RenderPreview. It rebuilds
 * the transformed bitmap from _originalBitmap via ApplyTransforms and, when any filter or slider
 * is active, runs ApplyAdjustments over a BGRA copy of the pixels. Slider changes go through a
 * short one-shot timer so a drag renders once, while buttons render immediately. Cropping replaces
 * _originalBitmap with a cut of the transformed image, and saving repeats the render pipeline
 * before choosing an encoder from the file extension.
 */
namespace Calrorio
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    public partial class EditPhotoPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Kept so Reset can reload the image from disk and Save can build the output name in the
        /// same folder.
        /// </summary>
        string _originalFilePath;
        /// <summary>
        /// Base image for every transform pass; starts as the decoded file and is replaced by each
        /// successful crop.
        /// </summary>
        BitmapSource _originalBitmap;
        BitmapSource _workingBitmap; // after transforms, before pixel-level adjustments
        int _rotation = 0; // 0, 90, 180, 270
        bool _flipH = false;
        bool _flipV = false;
        /// <summary>
        /// Matched against the switch in ApplyAdjustments; "none" or any unmatched name leaves the
        /// preset step as a no-op.
        /// </summary>
        string _filter = "none";

        // Crop state
        bool _isCropping = false;
        /// <summary>
        /// Mouse-down point in ImageContainer coordinates; the crop rectangle is always drawn
        /// between it and the current pointer.
        /// </summary>
        Point _cropStart;
        bool _isDragging = false;
        /// <summary>
        /// Set while Reset writes the three sliders so their ValueChanged events queue no renders;
        /// LoadImage renders once afterwards.
        /// </summary>
        bool _suppressSliderUpdate = false;
        /// <summary>
        /// Debounces slider changes: each change restarts the 50 ms interval, and the tick stops
        /// the timer before rendering, so a burst of changes renders once after it pauses.
        /// </summary>
        DispatcherTimer _renderTimer;

        /// <summary>
        /// Set only after the edited image has been written; stays null if the editor closes
        /// without a successful save.
        /// </summary>
        public string SavedFilePath { get; private set; }

        public EditPhotoPage(string filePath)
        {
            // Controls must exist before LoadImage, because RenderPreview reads the sliders and
            // sets PreviewImage.
            InitializeComponent();
            _originalFilePath = filePath;
            LoadImage(filePath);

            // Created after the first render; AdjustmentSlider_ValueChanged returns while
            // _originalBitmap is still null, so slider events raised during InitializeComponent
            // never touch the timer.
            _renderTimer = new DispatcherTimer();
            _renderTimer.Interval = TimeSpan.FromMilliseconds(50);
            _renderTimer.Tick += (s, e) =>  { _renderTimer.Stop(); RenderPreview(); };
        }

        void LoadImage(string path)
        {
            var bmp = new BitmapImage();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                bmp.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                // right after without losing pixel data.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();
                bmp.Freeze();
            }
            _originalBitmap = bmp;
            _workingBitmap = bmp;
            RenderPreview();
        }

        /// <summary>
        /// Rebuilds _workingBitmap from _originalBitmap on every call, so transforms never stack on
        /// an earlier result; rotation comes first and the flip acts on the rotated image.
        /// </summary>
        void ApplyTransforms()
        {
            BitmapSource source = _originalBitmap;

            // Rotation
            if (_rotation != 0)
            {
                // A quarter turn of 90 or 270 swaps PixelWidth and PixelHeight, which the pixel
                // buffer sizing and the crop scaling later read from _workingBitmap.
                source = new TransformedBitmap(source, new RotateTransform(_rotation));
            }

            // Flip
            if (_flipH || _flipV)
            {
                double sx = _flipH ? -1 : 1;
                double sy = _flipV ? -1 : 1;
                // A scale of -1 mirrors along that axis; only _flipV set gives ScaleTransform(1,
                // -1).
                source = new TransformedBitmap(source, new ScaleTransform(sx, sy));
            }

            source.Freeze();
            _workingBitmap = source;
        }

        /// <summary>
        /// Shows either the transformed bitmap as is or an adjusted copy; called after every button
        /// change and from the timer tick for slider changes.
        /// </summary>
        void RenderPreview()
        {
            ApplyTransforms();

            // Get adjustment values
            double brightness = BrightnessSlider.Value;
            double contrast = ContrastSlider.Value;
            double saturation = SaturationSlider.Value;

            // When every setting is neutral the full-image copy is skipped and the transformed
            // bitmap is shown directly.
            if (!NeedsPixelProcessing())
            {
                PreviewImage.Source = _workingBitmap;
                return;
            }

            // Convert to BGRA32 for pixel manipulation
            BitmapSource bmp = _workingBitmap;
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            // Four bytes per pixel matches Bgra32, the only format copied directly.
            // Every other format is converted to Bgra32 first so the stride holds.
            int stride = width * 4;
            // An 800 by 600 image gives stride 3200 and a buffer of 1,920,000 bytes.
            byte[] pixels = new byte[stride * height];

            // Bgr32 is converted as well, so its padding byte is replaced by an opaque
            // alpha.
            if (bmp.Format != PixelFormats.Bgra32)
            {
                var converted = new FormatConvertedBitmap(bmp, PixelFormats.Bgra32, null, 0);
                converted.Freeze();
                converted.CopyPixels(pixels, stride, 0);
            }
            else
            {
                bmp.CopyPixels(pixels, stride, 0);
            }

            // Modifies the buffer in place; only the blue, green and red bytes change.
            ApplyAdjustments(pixels, brightness, contrast, saturation, _filter);

            // Wraps the adjusted buffer as a new Bgra32 bitmap with the source DPI, so it displays
            // at the same size as the unadjusted image.
            var result = BitmapSource.Create(width, height, bmp.DpiX, bmp.DpiY,
                PixelFormats.Bgra32, null, pixels, stride);
            result.Freeze();

            PreviewImage.Source = result;
        }

        /// <summary>
        /// The same test gates the pixel pass in both RenderPreview and SaveButton_Click, so
        /// preview and saved file follow the same path.
        /// </summary>
        bool NeedsPixelProcessing()
        {
            return BrightnessSlider.Value != 0 || ContrastSlider.Value != 0 ||
                   SaturationSlider.Value != 0 || _filter != "none";
        }

        /// <summary>
        /// Works on consecutive BGRA quads in a fixed order: filter preset, saturation, contrast,
        /// brightness, then one clamp to 0..255; intermediate values may leave that range until the
        /// final clamp.
        /// </summary>
        static void ApplyAdjustments(byte[] pixels, double brightness, double contrast, double saturation, string filter)
        {
            // Pre-compute contrast factor
            double contrastFactor = (259.0 * (contrast + 255.0)) / (255.0 * (259.0 - contrast));
            // Saturation 50 gives 1.5, pushing channels away from their luminance; -100 gives 0,
            // collapsing every pixel to grey.
            double satFactor = 1.0 + saturation / 100.0;

            for (int i = 0; i < pixels.Length; i += 4)
            {
                // In Bgra32, index i is blue, i+1 green and i+2 red; i+3 is alpha and is never
                // read.
                double b = pixels[i], g = pixels[i + 1], r = pixels[i + 2];

                // Apply filter presets first
                switch (filter)
                {
                    case "grayscale":
                        // Rec. 601 luma weights; the dramatic preset and the saturation step use
                        // the same weights.
                        double gray = 0.299 * r + 0.587 * g + 0.114 * b;
                        b = r = g = gray;
                        break;
                    case "sepia":
                        double tr = Math.Min(255, r * 0.393 + g * 0.769 + b * 0.189);
                        double tg = Math.Min(255, r * 0.349 + g * 0.686 + b * 0.168);
                        double tb = Math.Min(255, r * 0.272 + g * 0.534 + b * 0.131);
                        b = tb; g = tg; r = tr;
                        break;
                    case "warm":
                        r = Math.Min(255, r + 20);
                        g = Math.Min(255, g + 10);
                        b = Math.Max(0, b - 15);
                        break;
                    case "cool":
                        r = Math.Max(0, r - 15);
                        g = Math.Min(255, g + 5);
                        b = Math.Min(255, b + 20);
                        break;
                    case "vintage":
                        double nr = Math.Min(255, r * 0.6 + g * 0.35 + b * 0.1 + 40);
                        double ng = Math.Min(255, r * 0.2 + g * 0.6 + b * 0.15 + 20);
                        double nb = Math.Min(255, r * 0.1 + g * 0.2 + b * 0.5 + 10);
                        b = nb; g = ng; r = nr;
                        break;
                    case "fade":
                        // Compresses the range to 40..244, lifting shadows: 0 becomes 40 and 255
                        // becomes 244.
                        r = r * 0.8 + 40;
                        g = g * 0.8 + 40;
                        b = b * 0.8 + 40;
                        break;
                    case "dramatic":
                        // Blends 30% toward grey, then stretches around 128 by 1.4; values outside
                        // 0..255 are left to the final clamp.
                        double dgray = 0.299 * r + 0.587 * g + 0.114 * b;
                        r = r * 0.7 + dgray * 0.3;
                        g = g * 0.7 + dgray * 0.3;
                        b = b * 0.7 + dgray * 0.3;
                        // Boost contrast inline
                        double dcf = 1.4;
                        r = (r - 128) * dcf + 128;
                        g = (g - 128) * dcf + 128;
                        b = (b - 128) * dcf + 128;
                        break;
                    case "bright":
                        r = Math.Min(255, r * 1.15 + 15);
                        g = Math.Min(255, g * 1.15 + 15);
                        b = Math.Min(255, b * 1.15 + 15);
                        break;
                }

                // Saturation adjustment
                if (saturation != 0)
                {
                    // Luminance of the already filtered colour, so saturation builds on the preset
                    // rather than on the source pixel.
                    double lum = 0.299 * r + 0.587 * g + 0.114 * b;
                    r = lum + (r - lum) * satFactor;
                    g = lum + (g - lum) * satFactor;
                    b = lum + (b - lum) * satFactor;
                }

                // Contrast adjustment
                if (contrast != 0)
                {
                    r = contrastFactor * (r - 128) + 128;
                    g = contrastFactor * (g - 128) + 128;
                    b = contrastFactor * (b - 128) + 128;
                }

                // Brightness adjustment (applied last)
                if (brightness != 0)
                {
                    // The slider value times 2.55 turns 100 into a full 255 shift; a value of 20
                    // adds 51 to each channel.
                    r += brightness * 2.55;
                    g += brightness * 2.55;
                    b += brightness * 2.55;
                }

                // Clamp and write back BGRA
                pixels[i] = (byte)Math.Max(0, Math.Min(255, b));
                pixels[i + 1] = (byte)Math.Max(0, Math.Min(255, g));
                pixels[i + 2] = (byte)Math.Max(0, Math.Min(255, r));
                // Alpha stays unchanged
            }
        }

        // --- Rotation/Flip ---
        private void RotateCW_Click(object sender, RoutedEventArgs e)
        {
            // Adds a quarter turn clockwise; 270 wraps to 0.
            _rotation = (_rotation + 90) % 360;
            RenderPreview();
        }

        private void RotateCCW_Click(object sender, RoutedEventArgs e)
        {
            // Adding 270 modulo 360 turns back a quarter while staying non-negative: 0 becomes 270
            // and 90 becomes 0.
            _rotation = (_rotation + 270) % 360;
            RenderPreview();
        }

        private void FlipH_Click(object sender, RoutedEventArgs e)
        {
            _flipH = !_flipH;
            RenderPreview();
        }

        private void FlipV_Click(object sender, RoutedEventArgs e)
        {
            _flipV = !_flipV;
            RenderPreview();
        }

        // --- Adjustments ---
        private void AdjustmentSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignored during Reset and before an image is loaded; otherwise Stop then Start
            // restarts the interval, so only the last change in a burst renders.
            if (_suppressSliderUpdate || _originalBitmap == null) return;
            _renderTimer.Stop();
            _renderTimer.Start();
        }

        // --- Filters ---
        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The button's Tag holds the filter name; a button without a string Tag selects
            // "none".
            _filter = btn.Tag as string ?? "none";

            // Update visual selection
            foreach (var child in FiltersPanel.Children)
            {
                if (child is Button b)
                    b.Style = (Style)Resources["FilterButton"];
            }
            btn.Style = (Style)Resources["ActiveFilterButton"];

            // Filter changes render at once instead of going through the timer.
            RenderPreview();
        }

        // --- Crop ---
        private void CropButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the overlay canvas with the rectangle hidden until a drag starts, and swaps
            // the Crop button for Apply and Cancel.
            _isCropping = true;
            CropCanvas.Visibility = Visibility.Visible;
            CropRect.Visibility = Visibility.Collapsed;
            CropButton.Visibility = Visibility.Collapsed;
            ApplyCropButton.Visibility = Visibility.Visible;
            CancelCropButton.Visibility = Visibility.Visible;
            ImageContainer.Cursor = Cursors.Cross;
        }

        private void CancelCrop_Click(object sender, RoutedEventArgs e)
        {
            ExitCropMode();
        }

        /// <summary>
        /// Restores the non-crop layout and cursor, and also clears a drag left in progress; used
        /// by Cancel and by every exit of ApplyCrop_Click.
        /// </summary>
        void ExitCropMode()
        {
            _isCropping = false;
            _isDragging = false;
            CropCanvas.Visibility = Visibility.Collapsed;
            CropRect.Visibility = Visibility.Collapsed;
            CropButton.Visibility = Visibility.Visible;
            ApplyCropButton.Visibility = Visibility.Collapsed;
            CancelCropButton.Visibility = Visibility.Collapsed;
            ImageContainer.Cursor = Cursors.Arrow;
        }

        private void ImageContainer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isCropping) return;
            // Positions are taken relative to ImageContainer; ApplyCrop_Click later subtracts the
            // preview image's offset within this space.
            _cropStart = e.GetPosition(ImageContainer);
            _isDragging = true;
            CropRect.Visibility = Visibility.Visible;
            Canvas.SetLeft(CropRect, _cropStart.X);
            Canvas.SetTop(CropRect, _cropStart.Y);
            CropRect.Width = 0;
            CropRect.Height = 0;
            // Capture keeps MouseMove and MouseLeftButtonUp arriving even if the pointer leaves
            // the container during the drag.
            ImageContainer.CaptureMouse();
        }

        private void ImageContainer_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging) return;

            Point current = e.GetPosition(ImageContainer);
            // Min and Abs normalise the rectangle so dragging up or left works: start (100,80) and
            // current (40,120) give x 40, y 80, width 60, height 40.
            double x = Math.Min(_cropStart.X, current.X);
            double y = Math.Min(_cropStart.Y, current.Y);
            double w = Math.Abs(current.X - _cropStart.X);
            double h = Math.Abs(current.Y - _cropStart.Y);

            Canvas.SetLeft(CropRect, x);
            Canvas.SetTop(CropRect, y);
            CropRect.Width = w;
            CropRect.Height = h;
        }

        private void ImageContainer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragging) return;
            _isDragging = false;
            // The rectangle stays visible after release so Apply can read it.
            ImageContainer.ReleaseMouseCapture();
        }

        private void ApplyCrop_Click(object sender, RoutedEventArgs e)
        {
            // No rectangle, or one under 5 units on either side, is treated as a cancelled crop.
            if (CropRect.Visibility != Visibility.Visible || CropRect.Width < 5 || CropRect.Height < 5)
            {
                ExitCropMode();
                return;
            }

            // Calculate crop in image coordinates
            double canvasW = PreviewImage.ActualWidth;
            double canvasH = PreviewImage.ActualHeight;

            // Get offset of the preview image within the container
            Point imageOffset = PreviewImage.TranslatePoint(new Point(0, 0), ImageContainer);

            double cropX = Canvas.GetLeft(CropRect) - imageOffset.X;
            double cropY = Canvas.GetTop(CropRect) - imageOffset.Y;
            double cropW = CropRect.Width;
            double cropH = CropRect.Height;

            // Clamp to image bounds
            cropX = Math.Max(0, cropX);
            cropY = Math.Max(0, cropY);
            cropW = Math.Min(cropW, canvasW - cropX);
            cropH = Math.Min(cropH, canvasH - cropY);

            if (cropW < 5 || cropH < 5)
            {
                ExitCropMode();
                return;
            }

            // Scale to actual pixel coordinates
            var img = _workingBitmap;
            if (img == null) { ExitCropMode(); return; }

            // Pixels per displayed unit on each axis; a 1200-pixel-wide image shown 400 wide gives
            // 3, so a crop at x 50 with width 100 becomes pixel x 150 with width 300.
            double scaleX = img.PixelWidth / canvasW;
            double scaleY = img.PixelHeight / canvasH;

            int pxX = (int)(cropX * scaleX);
            int pxY = (int)(cropY * scaleY);
            int pxW = (int)(cropW * scaleX);
            int pxH = (int)(cropH * scaleY);

            // Clamp
            pxX = Math.Max(0, Math.Min(pxX, img.PixelWidth - 1));
            pxY = Math.Max(0, Math.Min(pxY, img.PixelHeight - 1));
            pxW = Math.Max(1, Math.Min(pxW, img.PixelWidth - pxX));
            pxH = Math.Max(1, Math.Min(pxH, img.PixelHeight - pxY));

            try
            {
                // Crops the transformed image and makes it the new base; rotation and flips are
                // reset because they are already in the cropped pixels, while filter and slider
                // settings remain and reapply on render.
                var cropped = new CroppedBitmap(img, new Int32Rect(pxX, pxY, pxW, pxH));
                cropped.Freeze();
                _originalBitmap = cropped;
                _rotation = 0;
                _flipH = false;
                _flipV = false;
            }
            catch { }

            // Crop mode ends and the preview is redrawn whether or not the crop succeeded.
            ExitCropMode();
            RenderPreview();
        }

        // --- Reset ---
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears every setting; the final LoadImage rereads the file, which also discards any
            // crops, and renders once.
            _rotation = 0;
            _flipH = false;
            _flipV = false;
            _filter = "none";
            _suppressSliderUpdate = true;
            BrightnessSlider.Value = 0;
            ContrastSlider.Value = 0;
            SaturationSlider.Value = 0;
            _suppressSliderUpdate = false;

            // Reset filter visual
            foreach (var child in FiltersPanel.Children)
            {
                if (child is Button b)
                    b.Style = (Style)Resources["FilterButton"];
            }
            // Marks FilterNone active to match _filter being "none".
            FilterNone.Style = (Style)Resources["ActiveFilterButton"];

            // Reload original
            LoadImage(_originalFilePath);
        }

        // --- Save ---
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Apply transforms and pixel adjustments to get final output
                ApplyTransforms();

                BitmapSource finalBitmap = _workingBitmap;

                if (NeedsPixelProcessing())
                {
                    // Process pixels on the transformed image
                    int width = _workingBitmap.PixelWidth;
                    int height = _workingBitmap.PixelHeight;
                    int stride = width * 4;
                    byte[] pixels = new byte[stride * height];

                    if (_workingBitmap.Format != PixelFormats.Bgra32)
                    {
                        var converted = new FormatConvertedBitmap(_workingBitmap, PixelFormats.Bgra32, null, 0);
                        converted.Freeze();
                        converted.CopyPixels(pixels, stride, 0);
                    }
                    else
                    {
                        _workingBitmap.CopyPixels(pixels, stride, 0);
                    }

                    ApplyAdjustments(pixels, BrightnessSlider.Value, ContrastSlider.Value, SaturationSlider.Value, _filter);

                    finalBitmap = BitmapSource.Create(width, height, _workingBitmap.DpiX, _workingBitmap.DpiY,
                        PixelFormats.Bgra32, null, pixels, stride);
                    finalBitmap.Freeze();
                }

                // Save file -- save as new file with "_edited" suffix
                string dir = Path.GetDirectoryName(_originalFilePath);
                string name = Path.GetFileNameWithoutExtension(_originalFilePath);
                string ext = Path.GetExtension(_originalFilePath);
                // photo.jpg becomes photo_edited.jpg, then photo_edited1.jpg, photo_edited2.jpg
                // and so on while earlier names exist, so an existing file is never replaced.
                string outputPath = Path.Combine(dir, name + "_edited" + ext);

                // Handle duplicate names
                int counter = 1;
                while (File.Exists(outputPath))
                {
                    outputPath = Path.Combine(dir, name + "_edited" + counter + ext);
                    counter++;
                }

                BitmapEncoder encoder;
                // The encoder follows the lower-cased source extension; any extension other than
                // png, bmp or gif gets JPEG data at quality 95.
                string extLower = ext.ToLower();
                switch (extLower)
                {
                    case ".png":
                        encoder = new PngBitmapEncoder();
                        break;
                    case ".bmp":
                        encoder = new BmpBitmapEncoder();
                        break;
                    case ".gif":
                        encoder = new GifBitmapEncoder();
                        break;
                    default: // jpg, jpeg
                        var jpgEncoder = new JpegBitmapEncoder();
                        jpgEncoder.QualityLevel = 95;
                        encoder = jpgEncoder;
                        break;
                }

                encoder.Frames.Add(BitmapFrame.Create(finalBitmap));
                using (var stream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(stream);
                }

                // Recorded only after the encoder has finished; any exception skips this and the
                // close, shows the message, and leaves the editor open.
                SavedFilePath = outputPath;

                // Close the editor
                CloseEditor();
            }
            catch (Exception ex)
            {
                MessageWindow.ShowMessageWindow("Could not save: " + ex.Message);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseEditor();
        }

        void CloseEditor()
        {
            // Closes only when hosted in a FadingFrameWindow; otherwise the call does nothing.
            var win = Window.GetWindow(this) as FadingFrameWindow;
            win?.CloseWindow();
        }
    }
}
