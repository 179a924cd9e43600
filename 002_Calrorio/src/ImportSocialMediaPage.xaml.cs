/*
 * Runs a WPF page that imports a social media data export archive into a channel, showing one of
 * five panels at a time: waiting, scan, importing, review and summary. An archive path can come
 * from the constructor, a browser download callback or a file dialog. RunScan then picks the first
 * importer in _importers whose CanHandle accepts the archive and scans it off the UI thread into
 * an ImportManifest. Importing the checked categories yields packages that become ReviewItem
 * cards, and each card is published as a new playlist through App. The page registers itself and
 * the pending import in App; finishing clears that state and moves the archive into an Imported
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SocialImporter;
using SocialImporter.Models;
using SocialImporter.Importers;

namespace Calrorio
{
    public partial class ImportSocialMediaPage : Page
    {
        /// <summary>
        /// Lower-cased service name, used as the key into PlatformUrls and PlatformExplanations,
        /// whose keys are all lower case.
        /// </summary>
        private string _platform;
        private string _channelName;
        /// <summary>
        /// Null means no archive is being handled; OnBrowserDownloadCompleted ignores downloads
        /// while this is set, and every failure or cancel path resets it to null so a new file can
        /// be supplied.
        /// </summary>
        private string _archivePath;
        /// <summary>
        /// Result of the latest successful scan; ShowScanResults, BuildScanNarrative and
        /// ImportButton_Click all read it, and the import button does nothing while it is null.
        /// </summary>
        private ImportManifest _manifest;
        private ISocialMediaImporter _matchedImporter;
        /// <summary>
        /// Created fresh for each import run; ImportCancelButton_Click cancels it, and the token is
        /// handed to ImportAsync.
        /// </summary>
        private System.Threading.CancellationTokenSource _cts;
        private System.Collections.ObjectModel.ObservableCollection<CategoryItem> _categories;

        /// <summary>
        /// Candidate importers in priority order: RunScan stops at the first whose CanHandle
        /// returns true.
        /// </summary>
        private readonly List<ISocialMediaImporter> _importers = new()
        {
            new FacebookExportImporter()
        };

        /// <summary>
        /// Maps each platform key to the page that RequestExportButton_Click opens for requesting
        /// an export.
        /// </summary>
        private static readonly Dictionary<string, string> PlatformUrls = new()
        {
            { "facebook", "https://www.facebook.com/dyi" },
            { "instagram", "https://www.instagram.com/download/request/" },
            { "twitter", "https://twitter.com/settings/download_your_data" },
            { "reddit", "https://www.reddit.com/settings/data-request" }
        };

        /// <summary>
        /// Help text for the waiting panel, keyed like PlatformUrls; a platform without an entry
        /// gets empty text.
        /// </summary>
        private static readonly Dictionary<string, string> PlatformExplanations = new()
        {
            { "facebook", "To import your Facebook data, you first need to request a copy from Facebook.\nThis usually takes a few hours (sometimes up to a couple of days).\nFacebook will email you when it's ready to download." },
            { "instagram", "To import your Instagram data, you first need to request a copy from Instagram.\nThis can take up to 48 hours. Instagram will email you when it's ready." },
            { "twitter", "To import your Twitter data, you need to request an archive from Twitter.\nThis can take 24 hours or more. Twitter will email you when it's ready." },
            { "reddit", "To import your Reddit data, you need to request a data export.\nReddit will email you a download link when it's ready." }
        };

        public ImportSocialMediaPage(string serviceName, string channelName, string archivePath = null)
        {
            InitializeComponent();
            // A null service name becomes empty text, so the dictionary lookups below simply find
            // nothing.
            _platform = serviceName?.ToLowerInvariant() ?? "";
            _channelName = channelName;

            // Registers this instance in App; Page_Unloaded removes the registration only if it
            // still points here, so a newer page's registration is left alone.
            App.ImportSocialMediaPage = this;
            App.PendingImportPlatform = serviceName;
            App.PendingImportChannelName = channelName;
            Unloaded += Page_Unloaded;

            // Only an import started without an archive is saved as pending through
            // App.SavePendingImport.
            if (string.IsNullOrEmpty(archivePath))
            {
                App.SavePendingImport(serviceName, channelName);
            }

            // With an archive, the page skips the request-export prompt and starts the scan once
            // the page raises Loaded instead of during construction.
            if (!string.IsNullOrEmpty(archivePath))
            {
                _archivePath = archivePath;
                ShowScanningState();
                Loaded += (s, e) => RunScan();
            }
            else
            {
                WaitingTitle.Text = $"Import from {serviceName}";
                PlatformExplanations.TryGetValue(_platform, out var explanation);
                WaitingExplanation.Text = explanation ?? "";
                RequestExportButton.Content = $"open {serviceName}";
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (App.ImportSocialMediaPage == this)
                App.ImportSocialMediaPage = null;
        }

        /// <summary>
        /// Entry point for a finished browser download. The work is marshalled onto the UI thread
        /// with Dispatcher.Invoke because it touches controls.
        /// </summary>
        public void OnBrowserDownloadCompleted(string filePath)
        {
            if (filePath == null) return;
            Dispatcher.Invoke(() =>
            {
                // Only .zip files are taken, matched case-insensitively, and only while no archive
                // is already in hand, so a second download cannot replace the one being scanned or
                // imported.
                if (!filePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) return;
                if (_archivePath != null) return;

                _archivePath = filePath;
                // The scanning message lives in the waiting panel, so that panel is shown first in
                // case another one is visible.
                ShowPanel("Waiting");
                ShowScanningState();
                RunScan();
            });
        }

        // ========== Waiting Panel ==========

        private void RequestExportButton_Click(object sender, RoutedEventArgs e)
        {
            // A platform without a URL opens nothing, but the page still closes.
            if (PlatformUrls.TryGetValue(_platform, out var url))
                App.NavigateURL(url);
            ClosePage();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts in the Downloads folder under the user profile and accepts only
            // .zip files.
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select social media export",
                Filter = "ZIP files (*.zip)|*.zip",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Downloads"
            };

            // ShowDialog returns a nullable bool, so the comparison with true treats both cancel
            // and null as no selection.
            if (dlg.ShowDialog() == true)
            {
                _archivePath = dlg.FileName;
                ShowScanningState();
                RunScan();
            }
        }

        /// <summary>
        /// Reuses the waiting panel as a progress display by retitling it and hiding its buttons
        /// and tips; RunScan shows WaitingButtons again on failure.
        /// </summary>
        private void ShowScanningState()
        {
            WaitingTitle.Text = $"{_platform} import";
            WaitingExplanation.Text = "Scanning archive...";
            WaitingButtons.Visibility = Visibility.Collapsed;
            ExportTips.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Static check that other code can call without a page instance. It tests only
        /// FacebookExportImporter, not the _importers list, and any exception thrown by CanHandle
        /// counts as not recognized.
        /// </summary>
        public static bool IsRecognizedExport(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (!path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) return false;
            try
            {
                return new FacebookExportImporter().CanHandle(path);
            }
            catch { return false; }
        }

        // ========== Scan Panel ==========

        private async void RunScan()
        {
            // Reset first so a failed match never leaves the importer from an earlier archive in
            // place.
            _matchedImporter = null;
            foreach (var importer in _importers)
            {
                bool handles;
                // An importer that throws while probing the file is treated as declining it, and
                // the loop moves on to the next one.
                try { handles = importer.CanHandle(_archivePath); }
                catch { handles = false; }
                if (handles)
                {
                    _matchedImporter = importer;
                    break;
                }
            }

            // No importer matched: the message is shown, the buttons return, and _archivePath is
            // cleared so Browse or a download can supply another file.
            if (_matchedImporter == null)
            {
                WaitingExplanation.Text = "This file doesn't appear to be a recognized social media export. Try again.";
                WaitingButtons.Visibility = Visibility.Visible;
                _archivePath = null;
                return;
            }

            try
            {
                // ScanAsync runs on the thread pool; Task.Run unwraps the returned task, so the
                // await yields the manifest itself and execution resumes on the UI thread before
                // ShowScanResults touches controls.
                _manifest = await System.Threading.Tasks.Task.Run(() =>
                    _matchedImporter.ScanAsync(_archivePath));

                ShowScanResults();
            }
            catch (Exception ex)
            {
                WaitingExplanation.Text = $"Error scanning file: {ex.Message}";
                WaitingButtons.Visibility = Visibility.Visible;
                _archivePath = null;
            }
        }

        /// <summary>
        /// Fills the scan panel from _manifest; each count line is hidden when its value is zero,
        /// so an export with no messages shows no message line.
        /// </summary>
        private void ShowScanResults()
        {
            ScanTitle.Text = $"{_manifest.PlatformName} export";
            ScanAccount.Text = string.IsNullOrEmpty(_manifest.AccountName) ? "" : _manifest.AccountName;

            ScanPostCount.Text = $"Posts: {_manifest.PostCount}";
            ScanPostCount.Visibility = _manifest.PostCount > 0 ? Visibility.Visible : Visibility.Collapsed;

            ScanMessageCount.Text = $"Message threads: {_manifest.MessageThreadCount}";
            ScanMessageCount.Visibility = _manifest.MessageThreadCount > 0 ? Visibility.Visible : Visibility.Collapsed;

            ScanMediaCount.Text = $"Media files: {_manifest.MediaFileCount}";
            ScanMediaCount.Visibility = _manifest.MediaFileCount > 0 ? Visibility.Visible : Visibility.Collapsed;

            ScanContactCount.Text = $"Contacts: {_manifest.ContactCount}";
            ScanContactCount.Visibility = _manifest.ContactCount > 0 ? Visibility.Visible : Visibility.Collapsed;

            var dateStr = "";
            // The range is shown only when both ends are known; with a single date the line stays
            // collapsed.
            if (_manifest.EarliestDate.HasValue && _manifest.LatestDate.HasValue)
            {
                dateStr = $"{_manifest.EarliestDate:MMM yyyy} - {_manifest.LatestDate:MMM yyyy}";
            }
            ScanDateRange.Text = dateStr;
            ScanDateRange.Visibility = string.IsNullOrEmpty(dateStr) ? Visibility.Collapsed : Visibility.Visible;

            ScanNarrative.Text = BuildScanNarrative();
            ScanNarrative.Visibility = string.IsNullOrEmpty(ScanNarrative.Text) ? Visibility.Collapsed : Visibility.Visible;

            // Every category the manifest offers starts checked; CategoryList binds to this
            // collection and ImportButton_Click reads the checked names back from it.
            _categories = new System.Collections.ObjectModel.ObservableCollection<CategoryItem>(
                _manifest.AvailableCategories.Select(c => new CategoryItem { Name = c, IsSelected = true }));
            CategoryList.ItemsSource = _categories;

            ShowPanel("Scan");
        }

        /// <summary>
        /// Builds the summary sentence from the non-zero counts in a fixed order: posts, media,
        /// message threads, friends. Example: 12 posts, 0 media, 3 threads and 0 contacts give
        /// "Found 12 posts, 3 message threads from your account", followed by the date range when
        /// known, the import prompt and the partial-export note.
        /// </summary>
        private string BuildScanNarrative()
        {
            var parts = new List<string>();
            // The account name is used when present, otherwise the generic phrase.
            var name = !string.IsNullOrEmpty(_manifest.AccountName) ? _manifest.AccountName : "your account";

            if (_manifest.PostCount > 0)
                parts.Add($"{_manifest.PostCount} posts");
            if (_manifest.MediaFileCount > 0)
                parts.Add($"{_manifest.MediaFileCount} photos/videos");
            if (_manifest.MessageThreadCount > 0)
                parts.Add($"{_manifest.MessageThreadCount} message threads");
            if (_manifest.ContactCount > 0)
                parts.Add($"{_manifest.ContactCount} friends");

            // When every count is zero the normal sentence is replaced by advice about partial
            // exports.
            if (parts.Count == 0)
                return "No importable content found in this export. Facebook partial exports may only include some data — try requesting a full export with all categories.";

            var contentSummary = string.Join(", ", parts);
            var dateRange = "";
            if (_manifest.EarliestDate.HasValue && _manifest.LatestDate.HasValue)
                dateRange = $" spanning {_manifest.EarliestDate:MMM yyyy} to {_manifest.LatestDate:MMM yyyy}";

            // A media count under 50 appends the partial-export note, including when the count is
            // zero.
            var completenessNote = _manifest.MediaFileCount < 50
                ? "\n\nNote: If this seems low, your export may be partial. Facebook lets you request specific date ranges and categories — a full export with all data will capture more."
                : "";

            return $"Found {contentSummary} from {name}{dateRange}. " +
                   $"Select categories below and click Import to bring them into your channel.{completenessNote}";
        }

        private async void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // Guards against clicks before a scan has produced both an importer and a manifest.
            if (_matchedImporter == null || _manifest == null) return;

            var selectedCategories = _categories
                .Where(c => c.IsSelected)
                .Select(c => c.Name)
                .ToList();

            // The warning reuses the account line of the scan panel, and the import does not
            // start.
            if (selectedCategories.Count == 0)
            {
                ScanAccount.Text = "Please select at least one category.";
                return;
            }

            // Imported data goes to a fixed subfolder under App.GetDataPath, which is created on
            // first use.
            var destPath = Path.Combine(App.GetDataPath(), "Social Media Imports");
            if (!Directory.Exists(destPath))
                Directory.CreateDirectory(destPath);

            // Media import is always requested; only the categories come from the user's choice.
            var options = new ImportOptions
            {
                Categories = selectedCategories,
                DestinationPath = destPath,
                ImportMedia = true,
                TargetChannelName = _channelName
            };

            ShowPanel("Importing");
            // A new source per run, so a cancel from an earlier run does not carry over to this
            // one.
            _cts = new System.Threading.CancellationTokenSource();

            // Progress<T> posts its callback to the context captured when it is created here on
            // the UI thread, and Dispatcher.Invoke keeps the control updates on the UI thread.
            var progress = new Progress<ImportProgress>(p =>
            {
                Dispatcher.Invoke(() =>
                {
                    ImportPhaseText.Text = p.Phase ?? "";
                    // Percent is Current over Total times 100, for example 30 of 120 gives 25;
                    // when Total is zero the bar keeps its previous value instead of dividing by
                    // zero.
                    if (p.Total > 0)
                        ImportProgressBar.Value = (double)p.Current / p.Total * 100;
                    ImportCurrentItem.Text = p.CurrentItem ?? "";
                });
            });

            try
            {
                var result = await System.Threading.Tasks.Task.Run(() =>
                    _matchedImporter.ImportAsync(_archivePath, options, progress, _cts.Token));

                // Packages lead to the review cards for manual publishing; a result without
                // packages goes straight to the summary.
                if (result.Packages != null && result.Packages.Count > 0)
                {
                    BuildReviewItems(result);
                    ShowReview();
                }
                else
                {
                    ShowSummary(result);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelling returns to the waiting panel. _archivePath is cleared, so a new file
                // can be chosen or downloaded.
                WaitingExplanation.Text = "Import cancelled.";
                WaitingButtons.Visibility = Visibility.Visible;
                _archivePath = null;
                ShowPanel("Waiting");
            }
            catch (Exception ex)
            {
                // Any other failure is turned into an unsuccessful result carrying the exception
                // message, so it is shown in the summary error list.
                var errorResult = new ImportResult { Success = false };
                errorResult.Errors.Add(ex.Message);
                ShowSummary(errorResult);
            }
        }

        // ========== Review (Card) ==========

        private ObservableCollection<ReviewItem> _reviewItems;
        /// <summary>
        /// Index into _reviewItems of the card shown in single view; UpdateSingleView clamps it
        /// into range before use.
        /// </summary>
        private int _currentIndex;

        /// <summary>
        /// Turns each imported package into a ReviewItem. Only media paths that exist on disk are
        /// kept, the first image by extension becomes a 100-pixel-wide list thumbnail, and every
        /// item starts selected and unposted.
        /// </summary>
        private void BuildReviewItems(ImportResult result)
        {
            _reviewItems = new ObservableCollection<ReviewItem>();
            foreach (var pkg in result.Packages)
            {
                var files = new List<string>();
                // A package without an ID, or one missing from PackageFiles, gets an empty file
                // list rather than failing.
                if (result.PackageFiles != null && !string.IsNullOrEmpty(pkg.ID)
                    && result.PackageFiles.TryGetValue(pkg.ID, out var mediaFiles))
                {
                    foreach (var f in mediaFiles)
                    {
                        if (File.Exists(f)) files.Add(f);
                    }
                }

                var imageFile = files.FirstOrDefault(f => ImageExtensions.Contains(Path.GetExtension(f)));
                BitmapImage listThumb = null;
                if (!string.IsNullOrEmpty(imageFile))
                    listThumb = LoadThumbnail(imageFile, 100);

                // Subject: prefer post content, fall back to platform + date
                var subject = pkg.Subject ?? "";
                // Tag falls back from the package tag to the manifest's platform name, then to
                // empty text.
                var tag = pkg.Tag ?? _manifest?.PlatformName ?? "";

                // If subject looks like a raw filename (no spaces, no punctuation), generate a readable one
                if (string.IsNullOrEmpty(subject) || IsRawFilename(subject))
                {
                    // DateTime.MinValue marks an unknown date; in that case the subject is the tag
                    // alone, otherwise the tag followed by the date in parentheses.
                    var dateStr = pkg.DateCreated != DateTime.MinValue ? pkg.DateCreated.ToString("MMM d, yyyy") : "";
                    subject = !string.IsNullOrEmpty(dateStr) ? $"{tag} ({dateStr})" : tag;
                }

                var item = new ReviewItem
                {
                    Subject = subject,
                    Tag = tag,
                    Date = pkg.DateCreated,
                    FilePaths = files,
                    ThumbnailPath = imageFile,
                    PreloadedListThumbnail = listThumb,
                    IsSelected = true
                };
                _reviewItems.Add(item);
            }
            _currentIndex = 0;
        }

        /// <summary>
        /// Decodes an image at the given pixel width and returns null on any failure, so callers
        /// treat an unreadable file as having no image.
        /// </summary>
        private static BitmapImage LoadThumbnail(string path, int decodeWidth)
        {
            try
            {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(path);
                // OnLoad reads the whole file during EndInit, so the file is not held open
                // afterwards.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.DecodePixelWidth = decodeWidth;
                bmp.EndInit();
                // Freezing makes the bitmap read-only, and frozen WPF objects can be used from
                // threads other than the one that created them.
                bmp.Freeze();
                return bmp;
            }
            catch { return null; }
        }

        /// <summary>
        /// Treats empty text, or any text without a space that is shorter than 60 characters, as a
        /// file name; "IMG_1234.jpg" matches, and so does a single word such as "Hello".
        /// </summary>
        private static bool IsRawFilename(string text)
        {
            if (string.IsNullOrEmpty(text)) return true;
            // If it has no spaces and is short, treat it as a filename
            if (!text.Contains(' ') && text.Length < 60) return true;
            // Text with a space, or 60 or more characters without one, is kept as the subject.
            return false;
        }

        private void ShowReview()
        {
            ShowPanel("Review");
            ShowSingleView();
        }

        private void ShowSingleView()
        {
            SingleViewPanel.Visibility = Visibility.Visible;
            ListViewPanel.Visibility = Visibility.Collapsed;
            UpdateSingleView();
        }

        /// <summary>
        /// The remaining count is worked out each time the list view opens, from items not yet
        /// posted.
        /// </summary>
        private void ShowListView()
        {
            SingleViewPanel.Visibility = Visibility.Collapsed;
            ListViewPanel.Visibility = Visibility.Visible;
            var remaining = _reviewItems.Count(r => !r.IsPosted);
            ListViewTitle.Text = $"{_manifest?.PlatformName ?? "Import"} ({_reviewItems.Count} items, {remaining} remaining)";
            ReviewListBox.ItemsSource = _reviewItems;
        }

        /// <summary>
        /// Redraws the card for _currentIndex. Posted items stay in the list and can still be
        /// browsed, but once none are left the card is blanked and all three buttons are disabled.
        /// </summary>
        private void UpdateSingleView()
        {
            if (_reviewItems == null || _reviewItems.Count == 0) return;

            var remaining = _reviewItems.Where(r => !r.IsPosted).ToList();
            if (remaining.Count == 0)
            {
                ReviewTitle.Text = "All items posted";
                ReviewItemSubject.Text = "";
                ReviewItemMeta.Text = "";
                ReviewImage.Source = null;
                ReviewImageCount.Text = "";
                PostThisButton.IsEnabled = false;
                PrevButton.IsEnabled = false;
                NextButton.IsEnabled = false;
                return;
            }

            // The clamp keeps the index valid if the list changed size; the card shown may itself
            // be already posted.
            if (_currentIndex < 0) _currentIndex = 0;
            if (_currentIndex >= _reviewItems.Count) _currentIndex = _reviewItems.Count - 1;

            var item = _reviewItems[_currentIndex];
            var pos = _currentIndex + 1;
            var total = _reviewItems.Count;
            var pending = remaining.Count;
            ReviewTitle.Text = $"{_manifest?.PlatformName ?? "Import"} ({pos} of {total}, {pending} remaining)";
            ReviewItemSubject.Text = item.Subject;

            // Meta line example: tag "Photos", a known date, not posted, 3 files gives "Photos ·
            // <date> · 3 files"; a single file drops the plural s.
            var meta = item.Tag;
            if (item.Date != DateTime.MinValue)
                meta += $" · {item.Date:MMM d, yyyy}";
            if (item.IsPosted)
                meta += " · posted";
            if (item.FilePaths.Count > 0)
                meta += $" · {item.FilePaths.Count} file{(item.FilePaths.Count > 1 ? "s" : "")}";
            ReviewItemMeta.Text = meta;

            // The gallery loads at 400 pixels wide and is cached on the item; only the first image
            // is shown, and the count text appears when there are two or more.
            var galleryImages = item.GetGalleryImages();
            if (galleryImages != null && galleryImages.Count > 0)
            {
                ReviewImage.Source = galleryImages[0];
                ReviewImageCount.Text = galleryImages.Count > 1
                    ? $"1 of {galleryImages.Count} images"
                    : "";
            }
            else
            {
                // Without gallery images the list thumbnail is used; it is null when the item has
                // no image, so the image area is cleared.
                ReviewImage.Source = item.PreloadedListThumbnail;
                ReviewImageCount.Text = item.FilePaths.Count > 0
                    ? $"{item.FilePaths.Count} file(s) attached"
                    : "no media";
            }

            // Posting is disabled for an item already posted; Prev and Next are disabled at the
            // two ends of the list.
            PostThisButton.IsEnabled = !item.IsPosted;
            PrevButton.IsEnabled = _currentIndex > 0;
            NextButton.IsEnabled = _currentIndex < _reviewItems.Count - 1;
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (_currentIndex > 0)
            {
                _currentIndex--;
                UpdateSingleView();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (_currentIndex < _reviewItems.Count - 1)
            {
                _currentIndex++;
                UpdateSingleView();
            }
        }

        /// <summary>
        /// Moves to the next unposted item after the current one, then wraps around to search from
        /// the start. If no other unposted item exists the index stays put and the card is only
        /// redrawn.
        /// </summary>
        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            // Advance to next non-posted item
            for (int i = _currentIndex + 1; i < _reviewItems.Count; i++)
            {
                if (!_reviewItems[i].IsPosted)
                {
                    _currentIndex = i;
                    UpdateSingleView();
                    return;
                }
            }
            // Wrap to beginning
            for (int i = 0; i < _currentIndex; i++)
            {
                if (!_reviewItems[i].IsPosted)
                {
                    _currentIndex = i;
                    UpdateSingleView();
                    return;
                }
            }
            UpdateSingleView();
        }

        private void PostThisButton_Click(object sender, RoutedEventArgs e)
        {
            if (_reviewItems == null || _currentIndex < 0 || _currentIndex >= _reviewItems.Count) return;
            var item = _reviewItems[_currentIndex];
            if (item.IsPosted) return;

            PublishSingleItem(item);
            // Advances even when publishing failed and IsPosted stayed false; the failed item is
            // then reached again later through skip or the arrows.
            SkipButton_Click(sender, e);
        }

        /// <summary>
        /// Publishes every unposted item whether or not it is selected. The count tallies attempts,
        /// and the log entry is written only when at least one was tried.
        /// </summary>
        private void PostAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (_reviewItems == null) return;
            int count = 0;
            foreach (var item in _reviewItems)
            {
                if (!item.IsPosted) { PublishSingleItem(item); count++; }
            }
            if (count > 0)
                Calrorio.App.LogEvent($"Published {count} packages to channel '{_channelName}'");
            UpdateSingleView();
        }

        /// <summary>
        /// Like PostAllButton_Click but limited to selected items, and it refreshes the list view
        /// title and button label instead of the card.
        /// </summary>
        private void PostSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            if (_reviewItems == null) return;
            int count = 0;
            foreach (var item in _reviewItems)
            {
                if (item.IsSelected && !item.IsPosted) { PublishSingleItem(item); count++; }
            }
            if (count > 0)
                Calrorio.App.LogEvent($"Published {count} packages to channel '{_channelName}'");
            var remaining = _reviewItems.Count(r => !r.IsPosted);
            ListViewTitle.Text = $"{_manifest?.PlatformName ?? "Import"} ({_reviewItems.Count} items, {remaining} remaining)";
            // The label shows how many items are still selected and unposted, so it normally reads
            // zero after a run.
            PostSelectedButton.Content = $"post selected ({_reviewItems.Count(r => r.IsSelected && !r.IsPosted)})";
        }

        /// <summary>
        /// Rows already posted are left as they are; ReviewItem raises change notifications, so the
        /// bound rows update.
        /// </summary>
        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (_reviewItems == null) return;
            foreach (var item in _reviewItems)
            {
                if (!item.IsPosted) item.IsSelected = true;
            }
        }

        private void ListViewButton_Click(object sender, RoutedEventArgs e)
        {
            ShowListView();
        }

        private void SingleViewButton_Click(object sender, RoutedEventArgs e)
        {
            ShowSingleView();
        }

        /// <summary>
        /// Ends the review: logs the number of posted items, clears the pending import in App,
        /// moves the archive and closes the page, in the same order as DoneButton_Click.
        /// </summary>
        private void ReviewDoneButton_Click(object sender, RoutedEventArgs e)
        {
            int posted = _reviewItems?.Count(r => r.IsPosted) ?? 0;
            if (posted > 0)
                Calrorio.App.LogEvent($"Facebook import review complete: {posted} items posted to '{_channelName}'");

            App.PendingImportPlatform = null;
            App.PendingImportChannelName = null;
            App.ClearPendingImport();
            MoveArchiveToProcessed();
            ClosePage();
        }

        /// <summary>
        /// Publishes one item as a new playlist owned by the current user. Each existing file is
        /// copied into the playlist's package directory and added as an entry that records the copy
        /// and the source path; the channel is added when one is set.
        /// </summary>
        private void PublishSingleItem(ReviewItem item)
        {
            try
            {
                var newPlaylist = Calrorio.App.NewPlaylist();
                newPlaylist.Subject = item.Subject;
                newPlaylist.Tag = item.Tag;
                newPlaylist.OwnerID = Calrorio.App.CurrentUserID;
                newPlaylist.OwnerEmail = Calrorio.App.CurrentUserEmail;
                newPlaylist.OwnerName = Calrorio.App.CurrentUserName;

                foreach (var filePath in item.FilePaths)
                {
                    if (!System.IO.File.Exists(filePath)) continue;
                    var fileName = System.IO.Path.GetFileName(filePath);
                    var destPath = System.IO.Path.Combine(newPlaylist.PackageDirectory, fileName);
                    // The copy overwrites a file of the same name already in the package
                    // directory.
                    System.IO.File.Copy(filePath, destPath, true);

                    var playlistItem = new TelmeTo.SSPlayListItem
                    {
                        Name = fileName,
                        FilePath = destPath,
                        Source = filePath
                    };
                    newPlaylist.AddItemToPlayList(playlistItem);
                }

                if (!string.IsNullOrEmpty(_channelName))
                {
                    newPlaylist.AddChannel(_channelName);
                }

                // The item is marked posted only when GenerateTemplates returns true; handing the
                // playlist to App.AddOutboundPlaylist happens afterwards on a thread-pool thread,
                // where its exceptions are logged.
                if (newPlaylist.GenerateTemplates())
                {
                    ThreadPool.QueueUserWorkItem(obj =>
                    {
                        try { Calrorio.App.AddOutboundPlaylist(newPlaylist); }
                        catch (Exception ex) { Calrorio.App.LogException(ex); }
                    });
                    item.IsPosted = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cancels the running import; the resulting OperationCanceledException is handled in
        /// ImportButton_Click.
        /// </summary>
        private void ImportCancelButton_Click(object sender, RoutedEventArgs e)
        {
            _cts?.Cancel();
        }

        // ========== Summary Panel ==========

        private void ShowSummary(ImportResult result)
        {
            SummaryTitle.Text = result.Success ? "import complete" : "import finished with errors";

            SummaryPostCount.Text = $"Posts imported: {result.PostsImported}";
            SummaryPostCount.Visibility = result.PostsImported > 0 ? Visibility.Visible : Visibility.Collapsed;

            SummaryMessageCount.Text = $"Messages imported: {result.MessagesImported}";
            SummaryMessageCount.Visibility = result.MessagesImported > 0 ? Visibility.Visible : Visibility.Collapsed;

            SummaryMediaCount.Text = $"Media files extracted: {result.MediaFilesExtracted}";
            SummaryMediaCount.Visibility = result.MediaFilesExtracted > 0 ? Visibility.Visible : Visibility.Collapsed;

            SummaryContactCount.Text = $"Contacts imported: {result.ContactsImported}";
            SummaryContactCount.Visibility = result.ContactsImported > 0 ? Visibility.Visible : Visibility.Collapsed;

            SummarySkipped.Text = $"Skipped: {result.Skipped}";
            SummarySkipped.Visibility = result.Skipped > 0 ? Visibility.Visible : Visibility.Collapsed;

            if (result.Errors != null && result.Errors.Count > 0)
            {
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

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ClosePage();
        }

        /// <summary>
        /// Clears the pending import in App and moves the archive before closing, so a finished
        /// import is not offered again.
        /// </summary>
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            App.PendingImportPlatform = null;
            App.PendingImportChannelName = null;
            App.ClearPendingImport();
            MoveArchiveToProcessed();
            ClosePage();
        }

        /// <summary>
        /// A page hosted in a SlidingFrameWindow closes its window; otherwise it navigates back
        /// when it can, and does nothing when no back entry exists.
        /// </summary>
        private void ClosePage()
        {
            var window = Window.GetWindow(this);
            if (window is SlidingFrameWindow)
            {
                window.Close();
                return;
            }
            if (NavigationService != null && NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

        /// <summary>
        /// Shows the panel whose name matches and collapses the rest; a name matching none
        /// collapses all five.
        /// </summary>
        private void ShowPanel(string name)
        {
            WaitingPanel.Visibility = name == "Waiting" ? Visibility.Visible : Visibility.Collapsed;
            ScanPanel.Visibility = name == "Scan" ? Visibility.Visible : Visibility.Collapsed;
            ImportingPanel.Visibility = name == "Importing" ? Visibility.Visible : Visibility.Collapsed;
            SummaryPanel.Visibility = name == "Summary" ? Visibility.Visible : Visibility.Collapsed;
            ReviewPanel.Visibility = name == "Review" ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Moves the archive into an Imported folder next to it. A name clash gets a local
        /// timestamp suffix, for example export.zip becomes export_yyyyMMdd_HHmmss.zip; a missing
        /// file or any I/O error leaves the archive where it is.
        /// </summary>
        private void MoveArchiveToProcessed()
        {
            if (string.IsNullOrEmpty(_archivePath) || !File.Exists(_archivePath)) return;
            try
            {
                var processedDir = Path.Combine(Path.GetDirectoryName(_archivePath), "Imported");
                Directory.CreateDirectory(processedDir);
                var destPath = Path.Combine(processedDir, Path.GetFileName(_archivePath));
                if (File.Exists(destPath))
                    destPath = Path.Combine(processedDir, Path.GetFileNameWithoutExtension(_archivePath) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(_archivePath));
                File.Move(_archivePath, destPath);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Case-insensitive, so ".JPG" and ".jpg" both count as images for thumbnails and the
        /// gallery.
        /// </summary>
        private static readonly HashSet<string> ImageExtensions = new(StringComparer.OrdinalIgnoreCase)
            { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        /// <summary>
        /// Row and card model for one imported package. Setters raise change notifications for the
        /// properties derived from them, so bound list rows redraw their status text and colours
        /// when an item is posted or its selection changes.
        /// </summary>
        private class ReviewItem : System.ComponentModel.INotifyPropertyChanged
        {
            public string Subject { get; set; }
            public string Tag { get; set; }
            public DateTime Date { get; set; }
            public string ThumbnailPath { get; set; }

            private bool _isSelected = true;
            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    // An unchanged value raises no notifications.
                    if (_isSelected == value) return;
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    OnPropertyChanged(nameof(RowBackground));
                    OnPropertyChanged(nameof(TextColor));
                }
            }

            /// <summary>
            /// Set only by PublishSingleItem after a successful publish; no code here clears it
            /// again.
            /// </summary>
            private bool _isPosted;
            public bool IsPosted
            {
                get => _isPosted;
                set
                {
                    if (_isPosted == value) return;
                    _isPosted = value;
                    OnPropertyChanged(nameof(IsPosted));
                    OnPropertyChanged(nameof(StatusText));
                    OnPropertyChanged(nameof(RowBackground));
                    OnPropertyChanged(nameof(TextColor));
                }
            }

            /// <summary>
            /// Shorter month-and-year form for the list; an unknown date shows as empty text.
            /// </summary>
            public string DateDisplay => Date != DateTime.MinValue ? Date.ToString("MMM yyyy") : "";
            public string StatusText => IsPosted ? "posted" : "";

            /// <summary>
            /// Null until GetGalleryImages first runs, then cached, so images are decoded once per
            /// item.
            /// </summary>
            private List<System.Windows.Media.Imaging.BitmapImage> _galleryImages;

            public List<string> FilePaths { get; set; } = new();
            public System.Windows.Media.Imaging.BitmapImage PreloadedListThumbnail { get; set; }

            // For the list view — simple thumbnail
            public System.Windows.Media.Imaging.BitmapImage ListThumbnail => PreloadedListThumbnail;

            // For the card view — lazy-load all image files as a gallery
            public List<System.Windows.Media.Imaging.BitmapImage> GetGalleryImages()
            {
                if (_galleryImages == null)
                {
                    _galleryImages = new List<System.Windows.Media.Imaging.BitmapImage>();
                    foreach (var file in FilePaths)
                    {
                        if (ImageExtensions.Contains(Path.GetExtension(file)) && File.Exists(file))
                        {
                            var img = LoadThumbnail(file, 400);
                            if (img != null) _galleryImages.Add(img);
                        }
                    }
                }
                // An empty gallery is reported as null, which UpdateSingleView treats as no
                // images; the empty list stays cached, so files are not probed again.
                return _galleryImages.Count > 0 ? _galleryImages : null;
            }

            /// <summary>
            /// Posted rows get a faint green tint and others a faint white one; a new brush is
            /// created on every read.
            /// </summary>
            public System.Windows.Media.Brush RowBackground => IsPosted
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x11, 0x00, 0xFF, 0x00))
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x11, 0xFF, 0xFF, 0xFF));
            /// <summary>
            /// Posted rows get dimmed, semi-transparent white text; other rows use fully opaque
            /// white.
            /// </summary>
            public System.Windows.Media.Brush TextColor => IsPosted
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF))
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new(name));
        }
    }
}
