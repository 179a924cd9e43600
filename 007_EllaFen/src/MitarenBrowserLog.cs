/*
 * Holds one shared, newest-first list of log strings. GetRecentLogs joins the newest count entries
 * with newlines; the default count is 50.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace EllaFen
{
    public class MitarenBrowserLog
    {
        public static ObservableCollection<string> Entries = new ObservableCollection<string>(); 
        public static void LogEntry(string s)
        {
            Entries.Insert(0,  s);
        }

        public static string GetRecentLogs(int count = 50)
        {
            return string.Join("\n", Entries.Take(count));
        }

    }
}
