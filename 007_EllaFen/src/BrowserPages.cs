/*
 * Keeps the browser's tab lists: a fixed browse set, whose pages are persisted as favorites, plus
 * any number of search and social tab sets, all held in TabSets and saved to XML under a shared
 * data directory. Callers change tabs through methods such as AddOrUpdateEntry, AddTabToSet,
 * RemovePage and MoveTabToBrowse. These methods edit a set's RawPages and then call
 * RefreshCachedCollections, which re-sorts every set and raises change notifications for the bound
 * UI. SetDataPath must run before any load or save, because both XML paths are built from the
 * static PagesPath. All file reads and writes take the same lock object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;

#nullable disable
namespace EllaFen
{
  public class BrowserPages : INotifyPropertyChanged
  {
    /// <summary>
    /// Numbering for new search and social sets, used as "search-N" and "social-N". LoadTabSets
    /// bumps these once per loaded set of that type, so after two search sets load the next new one
    /// is named "search-3".
    /// </summary>
    private int _searchCounter;
    private int _socialCounter;
    private TabSet _activeTabSet;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged with prebuilt args, doing nothing when there are no subscribers.
    /// </summary>
    public virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      if (this.PropertyChanged == null)
        return;
      this.PropertyChanged(this, e);
    }

    /// <summary>
    /// The caller's member name is filled in automatically. Computed properties elsewhere in this
    /// class are raised by explicit name instead.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string name = null)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public TabSet ActiveTabSet
    {
      get => this._activeTabSet;
      // The same reference is ignored, so no notifications fire. ActiveSortedPages is raised as
      // well because its getter reads from the active set.
      set
      {
        if (this._activeTabSet == value)
          return;
        this._activeTabSet = value;
        this.OnPropertyChanged(nameof (ActiveTabSet));
        this.OnPropertyChanged("ActiveSortedPages");
      }
    }

    /// <summary>
    /// Reuses the first set whose ModeType is "search", wiping its tabs and retitling it for the
    /// new query. A new set is built only when none exists. The reuse path neither raises TabSets
    /// nor saves; only the creation path adds the set, notifies and persists.
    /// </summary>
    public TabSet CreateSearchTabSet(string query)
    {
      MitarenBrowserLog.LogEntry(string.Format("[CreateSearchTabSet] query='{0}', BrowseTabSet.RawPages={1}, BrowseTabSet.SortedPages={2}", query, this.BrowseTabSet.RawPages.Count, this.BrowseTabSet.SortedPages.Count));
      foreach (WebPageData rawPage in this.BrowseTabSet.RawPages)
        MitarenBrowserLog.LogEntry(string.Format("[CreateSearchTabSet]   BrowseTab: '{0}' url={1} disposed={2}", rawPage.Title, rawPage.Url, rawPage.IsDisposed));
      TabSet tabSet = this.TabSets.FirstOrDefault<TabSet>(t => t.ModeType == "search");
      if (tabSet != null)
      {
        MitarenBrowserLog.LogEntry(string.Format("[CreateSearchTabSet] Reusing existing search tabset '{0}' — clearing {1} old tabs", tabSet.Name, tabSet.RawPages.Count));
        tabSet.ClearTabs();
        tabSet.SearchQuery = query;
        tabSet.DisplayName = "Search: " + query;
        tabSet.RefreshSorted();
        return tabSet;
      }
      // The counter is incremented before use, so the first search set ever created is "search-1".
      ++this._searchCounter;
      TabSet searchTabSet = new TabSet(string.Format("search-{0}", this._searchCounter), "Search: " + query, Colors.LimeGreen, false, "search");
      searchTabSet.SearchQuery = query;
      this.TabSets.Add(searchTabSet);
      this.OnPropertyChanged("TabSets");
      this.OnPropertyChanged("HasBothModes");
      this.SaveTabSets();
      return searchTabSet;
    }

    /// <summary>
    /// Unlike CreateSearchTabSet, an existing search set keeps its tabs, query and title. The query
    /// argument is only used when a new set has to be made.
    /// </summary>
    public TabSet GetOrCreateSearchTabSet(string query)
    {
      TabSet tabSet = this.TabSets.FirstOrDefault<TabSet>(t => t.ModeType == "search");
      if (tabSet != null)
      {
        MitarenBrowserLog.LogEntry(string.Format("[GetOrCreateSearchTabSet] Appending to existing search tabset '{0}' ({1} existing tabs)", tabSet.Name, tabSet.RawPages.Count));
        return tabSet;
      }
      ++this._searchCounter;
      TabSet searchTabSet = new TabSet(string.Format("search-{0}", this._searchCounter), "Search: " + query, Colors.LimeGreen, false, "search");
      searchTabSet.SearchQuery = query;
      this.TabSets.Add(searchTabSet);
      this.OnPropertyChanged("TabSets");
      this.OnPropertyChanged("HasBothModes");
      this.SaveTabSets();
      return searchTabSet;
    }

    public TabSet CreateSocialTabSet(string displayName)
    {
      // The match requires mode "social" and a case-insensitive display name, so "News" and "news"
      // resolve to one set, which is then emptied for reuse.
      TabSet socialTabSet = this.TabSets.FirstOrDefault<TabSet>(t => t.ModeType == "social" && string.Equals(t.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));
      if (socialTabSet != null)
      {
        socialTabSet.ClearTabs();
        socialTabSet.RefreshSorted();
        return socialTabSet;
      }
      ++this._socialCounter;
      TabSet tabSet = new TabSet(string.Format("social-{0}", this._socialCounter), displayName, (Color) ColorConverter.ConvertFromString("#FF4400"), false, "social");
      this.TabSets.Add(tabSet);
      this.OnPropertyChanged("TabSets");
      this.OnPropertyChanged("HasBothModes");
      this.SaveTabSets();
      return tabSet;
    }

    /// <summary>
    /// The property initializer runs before the constructor body, so the set already exists when
    /// the constructor adds it to TabSets.
    /// </summary>
    public TabSet BrowseTabSet { get; } = new TabSet("browse", "Browse", Colors.DodgerBlue, true, "browse");

    /// <summary>
    /// The constructor puts the browse set here first, and LoadTabSets appends loaded sets after
    /// it, so index 0 is the browse set.
    /// </summary>
    public ObservableCollection<TabSet> TabSets { get; } = new ObservableCollection<TabSet>();

    /// <summary>
    /// Null sets and IsPersisted sets are ignored. Tabs are cleared before the set leaves the list,
    /// and if the removed set was active, the browse set becomes active.
    /// </summary>
    public void RemoveTabSet(TabSet tabSet)
    {
      if (tabSet == null || tabSet.IsPersisted)
        return;
      tabSet.ClearTabs();
      this.TabSets.Remove(tabSet);
      if (this.ActiveTabSet == tabSet)
        this.ActiveTabSet = this.BrowseTabSet;
      this.OnPropertyChanged("TabSets");
      this.OnPropertyChanged("HasBothModes");
      this.RefreshCachedCollections();
      this.SaveTabSets();
    }

    /// <summary>
    /// Checks the sets in TabSets order, the browse set included, and returns the first one whose
    /// RawPages contains the page, or null.
    /// </summary>
    public TabSet FindTabSetForPage(WebPageData page)
    {
      foreach (TabSet tabSet in this.TabSets)
      {
        if (tabSet.RawPages.Contains(page))
          return tabSet;
      }
      return null;
    }

    public IReadOnlyList<TabSet> GetSiblingTabSets(TabSet tabSet)
    {
      // Returns a snapshot list of every set sharing the given set's ModeType, which includes that
      // set itself if it is in TabSets. A null argument yields an empty list.
      return tabSet == null ? new List<TabSet>() : this.TabSets.Where<TabSet>(t => t.ModeType == tabSet.ModeType).ToList<TabSet>();
    }

    public IReadOnlyList<TabSet> GetTabSetsOfType(string modeType)
    {
      return this.TabSets.Where<TabSet>(t => t.ModeType == modeType).ToList<TabSet>();
    }

    /// <summary>
    /// An alias for the browse set's raw list. The setter swaps the whole collection, which is how
    /// Load installs deserialized pages.
    /// </summary>
    private ObservableCollection<WebPageData> Pages
    {
      get => this.BrowseTabSet.RawPages;
      set => this.BrowseTabSet.RawPages = value;
    }

    private ObservableCollection<WebPageData> _cachedSortedPages => this.BrowseTabSet.SortedPages;

    /// <summary>
    /// Serializes all XML file I/O in Save, SaveTabSets, Load and LoadTabSets.
    /// </summary>
    private object lockobject { get; } = new object();

    private object pageLockObject { get; } = new object();

    /// <summary>
    /// Static, so every instance shares one directory. It is set by SetDataPath and read by
    /// XMLFilePath and TabSetsXMLFilePath.
    /// </summary>
    public static string PagesPath;

    /// <summary>
    /// FileMode.Create truncates favorites.xml, so the file always holds exactly the current
    /// filtered browse list. SaveTabSets runs after the lock is released.
    /// </summary>
    public void Save()
    {
      lock (this.lockobject)
      {
        FileStream fileStream = new FileStream(this.XMLFilePath, FileMode.Create);
        // Pages that have a ContentPage or are marked disposed are left out of the favorites file.
        new DataContractSerializer(typeof (ObservableCollection<WebPageData>)).WriteObject(fileStream, new ObservableCollection<WebPageData>(this.Pages.Where<WebPageData>(p => p.ContentPage == null && !p.IsDisposed)));
        fileStream.Close();
      }
      this.SaveTabSets();
    }

    public string XMLFilePath => Path.Combine(BrowserPages.PagesPath, "favorites.xml");

    public string TabSetsXMLFilePath => Path.Combine(BrowserPages.PagesPath, "tabsets.xml");

    /// <summary>
    /// Writes every set in TabSets that is not IsPersisted. Errors are logged rather than thrown,
    /// so a failed write leaves the in-memory sets untouched.
    /// </summary>
    public void SaveTabSets()
    {
      lock (this.lockobject)
      {
        try
        {
          List<TabSet> list = this.TabSets.Where<TabSet>(t => !t.IsPersisted).ToList<TabSet>();
          // WebPageData and its collection type are passed as known types so the serializer can
          // handle the pages stored inside each TabSet.
          DataContractSerializer serializer = new DataContractSerializer(typeof (List<TabSet>), new Type[2]
          {
            typeof (WebPageData),
            typeof (ObservableCollection<WebPageData>)
          });
          using (FileStream fileStream = new FileStream(this.TabSetsXMLFilePath, FileMode.Create))
            serializer.WriteObject(fileStream, list);
        }
        catch (Exception ex)
        {
          MitarenBrowserLog.LogEntry("SaveTabSets error: " + ex.Message);
        }
      }
    }

    /// <summary>
    /// A missing file means there is nothing to restore. Read or parse errors are logged, and any
    /// sets added before the failure stay in TabSets.
    /// </summary>
    public void LoadTabSets()
    {
      if (!File.Exists(this.TabSetsXMLFilePath))
        return;
      lock (this.lockobject)
      {
        try
        {
          DataContractSerializer deserializer = new DataContractSerializer(typeof (List<TabSet>), new Type[2]
          {
            typeof (WebPageData),
            typeof (ObservableCollection<WebPageData>)
          });
          using (FileStream fileStream = new FileStream(this.TabSetsXMLFilePath, FileMode.Open))
          {
            List<TabSet> list = deserializer.ReadObject(fileStream) as List<TabSet>;
            if (list != null)
            {
              foreach (TabSet tabSet in list)
              {
                // DataContractSerializer does not run constructors or field initializers, so
                // collections missing from the XML arrive as null and are recreated here before
                // RefreshSorted uses them.
                if (tabSet.RawPages == null)
                  tabSet.RawPages = new ObservableCollection<WebPageData>();
                if (tabSet.SortedPages == null)
                  tabSet.SortedPages = new ObservableCollection<WebPageData>();
                tabSet.RefreshSorted();
                this.TabSets.Add(tabSet);
                if (tabSet.ModeType == "search")
                  ++this._searchCounter;
                if (tabSet.ModeType == "social")
                  ++this._socialCounter;
              }
            }
          }
        }
        catch (Exception ex)
        {
          MitarenBrowserLog.LogEntry("LoadTabSets error: " + ex.Message);
        }
      }
    }

    /// <summary>
    /// Replaces the browse raw list with the deserialized favorites. Any failure deletes
    /// favorites.xml, so the next start begins with an empty browse list instead of failing again.
    /// </summary>
    public void Load()
    {
      if (!File.Exists(this.XMLFilePath))
        return;
      lock (this.lockobject)
      {
        DataContractSerializer deserializer = new DataContractSerializer(typeof (ObservableCollection<WebPageData>));
        try
        {
          using (FileStream fileStream = new FileStream(this.XMLFilePath, FileMode.Open))
          {
            object obj = deserializer.ReadObject(fileStream);
            this.Pages = obj as ObservableCollection<WebPageData>;
          }
        }
        catch (Exception ex)
        {
          File.Delete(this.XMLFilePath);
        }
      }
    }

    /// <summary>
    /// The order matters. The browse set is added first so it sits at index 0, and it is made
    /// active through the field so no events fire. The data path is set before loading because both
    /// file paths depend on it. Pages load before tab sets, and the final refresh sorts everything
    /// and notifies the UI.
    /// </summary>
    public BrowserPages(string datapath)
    {
      this.TabSets.Add(this.BrowseTabSet);
      this._activeTabSet = this.BrowseTabSet;
      this.SetDataPath(datapath);
      this.Load();
      this.LoadTabSets();
      this.RefreshCachedCollections();
    }

    /// <summary>
    /// Blank unless the browse set shows at least two tabs: a count of 1 gives "", a count of 3
    /// gives "3".
    /// </summary>
    [DataMember]
    public string TabCount
    {
      get
      {
        int count = this.SortedPages.Count;
        return count >= 2 ? count.ToString() : string.Empty;
      }
    }

    public IReadOnlyList<WebPageData> AllPages
    {
      get
      {
        // Disposed pages are dropped. Pages are ordered by DisplayOrder ascending, with 0 mapped
        // to int.MaxValue so unordered pages go last; for example orders 2, 0, 1 sort as 1, 2, 0.
        // Ties put pinned pages first, then higher PinnedOrder, then the newest FirstVisit.
        return this.Pages.Where<WebPageData>(p => !p.IsDisposed).OrderBy<WebPageData, int>(p => p.DisplayOrder == 0 ? int.MaxValue : p.DisplayOrder).ThenByDescending<WebPageData, bool>(p => p.IsPinned).ThenByDescending<WebPageData, long>(p => p.PinnedOrder).ThenByDescending<WebPageData, DateTime>(p => p.FirstVisit).ToList<WebPageData>();
      }
    }

    public ObservableCollection<WebPageData> ActiveSortedPages
    {
      // Falls back to the browse set's sorted list when no set is active.
      get => this.ActiveTabSet?.SortedPages ?? this._cachedSortedPages;
    }

    public string BrowseTabCount
    {
      get
      {
        // Blank only at zero, unlike TabCount, which is also blank at one.
        int count = this._cachedSortedPages.Count;
        return count >= 1 ? count.ToString() : string.Empty;
      }
    }

    /// <summary>
    /// True when more than one set has sorted pages. A browse set with 3 pages beside an empty
    /// search set gives false.
    /// </summary>
    public bool HasBothModes => this.TabSets.Count<TabSet>(t => t.SortedPages.Count > 0) > 1;

    public WebPageData AddTabToSet(
      TabSet tabSet,
      string url,
      string title,
      MitarenBrowserPage browserPage = null,
      string engineName = null,
      string engineColor = null)
    {
      // tabSet is dereferenced here for logging, so it must not be null.
      MitarenBrowserLog.LogEntry("[BrowserPages] AddTabToSet: tabSet=" + tabSet.Name + " (" + tabSet.ModeType + "), url=" + url + ", title=" + title);
      WebPageData webPageData = tabSet.AddTab(url, title, browserPage, engineName, engineColor);
      this.RefreshCachedCollections();
      return webPageData;
    }

    public void RemoveTabFromSet(TabSet tabSet, WebPageData page)
    {
      tabSet.RemoveTab(page);
      this.RefreshCachedCollections();
    }

    /// <summary>
    /// Ignores a null source or a page that is not in it. The page is removed from the source's
    /// RawPages directly rather than through RemoveTab, marked as opened this session, and the same
    /// object is appended to the end of the browse list. Nothing is saved here.
    /// </summary>
    public void MoveTabToBrowse(TabSet sourceTabSet, WebPageData page)
    {
      if (sourceTabSet == null || !sourceTabSet.RawPages.Contains(page))
        return;
      sourceTabSet.RawPages.Remove(page);
      page.IsOpenedThisSession = true;
      this.Pages.Add(page);
      this.RefreshCachedCollections();
    }

    [DataMember]
    public ObservableCollection<WebPageData> SortedPages => this._cachedSortedPages;

    /// <summary>
    /// Scroll-arrow notifications are raised only when the first or last raw page is the current
    /// window's page. Every set in TabSets is then re-sorted before the dependent properties are
    /// announced.
    /// </summary>
    public void RefreshCachedCollections()
    {
      if (this.IsFirstPageSelected)
        this.OnPropertyChanged("ScrollLeftVisibility");
      if (this.IsLastPageSelected)
        this.OnPropertyChanged("ScrollRightVisibility");
      foreach (TabSet tabSet in this.TabSets)
        tabSet.RefreshSorted();
      this.OnPropertyChanged("SortedPages");
      this.OnPropertyChanged("ActiveSortedPages");
      this.OnPropertyChanged("TabCount");
      this.OnPropertyChanged("BrowseTabCount");
      this.OnPropertyChanged("HasBothModes");
      this.OnPropertyChanged("TabSets");
    }

    /// <summary>
    /// Uses the same URL tests that AddOrUpdateEntry uses to reject input: empty, about:blank, or a
    /// data: URL in any letter case.
    /// </summary>
    public static bool IsEmptyTab(WebPageData p)
    {
      if (string.IsNullOrEmpty(p.Url) || p.Url == "about:blank")
        return true;
      return p.Url.StartsWith("data:", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Iterates over a copy so the live list is not enumerated while pages are torn down. Each
    /// disposal has its own catch, so one failure does not stop the rest. Ending with Save
    /// overwrites favorites.xml with an empty list.
    /// </summary>
    public void Clear()
    {
      try
      {
        foreach (WebPageData page in this.Pages.ToList<WebPageData>())
        {
          try
          {
            if (page.BrowserPage != null)
            {
              page.BrowserPage.CloseAndDispose();
              page.BrowserPage = null;
            }
          }
          catch (Exception ex)
          {
            MitarenBrowserLog.LogEntry("Error disposing page " + page.Url + ": " + ex.Message);
          }
        }
        this.Pages.Clear();
        this.RefreshCachedCollections();
        this.Save();
      }
      catch (Exception ex)
      {
        MitarenBrowserLog.LogEntry("Error in BrowserPages.Clear(): " + ex.Message);
      }
    }

    /// <summary>
    /// Marks the page disposed first so the disposed filters in Save and AllPages skip it. The page
    /// then loses its browser and content, leaves the list, and the favorites file is rewritten.
    /// </summary>
    public void RemovePage(WebPageData page)
    {
      MitarenBrowserLog.LogEntry("[BrowserPages] RemovePage: '" + page.Title + "' url=" + page.Url);
      page.IsDisposed = true;
      if (page.BrowserPage != null)
      {
        page.BrowserPage.CloseAndDispose();
        page.BrowserPage = null;
      }
      page.ContentPage = null;
      this.Pages.Remove(page);
      this.RefreshCachedCollections();
      this.Save();
    }

    public void SetDataPath(string dir)
    {
      // For a base dir D, the pages directory becomes D\Browser\Pages, and each missing level is
      // created.
      string path = Path.Combine(dir, "Browser");
      if (!Directory.Exists(path))
        Directory.CreateDirectory(path);
      string pagesDir = Path.Combine(path, "Pages");
      if (!Directory.Exists(pagesDir))
        Directory.CreateDirectory(pagesDir);
      BrowserPages.PagesPath = pagesDir;
    }

    /// <summary>
    /// Compares against the last entry in raw insertion order, not sorted order. It reads the
    /// current browser window, so that window must exist whenever Pages is non-empty.
    /// </summary>
    public bool IsLastPageSelected
    {
      get
      {
        if (this.Pages.Count < 1)
          return false;
        return MitarenBrowserWindow.CurrentBrowserWindow.CurrentBrowserPage == this.Pages[this.Pages.Count - 1].BrowserPage;
      }
    }

    public bool IsFirstPageSelected
    {
      get
      {
        if (this.Pages.Count < 1)
          return false;
        return MitarenBrowserWindow.CurrentBrowserWindow.CurrentBrowserPage == this.Pages[0].BrowserPage;
      }
    }

    /// <summary>
    /// Collapsed when there are fewer than two pages or the last page is already selected.
    /// ScrollLeftVisibility mirrors this for the first page.
    /// </summary>
    public Visibility ScrollRightVisibility
    {
      get
      {
        if (this.Pages.Count < 2)
          return Visibility.Collapsed;
        return this.IsLastPageSelected ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    public Visibility ScrollLeftVisibility
    {
      get
      {
        if (this.Pages.Count < 2)
          return Visibility.Collapsed;
        return this.IsFirstPageSelected ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    /// <summary>
    /// An empty property name tells WPF bindings that every property on this object changed.
    /// </summary>
    public void UpdateAllProperties() => this.OnPropertyChanged(string.Empty);

    /// <summary>
    /// Rejects empty, blank, data: and service URLs as well as disposed browser pages. The primary
    /// match is the first entry with the same browser and page. Failing that, any entry owned by
    /// the same browser is taken as in-tab navigation and rewritten with the new URL and title.
    /// Otherwise a new entry is inserted at the front. Every accepted call records a visit, but
    /// only a new insert triggers a re-sort.
    /// </summary>
    public WebPageData AddOrUpdateEntry(string url, string title, MitarenBrowserPage browserPage)
    {
      MitarenLogger.LogCommand("BrowserPages.AddOrUpdateEntry([URL], " + title + ")");
      if (string.IsNullOrEmpty(url))
      {
        MitarenBrowserLog.LogEntry("BrowserPages.AddOrUpdateEntry: Rejected empty URL (title=" + title + ")");
        return null;
      }
      // This overload also rejects a title of about:blank, which the WebPageData overload does not
      // check.
      if (url == "about:blank" || title == "about:blank")
        return null;
      if (url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
      {
        // The logged URL is cut to at most 80 characters, since data: URLs can be very large.
        MitarenBrowserLog.LogEntry("BrowserPages.AddOrUpdateEntry: Rejected data: URL (title=" + title + ", url=" + url.Substring(0, Math.Min(80, url.Length)) + "...)");
        return null;
      }
      if (url == "http://youtubeservice/")
        return null;
      if (browserPage != null && browserPage.IsDisposed)
        return null;
      WebPageData entry = new WebPageData(url);
      entry.Title = title;
      WebPageData existing = this.Pages.Where<WebPageData>(u => u.SameBrowser(browserPage) && u.SamePage(url, title)).FirstOrDefault<WebPageData>();
      string matchPath = "PRIMARY";
      if (existing == null && browserPage != null)
      {
        existing = this.Pages.Where<WebPageData>(u => u.SameBrowser(browserPage)).FirstOrDefault<WebPageData>();
        if (existing != null)
        {
          matchPath = "SECONDARY (in-tab nav)";
          MitarenBrowserLog.LogEntry("[TabLife] AddOrUpdateEntry SECONDARY — updating existing entry [oldUrl=\"" + existing.Url + "\", oldTitle=\"" + existing.Title + "\"] → [newUrl=\"" + url + "\", newTitle=\"" + title + "\"]");
          existing.Url = url;
          existing.Title = title;
        }
      }
      if (existing == null)
      {
        matchPath = "NEW INSERT";
        this.Pages.Insert(0, entry);
      }
      else
        entry = existing;
      MitarenBrowserLog.LogEntry(string.Format("[TabLife] AddOrUpdateEntry — path={0}, result=[url=\"{1}\", title=\"{2}\", hash={3}], totalPages={4}", matchPath, entry.Url, entry.Title, entry.GetHashCode(), this.Pages.Count));
      entry.BrowserPage = browserPage;
      entry.NewVisit();
      entry.LastActive = DateTime.Now;
      if (existing == null)
        this.RefreshCachedCollections();
      return entry;
    }

    /// <summary>
    /// Uses the same rejection and matching rules as the url overload, except that the title and
    /// service-URL checks are absent and the primary match takes the last qualifying entry. The
    /// matched or new entry then receives the caller's title, subject, description, thumbnail,
    /// browser page and selection state.
    /// </summary>
    public WebPageData AddOrUpdateEntry(WebPageData pageData, bool updateVisits)
    {
      MitarenLogger.LogCommand("BrowserPages.AddOrUpdateEntry([URL], updateVisits=" + updateVisits.ToString() + ")");
      if (string.IsNullOrEmpty(pageData.Url))
      {
        MitarenBrowserLog.LogEntry("BrowserPages.AddOrUpdateEntry(WebPageData): Rejected empty URL (title=" + pageData.Title + ")");
        return null;
      }
      if (pageData.Url == "about:blank")
        return null;
      if (pageData.Url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
      {
        MitarenBrowserLog.LogEntry("BrowserPages.AddOrUpdateEntry(WebPageData): Rejected data: URL (title=" + pageData.Title + ", url=" + pageData.Url.Substring(0, Math.Min(80, pageData.Url.Length)) + "...)");
        return null;
      }
      if (pageData.BrowserPage != null && pageData.BrowserPage.IsDisposed)
        return null;
      WebPageData existing = this.Pages.Where<WebPageData>(u => u.SameBrowser(pageData.BrowserPage) && u.SamePage(pageData.Url, pageData.Title)).LastOrDefault<WebPageData>();
      if (existing == null && pageData.BrowserPage != null)
      {
        existing = this.Pages.Where<WebPageData>(u => u.SameBrowser(pageData.BrowserPage)).FirstOrDefault<WebPageData>();
        if (existing != null)
        {
          existing.Url = pageData.Url;
          existing.Title = pageData.Title;
        }
      }
      WebPageData webPageData;
      if (existing == null)
      {
        webPageData = new WebPageData(pageData.Url);
        this.Pages.Insert(0, webPageData);
      }
      else
        webPageData = existing;
      webPageData.Title = pageData.Title;
      webPageData.Subject = pageData.Subject;
      webPageData.Description = pageData.Description;
      webPageData.ThumbnailUrl = pageData.ThumbnailUrl;
      webPageData.BrowserPage = pageData.BrowserPage;
      webPageData.LastActive = DateTime.Now;
      webPageData.IsSelected = pageData.IsSelected;
      if (existing == null)
        this.RefreshCachedCollections();
      return webPageData;
    }

    /// <summary>
    /// Matches on URL and title only, ignoring the browser, and removes the first hit through
    /// RemovePage, so disposal and saving follow. When nothing matches, a warning is logged.
    /// </summary>
    public void DeleteEntry(WebPageData pageData)
    {
      MitarenLogger.LogCommand("BrowserPages.DeleteEntry(" + pageData.Title + ")");
      WebPageData existing = this.Pages.Where<WebPageData>(u => u.SamePage(pageData.Url, pageData.Title)).FirstOrDefault<WebPageData>();
      if (existing != null)
      {
        this.RemovePage(existing);
      }
      else
      {
        MitarenBrowserLog.LogEntry("BrowserPages.DeleteEntry: WARNING - No existing entry found matching Url=" + pageData.Url + ", Title=" + pageData.Title);
      }
    }

    /// <summary>
    /// The download target is the ThumbnailPath derived from the page URL. A file created less than
    /// an hour ago is kept; for example, one created 30 minutes ago skips the download, while one
    /// from 2 hours ago is fetched again. The download is synchronous, and any error is swallowed.
    /// </summary>
    public static void DownloadThumbnail(string url, string thumbnail)
    {
      try
      {
        string thumbnailPath = new WebPageData(url).ThumbnailPath;
        if (new FileInfo(thumbnailPath).Exists && (DateTime.Now - new FileInfo(thumbnailPath).CreationTime).TotalHours < 1)
          return;
        using (WebClient webClient = new WebClient())
        {
          Uri address = new Uri(thumbnail);
          webClient.DownloadFile(address, thumbnailPath);
        }
      }
      catch (Exception ex)
      {
      }
    }
  }
}
