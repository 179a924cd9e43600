#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using MimeKit;
using MimeKit.Text;
using EllaFen;

namespace EmailLibrary
{
    /// <summary>
    /// Interaction logic for MessageViewerPage.xaml
    /// </summary>
    public partial class MessageViewerPage : Page
    {
        #region Theme Detection

        private bool IsDarkTheme
        {
            get
            {
                // True only when the resource exists and is a boolean true; a missing key or
                // non-bool value counts as light.
                return Application.Current.Resources.Contains("IsDarkTheme") &&
                       Application.Current.Resources["IsDarkTheme"] is bool b && b;
            }
        }

        private string GetHtmlBackgroundColor()
        {
            return TelmeTo.HtmlThemeInfo.Current.BackgroundColor;
        }

        private string GetHtmlTextColor()
        {
            return TelmeTo.HtmlThemeInfo.Current.TextColor;
        }

        #endregion
        /// <summary>
        /// Receives the clicked URL and the WebView2 event args that raised it.
        /// </summary>
        public delegate void LinkClickDelegate(string strLink, object param);

        internal TelmeTo.SSPackageListItem PackageListItem;

        private EmailAccountHomePage AccountHomePage;

        // Cancellation token for in-flight loads
        private CancellationTokenSource _loadCancellationTokenSource;

        // Track if page has been disposed
        private bool _isDisposed = false;

        // Guard against multiple WebView2 initialization attempts
        private bool _webView2InitAttempted = false;
        private bool _webView2Available = false;  // Track if WebView2 initialized successfully
        // track if webview2 crashed and shouldn't be used anymore
        private bool _webView2Crashed = false;
        /// <summary>
        /// Set when the pane shows the no-selection placeholder and cleared when a message is
        /// prepared.
        /// </summary>
        private bool _showingPlaceholder = false;  // True when showing "Select a message" placeholder
        private int _webView2RecoveryAttempts = 0;
        /// <summary>
        /// Number of renderer crashes that trigger a control rebuild before the page stays on text.
        /// </summary>
        private const int MaxRecoveryAttempts = 2;

        // True while an HTML navigation is pending and the loader should stay up
        private bool _waitingForNavigationComplete = false;

        private MimeMessage mimeMessage;
        private bool messageLoaded = false;
        private bool isLoadingMessage = false;
        private CancellationTokenSource _loadingMessageCts;
        private bool htmlContentLoaded = false;
        private bool _textMessageLoaded = false;

        #region Slide Animation Support

        // Direction enum for slide animations
        public enum SlideDirection { Down, Up, None }

        private SlideDirection _currentSlideDirection = SlideDirection.None;

        /// <summary>
        /// Sets the slide direction before Show() is called.
        /// </summary>
        public void SetSlideDirection(SlideDirection direction)
        {
            _currentSlideDirection = direction;
        }

        /// <summary>
        /// Shows or hides the tabs control (used in embedded mode where panel is too small).
        /// </summary>
        public void SetTabsVisibility(bool visible)
        {
            Tabs.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Pre-initialize constructor - creates page shell ready for WebView2 and message loading.
        /// </summary>
        public MessageViewerPage(EmailAccountHomePage emailAccountHomePage)
            : this(emailAccountHomePage, null, preInit: true)
        {
        }

        /// <summary>
        /// Standard constructor - creates page with a specific message.
        /// </summary>
        public MessageViewerPage(EmailAccountHomePage emailAccountHomePage, TelmeTo.SSPackageListItem packageListItem)
            : this(emailAccountHomePage, packageListItem, preInit: false)
        {
        }

        /// <summary>
        /// Shared constructor - builds the page and wires up WebView2 and page events.
        /// </summary>
        private MessageViewerPage(EmailAccountHomePage emailAccountHomePage, TelmeTo.SSPackageListItem packageListItem, bool preInit)
        {
            try
            {
                EmailMasterPage.LogEvent($"MessageViewerPage: Constructor starting (preInit={preInit})");

                AccountHomePage = emailAccountHomePage;

                EmailMasterPage.LogEvent("MessageViewerPage: About to call InitializeComponent");
                InitializeComponent();
                EmailMasterPage.LogEvent("MessageViewerPage: InitializeComponent completed");

                PackageListItem = packageListItem;

                // Only bind a message when one was supplied
                if (!preInit && packageListItem != null)
                {
                    if (!Directory.Exists(packageListItem.LocalStoragePath))
                        Directory.CreateDirectory(packageListItem.LocalStoragePath);

                    DataContext = PackageListItem;
                }

                webView.NavigationStarting += WebView_NavigationStarting;
                webView.NavigationCompleted += WebView_NavigationCompleted;
                webView.WebMessageReceived += WebView_WebMessageReceived;
                webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;

                Loaded += MessageViewerPage_Loaded;
                Unloaded += MessageViewerPage_Unloaded;

                EmailMasterPage.LogEvent("MessageViewerPage: Constructor completed successfully");
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("MessageViewerPage: Constructor FAILED - " + ex.Message);
                EmailMasterPage.LogEvent("MessageViewerPage: Constructor stack trace - " + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Page unloaded - cancels in-flight loads but keeps the page for reuse.
        /// </summary>
        private void MessageViewerPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading only stops current loads; the browser and its event handlers are kept so
            // the page can be shown again.
            if (_isDisposed)
                return;

            try
            {
                _loadCancellationTokenSource?.Cancel();
            }
            catch { }

            EmailMasterPage.LogEvent("MessageViewerPage_Unloaded: Cancelled in-flight loads (page kept for reuse)");
        }

        /// <summary>
        /// Releases the page for good: cancels loads, unsubscribes WebView2 events and disposes the browser.
        /// </summary>
        public void DisposeCompletely()
        {
            if (_isDisposed)
                return;

            // Set first so handlers that fire during teardown (navigation, crash, Loaded) return
            // early.
            _isDisposed = true;

            try
            {
                _loadCancellationTokenSource?.Cancel();
            }
            catch { }

            try
            {
                webView.NavigationStarting -= WebView_NavigationStarting;
                webView.NavigationCompleted -= WebView_NavigationCompleted;
                webView.WebMessageReceived -= WebView_WebMessageReceived;
                webView.CoreWebView2InitializationCompleted -= WebView_CoreWebView2InitializationCompleted;
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("DisposeCompletely: Error unsubscribing WebView2 events - " + ex.Message);
            }

            try
            {
                // CoreWebView2 handlers were attached only after a successful init, so they are
                // detached only in that case.
                if (_webView2Available && webView?.CoreWebView2 != null)
                {
                    webView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                    webView.CoreWebView2.ProcessFailed -= CoreWebView2_ProcessFailed;
                }
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("DisposeCompletely: Error unsubscribing CoreWebView2 events - " + ex.Message);
            }

            try
            {
                webView?.Dispose();
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("DisposeCompletely: Error disposing WebView2 - " + ex.Message);
            }

            EmailMasterPage.LogEvent("DisposeCompletely: Cleanup complete");
        }

        /// <summary>
        /// Prepares page for displaying a new message by resetting state.
        /// </summary>
        public void PrepareForNewMessage(TelmeTo.SSPackageListItem packageListItem)
        {
            // packageListItem is dereferenced immediately and must not be null.
            EmailMasterPage.LogEvent("PrepareForNewMessage: Resetting state for new message, Subject='" + packageListItem.Subject + "'");
            _showingPlaceholder = false;

            // Cancel any in-flight loads from previous message
            _loadCancellationTokenSource?.Cancel();

            // Reset loaded state
            messageLoaded = false;
            htmlContentLoaded = false;
            _textMessageLoaded = false;
            mimeMessage = null;

            // Update package list item
            PackageListItem = packageListItem;

            // Set data context
            if (!Directory.Exists(packageListItem.LocalStoragePath))
                Directory.CreateDirectory(packageListItem.LocalStoragePath);

            DataContext = PackageListItem;

            // Clear text message box
            txtMessage.Text = string.Empty;

            // Clear headers
            txtHeaders.Text = string.Empty;

            // Clear attachments
            AttachmentsPanel.Children.Clear();
            AttachmentsBar.Visibility = Visibility.Collapsed;

            // Show envelope placeholder - it will be hidden when WebView2 navigation completes
            EnvelopePlaceholder.Visibility = Visibility.Visible;

            // Navigate WebView2 to blank to clear previous content
            // This prevents showing old email content briefly
            try
            {
                if (_webView2Available && webView?.CoreWebView2 != null)
                {
                    // A blank page with the theme background replaces the previous message's HTML
                    // until the new one navigates.
                    webView.NavigateToString("<html><body style='background:" + GetHtmlBackgroundColor() + "'></body></html>");
                }
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("PrepareForNewMessage: Error clearing WebView2 - " + ex.Message);
            }

            // Reset to HTML tab
            if (!htmlTab.IsSelected)
                htmlTab.IsSelected = true;

            EmailMasterPage.LogEvent("PrepareForNewMessage: State reset complete");
        }

        /// <summary>
        /// Page loaded event - ensures WebView2 is properly initialized
        /// </summary>
        private async void MessageViewerPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Skip if page has been disposed
            if (_isDisposed)
                return;

            EmailMasterPage.LogEvent($"MessageViewerPage_Loaded: Page loaded, page size={this.ActualWidth}x{this.ActualHeight}");

            // Make sure the HTML tab is selected
            if (!htmlTab.IsSelected)
                htmlTab.IsSelected = true;

            // Give layout system a moment
            await Task.Delay(100);

            EmailMasterPage.LogEvent($"MessageViewerPage_Loaded: After delay, webView size={webView.ActualWidth}x{webView.ActualHeight}");

            // Try to initialize WebView2
            await TryInitializeWebView2();
        }

        /// <summary>
        /// Attempts to initialize WebView2 with proper error handling
        /// Can be safely called multiple times - will retry if previous attempt failed
        /// </summary>
        internal async Task TryInitializeWebView2()
        {
            // If already successfully initialized, skip
            if (_webView2InitAttempted && _webView2Available)
                return;

            // If previously attempted but failed, allow retry (but only if page size changed or enough time passed)
            if (_webView2InitAttempted && !_webView2Available)
            {
                // Check if page size changed - this might fix initialization
                if (webView.ActualWidth == 0 && webView.ActualHeight == 0)
                {
                    // Page still has no size, skip retry
                    return;
                }
                EmailMasterPage.LogEvent($"TryInitializeWebView2: Retrying after previous failure, size=({webView.ActualWidth}x{webView.ActualHeight})");
                // Reset the flag to allow retry
                webView.ResetForRetry();
            }

            _webView2InitAttempted = true;

            EmailMasterPage.LogEvent($"TryInitializeWebView2: Attempting to initialize, size=({webView.ActualWidth}x{webView.ActualHeight})");

            try
            {
                // Set white background before initialization to prevent black background
                try
                {
                    // Set before InitializeAsync so the first frame the browser paints is white
                    // rather than black.
                    webView.DefaultBackgroundColor = System.Drawing.Color.FromArgb(255, 255, 255, 255);
                }
                catch { }

                EmailMasterPage.LogEvent($"TryInitializeWebView2: DefaultBackgroundColor set to WHITE, IsDarkTheme={IsDarkTheme}");

                // Force the control to measure/arrange itself
                webView.UpdateLayout();
                await Task.Delay(50);

                // Call InitializeAsync from MitarenWebView2
                _webView2Available = await webView.InitializeAsync();

                if (_webView2Available)
                {
                    // Set light color scheme on the WebView2 browser itself
                    // WITHOUT this, the browser paints black backgrounds even when
                    // our HTML template specifies white
                    try
                    {
                        // Applied right after init, before any document loads; message HTML is
                        // always rendered with the light scheme.
                        webView.CoreWebView2.Profile.PreferredColorScheme = CoreWebView2PreferredColorScheme.Light;
                        EmailMasterPage.LogEvent("TryInitializeWebView2: PreferredColorScheme set to Light");
                    }
                    catch (Exception ex)
                    {
                        EmailMasterPage.LogEvent("TryInitializeWebView2: Failed to set PreferredColorScheme - " + ex.Message);
                    }
                    EmailMasterPage.LogEvent("TryInitializeWebView2: WebView2 initialized successfully!");

                    // DON'T load default HTML on first load - this causes black background issues
                    // The HTML will be loaded when a message is selected in LoadHtmlMessage()
                    // Just leave the WebView2 initialized but empty
                    return;
                }
                else
                {
                    EmailMasterPage.LogEvent("TryInitializeWebView2: WebView2 initialization FAILED (timeout or error)");
                }
            }
            catch (Exception ex)
            {
                _webView2Available = false;
                EmailMasterPage.LogEvent("TryInitializeWebView2: WebView2 initialization FAILED - " + ex.Message);
            }
        }

        /// <summary>
        /// Explicit preload warm-up for the viewer's MitarenWebView2 control.
        /// Initializes WebView2 ahead of first use (forcing a nominal size if the control
        /// has none yet) and navigates a trivial blank document so the renderer paints.
        /// </summary>
        public async Task WarmUpWebView2()
        {
            if (_isDisposed) return;

            try
            {
                EmailMasterPage.LogEvent("WarmUpWebView2: Starting explicit preload warm-up");

                // Ensure a size so the WebView2 child HWND is properly sized/composited.
                if (!htmlTab.IsSelected)
                    htmlTab.IsSelected = true;

                webView.UpdateLayout();

                bool forcedSize = false;
                // The control may have no size if the tab was never laid out. 1024x768 gives it a
                // size for initialization and is reset to NaN (auto) afterwards.
                if (webView.ActualWidth == 0 || webView.ActualHeight == 0)
                {
                    webView.Width = 1024;
                    webView.Height = 768;
                    webView.UpdateLayout();
                    forcedSize = true;
                    EmailMasterPage.LogEvent($"WarmUpWebView2: Forced nominal size, now ({webView.ActualWidth}x{webView.ActualHeight})");
                }

                await TryInitializeWebView2();

                // Guard against concurrent disposal.
                if (_isDisposed) return;

                // Release the temporary size so normal layout applies at runtime.
                if (forcedSize)
                {
                    webView.Width = double.NaN;
                    webView.Height = double.NaN;
                }

                // Skipped if a message was already navigated during the await, so the warm-up
                // blank page never overwrites it.
                if (_webView2Available && webView?.CoreWebView2 != null && !htmlContentLoaded)
                {
                    // Navigate a trivial blank document so the renderer process
                    // is fully bootstrapped and paints.
                    webView.NavigateToString("<html><body style='background:" + GetHtmlBackgroundColor() + "'></body></html>");
                    EmailMasterPage.LogEvent("WarmUpWebView2: Renderer warmed with blank document");
                }
                else
                {
                    EmailMasterPage.LogEvent($"WarmUpWebView2: Init result available={_webView2Available}, contentLoaded={htmlContentLoaded}");
                }
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("WarmUpWebView2: Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the "Select a message to view it" envelope placeholder.
        /// Used when the message pane opens with no message selected, so the
        /// viewer paints something immediately instead of stale or blank content.
        /// </summary>
        public async Task ShowSelectMessagePlaceholder()
        {
            if (_isDisposed) return;

            try
            {
                EmailMasterPage.LogEvent("ShowSelectMessagePlaceholder: Showing placeholder");

                // Marks the pane as showing the placeholder; PrepareForNewMessage clears it.
                _showingPlaceholder = true;

                // Hide headers, buttons and loader but keep tabs visible so the
                // viewer layout is consistent before the user picks a message.
                Headers.Visibility = Visibility.Collapsed;
                Buttons.Visibility = Visibility.Collapsed;
                AttachmentsBar.Visibility = Visibility.Collapsed;
                Loader.Visibility = Visibility.Collapsed;
                EnvelopePlaceholder.Visibility = Visibility.Collapsed;
                Tabs.Visibility = Visibility.Visible;

                if (!htmlTab.IsSelected)
                    htmlTab.IsSelected = true;

                // Force VISIBLE + layout so the child HWND is properly composited
                // even on a cold start where the viewer was never active.
                webView.Visibility = Visibility.Visible;
                webView.UpdateLayout();

                await TryInitializeWebView2();

                // Guard against concurrent disposal
                if (_isDisposed) return;

                // When WebView2 is unavailable nothing is drawn in the browser area, and headers
                // and buttons stay collapsed.
                if (_webView2Available && webView?.CoreWebView2 != null)
                {
                    // Navigate to placeholder HTML.
                    webView.NavigateToString(GetPlaceholderHtml());

                    EmailMasterPage.LogEvent("ShowSelectMessagePlaceholder: Placeholder navigated, WebView2 warm and ready");
                }
                else
                {
                    EmailMasterPage.LogEvent($"ShowSelectMessagePlaceholder: WebView2 not available (available={_webView2Available})");
                }
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("ShowSelectMessagePlaceholder: Error - " + ex.Message);
            }
        }

        private string GetPlaceholderHtml()
        {
            string bg = GetHtmlBackgroundColor();
            string fg = GetHtmlTextColor();

            return @"<html><head><meta charset='utf-8'>
<style>
 html,body{height:100%;margin:0}
 body{background:" + bg + @";color:" + fg + @";font-family:'Segoe UI',Arial,sans-serif;
   display:flex;align-items:center;justify-content:center;text-align:center}
 .wrap{opacity:.6}
 .icon{font-size:72px;line-height:1;opacity:.35;margin-bottom:18px}
 .title{font-size:26px;margin:0 0 8px}
 .sub{font-size:15px;opacity:.7;margin:0}
</style></head>
<body><div class='wrap'>
 <div class='icon'>&#9993;</div>
 <div class='title'>Select a message to view it</div>
 <div class='sub'>Choose a message from the list on the left.</div>
</div></body></html>";
        }

        /// <summary>
        /// Called when WebView2 CoreWebView2 initialization completes
        /// </summary>
        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            EmailMasterPage.LogEvent($"WebView_CoreWebView2InitializationCompleted: IsSuccess={e.IsSuccess}");

            if (!e.IsSuccess)
            {
                EmailMasterPage.LogEvent("WebView_CoreWebView2InitializationCompleted: FAILED - " + e.InitializationException?.Message);
                return;
            }

            // Clear crashed flag on successful init
            _webView2Crashed = false;

            // Message HTML is displayed as a static document; it never runs script
            try
            {
                // With scripts off, HTML from the message renders as static markup only.
                webView.CoreWebView2.Settings.IsScriptEnabled = false;
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("WebView_CoreWebView2InitializationCompleted: Failed to disable scripts - " + ex.Message);
            }

            // Subscribe to new window requests
            webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

            // Subscribe to process failed events to handle renderer crashes gracefully
            webView.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
        }

        /// <summary>
        /// Called when WebView2's renderer process crashes or becomes unresponsive
        /// </summary>
        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            if (_isDisposed) return;

            EmailMasterPage.LogEvent($"CoreWebView2_ProcessFailed: Kind={e.ProcessFailedKind}, Reason={e.Reason}");
            // Both flags drop at once so LoadHtmlMessage routes to text until recovery succeeds.
            _webView2Crashed = true;
            _webView2Available = false;

            // Attempt recovery on the UI thread
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                try
                {
                    _webView2RecoveryAttempts++;

                    // The counter accumulates for the page's life: the first two crashes rebuild
                    // the control, and every later crash goes straight to the text view.
                    if (_webView2RecoveryAttempts <= MaxRecoveryAttempts)
                    {
                        EmailMasterPage.LogEvent($"CoreWebView2_ProcessFailed: Attempting recovery ({_webView2RecoveryAttempts}/{MaxRecoveryAttempts})");

                        // First, try to recreate the WebView2 control
                        await RecreateWebView2Async();
                    }
                    else
                    {
                        EmailMasterPage.LogEvent("CoreWebView2_ProcessFailed: Max recovery attempts reached, falling back to text");

                        // Switch to text view
                        txtMessage.Text = "The browser component crashed. Displaying text version of the email.";
                        textTab.IsSelected = true;
                        LoadTextMessage();
                    }
                }
                catch (Exception ex)
                {
                    EmailMasterPage.LogEvent("CoreWebView2_ProcessFailed handler error: " + ex.Message);
                    txtMessage.Text = "The browser component crashed. Displaying text version of the email.";
                    textTab.IsSelected = true;
                    LoadTextMessage();
                }
            }));
        }

        /// <summary>
        /// Recreates the WebView2 control after a crash
        /// </summary>
        private async Task RecreateWebView2Async()
        {
            if (_isDisposed) return;

            try
            {
                EmailMasterPage.LogEvent("RecreateWebView2Async: Starting WebView2 recreation");

                // Find the parent panel containing the WebView2
                var parent = webView.Parent as Panel;
                if (parent == null)
                {
                    EmailMasterPage.LogEvent("RecreateWebView2Async: Could not find parent panel");
                    return;
                }

                // Get the index in the parent
                int index = parent.Children.IndexOf(webView);

                // Remove the old WebView2
                parent.Children.Remove(webView);

                // Dispose the old one safely
                try
                {
                    webView.Dispose();
                }
                catch (Exception ex)
                {
                    EmailMasterPage.LogEvent("RecreateWebView2Async: Error disposing old WebView2 - " + ex.Message);
                }

                // Create a new WebView2
                webView = new MitarenWebView2();
                webView.InstanceName = "EmailViewer";
                webView.Name = "webView";
                webView.Visibility = Visibility.Visible;
                webView.NavigationStarting += WebView_NavigationStarting;
                webView.NavigationCompleted += WebView_NavigationCompleted;
                webView.WebMessageReceived += WebView_WebMessageReceived;
                webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;

                // Insert back in the same position
                parent.Children.Insert(index, webView);

                // Reset flags
                _webView2Crashed = false;
                _webView2Available = false;
                _webView2InitAttempted = false;  // Allow retry

                // Wait a bit for the control to settle, then reinitialize with shared environment
                await Task.Delay(100);

                // Uses the shared environment rather than InitializeAsync, so the new control
                // joins the same browser environment as the others.
                var environment = await WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
                await webView.EnsureCoreWebView2Async(environment);

                _webView2Available = true;
                _webView2InitAttempted = true;  // Mark as successfully initialized

                EmailMasterPage.LogEvent("RecreateWebView2Async: WebView2 recreated successfully");

                // If we have a message loaded, reload it
                if (mimeMessage != null)
                {
                    // Only reloads when a message was parsed; otherwise the new control stays
                    // empty until the next selection.
                    await LoadHtmlMessage();
                }
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("RecreateWebView2Async: Failed - " + ex.Message);
                _webView2Crashed = true;
                _webView2Available = false;

                // Fall back to text
                txtMessage.Text = "Could not recover browser component. Displaying text version.";
                textTab.IsSelected = true;
                LoadTextMessage();
            }
        }

        //================================================================

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            string strLink = e.Uri;
            // Only URIs starting with "http" (which includes https) are taken over. Other schemes
            // are left to WebView2's default new-window handling.
            if (strLink.ToLower().StartsWith("http"))
            {
                e.Handled = true;
                if (LinkClicked != null)
                    LinkClicked(strLink, e);
                else
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strLink) { UseShellExecute = true });
            }
        }

        //================================================================

        public event LinkClickDelegate LinkClicked;

        //=======================================================

        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            string strLink = e.Uri;
            // NavigateToString loads are not http URIs, so they pass through; clicked web links
            // are cancelled here and handed to LinkClicked or the shell browser instead.
            if (strLink.ToLower().StartsWith("http"))
            {
                // Cancelling keeps the message document in place rather than replacing it with the
                // linked page.
                e.Cancel = true;
                if (!e.IsUserInitiated)
                    return;
                if (LinkClicked != null)
                    LinkClicked(strLink, e);
                else
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strLink) { UseShellExecute = true });
            }
        }

        //================================================================

        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
        }

        //================================================================

        public void ShowLoader(bool show)
        {
            EmailMasterPage.LogEvent($"ShowLoader: Called with show={show}, Buttons.Visibility={Buttons.Visibility}");

            // Showing the loader also restarts the envelope animation. A new storyboard is begun
            // on each call.
            if (show)
            {
                Loader.Visibility = Visibility.Visible;
                // Also show the envelope placeholder
                EnvelopePlaceholder.Visibility = Visibility.Visible;
                EmailMasterPage.LogEvent($"ShowLoader: Loader set to Visible, Buttons.Visibility={Buttons.Visibility}");
                
                // Start sheet animation
                try
                {
                    AnimateEnvelope();
                }
                catch (Exception ex)
                {
                    EmailMasterPage.LogEvent("ShowLoader: Animation failed (non-critical) - " + ex.Message);
                    // Animation failure is not critical - continue loading
                }
            }
            else
            {
                // Don't hide if we're still waiting for navigation to complete
                if (!_waitingForNavigationComplete)
                {
                    Loader.Visibility = Visibility.Collapsed;
                    EnvelopePlaceholder.Visibility = Visibility.Collapsed;
                    EmailMasterPage.LogEvent($"ShowLoader: Loader set to Collapsed, Buttons.Visibility={Buttons.Visibility}");
                }
                else
                {
                    EmailMasterPage.LogEvent("ShowLoader: Waiting for navigation, NOT hiding loader");
                }
            }
        }
        
        /// <summary>
        /// Animates the envelope with flap, paper, and envelope pulse - hopping/flipping/pulsing loop
        /// </summary>
        private void AnimateEnvelope()
        {
            try
            {
                EmailMasterPage.LogEvent($"AnimateEnvelope: Starting, Loader.Visibility={Loader.Visibility}, Loader.IsVisible={Loader.IsVisible}");
                
                // Need to find elements by name since they're generated
                var flapRotate = this.FindName("FlapRotate") as RotateTransform;
                var paperTranslate = this.FindName("PaperTranslate") as TranslateTransform;
                var envelopePaper = this.FindName("EnvelopePaper") as System.Windows.Shapes.Rectangle;
                var envelopeBodyScale = this.FindName("EnvelopeBodyScale") as ScaleTransform;
                
                EmailMasterPage.LogEvent($"AnimateEnvelope: Found elements - flapRotate={flapRotate != null}, paperTranslate={paperTranslate != null}, envelopePaper={envelopePaper != null}, envelopeBodyScale={envelopeBodyScale != null}");
                
                // The loader still shows without animation if any named target is missing.
                if (flapRotate == null || paperTranslate == null || envelopePaper == null || envelopeBodyScale == null)
                {
                    EmailMasterPage.LogEvent("AnimateEnvelope: Could not find all animation targets, skipping animation");
                    return;
                }
                
                // Create storyboard for looping animation
                var storyboard = new Storyboard
                {
                    RepeatBehavior = RepeatBehavior.Forever
                };
                
                // FLAP animation: flips up smoothly and settles
                var flapAnim = new DoubleAnimationUsingKeyFrames();
                // Flap loop over 3000 ms: opens to -160 degrees by 800, holds until 1400, closes
                // by 2200, rests until 3000.
                flapAnim.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                flapAnim.KeyFrames.Add(new EasingDoubleKeyFrame(-160, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(800)))
                { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut } });
                flapAnim.KeyFrames.Add(new EasingDoubleKeyFrame(-160, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1400))));
                flapAnim.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2200)))
                { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut } });
                flapAnim.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(3000))));
                Storyboard.SetTarget(flapAnim, flapRotate);
                Storyboard.SetTargetProperty(flapAnim, new PropertyPath(RotateTransform.AngleProperty));
                storyboard.Children.Add(flapAnim);
                
                // PAPER animation: rises cleanly with more travel and settles
                var paperAnim = new DoubleAnimationUsingKeyFrames();
                // Paper rises 25 units by 900 ms, holds until 1400, drops back by 2100, rests
                // until 3000, matching the flap cycle.
                paperAnim.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                paperAnim.KeyFrames.Add(new EasingDoubleKeyFrame(-25, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(900)))
                { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut } });
                paperAnim.KeyFrames.Add(new EasingDoubleKeyFrame(-25, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1400))));
                paperAnim.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2100)))
                { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn } });
                paperAnim.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(3000))));
                Storyboard.SetTarget(paperAnim, paperTranslate);
                Storyboard.SetTargetProperty(paperAnim, new PropertyPath(TranslateTransform.YProperty));
                storyboard.Children.Add(paperAnim);
                
                // Paper fades in, holds while raised, then fades out
                var paperOpacityAnim = new DoubleAnimationUsingKeyFrames();
                // Paper is fully visible only from 1000 ms to 1400 ms, while it is raised, and is
                // hidden whenever the flap is closed.
                paperOpacityAnim.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                paperOpacityAnim.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1000))));
                paperOpacityAnim.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1400))));
                // Fade out quickly at end
                paperOpacityAnim.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2000))));
                paperOpacityAnim.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(3000))));
                Storyboard.SetTarget(paperOpacityAnim, envelopePaper);
                Storyboard.SetTargetProperty(paperOpacityAnim, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(paperOpacityAnim);

                // ENVELOPE BODY PULSE animation: both scales pulse together (subtle cohesive pulse)
                var bodyScaleXAnim = new DoubleAnimation
                {
                    From = 1.0,
                    To = 1.03,
                    Duration = new Duration(TimeSpan.FromMilliseconds(1200)),
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
                };
                Storyboard.SetTarget(bodyScaleXAnim, envelopeBodyScale);
                Storyboard.SetTargetProperty(bodyScaleXAnim, new PropertyPath(ScaleTransform.ScaleXProperty));
                storyboard.Children.Add(bodyScaleXAnim);

                var bodyScaleYAnim = new DoubleAnimation
                {
                    From = 1.0,
                    To = 1.03,
                    Duration = new Duration(TimeSpan.FromMilliseconds(1200)),
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
                };
                Storyboard.SetTarget(bodyScaleYAnim, envelopeBodyScale);
                Storyboard.SetTargetProperty(bodyScaleYAnim, new PropertyPath(ScaleTransform.ScaleYProperty));
                storyboard.Children.Add(bodyScaleYAnim);
                
                storyboard.Begin();
                EmailMasterPage.LogEvent("AnimateEnvelope: Animation started successfully");
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("AnimateEnvelope: Error starting animation - " + ex.Message);
            }
        }

        #region Message Selection Loading

        /// <summary>
        /// Cancels the current load operation (if any).
        /// Public method called by EmailMasterPage when user selects a different message.
        /// </summary>
        public void CancelLoad()
        {
            _loadCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Handles Cancel button click - stops loading and hides loader
        /// </summary>
        private void CancelLoad_Click(object sender, RoutedEventArgs e)
        {
            EmailMasterPage.LogEvent("CancelLoad_Click: User cancelled loading");
            CancelLoadAndClose();
        }

        /// <summary>
        /// Cancels loading and closes the viewer, returning to the message list
        /// </summary>
        private void CancelLoadAndClose()
        {
            CancelLoad();
            Loader.Visibility = Visibility.Collapsed;
            EnvelopePlaceholder.Visibility = Visibility.Collapsed;
            // Cleared so a late NavigationCompleted does not act on a cancelled load.
            _waitingForNavigationComplete = false;

            // Return to the message list so the user can pick a different one
            AccountHomePage?.RunCommand("close");
        }

        /// <summary>
        /// Handle Escape key to cancel loading and return to message list
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Escape acts only while the loader is visible; otherwise the key passes through.
            if (e.Key == Key.Escape && Loader.Visibility == Visibility.Visible)
            {
                EmailMasterPage.LogEvent("OnKeyDown: Escape pressed, cancelling load");
                CancelLoadAndClose();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Loads a new message into the viewer when user clicks message in list.
        /// This method handles the complete message loading lifecycle with cancellation support.
        /// </summary>
        public async Task Load(EmailAccountHomePage.Mode currentMode)
        {
            EmailMasterPage.LogEvent($"Load: METHOD CALLED with mode={currentMode}");

            // Cancel any previous load operation
            _loadCancellationTokenSource?.Cancel();
            // The previous source is cancelled before being replaced, so any earlier Load still
            // running sees cancellation at its next check and stops touching the UI.
            _loadCancellationTokenSource = new CancellationTokenSource();
            
            var cancellationToken = _loadCancellationTokenSource.Token;

            // Start a watchdog timer to detect if something is hanging and automatically hide loader
            _ = Task.Delay(15000, cancellationToken).ContinueWith(t =>
            {
                if (!t.IsCanceled)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // Check if we're still loading
                        if (Loader.Visibility == Visibility.Visible || _waitingForNavigationComplete)
                        {
                            EmailMasterPage.LogEvent("Load: TIMEOUT - loading took too long!");
                            _waitingForNavigationComplete = false;
                            Loader.Visibility = Visibility.Collapsed;
                            EnvelopePlaceholder.Visibility = Visibility.Collapsed;
                            txtMessage.Text = "Loading timed out after 15 seconds.\n\nFile: " + PackageListItem?.EmailMessageFilePath + "\n\nTry clicking the message again, or check the logs for errors.";
                            textTab.IsSelected = true;
                        }
                    });
                }
            }, TaskScheduler.Default);

            try
            {
                // Show headers and buttons immediately so user can see the message panel
                EmailMasterPage.LogEvent("Load: About to show buttons and headers");
                // Headers and buttons are shown before any loading so the pane appears at once
                // even if the download is slow.
                Buttons.Visibility = Headers.Visibility = Visibility.Visible;
                EmailMasterPage.LogEvent($"Load: Buttons set to Visible, actual visibility={Buttons.Visibility}, IsVisible={Buttons.IsVisible}");

                // Show loader - this will be hidden when appropriate
                EmailMasterPage.LogEvent("Load: About to call ShowLoader(true)");
                ShowLoader(true);

                // Update mode UI
                EmailMasterPage.LogEvent("Load: About to call SetMode");
                SetMode(currentMode);

                // Download message if needed (may check cancellation inside)
                EmailMasterPage.LogEvent("Load: About to call DownloadMessage");
                // Cancellation is checked between each step, because DownloadMessage and
                // LoadMessage take no token themselves.
                cancellationToken.ThrowIfCancellationRequested();
                await DownloadMessage();

                // Load message data
                EmailMasterPage.LogEvent("Load: About to call LoadMessage");
                cancellationToken.ThrowIfCancellationRequested();
                await LoadMessage();
                EmailMasterPage.LogEvent("Load: LoadMessage completed");

                // Hide loader if we're not waiting for WebView2 navigation
                cancellationToken.ThrowIfCancellationRequested();
                // When HTML navigation is pending, NavigationCompleted hides the loader instead,
                // so the rendered page is not exposed half-painted.
                if (!_waitingForNavigationComplete)
                {
                    EmailMasterPage.LogEvent("Load: Not waiting for navigation, hiding loader now");
                    Loader.Visibility = Visibility.Collapsed;
                    EnvelopePlaceholder.Visibility = Visibility.Collapsed;
                }
                else
                {
                    EmailMasterPage.LogEvent("Load: Waiting for navigation, loader will be hidden by NavigationCompleted event");
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation here is expected whenever the user picks another message; the newer
                // Load owns the loader and text, so nothing is reset.
                EmailMasterPage.LogEvent("Load: Operation was cancelled");
                // Don't throw - cancellation is intentional, silently return
                // This allows the next operation to proceed immediately
            }
            catch (Exception ex)
            {
                try
                {
                    EmailMasterPage.LogEvent("Load: Unexpected exception - " + ex.Message);
                    EmailMasterPage.LogEvent("Load: Stack trace - " + ex.StackTrace);
                }
                catch { }
                
                // Still try to hide loader and show error
                try
                {
                    Loader.Visibility = Visibility.Collapsed;
                    EnvelopePlaceholder.Visibility = Visibility.Collapsed;
                }
                catch { }
                
                // Show error in UI instead of just logging
                try
                {
                    if (txtMessage != null)
                    {
                        txtMessage.Text = "Error loading message:\n\n" + ex.Message + "\n\n" + ex.StackTrace;
                    }
                    if (textTab != null)
                    {
                        textTab.IsSelected = true;
                    }
                }
                catch (Exception uiEx)
                {
                    try { EmailMasterPage.LogEvent("Load: Could not display error in text view - " + uiEx.Message); } catch { }
                }
            }
        }

        private async Task DownloadMessage()
        {
            // A missing file triggers a download through the view model. LoadMessage has its own
            // Graph fallback if the file is still missing after this.
            if (PackageListItem == null) return;

            // Only download plain text always IF we don't already have it.
            if (!PackageListItem.EmailMessageFileExists)
                await AccountHomePage.ViewModel.DownloadMessage(PackageListItem);


        }

        /// <summary>
        /// Reloads the message content for the newly selected tab.
        /// </summary>
        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isDisposed)
                return;

            EmailMasterPage.LogEvent($"TabControl_SelectionChanged: Source={e.Source}, htmlTab.IsSelected={htmlTab?.IsSelected}, textTab.IsSelected={textTab?.IsSelected}");

            // Before any message is bound (pre-init or placeholder) tab changes do nothing.
            if (PackageListItem == null)
                return;

            // Ignore selection changes bubbling up from child controls
            if (e.Source is TabControl)
            {
                e.Handled = true;

                if (htmlTab.IsSelected)
                    EmailMasterPage.LogEvent($"TabControl_SelectionChanged: HTML tab selected, webView.Visibility={webView.Visibility}");
                else if (textTab.IsSelected)
                    EmailMasterPage.LogEvent("TabControl_SelectionChanged: Text tab selected");
                else if (headersTab.IsSelected)
                    EmailMasterPage.LogEvent("TabControl_SelectionChanged: Headers tab selected");
                else if (analysisTab.IsSelected)
                    EmailMasterPage.LogEvent("TabControl_SelectionChanged: Analysis tab selected");

                await LoadMessage();
            }
        }

        /// <summary>
        /// Loads the MIME message and populates all tab content (HTML, Text, Headers, Analysis).
        /// </summary>
        private async Task LoadMessage()
        {
            var loadCts = _loadCancellationTokenSource;

            // Check cancellation early
            if (loadCts?.IsCancellationRequested == true)
            {
                EmailMasterPage.LogEvent("LoadMessage: Cancelled before start");
                return;
            }

            // Prevent concurrent LoadMessage calls for the same message
            if (isLoadingMessage && _loadingMessageCts == loadCts)
            {
                EmailMasterPage.LogEvent("LoadMessage: Already loading, ignoring re-entry");
                return;
            }
            isLoadingMessage = true;
            _loadingMessageCts = loadCts;

            try
            {
                EmailMasterPage.LogEvent($"LoadMessage: Starting, messageLoaded={messageLoaded}");

                if (PackageListItem == null)
                {
                    EmailMasterPage.LogEvent("LoadMessage: PackageListItem is null, aborting");
                    return;
                }

                // messageLoaded caches the parsed message for the current item.
                // PrepareForNewMessage clears it, and tab switches then reuse mimeMessage without
                // rereading the file.
                if (!messageLoaded)
                {
                    // Ensure text message is reloadable for this new message
                    _textMessageLoaded = false;

                    string messageFilePath = PackageListItem.EmailMessageFilePath;
                    EmailMasterPage.LogEvent($"LoadMessage: Checking file path: {messageFilePath}");
                    EmailMasterPage.LogEvent($"LoadMessage: IsUsingGraphApi = {AccountHomePage?.ViewModel?.IsUsingGraphApi}");
                    
                    // If path is empty/null after download, don't try to read
                    if (string.IsNullOrEmpty(messageFilePath))
                    {
                        EmailMasterPage.LogEvent("LoadMessage: File path is null or empty - storage path not configured");
                        txtMessage.Text = "Message storage path not configured. Please re-sync the account.";
                        if (!textTab.IsSelected)
                            textTab.IsSelected = true;
                        return;
                    }
                    
                    // Check if file exists, try to download if using Graph API
                    if (!System.IO.File.Exists(messageFilePath))
                    {
                        EmailMasterPage.LogEvent("LoadMessage: File not found, checking if Graph API can download...");

                        if (AccountHomePage?.ViewModel?.IsUsingGraphApi == true)
                        {
                            EmailMasterPage.LogEvent("LoadMessage: Downloading via Graph API, messageId=" + PackageListItem.ID);
                            txtMessage.Text = "Downloading message...";
                            try
                            {
                                // Add timeout to prevent infinite hang
                                var downloadTask = AccountHomePage.ViewModel.DownloadGraphMessageAsync(PackageListItem.ID, messageFilePath);
                                // 10000 ms cap. WhenAny only stops waiting; the download task is
                                // not cancelled and may still finish and write the file later.
                                var timeoutTask = Task.Delay(10000); // 10 second timeout

                                if (await Task.WhenAny(downloadTask, timeoutTask) == timeoutTask)
                                {
                                    EmailMasterPage.LogEvent("LoadMessage: Graph API download timed out (auth may be required)");
                                    txtMessage.Text = "Download timed out. Please refresh the account to re-authenticate.";
                                    if (!textTab.IsSelected)
                                        textTab.IsSelected = true;
                                    return;
                                }

                                // The download task has completed by this point, so awaiting it
                                // returns its result or rethrows its exception into the catch
                                // below.
                                if (!await downloadTask)
                                {
                                    EmailMasterPage.LogEvent("LoadMessage: Graph API download failed");
                                    txtMessage.Text = "Failed to download message. Please refresh the account to re-authenticate.";
                                    if (!textTab.IsSelected)
                                        textTab.IsSelected = true;
                                    return;
                                }

                                EmailMasterPage.LogEvent("LoadMessage: Graph API download succeeded");

                                // Clear any stale error file from previous failed downloads
                                try
                                {
                                    // A leftover error file would otherwise be shown by
                                    // LoadTextMessage's error-file branch when the message file is
                                    // absent.
                                    var errorFilePath = PackageListItem.EmailMessageErrorFilePath;
                                    if (!string.IsNullOrEmpty(errorFilePath) && System.IO.File.Exists(errorFilePath))
                                    {
                                        System.IO.File.Delete(errorFilePath);
                                        EmailMasterPage.LogEvent("LoadMessage: Deleted stale error file");
                                    }
                                }
                                catch { }
                            }
                            catch (Exception ex)
                            {
                                EmailMasterPage.LogEvent("LoadMessage: Graph API download error - " + ex.Message);
                                txtMessage.Text = "Failed to download message: " + ex.Message;
                                if (!textTab.IsSelected)
                                    textTab.IsSelected = true;
                                return;
                            }
                        }
                        else
                        {
                            EmailMasterPage.LogEvent("LoadMessage: File not found (not using Graph API)");
                            txtMessage.Text = "Message file not found. Download may have failed.";
                            if (!textTab.IsSelected)
                                textTab.IsSelected = true;
                            return;
                        }
                    }

                    EmailMasterPage.LogEvent("LoadMessage: Loading MIME message from file");
                    try
                    {
                        var loadedMessage = await EmailFileHelper.LoadMimeMessageAsync(messageFilePath);

                        // Check cancellation after potentially slow file read
                        if (loadCts?.IsCancellationRequested == true)
                        {
                            EmailMasterPage.LogEvent("LoadMessage: Cancelled after MIME load");
                            return;
                        }

                        mimeMessage = loadedMessage;
                        messageLoaded = true;
                        EmailMasterPage.LogEvent("LoadMessage: MIME message loaded successfully");

                        // Extract Reply-To from the MIME message for the Reply button
                        if (mimeMessage.ReplyTo != null && mimeMessage.ReplyTo.Count > 0)
                        {
                            var replyAddress = mimeMessage.ReplyTo[0] as MailboxAddress;
                            if (replyAddress != null)
                            {
                                PackageListItem.ReplyToEmail = replyAddress.Address;
                                PackageListItem.ReplyToName = replyAddress.Name;
                            }
                        }

                        // Populate attachments bar
                        PopulateAttachments();
                    }
                    catch (FormatException ex)
                    {
                        // The file is corrupt - it doesn't contain valid email data
                        EmailMasterPage.LogEvent("LoadMessage: File is corrupt or not a valid email: " + ex.Message);

                        // Check if this looks like an error message from download failure
                        var rawContent = System.IO.File.ReadAllText(PackageListItem.EmailMessageFilePath);
                        // A download failure can leave exception text in the message file. Any
                        // file containing "Exception" or "Error" is shown raw rather than as a
                        // corrupt-file notice.
                        if (rawContent.Contains("Exception") || rawContent.Contains("Error"))
                        {
                            txtMessage.Text = "This email failed to download properly. The error was:\n\n" + rawContent;
                        }
                        else
                        {
                            txtMessage.Text = "This email file is corrupt and cannot be displayed.\n\n" +
                                "File: " + PackageListItem.EmailMessageFilePath + "\n\n" +
                                "Error: " + ex.Message + "\n\n" +
                                "Try re-downloading this message.";
                        }

                        if (!textTab.IsSelected)
                            textTab.IsSelected = true;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("LoadMessage: Exception - " + ex.Message);
                txtMessage.Text = "Error loading email:\n\n" + ex.Message + "\n\nFile: " + (PackageListItem?.EmailMessageFilePath ?? "unknown") + "\n\n" + ex.StackTrace;
                if (!textTab.IsSelected)
                    textTab.IsSelected = true;
                return;
            }
            finally
            {
                // The flag is cleared before the tab loaders run, so the guard covers only the
                // file read and download, not the per-tab work below.
                if (_loadingMessageCts == loadCts)
                    isLoadingMessage = false;
            }

            // Check cancellation before loading tab content
            if (loadCts?.IsCancellationRequested == true)
            {
                EmailMasterPage.LogEvent("LoadMessage: Cancelled before tab loading");
                return;
            }

            // Ensure at least one tab is selected - if none selected, default to HTML tab
            if (!htmlTab.IsSelected && !textTab.IsSelected && !headersTab.IsSelected && !analysisTab.IsSelected)
            {
                EmailMasterPage.LogEvent("LoadMessage: No tab selected, defaulting to HTML tab");
                htmlTab.IsSelected = true;
            }

            EmailMasterPage.LogEvent($"LoadMessage: Tab check - html={htmlTab.IsSelected}, text={textTab.IsSelected}, headers={headersTab.IsSelected}, analysis={analysisTab.IsSelected}");

            // Delegate to appropriate tab loader
            if (htmlTab.IsSelected)
            {
                EmailMasterPage.LogEvent("LoadMessage: Calling LoadHtmlMessage");
                await LoadHtmlMessage();
            }
            else if (textTab.IsSelected)
            {
                EmailMasterPage.LogEvent("LoadMessage: Calling LoadTextMessage");
                LoadTextMessage();
            }
            else if (headersTab.IsSelected)
            {
                EmailMasterPage.LogEvent("LoadMessage: Calling LoadHeaders");
                LoadHeaders();
            }
            else if (analysisTab.IsSelected)
            {
                EmailMasterPage.LogEvent("LoadMessage: Calling LoadAnalysis");
                await LoadAnalysis();
            }
            else
            {
                // Fallback - should not happen, but ensure HTML tab loads
                EmailMasterPage.LogEvent("LoadMessage: No tab matched, forcing HTML tab");
                htmlTab.IsSelected = true;
                await LoadHtmlMessage();
            }
            
            EmailMasterPage.LogEvent("LoadMessage: Tab loading complete");
        }

        private Task LoadAnalysis()
        {
            // The frame is navigated before Init, so the results page is already hosted when it
            // starts populating.
            AIModelsResults results = new(PackageListItem);
            analysisFrame.Navigate(results);
            results.Init();
            return Task.CompletedTask;

        }

        // TIMER USED TO DELAY LOADING THAT MIGHT BE DELAYED PENDING RESIZE OF THE BROWSER ///////
        #region Load Delay Timer

        DispatcherTimer Timer;

        void StartTimer()
        {
            Timer = new DispatcherTimer();
            // 88 ms delay. The tick stops the timer after the first load, so each StartTimer
            // yields a single deferred HTML load.
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 88);
            Timer.Tick += new EventHandler(async (sender2, e2) =>
            {
                await LoadHtmlMessage();
                htmlTab.IsSelected = true;
                Timer.Stop();
            });

            Timer.Start();
        }

        #endregion
        /// <summary>
        /// Loads the plain text version of the message into the text view
        /// </summary>
        private void LoadTextMessage()
        {
            try
            {
                // Skip if text message already loaded for this message
                if (_textMessageLoaded)
                {
                    EmailMasterPage.LogEvent("LoadTextMessage: Already loaded, skipping");
                    return;
                }

                EmailMasterPage.LogEvent("LoadTextMessage: Starting");
                
                // With no message file, an error file written by a failed download is shown
                // instead. If neither exists, the text view stays empty.
                if (!PackageListItem.EmailMessageFileExists)
                {
                    if (PackageListItem.EmailMessageErrorFileExists)
                    {
                        txtMessage.Text = File.ReadAllText(PackageListItem.EmailMessageErrorFilePath);
                        EmailMasterPage.LogEvent("LoadTextMessage: Loaded error file content");
                    }
                    // else leave empty - message may not be downloaded yet
                }
                else
                {
                    // GetTextBody returns null when there is no plain-text part; assigning null
                    // shows an empty box.
                    var txtMsg = mimeMessage.GetTextBody(TextFormat.Text);
                    txtMessage.Text = txtMsg;
                    EmailMasterPage.LogEvent($"LoadTextMessage: Loaded text content ({txtMsg?.Length ?? 0} chars)");
                }
                
                textTab.IsSelected = true;
                
                // Hide the loader and envelope placeholder
                _waitingForNavigationComplete = false;
                Loader.Visibility = Visibility.Collapsed;
                EnvelopePlaceholder.Visibility = Visibility.Collapsed;
                
                // Mark text message as loaded for this message
                _textMessageLoaded = true;

                EmailMasterPage.LogEvent("LoadTextMessage: Completed successfully");
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("LoadTextMessage: Exception - " + ex.Message);
                txtMessage.Text = ex.ToString();
                // Marked loaded even on failure so repeated tab switches do not keep rethrowing
                // and overwriting the error text.
                _textMessageLoaded = true;  // Still mark as loaded to avoid repeated attempts
            }
        }

        /// <summary>
        /// Loads the email headers (subject, from, to, date, etc.)
        /// </summary>
        private void LoadHeaders()
        {
            string strBody = string.Empty;

            // One line per raw header in file order. Repeated fields such as Received each get
            // their own line.
            foreach (Header h in mimeMessage.Headers)
            {
                strBody += h.Field;
                strBody += " : ";
                strBody += h.Value;
                strBody += Environment.NewLine;
            }

            txtHeaders.Text = strBody;
        }

        /// <summary>
        /// Loads the HTML body of the message into WebView2
        /// </summary>
        private async Task LoadHtmlMessage()
        {
            // Skip if page has been disposed
            if (_isDisposed)
                return;

            try
            {
                EmailMasterPage.LogEvent($"LoadHtmlMessage: Entry - webView.Visibility={webView.Visibility}, Size={webView.ActualWidth}x{webView.ActualHeight}");
                EmailMasterPage.LogEvent($"LoadHtmlMessage: mimeMessage={(mimeMessage != null)}, _webView2Available={_webView2Available}");

                // The HTML view needs a parsed message; without one, the page falls back to the
                // text tab.
                if (mimeMessage == null)
                {
                    EmailMasterPage.LogEvent("LoadHtmlMessage: ERROR - mimeMessage is null!");
                    txtMessage.Text = "Error: Message not loaded. Please try again.";
                    textTab.IsSelected = true;
                    Loader.Visibility = Visibility.Collapsed;
                    EnvelopePlaceholder.Visibility = Visibility.Collapsed;
                    return;
                }

                // If WebView2 has crashed, fall back to text immediately
                if (_webView2Crashed)
                {
                    EmailMasterPage.LogEvent("LoadHtmlMessage: WebView2 crashed, falling back to text view");
                    txtMessage.Text = "The browser component is unavailable. Displaying text version.";
                    textTab.IsSelected = true;
                    Loader.Visibility = Visibility.Collapsed;
                    EnvelopePlaceholder.Visibility = Visibility.Collapsed;
                    _waitingForNavigationComplete = false;
                    LoadTextMessage();
                    return;
                }

                // Ensure WebView2 is initialized - try safely
                bool isWebView2Initialized = false;
                try
                {
                    // Reading CoreWebView2 can throw after a browser failure, so the check itself
                    // is guarded and treated as a crash.
                    isWebView2Initialized = _webView2Available && webView.CoreWebView2 != null;
                }
                catch (Exception ex)
                {
                    EmailMasterPage.LogEvent("LoadHtmlMessage: Error checking CoreWebView2 - " + ex.Message);
                    _webView2Crashed = true;
                    _webView2Available = false;
                    isWebView2Initialized = false;
                }

                if (!isWebView2Initialized)
                {
                    EmailMasterPage.LogEvent("LoadHtmlMessage: WebView2 not initialized, awaiting InitializeAsync...");
                    try
                    {
                        // Make sure WebView2 is visible
                        webView.Visibility = Visibility.Visible;
                        webView.UpdateLayout();

                        // Give it a moment for the control to measure/arrange
                        await Task.Delay(50);

                        _webView2Available = await webView.InitializeAsync();

                        // Guard against concurrent disposal
                        if (_isDisposed)
                            return;

                        if (_webView2Available)
                        {
                            _webView2InitAttempted = true;    // mark as attempted
                            _webView2Crashed = false;
                            EmailMasterPage.LogEvent("LoadHtmlMessage: WebView2 initialized successfully");
                        }
                        else
                        {
                            // Thrown so the timeout and failure cases share the text fallback in
                            // the catch below.
                            throw new TimeoutException("WebView2 initialization failed or timed out");
                        }
                    }
                    catch (Exception ini)
                    {
                        EmailMasterPage.LogEvent("LoadHtmlMessage: WebView2 init failed - " + ini.Message);
                        txtMessage.Text = "WebView2 initialization failed: " + ini.Message + "\n\nFalling back to text view.";
                        textTab.IsSelected = true;
                        Loader.Visibility = Visibility.Collapsed;
                        EnvelopePlaceholder.Visibility = Visibility.Collapsed;
                        _waitingForNavigationComplete = false;
                        LoadTextMessage();
                        return;
                    }
                }

                // Get HTML content - try multiple approaches
                string htmlContent = null;

                // First, try HtmlBody directly
                if (!string.IsNullOrWhiteSpace(mimeMessage.HtmlBody))
                {
                    htmlContent = mimeMessage.HtmlBody;
                    EmailMasterPage.LogEvent($"LoadHtmlMessage: Got HTML from HtmlBody ({htmlContent.Length} chars)");
                }
                else
                {
                    // Fallback to GetTextBody
                    htmlContent = mimeMessage.GetTextBody(TextFormat.Html);
                    if (!string.IsNullOrWhiteSpace(htmlContent))
                    {
                        EmailMasterPage.LogEvent($"LoadHtmlMessage: Got HTML from GetTextBody ({htmlContent.Length} chars)");
                    }
                }

                // Ensure we have valid HTML or a default
                if (string.IsNullOrWhiteSpace(htmlContent))
                {
                    // Try getting plain text and convert to basic HTML
                    string textContent = mimeMessage.TextBody ?? mimeMessage.GetTextBody(TextFormat.Text);
                    if (!string.IsNullOrWhiteSpace(textContent))
                    {
                        // Escape encodes <, >, &, " and ', so plain text cannot inject markup into
                        // the generated page.
                        string escapedText = System.Security.SecurityElement.Escape(textContent);
                        htmlContent = "<html><body style='background:#FFFFFF'><pre style='color: #111111; font-family: Arial, sans-serif; font-size: 14px; white-space: pre-wrap; padding: 20px;'>" + escapedText + "</pre></body></html>";
                        EmailMasterPage.LogEvent("LoadHtmlMessage: Converted plain text to HTML");
                    }
                    else
                    {
                        htmlContent = "<html><body style='background:#FFFFFF'><p style='color: #111111; font-size: 18px; padding: 20px;'>This email has no content.</p></body></html>";
                    }
                }

                // Show WebView2
                webView.Visibility = Visibility.Visible;
                // Set before navigating so that the completion event for this navigation is
                // recognised as the one the loader waits on.
                _waitingForNavigationComplete = true;

                EmailMasterPage.LogEvent($"LoadHtmlMessage: Navigating to HTML ({htmlContent.Length} chars)");

                // Navigate to the HTML content - safe because we checked disposal and initialization above
                webView.NavigateToString(htmlContent);

                // Records that message HTML was sent, so a later warm-up does not replace it with
                // a blank page.
                htmlContentLoaded = true;
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent("LoadHtmlMessage: Exception - " + ex.Message);
                EmailMasterPage.LogEvent("LoadHtmlMessage: Stack - " + ex.StackTrace);
                txtMessage.Text = "Error loading HTML:\n\n" + ex.Message + "\n\n" + ex.StackTrace;
                textTab.IsSelected = true;
                _waitingForNavigationComplete = false;
                Loader.Visibility = Visibility.Collapsed;
                EnvelopePlaceholder.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        private void Blur()
        {
        }
        #region Command Methods

        #region Message List Region
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ShowLoader(true);
            // The blur stays until RunCommand clears it; commands passed through to the home page
            // leave it and the loader as they are.
            this.Effect = new BlurEffect();
            
            // Log which action was clicked
            var action = (sender as Button)?.Tag?.ToString();
            // The button Tag is the command name passed on to RunCommand.
            EllaFen.MitarenLogger.LogActivity($"Email: {action} — {PackageListItem?.Subject}");
            
            RunCommand(action);
        }


        #endregion

        #region Message Region
        private void UserIconDropdown_Click(object sender, RoutedEventArgs e)
        {
            UserIconPopup.IsOpen = !UserIconPopup.IsOpen;
        }

        private void MessageAction_Click(object sender, RoutedEventArgs e)
        {
            UserIconPopup.IsOpen = false;
            var action = (sender as Button)?.Tag?.ToString();

            // Log the action
            EllaFen.MitarenLogger.LogActivity($"Email: {action} — {PackageListItem?.Subject}");

            // Actions are matched case-insensitively, but RunCommand receives the original Tag
            // text.
            switch (action?.ToLower())
            {
                case "reply":
                case "replyall":
                case "forward":
                    RunCommand(action);
                    break;
                case "delete":
                    RunCommand(action);
                    break;
                case "markread":
                    if (PackageListItem != null)
                    {
                        var folderVM = AccountHomePage.FolderPanel.DataContext as EmailFolderViewModel;
                        if (folderVM != null)
                        {
                            // The read-state update runs off the UI thread. PackageListItem is
                            // read when the task runs, not when the button was clicked.
                            _ = Task.Run(async () =>
                            {
                                try
                                {
                                    await folderVM.MarkPackageAsViewed(PackageListItem, true, System.Threading.CancellationToken.None);
                                }
                                catch (Exception ex)
                                {
                                    EmailMasterPage.LogEvent("Error marking message as read: " + ex.Message);
                                }
                            });
                        }
                    }
                    break;
                case "markunread":
                    if (PackageListItem != null)
                    {
                        var folderVM = AccountHomePage.FolderPanel.DataContext as EmailFolderViewModel;
                        if (folderVM != null)
                        {
                            _ = Task.Run(async () =>
                            {
                                try
                                {
                                    await folderVM.MarkPackageAsViewed(PackageListItem, false, System.Threading.CancellationToken.None);
                                }
                                catch (Exception ex)
                                {
                                    EmailMasterPage.LogEvent("Error marking message as unread: " + ex.Message);
                                }
                            });
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Sender Region
        private void SenderAction_Click(object sender, RoutedEventArgs e)
        {
            UserIconPopup.IsOpen = false;
            var action = (sender as Button)?.Tag?.ToString();

            if (PackageListItem == null || string.IsNullOrEmpty(PackageListItem.OwnerEmail))
                return;

            var senderEmail = PackageListItem.OwnerEmail;
            var senderName = PackageListItem.OwnerName;

            System.Windows.MessageBox.Show("not implemented yet");
        }
        #endregion

        // <param name="cmd">Name of command.</param>
        private async void RunCommand(string cmd)
        {
            switch (cmd)
            {
                case "close":
                case "toggleview":
                case "prev":
                case "next":
                    this.Effect = null;
                    ShowLoader(false);
                    AccountHomePage.RunCommand(cmd);
                    return;

                case "alert":
                case "forward":
                case "replyall":
                case "reply":
                    this.Effect = null;
                    ShowLoader(false);
                    Buttons.Visibility = Headers.Visibility = Visibility.Visible;
                    

                    // The message is re-parsed from disk for the compose command rather than taken
                    // from mimeMessage.
                    var m = await EmailFileHelper.LoadMimeMessageAsync(PackageListItem.EmailMessageFilePath); ;
                    
                    EmailMasterPage.MasterPage.MailCommand(cmd, m);
                    return;

                case "options":
                    this.Effect = null;
                    Buttons.Visibility = Headers.Visibility = Visibility.Visible;
                    ShowLoader(false);
                    infoTab.IsSelected = true;
                    return;

                case "closesender":
                    this.Effect = null;
                    ShowLoader(false);
                    Buttons.Visibility = Headers.Visibility = Visibility.Visible;
                    SenderOptions.Visibility = Visibility.Collapsed;
                    return;

                case "sender":
                    this.Effect = null;
                    ShowLoader(false);
                    Buttons.Visibility = Headers.Visibility = Visibility.Visible;
                    infoTab.IsSelected = true;
                    return;
            }

            // Reached only for names not handled above. RunCommand is async void, so this
            // exception surfaces on the dispatcher rather than to the caller.
            if (cmd == null)
                throw new Exception("null command");

            // Any other command is handled by the account home page
            AccountHomePage.RunCommand(cmd);
        }

        #endregion

        //======================================

        #region Mode Changing

        /// <summary>
        /// Called when navigation completes - just track the state, don't do any heavy work here
        /// </summary>
        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Ignore navigation events after disposal
            if (_isDisposed)
                return;

            EmailMasterPage.LogEvent($"WebView_NavigationCompleted: Success={e.IsSuccess}, waiting={_waitingForNavigationComplete}, status={e.WebErrorStatus}");

            // Check for navigation cancelled (aborted or cancelled because a new navigation started)
            if (e.WebErrorStatus == CoreWebView2WebErrorStatus.ConnectionAborted ||
                e.WebErrorStatus == CoreWebView2WebErrorStatus.OperationCanceled)
            {
                EmailMasterPage.LogEvent("WebView_NavigationCompleted: Navigation cancelled (new navigation started), ignoring");
                return;
            }

            // Only hide loader if we were waiting for this navigation
            if (_waitingForNavigationComplete)
            {
                _waitingForNavigationComplete = false;
                Loader.Visibility = Visibility.Collapsed;
                EnvelopePlaceholder.Visibility = Visibility.Collapsed;

                // On failure the text body is shown instead, so the user still sees content.
                if (e.IsSuccess)
                {
                    // Make sure WebView2 is visible
                    webView.Visibility = Visibility.Visible;
                    EmailMasterPage.LogEvent("WebView_NavigationCompleted: Loader hidden, webView visible");
                }
                else
                {
                    // Navigation failed, show text content instead
                    EmailMasterPage.LogEvent($"WebView_NavigationCompleted: Navigation FAILED - {e.WebErrorStatus}, falling back to text");
                    LoadTextMessage();
                    textTab.IsSelected = true;
                }
            }
            else
            {
                // Track if navigation failed for debugging
                if (!e.IsSuccess)
                {
                    EmailMasterPage.LogEvent($"WebView_NavigationCompleted: Navigation FAILED (not waiting) - {e.WebErrorStatus}");
                }
            }
        }

        /// <summary>
        /// Handles mode changes, adjusting header sizes and the view toggle button.
        /// </summary>
        internal void SetMode(EmailAccountHomePage.Mode mode)
        {
            EmailMasterPage.LogEvent("MessageViewerPage::SetMode " + mode.ToString());

            // blur the message until the page finishes changing mode
            this.Effect = new BlurEffect();

            Buttons.Visibility = Headers.Visibility = Visibility.Visible;

            // ALWAYS clear blur after mode change to prevent stale blur effects at startup
            this.Effect = null;

            // Pane mode shows the full-screen glyph with smaller text; Full mode shows the pane
            // glyph and larger headings.
            if (mode != EmailAccountHomePage.Mode.Full)
            {
                FullScreenPath.Visibility = Visibility.Visible;   // full screen button
                PanePath.Visibility = Visibility.Collapsed;
                txtSubject.FontSize = 24;
                txtOwnerName.FontSize = 18;
            }
            else
            {
                FullScreenPath.Visibility = Visibility.Collapsed;
                PanePath.Visibility = Visibility.Visible;     // "pop-out" button
                txtSubject.FontSize = 34;
                txtOwnerName.FontSize = 24;
            }
        }
        #endregion

        #region Popup Actions
        private void AlertButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SenderOptionsClick(object sender, RoutedEventArgs e)
        {
            RunCommand("closesender");
        }

        private void ViewSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion

        private void TabButton_Clicked(object sender, RoutedEventArgs e)
        {
        }

        private void MenuDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ShowOptionsMenu_Click(object sender, RoutedEventArgs e)
        {
        }

        #region File Attachments

        /// <summary>
        /// Reads MIME attachments from the loaded MimeMessage and populates the attachments bar.
        /// Shows the attachments bar only if attachments are found.
        /// </summary>
        private void PopulateAttachments()
        {
            AttachmentsPanel.Children.Clear();

            if (mimeMessage == null)
            {
                AttachmentsBar.Visibility = Visibility.Collapsed;
                return;
            }

            // Count includes every attachment entity, but only MimePart entries get a chip below,
            // so the label can exceed the number of chips.
            var attachments = mimeMessage.Attachments?.ToList();
            if (attachments == null || attachments.Count == 0)
            {
                AttachmentsBar.Visibility = Visibility.Collapsed;
                return;
            }

            foreach (var attachment in attachments)
            {
                if (!(attachment is MimePart mimePart)) continue;

                string fileName = mimePart.FileName ?? "attachment";
                string mimeType = mimePart.ContentType?.MimeType ?? "application/octet-stream";

                // Calculate file size
                long fileSize = 0;
                try
                {
                    // The whole attachment is decoded into memory just to measure its size. A
                    // decoding failure leaves the size at 0.
                    using (var ms = new System.IO.MemoryStream())
                    {
                        mimePart.Content?.DecodeTo(ms);
                        fileSize = ms.Length;
                    }
                }
                catch { /* can't determine size, show 0 */ }

                string fileSizeStr;
                // Integer division below 1 MB: 1536 bytes shows "1 KB". From 1 MB one decimal is
                // kept: 1572864 bytes shows "1.5 MB".
                if (fileSize < 1024)
                    fileSizeStr = $"{fileSize} B";
                else if (fileSize < 1024 * 1024)
                    fileSizeStr = $"{fileSize / 1024} KB";
                else
                    fileSizeStr = $"{fileSize / (1024.0 * 1024.0):F1} MB";

                // Create paperclip icon
                var paperclip = new System.Windows.Shapes.Path
                {
                    Data = Geometry.Parse("M16.5,6 L16.5,17.5 C16.5,20.54 14.04,23 11,23 C7.96,23 5.5,20.54 5.5,17.5 L5.5,5 C5.5,3.07 7.07,1.5 9,1.5 C10.93,1.5 12.5,3.07 12.5,5 L12.5,15.5 C12.5,16.33 11.83,17 11,17 C10.17,17 9.5,16.33 9.5,15.5 L9.5,6 L8,6 L8,15.5 C8,17.16 9.34,18.5 11,18.5 C12.66,18.5 14,17.16 14,15.5 L14,5 C14,2.24 11.76,0 9,0 C6.24,0 4,2.24 4,5 L4,17.5 C4,21.37 7.13,24.5 11,24.5 C14.87,24.5 18,21.37 18,17.5 L18,6 Z"),
                    Stretch = Stretch.Uniform,
                    Fill = (Brush)FindResource("TextForeground"),
                    Width = 12,
                    Height = 12,
                    Margin = new Thickness(0, 0, 6, 0),
                    Opacity = 0.7
                };

                var nameBlock = new TextBlock
                {
                    Text = $"{fileName}  ({fileSizeStr})",
                    FontSize = 14,
                    Foreground = (Brush)FindResource("TextForeground"),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    MaxWidth = 300
                };

                var contentPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal
                };
                contentPanel.Children.Add(paperclip);
                contentPanel.Children.Add(nameBlock);

                // Tinted, rounded-top border — matching the top tab design
                var border = new System.Windows.Controls.Border
                {
                    CornerRadius = new CornerRadius(6, 6, 0, 0),
                    Background = new SolidColorBrush(Color.FromArgb(85, 96, 144, 208)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(102, 128, 176, 224)),
                    BorderThickness = new Thickness(1, 1, 1, 0),
                    Padding = new Thickness(12, 6, 12, 6),
                    Margin = new Thickness(0, 0, 4, 0),
                    Cursor = Cursors.Hand,
                    Child = contentPanel,
                    Tag = mimePart,
                    ToolTip = $"{fileName}\n{mimeType}\n{fileSizeStr}"
                };

                // The part is kept in Tag so the click handler can decode it without looking it up
                // again.
                border.MouseLeftButtonUp += AttachmentBorder_Click;

                // Hover: slightly stronger background
                border.MouseEnter += (s, ev) =>
                {
                    ((Border)s).Background = new SolidColorBrush(Color.FromArgb(119, 112, 160, 224));
                };
                border.MouseLeave += (s, ev) =>
                {
                    ((Border)s).Background = new SolidColorBrush(Color.FromArgb(85, 96, 144, 208));
                };

                AttachmentsPanel.Children.Add(border);
            }

            // Label grammar: exactly one attachment reads "1 Attachment", any other count uses the
            // plural.
            AttachmentsLabel.Text = attachments.Count == 1 ? "1 Attachment" : $"{attachments.Count} Attachments";
            AttachmentsBar.Visibility = Visibility.Visible;

            EmailMasterPage.LogEvent($"PopulateAttachments: Found {attachments.Count} attachment(s)");
        }

        /// <summary>
        /// Handles click on an attachment chip - saves to temp and launches with default app.
        /// </summary>
        private void AttachmentBorder_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.Tag is MimePart mimePart)
            {
                OpenAttachment(mimePart);
            }
        }

        /// <summary>
        /// Saves a MIME attachment to a temp folder and opens it with the default application.
        /// </summary>
        private void OpenAttachment(MimePart mimePart)
        {
            try
            {
                // Keep only the file name part so the file always lands in the temp folder
                string fileName = System.IO.Path.GetFileName(mimePart.FileName ?? "attachment");

                // Create a temp folder for attachments
                string tempFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MitarenAttachments");
                System.IO.Directory.CreateDirectory(tempFolder);

                // Build unique file path
                string filePath = System.IO.Path.Combine(tempFolder, fileName);

                // Handle duplicate filenames — append (1), (2), etc.
                string baseName = System.IO.Path.GetFileNameWithoutExtension(fileName);
                string extension = System.IO.Path.GetExtension(fileName);
                int counter = 1;
                // Existing files are never overwritten: if "report.pdf" exists, it tries "report
                // (1).pdf", then "report (2).pdf", and so on.
                while (System.IO.File.Exists(filePath))
                {
                    filePath = System.IO.Path.Combine(tempFolder, $"{baseName} ({counter}){extension}");
                    counter++;
                }

                // Program and shortcut types can run code, so the user confirms before they open
                string[] runnableTypes = { ".exe", ".com", ".bat", ".cmd", ".scr", ".pif", ".msi", ".msp", ".vbs", ".vbe", ".js", ".jse", ".wsf", ".wsh", ".ps1", ".lnk", ".url", ".hta", ".cpl", ".jar", ".reg", ".scf", ".msc", ".dll", ".chm", ".inf", ".application", ".appref-ms", ".settingcontent-ms" };
                string checkedExtension = System.IO.Path.GetExtension(fileName.TrimEnd('.', ' '));
                if (runnableTypes.Contains(checkedExtension, StringComparer.OrdinalIgnoreCase) &&
                    System.Windows.MessageBox.Show(
                        "This attachment is a program or shortcut that can run on this computer:\n" + fileName + "\n\nOpen it anyway?",
                        "Open Attachment",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    return;
                }

                // Save the attachment
                using (var fileStream = System.IO.File.Create(filePath))
                {
                    // Decodes the transfer encoding so the saved file holds the original bytes.
                    mimePart.Content.DecodeTo(fileStream);
                }

                // Open with default application
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });

                EmailMasterPage.LogEvent($"OpenAttachment: Opened '{fileName}' from '{filePath}'");
            }
            catch (Exception ex)
            {
                EmailMasterPage.LogEvent($"OpenAttachment: Error - {ex.Message}");
                System.Windows.MessageBox.Show(
                    "Could not open attachment:\n" + ex.Message,
                    "Attachment Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        #endregion
    }
}
