/*
 * Plain data holder for one theme debug row: key and value text, a brush swatch and a source
 * label.
 */
namespace Calrorio
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class ThemeDebugEntry
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public Brush Swatch { get; set; }
        public string Source { get; set; }
    }
}
