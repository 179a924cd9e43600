using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using Microsoft.Shell;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EllaFen;
using Windows.Services.Store;
using Application = System.Windows.Application;

namespace Calrorio
{
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// This is async void, so callers cannot await it. AppInfo is set only after the store
        /// query finishes.
        /// </summary>
        public static async void InstallUnInstallAppEvent()
        {
            StoreProductResult result = await App.WindowsStoreContext.GetStoreProductForCurrentAppAsync();

            // If no product is returned and there is no extended error, this generic text is kept.
            string Message = "Something went wrong, and the product was not returned.";
            if (result.Product == null)
            {
                if (result.ExtendedError != null)
                {
                    Message = Message + "\nExtendedError: " + result.ExtendedError.Message;
                }
            }
            else
            {
                Message = "The price of this app is: " + result.Product.Price.FormattedBasePrice;
            }
            // AppInfo ends up holding either the formatted price or the error text.
            AppInfo = Message;
        }

        /// <summary>
        /// Builds the handler for commands raised by the browser pages.
        /// </summary>
        private static Action<string, object> CreateBrowserEventHandler()
        {
            // This value is captured by the returned lambda, so one package page is shared across
            // every browser command raised through this handler. "attach", "shareconfirm",
            // "closepreview" and the preview cases all read and replace it.
            ComposePackagePage PackagePage = null;

            return (strEvent, param) =>
            {
                // Event names are compared in lower case, so "BtnMin" and "btnmin" both match.
                switch (strEvent.ToLower())
                {
                    case "btnnormal":
                    case "normal":
                        App.MainAppWindow.Normal();
                        return;
                    case "btnmin":
                    case "min":
                        App.MainAppWindow.Min(false);
                        return;
                    case "btnmax":
                    case "max":
                        App.MainAppWindow.Max();
                        return;
                    case "email":
                        App.ShowEmailPage("email");
                        return;
                    case "ai":
                        App.OpenAIWindowAsync();
                        return;
                    case "cast":
                        App.CastYoutube();
                        return;
                    case "cancel":
                        App.BrowserWindow.SleepAll();
                        App.BrowserWindow.Hide();
                        // Cancel also closes the attachment frame of the shared package page, if
                        // one is remembered.
                        PackagePage?.CloseAttachmentFrame(true);
                        return;
                    case "mic":
                        App.ShowVoiceCommandPopup();
                        return;
                    case "searchmic":
                        App.ShowSearchVoicePopup();
                        return;
                    case "openfileexplorer":
                        App.MainAppWindow.OpenFileExplorer(param as string, null);
                        return;
                    case "clearsearchterms":
                        App.SaveUserSetting("LastSearch", "");
                        return;
                    case "mitarenprotocol":
                        string protocolUri = param as string;
                        // An empty or null URI is ignored. A malformed one throws from the Uri
                        // constructor.
                        if (!string.IsNullOrEmpty(protocolUri))
                        {
                            App.MainAppWindow.HandleUWPUri(new Uri(protocolUri));
                        }
                        return;
                    case "openfile":
                        string filePath = param as string;
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            // The browser window is put to sleep and hidden before the file viewer
                            // is shown.
                            App.BrowserWindow?.SleepAll();
                            App.BrowserWindow?.Hide();
                            App.MainAppWindow.ViewFile(filePath);
                        }
                        return;
                    case "screenshot":
                        App.MainAppWindow.NewPackage("multimedia", null, null, null, null, null, null)?.RunCommand("screenshot", null);
                        return;
                    case "recordscreen":
                        ComposePackagePage screenPage = App.MainAppWindow.NewPackage("multimedia", null, null, null, null, null, null);
                        if (screenPage != null)
                        {
                            screenPage.NavigateToAttachmentPage(new AttachScreenRecordingPage(screenPage, false));
                        }
                        return;
                    case "recordaudio":
                        ComposePackagePage voicePage = App.MainAppWindow.NewPackage("multimedia", null, null, null, null, null, null);
                        if (voicePage != null)
                        {
                            voicePage.NavigateToAttachmentPage(new AttachVoicePage(voicePage));
                        }
                        return;
                    case "openveam":
                        string veamLink = param as string;
                        if (!string.IsNullOrEmpty(veamLink))
                        {
                            try
                            {
                                // Only the "packageid" query value is used. A link that is not an
                                // absolute URI throws and is silently ignored.
                                string packageId = HttpUtility.ParseQueryString(new Uri(veamLink).Query)["packageid"];
                                if (!string.IsNullOrEmpty(packageId))
                                {
                                    App.PlayPackage(packageId);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        return;
                    case "closepreview":
                        // Reuses the shared package page, or creates one if none is remembered
                        // yet.
                        if (PackagePage == null)
                        {
                            PackagePage = App.MainAppWindow.NewPackage("multimedia", null, null, null, null, null, null);
                        }
                        PackagePage.PostStatus += strStatus =>
                        {
                            App.PlaySound("Sending");
                            if (strStatus == "cancel" || strStatus == "submitted")
                            {
                                App.YoutubeSearchWindow.ClearSharePage();
                            }
                        };
                        App.BrowserWindow.SleepAll();
                        App.BrowserWindow.Hide();
                        return;
                    case "sharefrompreview":
                    case "previewended":
                        // The preview cases need the current page's URL, so they stop here with a
                        // message when it is not available.
                        if (App.BrowserWindow.CurrentPageData == null)
                        {
                            MessageWindow.ShowMessageWindow("error: BrowserWindow.CurrentPageData=null");
                            return;
                        }
                        // Answering No leaves the shared package page untouched.
                        if (MessageWindow.ShowMessageWindow("attach youtube video?", "yes or no", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            return;
                        }
                        if (PackagePage == null)
                        {
                            PackagePage = App.MainAppWindow.NewPackage("multimedia", null, null, null, null, null, null);
                        }
                        PackagePage.AttachWebLink(App.BrowserWindow.CurrentPageData.Url, null);
                        // The share page returned here is the overlay that the status handler
                        // later hides and shows.
                        System.Windows.Controls.Page sharePage = App.YoutubeSearchWindow.SetSharePage(PackagePage);
                        PackagePage.PostStatus += ShareStatusHandler(sharePage);
                        return;
                    case "post":
                        App.StatusPage.PostComment(param as RatingsAndCommentsData);
                        return;
                    case "attach":
                        App.BrowserWindow.CurrentBrowserPage?.PauseMedia();
                        ComposePackagePage attachPage = null;
                        if (PackagePage != null && PackagePage.m_SlidingFrameWindow != null)
                        {
                            attachPage = PackagePage;
                            App.LogEvent("Attach: Using current PackagePage (still visible)");
                        }
                        else
                        {
                            OpenWindow selectedWindow = App.MainAppWindow.OpenWindowCombo.SelectedItem as OpenWindow;
                            if (selectedWindow?.SlidingWindow?.PackagePage != null && selectedWindow.SlidingWindow.IsVisible)
                            {
                                attachPage = selectedWindow.SlidingWindow.PackagePage;
                                App.LogEvent("Attach: Found package from selected window");
                            }
                            else
                            {
                                App.LogEvent(string.Format("Attach: Searching through {0} open windows", App.MainAppWindow.OpenWindowCombo.Items.Count));
                                // The search runs from the last combo item to the first and stops
                                // at the first visible window that has a package page.
                                for (int index = App.MainAppWindow.OpenWindowCombo.Items.Count - 1; index >= 0; index--)
                                {
                                    OpenWindow openWindow = App.MainAppWindow.OpenWindowCombo.Items[index] as OpenWindow;
                                    App.LogEvent(string.Format("Attach: Window[{0}] - SlidingWindow={1}, PackagePage={2}, IsVisible={3}",
                                        index,
                                        openWindow?.SlidingWindow != null,
                                        openWindow?.SlidingWindow?.PackagePage != null,
                                        openWindow?.SlidingWindow?.IsVisible));
                                    if (openWindow?.SlidingWindow?.PackagePage != null && openWindow.SlidingWindow.IsVisible)
                                    {
                                        attachPage = openWindow.SlidingWindow.PackagePage;
                                        App.LogEvent(string.Format("Attach: Found package from open windows at index {0}", index));
                                        break;
                                    }
                                }
                                if (attachPage == null)
                                {
                                    App.LogEvent("Attach: No visible package windows found");
                                }
                            }
                        }

                        // The search result replaces the shared page even when nothing was found.
                        // A null here leads to creating a new package.
                        PackagePage = attachPage;
                        App.LogEvent("Attach: PackagePage is " + (PackagePage == null ? "null" : "NOT null"));
                        if (PackagePage == null)
                        {
                            App.LogEvent("Attach: Creating new package");
                            PackagePage = App.MainAppWindow.NewPackage("multimedia", null, null, null, null, App.BrowserWindow.CurrentPageData, null);
                            // When the sliding window closes, the shared page is cleared so the
                            // next "attach" searches again rather than using a closed page.
                            PackagePage.m_SlidingFrameWindow.Closed += (sender, e) =>
                            {
                                App.LogEvent("Attach: Sliding window closed, setting PackagePage to null");
                                PackagePage = null;
                            };
                            // The new package already received the current page data through
                            // NewPackage, so the slide-down attach path below is skipped.
                            return;
                        }

                        App.LogEvent("Attach: Attaching to existing package - " + App.BrowserWindow.CurrentPageData?.Url);
                        // The page data is captured now, so the link attached after the slide-down
                        // animation is the page that was current when "attach" arrived.
                        WebPageData pageDataToAttach = App.BrowserWindow.CurrentPageData;
                        SlidingFrameWindow.SlideDownCompletedHandler handler = null;
                        // The handler removes itself after its first run, so a later slide-down of
                        // the same window does not attach the link a second time.
                        handler = w =>
                        {
                            App.LogEvent("Attach: SlideDown completed, now calling AttachWebLink with pageData.Title=" + pageDataToAttach?.Title);
                            PackagePage.AttachWebLink(null, pageDataToAttach);
                            App.LogEvent("Attach: AttachWebLink complete");
                            PackagePage.m_SlidingFrameWindow.SlideDownCompleted -= handler;
                        };
                        PackagePage.m_SlidingFrameWindow.SlideDownCompleted += handler;
                        App.LogEvent("Attach: Calling SlideDown");
                        PackagePage.m_SlidingFrameWindow.SlideDown(false);
                        return;
                    case "downloadcompleted":
                        App.SocialImportPage?.OnBrowserDownloadCompleted(param as string);
                        // The social import page is always notified. If the import-media page is
                        // open it takes the download, and the import prompt below is skipped.
                        if (App.ImportSocialMediaPage != null)
                        {
                            App.ImportSocialMediaPage.OnBrowserDownloadCompleted(param as string);
                            return;
                        }
                        // The prompt appears only when a channel is pending and the downloaded
                        // file is a recognized export.
                        if (!string.IsNullOrEmpty(App.PendingImportChannelName)
                            && Calrorio.ImportSocialMediaPage.IsRecognizedExport(param as string)
                            && MessageWindow.ShowMessageWindow("A social media export was downloaded.\nImport into channel '" + App.PendingImportChannelName + "'?", "Social Media Import", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            // When no platform is pending, "Facebook" is used.
                            ImportSocialMediaPage importPage = new ImportSocialMediaPage(App.PendingImportPlatform ?? "Facebook", App.PendingImportChannelName, param as string);
                            SlidingFrameWindow importWindow = new SlidingFrameWindow();
                            importWindow.NavigatePage(importPage);
                            importWindow.SlideDown(false);
                        }
                        return;
                    case "compose":
                    case "folders":
                        App.MainAppWindow.RunCommand(strEvent, null);
                        return;
                    case "aipageloaded":
                        string aiConfigScript = BuildAIConfigScript();
                        if (param is MitarenBrowserPage aiBrowserPage)
                        {
                            // Later AI responses go to whichever page loaded most recently,
                            // because this delegate is replaced on every load.
                            App._aiPostMessage = aiBrowserPage.PostWebMessage;
                            aiBrowserPage.ExecuteScriptAsync(aiConfigScript);
                        }
                        else if (param is MitarenBrowserOverlayPage aiOverlayPage)
                        {
                            App._aiPostMessage = aiOverlayPage.PostWebMessage;
                            aiOverlayPage.ExecuteScriptAsync(aiConfigScript);
                        }
                        // A query queued before the AI page existed is delivered once the page is
                        // ready, and then cleared so it is not sent again.
                        if (!string.IsNullOrEmpty(App._pendingAIQuery))
                        {
                            // Backslashes are escaped first so the backslashes added for quotes
                            // and newlines are not doubled again. For example, the text a"b
                            // becomes a\"b and stays valid inside the JSON string literal.
                            string escapedQuery = App._pendingAIQuery.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
                            string queryMessage = "{ \"type\": \"mitaren-query\", \"text\": \"" + escapedQuery + "\" }";
                            App._aiPostMessage?.Invoke(queryMessage);
                            App._pendingAIQuery = null;
                        }
                        return;
                    case "insightspageloaded":
                        // The insights page gets the same config, but only an overlay page is
                        // wired up here, and pending queries are not sent.
                        string insightsConfigScript = BuildAIConfigScript();
                        if (param is MitarenBrowserOverlayPage insightsOverlayPage)
                        {
                            App._aiPostMessage = insightsOverlayPage.PostWebMessage;
                            insightsOverlayPage.ExecuteScriptAsync(insightsConfigScript);
                        }
                        return;
                    case "airequest":
                        if (param is Dictionary<string, object> aiRequest)
                        {
                            App.HandleAIRequestAsync(aiRequest);
                        }
                        return;
                    case "shareconfirm":
                        Dictionary<string, object> shareRequest = param as Dictionary<string, object>;
                        if (shareRequest == null)
                        {
                            return;
                        }
                        try
                        {
                            // A missing key gives an empty string, while a key that is present
                            // with a null value gives null.
                            string shareUrl = shareRequest.ContainsKey("url") ? shareRequest["url"]?.ToString() : "";
                            string shareTitle = shareRequest.ContainsKey("title") ? shareRequest["title"]?.ToString() : "";
                            string shareDescription = shareRequest.ContainsKey("description") ? shareRequest["description"]?.ToString() : "";
                            string shareThumbnail = shareRequest.ContainsKey("thumbnailUrl") ? shareRequest["thumbnailUrl"]?.ToString() : "";

                            // The remembered page is reused only while its sliding window is still
                            // shown. Otherwise a visible window is picked or a new package is
                            // created below.
                            if (PackagePage?.m_SlidingFrameWindow == null || !PackagePage.m_SlidingFrameWindow.IsVisible)
                            {
                                PackagePage = null;
                                OpenWindow currentWindow = App.MainAppWindow.OpenWindowCombo.SelectedItem as OpenWindow;
                                if (currentWindow?.SlidingWindow?.PackagePage != null && currentWindow.SlidingWindow.IsVisible)
                                {
                                    PackagePage = currentWindow.SlidingWindow.PackagePage;
                                }
                                else
                                {
                                    // This uses the same last-to-first search as "attach", taking
                                    // the first visible window with a package page.
                                    for (int windowIndex = App.MainAppWindow.OpenWindowCombo.Items.Count - 1; windowIndex >= 0; windowIndex--)
                                    {
                                        OpenWindow candidate = App.MainAppWindow.OpenWindowCombo.Items[windowIndex] as OpenWindow;
                                        if (candidate?.SlidingWindow?.PackagePage != null && candidate.SlidingWindow.IsVisible)
                                        {
                                            PackagePage = candidate.SlidingWindow.PackagePage;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (PackagePage?.m_SlidingFrameWindow == null)
                            {
                                // If no package page could be created, the share is dropped
                                // without any response.
                                PackagePage = App.MainAppWindow.NewPackage("Multimedia", shareTitle, null, null, null, null, null);
                                if (PackagePage == null)
                                {
                                    return;
                                }
                            }

                            PackagePage.AddWebLinkToPlaylist(shareUrl, shareTitle, shareThumbnail, shareDescription);

                            if (shareRequest.ContainsKey("attachments"))
                            {
                                string attachmentsJson = shareRequest["attachments"]?.ToString();
                                if (!string.IsNullOrEmpty(attachmentsJson))
                                {
                                    // "attachments" arrives as a JSON string of objects with
                                    // string values. Entries without a url are skipped, and each
                                    // entry's title is also used as its description.
                                    List<Dictionary<string, string>> attachments = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(attachmentsJson);
                                    if (attachments != null)
                                    {
                                        foreach (Dictionary<string, string> attachment in attachments)
                                        {
                                            string attachmentUrl = attachment.ContainsKey("url") ? attachment["url"] : "";
                                            string attachmentTitle = attachment.ContainsKey("title") ? attachment["title"] : "";
                                            string attachmentThumbnail = attachment.ContainsKey("thumbnailUrl") ? attachment["thumbnailUrl"] : "";
                                            if (!string.IsNullOrEmpty(attachmentUrl))
                                            {
                                                PackagePage.AddWebLinkToPlaylist(attachmentUrl, attachmentTitle, attachmentThumbnail, attachmentTitle);
                                            }
                                        }
                                    }
                                }
                            }

                            PackagePage.m_SlidingFrameWindow?.SlideDown(false);
                        }
                        catch (Exception)
                        {
                        }
                        return;
                    case "shareairequest":
                        if (param is Dictionary<string, object> shareAIRequest)
                        {
                            App.HandleShareAIRequestAsync(shareAIRequest);
                        }
                        return;
                    default:
                        return;
                }
            };
        }

        /// <summary>
        /// The status handler hides the overlay while the package is processing, restores it on
        /// "preparepackageerror", and clears the share page on "cancel" or "submitted".
        /// </summary>
        private static ComposePackagePage.PostStatusEventHandler ShareStatusHandler(System.Windows.Controls.Page overlayPage)
        {
            return strStatus =>
            {
                App.PlaySound("Sending");
                if (strStatus == "processing")
                {
                    overlayPage.Visibility = Visibility.Collapsed;
                }
                else if (strStatus == "cancel" || strStatus == "submitted")
                {
                    App.YoutubeSearchWindow.ClearSharePage();
                }
                else if (strStatus == "preparepackageerror")
                {
                    overlayPage.Visibility = Visibility.Visible;
                }
            };
        }

        private static string BuildAIConfigScript()
        {
            string provider = AppCredentials.AIProvider;
            // Only the presence of a key for the selected provider is reported to the page. The
            // key value itself is never placed in the script. Any provider other than "openai" is
            // checked against the Anthropic key.
            bool hasKey = !string.IsNullOrEmpty(provider == "openai" ? AppCredentials.OpenAIApiKey : AppCredentials.AnthropicApiKey);
            // The config object is set before the event is dispatched, so listeners on the page
            // can read window.__mitaren when 'mitaren-config' fires.
            return "\r\n                                window.__mitaren = { mode: 'desktop', provider: '" + provider + "', hasKey: " + (hasKey ? "true" : "false") + " };\r\n                                window.dispatchEvent(new CustomEvent('mitaren-config'));\r\n                            ";
        }

#if REPEATED_HANDLE_AI_REQUEST // left out: App.LogsAndBrowserWindow.cs holds the HandleAIRequestAsync the browser events call; this repeat clashed with it
        private static async Task HandleAIRequestAsync(Dictionary<string, object> message)
        {
            try
            {
                // A missing or null id gives a null id in the response.
                string action = message.ContainsKey("action") ? message["action"]?.ToString() : null;
                string requestId = message.ContainsKey("id") ? message["id"]?.ToString() : null;
                object rawParams = message.ContainsKey("params") ? message["params"] : null;

                Dictionary<string, object> param;
                // Params may come from the page as a JObject or already as a dictionary. Anything
                // else is treated as having no params.
                if (rawParams is JObject jsonParams)
                {
                    param = jsonParams.ToObject<Dictionary<string, object>>();
                }
                else if (rawParams is Dictionary<string, object> dictionaryParams)
                {
                    param = dictionaryParams;
                }
                else
                {
                    param = new Dictionary<string, object>();
                }

                // A request without an action is ignored, and no response is posted back to the
                // page.
                if (string.IsNullOrEmpty(action))
                {
                    return;
                }

                // The context bridge is created once and reused for every later AI request.
                if (_aiContextBridge == null)
                {
                    _aiContextBridge = new AIContextBridge();
                }

                if (action == "openSettings")
                {
                    string tab = param.ContainsKey("tab") ? param["tab"]?.ToString() : null;
                    // Settings navigation touches WPF pages, so it runs on the UI thread. The tab
                    // is set before navigation so the page opens on it.
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        if (!string.IsNullOrEmpty(tab))
                        {
                            App.SettingsPage.SetTab(tab);
                        }
                        App.MainAppWindow.FrameNavigate(App.SettingsPage, true);
                    });

                    string settingsResponse = JsonConvert.SerializeObject(new
                    {
                        type = "mitaren-response",
                        id = requestId,
                        result = new { opened = true },
                        error = (string)null
                    });
                    // Responses are posted through the dispatcher because the browser page's
                    // PostWebMessage belongs to the UI thread.
                    Application.Current?.Dispatcher?.BeginInvoke(new Action(() => _aiPostMessage?.Invoke(settingsResponse)));
                    return;
                }

                if (action == "sendToAI")
                {
                    string query = param.ContainsKey("query") ? param["query"]?.ToString() : null;
                    if (string.IsNullOrEmpty(query))
                    {
                        return;
                    }

                    // Each sendToAI builds a new stream handler that replaces the previous one.
                    // Streamed chunks are forwarded to the page on the UI thread.
                    _aiStreamHandler = new AIStreamHandler(_aiContextBridge, json =>
                    {
                        Application.Current?.Dispatcher?.BeginInvoke(new Action(() => _aiPostMessage?.Invoke(json)));
                    });
                    await _aiStreamHandler.HandleAsync(query, requestId);
                    return;
                }

                // InvokeAsync with an async lambda yields a Task<object> wrapped in the dispatcher
                // operation. The first await waits for the lambda to start on the UI thread, and
                // the second waits for the bridge request itself to finish.
                Task<object> requestTask = await Application.Current.Dispatcher.InvokeAsync<Task<object>>(async () => await _aiContextBridge.HandleRequestAsync(action, param));
                object result = await requestTask;
                string response = JsonConvert.SerializeObject(new
                {
                    type = "mitaren-response",
                    id = requestId,
                    result = result,
                    error = (string)null
                });
                Application.Current?.Dispatcher?.BeginInvoke(new Action(() => _aiPostMessage?.Invoke(response)));
            }
            catch (Exception)
            {
            }
        }
#endif
    }
}
