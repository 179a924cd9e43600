/*
 * Walks the user through attaching a web page, or links found on it, to the owning compose page.
 * The flow goes from URL entry, through loading in a hidden WebView2 browser, to preview, metadata
 * editing, link selection and thumbnail choice. SetMode is the single place that collapses every
 * panel and then shows the panel and buttons for one step. RunCommand and NavigateBack decide the
 * next step by checking which panel is currently visible. Loading is a chain: ProcessNextStep
 * creates navigationCompletedTask, GetWebPageData starts the navigation and returns at once, and
 * the navigation-completed handler extracts the page data and then completes, faults or cancels
 * that task, which ProcessNextStep awaits. The webPageData, FilteredLinks and the guard flags are
 * shared across these steps, and every step appends to a log file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Web;
using EllaFen;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;

namespace Calrorio
{
    public partial class AttachWebLinkPage : Page
    {
        /// <summary>
        /// Owning compose page; it receives every added link and is asked to close the attachment
        /// frame when the flow ends or is cancelled.
        /// </summary>
        private ComposePackagePage composePackagePage;
        /// <summary>
        /// Null until page data is passed to the constructor or GetWebPageData replaces it; the
        /// preview, metadata, thumbnail and attach steps all read it once it has been set.
        /// </summary>
        private WebPageData webPageData;
        /// <summary>
        /// Set by the next, attachsingle and attachlinks commands; PerformAttachment reads it to
        /// choose between attaching the page alone and attaching the page plus the selected links.
        /// </summary>
        private AttachmentMode selectedAttachmentMode = AttachmentMode.SinglePage;
        /// <summary>
        /// Remembers the step that opened the thumbnail selector, so that going back from the
        /// selector returns to that step.
        /// </summary>
        private Modes modeBeforeSelectThumbnail = Modes.EditMetadata;
        /// <summary>
        /// Created in ProcessNextStep before navigation starts; the navigation handler sets a
        /// result, an exception or a cancellation on it, and ProcessNextStep awaits it.
        /// </summary>
        private TaskCompletionSource<bool> navigationCompletedTask;
        /// <summary>
        /// Reentry guard for ProcessNextStep, so repeated next commands during a load are ignored
        /// until the current load finishes.
        /// </summary>
        private bool isProcessing = false;
        /// <summary>
        /// Cleared in GetWebPageData before each navigation and set when the handler begins
        /// extraction, so a second completion event for the same load is skipped.
        /// </summary>
        private bool isNavigationCompleted = false;
        /// <summary>
        /// Defaults to false; when true, SetMode, RestoreUIState and ProcessNextStep behave as if
        /// no page data had been provided.
        /// </summary>
        private bool autoAdvance;
        /// <summary>
        /// Destination of every Log call; the constructor truncates it so each page instance starts
        /// a fresh log.
        /// </summary>
        private string logFilePath = @"C:\Repos\TelmeTo\attach_web_link_debug.log";

        // Bound properties for filtered links display
        public ObservableCollection<WebPageData.PageLink> FilteredLinks { get; set; } = new ObservableCollection<WebPageData.PageLink>();

        /// <summary>
        /// Has three entry paths: page data that was already fetched is shown directly without
        /// loading, a bare URL starts loading immediately, and with neither the page simply waits
        /// at URL entry.
        /// </summary>
        public AttachWebLinkPage(ComposePackagePage page, string initialUrl = null, WebPageData pageData = null)
        {
            composePackagePage = page;
            // Must run before any named control such as txtUrl or imgPageThumbnail is touched
            // below.
            InitializeComponent();

            // Set DataContext for the page itself
            this.DataContext = this;

            // Reset guards for new attachment
            isProcessing = false;
            isNavigationCompleted = false;

            // Clear log file at start of session
            try
            {
                // WriteAllText overwrites the file; any I/O failure is swallowed because logging
                // is not needed for the flow to work.
                File.WriteAllText(logFilePath, $"=== AttachWebLinkPage Log Started at {DateTime.Now} ===\n");
            }
            catch { }

            // Add cleanup handler
            this.Unloaded += AttachWebLinkPage_Unloaded;
            // Loaded can fire while the page is still hidden, so the handler checks IsVisible and
            // otherwise leaves restoration to IsVisibleChanged.
            this.Loaded += AttachWebLinkPage_Loaded;

            // If WebPageData is provided, populate it and skip "selectThumbnail"
            if (pageData != null)
            {
                // Provided data is adopted as is, so ProcessNextStep later skips loading as long
                // as the URL box still holds pageData.Url.
                Log($"Constructor: WebPageData provided - URL: {pageData.Url}");
                webPageData = pageData;
                txtUrl.Text = pageData.Url;

                // Populate UI directly from the provided data (already fetched by browser window)
                if (!string.IsNullOrEmpty(pageData.Title))
                {
                    txtPageTitle.Text = pageData.Title;
                    Log($"Constructor: Set title: {pageData.Title}");
                }

                if (!string.IsNullOrEmpty(pageData.Description))
                {
                    txtPageDescription.Text = pageData.Description;
                    Log($"Constructor: Set description: {pageData.Description}");
                }

                // Try to load thumbnail from ThumbnailUrl or Thumbnail property
                string thumbnailUrl = pageData.ThumbnailUrl;
                // ThumbnailUrl takes priority; Thumbnail is used only when ThumbnailUrl is null or
                // empty and Thumbnail has a value.
                if (string.IsNullOrEmpty(thumbnailUrl) && !string.IsNullOrEmpty(pageData.Thumbnail))
                {
                    thumbnailUrl = pageData.Thumbnail;
                }

                if (!string.IsNullOrEmpty(thumbnailUrl))
                {
                    try
                    {
                        // new Uri throws on a relative or malformed string, which sends control to
                        // the catch and its default image.
                        imgPageThumbnail.Source = new BitmapImage(new Uri(thumbnailUrl));
                        Log($"Constructor: Set thumbnail: {thumbnailUrl}");
                    }
                    catch (Exception ex)
                    {
                        Log($"Constructor: Failed to load thumbnail: {ex.Message}");
                        // Set default thumbnail
                        SetDefaultThumbnail();
                    }
                }
                else
                {
                    Log($"Constructor: No thumbnail available, using default");
                    SetDefaultThumbnail();
                }

                // Because webPageData is now set, the EnterUrl mode shows the bottom Next and
                // Attach buttons instead of the URL panel's own Next button.
                txtPageInfoPanel.Visibility = Visibility.Visible;
                SetMode(Modes.EnterUrl);

                // Don't auto-advance - let user see the info and click Next
                Log($"Constructor: Set mode to EnterUrl, waiting for user to click Next");

                // Force UI restoration when page becomes visible
                // This works around a VirtualizingStackPanel caching issue where the UI elements
                // become invisible when navigating back to this page
                this.IsVisibleChanged += AttachWebLinkPage_IsVisibleChanged;
            }
            else if (!string.IsNullOrEmpty(initialUrl))
            {
                // No WebPageData provided, but we have a URL - ProcessNextStep will fetch it
                txtUrl.Text = initialUrl;
                // SetMode(EnterUrl) leaves only the URL panel visible, so the next command below
                // falls through to ProcessNextStep and loads the page.
                SetMode(Modes.EnterUrl);
                // Started without waiting so the constructor can return; RunCommand reports
                // errors through the status text.
                _ = RunCommand("next");
            }
            else
            {
                // Default: Start at Detect URL step
                SetMode(Modes.EnterUrl);
            }
        }

        /// <summary>
        /// Restores the step display only when the page is already visible at load time; otherwise
        /// the visibility handler takes over.
        /// </summary>
        private void AttachWebLinkPage_Loaded(object sender, RoutedEventArgs e)
        {
            Log($"AttachWebLinkPage_Loaded: Page loaded, webPageData={(webPageData != null ? "present" : "null")}");
            Log($"AttachWebLinkPage_Loaded: Page.Visibility={this.Visibility}, Page.IsVisible={this.IsVisible}");

            // Don't update UI if page is not visible yet
            if (!this.IsVisible)
            {
                Log($"AttachWebLinkPage_Loaded: Page not visible yet, skipping restoration - will restore when visible");
                return;
            }

            RestoreUIState();
        }

        /// <summary>
        /// Subscribed only on the provided-data path; it restores once, on the first time the page
        /// becomes visible while data is present, and then detaches itself.
        /// </summary>
        private void AttachWebLinkPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible && webPageData != null)
            {
                Log($"AttachWebLinkPage_IsVisibleChanged: Page became visible, restoring UI state");
                RestoreUIState();

                // Unsubscribe after first successful visibility change
                this.IsVisibleChanged -= AttachWebLinkPage_IsVisibleChanged;
            }
        }

        /// <summary>
        /// Queued at Loaded priority so it runs after layout; it puts the page back at the EnterUrl
        /// step with data, which resets any later step the user had reached. The rest logs the
        /// visibility and size of the buttons and their ancestors, once now and once after 500 ms.
        /// </summary>
        private void RestoreUIState()
        {
            if (webPageData != null && !autoAdvance)
            {
                Log($"RestoreUIState: Restoring UI state with webPageData");

                this.Dispatcher.BeginInvoke(new Action(() =>
                {

                    // Update page info display
                    txtPageInfoPanel.Visibility = Visibility.Visible;
                    SetMode(Modes.EnterUrl);

                    Log($"AttachWebLinkPage_Loaded: UI restoration completed");

                    // Debug: Log button visibility
                    Log($"  NextButton.Visibility={NextButton.Visibility}, IsVisible={NextButton.IsVisible}");
                    Log($"  BackButton.Visibility={BackButton.Visibility}, IsVisible={BackButton.IsVisible}");
                    Log($"  AttachButton.Visibility={AttachButton.Visibility}, IsVisible={AttachButton.IsVisible}");
                    Log($"  CancelButton.Visibility={CancelButton.Visibility}, IsVisible={CancelButton.IsVisible}");
                    Log($"  txtPageInfoPanel.Visibility={txtPageInfoPanel.Visibility}");

                    // Log parent visibility
                    var parent = VisualTreeHelper.GetParent(NextButton);
                    Log($"  NextButton parent: {parent?.GetType().Name ?? "null"}");
                    if (parent is FrameworkElement parentElement)
                    {
                        Log($"  Parent.Visibility={parentElement.Visibility}, Parent.IsVisible={parentElement.IsVisible}");
                        var grandParent = VisualTreeHelper.GetParent(parentElement);
                        if (grandParent is FrameworkElement grandParentElement)
                        {
                            Log($"  GrandParent ({grandParentElement.GetType().Name}).Visibility={grandParentElement.Visibility}, IsVisible={grandParentElement.IsVisible}");
                        }
                    }
                    Log($"  Page.Visibility={this.Visibility}, Page.IsVisible={this.IsVisible}");

                    // Log NextButton properties
                    Log($"  NextButton.IsEnabled={NextButton.IsEnabled}");
                    Log($"  NextButton.IsHitTestVisible={NextButton.IsHitTestVisible}");
                    Log($"  NextButton.Opacity={NextButton.Opacity}");
                    Log($"  NextButton.Width={NextButton.ActualWidth}, Height={NextButton.ActualHeight}");

                    // Force update the layout
                    this.UpdateLayout();
                    Log($"  After UpdateLayout: NextButton.IsVisible={NextButton.IsVisible}");

                    // Check again after a delay
                    var timer = new System.Windows.Threading.DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(500);
                    // One-shot timer: the tick stops it first, so the delayed diagnostics run a
                    // single time.
                    timer.Tick += (s, args) =>
                    {
                        timer.Stop();
                        Log($"  500ms later - NextButton.IsVisible={NextButton.IsVisible}, Page.IsVisible={this.IsVisible}");
                        Log($"  500ms later - NextButton.Visibility={NextButton.Visibility}, Page.Visibility={this.Visibility}");

                        // Check Frame visibility
                        if (this.Parent is Frame frame)
                        {
                            Log($"  500ms later - Frame.Visibility={frame.Visibility}, Frame.IsVisible={frame.IsVisible}");
                            Log($"  500ms later - Frame.ActualWidth={frame.ActualWidth}, Frame.ActualHeight={frame.ActualHeight}");

                            // Check Frame's parent
                            var frameParent = VisualTreeHelper.GetParent(frame);
                            if (frameParent is FrameworkElement frameParentElement)
                            {
                                Log($"  500ms later - FrameParent ({frameParentElement.GetType().Name}).Visibility={frameParentElement.Visibility}, IsVisible={frameParentElement.IsVisible}");
                            }
                        }
                        else
                        {
                            Log($"  500ms later - Page.Parent is not a Frame, it's: {this.Parent?.GetType().Name ?? "null"}");
                        }
                    };
                    timer.Start();
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// Detaches the browser handler and flags the data object so that a navigation still in
        /// progress does nothing after the page is gone. Removing a delegate that is not currently
        /// attached has no effect.
        /// </summary>
        private void AttachWebLinkPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clean up event handlers and prevent memory leaks
            try
            {
                Log("AttachWebLinkPage_Unloaded: Cleaning up browser events");
                if (browser != null && browser.CoreWebView2 != null)
                {
                    browser.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
                }

                // Mark webPageData as disposed so background thread tasks skip
                if (webPageData != null)
                {
                    // The navigation handler checks this flag, cancels navigationCompletedTask,
                    // and skips extraction.
                    webPageData.IsDisposed = true;
                }

                Log("AttachWebLinkPage_Unloaded: Cleanup complete");
            }
            catch (Exception ex)
            {
                Log($"AttachWebLinkPage_Unloaded error: {ex.Message}");
            }
        }

        /// <summary>
        /// Opens and appends to the file on every call, with a millisecond timestamp; failures are
        /// swallowed so logging cannot interrupt the flow.
        /// </summary>
        private void Log(string message)
        {
            try
            {
                string logMessage = $"[{DateTime.Now:HH:mm:ss.fff}] {message}\n";
                File.AppendAllText(logFilePath, logMessage);
            }
            catch { }
        }

        /// <summary>
        /// Fallback chain: the first image file that exists is used, then the second, and if
        /// neither exists, or loading throws, the thumbnail image is collapsed.
        /// </summary>
        private void SetDefaultThumbnail()
        {
            try
            {
                // Try to use weblink.png from Images directory
                string defaultPath = App.GetImagePath("weblink.png");
                // File.Exists guards the Uri and BitmapImage construction, so a missing file moves
                // on to the next fallback instead of throwing.
                if (System.IO.File.Exists(defaultPath))
                {
                    imgPageThumbnail.Source = new BitmapImage(new Uri(defaultPath));
                    Log($"Constructor: Set default thumbnail: {defaultPath}");
                }
                else
                {
                    // Fallback: Use Splash.png
                    defaultPath = App.GetImagePath("Splash.png");
                    if (System.IO.File.Exists(defaultPath))
                    {
                        imgPageThumbnail.Source = new BitmapImage(new Uri(defaultPath));
                        Log($"Constructor: Set default thumbnail (splash): {defaultPath}");
                    }
                    else
                    {
                        // Last resort: hide the thumbnail
                        imgPageThumbnail.Visibility = Visibility.Collapsed;
                        Log($"Constructor: No default thumbnail found");
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"Constructor: Failed to set default thumbnail: {ex.Message}");
                imgPageThumbnail.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// With an empty URL box it asks the main window to run its navigate command; otherwise it
        /// opens the typed URL in the main browser.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            string url = txtUrl.Text;
            if (string.IsNullOrEmpty(url))
            {
                App.MainAppWindow.RunCommand("navigate");
            }
            else
            {
                App.NavigateURL(url);
            }
        }

        /// <summary>
        /// Each button's Uid carries its command name, so a single handler serves them all;
        /// RunCommand catches its own exceptions, so none escape this async void handler.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            Log($"Button_Click: Event fired, sender={sender?.GetType().Name}");
            var btn = sender as Button;
            if (btn == null)
            {
                Log($"Button_Click: sender is not a Button!");
                return;
            }
            string key = btn.Uid?.ToString();
            Log($"Button_Click: Button name={btn.Name}, Uid={key}");

            // Mark event as handled to prevent it from propagating to parent ListView ContentPresenters
            // This fixes the issue where clicking Back button also selects an item in LinksList
            if (e != null)
            {
                // Without this, the click bubbles up to the LinksList item containers and also
                // selects a list item.
                e.Handled = true;
            }

            await RunCommand(key);
        }

        /// <summary>
        /// Dispatches a command name. Exceptions from any command, including a failed or cancelled
        /// navigation re-thrown by ProcessNextStep, are shown in txtStatus, and the page switches
        /// to Loaded mode.
        /// </summary>
        private async Task RunCommand(string cmd)
        {
            App.LogEntry("commands", $"AttachWebLinkPage.RunCommand({cmd})");

            // Don't use try-finally with isProcessing reset here
            // The flag should only reset when we complete a full attempt or user goes back

            try
            {
                Log($"RunCommand: {cmd}");

                // The txtLinks element is collapsed before every command, whichever command runs.
                txtLinks.Visibility = Visibility.Collapsed;
                switch (cmd)
                {
                    case "browse":
                        Log($"RunCommand: browse");
                        App.NavigateURL("");
                        break;

                    case "back":
                        Log($"RunCommand: back");
                        NavigateBack();
                        break;

                    case "changethumbnail":
                        Log($"RunCommand: changethumbnail");
                        // Track which mode we're coming from before showing thumbnail selector
                        if (PagePreviewPanel.Visibility == Visibility.Visible)
                        {
                            modeBeforeSelectThumbnail = Modes.PagePreview;
                        }
                        else if (EditMetadataPanel.Visibility == Visibility.Visible)
                        {
                            modeBeforeSelectThumbnail = Modes.EditMetadata;
                        }
                        SetMode(Modes.SelectThumbnail);
                        break;

                    // Both names close the attachment frame without attaching anything.
                    case "cancel":
                    case "close":
                        Log($"RunCommand: {cmd}");
                        composePackagePage.CloseAttachmentFrame(false);
                        break;

                    case "next":
                        Log($"RunCommand: next");
                        // Which step next leads to depends on the visible panel: preview goes to
                        // metadata, metadata attaches, link selection goes to the thumbnail
                        // selector, and any other state, such as URL entry or loading, runs
                        // ProcessNextStep.
                        if (PagePreviewPanel.Visibility == Visibility.Visible)
                        {
                            Log($"RunCommand: From PagePreview, going to EditMetadata");
                            selectedAttachmentMode = AttachmentMode.SinglePage;
                            SetMode(Modes.EditMetadata);
                        }
                        else if (EditMetadataPanel.Visibility == Visibility.Visible)
                        {
                            // Runs the attach command inside this call, so any exception raised
                            // while attaching reaches the catch below.
                            await RunCommand("attach");
                        }
                        else if (SelectLinksPanel.Visibility == Visibility.Visible)
                        {
                            // Thumbnail selection comes between choosing links and attaching, and
                            // back from it returns to link selection.
                            modeBeforeSelectThumbnail = Modes.SelectLinks;
                            SetMode(Modes.SelectThumbnail);
                        }
                        else
                        {
                            await ProcessNextStep();
                        }
                        break;

                    case "clear":
                        txtUrl.Text = String.Empty;
                        break;

                    case "paste":
                        // Replaces the URL box text with the clipboard text and then loads that
                        // URL automatically 340 ms later.
                        txtUrl.Text = Clipboard.GetText();
                        System.Windows.Threading.DispatcherTimer tmr = new System.Windows.Threading.DispatcherTimer();
                        tmr.Interval = TimeSpan.FromMilliseconds(340);
                        // The timer is stopped only after the awaited command returns, so a slow
                        // load can see another tick; ProcessNextStep's isProcessing guard ignores
                        // that repeat, and that tick's handler then stops the timer.
                        tmr.Tick += async (s, e) =>
                        {
                            await RunCommand("next");
                            tmr.Stop();
                        };
                        tmr.Start();
                        break;

                    case "selectall":
                        foreach (var link in FilteredLinks)
                        {
                            link.IsSelected = true;
                        }
                        // Force UI refresh
                        LinksList.Items.Refresh();
                        UpdateLinkSelectionCount();
                        break;

                    case "deselectall":
                        foreach (var link in FilteredLinks)
                        {
                            link.IsSelected = false;
                        }
                        // Force UI refresh
                        LinksList.Items.Refresh();
                        UpdateLinkSelectionCount();
                        break;

                    case "filterall":
                        // Rebuilds FilteredLinks from every page link; the current selection count
                        // is recomputed at the end of LoadLinksForSelection.
                        LoadLinksForSelection(showAllLinks: true);
                        break;

                    case "filtervideo":
                        LoadLinksForSelection(showYouTubeOnly: true);
                        break;

                    case "attachsingle":
                        Log($"RunCommand: attachsingle");
                        selectedAttachmentMode = AttachmentMode.SinglePage;

                        SetMode(Modes.EditMetadata);
                        break;

                    case "attachlinks":
                        Log($"RunCommand: attachlinks");
                        selectedAttachmentMode = AttachmentMode.AllLinks;
                        // Fills FilteredLinks with the default filter before the selection panel
                        // is shown; next then leads to the thumbnail selector, and attach uses the
                        // checked links.
                        LoadLinksForSelection();
                        SetMode(Modes.SelectLinks);
                        break;

                    case "attach":
                        Log($"RunCommand: attach");
                        await PerformAttachment();
                        break;
                }
            }
            catch (Exception ex)
            {
                txtStatus.Text = ex.Message;
                txtStatus.Visibility = Visibility.Visible;
                SetMode(Modes.Loaded);
            }
        }

        /// <summary>
        /// Main navigation step - handles URL input through thumbnail selection
        /// </summary>
        private async Task ProcessNextStep()
        {
            // Guard against concurrent execution and null webPageData
            if (isProcessing)
            {
                Log($"ProcessNextStep: Already processing, ignoring duplicate call");
                return;
            }

            // The flag is set before the try block, so the finally resets it on every exit,
            // including early returns and exceptions from navigation.
            isProcessing = true;

            try
            {
                int numYouTubeLinks = 0;

                // If webPageData is already loaded from the browser window, skip loading and show preview
                if (webPageData != null && !autoAdvance && webPageData.Url == txtUrl.Text)
                {
                    // Editing the URL so that it no longer equals webPageData.Url makes the check
                    // above fail and forces a fresh load.
                    Log($"ProcessNextStep: WebPageData already provided from browser, showing preview mode");
                    SetMode(Modes.PagePreview);
                    return;
                }

                // Step 1: Get URL and show loading
                string url = txtUrl.Text;

                // URLs longer than 88 characters get a smaller font in the box so they fit better.
                if (url.Length > 88)
                {
                    txtUrl.FontSize = 18;
                }

                txtStatus.Text = "loading..." + url;
                txtStatus.FontSize = 16;

                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                {
                    url = "http://" + url;
                }

                // On an invalid URL, the error is shown and the page stays at URL entry, without
                // starting a navigation.
                if (!await MitarenBrowserWindow.IsValidURLAsync(url))
                {
                    txtError.Text = "invalid url";
                    SetMode(Modes.EnterUrl);
                    return;
                }

                // Step 2: Navigate browser to URL (headless - hidden behind our panel)
                Log($"ProcessNextStep: Starting navigation to {url}");
                // Created before navigation begins so the completion handler always has a task to
                // complete; creating it afterwards could miss a fast completion.
                navigationCompletedTask = new TaskCompletionSource<bool>();
                // Returns as soon as navigation has started; the links and images are filled in
                // later by the completion handler.
                webPageData = await GetWebPageData(url);

                // Step 3: Wait for navigation to complete
                Log($"ProcessNextStep: Waiting for navigation to complete...");
                // This await throws if the handler faulted the task (navigation failed) or
                // cancelled it (page unloaded); the exception travels up to RunCommand's catch.
                await navigationCompletedTask.Task;
                Log($"ProcessNextStep: Navigation completed");

                // Data is already fetched in GetWebPageData, just bind and show UI
                PageImageList.DataContext = webPageData.PageImages;

                numYouTubeLinks = webPageData.GetYouTubeLinks()?.Count ?? 0;

                // If URL is YouTube video and has links, go straight to link selection
                if (webPageData.IsYouTubeUrl()
                    && webPageData.PageLinks != null
                    && webPageData.PageLinks.Count > 0
                )
                {
                    LoadLinksForSelection();
                    SetMode(Modes.PagePreview);
                }
                else if (numYouTubeLinks == 0)
                {
                    Log("ProcessNextStep: No YouTube links found, showing preview");
                    SetMode(Modes.PagePreview);
                }
                else
                {
                    LoadLinksForSelection();
                    SetMode(Modes.PagePreview);
                }

                // Close parent container's description area
                composePackagePage.DropDownDescription();
            }
            finally
            {
                // Reset processing flag when operation completes or user goes back
                isProcessing = false;
            }
        }

        /// <summary>
        /// Update the link and content link counts on the attachment options panel
        /// </summary>
        private void UpdateAttachmentOptionsCounts()
        {
            if (webPageData != null)
            {
                int totalLinks = webPageData.PageLinks.Count;
                int youtubeLinks = webPageData.GetYouTubeLinks().Count;
                int imageCount = webPageData.PageImages?.Count ?? 0;

                Log($"UpdateAttachmentOptionsCounts: {youtubeLinks} YouTube videos found");

                // Show/hide AttachLinksButton based on YouTube video count
                if (youtubeLinks > 0)
                {
                    AttachLinksButton.Visibility = Visibility.Visible;

                    if (webPageData.IsYouTubeUrl())
                    {
                        txtLinkCount.Text = $"{totalLinks} links found";
                        txtContentLinkCount.Text = $"{youtubeLinks} YouTube videos";
                    }
                    else
                    {
                        txtLinkCount.Text = $"{youtubeLinks} YouTube videos found";
                        txtContentLinkCount.Text = $"plus the page itself";
                    }
                }
                else
                {
                    AttachLinksButton.Visibility = Visibility.Collapsed;
                    Log($"UpdateAttachmentOptionsCounts: Hiding AttachLinksButton (no YouTube videos)");
                }

                // Also update preview panel counts
                txtPreviewLinkCount.Text = $"{totalLinks} total links";
                txtPreviewContentLinkCount.Text = $"{youtubeLinks} YouTube videos";
                txtPreviewImageCount.Text = $"{imageCount} images";
            }
        }

        /// <summary>
        /// Load links for selection display.
        /// By default shows only YouTube videos unless explicitly overridden.
        /// </summary>
        private void LoadLinksForSelection(bool showAllLinks = false, bool showYouTubeOnly = false)
        {
            FilteredLinks.Clear();

            if (webPageData == null || webPageData.PageLinks == null)
            {
                Log($"LoadLinksForSelection: webPageData or PageLinks is null");
                return;
            }

            Log($"LoadLinksForSelection: Found {webPageData.PageLinks.Count} total links");

            IEnumerable<WebPageData.PageLink> linksToShow;

            // showAllLinks is checked before showYouTubeOnly, so it wins if both are true; with
            // neither flag, the page type picks the default filter.
            if (showAllLinks)
            {
                // "Show all links" button was clicked - show everything
                linksToShow = webPageData.PageLinks;
                Log($"LoadLinksForSelection: Showing all {linksToShow.Count()} links");
            }
            else if (showYouTubeOnly)
            {
                // Explicitly showing YouTube only (e.g., "Show videos only" button)
                linksToShow = webPageData.GetYouTubeLinks();
                Log($"LoadLinksForSelection: Showing {linksToShow.Count()} YouTube video links");
            }
            else if (webPageData.IsYouTubeUrl())
            {
                // Page itself is a YouTube video - default to showing YouTube links (related videos)
                linksToShow = webPageData.GetYouTubeLinks();
                Log($"LoadLinksForSelection: YouTube page, showing {linksToShow.Count()} YouTube video links by default");
            }
            else
            {
                // Non-YouTube page - show all links
                linksToShow = webPageData.PageLinks;
                Log($"LoadLinksForSelection: Non-YouTube page, showing all {linksToShow.Count()} links by default");
            }

            foreach (var link in linksToShow)
            {
                // Set thumbnail for YouTube links if not already set
                if (link.Url.ToLower().Contains("youtube.com/watch?v=") || link.Url.ToLower().Contains("youtu.be/"))
                {
                    string videoId = ExtractYouTubeVideoId(link.Url);
                    if (!string.IsNullOrEmpty(videoId))
                    {
                        link.ThumbnailUrl = $"https://i.ytimg.com/vi/{videoId}/hqdefault.jpg";
                    }
                }
                FilteredLinks.Add(link);
            }

            Log($"LoadLinksForSelection: Added {FilteredLinks.Count} filtered links");
            UpdateLinkSelectionCount();
        }

        private string ExtractYouTubeVideoId(string url)
        {
            try
            {
                if (url.Contains("youtube.com/watch"))
                {
                    var uri = new Uri(url);
                    return HttpUtility.ParseQueryString(uri.Query)["v"];
                }
                else if (url.Contains("youtu.be/"))
                {
                    var uri = new Uri(url);
                    string path = uri.AbsolutePath.TrimStart('/');
                    // Uri.AbsolutePath already excludes the query string, so the split only
                    // removes a '?' if one is left in the path.
                    return path.Split('?')[0];
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Example: 5 links in the list with 2 checked shows "2 of 5 links selected"; an empty list
        /// shows "0 of 0".
        /// </summary>
        private void UpdateLinkSelectionCount()
        {
            int selectedCount = FilteredLinks.Count(l => l.IsSelected);
            int totalCount = FilteredLinks.Count;
            txtLinkSelectionCount.Text = $"{selectedCount} of {totalCount} links selected";
        }

        /// <summary>
        /// Performs the actual attachment based on selected mode
        /// </summary>
        private async Task PerformAttachment()
        {
            // Stop any playing media in the main browser window before attaching links
            try
            {
                if (App.BrowserWindow != null && App.BrowserWindow.CurrentWebView != null &&
                    App.BrowserWindow.CurrentWebView.CoreWebView2 != null)
                {
                    Log($"PerformAttachment: Stopping media in main browser window");
                    // Pauses, mutes and clears the source of each video and audio element; load()
                    // then resets the element so the cleared source takes effect.
                    await App.BrowserWindow.CurrentWebView.CoreWebView2.ExecuteScriptAsync(@"
                        document.querySelectorAll('video, audio').forEach(function(media) {
                            media.pause();
                            media.muted = true;
                            media.src = '';
                            media.load();
                        });
                    ");
                    Log($"PerformAttachment: Media stopped");
                }
            }
            catch (Exception ex)
            {
                Log($"PerformAttachment: Error stopping media: {ex.Message}");
            }

            // Only SinglePage and AllLinks have cases, so for any other mode nothing is attached
            // and the frame stays open.
            switch (selectedAttachmentMode)
            {
                case AttachmentMode.SinglePage:
                    // Attach the original page as a single link - don't also attach YouTube videos
                    // Check if this is a YouTube URL - if so, use AttachWebPage
                    if (webPageData.IsYouTubeUrl())
                    {
                        composePackagePage.AttachWebPage(webPageData);
                    }
                    else
                    {
                        composePackagePage.AddWebLinkToPlaylist(
                            webPageData.Url,
                            webPageData.Title,
                            webPageData.Thumbnail,
                            webPageData.Description);
                    }
                    composePackagePage.CloseAttachmentFrame();
                    break;

                case AttachmentMode.AllLinks:
                    // Attach the selected links from the page
                    var allLinks = FilteredLinks.Where(l => l.IsSelected).ToList();
                    // Add the original page first
                    if (!webPageData.IsYouTubeUrl())
                    {
                        composePackagePage.AddWebLinkToPlaylist(
                            webPageData.Url,
                            webPageData.Title,
                            webPageData.Thumbnail,
                            webPageData.Description);
                    }

                    if (allLinks.Count > 0)
                    {
                        await AttachMultipleLinks(allLinks);
                    }
                    composePackagePage.CloseAttachmentFrame();
                    break;
            }
        }

        /// <summary>
        /// Attach multiple links to the playlist
        /// </summary>
        private async Task AttachMultipleLinks(System.Collections.Generic.List<WebPageData.PageLink> links)
        {
            foreach (var link in links)
            {
                composePackagePage.AddWebLinkToPlaylist(
                    link.Url,
                    link.Text ?? link.Title,
                    link.ThumbnailUrl,
                    link.Description);
            }
        }

        // ==========================================
        // NAVIGATION & UI HELPERS
        // ==========================================

        private void NavigateBack()
        {
            if (PagePreviewPanel.Visibility == Visibility.Visible)
                SetMode(Modes.EnterUrl);
            else if (AttachmentOptionsPanel.Visibility == Visibility.Visible)
                SetMode(Modes.PagePreview);
            else if (EditMetadataPanel.Visibility == Visibility.Visible)
                SetMode(Modes.PagePreview);
            else if (SelectLinksPanel.Visibility == Visibility.Visible)
                SetMode(Modes.AttachmentOptions);
            else if (SelectThumbnailPanel.Visibility == Visibility.Visible)
                SetMode(modeBeforeSelectThumbnail);
        }

        /// <summary>
        /// Navigate the headless browser to the URL (for preview UI)
        /// </summary>
        public async Task<WebPageData> GetWebPageData(string url)
        {
            // Loading mode starts a 9-second timer that reports a timeout only if webPageData is
            // still null when it fires.
            SetMode(Modes.Loading);

            // WebPageData wrapper is needed immediately for DataContext binding
            Log($"GetWebPageData: Creating new WebPageData for {url}");
            // The new object replaces any earlier one straight away, so bindings and handlers from
            // here on see this URL's data.
            webPageData = new WebPageData(url);
            WebPageDataPanel.DataContext = webPageData;

            // Ensure browser control and CoreWebView2 are ready.
            var env = await WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
            await browser.EnsureCoreWebView2Async(env);

            // browser is muted so that this hidden window won't play audio while user is trying to type in their email
            browser.CoreWebView2.IsMuted = true;

            // Reset before subscribing, so the duplicate guard in the handler applies to this
            // navigation only.
            isNavigationCompleted = false;

            Log($"GetWebPageData: Starting browser navigation to {url}");

            Log($"Subscribing one-time handler for {url}");
            // Subscribed before Source is set so the completion event of this navigation cannot be
            // missed.
            browser.CoreWebView2.NavigationCompleted += OneTimeHandler;

            // This will trigger CoreWebView2_NavigationCompleted which will fetch data
            browser.Source = new Uri(url);

            return webPageData;
        }

        // Helper to wire one-time handler; signature must match NavigationCompleted
        private void OneTimeHandler(object s, CoreWebView2NavigationCompletedEventArgs evt)
        {
            Log($"OneTimeHandler fired, immediately unsubscribing");
            browser.CoreWebView2.NavigationCompleted -= OneTimeHandler;
            Log($"OneTimeHandler unsubscribed, calling CoreWebView2_NavigationCompleted");
            CoreWebView2_NavigationCompleted(s, evt);
        }

        /// <summary>
        /// Runs once per load through OneTimeHandler. It reads links and images from the loaded
        /// page, stops its media, moves the hidden browser to a blank page, and completes
        /// navigationCompletedTask. Every exit path uses the Try methods on the task, so completing
        /// it twice does not throw.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Log($">>> ENTERED CoreWebView2_NavigationCompleted <<<");
            try
            {
                // A failed navigation faults the task with the web error status, and
                // ProcessNextStep re-throws it to the status text.
                if (!e.IsSuccess)
                {
                    Log($"CoreWebView2_NavigationCompleted: Navigation failed, EXITING");
                    navigationCompletedTask?.TrySetException(new InvalidOperationException($"Navigation failed: {e.WebErrorStatus}"));
                    return;
                }

                // Check if webPageData is disposed (AttachWebLinkPage was unloaded)
                if (webPageData != null && webPageData.IsDisposed)
                {
                    Log($"CoreWebView2_NavigationCompleted: WebPageData is disposed, skipping, EXITING");
                    navigationCompletedTask?.TrySetCanceled();
                    return;
                }

                // Guard against multiple NavigationCompleted events firing
                if (isNavigationCompleted)
                {
                    Log($"CoreWebView2_NavigationCompleted: Already processed (isNavigationCompleted=true), skipping duplicate, EXITING");
                    return;
                }

                isNavigationCompleted = true;
                Log($"CoreWebView2_NavigationCompleted: Set isNavigationCompleted=true, proceeding with GetPageData");
                // Give the page a moment to load dynamic content, then start processing
                await Task.Delay(500);

                // Use the WebPageData's own GetPageData method which handles imagesLoaded and media stopping
                await webPageData.GetPageData(browser, true);
                // Binds the image list to the images parsed from the page and from its links.
                PageImageList.DataContext = webPageData.ParseImages(); // get all images from the page and thumbnails from the links

                Log($"CoreWebView2_NavigationCompleted: Parsed {webPageData.PageLinks?.Count ?? 0} links");

                // Write PageLinks to a file for debugging
                try
                {
                    string debugPath = @"C:\Repos\TelmeTo\EllaFen\pagelinks_debug.txt";
                    using (var writer = new StreamWriter(debugPath, false))
                    {
                        writer.WriteLine($"PageLinks Debug Output");
                        writer.WriteLine($"======================");
                        writer.WriteLine($"URL: {webPageData.Url}");
                        writer.WriteLine($"Total PageLinks: {webPageData.PageLinks?.Count ?? 0}");
                        writer.WriteLine();

                        if (webPageData.PageLinks != null)
                        {
                            for (int i = 0; i < webPageData.PageLinks.Count; i++)
                            {
                                var link = webPageData.PageLinks[i];
                                writer.WriteLine($"=== Link #{i + 1} ===");
                                writer.WriteLine($"URL: {link.Url}");
                                writer.WriteLine($"Title: {link.Title}");
                                writer.WriteLine($"Text: {link.Text}");
                                writer.WriteLine($"Type: {link.Type}");
                                writer.WriteLine($"VideoId: {link.VideoId}");
                                writer.WriteLine($"Author: {link.Author}");
                                writer.WriteLine($"IsExternal: {link.IsExternal}");
                                writer.WriteLine();
                            }
                        }
                    }
                    Log($"PageLinks debug written to: {debugPath}");
                }
                catch (Exception debugEx)
                {
                    Log($"Error writing PageLinks debug: {debugEx.Message}");
                }

                // Stop page media after extraction
                try
                {
                    await browser.CoreWebView2.ExecuteScriptAsync(@"
                        document.querySelectorAll('video, audio').forEach(function(media) {
                            media.pause();
                            media.src = '';
                        });
                    ");
                    
                    // Navigate away from YouTube to stop any audio playing there
                    browser.CoreWebView2.Navigate("about:blank");
                }
                catch (Exception ex)
                {
                    Log($"CoreWebView2_NavigationCompleted: Error stopping media: {ex.Message}");
                }

                // Signal that navigation and data extraction are complete
                navigationCompletedTask?.TrySetResult(true);
                Log($"CoreWebView2_NavigationCompleted: Signaled completion");
            }
            catch (Exception ex)
            {
                Log($"CoreWebView2_NavigationCompleted error: {ex.Message}");
                navigationCompletedTask?.TrySetException(ex);
            }
        }

        /// <summary>
        /// Collapses every panel and the Attach, Back and Next buttons, then shows only those the
        /// chosen mode needs, so each case lists everything it shows. The URL panel's own Next
        /// button is not in the reset list, so the EnterUrl case sets it either way.
        /// </summary>
        private void SetMode(Modes mode)
        {
            Log($"SetMode: {mode}, webPageData={(webPageData != null ? "present" : "null")}, autoAdvance={autoAdvance}");

            // Hide all panels
            UrlPanel.Visibility = Visibility.Collapsed;
            LoadingPanel.Visibility = Visibility.Collapsed;
            PagePreviewPanel.Visibility = Visibility.Collapsed;
            AttachmentOptionsPanel.Visibility = Visibility.Collapsed;
            EditMetadataPanel.Visibility = Visibility.Collapsed;
            SelectLinksPanel.Visibility = Visibility.Collapsed;
            SelectThumbnailPanel.Visibility = Visibility.Collapsed;
            WebPageDataPanel.Visibility = Visibility.Collapsed;
            AttachButton.Visibility = Visibility.Collapsed;
            BackButton.Visibility = Visibility.Collapsed;
            NextButton.Visibility = Visibility.Collapsed;
            switch (mode)
            {
                case Modes.EnterUrl:
                    UrlPanel.Visibility = Visibility.Visible;
                    // With page data present, show the bottom Next and Attach buttons instead of the URL panel's Next
                    if (webPageData != null && !autoAdvance)
                    {
                        Log($"SetMode: EnterUrl with webPageData - showing NextButton + AttachButton, hiding UrlPanelNextButton");
                        UrlPanelNextButton.Visibility = Visibility.Collapsed;
                        NextButton.Visibility = Visibility.Visible;
                        AttachButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Log($"SetMode: EnterUrl without webPageData - showing UrlPanelNextButton");
                        UrlPanelNextButton.Visibility = Visibility.Visible;
                    }
                    break;

                case Modes.Loading:
                    LoadingPanel.Visibility = Visibility.Visible;
                    // Each entry into Loading creates its own one-shot timer. If data exists when
                    // it fires, the timer only rebinds the image list to PageImages.
                    var timer = new System.Windows.Threading.DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(9.0);
                    timer.Tick += (s, e) =>
                    {
                        if (webPageData == null)
                        {
                            txtStatus.Visibility = Visibility.Visible;
                            txtStatus.Text = "Timeout";
                            SetMode(Modes.Loaded);
                        }
                        else
                        {
                            PageImageList.DataContext = webPageData.PageImages;
                        }
                        timer.Stop();
                    };
                    timer.Start();
                    break;

                case Modes.PagePreview:
                    PagePreviewPanel.Visibility = Visibility.Visible;
                    // Rebinding and recounting on every entry keeps the preview in step with a
                    // webPageData that may have been replaced.
                    PagePreviewPanel.DataContext = webPageData;
                    UpdateAttachmentOptionsCounts();
                    NextButton.Visibility = Visibility.Visible;
                    AttachButton.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    break;

                case Modes.Loaded:
                    WebPageDataPanel.Visibility = Visibility.Visible;
                    LoadingPanel.Visibility = Visibility.Collapsed;
                    AttachButton.Visibility = Visibility.Visible;
                    break;

                case Modes.AttachmentOptions:
                    AttachmentOptionsPanel.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    break;

                case Modes.EditMetadata:
                    EditMetadataPanel.Visibility = Visibility.Visible;
                    EditMetadataPanel.DataContext = webPageData;
                    BackButton.Visibility = Visibility.Visible;
                    AttachButton.Visibility = Visibility.Visible;
                    break;

                case Modes.SelectLinks:
                    SelectLinksPanel.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    NextButton.Visibility = Visibility.Visible;
                    break;

                case Modes.SelectThumbnail:
                    SelectThumbnailPanel.Visibility = Visibility.Visible;

                    // Bind to the original WebPageData - thumbnail selection doesn't modify content
                    SelectThumbnailPanel.DataContext = webPageData;  // Bind directly to original WebPageData

                    BackButton.Visibility = Visibility.Visible;
                    AttachButton.Visibility = Visibility.Visible;

                    // Hide PageImagesLabel and ThumbnailImageList if no page images available
                    bool hasPageImages = webPageData?.PageImages != null && webPageData.PageImages.Count > 0;
                    PageImagesLabel.Visibility = hasPageImages ? Visibility.Visible : Visibility.Collapsed;
                    ThumbnailImageList.Visibility = hasPageImages ? Visibility.Visible : Visibility.Collapsed;

                    // Always populate default thumbnails as fallback/backup options
                    LoadDefaultThumbnails();
                    break;

                case Modes.Confirm:
                    WebPageDataPanel.Visibility = Visibility.Visible;
                    AttachButton.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Find the first parent of type T for a DependencyObject
        /// </summary>
        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                T parent = child as T;
                if (parent != null)
                    return parent;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }

        /// <summary>
        /// Hide ListViewItem when thumbnail URL fails to load
        /// </summary>
        private void PageImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Collapsing the whole list item, rather than just the image or its Border, removes
            // broken images from the list without leaving empty slots.
            Image img = sender as Image;

            // Find and hide the parent ListViewItem (not the Border)
            ListViewItem item = FindParent<ListViewItem>(img);
            if (item != null)
            {
                item.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handle thumbnail selection from PageImageList
        /// </summary>
        private void PageImageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PageImageList.SelectedItem == null) return;

            // The list items are URL strings, so ToString gives the chosen thumbnail address.
            string selectedUrl = PageImageList.SelectedItem.ToString();
            if (!string.IsNullOrEmpty(selectedUrl))
            {
                webPageData.ThumbnailUrl = selectedUrl;
                // Setting the DataContext to null and back makes the bindings re-read webPageData,
                // so the new ThumbnailUrl appears.
                WebPageDataPanel.DataContext = null;
                WebPageDataPanel.DataContext = webPageData;
                // Clearing the selection raises SelectionChanged again with a null item, which the
                // early return ignores, and lets the same image be chosen again later.
                PageImageList.SelectedItem = null;
            }
        }

        /// <summary>
        /// Handle link selection - update the selection count
        /// </summary>
        private void LinksList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Update count when selection changes
            UpdateLinkSelectionCount();
        }

        /// <summary>
        /// Handle thumbnail selection from selectable images
        /// </summary>
        private void ThumbnailImageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ThumbnailImageList.SelectedItem == null) return;

            // ThumbnailImageList now shows page images from webPageData.PageImages
            string selectedUrl = ThumbnailImageList.SelectedItem.ToString();
            if (!string.IsNullOrEmpty(selectedUrl))
            {
                webPageData.ThumbnailUrl = selectedUrl;
                SelectThumbnailPanel.DataContext = null;
                SelectThumbnailPanel.DataContext = webPageData;
                ThumbnailImageList.SelectedItem = null;
            }
        }

        /// <summary>
        /// Populate default thumbnail options in DefaultThumbnailList
        /// </summary>
        private void LoadDefaultThumbnails()
        {
            // Application-resource URIs for built-in images, offered every time the thumbnail
            // selector opens.
            System.Collections.Generic.List<string> defaultThumbnails = new System.Collections.Generic.List<string>
            {
                "pack://application:,,,/Images/world.png",
                "pack://application:,,,/Images/link.png",
                "pack://application:,,,/Images/Blog.png",
                "pack://application:,,,/Images/Television.png",
                "pack://application:,,,/Images/lighthouse-dark.png"
            };

            // Set the ItemsSource directly instead of using DataContext
            DefaultThumbnailList.ItemsSource = defaultThumbnails;
        }

        /// <summary>
        /// Handle default thumbnail selection from DefaultThumbnailList
        /// </summary>
        private void DefaultThumbnailList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DefaultThumbnailList.SelectedItem == null) return;

            string selectedUrl = DefaultThumbnailList.SelectedItem.ToString();
            if (!string.IsNullOrEmpty(selectedUrl))
            {
                webPageData.ThumbnailUrl = selectedUrl;
                SelectThumbnailPanel.DataContext = null;
                SelectThumbnailPanel.DataContext = webPageData;
                DefaultThumbnailList.SelectedItem = null;
            }
        }

        /// <summary>
        /// Browse for a user-supplied thumbnail image from the file system
        /// </summary>
        private void BrowseForThumbnail_Click(object sender, RoutedEventArgs e)
        {
            // The chosen local file path becomes ThumbnailUrl, and its folder is saved as the
            // starting folder for the next browse.
            var openDialog = new Microsoft.Win32.OpenFileDialog();
            openDialog.Title = "Select Thumbnail Image";
            openDialog.Filter = "Image Files|*.jpg;*.jpeg;*.png;*.gif;*.bmp;*.webp|All Files|*.*";

            // Try to start from a sensible directory
            string lastPath = App.GetUserSetting("LastThumbnailBrowsePath",
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            // The saved folder is used only if it still exists; otherwise the dialog opens in its
            // default location.
            if (Directory.Exists(lastPath))
                openDialog.InitialDirectory = lastPath;

            // ShowDialog returns a nullable bool, so comparing it with true treats both cancel and
            // null as no selection.
            if (openDialog.ShowDialog() == true)
            {
                // Save this directory for next time
                App.SaveUserSetting("LastThumbnailBrowsePath", Path.GetDirectoryName(openDialog.FileName));

                webPageData.ThumbnailUrl = openDialog.FileName;

                // Refresh the thumbnail panel
                SelectThumbnailPanel.DataContext = null;
                SelectThumbnailPanel.DataContext = webPageData;
            }
        }

        /// <summary>
        /// Both check box handlers recompute the "n of m selected" text after the bound IsSelected
        /// value changes.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateLinkSelectionCount();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateLinkSelectionCount();
        }

        /// <summary>
        /// Add link to Veams button - adds single link to playlist
        /// </summary>
        private void NewVeamButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the PageLink it belongs to; the link is added to the playlist
            // straight away, separately from the attach step and without closing the frame.
            var button = sender as Button;
            var link = button?.Tag as WebPageData.PageLink;
            if (link != null && composePackagePage != null)
            {
                composePackagePage.AddWebLinkToPlaylist(link.Url, link.Text, link.ThumbnailUrl, link.Description);
            }
        }

        /// <summary>
        /// Play button - opens the link in the main browser
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the link in the main browser without adding it to the playlist.
            var button = sender as Button;
            var link = button?.Tag as WebPageData.PageLink;
            if (link != null)
            {
                // Navigate main browser to the link
                App.NavigateURL(link.Url);
            }
        }

        /// <summary>
        /// Chosen by commands and read by PerformAttachment to decide what gets added to the
        /// playlist.
        /// </summary>
        private enum AttachmentMode
        {
            SinglePage,        // Attach only the original page
            AllLinks,          // Attach all links from the page
            CustomSelection    // User-selected links
        }

        /// <summary>
        /// Each value is one step that SetMode can show; NavigateBack and RunCommand work out the
        /// current step from which panel is visible.
        /// </summary>
        private enum Modes
        {
            EnterUrl,          // Enter web url to link to
            Loading,           // Loading page info
            Loaded,            // Page loaded
            PagePreview,       // Show page title, link count, media count with navigation
            AttachmentOptions, // Unified options: Attach Page, Attach Links, All Links
            EditMetadata,      // Edit title, description, thumbnail for attached page
            SelectLinks,       // Choose which links to attach ("Select Links")
            SelectThumbnail,   // Choose thumbnail for attached link
            Confirm            // Final confirmation
        }
    }
}
