/*
 * Reads a photo's pixel size from its first frame. When that frame carries bitmap metadata, it
 * also reads the camera make and model, date taken and title, all set once in the constructor.
 */
using System;
using System.Windows.Media.Imaging;

namespace Calrorio.Controls
{
    /// <summary>
    /// The EXIF values of one photo, read once from the file's first frame.
    /// </summary>
    public class ExifMetadata
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public string CameraManufacturer { get; private set; }
        public string CameraModel { get; private set; }
        public string DateTaken { get; private set; }
        public string Title { get; private set; }

        public ExifMetadata(Uri imageUri)
        {
            // DelayCreation with no caching opens the frame for its size and metadata without
            // decoding the image first.
            BitmapFrame frame = BitmapFrame.Create(imageUri, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            Width = frame.PixelWidth;
            Height = frame.PixelHeight;
            BitmapMetadata metadata = frame.Metadata as BitmapMetadata;
            // Without metadata the size is still set, while the four text values stay null.
            if (metadata == null) return;
            CameraManufacturer = metadata.CameraManufacturer;
            CameraModel = metadata.CameraModel;
            DateTaken = metadata.DateTaken;
            Title = metadata.Title;
        }
    }
}
