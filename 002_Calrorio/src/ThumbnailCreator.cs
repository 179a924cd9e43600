using System;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Class used to create thumbnails.
    /// </summary>
    public class ThumbnailCreator
    {
        /// <summary>
        /// Function that creates a jpeg thumbnail from a video file.
        /// </summary>
        /// <param name="strInputFile"></param>
        /// <param name="strOutputFile"></param>
        public static void CreateThumbnailFile(string strInputFile, string strOutputFile)
        {
            // The player is opened and drawn only after the media has loaded.
            System.Windows.Media.MediaPlayer viMediaPlayer = new System.Windows.Media.MediaPlayer();
            viMediaPlayer.ScrubbingEnabled = true;
            DispatcherFrame viOpenFrame = new DispatcherFrame();
            viMediaPlayer.MediaOpened += delegate { viOpenFrame.Continue = false; };
            viMediaPlayer.MediaFailed += delegate { viOpenFrame.Continue = false; };
            viMediaPlayer.Open(new Uri(strInputFile));
            viMediaPlayer.Pause();
            Dispatcher.PushFrame(viOpenFrame);

            // The thumbnail size is fixed at 320 x 240, and the video is stretched into that
            // rectangle below.
            RenderTargetBitmap viRenderTargetBitmap = new RenderTargetBitmap(320, 240, 0, 0, System.Windows.Media.PixelFormats.Pbgra32);
            DrawingVisual viDrawingVisual = new DrawingVisual();

            DrawingContext vdrawingContext = viDrawingVisual.RenderOpen();
            vdrawingContext.DrawVideo(viMediaPlayer, new Rect(0, 0, 320, 240));
            vdrawingContext.Close();

            viRenderTargetBitmap.Render(viDrawingVisual);
            System.Windows.Controls.Image viSnapshotResult = new System.Windows.Controls.Image();
            BitmapFrame frame = BitmapFrame.Create(viRenderTargetBitmap);

            string info = "";
            // The info text is not used by this caller.
            System.Drawing.Bitmap viTmpBitmap = BitmapToBitmap(frame, ".jpg", ref info);

            // @quality - 0 to 100 - the higher is a better.// 70 - 80 is enough for the most cases.
            saveJpeg(strOutputFile, viTmpBitmap, 100);
        }

        /// <summary>
        /// Function that converts any BitmapSource to native Bitmap with different output formats (BMP, JPG, PNG, TIF, GIF).
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="imgType"></param>
        /// <param name="sInfo"></param>
        /// <returns></returns>
        static Bitmap BitmapToBitmap(BitmapSource bitmap, string imgType, ref string sInfo)
        {
            // Only ".bmp", ".gif", ".jpg", ".png" and ".tif" are matched, and the match is
            // case-sensitive.
            BitmapEncoder viTmpEncoder = null;
            System.Drawing.Bitmap viTmpBitmap = null;
            System.Drawing.Bitmap viBitmap = null;

            using (MemoryStream viMemStream = new MemoryStream())
            {
                switch (imgType)
                {
                    case (".bmp"):
                        viTmpEncoder = new BmpBitmapEncoder();
                        break;
                    case (".gif"):
                        viTmpEncoder = new GifBitmapEncoder();
                        break;
                    case (".jpg"):
                        viTmpEncoder = new JpegBitmapEncoder();
                        break;
                    case (".png"):
                        viTmpEncoder = new PngBitmapEncoder();
                        break;
                    case (".tif"):
                        viTmpEncoder = new TiffBitmapEncoder();
                        break;
                }

                // The WPF image is encoded into memory so that System.Drawing can decode it again
                // as a GDI+ bitmap.
                viTmpEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                viTmpEncoder.Save(viMemStream);

                viTmpBitmap = new System.Drawing.Bitmap(viMemStream);
                // A GDI+ bitmap read from a stream needs that stream to stay open. The copy breaks
                // that tie, so it stays usable after the using block disposes the stream.
                viBitmap = new System.Drawing.Bitmap(viTmpBitmap);

                // GetBuffer returns the stream's internal array, whose length can be larger than
                // the bytes written.
                byte[] bmpBytes = viMemStream.GetBuffer();

                sInfo = "";
                sInfo = sInfo.Insert(sInfo.Length, "PixelFormat: " + viTmpBitmap.PixelFormat.ToString() + "\r\n");
                sInfo = sInfo.Insert(sInfo.Length, "Size [bytes]: " + bmpBytes.Length.ToString() + "\r\n");
                sInfo = sInfo.Insert(sInfo.Length, "Width: " + viTmpBitmap.Width.ToString() + "\r\n");
                sInfo = sInfo.Insert(sInfo.Length, "Height: " + viTmpBitmap.Height.ToString());
            }

            return viBitmap;
        }

        /// <summary>
        /// Saves the file to jpeg.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="img"></param>
        /// <param name="quality"></param>
        private static void saveJpeg(string path, Bitmap img, long quality)
        {
            EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            ImageCodecInfo jpegCodec = getEncoderInfo("image/jpeg");

            // When no JPEG encoder is installed, nothing is written and no error is raised.
            if (jpegCodec == null)
                return;

            EncoderParameters encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;
            img.Save(path, jpegCodec, encoderParams);
        }

        /// <summary>
        /// Returns the image codec with the given mime type
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        private static ImageCodecInfo getEncoderInfo(string mimeType)
        {
            // Get image codecs for all image formats
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            // Find the correct image codec
            for (int i = 0; i < codecs.Length; i++)
                if (codecs[i].MimeType == mimeType)
                    return codecs[i];
            return null;
        }
    }

}
