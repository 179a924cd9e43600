/*
 * Resolves a channel's locally cached logo for image bindings. The bound value's text picks the
 * channel's storage folder, and the converter returns the cached bitmap of ChannelLogo.jpg, or
 * null when there is none. Conversion works in one direction only, and any exception is logged and
 * turned into null.
 */
using System;
using System.Windows.Data;
using System.IO;
using TelmeTo.ServiceReference;


namespace Calrorio
{
    public class ChannelImageConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any target type other than ImageSource yields null.
            if (targetType != typeof(System.Windows.Media.ImageSource))
                return null;

            try
            {
                if (value == null)
                    return null;

                // The value is used only through ToString, so any bound object whose text is a
                // channel name works.
                string strImagePath = App.GetChannelStoragePath(value.ToString()) + "ChannelLogo.jpg";
                if (File.Exists(strImagePath))
                {
                    return App.LoadCachedBitmap(strImagePath, false);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "ChannelImageConverter2");
                return null;
            }
        }

        bool IsFileOlderThanAppStart(string strFileName)
        {
            FileInfo fi = new FileInfo(strFileName);
            if (!fi.Exists)
                return true;

            // A missing file counts as older; an existing file is older when it was last written
            // before App.AppStartupTime.
            return fi.LastWriteTime < App.AppStartupTime;
        }

        public void LogEvent(string strEvent)
        {
        }

        public bool AvatarIsOlderThanLastChannelUpdate(string strChannelImagePath, TelmeToChannel channel)
        {
            // A null channel gives true. An empty file gives false, and so does a file written
            // before channel.LastUpdate. Only a non-empty file written at or after LastUpdate
            // gives true.
            if (channel == null)
                return true;
            FileInfo fi = new FileInfo(strChannelImagePath);
            if (fi.Length == 0)
                return false;
            if (fi.LastWriteTime < channel.LastUpdate)
                return false;
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the forward direction is supported.
            throw new NotSupportedException();
        }
    }
}
