using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
namespace Calrorio
{
    public class StringToBrushConverter : IValueConverter
    {
        /// <summary>
        /// The default RGB 59, 89, 152 is #3B5998.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 1. Handle the case where the color is a Hex string
            if (value is string hexColor && !string.IsNullOrEmpty(hexColor))
            {
                try
                {
                    // Accepts colour names and hex forms such as #RGB, #RRGGBB and #AARRGGBB; any
                    // parse failure falls through to the default.
                    return (SolidColorBrush)new BrushConverter().ConvertFromString(hexColor);
                }
                catch
                {
                    // If the string isn't a valid hex, fall through to default
                }
            }

            // 2. Return a default color if the value is null or invalid
            return new SolidColorBrush(Color.FromRgb(59, 89, 152));
        }

        /// <summary>
        /// One-way only; a binding that writes back will throw.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
