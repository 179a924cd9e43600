/*
 * Shows one tab per SSPackage and a file list filtered to the package of the selected tab.
 * Packages are matched by StatusLogsDirectoryPath when added or removed. Files are matched by name
 * or YouTube page URL when added, and by reference when updated. ListItems is the one backing
 * collection for the file list, and FilterListItems only sets a view filter over it that compares
 * each row's Package reference with SelectedPackage.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelmeTo.Controls
{
    /// <summary>
    /// Interaction logic for ssmanifestlist.xaml
    /// </summary>
    public partial class SSManifestList : UserControl
    {
        private SSPackage SelectedPackage;
        /// <summary>
        /// Backing store for FileList; it becomes the ItemsSource in the constructor and is changed
        /// only through this control's methods.
        /// </summary>
        private ObservableCollection<SSFileListDataItem> ListItems = new ObservableCollection<SSFileListDataItem>();

        public SSManifestList()
        {
            InitializeComponent();
            FileList.ItemsSource = ListItems;
        }

        public void ResetList()
        {
            this.PackageTabs.Items.Clear();
            ListItems.Clear();
        }

        /// <summary>
        /// Subscribes PackageTabs_SelectionChanged, so choosing a tab filters the file list only
        /// after this has been called.
        /// </summary>
        public void SetManifest(SSManifest Manifest)
        {
            DirectoryInfo di;
            if(Manifest.SyncDirection == TelmeToConstants.DIRECTION_UPLOAD)
            {
                di = new DirectoryInfo(Manifest.UploadSourceRoot);
            }
            else
            {
                di = new DirectoryInfo(Manifest.DownloadDestinationRoot);
            }
            string sManifestName = di.Name;
            this.PackageTabs.SelectionChanged += new SelectionChangedEventHandler(PackageTabs_SelectionChanged);
        }

        /// <summary>
        /// Colours the tab whose Tag is this same package object. A successful sync gives light
        /// green; otherwise a queued synchronizing package gives blue, an unqueued one yellow, and
        /// a package that is not synchronizing red. Tabs are scanned from last to first.
        /// </summary>
        public void PackageSyncUpdate(SSPackage package)
        {
            for (int i = this.PackageTabs.Items.Count - 1; i >= 0; i-- )
            {
                TabItem tab = PackageTabs.Items[i] as TabItem;
                if(tab.Tag == package)
                {
                    if (package.SyncSuccessful)
                    {
                        tab.Foreground = new SolidColorBrush(Colors.LightGreen);
                        return;
                    }
                    else if (package.Synchronizing)
                    {
                        if (package.Queued)
                        {
                            tab.Foreground = new SolidColorBrush(Colors.Blue);
                        }
                        else
                        {
                            tab.Foreground = new SolidColorBrush(Colors.Yellow);
                        }
                    }
                    else
                    {
                        tab.Foreground = new SolidColorBrush(Colors.Red);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first tab whose package has the same StatusLogsDirectoryPath, then clears
        /// SelectedPackage and refilters, so only rows whose Package is null stay visible.
        /// Returning right after Remove stops the foreach from going on over the changed
        /// collection.
        /// </summary>
        public void RemovePackage(SSPackage package)
        {
            foreach (TabItem tab in this.PackageTabs.Items)
            {
                SSPackage p = tab.Tag as SSPackage;
                if(p.StatusLogsDirectoryPath == package.StatusLogsDirectoryPath)
                {
                    this.PackageTabs.Items.Remove(tab);
                    SelectedPackage = null;
                    FilterListItems();
                    return;
                }
            }
        }

        /// <summary>
        /// A tab that already holds a package with the same StatusLogsDirectoryPath gets the new
        /// object as its Tag, and the list is refiltered by that object, so rows must reference it
        /// to stay visible. Otherwise a new blue tab headed by package.ID is added and selected,
        /// which filters to it through SelectionChanged once SetManifest has subscribed.
        /// </summary>
        public void AddPackage(SSPackage package)
        {
            foreach (TabItem tab in this.PackageTabs.Items)
            {
                SSPackage p = tab.Tag as SSPackage;
                if (p.StatusLogsDirectoryPath == package.StatusLogsDirectoryPath)
                {
                    tab.Tag = package;
                    SelectedPackage = package;
                    this.FilterListItems();
                    return;
                }
            }

            TabItem t = new TabItem();
            t.Header = package.ID;
            t.Tag = package;
            t.Foreground = new SolidColorBrush(Colors.Blue);
            this.PackageTabs.Items.Add(t);
            this.PackageTabs.SelectedItem = t;
            return;
        }

        /// <summary>
        /// Replaces at most one existing row: a YouTube file replaces a YouTube row with the same
        /// page URL, and any file replaces a row with the same Name. The new row is added at the
        /// end, and the method always returns true.
        /// </summary>
        public bool AddFile(SSFile file)
        {
            SSYoutubeExtractor newYoutubeFile = file as SSYoutubeExtractor;

            foreach (SSFileListDataItem item in this.ListItems)
            {
                if (newYoutubeFile != null)
                {
                    if (item.ssfile is SSYoutubeExtractor)
                    {
                        SSYoutubeExtractor existingYoutubeFile = item.ssfile as SSYoutubeExtractor;
                        if(existingYoutubeFile != null)
                        {
                            if (existingYoutubeFile.YouTubePageURL == newYoutubeFile.YouTubePageURL)
                            {
                                // Breaking right after Remove keeps the enumeration from going on
                                // over the changed collection.
                                this.ListItems.Remove(item);
                                break;
                            }
                        }
                    }
                }
                if(file.Name == item.ssfile.Name)
                {
                    this.ListItems.Remove(item);
                    break;
                }
            }

            this.ListItems.Add(new SSFileListDataItem(file));
            return true;
        }

        /// <summary>
        /// Refreshes the row that wraps this exact SSFile instance; returns false when no row holds
        /// it, for example after AddFile replaced that row with another instance.
        /// </summary>
        public bool UpdateFile(SSFile file)
        {
            foreach (SSFileListDataItem item in this.ListItems)
            {
                if (file == item.ssfile)
                {
                    item.Update();
                    return true;
                }
            }
            return false;
        }

        private void PackageTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem item = (sender as TabControl).SelectedItem as TabItem;
            if (item == null)
            {
                return;
            }
            SelectedPackage = (SSPackage)item.Tag;
            FilterListItems();
        }

        public void Clear()
        {
            this.ListItems.Clear();
        }

        private void FilterListItems()
        {
            // Setting Filter on FileList.Items makes the view re-evaluate every row, and reference
            // equality means a row shows only when its Package is the same object as
            // SelectedPackage.
            this.FileList.Items.Filter = delegate (object obj)
            {
                if (((SSFileListDataItem)obj).Package == this.SelectedPackage)
                {
                    return true;
                }
                return false;
            };
        }

        private void ItemTemplateControl_LogButtonClicked(List<string> LogEntries)
        {

        }
    }
}
