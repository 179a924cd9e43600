using System;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Shows the overlay windows' event log, newest first.
    /// </summary>
    public class EventPanel : UserControl
    {
        const int MaxEntries = 100;
        readonly ListBox list = new ListBox { MaxHeight = 300 };

        public EventPanel()
        {
            Content = list;
        }

        public void LogEvent(string strEvent, object param = null)
        {
            list.Items.Insert(0, DateTime.Now.ToString("HH:mm:ss") + " " + strEvent + (param != null ? ": " + param : string.Empty));
            if (list.Items.Count > MaxEntries)
                list.Items.RemoveAt(MaxEntries);
        }
    }
}
