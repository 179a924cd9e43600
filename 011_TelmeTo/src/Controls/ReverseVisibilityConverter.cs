/*
 * One-way converter that inverts a Visibility: Visible becomes Collapsed, and any other value
 * (Hidden or Collapsed) becomes Visible. A null value is mapped by the optional parameter, parsed
 * as a Boolean: true or no parameter gives Visible, and false gives Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TelmeTo.Controls
{
    public class ReverseVisibilityConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Any failure falls back to Visible, such as a parameter that is neither "True" nor
            // "False", or a value that is not a Visibility.
            try
            {
                // Targets other than Visibility get null before the parameter is read.
                if (targetType != typeof(System.Windows.Visibility))
                    return null;

                bool defaultValueOnNull = true;
                if (parameter != null)
                {
                    defaultValueOnNull = Boolean.Parse(parameter.ToString());
                }

                if (value == null)
                {
                    if (defaultValueOnNull)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else
                {
                    if (((Visibility)value) == Visibility.Visible)
                        return Visibility.Collapsed;
                    else
                        return Visibility.Visible;
                }
            }
            catch (Exception)
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
