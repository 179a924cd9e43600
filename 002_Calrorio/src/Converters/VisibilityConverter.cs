/*
 * Maps a bound bool to Visible or Collapsed. The converter parameter, parsed as a bool, picks
 * which state shows. Any failure is logged and falls back to Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Calrorio.Converters
{
    public class VisibilityConverter : IValueConverter
    {
        // For specialized cases we need to handle in the markup

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only things that are Visibility can be converted
                if (targetType != typeof(System.Windows.Visibility))
                    return null;

                // The parameter must be text that Boolean.Parse accepts, such as "True" or
                // "false". A null parameter throws here and ends in the catch.
                var visibleWhenTrue = System.Boolean.Parse(parameter.ToString());

                // the parameter is a boolean value that is to be inverted

                if ((bool)value == true)
                {
                    // With value true, parameter "True" gives Visible and "False" gives Collapsed.
                    if (visibleWhenTrue == true)
                        return System.Windows.Visibility.Visible;
                    else
                        return System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // With value false the mapping is inverted: parameter "True" gives Collapsed
                    // and "False" gives Visible.
                    if (visibleWhenTrue == true)
                        return System.Windows.Visibility.Collapsed;
                    else
                        return System.Windows.Visibility.Visible;

                }
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                // A non-bool value, a bad parameter or a wrong target type after the parse all
                // land here, so the element stays shown.
                return System.Windows.Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
