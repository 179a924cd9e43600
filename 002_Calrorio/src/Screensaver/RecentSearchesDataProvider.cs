/*
 * Gives the screensaver up to ten recent search texts. It reads them from the open browser
 * window's search history, or from the saved search history XML under the user's storage when that
 * is unavailable.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using EllaFen;

namespace Calrorio.Screensaver
{
    /// <summary>
    /// The latest searches of the browser's search history (newest first), from the open browser
    /// or else from the user's saved history file.
    /// </summary>
    public class RecentSearchesDataProvider : IScreensaverDataProvider
    {
        const int MaxItems = 10;

        public string Id => "recentsearches";

        public string DisplayName => "Recent searches";

        public ScreensaverDataList Collect()
        {
            // The file is read only when the window's SearchHistory or its History is null; an
            // empty list in the window is used as is, and null from both gives no list.
            var history = MitarenBrowserWindow.SearchHistory?.History ?? ReadHistoryFile();
            if (history == null)
                return null;
            // TotalCount counts every entry, blank ones included, while Items keeps only the first
            // 10 non-blank texts in list order.
            var list = new ScreensaverDataList { Id = Id, Label = DisplayName, TotalCount = history.Count };
            foreach (var entry in history.Where(h => !string.IsNullOrWhiteSpace(h.SearchText)).Take(MaxItems))
                list.Items.Add(new ScreensaverDataItem { Title = entry.SearchText });
            return list;
        }

        static ObservableCollection<SearchEntry> ReadHistoryFile()
        {
            string root = App.GetUserRootStoragePath();
            if (string.IsNullOrEmpty(root))
                return null;
            string path = Path.Combine(root, "Browser", "History", "searchhistory.xml");
            if (!File.Exists(path))
                return null;
            // Opened with FileShare.ReadWrite so the file can be read while another writer holds
            // it open; a deserialization error is not caught here and reaches the caller of
            // Collect.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new DataContractSerializer(typeof(ObservableCollection<SearchEntry>)).ReadObject(stream) as ObservableCollection<SearchEntry>;
        }
    }
}
