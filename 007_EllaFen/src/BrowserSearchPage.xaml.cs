/*
 * Collects search terms, shows past searches newest first, and passes a chosen engine's filled-in
 * URL to whatever hosts the page. The host is either an overlay page or a tab callback, depending
 * on which constructor is used. A click on an engine button builds the URL from the button's Tag,
 * records the search in the shared history, and sends an "opensearchtabs" command with the text
 * and a one-item list. History loads on a background worker, which hands the list fill to the UI
 * thread and then hides the overlay's loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Web;
using System.ComponentModel;
using System.Windows.Threading;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for BrowserSearchPage.xaml
    /// </summary>
    public partial class BrowserSearchPage : Page
    {
        MitarenBrowserOverlayPage OverlayPage;
        private Action<string, object> _tabCallback;
        /// <summary>
        /// Points at the static MitarenBrowserWindow.SearchHistory, so every instance of this page
        /// reads and writes the same history object.
        /// </summary>
        private SearchHistory History = MitarenBrowserWindow.SearchHistory;
        private string _initialSearchText;
        /// <summary>
        /// Assigns neither OverlayPage nor _tabCallback.
        /// </summary>
        public BrowserSearchPage()
        {
            InitializeComponent();
        }

        public BrowserSearchPage(MitarenBrowserOverlayPage overlayPage, string initialSearchText = null)
        {
            this.OverlayPage = overlayPage;
            this._initialSearchText = initialSearchText;
            InitializeComponent();
        }

        /// <summary>
        /// With this constructor OverlayPage stays null, so the mic button does nothing and the
        /// loader is never hidden.
        /// </summary>
        public BrowserSearchPage(Action<string, object> tabCallback, string initialSearchText = null)
        {
            _tabCallback = tabCallback;
            _initialSearchText = initialSearchText;
            InitializeComponent();
        }

        /// <summary>
        /// Setting the text here raises TextChanged, which shows the clear button and hint for the
        /// preset text.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Set initial search text if provided
            if (!string.IsNullOrEmpty(_initialSearchText))
            {
                txtSearchTerms.Text = _initialSearchText;
            }
            
            StartLoadingSearchHistory();
        }

        private void StartLoadingSearchHistory()
        {
            // A new worker is created on each call, so a history clear can start a fresh load.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += LoadSearchHistory;
            worker.RunWorkerCompleted += LoadSearchHistoryCompleted;
            worker.RunWorkerAsync();
        }

        private void LoadSearchHistoryCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread; the null check covers pages hosted by a tab callback.
            OverlayPage?.HideLoader();
        }

        void LoadSearchHistory(object sender, DoWorkEventArgs args)
        {
            try
            {
                // Sorting and ToList run on the worker thread, so the UI thread receives a
                // finished snapshot.
                var sortedHistory = History.History.OrderByDescending(h => h.LastVisit).ToList();
                
                // Invoke blocks the worker until the UI thread has refilled the list, because the
                // ListBox may only be touched from its own thread.
                HistoryList.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    HistoryList.Items.Clear();
                    foreach (SearchEntry item in sortedHistory)
                    {
                        HistoryList.Items.Add(item);
                    }
                }));
            }
            catch (Exception)
            {
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The Tag holds a URL template, for example "...?q=$EARCH_TERM$"; with text "cats and
            // dogs", UrlEncode gives "cats+and+dogs" and the URL becomes "...?q=cats+and+dogs".
            var baseUrl = btn?.Tag?.ToString();
            var searchText = txtSearchTerms.Text;

            // Blank text or a button without a Tag ends here, before history or tabs are touched.
            if (string.IsNullOrWhiteSpace(searchText) || string.IsNullOrEmpty(baseUrl))
                return;

            // The engine name comes from the ToolTip, falling back to the Uid.
            string searchEngine = btn.ToolTip?.ToString() ?? btn.Uid;
            string encodedSearch = HttpUtility.UrlEncode(searchText);
            string url = baseUrl.Replace("$EARCH_TERM$", encodedSearch);

            // A solid brush yields a "#AARRGGBB" string; any other brush gets the gray fallback.
            string color = (btn.Background as SolidColorBrush)?.Color.ToString() ?? "#888888";

            // The history stores "name|template" with the template still unfilled, not the final
            // URL.
            var engines = new List<string> { $"{searchEngine}|{baseUrl}" };
            AddToSearchHistory(searchText, engines);

            var items = new List<SearchItem>
            {
                new SearchItem { Name = searchEngine, Url = url, Color = color }
            };

            Tuple<string, System.Collections.Generic.List<SearchItem>> itemsTuple = new Tuple<string, System.Collections.Generic.List<SearchItem>>(searchText, items);
            
            // The callback takes precedence when both hosts could apply.
            if (_tabCallback != null)
            {
                _tabCallback("opensearchtabs", itemsTuple);
            }
            else
            {
                OverlayPage.RunCommand("opensearchtabs", itemsTuple);
            }
        }

        public class SearchItem
        {
            public string Name { get; set; }
            public string Url { get; set; }
            public string Color { get; set; }
        }

        private void txtSearchTerms_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool hasText = !string.IsNullOrEmpty(txtSearchTerms.Text);
            btnClearSearch.Visibility = hasText ? Visibility.Visible : Visibility.Collapsed;
            // The hint follows the same rule as the clear button and is visible only while text is
            // present.
            txtSearchHint.Visibility = hasText ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ClearSearch_Click(object sender, RoutedEventArgs e)
        {
            txtSearchTerms.Text = string.Empty;
            txtSearchTerms.Focus();
        }

        private void AddToSearchHistory(string searchText, List<string> selectedEngines = null)
        {
            // The entry is only stamped with LastVisit and saved when engines are supplied, which
            // is always the case from SearchButton_Click.
            var entry = History.AddOrUpdateEntry(searchText);
            
            if (selectedEngines != null && selectedEngines.Any())
            {
                entry.SelectedEngines = selectedEngines;
                entry.LastVisit = DateTime.Now;
                History.Save();
            }
        }

        private void History_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as Button).DataContext as SearchEntry;
            txtSearchTerms.Text = item.SearchText;
        }

        private void ClearHistoryButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloading after the clear empties the visible list and hides the overlay loader
            // again.
            History.ClearHistory();
            StartLoadingSearchHistory();
        }

        private void HistoryListbutton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            
            var item = btn.DataContext as SearchEntry;
            
            if (item == null)
            {
                // Falls back to the Tag when the DataContext is not a SearchEntry.
                txtSearchTerms.Text = btn.Tag as string;
            }
            else
            {
                txtSearchTerms.Text = item.SearchText;
            }
        }

        private void HistoryListbutton_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;

            var item = btn.DataContext as SearchEntry;
            // Takes the entry's text first and the Tag second; if both are empty, nothing changes.
            var text = item?.SearchText ?? (btn.Tag as string);
            
            if (string.IsNullOrEmpty(text)) return;

            txtSearchTerms.Text = text;
            txtSearchTerms.CaretIndex = txtSearchTerms.Text.Length;
            txtSearchTerms.BringIntoView();
            txtSearchTerms.Focus();
            // Marking the event handled stops the double click from routing further.
            e.Handled = true;
        }

        private void DeleteSearchHistoryItem_Click(object sender, RoutedEventArgs e)
        {
            // The delete button carries its entry in Tag; the entry is removed from the store and
            // from the list directly, without a reload.
            var historyItem = (sender as Button)?.Tag as SearchEntry;
            if (historyItem == null) return;

            History.RemoveEntry(historyItem);
            HistoryList.Items.Remove(historyItem);
        }

        private void MicButton_Click(object sender, RoutedEventArgs e)
        {
            OverlayPage?.RunCommand("searchmic", null);
        }

        
        /// <summary>
        /// Blank input is ignored so existing text is not wiped; the caret goes to the end for
        /// continued typing.
        /// </summary>
        public void SetSearchText(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                txtSearchTerms.Text = text;
                txtSearchTerms.CaretIndex = txtSearchTerms.Text.Length;
                txtSearchTerms.Focus();
            }
        }

        public void SetMicState(bool isListening)
        {
            // Listening shows a translucent dark red; idle shows an opaque dark green.
            if(isListening)
                MicrophoneBorder.Background = new SolidColorBrush(Color.FromArgb(188, 134, 0, 0));
            else
                MicrophoneBorder.Background = new SolidColorBrush(Color.FromArgb(255, 0, 88, 0));
        }

    }
}
