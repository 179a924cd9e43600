/*
 * Turns an analysis row's Status string into a brush colour for display.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace EmailLibrary
{
    public class StatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Matching is exact and case-sensitive; a non-string value or any other status gets a
            // transparent brush, so unknown states show no colour.
            if (value is string status)
            {
                switch (status)
                {
                    // A new brush is created on every call.
                    case "Success": return new SolidColorBrush(Color.FromRgb(0x18, 0x88, 0x18));
                    case "Error": return new SolidColorBrush(Color.FromRgb(0x88, 0x00, 0x00));
                    case "Processing": return new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x18));
                    case "Timeout": return new SolidColorBrush(Color.FromRgb(0x88, 0x34, 0x18));
                    case "Skipped": return new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
                    default: return new SolidColorBrush(Colors.Transparent);
                }
            }

            return new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Conversion is one-way; a binding that writes back would throw NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
