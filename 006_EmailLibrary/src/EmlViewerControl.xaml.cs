/*
 * Shows a saved .eml message inside a WebView2 control. The file is parsed with MimeKit off the UI
 * thread, the subject and sender go into text fields, and the body is rendered as an HTML string.
 * A load request that arrives before WebView2 is ready is parked in _pendingFilePath and replayed
 * by the initialization-completed handler, so LoadEmlFile can be called right after construction.
 * ShowLoading and ShowError switch between the loading and error overlays, and each call clears
 * the error overlay or the loading overlay respectively. The close button only raises
 * CloseRequested, and removing the control is left to the subscriber.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using MimeKit;
using TelmeTo;

namespace EmailLibrary
{
    public partial class EmlViewerControl : UserControl
    {
        /// <summary>
        /// Set only from the initialization result, so it stays false after a failed initialization
        /// and the next LoadEmlFile tries to initialize again.
        /// </summary>
        private bool _webView2Initialized = false;
        /// <summary>
        /// Holds one path at a time: a second request made before initialization finishes
        /// overwrites the first, and only the latest one is displayed.
        /// </summary>
        private string _pendingFilePath = null;

        /// <summary>
        /// Raised with EventArgs.Empty from the close button; the control does not hide or remove
        /// itself.
        /// </summary>
        public event EventHandler CloseRequested;

        public EmlViewerControl()
        {
            InitializeComponent();
            // Subscribed in the constructor, ahead of any LoadEmlFile call, so a deferred load can
            // be picked up when initialization completes.
            webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            _webView2Initialized = e.IsSuccess;
            
            if (e.IsSuccess && !string.IsNullOrEmpty(_pendingFilePath))
            {
                // Called without await, so the handler returns at once; failures still reach the
                // error overlay through the try/catch inside LoadEmlFileInternal.
                LoadEmlFileInternal(_pendingFilePath);
                // Cleared after the load starts so a later completion event does not display the
                // same file again.
                _pendingFilePath = null;
            }
            else if (!e.IsSuccess)
            {
                // InitializationException can be null, hence the null-conditional access.
                ShowError($"WebView2 initialization failed: {e.InitializationException?.Message}");
            }
        }

        /// <summary>
        /// Completes after navigation when WebView2 is ready; otherwise it completes once
        /// initialization has been requested, and the message is shown later by the completion
        /// handler.
        /// </summary>
        public async Task LoadEmlFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                ShowError("No file path provided.");
                return;
            }

            if (!File.Exists(filePath))
            {
                ShowError($"File not found: {filePath}");
                return;
            }

            // Show loading indicator
            ShowLoading(true);

            // Deferred path: the path is stored first because the completion event may fire while
            // InitializeAsync is still being awaited.
            if (!_webView2Initialized)
            {
                _pendingFilePath = filePath;

                bool success = await webView.InitializeAsync();
                if (!success)
                {
                    // The pending path stays stored here, so a later successful initialization
                    // event would still load it.
                    ShowError("Failed to initialize WebView2 (timeout or error)");
                }
                return;
            }

            await LoadEmlFileInternal(filePath);
        }

        /// <summary>
        /// Picks a body in order: HtmlBody, then an HTML text part, then plain text wrapped in a
        /// pre block, then a "no content" page. For example, a message with only a text/plain body
        /// "a &lt; b" becomes &lt;pre&gt;a &amp;lt; b&lt;/pre&gt;.
        /// </summary>
        private async Task LoadEmlFileInternal(string filePath)
        {
            try
            {
                // Parse EML file
                var message = await Task.Run(() => MimeMessage.Load(filePath));

                // Display headers
                txtSubject.Text = message.Subject ?? "(No Subject)";
                txtFrom.Text = message.From?.ToString() ?? "(Unknown Sender)";

                // Try HTML body first, fall back to text
                string htmlContent = null;
                
                if (!string.IsNullOrWhiteSpace(message.HtmlBody))
                {
                    htmlContent = message.HtmlBody;
                }
                else
                {
                    // Look for an HTML text part
                    var textBody = message.GetTextBody(MimeKit.Text.TextFormat.Html);
                    htmlContent = textBody;
                }

                // Create full HTML document if needed
                if (string.IsNullOrWhiteSpace(htmlContent))
                {
                    // Plain-text fallback, reached only when neither HTML source produced
                    // non-blank content.
                    var textBody = message.TextBody ?? message.GetTextBody(MimeKit.Text.TextFormat.Text);
                    var theme = HtmlThemeInfo.Current;
                    
                    if (!string.IsNullOrWhiteSpace(textBody))
                    {
                        // Escape HTML and keep line breaks
                        var escapedText = System.Security.SecurityElement.Escape(textBody);
                        // pre-wrap keeps the message's own line breaks while still wrapping long
                        // lines; the theme supplies the body style.
                        htmlContent = $@"<html><body style='{theme.GetBodyStyle()}'><pre style='font-family: Arial, sans-serif; font-size: 14px; white-space: pre-wrap; padding: 20px;'>{escapedText}</pre></body></html>";
                    }
                    else
                    {
                        htmlContent = $@"<html><body style='{theme.GetBodyStyle()}'><p style='font-size: 16px; padding: 20px;'>This email has no content.</p></body></html>";
                    }
                }

                // Email content is shown as a static document, so scripts stay off
                if (webView.CoreWebView2 != null)
                {
                    // Reapplied before every navigation because the same WebView2 is reused; it is
                    // skipped while CoreWebView2 is still null.
                    webView.CoreWebView2.Settings.IsScriptEnabled = false;
                }

                // Load HTML into WebView2
                webView.NavigateToString(htmlContent);

                // Hide loading indicator
                ShowLoading(false);
            }
            catch (Exception ex)
            {
                // ShowError also collapses the loading overlay, which would otherwise stay visible
                // after a parse or I/O failure.
                ShowError($"Error loading email: {ex.Message}");
            }
        }
        
        private void ShowLoading(bool show)
        {
            // Toggling the loading overlay in either direction also hides any earlier error.
            LoadingOverlay.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            ErrorOverlay.Visibility = Visibility.Collapsed;
        }
        
        private void ShowError(string message)
        {
            LoadingOverlay.Visibility = Visibility.Collapsed;
            ErrorOverlay.Visibility = Visibility.Visible;
            txtError.Text = message;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Fire event to notify parent to close this control
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
