using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Shell;

namespace EllaFen
{
    public partial class BrowserHistoryPage : Page
    {
        MitarenBrowserOverlayPage OverlayPage = null;

        BrowserHistory History = MitarenBrowserWindow.BrowserHistory;
      
        public BrowserHistoryPage(MitarenBrowserOverlayPage overlayPage)
        {
            OverlayPage = overlayPage;

            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            StartLoadingHistory();
        }

        void StartLoadingHistory() 
        {
            BackgroundWorker loaderWorker = new BackgroundWorker();
            loaderWorker.DoWork += LoadHistory;
            loaderWorker.RunWorkerCompleted += LoadHistoryCompleted;
            loaderWorker.RunWorkerAsync();
        }

        private void LoadHistoryCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // hide the loader
            OverlayPage?.HideLoader();
        }
        
        private void LoadHistory(object sender, DoWorkEventArgs args) 
        {
            Action updateAction = () =>
            {
                HistoryList.Items.Clear();
            };
            HistoryList.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, updateAction);

            // order history, filtering out any entries with empty or null URLs
            var orderedPages = History.History.Where(h => !string.IsNullOrEmpty(h.Url) && !h.Url.StartsWith("mitaren://", StringComparison.OrdinalIgnoreCase)).OrderByDescending(h => h.LastVisit).ToList();

            // Patch stale thumbnails: when the browser is running, its live screenshot cache
            // contains the most up-to-date thumbnails. For any history entry still using the
            // default (Mitaren logo) placeholder, check if the browser has a live copy.
            BrowserPages browserPages = MitarenBrowserWindow.Pages;
            // Pages may be null, in which case the stored thumbnails are left alone.
            if (browserPages != null)
            {
                var allBrowserPages = browserPages.AllPages;
                foreach (var historyPage in orderedPages)
                {
                    // Find matching browser page by URL
                    var matchingPage = allBrowserPages.FirstOrDefault(p => p.SameUrl(historyPage.Url));
                    if (matchingPage != null)
                    {
                        string liveThumb = matchingPage.Thumbnail;
                        // Only a real screenshot replaces the stored value; an empty thumbnail or
                        // the default placeholder is ignored.
                        if (!string.IsNullOrEmpty(liveThumb) && liveThumb != WebPageData.defaultThumbnail)
                        {
                            // This changes the shared history entry itself, not a copy, so the new
                            // ThumbnailUrl stays in BrowserHistory and is written on its next
                            // Save.
                            historyPage.ThumbnailUrl = liveThumb;
                        }
                    }
                }
            }

            if (orderedPages.Count > 0)
            {
                // hide "No History" text
                updateAction = () => {
                    txtNoHistory.Visibility = Visibility.Collapsed;
                };
                txtNoHistory.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, updateAction);
            }

            int count = 0;
            foreach (var item in orderedPages)
            {
                updateAction = () => {
                    HistoryList.Items.Add(item);
                };
                HistoryList.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, updateAction);

                // the first couple pages load quickly, after that, pause to keep the UI from locking up
                if (count++ < 12)
                {
                    // The first 12 items wait 34 ms each, about 0.4 s in total, and later ones
                    // wait 3 ms.
                    Thread.Sleep(34);
                }
                else
                {
                    Thread.Sleep(3);
                }
            }
        }
       
        private void History_Click(object sender, RoutedEventArgs e)
        {
            WebPageData si = (sender as Button).DataContext as WebPageData;
            OverlayPage.RunCommand("go", si.Url);
        }

        private void ClearHistoryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // clear the history
            History.ClearHistory();

            // ClearHistory has already deleted the file and emptied the collection, so this reload
            // clears the list and adds nothing.
            StartLoadingHistory();
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Image image = sender as Image;
            try
            {
                // Falls back to the default thumbnail when an image fails to load; if that image
                // cannot be built either, the failed image is left as it is.
                image.Source = new BitmapImage(new Uri(WebPageData.defaultThumbnail));
            }
            catch
            {
            }
        }

        private void DeleteHistoryItem_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Here the entry comes from the button's Tag, not from its DataContext as in
            // History_Click.
            WebPageData pageData = button.Tag as WebPageData;
            if (pageData != null)
            {
                // RemoveFromHistory below saves the file straight away, and then the item is taken
                // off the displayed list.
                MitarenBrowserLog.LogEntry($"Deleting history item: {pageData.Url}");

                // Remove from browser history
                History.RemoveFromHistory(pageData);

                // Remove from current display
                HistoryList.Items.Remove(pageData);
            }
        }
    }
}
