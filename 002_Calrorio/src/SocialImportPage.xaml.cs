/*
 * Guides the user through importing a downloaded social media archive, using five panels that
 * ShowPanel shows one at a time: Platform, Waiting, Scan, Importing and Summary. Picking a
 * platform hands its export page to App.NavigateURL and waits. A .zip download that completes
 * while the Waiting panel is up goes to RunScan, which picks the first importer that accepts the
 * archive and asks it for a manifest. The manifest fills the Scan panel and a checkbox list of
 * categories. ImportButton_Click then passes the checked categories and a destination folder to
 * the same importer, reporting progress and allowing cancellation. _archivePath, _matchedImporter
 * and _manifest carry state from one step to the next, so a scan must succeed before an import can
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SocialImporter;
using SocialImporter.Importers;
using SocialImporter.Models;

namespace Calrorio
{
    public partial class SocialImportPage : Page
    {
        /// <summary>
        /// Key taken from the clicked button's Tag. PlatformUrls and PlatformHints use the default
        /// case-sensitive comparer, so the Tag must match their keys exactly.
        /// </summary>
        private string _currentPlatform;
        private string _archivePath;
        /// <summary>
        /// Result of the last successful scan. ImportButton_Click does nothing while this or
        /// _matchedImporter is null.
        /// </summary>
        private ImportManifest _manifest;
        private ISocialMediaImporter _matchedImporter;
        /// <summary>
        /// A new source is created for each import, so ImportCancel_Click cancels only the run in
        /// progress. It is null until the first import starts, hence the null-conditional Cancel.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Rebuilt after each scan and bound to CategoryList. ImportButton_Click reads the
        /// IsSelected flags back from it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<CategoryItem> _categories;

        // Platform-specific export page URLs
        private static readonly Dictionary<string, string> PlatformUrls = new Dictionary<string, string>()
        {
            { "facebook", "https://www.facebook.com/dyi" },
            { "instagram", "https://www.instagram.com/download/request/" },
            { "twitter", "https://twitter.com/settings/download_your_data" },
            { "reddit", "https://www.reddit.com/settings/data-request" },
        };

        /// <summary>
        /// Shown in WaitingHint after a platform is picked. A platform with no entry gets an empty
        /// hint.
        /// </summary>
        private static readonly Dictionary<string, string> PlatformHints = new Dictionary<string, string>()
        {
            { "facebook", "Select JSON format, then click 'Create File'. When the file is ready, click 'Download'." },
            { "instagram", "Request your data in JSON format. You'll get an email when it's ready." },
            { "twitter", "Request your archive. Twitter will email you when the download is ready." },
            { "reddit", "Click 'Request Data' at the bottom. Reddit will email you a link." },
        };

        /// <summary>
        /// RunScan tries these in list order and stops at the first whose CanHandle accepts the
        /// archive.
        /// </summary>
        private readonly List<ISocialMediaImporter> _importers = new List<ISocialMediaImporter>()
        {
            new FacebookExportImporter()
        };

        public SocialImportPage()
        {
            InitializeComponent();
            ShowPanel("Platform");
        }

        /// <summary>
        /// Receives the path of a finished file. The work is marshalled through Dispatcher.Invoke
        /// because it reads and sets WPF controls, which only the UI thread may touch.
        /// </summary>
        public void OnBrowserDownloadCompleted(string filePath)
        {
            if (filePath == null) return;

            Dispatcher.Invoke(() =>
            {
                // Only react if we're on the Waiting panel and it's a zip
                if (WaitingPanel.Visibility != Visibility.Visible) return;
                // For example, "export.ZIP" passes this check and "export.json" is ignored.
                if (!filePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) return;

                _archivePath = filePath;
                RunScan();
            });
        }

        private void PlatformButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // A sender that isn't a Button, or has no Tag, leaves _currentPlatform null or empty,
            // and the click does nothing.
            _currentPlatform = btn?.Tag?.ToString();
            if (string.IsNullOrEmpty(_currentPlatform)) return;

            // Navigate browser to the platform's export page
            if (PlatformUrls.TryGetValue(_currentPlatform, out string url))
            {
                App.NavigateURL(url, "", false);
            }

            // Show hint
            PlatformHints.TryGetValue(_currentPlatform, out string hint);
            WaitingHint.Text = hint ?? "";

            // The panel switches even when no URL or hint was found. Once it is visible,
            // OnBrowserDownloadCompleted starts accepting downloads.
            ShowPanel("Waiting");
        }

        private void WaitingCancel_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the Waiting panel also makes OnBrowserDownloadCompleted ignore any later
            // downloads.
            ShowPanel("Platform");
        }

        private void ScanCancel_Click(object sender, RoutedEventArgs e)
        {
            ShowPanel("Platform");
        }

        /// <summary>
        /// Its caller does not await it, so it catches scan errors itself and reports them in
        /// WaitingHint.
        /// </summary>
        private async void RunScan()
        {
            // Find an importer that can handle this archive
            _matchedImporter = null;
            foreach (var importer in _importers)
            {
                if (importer.CanHandle(_archivePath))
                {
                    _matchedImporter = importer;
                    break;
                }
            }

            // The Waiting panel stays up, so a new download starts another attempt.
            if (_matchedImporter == null)
            {
                WaitingHint.Text = "This file doesn't appear to be a recognized social media export. Try again.";
                return;
            }

            WaitingHint.Text = "Scanning archive...";

            try
            {
                // The scan runs on a thread-pool thread so the UI stays responsive. After the
                // await, execution resumes on the dispatcher's context, which lets ShowScanResults
                // set controls directly.
                _manifest = await Task.Run(() => _matchedImporter.ScanAsync(_archivePath));
                ShowScanResults();
            }
            catch (Exception ex)
            {
                // The Waiting panel stays visible with the message, so the user can download
                // another archive.
                WaitingHint.Text = "Error scanning file: " + ex.Message;
            }
        }

        /// <summary>
        /// Each count line is hidden when its value is zero. For example, 120 posts and 0 contacts
        /// shows only the posts line.
        /// </summary>
        private void ShowScanResults()
        {
            ScanTitle.Text = _manifest.PlatformName + " export";
            ScanAccount.Text = string.IsNullOrEmpty(_manifest.AccountName) ? "" : _manifest.AccountName;

            ScanPostCount.Text = string.Format("Posts: {0}", _manifest.PostCount);
            ScanPostCount.Visibility = _manifest.PostCount > 0 ? Visibility.Visible : Visibility.Collapsed;

            ScanMessageCount.Text = string.Format("Message threads: {0}", _manifest.MessageThreadCount);
            ScanMessageCount.Visibility = _manifest.MessageThreadCount > 0 ? Visibility.Visible : Visibility.Collapsed;

            ScanMediaCount.Text = string.Format("Media files: {0}", _manifest.MediaFileCount);
            ScanMediaCount.Visibility = _manifest.MediaFileCount > 0 ? Visibility.Visible : Visibility.Collapsed;

            ScanContactCount.Text = string.Format("Contacts: {0}", _manifest.ContactCount);
            ScanContactCount.Visibility = _manifest.ContactCount > 0 ? Visibility.Visible : Visibility.Collapsed;

            string dateRange = "";
            // The range appears only when both dates are known, formatted as month and year, for
            // example "Mar 2015 - Jun 2023".
            if (_manifest.EarliestDate.HasValue && _manifest.LatestDate.HasValue)
                dateRange = string.Format("{0:MMM yyyy} - {1:MMM yyyy}", _manifest.EarliestDate.Value, _manifest.LatestDate.Value);
            ScanDateRange.Text = dateRange;
            ScanDateRange.Visibility = string.IsNullOrEmpty(dateRange) ? Visibility.Collapsed : Visibility.Visible;

            // Every category starts checked. A fresh collection means checks from an earlier
            // archive don't carry over.
            _categories = new System.Collections.ObjectModel.ObservableCollection<CategoryItem>(
                _manifest.AvailableCategories.Select(c => new CategoryItem { Name = c, IsSelected = true }));
            CategoryList.ItemsSource = _categories;

            ShowPanel("Scan");
        }

        private async void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            if (_matchedImporter == null || _manifest == null) return;

            // Gather selected categories
            var selectedCategories = _categories
                .Where(c => c.IsSelected)
                .Select(c => c.Name)
                .ToList();

            if (selectedCategories.Count == 0)
            {
                // The Scan panel stays visible, so this warning takes the place of the account
                // name.
                ScanAccount.Text = "Please select at least one category.";
                return;
            }

            string destPath = System.IO.Path.Combine(App.GetDataPath(), "Social Media Imports");
            if (!System.IO.Directory.Exists(destPath))
                System.IO.Directory.CreateDirectory(destPath);

            // Media is always extracted; only the category list depends on the user's choices.
            var options = new ImportOptions
            {
                Categories = selectedCategories,
                DestinationPath = destPath,
                ImportMedia = true
            };

            ShowPanel("Importing");

            _cts = new CancellationTokenSource();
            // The bar shows a percentage: Current 30 of Total 120 gives 25. A report with Total 0
            // updates the text but leaves the bar where it was.
            var progress = new Progress<ImportProgress>(p =>
            {
                Dispatcher.Invoke(() =>
                {
                    ImportPhaseText.Text = p.Phase ?? "";
                    if (p.Total > 0)
                        ImportProgressBar.Value = (double)p.Current / p.Total * 100;
                    ImportCurrentItem.Text = p.CurrentItem ?? "";
                });
            });

            try
            {
                // Cancelling through the token surfaces as OperationCanceledException, which
                // returns to the Platform panel without a summary.
                var result = await Task.Run(() =>
                    _matchedImporter.ImportAsync(_archivePath, options, progress, _cts.Token));

                ShowSummary(result);
            }
            catch (OperationCanceledException)
            {
                ShowPanel("Platform");
            }
            catch (Exception ex)
            {
                // Any other exception becomes a failed result carrying its message, so the user
                // still reaches the Summary panel.
                var result = new ImportResult { Success = false };
                result.Errors.Add(ex.Message);
                ShowSummary(result);
            }
        }

        private void ImportCancel_Click(object sender, RoutedEventArgs e)
        {
            _cts?.Cancel();
        }

        private void ShowSummary(ImportResult result)
        {
            // The title depends only on Success, not on how many errors were listed.
            SummaryTitle.Text = result.Success ? "import complete" : "import finished with errors";

            SummaryPostCount.Text = string.Format("Posts imported: {0}", result.PostsImported);
            SummaryPostCount.Visibility = result.PostsImported > 0 ? Visibility.Visible : Visibility.Collapsed;

            SummaryMessageCount.Text = string.Format("Messages imported: {0}", result.MessagesImported);
            SummaryMessageCount.Visibility = result.MessagesImported > 0 ? Visibility.Visible : Visibility.Collapsed;

            SummaryMediaCount.Text = string.Format("Media files extracted: {0}", result.MediaFilesExtracted);
            SummaryMediaCount.Visibility = result.MediaFilesExtracted > 0 ? Visibility.Visible : Visibility.Collapsed;

            SummaryContactCount.Text = string.Format("Contacts imported: {0}", result.ContactsImported);
            SummaryContactCount.Visibility = result.ContactsImported > 0 ? Visibility.Visible : Visibility.Collapsed;

            SummarySkipped.Text = string.Format("Skipped: {0}", result.Skipped);
            SummarySkipped.Visibility = result.Skipped > 0 ? Visibility.Visible : Visibility.Collapsed;

            if (result.Errors != null && result.Errors.Count > 0)
            {
                // Clearing the list first keeps errors from an earlier import from piling up.
                ErrorList.Items.Clear();
                foreach (var err in result.Errors)
                    ErrorList.Items.Add(err);
                ErrorList.Visibility = Visibility.Visible;
            }
            else
            {
                ErrorList.Visibility = Visibility.Collapsed;
            }

            ShowPanel("Summary");
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPanel("Platform");
        }

        /// <summary>
        /// Only the named panel is visible after the call, and an unrecognised name hides all five.
        /// </summary>
        private void ShowPanel(string name)
        {
            PlatformPanel.Visibility = name == "Platform" ? Visibility.Visible : Visibility.Collapsed;
            WaitingPanel.Visibility = name == "Waiting" ? Visibility.Visible : Visibility.Collapsed;
            ScanPanel.Visibility = name == "Scan" ? Visibility.Visible : Visibility.Collapsed;
            ImportingPanel.Visibility = name == "Importing" ? Visibility.Visible : Visibility.Collapsed;
            SummaryPanel.Visibility = name == "Summary" ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// One checkbox row in CategoryList.
    /// </summary>
    public class CategoryItem
    {
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
