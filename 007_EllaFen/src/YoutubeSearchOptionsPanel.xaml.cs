/*
 * Runs a search panel that turns typed text, pasted text or preset buttons into a web address for
 * the video site, and announces it through SearchEvent. Most actions send a verb, a URL and the
 * keywords to subscribers and then hide the panel. Typed searches are also stored in a history
 * file in the cache folder, newest first and with no case-insensitive duplicates. That file is
 * read back into the text box's suggestion list when the folder is set. YoutubeSearchOptions holds
 * the URL rules and checks region codes against a fixed list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace EllaFen
{
    public partial class YoutubeSearchOptionsPanel : UserControl
    {
        /// <summary>
        /// This folder holds the history file and the other cached search files. When it is null or
        /// empty, history is not loaded or saved and GetLastSearchText returns an empty string. Set
        /// it through SetCachedSearchesFolder so that the history is loaded as well.
        /// </summary>
        public string CacheFolder = null;
        private const string SearchHistoryFileName = "YouTubeSearchHistory.txt";
        private const int MaxHistoryItems = 50;
        public YoutubeSearchOptionsPanel()
        {
            this.InitializeComponent();

            Overlay.Loaded += Overlay_Loaded;
            this.IsVisibleChanged += YoutubeSearchOptionsPanel_IsVisibleChanged;
        }

        /// <summary>
        /// This handler fires on both show and hide. Only the change to visible sends the
        /// "activity" command to Overlay.
        /// </summary>
        private void YoutubeSearchOptionsPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                Overlay.HandleCommand("activity", null);
        }

        /// <summary>
        /// Fills the search box with the name of the newest cached file and gives the box focus, so
        /// the user can rerun or edit that search.
        /// </summary>
        public void LoadLastSearchText()
        {
            AutoCompleteTextBox txtSearchTerms = Overlay.GetElementByUid("txtSearchTerms") as AutoCompleteTextBox;
            txtSearchTerms.textBox.Text = GetLastSearchText();
            txtSearchTerms.Focus();
        }
        /// <summary>
        /// Scans only the top level of CacheFolder, skips the history file, and keeps the file with
        /// the latest write time; on a tie the first file found wins. For example, if dogs.json was
        /// written before cats.json, the result is "cats". The result is empty when the folder is
        /// unset or holds no other file. A folder that is set but does not exist makes GetFiles
        /// throw.
        /// </summary>
        public string GetLastSearchText()
        {

            if (!string.IsNullOrEmpty(CacheFolder))
            {
                DirectoryInfo di = new DirectoryInfo(CacheFolder);
                FileInfo latestFile = null;
                foreach (FileInfo file in di.GetFiles())
                {
                    if (file.Name.Equals(SearchHistoryFileName, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (latestFile == null || file.LastWriteTime > latestFile.LastWriteTime)
                        latestFile = file;
                }

                if (latestFile != null)
                {
                    return (System.IO.Path.GetFileNameWithoutExtension(latestFile.FullName));
                }
            }
            return string.Empty;    
        }
        private void Overlay_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The first argument is the action: "navigate" comes with a URL and keywords, "close" with
        /// nulls, and "clearsearchterms" with empty strings.
        /// </summary>
        public delegate void SearchEventHandler(string strSearchType, string strParam, string strKeywords);
        public event SearchEventHandler SearchEvent;

        /// <summary>
        /// Empty input only beeps. Otherwise the steps run in this order: raise "navigate", hide
        /// the panel, add the text to the suggestions, save it to the history file, then clear the
        /// box.
        /// </summary>
        private void Go_Click(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtSearchTerms = Overlay.GetElementByUid("txtSearchTerms") as AutoCompleteTextBox;
            string strKeywords = txtSearchTerms.textBox.Text;
            if (string.IsNullOrEmpty(strKeywords))
                Console.Beep();
            else
            {
                string strUrl = BuildYouTubeUrl("keywords", string.Empty, strKeywords);

                SearchEvent?.Invoke("navigate", strUrl, strKeywords);
                Visibility = Visibility.Hidden;
                txtSearchTerms.AddItem(new AutoCompleteEntry(strKeywords, null));
                SaveSearchHistory(strKeywords);
                txtSearchTerms.textBox.Text = null;
            }
        }
        /// <summary>
        /// A sender that is not a Hyperlink, or a link whose parent is not a TextBlock, throws
        /// inside the try block, and the error appears in a message box.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink hlk = sender as Hyperlink;
                Run runFriendly = hlk.Inlines.FirstOrDefault() as Run;
                string strFriendly = runFriendly != null ? runFriendly.Text : string.Empty;
                string strID = (hlk.Parent as TextBlock).Uid;
                Visibility = Visibility.Hidden;

            }
            catch(Exception ex)
            {
                MessageBox.Show("error:" + ex.Message);
            }
        }
        private string GetKeywords()
        {
            AutoCompleteTextBox txtSearchTerms = Overlay.GetElementByUid("txtSearchTerms") as AutoCompleteTextBox;
            return(txtSearchTerms.Text);
        }
        /// <summary>
        /// Each preset button keeps its keywords in Tag and its search type and parameter in Uid,
        /// written as "type:param". For example, Uid "region:JP" gives type "region" and parameter
        /// "JP", which leads to the trending feed with "?gl=JP". A Uid with no colon gives an empty
        /// parameter.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                string strKeywords = btn.Tag.ToString();
                string[] uidParts = btn.Uid.Split(':');
                string searchType = uidParts[0];
                string param = uidParts.Length > 1 ? uidParts[1] : string.Empty;

                string strUrl = BuildYouTubeUrl(searchType, param, strKeywords);

                SearchEvent?.Invoke("navigate",strUrl,strKeywords);
                Visibility = Visibility.Hidden;
            }
            else
                MessageBox.Show("null tag for button");
        }
        private void CloseButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SearchEvent.Invoke("close", null,null);
        }
        /// <summary>
        /// The folder must be set before loading, because the history file path is built from
        /// CacheFolder.
        /// </summary>
        public void SetCachedSearchesFolder(string strPath)
        {
            CacheFolder = strPath;
            LoadSearchHistory();
        }

        private string GetSearchHistoryFilePath()
        {
            if (string.IsNullOrEmpty(CacheFolder))
                return null;
            
            return Path.Combine(CacheFolder, SearchHistoryFileName);
        }

        /// <summary>
        /// Replaces the suggestions with the file's lines, skipping blank lines and trimming the
        /// others. If the file or the text box is missing, it returns before ClearItems, so the
        /// current suggestions stay. Read errors are ignored.
        /// </summary>
        private void LoadSearchHistory()
        {
            try
            {
                string filePath = GetSearchHistoryFilePath();
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                    return;

                AutoCompleteTextBox txtSearchTerms = Overlay.GetElementByUid("txtSearchTerms") as AutoCompleteTextBox;
                if (txtSearchTerms == null)
                    return;

                txtSearchTerms.ClearItems();
                string[] searchTerms = File.ReadAllLines(filePath);
                foreach (string searchTerm in searchTerms)
                {
                    if (!string.IsNullOrWhiteSpace(searchTerm))
                    {
                        txtSearchTerms.AddItem(new AutoCompleteEntry(searchTerm.Trim(), null));
                    }
                }
            }
            catch (Exception)
            {
                // Silently fail - history is not critical
            }
        }

        /// <summary>
        /// Moves the term to the top of the file. For example, a file holding "Dogs" and "cats"
        /// with the new term "Cats" becomes "Cats", "Dogs". With 50 lines already stored, adding a
        /// new term drops the oldest line. The cache folder is created if it is missing.
        /// </summary>
        private void SaveSearchHistory(string searchTerm)
        {
            try
            {
                if (string.IsNullOrEmpty(CacheFolder) || string.IsNullOrWhiteSpace(searchTerm))
                    return;

                if (!Directory.Exists(CacheFolder))
                    Directory.CreateDirectory(CacheFolder);

                string filePath = GetSearchHistoryFilePath();
                List<string> history = new List<string>();

                // Load existing history
                if (File.Exists(filePath))
                {
                    history = File.ReadAllLines(filePath).ToList();
                }

                // Remove duplicates (case-insensitive)
                history.RemoveAll(h => h.Equals(searchTerm, StringComparison.OrdinalIgnoreCase));

                // Add to front of list
                history.Insert(0, searchTerm);

                // Keep only the most recent MaxHistoryItems
                if (history.Count > MaxHistoryItems)
                {
                    history = history.Take(MaxHistoryItems).ToList();
                }

                // Save back to file
                File.WriteAllLines(filePath, history);
            }
            catch(Exception)
            {
                // Silently fail - history is not critical
            }
        }

        private void txtSearchTerms_GotFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtSearchTerms = Overlay.GetElementByUid("txtSearchTerms") as AutoCompleteTextBox;
        }

        /// <summary>
        /// Searches at once with the clipboard text. Unlike a typed search, this term is not added
        /// to the suggestions or to the history file. Empty clipboard text only clears the box.
        /// </summary>
        private void ClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtSearchTerms = Overlay.GetElementByUid("txtSearchTerms") as AutoCompleteTextBox;
            string clipboardText = Clipboard.GetText();
            txtSearchTerms.textBox.Text = clipboardText;

            if (!string.IsNullOrEmpty(clipboardText))
            {
                string strUrl = BuildYouTubeUrl("keywords", string.Empty, clipboardText);
                SearchEvent?.Invoke("navigate", strUrl, clipboardText);
                Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Pressing Enter works like Go_Click, except that the text stays in the box and the panel
        /// is hidden after the history is saved, not before.
        /// </summary>
        private void txtURL_KeyUp(object sender, KeyEventArgs e)
        {
            AutoCompleteTextBox txtSearchTerms = Overlay.GetElementByUid("txtSearchTerms") as AutoCompleteTextBox;
            if (e.Key == Key.Return)
            {

                string strKeywords = txtSearchTerms.textBox.Text;
                if (string.IsNullOrEmpty(strKeywords))
                    Console.Beep();
                else
                {
                    string strUrl = BuildYouTubeUrl("keywords", string.Empty, strKeywords);
                    SearchEvent?.Invoke("navigate", strUrl, strKeywords);
                    txtSearchTerms.AddItem(new AutoCompleteEntry(strKeywords, null));
                    SaveSearchHistory(strKeywords);
                    Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Any change to the text hides the txtURLorKeywords label.
        /// </summary>
        private void AutoCompleteTextBox_TextChangedEvent(object sender, EventArgs e)
        {
            TextBlock txtblkURLorKeywords = Overlay.GetElementByUid("txtURLorKeywords") as TextBlock;
            txtblkURLorKeywords.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Empties the box and tells subscribers with "clearsearchterms". The history file on disk
        /// is left as it is.
        /// </summary>
        private void ClearSearchTermsButton_Click(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtSearchTerms = Overlay.GetElementByUid("txtSearchTerms") as AutoCompleteTextBox;
            txtSearchTerms.textBox.Text = string.Empty;
            SearchEvent.Invoke("clearsearchterms", string.Empty, string.Empty);
        }

        private void DropDownButton_Click(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtSearchTerms = Overlay.GetElementByUid("txtSearchTerms") as AutoCompleteTextBox;
            txtSearchTerms?.ShowDropDown();
            if (txtSearchTerms != null)
                txtSearchTerms.Focus();
        }

        private string BuildYouTubeUrl(string searchType, string param, string keywords)
        {
            return YoutubeSearchOptions.BuildYouTubeUrl(searchType, param, keywords);
        }
    }

    /// <summary>
    /// Builds a URL from a search type, a parameter and keywords. Search types match without regard
    /// to case, and a region suffix is added only when the code is in ValidRegionCodes.
    /// </summary>
    public class YoutubeSearchOptions
    {
        private const string BaseUrl = "https://www.youtube.com";
        /// <summary>
        /// The comparer ignores case, so "jp" and "JP" both pass. The builders convert the code to
        /// upper case before they add it to the URL.
        /// </summary>
        private static readonly HashSet<string> ValidRegionCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "US", "TW", "PH", "IN", "ES", "GB", "CA", "AU", "DE", "FR", "JP", "KR",
            "BR", "MX", "IT", "NL", "RU", "SE", "NO", "DK", "FI", "PL", "TR", "ID",
            "TH", "VN", "MY", "SG", "HK", "NZ", "IE", "AT", "CH", "BE", "PT", "GR",
            "CZ", "HU", "RO", "UA", "IL", "SA", "AE", "EG", "ZA", "NG", "KE", "AR",
            "CL", "CO", "PE", "VE"
        };

        public string SearchType { get; set; }
        public string Keywords { get; set; }
        public string Category { get; set; }
        public string RegionCode { get; set; }
        public int MaxResults { get; set; } = 25;

        public YoutubeSearchOptions() { }

        /// <summary>
        /// Only the "category" and "region" types read the parameter; every other type ignores it.
        /// </summary>
        public YoutubeSearchOptions(string searchType, string param, string keywords)
        {
            SearchType = searchType;
            Keywords = keywords;
            ParseParam(searchType, param);
        }

        private void ParseParam(string searchType, string param)
        {
            if (string.IsNullOrEmpty(param))
                return;

            switch (searchType?.ToLower())
            {
                case "category":
                    Category = param;
                    break;
                case "region":
                    RegionCode = param;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Both "keywords" and "keyword" select a keyword search. A null or unknown type goes to
        /// BuildDefaultUrl.
        /// </summary>
        public string BuildUrl()
        {
            switch (SearchType?.ToLower())
            {
                case "keywords":
                case "keyword":
                    return BuildKeywordSearchUrl();
                case "category":
                    return BuildCategoryUrl();
                case "region":
                    return BuildRegionUrl();
                default:
                    return BuildDefaultUrl();
            }
        }

        private string BuildKeywordSearchUrl()
        {
            if (string.IsNullOrEmpty(Keywords))
                return BaseUrl + "/feed/trending";

            string url = BaseUrl + "/results?search_query=" + Uri.EscapeDataString(Keywords);

            // Add region code if valid
            if (!string.IsNullOrEmpty(RegionCode) && ValidRegionCodes.Contains(RegionCode))
            {
                url += "&gl=" + RegionCode.ToUpper();
            }

            return url;
        }

        /// <summary>
        /// Uses Category as the query, or Keywords when Category is empty. If both are empty, it
        /// returns the trending feed.
        /// </summary>
        private string BuildCategoryUrl()
        {
            string categoryQuery = !string.IsNullOrEmpty(Category) ? Category : Keywords;

            if (string.IsNullOrEmpty(categoryQuery))
                return BaseUrl + "/feed/trending";

            string url = BaseUrl + "/results?search_query=" + Uri.EscapeDataString(categoryQuery);

            if (!string.IsNullOrEmpty(RegionCode) && ValidRegionCodes.Contains(RegionCode))
            {
                url += "&gl=" + RegionCode.ToUpper();
            }

            return url;
        }

        /// <summary>
        /// Keywords serve only as a fallback region code, never as a search. RegionCode "jp" gives
        /// "/feed/trending?gl=JP", while a value that is not in the list, such as "music", gives
        /// the plain trending feed. The query starts with "?" because no other parameter comes
        /// before it.
        /// </summary>
        private string BuildRegionUrl()
        {
            string searchQuery = !string.IsNullOrEmpty(RegionCode) ? RegionCode : Keywords;
            string url = BaseUrl + "/feed/trending";

            if (!string.IsNullOrEmpty(searchQuery) && ValidRegionCodes.Contains(searchQuery))
            {
                url += "?gl=" + searchQuery.ToUpper();
            }

            return url;
        }

        /// <summary>
        /// An unknown type still searches when keywords are present; with no keywords it returns
        /// the site's home address.
        /// </summary>
        private string BuildDefaultUrl()
        {
            if (!string.IsNullOrEmpty(Keywords))
            {
                string url = BaseUrl + "/results?search_query=" + Uri.EscapeDataString(Keywords);
                if (!string.IsNullOrEmpty(RegionCode) && ValidRegionCodes.Contains(RegionCode))
                {
                    url += "&gl=" + RegionCode.ToUpper();
                }
                return url;
            }
            return BaseUrl;
        }

        /// <summary>
        /// Creates a new options object on each call. A region code reaches a keyword search only
        /// when RegionCode is set directly, because ParseParam fills it only for the "region" type.
        /// </summary>
        public static string BuildYouTubeUrl(string searchType, string param, string keywords)
        {
            YoutubeSearchOptions options = new YoutubeSearchOptions(searchType, param, keywords);
            return options.BuildUrl();
        }

        /// <summary>
        /// The check ignores case, and a null or empty code returns false.
        /// </summary>
        public static bool IsValidRegionCode(string code)
        {
            return !string.IsNullOrEmpty(code) && ValidRegionCodes.Contains(code);
        }
    }
}
