/*
 * Two one-way WPF binding converters for tab headers. One sizes each header from the tab control's
 * width and item count, and the other extracts the text of a TextBlock header. Both throw
 * NotSupportedException on ConvertBack.
 */
namespace Calrorio
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class TabSizeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TabControl tabControl = values[0] as TabControl;
            double defaultMultiplier = 2;
            // Below 1300 units wide, headers share the full width; wider controls give each header
            // half its share, so 1600 wide with 4 tabs gives 200, returned as 199.
            if (tabControl.ActualWidth<1300)
            {
                defaultMultiplier = 1;
            }
            double width = tabControl.ActualWidth / (tabControl.Items.Count * defaultMultiplier);
            // One unit is taken off each header, and a share of 1 or less yields 0, so the
            // returned width is never negative.
            return width <= 1 ? 0 : width - 1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class TabHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Yields the text only for a string target; any value that is not a TextBlock gives
            // null.
            if (targetType != typeof(string))
                return null;
            TextBlock textBlock = value as TextBlock;
            return textBlock != null ? textBlock.Text : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
