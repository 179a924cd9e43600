/*
 * Holds two one-way WPF binding converters, since both ConvertBack methods throw.
 * CachedImageConverter resolves an image from its converter parameter by trying a local file, then
 * a cached copy, then a download into the cache; SubtractConverter turns two widths into a
 * non-negative remaining width.
 */
using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Calrorio
{
// Named apart from the namespace Calrorio.Converters (Converters/*.cs), which it hid.
internal class CalrorioConverters
{
}

    /// <summary>
    /// If it can't be accessed, try saving it locally.
    /// </summary>
public class CachedImageConverter : IValueConverter
{
    /// <summary>
    /// The image location comes from the converter parameter, not the bound value, and only
    /// ImageSource targets are answered. A null parameter or an invalid URI throws inside the try;
    /// every failure is logged and yields null.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (targetType != typeof(System.Windows.Media.ImageSource))
        {
            return null;
        }

        try
        {
            string strImageLink = parameter.ToString();
            Uri ImageURL = new Uri(strImageLink);
            string strStorage = App.GetCachedImagesStoragePath("");
            if (File.Exists(strImageLink))
                return new BitmapImage(ImageURL);
            else
            {
                // The cache name is only the last segment of the URI path, so a path ending
                // /img/a.png is stored as a.png, joined to the storage path with no separator
                // added.
                string strName = Path.GetFileName(ImageURL.AbsolutePath);
                string strLocalSave = strStorage + strName;
                if (File.Exists(strLocalSave))
                    return new BitmapImage(new Uri(strLocalSave));
                else
                {
                    TelmeTo.SSFile.DownloadFile(strImageLink, strLocalSave, null);
                    // After downloading into the cache, the image is still loaded from the
                    // original link; the cached copy serves later conversions.
                    return new BitmapImage(new Uri(strImageLink));
                }
            }
        }
        catch (Exception e)
        {
            App.LogException(e, null);
            App.LogEvent("CachedImageConverter:Convert-exception " + e.Message);
            return null;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

public class SubtractConverter : System.Windows.Data.IMultiValueConverter
{
    /// <summary>
    /// Widths 300 and 10 give 270; widths 25 and 10 give -5, which is clamped to 0. The conditional
    /// mixes double and int, so the 0 branch is also returned as a boxed double.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (values.Length < 2 || !(values[0] is double) || !(values[1] is double))
            return 0d;

        double totalWidth = (double)values[0];
        double borderWidth = (double)values[1];

        double desired = totalWidth - borderWidth - 20;

        return desired > 0 ? desired : 0;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
} // namespace
