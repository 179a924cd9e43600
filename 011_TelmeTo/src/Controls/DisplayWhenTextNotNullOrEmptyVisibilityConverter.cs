/*
 * One-way converter for bindings to Visibility that shows an element only when the bound value's
 * text is non-empty: null or empty text gives Collapsed, and any other target type gives null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TelmeTo.Controls
{
    public class DisplayWhenTextNotNullOrEmptyVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(System.Windows.Visibility))
                return null;

            if (value == null)
            {
                return Visibility.Collapsed;
            }

            // Non-string values go through ToString, so a bound 0 becomes "0" and the element is
            // shown.
            if (String.IsNullOrEmpty(value.ToString()))
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
