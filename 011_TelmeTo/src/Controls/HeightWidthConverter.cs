/*
 * Adds the numeric offset given as the binding parameter to a bound size and clamps the sum at
 * zero, for double targets only. Any other target type gets null, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelmeTo.Controls
{
    public class HeightWidthConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if ( targetType != typeof( double ) )
            {
                return null;
            }

            // Both the value and the parameter go through ToString and double.Parse with the
            // current thread culture. For example, size 40 with parameter "-50" sums to -10, so 0
            // is returned.
            double size = double.Parse( value.ToString() );
            double offset = double.Parse( parameter.ToString() );
            if ( size + offset > 0d )
            {
                return size + offset;
            }
            return 0d;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
