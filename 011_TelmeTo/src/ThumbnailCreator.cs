/*
 * Grabs a still frame from a video file with the WPF MediaPlayer and turns it into a
 * System.Drawing bitmap or a JPEG file. The player is muted, moved to the 5-second mark and
 * played. The dispatcher is pumped for a fixed delay, then the player is drawn into a 1028x768
 * render target. The render is encoded, decoded into a GDI+ bitmap and, for files, saved at JPEG
 * quality 75. The dispatcher wait needs a WPF dispatcher on the calling thread.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace TelmeTo
{
    public class ThumbnailCreator
    {
        private string OutputFile;
        /// <summary>
        /// Uses a local player and a 1-second wait. Any exception yields null instead of a bitmap.
        /// </summary>
        static Bitmap GetBitmapFromVideo(string strVideoPath)
        {

            try {

                MediaPlayer mp = new MediaPlayer();
                mp = new MediaPlayer();
                mp.Volume = 0;                              // Set Player Volume   
                mp.Open(new Uri(strVideoPath));             // Opem file in MediaPlayer
                mp.Position = new TimeSpan(0, 0, 5);         // Set Position of Media Video
                mp.Play();                                  // Play Media Video in Media Player

                // Get Desired bitmap from Video
                // Animation Thumbnail Image
                WaitWhilePumping(TimeSpan.FromSeconds(1));
                // The video is drawn into this fixed rectangle whatever the clip's own size, so
                // the output is always 1028x768 at 96 DPI.
                int RenderWidth = 1028;           // just Initialize
                int RenderHeight = 768;           // just Initialize

                RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(RenderWidth, RenderHeight, 96, 96, PixelFormats.Pbgra32);
                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    drawingContext.DrawVideo(mp, new Rect(0, 0, RenderWidth, RenderHeight));

                // Captures whatever frame the player is showing once the wait has ended.
                renderTargetBitmap.Render(drawingVisual);

                BitmapFrame bitmapFrame = BitmapFrame.Create(renderTargetBitmap);

                String StrRenderResult = "";
                Bitmap bitMapRenderResult = BitmapToBitmap(bitmapFrame, ".jpg", ref StrRenderResult);

         
                mp.Close();

                return bitMapRenderResult;  // RETURN BITMAP IMAGE
            } catch (Exception ex) { return null; }
            }


        /// <summary>
        /// Uses the instance player and waits 3 seconds before capture. Every exception is
        /// swallowed, so a caller can only tell failure by checking whether the output file exists.
        /// </summary>
        public void CreateThumbnailFile(string strInputFile,string strOutputFile)
        {
            try
            {
                OutputFile = strOutputFile;
                // Replaces the player created with the object, so each call opens a new one.
                mp = new MediaPlayer();
                mp.Volume = 0;                              // Set Player Volume   
                mp.Open(new Uri(strInputFile));             // Opem file in MediaPlayer
                mp.Position = new TimeSpan(0, 0, 5);         // Set Position of Media Video
                mp.Play();                                  // Play Media Video in Media Player

                // Get Desired bitmap from Video
                // Animation Thumbnail Image
                WaitWhilePumping(TimeSpan.FromSeconds(3));
                int RenderWidth = 1028;           // just Initialize
                int RenderHeight = 768;           // just Initialize

                RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(RenderWidth, RenderHeight, 96, 96, PixelFormats.Pbgra32);
                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    drawingContext.DrawVideo(mp, new Rect(0, 0, RenderWidth, RenderHeight));

                renderTargetBitmap.Render(drawingVisual);

                BitmapFrame bitmapFrame = BitmapFrame.Create(renderTargetBitmap);

                String StrRenderResult = "";
                // The frame is first JPEG-encoded in memory here, then encoded again at quality 75
                // when it is saved.
                Bitmap bitMapRenderResult = BitmapToBitmap(bitmapFrame, ".jpg", ref StrRenderResult);

                // Saving image to a .jpg format. 

                saveJpeg(OutputFile, bitMapRenderResult, 75);

                mp.Close();

            }
            catch (Exception ex)
            {
               
            }
        }

        MediaPlayer mp = new MediaPlayer();
      
        /// <summary>
        /// Encodes the WPF frame with the encoder chosen by imgType, then decodes the bytes with
        /// System.Drawing. Only ".bmp", ".gif", ".jpg", ".png" and ".tif" are handled. Any other
        /// value leaves encoder null, and the Frames.Add call throws.
        /// </summary>
        static Bitmap BitmapToBitmap(BitmapFrame bitmap, 
       string imgType, ref String sInfo)
        {
       
            BitmapEncoder encoder = null;
            System.Drawing.Bitmap bMap = null;
            System.Drawing.Bitmap bitmapCopy = null;

            using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
            {
                //From System.Drawing.Imaging.ImageFormat class, get the specified format encoder, create a bitmap frame and add it to the encoder
                switch (imgType)
                {
                    case ".bmp":
                        encoder = new BmpBitmapEncoder(); break;

                    case ".gif":
                        encoder = new GifBitmapEncoder(); break;

                    case ".jpg":
                        encoder = new JpegBitmapEncoder(); break;

                    case ".png":
                        encoder = new PngBitmapEncoder(); break;

                    case ".tif":
                        encoder = new TiffBitmapEncoder(); break;
                }

                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(outStream);
                bMap = new System.Drawing.Bitmap(outStream);// bitmap sZie is 1028X768
                // GDI+ needs the source stream kept open for the life of a Bitmap built from it.
                // This copy lets the result outlive the disposed MemoryStream.
                bitmapCopy = new System.Drawing.Bitmap(bMap);

                // GetBuffer returns the stream's whole underlying array, so the reported "Size
                // [bytes]" is the buffer length, which can exceed the bytes written.
                byte[] tmpBytes = outStream.GetBuffer();

                // Now add some info so that we can get a debug peek of what is happening
                String StrInfo = "";
                StrInfo = StrInfo + "PixelFormat: " + bMap.PixelFormat.ToString() + "\r\n";
                StrInfo = StrInfo + "Size [bytes]: " + tmpBytes.Length.ToString() + "\r\n";
                StrInfo = StrInfo + "Width: " + bMap.Width.ToString() + "\r\n";
                StrInfo = StrInfo + "Height: " + bMap.Height.ToString(); ;

                sInfo = StrInfo;
            }

            return bitmapCopy;
        }
        
       

        /// <summary>
        /// Runs a nested dispatcher frame until the timer's first tick. Messages keep being
        /// processed meanwhile, so the MediaPlayer can open and advance, which a blocking sleep
        /// would not allow.
        /// </summary>
        private static void WaitWhilePumping(TimeSpan delay)
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = delay;
            timer.Tick += (s, e) => { timer.Stop(); frame.Continue = false; };
            timer.Start();
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Quality runs from 0 to 100. If no JPEG encoder is installed the method returns without
        /// writing anything.
        /// </summary>
        static void saveJpeg(string path, Bitmap img, long quality)
        {
            // Encoder parameter for image quality 
            EncoderParameter qualityParam =
                    new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

            // Jpeg image codec 
            ImageCodecInfo jpegCodec = getEncoderInfo("image/jpeg");

            if (jpegCodec == null)
                return;

            EncoderParameters encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;

            img.Save(path, jpegCodec, encoderParams);
        }

        /// <summary>
        /// A linear search by exact MIME string, returning null when no encoder matches.
        /// </summary>
        static ImageCodecInfo getEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;

            encoders = ImageCodecInfo.GetImageEncoders();

            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }

            return null;
        }

    }
}
