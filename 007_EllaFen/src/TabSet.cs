/*
 * Holds a named group of browser tab records, with RawPages as the source list and SortedPages as
 * a view that only RefreshSorted rebuilds. Property setters raise PropertyChanged for bindings.
 * Data contract serialization stores the names, search query, Id, flags, raw pages and the accent
 * color as hex text. SortedPages is not stored and is recreated empty during deserialization.
 * After loading, or after AddTab or RemoveTab, RefreshSorted must run before SortedPages and
 * TabCountInt match RawPages.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace EllaFen
{
    [DataContract]
    public class TabSet : INotifyPropertyChanged
    {
        [DataMember] private string _name;
        [DataMember] private string _displayName;
        /// <summary>
        /// Not a data member itself; it is saved and restored through AccentColorHex.
        /// </summary>
        private Color _accentColor;
        [DataMember] private string _searchQuery;

        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public ObservableCollection<WebPageData> RawPages;

        public ObservableCollection<WebPageData> SortedPages;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string Name
        {
            get => _name;
            set { if (_name != value) { _name = value; OnPropertyChanged(); } }
        }

        public string DisplayName
        {
            get => _displayName;
            set { if (_displayName != value) { _displayName = value; OnPropertyChanged(); } }
        }

        public Color AccentColor
        {
            get => _accentColor;
            set { if (_accentColor != value) { _accentColor = value; OnPropertyChanged(); } }
        }

        [DataMember]
        public string AccentColorHex
        {
            // Always writes eight hex digits with alpha first, so opaque red becomes "#FFFF0000".
            get => $"#{_accentColor.A:X2}{_accentColor.R:X2}{_accentColor.G:X2}{_accentColor.B:X2}";
            set
            {
                // A null, empty or unparsable string leaves the previous color unchanged, because
                // the conversion error is swallowed.
                try
                {
                    // Accept both "#RRGGBB" and "#AARRGGBB"
                    if (!string.IsNullOrEmpty(value))
                        _accentColor = (Color)ColorConverter.ConvertFromString(value);
                }
                catch { }
            }
        }

        [DataMember]
        public bool IsPersisted { get; private set; }

        [DataMember]
        public string ModeType { get; private set; }

        public string SearchQuery
        {
            get => _searchQuery;
            set { if (_searchQuery != value) { _searchQuery = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Creates an empty set. It leaves Id and ModeType null.
        /// </summary>
        public TabSet()
        {
            RawPages = new ObservableCollection<WebPageData>();
            SortedPages = new ObservableCollection<WebPageData>();
        }

        /// <summary>
        /// The serializer does not run constructors, so SortedPages would be null after loading
        /// without this.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SortedPages = new ObservableCollection<WebPageData>();
        }

        public TabSet(string name, string displayName, Color accentColor, bool isPersisted, string modeType = null)
        {
            // Takes the first 8 of the 32 hex digits of a new GUID.
            Id = Guid.NewGuid().ToString("N").Substring(0, 8);
            _name = name;
            _displayName = displayName;
            _accentColor = accentColor;
            IsPersisted = isPersisted;
            // When no modeType is given, it takes the text before the first hyphen, so "search-2"
            // gives "search" and "home" stays "home".
            ModeType = modeType ?? (name.Contains("-") ? name.Substring(0, name.IndexOf('-')) : name);
            RawPages = new ObservableCollection<WebPageData>();
            SortedPages = new ObservableCollection<WebPageData>();
        }

        /// <summary>
        /// Counts SortedPages, so it lags behind RawPages until RefreshSorted runs.
        /// </summary>
        public int TabCountInt => SortedPages.Count;

        public void RefreshSorted()
        {
            var filtered = RawPages.Where(p => !p.IsDisposed && !BrowserPages.IsEmptyTab(p));
            // Persisted sets sort by DisplayOrder, treating 0 as int.MaxValue so unset tabs go
            // last; orders 2, 0, 1 become 1, 2, 0. Ties go to pinned tabs first, then higher
            // PinnedOrder, then later FirstVisit. Other sets keep RawPages order.
            var sorted = IsPersisted
                ? filtered.OrderBy(p => p.DisplayOrder == 0 ? int.MaxValue : p.DisplayOrder)
                          .ThenByDescending(p => p.IsPinned)
                          .ThenByDescending(p => p.PinnedOrder)
                          .ThenByDescending(p => p.FirstVisit)
                          .ToList()
                : filtered.ToList();

            // Refills the same collection instance, so bound views keep working without being
            // reassigned.
            SortedPages.Clear();
            foreach (var p in sorted)
                SortedPages.Add(p);

            // Raised by hand because TabCountInt has no setter to raise it.
            OnPropertyChanged(nameof(TabCountInt));
        }

        /// <summary>
        /// Create a tab wrapper and add to RawPages.
        /// </summary>
        public WebPageData AddTab(string url, string title, MitarenBrowserPage browserPage,
                                   string engineName = null, string engineColor = null)
        {
            // The new tab appears in SortedPages only after the next RefreshSorted.
            var data = new WebPageData(url);
            data.Title = title;
            data.BrowserPage = browserPage;
            data.LastActive = DateTime.Now;
            data.SearchEngineName = engineName;
            data.SearchEngineColor = engineColor;
            RawPages.Add(data);
            return data;
        }

        public void RemoveTab(WebPageData page)
        {
            // Marks the page disposed first, so the next RefreshSorted skips it even while it is
            // still listed in SortedPages.
            page.IsDisposed = true;
            if (page.BrowserPage != null)
            {
                page.BrowserPage.CloseAndDispose();
                page.BrowserPage = null;
            }
            page.ContentPage = null;
            RawPages.Remove(page);
        }

        public void ClearTabs()
        {
            MitarenBrowserLog.LogEntry($"[TabSet] ClearTabs: {Name} ({ModeType}) — clearing {RawPages.Count} tabs");
            // Loops over a copy of the list. Each page has its own try block, so one failed
            // dispose is logged and the others still close.
            foreach (var page in RawPages.ToList())
            {
                try
                {
                    MitarenBrowserLog.LogEntry("[TabSet] ClearTabs: disposing '" + page.Title + "' url=" + page.Url);
                    page.IsDisposed = true;
                    if (page.BrowserPage != null)
                    {
                        page.BrowserPage.CloseAndDispose();
                        page.BrowserPage = null;
                    }
                }
                catch (Exception ex)
                {
                    MitarenBrowserLog.LogEntry("Error disposing tab " + page.Url + ": " + ex.Message);
                }
            }
            RawPages.Clear();
            // TabCountInt changes here, but no property change is raised for it.
            SortedPages.Clear();
        }
    }
}
