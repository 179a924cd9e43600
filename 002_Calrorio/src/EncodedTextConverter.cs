/*
 * Converts a bound value to text with HTML entities decoded for display, one way only. Convert
 * yields null when the target type is not string, when the value is null, or when decoding throws,
 * and in that last case the exception is logged first.
 */
using System;
using System.Windows;
using System.Windows.Controls;



using System.Windows.Controls.Primitives;
using System.Security.Policy;

using System.Windows.Data;
using System.Globalization;

using System.Web;

namespace Calrorio
{
   public class EncodedTextConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            
                if (targetType != typeof(string))
                    return null;

                if (value == null)
                    return null;

                try
                {
                    // ToString() lets non-string values through as well; for example "Tom &amp;
                    // Jerry" becomes "Tom & Jerry".
                    return HttpUtility.HtmlDecode(value.ToString());

                }
                catch (Exception ex)
                {
                    App.LogException(ex, "EncodedTextConverter");
                }
                return null;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            
            throw new NotSupportedException();
            
        }

        #endregion
    }

}
