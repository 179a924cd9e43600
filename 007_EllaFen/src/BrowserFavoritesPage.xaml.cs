/*
 * Shows the shared favorites from MitarenBrowserWindow.Favorites as a list on this page. When the
 * page loads, a BackgroundWorker clears the list and adds entries newest-visit first. It adds them
 * one at a time through the UI dispatcher with short pauses, and the overlay's loader is hidden
 * once it finishes. Clicking an entry or its delete button passes a command to the overlay page,
 * which carries out the navigation or the deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for BrowserFavoritesPage.xaml
    /// </summary>

    public partial class BrowserFavoritesPage : Page
    {
        MitarenBrowserOverlayPage OverlayPage = null;

        /// <summary>
        /// Read once when the page is created, so it refers to whatever favorites object the static
        /// field held at that moment.
        /// </summary>
        BrowserFavorites Favorites = MitarenBrowserWindow.Favorites;

        public BrowserFavoritesPage(MitarenBrowserOverlayPage overlayPage)
        {
            OverlayPage = overlayPage;

            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            StartLoadingFavorites();
        }

        void StartLoadingFavorites() 
        {
            BackgroundWorker loaderWorker = new BackgroundWorker();
            loaderWorker.DoWork += LoadFavorites;
            loaderWorker.RunWorkerCompleted += LoadFavoritesCompleted;
            loaderWorker.RunWorkerAsync();
        }

        private void LoadFavoritesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // hide the loader
            OverlayPage?.HideLoader();
        }

        /// <summary>
        /// Runs on the worker thread, so every change to a control goes through Dispatcher.Invoke,
        /// which blocks until the UI thread has applied it.
        /// </summary>
        private void LoadFavorites(object sender, DoWorkEventArgs args) 
        {
            Action updateAction = () =>
            {
                FavoritesList.Items.Clear();
            };
            FavoritesList.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, updateAction);

            // order favorites
            var orderedPages = Favorites.Favorites.OrderByDescending(h => h.LastVisit);

            // The ordered query is lazy, so Count() and the foreach below each enumerate the live
            // Favorites collection separately.
            if (orderedPages.Count() > 0)
            {
                // hide "No favorites" text
                updateAction = () => {
                    txtNoFavorites.Visibility = Visibility.Collapsed;
                };
                txtNoFavorites.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, updateAction);
            }

            int count = 0;
            foreach (var item in orderedPages)
            {
                updateAction = () => {
                    FavoritesList.Items.Add(item);
                };
                FavoritesList.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, updateAction);

                // the first couple pages load quickly, after that, pause to keep the UI from locking up
                if (count++ < 12)
                {
                    // Example: the first 12 items (count 0 to 11) wait 66 ms each, about 0.8 s in
                    // total; every later item waits 3 ms.
                    Thread.Sleep(66);
                }
                else
                {
                    Thread.Sleep(3);
                }
            }
        }

        private void Favorites_Click(object sender, RoutedEventArgs e) 
        {
            WebPageData si = (sender as Button).DataContext as WebPageData;
            OverlayPage.RunCommand("go", si.Url);
        }

        private void Delete_Click(object sender, RoutedEventArgs e) 
        {
            Button btn = sender as Button;
            WebPageData si = btn.DataContext as WebPageData;
            OverlayPage.RunCommand("deletefavorite", si);

            Action updateAction = () =>
            {
                FavoritesList.Items.Remove(si);
            };
            FavoritesList.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, updateAction);

            // Marking the event handled stops the Click from bubbling up to handlers on ancestor
            // elements.
            e.Handled = true;
        }

        private void ManageFavoritesButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
