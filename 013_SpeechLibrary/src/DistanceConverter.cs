/*
 * Converts a ListBoxItem into how many positions it sits from its ListBox's selected item.
 * Anything that is not an item inside a ListBox yields 0, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;

namespace SpeechLibrary
{
    public class DistanceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not ListBoxItem item) return 0;

            if (ItemsControl.ItemsControlFromItemContainer(item) is not ListBox list) return 0;

            int selectedIndex = list.SelectedIndex;
            // Item 5 with item 2 selected gives 3; with nothing selected the index is -1, so item
            // 0 gives 1.
            return Math.Abs(list.ItemContainerGenerator.IndexFromContainer(item) - selectedIndex);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
