/*
 * Keeps the state of one browsed page (address, title, subject, description, thumbnail and favicon
 * candidates, visit stamps, pin and display order) and raises PropertyChanged so bound views
 * follow it, while only DataMember members are persisted. GetPageData is the main path: it reads
 * source, title and favicon from a WebView2, fetches the page's outer HTML by script, loads it
 * into HtmlAgilityPack and then runs ParseHeaders, ParseImages and ParseLinks, which share
 * HeadNode, BodyNode and the page lists. YouTube pages then get a current-video entry plus related
 * or channel videos added to PageLinks. A thumbnail is chosen through a fallback chain, handed off
 * for download in the background, and the page is registered with the browser's history and page
 * collections. The nested PageLink class classifies each collected link.
 */
using TelmeTo;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


using HtmlAgilityPack;

namespace EllaFen
{
    /// <summary>
    /// Only members marked DataMember are persisted, such as Url, Authority, Title, Description,
    /// the visit stamps and count, pin and display order and the thumbnail fields. BrowserPage,
    /// Subject, the selection flags and the parsed lists exist only at runtime and are filled again
    /// by GetPageData.
    /// </summary>
    [DataContract]
    public class WebPageData : INotifyPropertyChanged
    {

        private MitarenBrowserPage _browserPage;
        /// <summary>
        /// Assigning a non-null page marks IsOpenedThisSession; assigning null leaves that flag as
        /// it was. Neither case raises a change notice for BrowserPage itself.
        /// </summary>
        public MitarenBrowserPage BrowserPage
        {
            get
            {
                return _browserPage;
            }
            set
            {
                _browserPage = value;
                if (value != null)
                {
                    IsOpenedThisSession = true;
                }
            }
        }

        // Tracks the associated ContentPage if any
        private System.Windows.Controls.Page _contentPage;
        /// <summary>
        /// Same rule as BrowserPage: a non-null content page marks the entry as opened this
        /// session, and null never clears it.
        /// </summary>
        public System.Windows.Controls.Page ContentPage
        {
            get
            {
                return _contentPage;
            }
            set
            {
                _contentPage = value;
                if (value != null)
                {
                    IsOpenedThisSession = true;
                }
            }
        }

        // Tracks audio state
        private bool _isPlayingAudio;
        public bool IsPlayingAudio
        {
            get
            {
                return _isPlayingAudio;
            }
            set
            {
                if (_isPlayingAudio != value)
                {
                    _isPlayingAudio = value;
                    OnPropertyChanged(nameof(IsPlayingAudio));
                }
            }
        }

        // Track whether this page has been opened/instantiated in the current session
        private bool _isOpenedThisSession;
        /// <summary>
        /// Set true by the BrowserPage and ContentPage setters. It is not a DataMember, so an entry
        /// loaded from storage starts as false.
        /// </summary>
        public bool IsOpenedThisSession
        {
            get
            {
                return _isOpenedThisSession;
            }
            set
            {
                if (_isOpenedThisSession != value)
                {
                    _isOpenedThisSession = value;
                    OnPropertyChanged(nameof(IsOpenedThisSession));
                }
            }
        }

        /// <summary>
        /// Track the window this page is currently docked in
        /// </summary>
        private object _dockedWindow;
        /// <summary>
        /// The comparison is by reference on object. IsDocked is computed from the same field and
        /// has no setter, so this setter raises its change too; without that second notice a
        /// binding to IsDocked would keep showing the old state.
        /// </summary>
        public object DockedWindow
        {
            get
            {
                return _dockedWindow;
            }
            set
            {
                if (_dockedWindow != value)
                {
                    _dockedWindow = value;
                    OnPropertyChanged(nameof(DockedWindow));
                    OnPropertyChanged(nameof(IsDocked));
                }
            }
        }

        /// <summary>
        /// Returns true if this page is currently open in a docked window
        /// </summary>
        public bool IsDocked => _dockedWindow != null;

        // ---- Thumbnails ----
        private string _screenNumber;
        public string ScreenNumber
        {
            get
            {
                return _screenNumber;
            }
            set
            {
                if (_screenNumber != value)
                {
                    _screenNumber = value;
                    OnPropertyChanged(nameof(ScreenNumber));
                }
            }
        }

        /// <summary>
        /// Returns a BitmapImage of the file path
        /// This is preferred over Thumbnail because DataGrid/ListView view cache can lock thumbnail.jpg
        /// preventing the History/Pinned windows from dragging pages with thumbnails.
        /// </summary>
        public BitmapImage ThumbnailImage
        {
            // A new BitmapImage is built on every read. With OnLoad the file is read in full
            // during EndInit, and the cache option has to be set between BeginInit and EndInit for
            // that to apply. Reading ThumbnailPath also creates the page's folder as a side
            // effect.
            get
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(ThumbnailPath, UriKind.Absolute);
                image.EndInit();
                return image;
            }
        }

        /// <summary>
        /// Builds HistoryDataPath\&lt;name&gt;\thumbnail.jpg, where the folder name comes from
        /// ConvertUrlToWindowsFileName(Url), and creates the folder if it is missing, so even a
        /// read touches the disk. Thumbnail builds the same path without creating the folder. With
        /// a null Url the name conversion throws.
        /// </summary>
        public string ThumbnailPath
        {
            get
            {
                string fileName_FromURL = ConvertUrlToWindowsFileName(this.Url);
                string directory = Path.Combine(BrowserHistory.HistoryDataPath, fileName_FromURL);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                return Path.Combine(directory, "thumbnail.jpg");
            }
        }

        #region Main Method

        /// <summary>
        /// Stamps LastVisit with local time and bumps VisitCount. Both are auto-properties, so no
        /// PropertyChanged is raised for either.
        /// </summary>
        public void NewVisit()
        {
            LastVisit = DateTime.Now;
            VisitCount++;
        }

        [DataMember]

        public List<string> fp = new List<string>();

        #endregion //Main Method

        #region Constructor
        /// <summary>
        /// Start empty so the PageLinks.Any and Insert calls in GetYouTubePageData and the link
        /// filters work before any parse has run. ParseImages and ParseLinks replace these lists
        /// rather than clearing them.
        /// </summary>
        private List<string> pageImages = new();
        private List<PageLink> pageLinks = new();

        /// <summary>
        /// Leaves every member at its default, including FirstVisit, which stays DateTime.MinValue,
        /// unlike in the URL constructor.
        /// </summary>
        public WebPageData()
        {
        }

        #endregion //Constructor


        private string CheckUrlForMitarenFlags(string url)
        {
            return url;
        }

        public Visibility SelectedVisibilty
        {
            get
            {
                if (IsSelected)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private bool _IsSelected;
        /// <summary>
        /// Raises change notices on every set, even for the same value. It also raises one for
        /// SelectedVisibilty, which is computed from this flag and has no setter of its own.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(SelectedVisibilty));
            }
        }

        private bool _IsPinned;
        [DataMember]
        public bool IsPinned
        {
            get
            {
                return _IsPinned;
            }
            set
            {
                _IsPinned = value;
                OnPropertyChanged(nameof(IsPinned));
            }
        }

        private long _PinnedOrder;
        [DataMember]
        public long PinnedOrder
        {
            get
            {
                return _PinnedOrder;
            }
            set
            {
                _PinnedOrder = value;
                OnPropertyChanged(nameof(PinnedOrder));
            }
        }

        private int _DisplayOrder;

        /// <summary>
        /// DisplayOrder is the order in which elements appear
        /// in the display area of Mitaren browsers
        /// By clicking the Order button, items can be 
        /// tossed around without losing the Pin order
        /// </summary>
        /// 
        [DataMember]
        public int DisplayOrder
        {
            get
            {
                return _DisplayOrder;
            }
            set
            {
                _DisplayOrder = value;
                OnPropertyChanged(nameof(DisplayOrder));
            }
        }

        private bool _IsCurrentPage;
        public bool IsCurrentPage
        {
            get
            {
                return _IsCurrentPage;
            }
            set
            {
                _IsCurrentPage = value;
                OnPropertyChanged(nameof(IsCurrentPage));
            }
        }

        /// <summary>
        /// DataMember is on the private field, so DataContractSerializer writes and reads it under
        /// the field's own name. On load it fills the field directly, bypassing the setter and its
        /// PropertyChanged.
        /// </summary>
        [DataMember]
        private string _SearchEngineName;
        
        public string SearchEngineName
        {
            get
            {
                return _SearchEngineName;
            }
            set
            {
                _SearchEngineName = value;
                OnPropertyChanged(nameof(SearchEngineName));
            }
        }

        /// <summary>
        /// Persisted through the field in the same way as _SearchEngineName.
        /// </summary>
        [DataMember]
        private string _SearchEngineColor;
        
        public string SearchEngineColor
        {
            get
            {
                return _SearchEngineColor;
            }
            set
            {
                _SearchEngineColor = value;
                OnPropertyChanged(nameof(SearchEngineColor));
            }
        }

        private string _DirectoryThumbnail = null;

        /// <summary>
        /// DirectoryThumbnail, if set, 
        /// prevents the ThumbnailUrl from being overridden
        /// when visisting the page
        /// </summary>
        /// 
        [DataMember]
        public string DirectoryThumbnail
        {
            get
            {
                return _DirectoryThumbnail;
            }
            set
            {
                // A null or empty value is ignored, so once a directory thumbnail is set it can
                // only be replaced, never cleared through this property. The notices for
                // DirectoryThumbnail and Thumbnail are still raised on every call.
                if (!string.IsNullOrEmpty(value))
                {
                    _DirectoryThumbnail = value;
                }

                OnPropertyChanged(nameof(DirectoryThumbnail));
                OnPropertyChanged(nameof(Thumbnail));
            }
        }

        /// <summary>
        /// Holds the exception caught while reading the directory_thumbnail parameter in the URL
        /// constructor. That failure does not stop construction.
        /// </summary>
        private Exception Error;

        #region WebPageData Constructor


        public WebPageData(string url)
        {
            // These start addresses keep the raw string as Url and return before any query
            // parsing, so Authority stays null and DirectoryThumbnail stays unset.
            if (url == "mitaren:home" || url == "home" || url == "mitaren:home" || url == "about:blank")
            {
                // No normalization, no overflow querying
                Url = url;
                FirstVisit = DateTime.Now;
                return;
            }

            try
            {
                // new Uri throws for a relative or malformed address; the catch below records it
                // in Error and the url is kept unchanged. ParseQueryString decodes the value, so
                // an encoded image address arrives here in plain form. Thumbnail later falls back
                // to DirectoryThumbnail when ThumbnailUrl is empty.
                this.DirectoryThumbnail = HttpUtility.ParseQueryString(new Uri(url).Query).Get("directory_thumbnail");
                if (!String.IsNullOrEmpty(DirectoryThumbnail))
                {
                    // This should be used by all children of the containing Directory page
                    this.ThumbnailUrl = this.DirectoryThumbnail;

                    // Remove the querystring arg that has been added for processing by this URL
                    int pos = url.IndexOf("?directory_thumbnail");
                    url = url.Substring(0, pos);
                }

            }
            catch (Exception ex)
            {
                Error = ex;
            }

            // Url is assigned after the trim, so the stored address no longer carries the
            // thumbnail parameter. The setter raises a change only if the value differs.
            this.Url = url;

            try
            {
                // Uri.Authority keeps a non-default port, as in "a.b:8080". If parsing fails, the
                // catch leaves Authority null, and DisplayTitle then falls back to the host or the
                // raw Url.
                Uri uri = new Uri(this.Url);
                Authority = uri.Authority;
            }
            catch
            {

            }
            
            // Both constructor paths stamp FirstVisit. LastVisit and VisitCount are left for
            // NewVisit.
            FirstVisit = DateTime.Now;
        }

        /// <summary>
        /// Use this to reduce the url that a badly-typed URL will be removed 
        /// from the bookmarks list
        /// 
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string StripUrl(string url)
        {
            if (!String.IsNullOrEmpty(url))
            {
                url = url.ToLower();
                url = url.Replace("https", "");
                url = url.Replace("http", "");
                url = url.Replace("www.", "");
                url = url.Replace("/", "");
            }


            return url;
        }

        /// <summary>
        /// SameUrl - Compares the url passed to the url of the WebPageData object
        /// Used to acknowledge variants of the naming convention
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        /// 
        public bool SameUrl(string url)
        {
            return StripUrl(url) == StripUrl(this.Url);
        }

        /// <summary>
        /// Returns true if either the url or the title matches this page
        /// </summary>
        /// <param name="url"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        /// 

        public bool SamePage(string url, string title)
        {
            // A match on either the reduced URLs or the exact Title strings is enough, so two
            // different addresses with an identical title count as the same page.
            bool result = StripUrl(url) == StripUrl(this.Url);
            bool sameTitle = title == this.Title;
            return result || sameTitle;
        }


        /// <summary>
        /// Use this to see if two objects are in the same instance
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public bool SameBrowser(MitarenBrowserPage page)
        {
            // Tests whether the given page is the one stored in BrowserPage, using the ==
            // operator.
            return page == this.BrowserPage;

        }

        /// <summary>
        /// Returns a string that is safe as a filename
        /// </summary>
        /// <param name="urlText"></param>
        /// <returns></returns>
        /// 
        public static string ConvertUrlToWindowsFileName(string urlText)
        {
            List<string> results = new();
            string result = "";

            Regex r = new Regex("[a-z]+", RegexOptions.IgnoreCase);

            foreach (Match m in r.Matches(urlText))
            {
                results.Add(m.Value);
            }

            for (int i = 0; i < results.Count; i++)
            {
                result += results[i];
                result += "_";
            }

            return result;
        }

        #endregion //WebPageData Constructor

        private string _Url;
        [DataMember]
        public string Url
        {
            get
            {
                return _Url;
            }
            set
            {
                // Authority is not touched here; the constructor and GetPageData set it themselves
                // whenever they change Url.
                var changed = _Url != value;
                _Url = value;
                if (changed)
                {
                    OnPropertyChanged(nameof(Url));
                }
            }
        }

        private string _Authority;
        [DataMember]
        public string Authority
        {
            get
            {
                return _Authority;
            }
            set
            {
                var changed = _Authority != value;
                _Authority = value;
                if (changed)
                {
                    OnPropertyChanged(nameof(Authority));
                }
            }
        }

        private string _Title;
        [DataMember]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                // "&amp;" is replaced before URL decoding. URL decoding also turns "+" into a
                // space, so titles that contain a plus sign lose it.
                if (value != null)
                {
                    value = value.Replace("&amp;", "&");
                }

                value = HttpUtility.UrlDecode(value);
                var changed = _Title != value;
                _Title = value;
                if (changed)
                {
                    // ShareSubject and DisplayTitle are computed from Title and have no setters,
                    // so their notices are raised here whenever the decoded title changes.
                    WriteToConsole("WebPageData Title set: " + value);
                    OnPropertyChanged(nameof(Title));
                    OnPropertyChanged(nameof(this.ShareSubject));
                    OnPropertyChanged(nameof(this.Title));
                    OnPropertyChanged(nameof(this.DisplayTitle));
                }
            }
        }

        /// <summary>
        /// Set by the URL constructor and persisted along with LastVisit.
        /// </summary>
        [DataMember]
        public DateTime FirstVisit { get; set; }

        [DataMember]
        public DateTime LastVisit { get; set; }

        /// <summary>
        /// Not persisted, and raises no change notice.
        /// </summary>
        public DateTime LastActive { get; set; }

        public string DisplayTitle
        {
            get
            {
                // Return title if available
                if (!string.IsNullOrWhiteSpace(_Title))
                {
                    return _Title;
                }
                // Return authority if available
                else if (!string.IsNullOrWhiteSpace(this.Authority))
                {
                    return this.Authority;
                }
                // Use Host from Uri if Url is available
                else if (!string.IsNullOrEmpty(this.Url))
                {
                    try
                    {
                        return new Uri(this.Url).Host;
                    }
                    catch
                    {
                        return this.Url; // If Uri parsing fails, return Url as is
                    }
                }

                // If no title, authority, or Url, return null
                return null;
            }
        }

        /// <summary>
        /// Incremented only by NewVisit in this class.
        /// </summary>
        [DataMember]
        public int VisitCount { get; set; }

            

        public string ShareSubject
        {
            get
            {
                // Falls back to Title, which may itself be null, when Subject is empty or equals
                // the literal on this line.
                if (string.IsNullOrEmpty(this.Subject) || this.Subject == "Yahoo")
                {
                    return this.Title;
                }
                else
                {
                    return this.Subject;
                }
            }
        }

        [DataMember]
        public string LocalFolder { get; set; }
        

        private string _Subject;
        public string Subject
        {
            get
            {
                return _Subject;
            }
            set
            {
                // Subject is not persisted. ParseHeaders resets it to null and refills it from the
                // title element, fb_title or og:title, whichever comes last in the head.
                value = HttpUtility.UrlDecode(value);
                var changed = _Subject != value;


                // Subject compares the URL-decoded value and returns early when nothing changed.
                // The "&amp;" replacement happens after that comparison.
                if (!changed)
                    return;

                if (value != null)
                {
                    value = value.Replace("&amp;", "&");
                }

                WriteToConsole("WebPageData Subject set: " + value);
                _Subject = value;
                if (changed)
                {
                    
                    OnPropertyChanged(nameof(Subject));
                    OnPropertyChanged(nameof(this.ShareSubject));
                }

            }
        }

        private string _Description;
        [DataMember]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                // Only "&amp;" is replaced. Unlike Title and Subject, there is no URL decoding and
                // no PropertyChanged, so a bound view sees a new Description only when it reads
                // the property again.
                if (value != null)
                {
                    value = value.Replace("&amp;", "&");
                }
                
                _Description = value;
            }
        }

        private string _YouTubeID;
        public string YouTubeID
        {
            get
            {
                return _YouTubeID;
            }
            set
            {
                // A non-empty ID replaces ThumbnailUrl with the ytimg hqdefault image for that ID,
                // which overrides any og:image set earlier. A null or empty ID leaves ThumbnailUrl
                // alone.
                _YouTubeID = value;
                if (!string.IsNullOrEmpty(value))
                {
                    string imageUrl = "https://i.ytimg.com/vi/" + _YouTubeID + "/hqdefault.jpg";
                    this.ThumbnailUrl = imageUrl;
                }

            }
        }

        private string _Ico;
        public string Ico
        {
            get
            {
                return _Ico;
            }
            set
            {
                // FaviconUrl is announced only when no explicit _FaviconUrl is set, because only
                // then does the FaviconUrl getter depend on Ico. Ico raises no notice for itself.
                _Ico = value;
                if (string.IsNullOrEmpty(_FaviconUrl))
                {
                    OnPropertyChanged(nameof(FaviconUrl));
                }
            }
        }

        private string _FaviconUrl;
        public string FaviconUrl
        {
            get
            {
                // First check if we have an explicit favicon URL
                if (!string.IsNullOrEmpty(_FaviconUrl))
                {
                    return _FaviconUrl;
                }

                // Fall back to parsed icon link
                if (!string.IsNullOrEmpty(Ico))
                {
                    try
                    {
                        string iconUrl = Ico;

                        // Handle protocol-relative URLs
                        if (iconUrl.StartsWith("//"))
                        {
                            Uri baseUri = new Uri(this.Url);
                            iconUrl = baseUri.Scheme + ":" + iconUrl;
                        }
                        // Handle absolute path URLs
                        else if (iconUrl.StartsWith("/"))
                        {
                            Uri baseUri = new Uri(this.Url);
                            iconUrl = $"{baseUri.Scheme}://{baseUri.Host}{iconUrl}";
                        }

                        return iconUrl;
                    }
                    catch
                    {
                        // Return original URL if conversion fails
                    }

                    return Ico;
                }

                return null;
            }
            set
            {
                if (_FaviconUrl != value)
                {
                    _FaviconUrl = value;
                    OnPropertyChanged(nameof(FaviconUrl));
                    OnPropertyChanged(nameof(FaviconUrl));
                }
            }
        }

        private string _ThumbnailUrl;

        /// <summary>
        /// Compared against the path only, so a query or fragment after the extension does not hide
        /// it.
        /// </summary>
        private static readonly string[] _imageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".webp", ".bmp", ".svg", ".ico", ".avif" };

        /// <summary>
        /// Returns true if the URL points to an image file based on its extension.
        /// </summary>
        public static bool IsImageUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;
            try
            {
                var uri = new Uri(url);
                var path = uri.AbsolutePath;
                foreach (var ext in _imageExtensions)
                {
                    if (path.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }

        [DataMember]
        public string ThumbnailUrl
        {
            get
            {
                return _ThumbnailUrl;
            }
            set
            {
                // Null is always stored, which is how ParseHeaders clears the field before a new
                // parse.
                try
                {
                    var changed = value != _ThumbnailUrl;

                    // Values equal to the default or to a set directory thumbnail are not stored, so
                    // the existing URL is kept. The change check still compares against the old
                    // field, so listeners may be notified even though nothing was stored.
                    if (value == null || (value != defaultThumbnail && value != DirectoryThumbnail))
                    {
                        // Don't set to default or directory and overwrite any existing thumbnail
                        _ThumbnailUrl = value;
                    }

                    if (changed)
                    {
                        // Thumbnail is announced as well, because its getter reads this field.
                        WriteToConsole("WebPageData Thumbnail set: " + value);
                        OnPropertyChanged(nameof(ThumbnailUrl));
                        OnPropertyChanged(nameof(Thumbnail));
                        OnPropertyChanged(nameof(DirectoryThumbnail));
                    }
                }
                catch (Exception ex)
                {

                }
                    
            }
        }

        /// <summary>
        /// The marker for "no thumbnail": the ThumbnailUrl setter refuses to store it, and
        /// GetPageData skips the download when Thumbnail resolves to it.
        /// </summary>
        public static readonly string defaultThumbnail = "http://mitaren.example/images/lighthouse.png";

        [DataMember]
        public string Thumbnail
        {
            get
            {
                try
                {
                    // 1. Check for local downloaded thumbnail first
                    if (!string.IsNullOrEmpty(Url) && !string.IsNullOrEmpty(BrowserHistory.HistoryDataPath))
                    {
                        string fileName_FromURL = ConvertUrlToWindowsFileName(Url);
                        string localThumb = Path.Combine(BrowserHistory.HistoryDataPath, fileName_FromURL, "thumbnail.jpg");
                        if (File.Exists(localThumb))
                        {
                            return localThumb;
                        }
                    }
                }
                catch (Exception)
                {
                    // Continue to check other sources
                }

                // 1b. Mitaren internal pages have no external thumbnail - return default
                if (!string.IsNullOrEmpty(Url) && Url.StartsWith("mitaren://", StringComparison.OrdinalIgnoreCase))
                {
                    return defaultThumbnail;
                }

                try
                {
                    // Every candidate inside this try depends on Url parsing as an absolute
                    // address. With a null or relative Url the constructor throws, and
                    // ThumbnailUrl, DirectoryThumbnail and Ico are all skipped in favour of the
                    // image check and the default.
                    Uri uri = new Uri(Url);
                    string baseUrl = uri.Scheme;
                    string baseHost = uri.Host;

                    if (!string.IsNullOrEmpty(ThumbnailUrl))
                    {
                        // Handle protocol-relative URLs
                        if (ThumbnailUrl.StartsWith("//"))
                        {
                            ThumbnailUrl = baseUrl + ":" + ThumbnailUrl;
                        }
                        // Handle absolute path URLs
                        else if (ThumbnailUrl.StartsWith("/"))
                        {
                            ThumbnailUrl = String.Format("{0}://{1}{2}", baseUrl, baseHost, ThumbnailUrl);
                        }
                        return ThumbnailUrl;
                    }

                    // 3. Check directory thumbnail
                    if (!string.IsNullOrEmpty(DirectoryThumbnail))
                    {
                        // Reached only when ThumbnailUrl is empty.
                        return DirectoryThumbnail;
                    }

                    //2. Try the favicon as a potential thumbnail
                    if (!string.IsNullOrEmpty(Ico))
                    {
                        // Handle protocol-relative URLs
                        if (Ico.StartsWith("//"))
                        {
                            // Ico is normalized in place in the same way, and its setter then
                            // raises a FaviconUrl notice when no explicit favicon is set.
                            Ico = baseUrl + ":" + Ico;
                        }
                        // Handle absolute path URLs
                        else if (Ico.StartsWith("/"))
                        {
                            Ico = baseUrl + "://" + baseHost + Ico;
                        }
                        return Ico;
                    }
                }
                catch (Exception)
                {
                    // If URL parsing fails, continue to default
                }
                
                // 5. If URL points directly to an image file, use it as thumbnail
                if (IsImageUrl(Url))
                {
                    // The address itself serves as the thumbnail when IsImageUrl sees an image
                    // extension, as for a page opened directly on a .jpg file.
                    return Url;
                }

                // 6. Finally, Default site logo
                return defaultThumbnail;
            }
            set
            {
                // Storing goes through ThumbnailUrl, so the same filter applies. Because Thumbnail
                // is also a DataMember, the resolved value is what gets serialized, possibly a
                // local file path, and on load it is fed back into ThumbnailUrl.
                ThumbnailUrl = value;
            }
        }

        #region Properties

        /// <summary>
        /// Set by GetPageData from the latest loaded document. ParseHeaders, ParseImages,
        /// ParseLinks and the YouTube parsers read these fields, so calling them before any load
        /// sees null and finds nothing.
        /// </summary>
        private HtmlNode HeadNode;

        private HtmlNode BodyNode;

        private string Html;

        /// <summary>
        /// When true, GetPageData still parses but does not register the page with history or the
        /// page list.
        /// </summary>
        public bool IsDisposed { get; set; } = false;

        #endregion //Properties

        #region Methods

        private void WriteToConsole(string s)
        {
            
        }

        public async Task<WebPageData> GetPageData()
        {
            // Without a BrowserPage there is no view to read, so null is returned. Otherwise the
            // call is delegated with scrolling off.
            if (this.BrowserPage == null)
                return null;
            MitarenWebView2 webView = this.BrowserPage.webView;
            return await GetPageData(webView);
        }

        public async Task<WebPageData> GetPageData(Microsoft.Web.WebView2.Wpf.WebView2 webView, bool enableScrolling = false)
        {
            try
            {
                // Source is read first so it can be compared with the URL recorded by the last
                // call that got past the guard.
                Uri pageSource = webView.Source;

                // Defensive guard: prevent re-entry if already processing this URL
                if (isProcessingPage)
                {
                    // Only a repeated URL is skipped, returning this with whatever data it already
                    // holds. A call for a different URL goes on and takes over lastProcessedUrl.
                    // The flag spans every await below and is reset in finally, including on the
                    // early returns.
                    if (pageSource?.AbsoluteUri == lastProcessedUrl)
                    {
                        WriteToConsole($"GetPageData: Already processing {pageSource?.AbsoluteUri}, skipping re-entry");
                        return this;
                    }
                }

                isProcessingPage = true;
                lastProcessedUrl = pageSource?.AbsoluteUri;

                WriteToConsole($"WebPageData::GetPageData: {this.Title} - {this.Url}");

                // A missing source or a blank page produces null and leaves this object's page
                // data unchanged.
                if (pageSource == null)
                    return null;

                if (webView.Source == new Uri("about:blank"))
                    return null;

                // Skip data: URLs - they contain large payloads that are unsafe to parse
                if (pageSource.Scheme.Equals("data", StringComparison.OrdinalIgnoreCase))
                {
                    WriteToConsole($"GetPageData: Skipping data: URL ({pageSource.AbsoluteUri.Substring(0, Math.Min(80, pageSource.AbsoluteUri.Length))}...)");
                    return null;
                }

                // The core is initialized with the shared environment before CoreWebView2 is
                // touched. If it is still null after initialization, null is returned.
                var env = await WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
                await webView.EnsureCoreWebView2Async(env);

                if (webView.CoreWebView2 == null)
                    return null;

                // These lines overwrite Url with the normalized absolute form from Uri, set
                // Authority from it, and pass the document title through the Title setter's
                // decoding.
                Url = pageSource.AbsoluteUri;
                Authority = pageSource.Authority;
                Title = webView.CoreWebView2.DocumentTitle;

                try
                {
                    // The favicon is taken only when WebView2 reports one, so an earlier
                    // FaviconUrl survives an empty report. Any exception here is ignored.
                    var faviconUrlValue = webView.CoreWebView2.FaviconUri;
                    if (!string.IsNullOrEmpty(faviconUrlValue))
                        FaviconUrl = faviconUrlValue;
                }
                catch { }

                try
                {
                    Html = await webView.ExecuteScriptAsync("document.documentElement.outerHTML;");
                }
                catch (Exception ex)
                {
                    return null;
                }

                try
                {
                    // Regex.Unescape turns backslash escapes back into characters, and the two
                    // Remove calls drop the opening and closing quote marks. Example: quote,
                    // <p>a\"b</p>, quote becomes <p>a"b</p>. If a step throws, Html keeps whatever
                    // it had reached and parsing goes on.
                    Html = System.Text.RegularExpressions.Regex.Unescape(Html);
                    Html = Html.Remove(0, 1);
                    Html = Html.Remove(Html.Length - 1, 1);
                }
                catch (Exception ex)
                {
                }

                // One document feeds both HeadNode and BodyNode. A page without a head or body
                // element yields null nodes and empty parses.
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(Html);

                HtmlNode documentNode = doc.DocumentNode;

                HeadNode = documentNode.SelectSingleNode("//head");
                BodyNode = documentNode.SelectSingleNode("//body");

                string subject = this.Subject;
                // The order matters. ParseHeaders resets and refills ThumbnailUrl from og:image,
                // which ParseImages then puts at the front of PageImages. ParseLinks resolves
                // relative hrefs against the Url set above and rebuilds PageLinks, which
                // GetYouTubePageData then extends.
                ParseHeaders();
                ParseImages();
                ParseLinks();

                // Authority is matched as a substring, so any host containing "youtube" takes this
                // branch, while the short youtu.be host does not contain that text.
                if (pageSource.Authority.Contains("youtube"))
                {
                    GetYouTubePageData();

                    // Only do YouTube scrolling when explicitly requested (e.g., from right-click share/save)
                    if (enableScrolling)
                    {
                        try
                        {
                            // The view is muted, every media element is muted and paused, and an
                            // observer mutes elements added later, so playback stays silent while
                            // the page is scrolled.
                            webView.CoreWebView2.IsMuted = true;
                            await webView.ExecuteScriptAsync(@"
                                // Mute existing elements
                                document.querySelectorAll('video, audio').forEach(el => {
                                    el.muted = true;
                                    el.volume = 0;
                                    el.pause();
                                });

                                // Set up mutation observer to mute any new video/audio elements
                                const observer = new MutationObserver((mutations) => {
                                    document.querySelectorAll('video, audio').forEach(el => {
                                        el.muted = true;
                                        el.volume = 0;
                                    });
                                });
                                observer.observe(document.body, { childList: true, subtree: true });
                            ");

                            WriteToConsole("Scrolling page to trigger YouTube lazy loading...");

                            // Scrolls to 800, 1600, 2400, 3200 and 4000 pixels with half a second
                            // between steps, muting again each time, then returns to the top. That
                            // is about three seconds of waiting in all, so content loaded on
                            // scroll is in the DOM before it is read again.
                            for (int i = 0; i < 5; i++)
                            {
                                await webView.ExecuteScriptAsync($"window.scrollTo(0, {(i + 1) * 800});");
                                await webView.ExecuteScriptAsync(@"
                                    document.querySelectorAll('video, audio').forEach(el => {
                                        el.muted = true;
                                        el.volume = 0;
                                    });
                                ");
                                await Task.Delay(500);
                            }

                            await webView.ExecuteScriptAsync("window.scrollTo(0, 0);");
                            await Task.Delay(500);

                            WriteToConsole("Scrolling complete, re-parsing HTML...");

                            // The HTML is fetched and unescaped as before, but only BodyNode is
                            // replaced; HeadNode and the header data stay from the first load.
                            Html = await webView.ExecuteScriptAsync("document.documentElement.outerHTML;");
                            Html = System.Text.RegularExpressions.Regex.Unescape(Html);
                            Html = Html.Remove(0, 1);
                            Html = Html.Remove(Html.Length - 1, 1);

                            doc = new HtmlDocument();
                            doc.LoadHtml(Html);
                            BodyNode = doc.DocumentNode.SelectSingleNode("//body");

                            WriteToConsole("Re-parsing links after lazy loading...");
                            // ParseLinks starts a fresh list, so GetYouTubePageData has to run
                            // again to put back the current video and the related items.
                            ParseLinks();

                            GetYouTubePageData();
                        }
                        catch (Exception ex)
                        {
                            WriteToConsole($"Error during scrolling: {ex.Message}");
                        }
                    }
                }

                // Fallback: If no thumbnail found from page parsing, use image URLs
                if (string.IsNullOrEmpty(ThumbnailUrl) && IsImageUrl(Url))
                {
                    // Current page is an image URL itself - use it as thumbnail
                    ThumbnailUrl = Url;
                    WriteToConsole($"WebPageData: URL is a direct image, using as thumbnail: {Url}");
                }

                // These fallbacks run only while ThumbnailUrl is still empty: first the page
                // address when it names an image, then the first image found on the page, then the
                // favicon. PageImages[0] may be relative; the Thumbnail getter makes "/" and "//"
                // forms absolute later.
                if (string.IsNullOrEmpty(ThumbnailUrl) && PageImages != null && PageImages.Count > 0)
                {
                    // Use first image found on page as thumbnail
                    ThumbnailUrl = PageImages[0];
                    WriteToConsole($"WebPageData: Using first page image as thumbnail: {ThumbnailUrl}");
                }

                if (string.IsNullOrEmpty(ThumbnailUrl))
                {
                    // Try favicon as last resort
                    if (!string.IsNullOrEmpty(FaviconUrl))
                    {
                        ThumbnailUrl = FaviconUrl;
                    }
                    // Or try Ico from header links
                    else if (!string.IsNullOrEmpty(Ico))
                    {
                        if (Ico.StartsWith("//"))
                            ThumbnailUrl = pageSource.Scheme + ":" + Ico;
                        else if (Ico.StartsWith("/"))
                            ThumbnailUrl = pageSource.Scheme + "://" + pageSource.Host + Ico;
                        else
                            ThumbnailUrl = Ico;
                    }
                }

                // Trigger thumbnail download
                string thumbPath = Thumbnail;
                // Reading Thumbnail just above runs the full resolution and may rewrite
                // ThumbnailUrl or Ico. A result that is neither the default nor an existing file,
                // such as a remote address or a local path not yet written, is passed to
                // BrowserPages.DownloadThumbnail on a pool thread.
                if (!string.IsNullOrEmpty(thumbPath) && thumbPath != defaultThumbnail && !File.Exists(thumbPath))
                {
                    // Url and the thumbnail are copied into locals, so the background task keeps
                    // the values of this call even if the properties change meanwhile. Its
                    // exceptions are swallowed.
                    string capturedUrl = Url;
                    string capturedThumb = thumbPath;
                    Task.Run(() =>
                    {
                        try { BrowserPages.DownloadThumbnail(capturedUrl, capturedThumb); } catch { }
                    });
                }

                // PageImages has no notifying setter, and list changes raise nothing, so these
                // notices are what tell bindings that the parse is done.
                OnPropertyChanged(nameof(Thumbnail));
                OnPropertyChanged(nameof(PageImages));
                OnPropertyChanged(nameof(PageLinks));

                if (!IsDisposed)
                {
                    if (MitarenBrowserWindow.BrowserHistory != null)
                    {
                        // Both collections receive this same object after each parse that reaches
                        // this point; a disposed page is left out.
                        MitarenBrowserWindow.BrowserHistory.AddOrUpdateEntry(this, false);
                    }
                    if (MitarenBrowserWindow.Pages != null)
                    {
                        MitarenBrowserWindow.Pages.AddOrUpdateEntry(this, false);
                    }
                }


                #region IsSelected

                if (MitarenBrowserWindow.CurrentBrowserWindow != null)
                {
                    // Selection is recomputed with == against the current window's active page.
                    this.IsSelected = this.BrowserPage == MitarenBrowserWindow.CurrentBrowserWindow.CurrentBrowserPage;
                }

                #endregion IsSelected

                return this;
            }
            catch (Exception ex)
            {
                // An unexpected failure also yields null, so callers cannot tell it apart from the
                // early exits.
                return null;
            }
            finally
            {
                // Runs on every exit path, so an early return or an exception never leaves the
                // guard set.
                isProcessingPage = false;
            }
        }

        // Instance-level guards against re-entry
        private bool isProcessingPage = false;
        /// <summary>
        /// Stores the AbsoluteUri of the last call that passed the guard.
        /// </summary>
        private string lastProcessedUrl = null;

        public void Dispose()
        {
        }

        #endregion //Methods

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with prepared arguments; the overload below builds them from a
        /// name.
        /// </summary>
        public virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, e);
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // The ?. operator reads the handler once, so a listener removed between the check and
            // the call causes no null reference. When called with no argument, the caller's member
            // name is used.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion //Events

        #region Qualifiers

        private string _Headers;
        public string Headers
        {
            get
            {
                return _Headers;
            }
            set
            {
                // Holds the outer HTML of each title and meta element in the head, each preceded
                // by a newline, as gathered by ParseHeaders.
                _Headers = value;
                OnPropertyChanged(nameof(Headers));

            }
        }

        public List<string> PageImages
        {
            get
            {
                return pageImages;
            }
            set
            {
                // Unlike the PageLinks setter, this one raises no notice; GetPageData announces
                // PageImages after parsing.
                pageImages = value;
            }
        }

        // Parses the headers
        private void ParseHeaders()
        {
            // Values are reset before reading, so nothing from a previous page survives. Clearing
            // YouTubeID leaves ThumbnailUrl as it was, since that setter only acts on a non-empty
            // ID, so ThumbnailUrl is cleared on its own line.
            this.YouTubeID = null;
            this.ThumbnailUrl = null;
            this.Description = null;
            this.Subject = null;
            this.Ico = null;

            string headers = "";

            // Without a head element every field stays cleared, and Headers keeps its previous
            // text.
            if (HeadNode != null)
            {
                foreach (var node in HeadNode.DescendantsAndSelf())
                {
                    if (node.NodeType == HtmlNodeType.Element)
                    {
                        // A non-empty content attribute wins over the element's text, and both are
                        // trimmed. Example: a meta tag with content " Foo " yields "Foo", while a
                        // title element with text "Bar" yields "Bar".
                        string attributeValue = node.GetAttributeValue("content", "");
                        string textValue = node.InnerText;
                        string meta = String.Empty;
                        if (!String.IsNullOrEmpty(textValue))
                        {
                            meta = textValue.Trim();
                        }
                        if (!String.IsNullOrEmpty(attributeValue))
                        {
                            meta = attributeValue.Trim();
                        }
                        string name = node.GetAttributeValue("name", "");
                        string property = node.GetAttributeValue("property", "");
                        // Later matches overwrite earlier ones, so document order decides. With a
                        // title element followed by og:title, Subject ends up as the og:title
                        // content, and the same holds for the description sources.
                        if (node.Name == "title")
                        {
                            headers += Environment.NewLine + node.OuterHtml;
                            this.Subject = meta;
                        }
                        if (node.Name == "description")
                        {
                            headers += Environment.NewLine + node.OuterHtml;
                            this.Description = meta;
                        }
                        if (node.Name == "meta")
                        {
                            headers += Environment.NewLine + node.OuterHtml;

                            if (name == "description")
                            { this.Description = meta; }

                            if (name == "fb_title")
                            {
                                this.Subject = meta;
                            }

                            if (name == "fb_description")
                            { this.Description = meta; }

                            if (property == "og:title")
                            {
                                this.Subject = meta;
                                
                            }
                            if (property == "og:description")
                            { this.Description = meta; }

                            // og:image goes through the ThumbnailUrl setter and its filter. A
                            // YouTube ID set later replaces it.
                            if (property == "og:image")
                            { this.ThumbnailUrl = meta; }
                        }
                        // The rel test is a substring match, so values such as "shortcut icon" or
                        // "apple-touch-icon" also qualify, and the last matching link in the head
                        // wins.
                        if (node.Name == "link" && node.GetAttributeValue("rel", "").Contains("icon"))
                        {
                            string href = node.GetAttributeValue("href", "");
                            this.Ico = href;
                        }
                    }

                }

                this.Headers = headers;
            }

        }

        private string GetFirstImage()
        {
            

            if (BodyNode != null)
            {
                PageImages = new List<string>();

                foreach (var node in BodyNode.DescendantsAndSelf())
                {
                    

                    if (node.Name == "img")
                    {
                        string src = node.GetAttributeValue("src", "");
                        if (!String.IsNullOrEmpty(src))
                        {
                            return src;
                        }
                    }
                }
            }
            
            return null;
        }

        // Parses all images on the page
        public List<string> ParseImages()
        {
            // A new list replaces the old one on each call. Sources are kept as written in the src
            // attribute, relative or not, in document order, with exact duplicates skipped.
            PageImages = new List<string>();

            if (BodyNode != null)
            {
                foreach (var node in BodyNode.DescendantsAndSelf())
                {


                    if (node.Name == "img")
                    {
                        string src = node.GetAttributeValue("src", "");
                        if (!String.IsNullOrEmpty(src) && !PageImages.Contains(src))
                        {
                            PageImages.Add(src);

                        }
                    }

                }
            }

            // Add og:image as first thumbnail candidate if not already present
            if (!String.IsNullOrEmpty(ThumbnailUrl) && !PageImages.Contains(ThumbnailUrl))
            {
                // The header thumbnail goes in front only when the page already has images and it
                // is not among them. Example: images [a, b] with og:image c give [c, a, b], while
                // a page with no img elements keeps an empty list.
                if (PageImages.Count > 0)
                    PageImages.Insert(0, ThumbnailUrl);
            }

            

            return PageImages;
        }
        
        /// <summary>
        /// The setter announces the change, but Add and Insert on the list do not, so GetPageData
        /// raises PageLinks itself after parsing.
        /// </summary>
        public List<PageLink> PageLinks
        {
            get
            {
                return pageLinks;
            }
            set
            {
                pageLinks = value;
                OnPropertyChanged(nameof(this.PageLinks));
            }
        }

        // Parses all links on the page
        public List<PageLink> ParseLinks()
        {
            // Replacing the list drops every link from a previous parse, including YouTube entries
            // added by GetYouTubePageData.
            PageLinks = new List<PageLink>();

            if (BodyNode != null)
            {
                foreach (var node in BodyNode.DescendantsAndSelf())
                {

                    if (node.Name == "a")
                    {
                        string href = node.GetAttributeValue("href", "");
                        string text = node.InnerText;
                        string title = node.GetAttributeValue("title", "");

                        if (!String.IsNullOrEmpty(href))
                        {
                            try
                            {
                                // Convert relative URLs to absolute
                                string absoluteUrl = href;
                                if (!href.StartsWith("http"))
                                {
                                    Uri pageUri = new Uri(this.Url);
                                    string baseUrl = pageUri.Scheme + "://" + pageUri.Host;

                                    if (href.StartsWith("//"))
                                    {
                                        absoluteUrl = pageUri.Scheme + ":" + href;
                                    }
                                    else if (href.StartsWith("/"))
                                    {
                                        absoluteUrl = new Uri(pageUri, href).AbsoluteUri;
                                    }
                                    else if (!href.StartsWith("#") && !href.StartsWith("javascript:") && !href.StartsWith("mailto:"))
                                    {
                                        absoluteUrl = new Uri(pageUri, href).AbsoluteUri;
                                    }
                                    else
                                    {
                                        continue; // Skip anchors, javascript, and mailto links
                                    }
                                }

                                // Skip YouTube video links from outbound PageLinks - they're shown
                                // in the related videos grid instead (prevents duplicates in ExternalLinksPanel)
                                if (IsYouTubeUrl() && absoluteUrl.Contains("/watch?v="))
                                {
                                    continue;
                                }

                                PageLink pageLink = new PageLink(absoluteUrl, text, title, this.Url);

                                // Duplicates are judged by exact Url, so the first anchor for an
                                // address keeps its text and title.
                                if (!PageLinks.Any(l => l.Url == pageLink.Url))
                                {
                                    PageLinks.Add(pageLink);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Just ignore exceptions with URl parsing
                            }
                        }
                    }
                }
            }

            return PageLinks;
        }

        // Get links by category
        public List<PageLink> GetContentLinks()
        {
            // Each filter builds a new list from the current PageLinks, so changing the returned
            // list does not alter PageLinks.
            return PageLinks.Where(l => l.Type == PageLink.LinkType.Content ||
                                      l.Type == PageLink.LinkType.Video ||
                                      l.Type == PageLink.LinkType.Document).ToList();
        }

        public List<PageLink> GetExternalLinks()
        {
            return PageLinks.Where(l => l.IsExternal).ToList();
        }

        public List<PageLink> GetSelectedLinks()
        {
            return PageLinks.Where(l => l.IsSelected).ToList();
        }

        public List<PageLink> GetYouTubeLinks()
        {
            // An entry counts when its URL contains a watch, short-link or shorts pattern in any
            // letter case, or when a VideoId has already been assigned.
            return PageLinks.Where(l =>
                l.Url != null && (
                    (l.Url.ToLower().Contains("youtube.com/watch?v=")) ||
                    (l.Url.ToLower().Contains("youtu.be/")) ||
                    (l.Url.ToLower().Contains("youtube.com/shorts/")) ||
                    (!string.IsNullOrEmpty(l.VideoId))
                )).ToList();
        }

        public bool IsYouTubeUrl()
        {
            if (string.IsNullOrEmpty(Url))
                return false;

            string lowerUrl = Url.ToLower();
            // This is a plain substring test on the whole URL, so an address that merely mentions
            // the domain in its query also counts.
            return lowerUrl.Contains("youtube.com") || lowerUrl.Contains("youtu.be");
        }

        public List<PageLink> ParseYouTubeRelatedVideos()
        {
            List<PageLink> relatedVideos = new List<PageLink>();

            if (BodyNode == null)
                return relatedVideos;

            try
            {
                // Create debug file
                string debugPath = Path.Combine(Path.GetTempPath(), "youtube_parse_results.txt");
                // Each call overwrites a diagnostic text file in the temp folder with the outcome
                // for every candidate. The file is closed before the normal return.
                StreamWriter debugWriter = new StreamWriter(debugPath, false);

                debugWriter.WriteLine("YouTube Video Parsing Results");
                debugWriter.WriteLine("==============================");
                debugWriter.WriteLine($"Current Page URL: {Url}");
                debugWriter.WriteLine($"Current Video ID: {YouTubeID}");
                debugWriter.WriteLine();

                // Also write the full body HTML to file for debugging
                try
                {
                    string htmlDebugPath = Path.Combine(@"C:\Repos\TelmeTo\EllaFen", "youtube_body_html.txt");
                    File.WriteAllText(htmlDebugPath, BodyNode?.OuterHtml ?? "NULL");
                    debugWriter.WriteLine($"Full HTML written to: {htmlDebugPath}");
                }
                catch { }

                // Try multiple selectors to find YouTube video links
                var titleLinks = BodyNode.SelectNodes("//a[contains(@class, 'yt-lockup-metadata-view-model__title')]");
                // In HtmlAgilityPack an XPath starting with "//" searches the whole document even
                // when called on BodyNode. Only the title anchors found by the selector above
                // produce results; the watch-link and lockup counts are written to the log only.
                debugWriter.WriteLine($"XPath search: //a[contains(@class, 'yt-lockup-metadata-view-model__title')]");

                // Also try to find any links with /watch?v= pattern
                var videoLinks = BodyNode.SelectNodes("//a[contains(@href, '/watch?v=')]");
                debugWriter.WriteLine($"All links with /watch?v=: {videoLinks?.Count ?? 0}");

                // Also check if there are any yt-lockup-view-model elements
                var lockupModels = BodyNode.SelectNodes("//yt-lockup-view-model");
                debugWriter.WriteLine($"All yt-lockup-view-model elements: {lockupModels?.Count ?? 0}");
                debugWriter.WriteLine();

                if (titleLinks != null)
                {
                    debugWriter.WriteLine($"Found {titleLinks.Count} YouTube video title links");
                    debugWriter.WriteLine();
                    WriteToConsole($"Found {titleLinks.Count} YouTube video title links");

                    int videoIndex = 0;
                    foreach (var titleLink in titleLinks)
                    {
                        try
                        {
                            videoIndex++;
                            debugWriter.WriteLine($"=== Video #{videoIndex} ===");

                            // Extract href from title anchor
                            string href = titleLink.GetAttributeValue("href", "");
                            debugWriter.WriteLine($"Href: {href}");
                            if (string.IsNullOrEmpty(href))
                            {
                                debugWriter.WriteLine("SKIPPED: Empty href");
                                debugWriter.WriteLine();
                                continue;
                            }

                            // Extract video ID from href
                            string videoId = ExtractYouTubeIdFromUrl($"https://www.youtube.com{href}");
                            // The href is treated as a path on the YouTube host, so a relative
                            // "/watch?v=ID&t=5" yields the ID through its v parameter.
                            debugWriter.WriteLine($"Video ID: {videoId}");

                            // Skip if no video ID found or if this is the current video
                            if (string.IsNullOrEmpty(videoId))
                            {
                                debugWriter.WriteLine("SKIPPED: Could not extract video ID");
                                debugWriter.WriteLine();
                                continue;
                            }

                            // The video currently shown is left out, because GetYouTubePageData
                            // adds it separately at the front of PageLinks.
                            if (videoId == YouTubeID)
                            {
                                debugWriter.WriteLine("SKIPPED: This is the current video");
                                debugWriter.WriteLine();
                                continue;
                            }

                            // Check for duplicates
                            if (relatedVideos.Any(v => v.VideoId == videoId))
                            {
                                debugWriter.WriteLine("SKIPPED: Duplicate video ID");
                                debugWriter.WriteLine();
                                continue;
                            }

                            // Get title from the span with role="text"
                            string title = titleLink.SelectSingleNode(".//span[@role='text']")?.InnerText?.Trim();
                            // The text span is preferred; without it, the anchor's whole inner
                            // text is used. Either one is HTML-decoded.
                            debugWriter.WriteLine($"Title from span[role='text']: {title}");

                            // Fallback to text content if no span found
                            if (string.IsNullOrEmpty(title))
                            {
                                title = titleLink.InnerText?.Trim();
                                debugWriter.WriteLine($"Title from InnerText: {title}");
                            }

                            // Decode HTML entities in title (e.g., &#39; to ')
                            if (!string.IsNullOrEmpty(title))
                            {
                                title = HttpUtility.HtmlDecode(title);
                                debugWriter.WriteLine($"Title after HTML decode: {title}");
                            }

                            // Find the parent lockup-view-model element to get author info
                            string authorName = null;
                            // The lockup is taken to be three parents above the title anchor. If
                            // the structure differs, no metadata is found and Author stays null.
                            var lockupElement = titleLink.ParentNode?.ParentNode?.ParentNode;
                            debugWriter.WriteLine($"Parent lockup element: {lockupElement?.Name}");

                            if (lockupElement != null)
                            {
                                // Author is in a metadata view model within the lockup
                                var metadataNodes = lockupElement.SelectNodes(".//yt-content-metadata-view-model//span[@role='text']");
                                debugWriter.WriteLine($"Found {metadataNodes?.Count ?? 0} metadata nodes");

                                if (metadataNodes != null && metadataNodes.Count > 0)
                                {
                                    // First metadata node is author name
                                    authorName = metadataNodes[0].InnerText?.Trim();
                                    debugWriter.WriteLine($"Author (raw): {authorName}");
                                    if (!string.IsNullOrEmpty(authorName))
                                    {
                                        // Clean up author name - remove verified badge text and decode HTML
                                        authorName = authorName.Split('\n')[0].Trim();
                                        // Only the first metadata span counts as the author, and
                                        // only its first line is kept, before HTML decoding.
                                        authorName = HttpUtility.HtmlDecode(authorName);
                                        debugWriter.WriteLine($"Author (cleaned): {authorName}");
                                    }
                                }
                            }

                            // Build thumbnail URL from video ID
                            string thumbnailUrl = $"https://i.ytimg.com/vi/{videoId}/hqdefault.jpg";
                            // The thumbnail and watch URL are built from the ID alone, so every
                            // entry gets the canonical watch address whatever extra parameters the
                            // href carried.
                            debugWriter.WriteLine($"Thumbnail URL: {thumbnailUrl}");

                            // Create video link
                            PageLink videoLink = new PageLink(
                                $"https://www.youtube.com/watch?v={videoId}",
                                title,
                                title,
                                this.Url
                            )
                            {
                                VideoId = videoId,
                                Type = PageLink.LinkType.Video,
                                ThumbnailUrl = thumbnailUrl,
                                Author = authorName
                            };

                            // The object initializer above runs after the constructor, so Type is
                            // forced to Video whatever DetermineLinkType chose.
                            relatedVideos.Add(videoLink);
                            debugWriter.WriteLine($"ADDED to list (total: {relatedVideos.Count})");
                            debugWriter.WriteLine();
                        }
                        catch (Exception ex)
                        {
                            debugWriter.WriteLine($"ERROR: {ex.Message}");
                            debugWriter.WriteLine();
                        }
                    }
                }

                debugWriter.WriteLine();
                debugWriter.WriteLine($"=== FINAL RESULTS ===");
                debugWriter.WriteLine($"Total videos parsed: {relatedVideos.Count}");
                debugWriter.WriteLine();
                debugWriter.WriteLine("Videos in final list:");
                for (int i = 0; i < relatedVideos.Count; i++)
                {
                    var video = relatedVideos[i];
                    debugWriter.WriteLine($"{i + 1}. [{video.VideoId}] {video.Title}");
                    debugWriter.WriteLine($"   Author: {video.Author}");
                    debugWriter.WriteLine($"   URL: {video.Url}");
                    debugWriter.WriteLine();
                }

                // The returned list is capped at the first 100 entries in document order.
                debugWriter.Close();
                WriteToConsole($"Parsed {relatedVideos.Count} YouTube related videos");
                WriteToConsole($"Debug output written to: {debugPath}");

                // Return up to 100 related videos
                return relatedVideos.Take(100).ToList();
            }
            catch (Exception ex)
            {
                // On failure, the videos gathered so far are returned without the cap.
                return relatedVideos;
            }
        }

        private string ExtractYouTubeIdFromUrl(string url)
        {
            // Empty input gives null.
            if (string.IsNullOrEmpty(url))
                return null;

            try
            {
                Uri uri = new Uri(url);

                // youtube.com/watch?v=VIDEO_ID
                if (uri.Host.Contains("youtube.com"))
                {
                    // For a youtube.com host, the v query value is returned;
                    // ".../watch?v=abc&t=10" gives "abc". A youtube.com address without v falls
                    // through to the youtu.be test and then to null.
                    var queryParams = HttpUtility.ParseQueryString(uri.Query);
                    string id = queryParams.Get("v");
                    if (!string.IsNullOrEmpty(id))
                        return id;
                }

                // youtu.be/VIDEO_ID
                if (uri.Host.Contains("youtu.be"))
                {
                    // For the short host, everything after the leading slash is the ID, so path
                    // "/abc" gives "abc".
                    string id = uri.AbsolutePath.TrimStart('/');
                    // Remove any query params from the ID
                    int queryIndex = id.IndexOf('?');
                    if (queryIndex > 0)
                        id = id.Substring(0, queryIndex);
                    if (!string.IsNullOrEmpty(id))
                        return id;
                }
            }
            catch (Exception ex)
            {
                // Could not extract video ID
            }

            // Unparseable addresses and hosts of neither kind give null.
            return null;
        }

        private void GetYouTubePageData()
        {
            // Get video ID from URL query string (v=VIDEO_ID)
            string videoId = ExtractYouTubeIdFromUrl(this.Url);
            // The URL's v parameter is the primary source of the ID.
            if (!string.IsNullOrEmpty(videoId))
            {
                this.YouTubeID = videoId;
                WriteToConsole($"Extracted YouTube ID from URL: {videoId}");
            }

            // Also try to get video ID from DOM element as fallback
            if (BodyNode != null)
            {
                string search = "//ytd-watch-flexy";
                var youTubeCore = BodyNode.SelectSingleNode(search);
                if (youTubeCore != null)
                {
                    var videoIdAttr = youTubeCore.GetAttributeValue("video-id", "");
                    if (!string.IsNullOrEmpty(videoIdAttr))
                    {
                        // Only override if URL didn't have one, or DOM value differs (shouldn't happen normally)
                        if (string.IsNullOrEmpty(YouTubeID) || YouTubeID == videoIdAttr)
                        {
                            // The DOM's video-id attribute is used only when the URL gave no ID or
                            // names the same one, so a differing DOM value never replaces the
                            // URL's ID.
                            this.YouTubeID = videoIdAttr;
                            WriteToConsole($"Found YouTube ID in DOM: {videoIdAttr}");
                        }
                    }
                }
            }

            // Check if this is a channel page
            bool isChannelPage = this.Url.Contains("/@") || this.Url.Contains("/channel/") || this.Url.Contains("/c/");

            // The channel test just above is a substring check for "/@", "/channel/" or "/c/", and
            // it is consulted only when no video ID was found.
            if (!string.IsNullOrEmpty(YouTubeID))
            {
                // Add the current video as the first item so it shows playing state in the side panel
                string currentVideoUrl = "https://www.youtube.com/watch?v=" + YouTubeID;
                // The current video entry uses the canonical watch URL and is inserted at index 0,
                // marked selected, with the title and with the ThumbnailUrl that setting YouTubeID
                // produced. It is added only when that URL is not already in PageLinks; ParseLinks
                // has already dropped watch links on YouTube pages.
                bool alreadyExists = this.PageLinks.Any(l => l.Url == currentVideoUrl);
                if (!alreadyExists)
                {
                    var currentVideoLink = new PageLink(
                        currentVideoUrl,
                        this.Title ?? "Current Video",
                        this.Title ?? "Current Video",
                        this.Url)
                    {
                        VideoId = YouTubeID,
                        ThumbnailUrl = this.ThumbnailUrl,
                        Type = PageLink.LinkType.Video,
                        IsSelected = true
                    };
                    this.PageLinks.Insert(0, currentVideoLink);
                }

                // Regular YouTube video page - search whole BodyNode with specific selector
                var relatedVideos = this.ParseYouTubeRelatedVideos();
                // Related videos are appended after the page links, skipping any whose canonical
                // URL is already present.
                foreach (var video in relatedVideos)
                {
                    if (!this.PageLinks.Any(l => l.Url == video.Url))
                    {
                        this.PageLinks.Add(video);
                    }
                }
                WriteToConsole($"Parsed {relatedVideos.Count} YouTube related videos");
            }
            else if (isChannelPage)
            {
                // Channel page - parse video links from the DOM
                WriteToConsole("Detected YouTube channel page, parsing videos...");

                if (BodyNode != null)
                {
                    List<PageLink> channelVideos = new List<PageLink>();

                    // Look for video elements in channel page (ytd-grid-renderer, ytd-rich-grid-media, etc.)
                    var videoElements = BodyNode.SelectNodes("//ytd-rich-item-renderer");
                    // For rich item renderers, the anchor with id video-title-link is used, or
                    // failing that any watch link. The title attribute supplies the title, or else
                    // the nested video-title text.
                    if (videoElements != null)
                    {
                        WriteToConsole($"Found {videoElements.Count} rich item renderers");
                        foreach (var item in videoElements)
                        {
                            try
                            {
                                var videoLink = item.SelectSingleNode(".//a[@id='video-title-link']");
                                if (videoLink == null)
                                {
                                    videoLink = item.SelectSingleNode(".//a[contains(@href, '/watch?v=')]");
                                }

                                if (videoLink != null)
                                {
                                    string href = videoLink.GetAttributeValue("href", "");
                                    string title = videoLink.GetAttributeValue("title", "");

                                    // Get title from inner text
                                    if (string.IsNullOrEmpty(title))
                                    {
                                        var titleElement = videoLink.SelectSingleNode(".//yt-formatted-string[@id='video-title']");
                                        if (titleElement != null)
                                        {
                                            title = titleElement.InnerText?.Trim();
                                        }
                                    }

                                    // Only site-relative hrefs are accepted. They are prefixed
                                    // with the YouTube host so ExtractYouTubeIdFromUrl can parse
                                    // them, and hrefs without a v parameter are dropped.
                                    if (!string.IsNullOrEmpty(href) && href.StartsWith("/"))
                                    {
                                        string fullUrl = "https://www.youtube.com" + href;
                                        string videoIdFromHref = ExtractYouTubeIdFromUrl(fullUrl);

                                        if (!string.IsNullOrEmpty(videoIdFromHref))
                                        {
                                            var videoPageLink = new PageLink(fullUrl, title, title, this.Url)
                                            {
                                                VideoId = videoIdFromHref,
                                                ThumbnailUrl = $"https://i.ytimg.com/vi/{videoIdFromHref}/hqdefault.jpg",
                                                Type = PageLink.LinkType.Video
                                            };
                                            channelVideos.Add(videoPageLink);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteToConsole($"Error parsing rich item: {ex.Message}");
                            }
                        }
                    }

                    // Also try ytd-grid-video-renderer
                    var gridVideos = BodyNode.SelectNodes("//ytd-grid-video-renderer");
                    // Grid renderers are read the same way, but only through the video-title
                    // anchor and its title attribute. Both passes can collect the same video, and
                    // the merge below keeps the first.
                    if (gridVideos != null)
                    {
                        WriteToConsole($"Found {gridVideos.Count} grid video renderers");
                        foreach (var item in gridVideos)
                        {
                            try
                            {
                                var videoLink = item.SelectSingleNode(".//a[@id='video-title']");
                                if (videoLink != null)
                                {
                                    string href = videoLink.GetAttributeValue("href", "");
                                    string title = videoLink.GetAttributeValue("title", "");

                                    if (!string.IsNullOrEmpty(href) && href.StartsWith("/"))
                                    {
                                        string fullUrl = "https://www.youtube.com" + href;
                                        string videoIdFromHref = ExtractYouTubeIdFromUrl(fullUrl);

                                        if (!string.IsNullOrEmpty(videoIdFromHref))
                                        {
                                            var videoPageLink = new PageLink(fullUrl, title, title, this.Url)
                                            {
                                                VideoId = videoIdFromHref,
                                                ThumbnailUrl = $"https://i.ytimg.com/vi/{videoIdFromHref}/hqdefault.jpg",
                                                Type = PageLink.LinkType.Video
                                            };
                                            channelVideos.Add(videoPageLink);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteToConsole($"Error parsing grid video: {ex.Message}");
                            }
                        }
                    }

                    // Add channel videos to page links
                    foreach (var video in channelVideos)
                    {
                        if (!this.PageLinks.Any(l => l.Url == video.Url))
                        {
                            this.PageLinks.Add(video);
                        }
                    }

                    WriteToConsole($"Parsed {channelVideos.Count} videos from channel page DOM");
                }

                // Also extract video IDs from YouTube /shorts/ and /watch?v= URLs in PageLinks
                foreach (var link in this.PageLinks)
                {
                    // Links already collected that point to shorts or watch pages get VideoId,
                    // Type and, if missing, a thumbnail filled in; links that already have a
                    // VideoId are left alone.
                    if (link.Url != null && string.IsNullOrEmpty(link.VideoId))
                    {
                        string extractedId = null;
                        if (link.Url.Contains("/shorts/"))
                        {
                            // The ID is the run of letters, digits, "_" and "-" after "/shorts/",
                            // so "/shorts/Ab_1-x?feature=y" gives "Ab_1-x".
                            var shortsMatch = System.Text.RegularExpressions.Regex.Match(link.Url, @"/shorts/([a-zA-Z0-9_-]+)");
                            if (shortsMatch.Success)
                            {
                                extractedId = shortsMatch.Groups[1].Value;
                                link.VideoId = extractedId;
                                link.Type = PageLink.LinkType.Video;
                                if (string.IsNullOrEmpty(link.ThumbnailUrl))
                                    link.ThumbnailUrl = $"https://i.ytimg.com/vi/{extractedId}/hqdefault.jpg";
                                if (string.IsNullOrEmpty(link.Text))
                                    link.Text = "YouTube Short: " + extractedId;
                            }
                        }
                        else if (link.Url.Contains("/watch?v="))
                        {
                            extractedId = ExtractYouTubeIdFromUrl(link.Url);
                            if (!string.IsNullOrEmpty(extractedId))
                            {
                                link.VideoId = extractedId;
                                link.Type = PageLink.LinkType.Video;
                                if (string.IsNullOrEmpty(link.ThumbnailUrl))
                                    link.ThumbnailUrl = $"https://i.ytimg.com/vi/{extractedId}/hqdefault.jpg";
                            }
                        }
                    }
                }

                // Counts every link that now has a VideoId, including ones that did not come from
                // the channel parse.
                WriteToConsole($"Total: {this.PageLinks.Count(l => !string.IsNullOrEmpty(l.VideoId))} video links on channel page");
            }
        }

        #region PageLink Class

        /// <summary>
        /// A collected link. IsExternal and Type are computed once in the constructor from the URL,
        /// text and page address given at that time, and are not recomputed when Url or Text change
        /// later; callers may override Type with an object initializer.
        /// </summary>
        public class PageLink
        {
            public string Url { get; set; }
            public string Text { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public LinkType Type { get; set; }
            public bool IsExternal { get; set; }
            public bool IsSelected { get; set; }
            public string ThumbnailUrl { get; set; }
            public string Author { get; set; }
            public string VideoId { get; set; }

            public PageLink(string url, string text, string title, string baseUrl)
            {
                this.Url = url;
                // Text and title are trimmed; null stays null.
                this.Text = text?.Trim();
                this.Title = title?.Trim();
                this.IsExternal = DetermineIfExternal(url, baseUrl);
                this.Type = DetermineLinkType(url, text);
            }

            private bool DetermineIfExternal(string url, string baseUrl)
            {
                try
                {
                    if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(baseUrl))
                        return false;

                    if (!url.StartsWith("http"))
                        return false;

                    Uri linkUri = new Uri(url);
                    Uri baseUri = new Uri(baseUrl);

                    return linkUri.Host != baseUri.Host;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Rules are tried in order, and the first match wins. Any URL containing "video", such
            /// as "/video-tips.png", is classed as Video before the image rule is reached.
            /// Extensions are tested on the full URL, so "/f.pdf?dl=1" fails the document rule and
            /// ends up as Content. Navigation depends on the link text, so "Contact us" is
            /// Navigation. Social matches a fixed list of domains.
            /// </summary>
            private LinkType DetermineLinkType(string url, string text)
            {
                if (string.IsNullOrEmpty(url))
                    return LinkType.Unknown;

                string lowerUrl = url.ToLower();
                string lowerText = text?.ToLower() ?? "";

                // YouTube video detection (specific pattern, no extension needed)
                if (lowerUrl.Contains("youtube.com") || lowerUrl.Contains("youtu.be") ||
                    lowerUrl.Contains("vimeo.com") || lowerUrl.Contains("video"))
                    return LinkType.Video;

                // Image detection
                if (lowerUrl.EndsWith(".jpg") || lowerUrl.EndsWith(".jpeg") || lowerUrl.EndsWith(".png") ||
                    lowerUrl.EndsWith(".gif") || lowerUrl.EndsWith(".webp") || lowerUrl.EndsWith(".svg"))
                    return LinkType.Image;

                // Document detection
                if (lowerUrl.EndsWith(".pdf") || lowerUrl.EndsWith(".doc") || lowerUrl.EndsWith(".docx") ||
                    lowerUrl.EndsWith(".xls") || lowerUrl.EndsWith(".xlsx") || lowerUrl.EndsWith(".ppt") ||
                    lowerUrl.EndsWith(".pptx"))
                    return LinkType.Document;

                // Social media detection
                if (lowerUrl.Contains("facebook.com") || lowerUrl.Contains("twitter.com") ||
                    lowerUrl.Contains("instagram.com") || lowerUrl.Contains("linkedin.com"))
                    return LinkType.Social;

                // Navigation detection (common navigation patterns)
                if (lowerText.Contains("home") || lowerText.Contains("menu") ||
                    lowerText.Contains("about") || lowerText.Contains("contact") ||
                    lowerText.Contains("login") || lowerText.Contains("signup"))
                    return LinkType.Navigation;

                // Content link (internal pages, articles, etc.)
                return LinkType.Content;
            }

            public enum LinkType
            {
                /// <summary>
                /// Returned by DetermineLinkType only for a null or empty URL.
                /// </summary>
                Unknown,
                Navigation,    // Menu, header, footer links
                Content,       // Internal content links
                Media,         // General media links (legacy, kept for compatibility)
                Document,      // PDF, DOC, etc.
                Social,        // Social media
                Video,         // Specific video platforms
                Image          // Image files
            }
        }

        #endregion //PageLink Class

        #endregion //Qualifiers


    }
}
