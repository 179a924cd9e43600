/*
 * Chooses a WPF margin from a bound value's text. A value whose string form ends in "png", in any
 * case, gets a uniform Thickness of 150, and anything else gets 5. Non-Thickness targets, a null
 * value and a failure all return null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Calrorio.Converters
{
    public class MarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // this is to try to clean up messages that contain a ragged bottom due to an embedded image
            if (targetType != typeof(System.Windows.Thickness))
                return null;

            if (value == null)
                return null;

            try
            {
                var src = value.ToString();

                // The check is case-insensitive and matches only the end of the text: "Photo.PNG"
                // gives 150, but "image.png?x=1" gives 5.
                var isPNG = src.ToLower().EndsWith("png");

                if (isPNG)
                    return new System.Windows.Thickness(150);
                else
                    return new System.Windows.Thickness(5);
            }

            catch (Exception ex)
            {
                // The exception is logged, and the null return leaves the binding without a margin
                // value.
                App.LogException(ex);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
