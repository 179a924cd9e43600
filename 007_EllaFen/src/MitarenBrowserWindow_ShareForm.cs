/*
 * Runs the in-window share form for the current browser tab: it reads the page's title,
 * description, URL and image from the live page by script, falls back to the stored WebPageData
 * values, and fills the form fields. ShowShareForm swaps the normal share controls for the form
 * and then starts background work: it reads the page text for the AI button, writes PDF and HTML
 * copies to temp files, and builds the link picker. RefreshShareFormData repeats the metadata read
 * only while the form is visible and the page URL differs from _shareFormCurrentUrl, a field that
 * both methods set. The confirm, AI and test-link buttons report outward through OnOverlayEvent.
 * Streamed AI text comes back through AppendAIChunkToShareForm and ShareFormAIDone.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EllaFen
{
    public partial class MitarenBrowserWindow
    {
        public event ResultSelectedHandler ResultSelected;

        /// <summary>
        /// Marks each tab entry whose BrowserPage equals the current page as selected and clears
        /// the flag on the others. It then refreshes bindings, the badge and the tab collection. If
        /// more than one entry matches, the list's SelectedItem ends on the last match.
        /// </summary>
        public void UpdateTabsList()
        {
            foreach (object item in TabsList.Items)
            {
                if (item is WebPageData data)
                {
                    data.IsSelected = data.BrowserPage == CurrentBrowserPage;
                    if (data.IsSelected)
                        TabsList.SelectedItem = data;
                }
                else
                {
                    // Items of any other type are only logged and are left in the list untouched,
                    // so a stray entry does not stop the loop.
                    MitarenBrowserLog.LogEntry("Non-WebPageData item found in TabsList: " + (item?.GetType().Name ?? "null") + ", Value: " + (item?.ToString() ?? "null"));
                }
            }

            // These run after every IsSelected flag has been updated, so property refreshes and
            // the rebuilt data context see the new selection.
            Pages.UpdateAllProperties();
            SetDataContext();
            UpdateSearchTabCountBadge();
            SyncTabCollection();

            // The panel is only resized while it is shown; a collapsed tabs panel keeps its size
            // until it is opened again.
            if (TabsPanel.Visibility == Visibility.Visible)
                GrowPanel(TabsPanel);
        }

        /// <summary>
        /// Passes the page to the preview overlay window and returns that window's result. Returns
        /// null when no overlay window exists.
        /// </summary>
        public Page SetSharePage(Page PackagePage)
        {
            if (PreviewOverlayWindow != null)
                return PreviewOverlayWindow.SetSharePage(PackagePage);
            return null;
        }

        /// <summary>
        /// Handler for the overlay window's own event; it relays everything to OnOverlayEvent so
        /// that overlay and in-window events take the same path.
        /// </summary>
        private void PreviewOverlayWindow_OverlayEvent(string strEvent, object param = null)
        {
            OnOverlayEvent(strEvent, param);
        }

        public void OnOverlayEvent(string strEvent, object param = null)
        {
            // Subscribers get every event first, with the name in its original case, before any
            // local handling below.
            OverlayEvent?.Invoke(strEvent, param);

            // Names are matched after ToLower, so "Post" and "post" both trigger the activity
            // refresh; strEvent must therefore not be null. Names with no case here, such as
            // "shareconfirm" or "shareairequest", reach only the subscribers.
            switch (strEvent.ToLower())
            {
                case "post":
                    RunCommand("refreshactivity", null);
                    break;
                case "closepreview":
                    CloseWindow();
                    break;
            }
        }

        private async void ShowShareForm()
        {
            var browser = CurrentBrowserPage;
            // The browser is captured once, so the rest of this method works on this page even if
            // the current tab changes during the awaits below.
            if (browser == null || browser.IsDisposed)
            {
                MitarenLogger.LogEvent("ShowShareForm: CurrentBrowserPage is null or disposed");
                return;
            }

            // Hide other panels
            AIButton.Visibility = Visibility.Collapsed;
            ShareButtons.Visibility = Visibility.Collapsed;
            btnDefaultBrowser.Visibility = Visibility.Collapsed;
            ShareDataPanel.Visibility = Visibility.Collapsed;
            ShareFormPanel.Visibility = Visibility.Visible;

            // Sync WebPageData.Url from the webView before reading displayed HTML
            var pageData = CurrentPageData;
            if (pageData != null && browser.webView?.Source != null)
            {
                string webViewUrl = browser.webView.Source.AbsoluteUri;
                // When the stored URL belongs to an earlier page, its title, description and
                // thumbnail are cleared so they cannot leak through the fallbacks further down.
                if (!string.IsNullOrEmpty(webViewUrl) && pageData.Url != webViewUrl)
                {
                    // URL changed — clear stale data and use the webView's actual URL
                    pageData.Url = webViewUrl;
                    pageData.Title = null;
                    pageData.Description = null;
                    pageData.ThumbnailUrl = null;
                }
                if (string.IsNullOrEmpty(pageData.Url))
                {
                    pageData.Url = webViewUrl;
                }
                // Capture title from browser if available
                try
                {
                    // Reading DocumentTitle can throw while the core is not ready; any failure
                    // here just keeps the existing Title.
                    string wt = browser.webView.CoreWebView2?.DocumentTitle;
                    if (!string.IsNullOrEmpty(wt))
                        pageData.Title = wt;
                }
                catch { }
            }

            // Read page metadata directly from the live DOM
            string title = "";
            // The values start empty rather than null so the fallback checks below can treat
            // missing and blank results the same way.
            string description = "";
            string url = "";
            string thumbnailUrl = "";

            try
            {
                // The script only runs once CoreWebView2 exists; otherwise every value comes from
                // the WebPageData fallbacks.
                if (browser.webView?.CoreWebView2 != null)
                {
                    url = browser.webView.Source?.AbsoluteUri ?? "";
                    title = browser.webView.CoreWebView2.DocumentTitle ?? "";

                    // Extract meta description and og:image from the live DOM
                    var metaResult = await browser.webView.ExecuteScriptAsync(@"
                        (function() {
                            var r = {};
                            var d = document.querySelector('meta[property=""og:description""]')
                                 || document.querySelector('meta[name=""description""]');
                            var i = document.querySelector('meta[property=""og:image""]');
                            var t = document.querySelector('meta[property=""og:title""]');
                            r.description = d ? d.getAttribute('content') : '';
                            r.image = i ? i.getAttribute('content') : '';
                            r.ogTitle = t ? t.getAttribute('content') : '';
                            if (!r.description) {
                                var p = document.querySelector('article p, main p, .content p, p');
                                if (p) r.description = p.textContent.trim().substring(0, 300);
                            }
                            return JSON.stringify(r);
                        })()
                    ");

                    // ExecuteScriptAsync returns the result JSON-encoded, and "null" is the text
                    // it gives when the script produced no value.
                    if (!string.IsNullOrEmpty(metaResult) && metaResult != "null")
                    {
                        // The script returns a string, so the result is a quoted JSON string. For
                        // example, "{\"description\":\"x\"}" becomes {"description":"x"} after
                        // unescaping and removing the outer quotes.
                        string json = Regex.Unescape(metaResult);
                        if (json.StartsWith("\"") && json.EndsWith("\""))
                            json = json.Substring(1, json.Length - 2);

                        var meta = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                        if (meta != null)
                        {
                            string val;
                            // Only non-empty values replace what is already held, so an empty
                            // og:title keeps the document title.
                            if (meta.TryGetValue("ogTitle", out val) && !string.IsNullOrEmpty(val))
                                title = val;
                            if (meta.TryGetValue("description", out val) && !string.IsNullOrEmpty(val))
                                description = val;
                            if (meta.TryGetValue("image", out val) && !string.IsNullOrEmpty(val))
                                thumbnailUrl = val;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Fallback to WebPageData if DOM read didn't get values
            if (string.IsNullOrEmpty(title))
                title = pageData?.Title ?? pageData?.ShareSubject ?? "";
            if (string.IsNullOrEmpty(description))
                description = pageData?.Description ?? "";
            if (string.IsNullOrEmpty(url))
                url = pageData?.Url ?? "";
            if (string.IsNullOrEmpty(thumbnailUrl))
                thumbnailUrl = pageData?.ThumbnailUrl ?? "";

            // Populate fields
            ShareFormTitle.Text = title;
            ShareFormDescription.Text = description;
            ShareFormUrl.Text = url;
            ShareFormUrlPlaceholder.Visibility = string.IsNullOrEmpty(url) ? Visibility.Visible : Visibility.Collapsed;
            // Recorded so RefreshShareFormData can tell whether the page has moved on since the
            // form was filled.
            _shareFormCurrentUrl = url;

            // For YouTube pages the video's own thumbnail is used instead of the page's meta
            // image.
            string videoId = YoutubeURLParser.GetYoutubeIDFromURL(url);
            if (!string.IsNullOrEmpty(videoId))
            {
                SetYouTubeThumbnail(ShareFormThumbnailImage, videoId);
                // The stored thumbnail is replaced with the YouTube image URL so later code sees
                // the same image the form shows; the refresh path stores the same URL.
                thumbnailUrl = $"https://i.ytimg.com/vi/{videoId}/maxresdefault.jpg";
            }
            else
            {
                try
                {
                    if (!string.IsNullOrEmpty(thumbnailUrl))
                    {
                        if (thumbnailUrl.StartsWith("//"))
                            thumbnailUrl = "https:" + thumbnailUrl;
                        else if (thumbnailUrl.StartsWith("/") && !string.IsNullOrEmpty(url))
                        {
                            var u = new Uri(url);
                            thumbnailUrl = $"{u.Scheme}://{u.Host}{thumbnailUrl}";
                        }
                        ShareFormThumbnailImage.Source = new BitmapImage(new Uri(thumbnailUrl, UriKind.Absolute));
                    }
                    else
                    {
                        ShareFormThumbnailImage.Source = null;
                    }
                }
                catch
                {
                    ShareFormThumbnailImage.Source = null;
                }
            }

            // The resolved URL is written back because the confirm button reads
            // CurrentPageData.ThumbnailUrl, not the image control.
            if (pageData != null)
                pageData.ThumbnailUrl = thumbnailUrl;

            // Reset clipboard-per-page state
            _shareFormPdfPath = null;
            _shareFormHtmlPath = null;
            ShareFormViewPDF.IsEnabled = false;
            ShareFormViewHTML.IsEnabled = false;
            ShareFormImagePickerControl.Hide();
            ShareFormLinkPickerSection.Visibility = Visibility.Collapsed;
            ShareFormLinkPickerPanel.Children.Clear();
            _selectedLinkTile = null;

            // Hide AI spinner initially
            ShareFormAIStatus.Opacity = 0;

            // Read full page text in background for the AI button
            _shareFormPageText = "";
            if (browser != null)
            {
                try
                {
                    // The page text is awaited before file generation and the link picker start,
                    // so both begin only after this read has finished or failed.
                    string res = await browser.GetPageTextAsync();
                    _shareFormPageText = res;
                }
                catch { }

                // Generate clipboard files in background
                _ = GenerateShareFormFilesAsync();
                _ = PopulateShareFormLinkPickerAsync();
            }
        }

        /// <summary>
        /// Writes a PDF and an HTML copy of the current page to a "Mitaren" folder under the temp
        /// path with unique GUID names, so repeated shares never overwrite each other. Each part
        /// fails independently; a PDF failure still lets the HTML copy be written.
        /// </summary>
        private async Task GenerateShareFormFilesAsync()
        {
            try
            {
                // The tab is read again here rather than passed in, so the files describe
                // whichever tab is current when generation starts.
                var browser = CurrentBrowserPage;
                if (browser == null) return;

                string tempDir = Path.Combine(Path.GetTempPath(), "Mitaren");
                // CreateDirectory does nothing if the folder already exists, so repeated shares
                // reuse it.
                Directory.CreateDirectory(tempDir);

                // PDF
                try
                {
                    string pdfPath = Path.Combine(tempDir, $"share_{Guid.NewGuid():N}.pdf");
                    await browser.PrintToPdfAsync(pdfPath);
                    _shareFormPdfPath = pdfPath;
                    // The path is stored whether or not the form is still open, but the button is
                    // only enabled while the form is visible; the next show or refresh disables it
                    // again.
                    if (ShareFormPanel.Visibility == Visibility.Visible)
                        ShareFormViewPDF.IsEnabled = true;
                }
                catch (Exception ex)
                {
                }

                // HTML
                try
                {
                    string html = await browser.GetPageHtmlAsync();
                    if (!string.IsNullOrEmpty(html))
                    {
                        string htmlPath = Path.Combine(tempDir, $"share_{Guid.NewGuid():N}.html");
                        // The file is written on a pool thread so a large page does not block the
                        // UI; the code after the await updates fields and buttons.
                        await Task.Run(() => File.WriteAllText(htmlPath, html));
                        _shareFormHtmlPath = htmlPath;
                        if (ShareFormPanel.Visibility == Visibility.Visible)
                            ShareFormViewHTML.IsEnabled = true;
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Undoes ShowShareForm's panel swap and empties the link picker. Field text and the temp
        /// file paths are kept. It then calls EnsureSharePanelData so the normal share panel is
        /// populated again.
        /// </summary>
        private void HideShareForm()
        {
            ShareFormPanel.Visibility = Visibility.Collapsed;
            ShareFormLinkPickerSection.Visibility = Visibility.Collapsed;
            ShareFormLinkPickerPanel.Children.Clear();
            _selectedLinkTile = null;
            AIButton.Visibility = Visibility.Visible;
            ShareButtons.Visibility = Visibility.Visible;
            btnDefaultBrowser.Visibility = Visibility.Visible;
            ShareDataPanel.Visibility = Visibility.Visible;
            EnsureSharePanelData();
        }

        /// <summary>
        /// Re-reads the displayed page data and populates ShareForm fields fresh
        /// when the form is visible and the page URL has changed.
        /// </summary>
        private async void RefreshShareFormData()
        {
            // Navigation while the form is closed is ignored; the next ShowShareForm reads
            // everything fresh anyway.
            if (ShareFormPanel.Visibility != Visibility.Visible)
                return;

            var browser = CurrentBrowserPage;
            if (browser == null || browser.IsDisposed || browser.webView?.CoreWebView2 == null)
            {
                MitarenLogger.LogEvent($"RefreshShareFormData: skipped — browser={browser != null}, IsDisposed={browser?.IsDisposed}, webView={browser?.webView != null}");
                return;
            }

            string webViewUrl = browser.webView.Source?.AbsoluteUri ?? "";

            // Skip if the URL hasn't changed since last refresh
            if (webViewUrl == _shareFormCurrentUrl)
                return;
            MitarenLogger.LogEvent($"RefreshShareFormData: URL changed from '{_shareFormCurrentUrl}' to '{webViewUrl}'");
            // The new URL is stored before the first await, so a second call for the same URL
            // during the script run returns at the check above.
            _shareFormCurrentUrl = webViewUrl;
            _selectedLinkTile = null;

            string title = browser.webView.CoreWebView2.DocumentTitle ?? "";
            string description = "";
            string url = webViewUrl ?? "";
            string thumbnailUrl = "";

            try
            {
                var metaResult = await browser.webView.ExecuteScriptAsync(@"
                    (function() {
                        var r = {};
                        var d = document.querySelector('meta[property=""og:description""]')
                             || document.querySelector('meta[name=""description""]');
                        var i = document.querySelector('meta[property=""og:image""]');
                        var t = document.querySelector('meta[property=""og:title""]');
                        r.description = d ? d.getAttribute('content') : '';
                        r.image = i ? i.getAttribute('content') : '';
                        r.ogTitle = t ? t.getAttribute('content') : '';
                        if (!r.description) {
                            var p = document.querySelector('article p, main p, .content p, p');
                            if (p) r.description = p.textContent.trim().substring(0, 300);
                        }
                        return JSON.stringify(r);
                    })()
                ");

                // The form may have been closed while the script ran; in that case nothing is
                // written to it.
                if (ShareFormPanel.Visibility != Visibility.Visible)
                    return;

                if (!string.IsNullOrEmpty(metaResult) && metaResult != "null")
                {
                    string json = Regex.Unescape(metaResult);
                    if (json.StartsWith("\"") && json.EndsWith("\""))
                        json = json.Substring(1, json.Length - 2);

                    var meta = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                    if (meta != null)
                    {
                        string val;
                        if (meta.TryGetValue("ogTitle", out val) && !string.IsNullOrEmpty(val))
                            title = val;
                        if (meta.TryGetValue("description", out val) && !string.IsNullOrEmpty(val))
                            description = val;
                        if (meta.TryGetValue("image", out val) && !string.IsNullOrEmpty(val))
                            thumbnailUrl = val;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Checked again because the catch path above also reaches here after the await.
            if (ShareFormPanel.Visibility != Visibility.Visible)
                return;

            // Fallback to WebPageData
            var pageData = CurrentPageData;
            // Unlike ShowShareForm there is no URL fallback here, since url always comes from the
            // webView source.
            if (string.IsNullOrEmpty(title))
                title = pageData?.Title ?? pageData?.ShareSubject ?? "";
            if (string.IsNullOrEmpty(description))
                description = pageData?.Description ?? "";
            if (string.IsNullOrEmpty(thumbnailUrl))
                thumbnailUrl = pageData?.ThumbnailUrl ?? "";

            // Populate fields
            ShareFormTitle.Text = title;
            ShareFormDescription.Text = description;
            ShareFormUrl.Text = url;
            ShareFormUrlPlaceholder.Visibility = string.IsNullOrEmpty(url) ? Visibility.Visible : Visibility.Collapsed;

            // Same YouTube and thumbnail resolution as in ShowShareForm, so both paths store an
            // identical thumbnail URL for the same page.
            string videoId = YoutubeURLParser.GetYoutubeIDFromURL(url);
            if (!string.IsNullOrEmpty(videoId))
            {
                SetYouTubeThumbnail(ShareFormThumbnailImage, videoId);
                thumbnailUrl = $"https://i.ytimg.com/vi/{videoId}/maxresdefault.jpg";
            }
            else
            {
                try
                {
                    if (!string.IsNullOrEmpty(thumbnailUrl))
                    {
                        if (thumbnailUrl.StartsWith("//"))
                            thumbnailUrl = "https:" + thumbnailUrl;
                        else if (thumbnailUrl.StartsWith("/") && !string.IsNullOrEmpty(url))
                        {
                            var u = new Uri(url);
                            thumbnailUrl = $"{u.Scheme}://{u.Host}{thumbnailUrl}";
                        }
                        ShareFormThumbnailImage.Source = new BitmapImage(new Uri(thumbnailUrl, UriKind.Absolute));
                    }
                    else
                    {
                        ShareFormThumbnailImage.Source = null;
                    }
                }
                catch
                {
                    ShareFormThumbnailImage.Source = null;
                }
            }

            if (pageData != null)
                pageData.ThumbnailUrl = thumbnailUrl;

            // Reset link picker for the new URL
            ShareFormLinkPickerSection.Visibility = Visibility.Collapsed;
            ShareFormLinkPickerPanel.Children.Clear();
            _ = PopulateShareFormLinkPickerAsync();

            // Reset clipboard-per-page state and regenerate
            _shareFormPdfPath = null;
            _shareFormHtmlPath = null;
            ShareFormViewPDF.IsEnabled = false;
            ShareFormViewHTML.IsEnabled = false;
            _ = GenerateShareFormFilesAsync();
        }

        private void ShareFormBackButton_Click(object sender, RoutedEventArgs e)
        {
            HideShareForm();
        }

        private void ShareFormConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // The payload is built from the fields before HideShareForm runs. shareLink is fixed
            // to true and the PDF and HTML flags to false, while both file paths are still
            // included. A path is an empty string if its file was not written yet.
            var data = new Dictionary<string, object>
            {
                { "url", ShareFormUrl.Text ?? "" },
                { "title", ShareFormTitle.Text ?? "" },
                { "description", ShareFormDescription.Text ?? "" },
                { "thumbnailUrl", CurrentPageData?.ThumbnailUrl ?? "" },
                { "shareLink", true },
                { "shareAsPDF", false },
                { "shareAsHTML", false },
                { "pdfPath", _shareFormPdfPath ?? "" },
                { "htmlPath", _shareFormHtmlPath ?? "" }
            };

            HideShareForm();
            Pinned = false;
            SharePanel.Visibility = Visibility.Collapsed;
            // "shareconfirm" has no case in OnOverlayEvent, so only subscribers of OverlayEvent
            // act on this payload.
            OnOverlayEvent("shareconfirm", data);
        }

        private void ShareFormAIButton_Click(object sender, RoutedEventArgs e)
        {
            // Page text is capped at 15000 characters; a 20000-character page sends only its first
            // 15000.
            string pageText = _shareFormPageText ?? "";
            if (pageText.Length > 15000)
            {
                pageText = pageText.Substring(0, 15000);
            }

            string title = ShareFormTitle.Text ?? "";
            string url = ShareFormUrl.Text ?? "";

            string query = "Write a concise, engaging 1-2 sentence description for sharing this web page. " +
                           "Title: " + title + "\nURL: " + url + "\n\nPage content:\n" + pageText;

            // Clear form description and show spinner
            ShareFormAIStatus.Opacity = 1;
            ShareFormDescription.Text = "";

            // Each request gets a new GUID id. nativeShareForm marks the request as coming from
            // this form rather than the overlay.
            var sendToAIIntent = new Dictionary<string, object>
            {
                { "action", "sendToAI" },
                { "id", Guid.NewGuid().ToString() },
                { "params", new Dictionary<string, object>{ { "query", query } } },
                { "nativeShareForm", true }
            };

            OnOverlayEvent("shareairequest", sendToAIIntent);
        }

        private void ShareFormTestLink_Click(object sender, RoutedEventArgs e)
        {
            // An empty URL does nothing. Otherwise the form and share panel close and the URL
            // opens in a new browser tab.
            string url = ShareFormUrl.Text;
            if (!string.IsNullOrEmpty(url))
            {
                HideShareForm();
                Pinned = false;
                SharePanel.Visibility = Visibility.Collapsed;
                NewBrowser(url, true);
            }
        }

        private void ShareFormViewPDF_Click(object sender, RoutedEventArgs e)
        {
            // The path is checked on disk as well as in the field, so a temp file deleted since
            // generation is not opened; the shell opens it with the default app for its extension.
            if (!string.IsNullOrEmpty(_shareFormPdfPath) && File.Exists(_shareFormPdfPath))
            {
                try { Process.Start(new ProcessStartInfo(_shareFormPdfPath) { UseShellExecute = true }); }
                catch (Exception ex) { }
            }
        }

        private void ShareFormViewHTML_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_shareFormHtmlPath) && File.Exists(_shareFormHtmlPath))
            {
                try { Process.Start(new ProcessStartInfo(_shareFormHtmlPath) { UseShellExecute = true }); }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Appends AI text directly to ShareFormDescription while the share form is visible.
        /// </summary>
        public void AppendAIChunkToShareForm(string text)
        {
            // Chunks that arrive after the form was closed by back, confirm or test link are
            // dropped.
            if (ShareFormPanel.Visibility != Visibility.Visible) return;
            ShareFormDescription.Text += text;
        }

        /// <summary>
        /// Stops the AI spinner animation.
        /// </summary>
        public void ShareFormAIDone()
        {
            // Only hides the spinner; the streamed description text is left as it is.
            ShareFormAIStatus.Opacity = 0;
        }
        private async void ShareFormChooseImage_Click(object sender, RoutedEventArgs e)
        {
            // A second click while the picker is open closes it instead of scanning the page
            // again.
            if (ShareFormImagePickerControl.IsOpen)
            {
                ShareFormImagePickerControl.Hide();
                return;
            }

            var browser = CurrentBrowserPage;
            if (browser == null || browser.IsDisposed || browser.webView?.CoreWebView2 == null)
                return;

            // Removing the handler before adding it keeps exactly one subscription however often
            // the button is clicked.
            ShareFormImagePickerControl.ImageSelected -= ShareFormImagePickerControl_ImageSelected;
            ShareFormImagePickerControl.ImageSelected += ShareFormImagePickerControl_ImageSelected;

            try
            {
                // Meta images come first, then page images, with duplicates removed by exact
                // source string. Images with a known width or height under 80 pixels are skipped,
                // so a 300x60 banner is dropped. A 0x0 image that has not loaded yet is kept.
                string result = await browser.webView.ExecuteScriptAsync(@"
                    (function() {
                        var imgs = [];
                        var seen = {};
                        // Meta images first (og:image, twitter:image)
                        document.querySelectorAll('meta[property=""og:image""], meta[name=""twitter:image""], meta[name=""twitter:image:src""]').forEach(function(m) {
                            var src = m.getAttribute('content');
                            if (src && !seen[src]) { seen[src] = true; imgs.push(src); }
                        });
                        // All page images, filtered by size
                        document.querySelectorAll('img').forEach(function(img) {
                            var src = img.currentSrc || img.src || img.getAttribute('data-src') || img.getAttribute('data-lazy-src');
                            if (!src || seen[src]) return;
                            var w = img.naturalWidth || img.width;
                            var h = img.naturalHeight || img.height;
                            if ((w > 0 && w < 80) || (h > 0 && h < 80)) return;
                            seen[src] = true;
                            imgs.push(src);
                        });
                        return JSON.stringify(imgs);
                    })()
                ");

                // When the script yields nothing, or the list is empty, the picker simply does not
                // open.
                if (string.IsNullOrEmpty(result) || result == "null") return;

                string json = Regex.Unescape(result);
                if (json.StartsWith("\"") && json.EndsWith("\""))
                    json = json.Substring(1, json.Length - 2);

                var imageUrls = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(json);
                if (imageUrls == null || imageUrls.Count == 0) return;

                string pageUrl = browser.webView.Source?.AbsoluteUri ?? "";
                ShareFormImagePickerControl.Show(imageUrls, pageUrl);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// The chosen URL becomes both the shown image and CurrentPageData.ThumbnailUrl, so confirm
        /// shares it. A URL that is not absolute throws, and the previous image is left as it was.
        /// </summary>
        private void ShareFormImagePickerControl_ImageSelected(string imageUrl)
        {
            try
            {
                ShareFormThumbnailImage.Source = new BitmapImage(new Uri(imageUrl, UriKind.Absolute));

                if (CurrentPageData != null)
                    CurrentPageData.ThumbnailUrl = imageUrl;
            }
            catch (Exception ex) { }
        }

        // ── Share form link picker ──────────────────────────────────

        private async Task PopulateShareFormLinkPickerAsync()
        {
            try
            {
                var pageData = CurrentPageData;
                if (pageData == null) {
                    MitarenLogger.LogEvent("LinkPicker setup: CurrentPageData is null");
                    return;
                }

                // The section is shown with its loading indicator right away, even before the page
                // has any links collected.
                ShareFormLinkPickerSection.Visibility = Visibility.Visible;
                ShareFormLinkPickerLoading.Visibility = Visibility.Visible;
                ShareFormLinkPickerCount.Text = "";

                // Links may not be populated yet — retry briefly
                for (int retry = 0; retry < 8; retry++)
                {
                    if (ShareFormPanel.Visibility != Visibility.Visible)
                        return;
                    if (pageData.PageLinks != null && pageData.PageLinks.Count > 0)
                        break;
                    await Task.Delay(500);
                }

                if (ShareFormPanel.Visibility != Visibility.Visible)
                    return;

                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var links = new List<WebPageData.PageLink>();
                // Content links come before YouTube links. Only http and https URLs with some text
                // or a title are kept, duplicates are removed ignoring case, and the list stops at
                // 30.
                foreach (var link in pageData.GetContentLinks().Concat(pageData.GetYouTubeLinks()))
                {
                    if (string.IsNullOrEmpty(link.Url) || !link.Url.StartsWith("http")) continue;
                    if (string.IsNullOrWhiteSpace(link.Text) && string.IsNullOrWhiteSpace(link.Title)) continue;
                    if (seen.Contains(link.Url)) continue;
                    seen.Add(link.Url);
                    links.Add(link);
                    if (links.Count >= 30) break;
                }

                ShareFormLinkPickerLoading.Visibility = Visibility.Collapsed;

                // With no usable links the whole section is hidden rather than shown empty.
                if (links.Count == 0)
                {
                    ShareFormLinkPickerSection.Visibility = Visibility.Collapsed;
                    return;
                }

                ShareFormLinkPickerCount.Text = $"({links.Count})";

                // Build thumb tiles with icon images + title text
                foreach (var link in links)
                {
                    // Building stops if the form closes part way through; HideShareForm clears any
                    // tiles already added.
                    if (ShareFormPanel.Visibility != Visibility.Visible)
                        return;
                    var tile = CreateLinkTile(link);
                    // A null tile is skipped, so the count shown above can be higher than the
                    // number of tiles.
                    if (tile != null)
                        ShareFormLinkPickerPanel.Children.Add(tile);
                }
            }
            catch (Exception ex)
            {
                // On any failure only the loading indicator is hidden; tiles already added stay in
                // place.
                ShareFormLinkPickerLoading.Visibility = Visibility.Collapsed;
            }
        }
    }
}
