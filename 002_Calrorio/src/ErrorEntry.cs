/*
 * One error or status row for display; SeverityBrush is orange-red while IsError holds, which is
 * its default, and light green otherwise.
 */
using System.Windows.Media;

namespace Calrorio
{
    public class ErrorEntry
    {
        public string Summary { get; set; }
        public string Details { get; set; }
        public bool IsError { get; set; } = true;
        public string Timestamp { get; set; }

        public Brush SeverityBrush => IsError ? Brushes.OrangeRed : Brushes.LightGreen;
    }
}
