using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Calrorio
{
    public partial class App : System.Windows.Application, Microsoft.Shell.ISingleInstanceApp
    {
        /// <summary>
        /// Uploads exception logs (one .txt per exception under Logs\Exceptions) and
        /// up to ten older session log folders to the log API on a background thread,
        /// deleting uploaded files and any older session folders beyond those ten.
        /// </summary>
        private static void UploadAllLogFilesAndExceptions()
        {
            // Uploading is on unless the installation setting is present and false.
            if (!GetInstallationSettingBool("UploadLogFiles", true))
                return;
            // ...\Logs\Exceptions folder (sibling of the per-session logs folders).

            LogStartupTiming("Upload logs - START");

            UploadLogsThread = new Thread(delegate ()
            {
                // This single client, with its 10-second timeout, is shared by every exception and
                // session upload in this run and is disposed when the thread ends.
                var httpClient = new System.Net.Http.HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(10);

                using (httpClient)
                {
                    try
                    {
                        string sessionTimestamp = !string.IsNullOrEmpty(SessionLogFolder)
                            ? Path.GetFileName(SessionLogFolder)
                            : "logs_" + System.DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss");

                        // --- Exception logs: upload each .txt file to the API ---
                        var excFolder = new DirectoryInfo(GetExceptionsLogPath());
                        int excSent = 0;
                        int excFailed = 0;
                        int consecutiveFailures = 0;
                        // A missing Exceptions folder makes GetFiles throw. The outer catch then
                        // ends the whole upload, including the session step.
                        foreach (FileInfo excFile in excFolder.GetFiles())
                        {
                            // Exception files are grouped on the server under "<session folder
                            // name>/exceptions". The session name is the current log folder's
                            // name, or a "logs_" timestamp when no session folder is set.
                            if (UploadFileToApi(httpClient, excFile.FullName, InstallationID, sessionTimestamp + "/exceptions"))
                            {
                                excFile.Delete();
                                excSent++;
                                consecutiveFailures = 0;
                            }
                            else
                            {
                                excFailed++;
                                // The counter resets on every success. Three failures separated by
                                // successes do not abort; only three in a row do.
                                consecutiveFailures++;
                                // Abort if API is down — don't waste time on remaining files
                                if (consecutiveFailures >= 3)
                                    break;
                            }
                        }
                        // The summary is logged only when at least one exception file was
                        // attempted.
                        if (excSent > 0 || excFailed > 0)
                            LogEvent($"Exception uploads: {excSent} succeeded, {excFailed} failed" +
                                (consecutiveFailures >= 3 ? " (aborted — API unreachable)" : ""));

                        // --- Old session logs: upload sessions beyond the last 10, then delete ---
                        var logFolder = new DirectoryInfo(GetRootSystemInfoStoragePath() + @"\Logs");
                        string strCurrentSession = SessionLogFolder;
                        // The current session folder is excluded so the log being written right
                        // now is never uploaded or deleted. Newest-first ordering makes index 0..9
                        // the ten most recent older sessions.
                        List<DirectoryInfo> listOfFolders = logFolder.GetDirectories()
                            .Where(d => !string.Equals(d.FullName, strCurrentSession, StringComparison.OrdinalIgnoreCase))
                            .OrderByDescending(d => d.CreationTime)
                            .ToList();

                        // Delete everything beyond the 10 most recent (skip current session)
                        for (int i = 10; i < listOfFolders.Count; i++)
                        {
                            // Folders from index 10 on are deleted without being uploaded. A
                            // folder that is locked or in use stays and is retried on the next
                            // start.
                            try { listOfFolders[i].Delete(recursive: true); }
                            catch { /* skip locked folders */ }
                        }

                        // If exception uploads stopped after three straight failures, the service
                        // is treated as unreachable and session folders are not tried at all. They
                        // are kept for a later run.
                        if (consecutiveFailures < 3)
                        {
                            int sessionsAttempted = 0;
                            foreach (DirectoryInfo folder in listOfFolders.Take(10))
                            {
                                try
                                {
                                    // sessionsAttempted actually counts failed sessions: either
                                    // UploadLogFiles returned false or it threw. Successful
                                    // sessions never increment it.
                                    if (!UploadLogFiles(httpClient, folder.FullName, folder.Name + "/logs"))
                                        sessionsAttempted++;
                                }
                                catch (Exception)
                                {
                                    sessionsAttempted++;
                                }

                                // Stop if 2+ sessions failed — API is unreachable
                                if (sessionsAttempted >= 2)
                                    break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // log upload is best-effort
                    }

                    // The DONE marker is logged whether or not the uploads failed, since every
                    // exception is caught above.
                    LogStartupTiming("Upload logs - DONE");
                }

                return;
            });
            // As a background thread it does not keep the process alive at exit, and lowest
            // priority keeps it from competing with startup work.
            UploadLogsThread.IsBackground = true;
            UploadLogsThread.Priority = ThreadPriority.Lowest;
            UploadLogsThread.Start();
        }

        /// <summary>
        /// Uploads all files in a session folder to the Blob API.
        /// Returns false if aborted early, or if nothing was uploaded and the last upload failed.
        /// Stops after 3 consecutive failures.
        /// </summary>
        static bool UploadLogFiles(System.Net.Http.HttpClient httpClient, String strPath, String fileType)
        {
            var dir = new DirectoryInfo(strPath);
            int consecutiveFailures = 0;
            bool anyUploaded = false;

            foreach (FileInfo logFile in dir.GetFiles("*", SearchOption.AllDirectories))
            {
                // Zero-length files are deleted without being uploaded and do not touch the
                // failure count.
                if (logFile.Length == 0)
                {
                    logFile.Delete();
                    continue;
                }
                // Only the immediate parent folder name is kept. A file at session\a\b\x.log is
                // sent under "<fileType>/b", not "<fileType>/a/b". Files directly in the session
                // folder use fileType unchanged.
                string subFolder = logFile.DirectoryName == dir.FullName ? fileType : fileType + "/" + logFile.Directory.Name;
                if (UploadFileToApi(httpClient, logFile.FullName, InstallationID, subFolder))
                {
                    logFile.Delete();
                    anyUploaded = true;
                    consecutiveFailures = 0;
                }
                else
                {
                    consecutiveFailures++;
                    if (consecutiveFailures >= 3)
                        return false; // abort entire upload attempt
                }
            }

            // Delete the session folder once it holds no files
            try
            {
                // Refresh is needed because DirectoryInfo caches state. The folder is removed only
                // when no files remain anywhere under it, so a folder with any failed upload
                // survives for the next run.
                dir.Refresh();
                if (dir.GetFiles("*", SearchOption.AllDirectories).Length == 0)
                    dir.Delete(true);
            }
            catch { }

            // Returns true when at least one file went up, or when no upload failed. An empty
            // folder or one holding only zero-length files therefore counts as success. With two
            // failures and no successes the result is false, because the failure counter is still
            // 2.
            return anyUploaded || consecutiveFailures == 0;
        }

        static bool UploadFileToApi(System.Net.Http.HttpClient httpClient, string filePath, string installationId, string fileType)
        {
            try
            {
                FileInfo file = new FileInfo(filePath);
                // A file that has vanished since enumeration reports failure, so it counts toward
                // the three-in-a-row abort.
                if (!file.Exists) return false;

                using (var multipartFormContent = new System.Net.Http.MultipartFormDataContent())
                {
                    // The server receives the installation id and the folder path as plain form
                    // fields next to the file part.
                    multipartFormContent.Add(new System.Net.Http.StringContent(installationId), "installationId");
                    multipartFormContent.Add(new System.Net.Http.StringContent(fileType), "fileType");

                    var fileStreamContent = new System.Net.Http.ByteArrayContent(File.ReadAllBytes(filePath));
                    // Curly braces are stripped from the uploaded name only; the local file is
                    // unchanged. For example, "{ab12}.txt" is sent as "ab12.txt".
                    string fileName = file.Name.Replace("{", "").Replace("}", "");
                    multipartFormContent.Add(fileStreamContent, "file", fileName);

                    string uploadUrl = DefaultAIApiUrl.TrimEnd('/') + "/Logs/upload";
                    // The call blocks on .Result, which is acceptable only because every caller in
                    // this file runs on a background thread. On that thread the 10-second client
                    // timeout surfaces as an exception, and the catch turns it into false.
                    var response = httpClient.PostAsync(uploadUrl, multipartFormContent).Result;
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        static void UploadAllLogFilesAndExceptionsAsync()
        {
            // Only the first call in the process starts an upload; every later call returns at
            // once.
            if (bLogFilesUploaded) return;
            bLogFilesUploaded = true;
            // This outer thread only launches UploadAllLogFilesAndExceptions, which starts its own
            // worker thread.
            Thread workThread = new Thread(new ThreadStart(delegate ()
            {
                UploadAllLogFilesAndExceptions();
                return;
            }));
            workThread.IsBackground = true;
            workThread.Start();
        }

        public static void StartMemoryMonitor()
        {
            // Repeated calls are ignored while a timer exists, so the peak and tick count are
            // reset only once.
            if (_memoryTimer != null) return;
            _peakWorkingSet = 0;
            _memTickCount = 0;
            _memoryTimer = new System.Windows.Threading.DispatcherTimer();
            _memoryTimer.Interval = TimeSpan.FromSeconds(30);
            _memoryTimer.Tick += (s, e) => LogMemoryUsage();
            _memoryTimer.Start();
            // The first reading is taken at once, so the tenth reading, which is the first
            // compacting one, happens about 270 s after start rather than 300 s.
            LogMemoryUsage(); // immediate first reading
        }

        private static void LogMemoryUsage()
        {
            try
            {
                _memTickCount++;

                // Every 10th tick (~5 min), force LOH compaction + GC to track real live bytes
                string compactInfo = "";
                // With a 30-second interval, every 10th reading falls about every 5 minutes. Only
                // these readings pay for a forced full collection.
                if (_memTickCount % 10 == 0)
                {
                    // CompactOnce applies only to the next blocking full collection, which
                    // GetTotalMemory(true) triggers just below. The setting then reverts to
                    // Default by itself.
                    System.Runtime.GCSettings.LargeObjectHeapCompactionMode =
                        System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                    long liveAfter = GC.GetTotalMemory(true);
                    // Dividing by 1048576 converts bytes to whole MiB with truncation. For
                    // example, 1,572,864 bytes is logged as 1MB.
                    compactInfo = $", Live={liveAfter / 1048576}MB(compacted)";
                }

                var proc = System.Diagnostics.Process.GetCurrentProcess();
                long wsBytes = proc.WorkingSet64;
                long privBytes = proc.PrivateMemorySize64;
                // This reading does not force a collection, so it can include garbage not yet
                // collected. Compare it with the compacted Live figure.
                long gcBytes = GC.GetTotalMemory(forceFullCollection: false);

                if (wsBytes > _peakWorkingSet)
                    _peakWorkingSet = wsBytes;
                // The peak tracks the working set only and lasts for the life of the process.
                string peakInfo = _peakWorkingSet > 0
                    ? $", peak={_peakWorkingSet / 1048576}MB" : "";

                int threadCount = proc.Threads.Count;

                LogEvent($"[MEM] WS={wsBytes / 1048576}MB, Private={privBytes / 1048576}MB, GC={gcBytes / 1048576}MB{peakInfo}, Gen0={GC.CollectionCount(0)}, Gen1={GC.CollectionCount(1)}, Gen2={GC.CollectionCount(2)}, Threads={threadCount}{compactInfo}");
            }
            catch { }
        }

        public static string LogEntry(String strLogName, String strEntry)
        {
            bool bOutputToDebugOnly = false;
            string strLogFileName = null;

            lock (LogEntryLock)
            {
                try
                {
                    // If Settings is still null, the first-entry flag stays set. A later call will
                    // try again and still start the upload once.
                    if (bFirstLogEntry)
                    {
                        if (Settings == null) return "Settings is null when calling LogEntry";
                        bFirstLogEntry = false;
                        // Despite its name, this flag only marks that the upload must be started
                        // after the lock is released.
                        bOutputToDebugOnly = true; // first entry starts the log upload
                    }
                    if (ShouldLogToFile)
                    {
                        string strLogFile = GetLogPath() + @"\" + strLogName + ".log";
                        // "hh" is a 12-hour clock with no AM/PM marker. For example, 1:05 PM and
                        // 1:05 AM both appear as 01:05.
                        strEntry = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToString("hh:mm:ss:fff") + " - " + strEntry;
                        TelmeTo.SSLogFile.WriteLogFileEntry(strLogFile, strEntry);
                        strLogFileName = strLogFile;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while writing returns null, while success returns the log file
                    // path. When file logging is off the result is also null.
                    return null;
                }
            }

            // Fire upload AFTER releasing lock — fire-and-forget, cannot block or re-enter LogEntry
            if (bOutputToDebugOnly)
                UploadAllLogFilesAndExceptionsAsync();

            // This is null when ShouldLogToFile is false.
            return strLogFileName; // Return the log file path for exception logging
        }

        public static void WriteStringToFile(string str2Write, string strFile)
        {
            // The append flag is false, so an existing file is overwritten, and WriteLine adds a
            // trailing line break.
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(strFile, false))
            {
                file.WriteLine(str2Write);
            }
            var bExist = System.IO.File.Exists(strFile);
        }

        public static String LoadFileIntoString(String strFileName)
        {
            if (!System.IO.File.Exists(strFileName))
            {
                // A missing file gives an empty string rather than an exception.
                return "";
            }
            string strData = "";
            using (StreamReader reader = new StreamReader(strFileName))
            {
                strData = reader.ReadToEnd();
            }
            // Leading and trailing whitespace is removed, including the line break that
            // WriteStringToFile adds.
            return strData.Trim();
        }

        public static void UpdateLogonStatus(String strStatus)
        {
            // The status is lowercased before both the "endpoint" check and display, so the text
            // on screen is always lowercase.
            strStatus = strStatus.ToLower();

            if (strStatus.Contains("endpoint"))
            {
                SetConnectionError("Endpoint error: " + strStatus);
            }

            Action iopower = delegate ()
            {
                Console.WriteLine("UpdateLogonStatus: " + strStatus);
                LogonPage.txtStatus.Text = strStatus;
                LogonListPage.txtStatus.Text = strStatus;
                if (FacebookPage != null)
                    FacebookPage.txtStatus.Text = strStatus;
                // Logon fields are re-enabled on every status update, whatever the status says.
                LogonPage.txtEmailAddress.IsEnabled = LogonPage.txtPassword.IsEnabled = true;
                LogonListPage.txtEmailAddress.IsEnabled = LogonListPage.txtPassword.IsEnabled = true;
                LogonListPage.UpdateUserList();
            };

            // Controls are touched only through the main window's dispatcher, so this method may
            // be called from any thread. The update runs later, not before the method returns.
            MainAppWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, iopower);
        }

        public static bool ShowChannelsPage()
        {
            try
            {
                if (FoldersPage.InFolderPage != null)
                {
                    FoldersPage.InFolderPage.RunCommand("channels");
                    return true;

                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Calrorio.App.LogException(ex);
                throw ex;
            }
        }

        public static EllaFen.BrowserSettings BrowserSettings { get { return _BrowserSettings; } set { _BrowserSettings = value; } }

        public static EllaFen.MitarenBrowserWindow BrowserWindow { get { return _BrowserWindow; } set { _BrowserWindow = value; } }

        /// <summary>
        /// A "save" event stores the value. A "get" event fills the ref value, with fixed keys
        /// matched case-insensitively and every other key read from user settings.
        /// </summary>
        private static void _BrowserSettings_SettingsEvent(String strEvent, String setting, ref String value)
        {
            if (strEvent == "save")
            {
                Calrorio.App.SaveUserSetting(setting, value);
            }
            if (strEvent == "get")
            {
                switch (setting.ToLower())
                {
                    case "userid":
                        value = CurrentUserID;
                        break;
                    case "rootdir":
                        value = GetAppPath();
                        break;
                    case "userdir":
                        value = Calrorio.App.GetUserRootStoragePath();
                        break;
                    case "openaiapikey":
                        value = AppCredentials.OpenAIApiKey;
                        break;
                    case "anthropicapikey":
                        value = AppCredentials.AnthropicApiKey;
                        break;
                    case "aiapiurl":
                        value = AIApiUrl;
                        break;
                    case "istestwebservice":
                        value = IsTestWebService.ToString();
                        break;
                    case "webbaseurl":
                        value = WebPagesUrl;
                        break;
                    default:
                        value = Calrorio.App.GetUserSetting(setting);
                        break;
                }
            }
        }

        static async System.Threading.Tasks.Task OpenAIWindowAsync()
        {
            try
            {
                if (BrowserWindow == null) return;
                var pageData = BrowserWindow.CurrentPageData;
                string title = pageData?.Title ?? "";
                string url = pageData?.Url ?? "";
                string description = pageData?.Description ?? "";
                string pageText = "";
                var page = BrowserWindow.CurrentBrowserPage;
                if (page != null) pageText = await page.GetPageTextAsync();
                var aiWindow = new AIWindow();
                aiWindow.RunOverWindow(BrowserWindow, title, url, description, pageText);
            }
            catch (Exception)
            {
            }
        }

        public static bool InitMitarenBrowserWindow(Window windowToCover, ComposePackagePage PackagePage = null)
        {
            // An already loaded browser window is reused and only re-shown over the given window.
            // In that case none of the wiring below runs again, and PackagePage from this call is
            // ignored.
            if (BrowserWindow != null && BrowserWindow.IsLoaded)
            {
                BrowserWindow.Reshow(windowToCover);
                return true;
            }
            else
            {
                _BrowserSettings = new EllaFen.BrowserSettings();
                _BrowserSettings.SettingsEvent += _BrowserSettings_SettingsEvent;
                // Wire local web root for loading HTML from disk (outlook.html etc.)
                var webRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "Calrorio.Web"));
                if (Directory.Exists(webRoot))
                    EllaFen.MitarenBrowserWindow.LocalWebRoot = webRoot;

                // Wire token provider for authenticated API calls (drag, download, folder-path)
                EllaFen.MitarenBrowserWindow.ApiBaseUrl = AIApiUrl;
                // These delegates read Token, email and id when they are called, not now, so they
                // follow later logons and logoffs.
                EllaFen.MitarenBrowserWindow.GetMitarenToken = () => Token;
                EllaFen.MitarenBrowserWindow.GetMitarenUserEmail = () => CurrentUserEmail;
                EllaFen.MitarenBrowserWindow.GetMitarenInstallationId = () => InstallationID;
                EllaFen.MitarenBrowserWindow.UnlinkMitarenAccount = () => LogOff(true);

                // Wire MitarenAPI static page root for remaining legacy routing
                var apiWwwRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "MitarenAPI", "wwwroot"));
                if (Directory.Exists(apiWwwRoot))
                {
                    EllaFen.MitarenBrowserWindow.ApiWwwRoot = apiWwwRoot;
                    LogEvent($"ApiWwwRoot set to: {apiWwwRoot}");
                }
                else
                    LogEvent($"ApiWwwRoot directory not found: {apiWwwRoot}");

                // Provide open drafts for the Mitaren "Drafts" menu item — lists each
                // ComposePackagePage open in the main window, not just saved draft files.
                EllaFen.MitarenBrowserWindow.GetOpenDraftsJson = () =>
                {
                    try
                    {
                        var items = new List<object>();
                        // Only open windows that host a package page are listed. A missing title
                        // becomes "Untitled", and any error yields an empty JSON array.
                        foreach (OpenWindow ow in MainAppWindow.OpenWindowCombo.Items)
                        {
                            var page = ow.SlidingWindow?.PackagePage;
                            if (page == null) continue;
                            items.Add(new { id = page.PackageId, title = ow.Title ?? "Untitled" });
                        }
                        return Newtonsoft.Json.JsonConvert.SerializeObject(items);
                    }
                    catch { return "[]"; }
                };

                BrowserWindow = new EllaFen.MitarenBrowserWindow(windowToCover, _BrowserSettings);
                // Wire mitaren AccountSummaryPage into BrowserWindow's mitaren tab
                BrowserWindow.SetSummaryPage(AccountSummaryPage, () =>
                {
                    AccountSummaryPage?.RefreshSummary();
                });
                WindowStateManager.GetManager(BrowserWindow, "BrowserWindow", true);
                BrowserWindow.OverlayEvent += delegate (String strEvent, Object param)
                {
                    // Event names are matched case-insensitively by lowercasing each one.
                    if (strEvent.ToLower() == "biography" || strEvent.ToLower() == "history" || strEvent.ToLower() == "information")
                    {
                        var strURL = param as string;
                        // With a package page, links open in attach mode for that page; otherwise
                        // the page opens normally.
                        if (PackagePage != null)
                        {
                            NavigateURLWithAttach(strURL, PackagePage);
                        }
                        else
                        {
                            MessageWindow.ShowMessageWindow("attach to package - put code here");
                            NavigateURL(strURL, "", true);
                        }
                    }
                    else if (strEvent.ToLower() == "siteguide")
                    {
                        var strURL = param as string;
                        if (PackagePage != null)
                        {
                            NavigateURLWithAttach(strURL, PackagePage);
                        }
                        else
                        {
                            NavigateURL(strURL, "", false);
                        }
                    }
                    else if (strEvent.ToLower() == "search")
                    {
                        Calrorio.App.ShowYoutubeSearchWindow(windowToCover, PackagePage);
                    }
                    else if (strEvent.ToLower() == "startpage")
                    {
                        Calrorio.App.NavigateURL("https://startpage.com");
                    }
                    else if (strEvent.ToLower() == "xekyngmail")
                    {
                        Calrorio.App.ShowEmailPage();
                    }
                    else if (strEvent.ToLower() == "ai-request")
                    {
                        var message = param as System.Collections.Generic.Dictionary<string, object>;
                        if (message != null && message.ContainsKey("action"))
                        {
                            string action = message["action"]?.ToString();

                            if (action == "showTokenPopup")
                            {
                                // Show user-friendly in-browser token popup
                                // Get APIKeys URL from .env (single source of truth)
                                string apiKeysUrl = Environment.GetEnvironmentVariable("APIKEYS_URL")
                                    ?? "https://aiapi.example/APIKeys";
                                string tokenPopupUrl = apiKeysUrl.TrimEnd('/') + "/token-popup.html";

                                // Navigate to local token entry page
                                Calrorio.App.NavigateURL(tokenPopupUrl);
                                LogEvent($"Opened token entry popup: {tokenPopupUrl}");
                            }
                            else
                            {
                                LogEvent(String.Format("WARNING - ai-request message action={0} is not handled", action));
                            }
                        }
                    }
                    else if (strEvent.ToLower() == "ai-shareform-request")
                    {
                        var message = param as System.Collections.Generic.Dictionary<string, object>;
                        // The task is discarded; its own catch swallows every error.
                        _ = HandleShareAIRequestAsync(message);
                    }
                    else if (strEvent.ToLower() == "ai-syncform-request")
                    {
                        var message = param as System.Collections.Generic.Dictionary<string, object>;
                        // Sync AI uses CallAPIStream with sync_prompt.txt as system prompt
#if USES_OTHER_PRODUCT // left out: TelmeTo.SSWindow (sync_prompt.txt) is in no part of this program
                        if (message.ContainsKey("_action"))
                        {
                            // The "create" action, in any letter case, selects SyncPrompt(false);
                            // every other _action value selects SyncPrompt(true). Without
                            // "_action" no system prompt is added.
                            bool isCreateMode = message["_action"]?.ToString().Equals("create", StringComparison.OrdinalIgnoreCase) == true;
                            if (isCreateMode)
                            {
                                message["_systemPrompt"] = TelmeTo.SSWindow.SyncPrompt(false);
                            }
                            else
                            {
                                message["_systemPrompt"] = TelmeTo.SSWindow.SyncPrompt(true);
                            }
                        }
#endif
                        _ = HandleAIRequestAsync(message);
                    }
                    else if (strEvent.ToLower() == "outlook-inbox-ready" ||
                             strEvent.ToLower() == "outlook-mark-read" ||
                             strEvent.ToLower() == "outlook-delete" ||
                             strEvent.ToLower() == "outlook-sent-ready" ||
                             strEvent.ToLower() == "outlook-select-message" ||
                             strEvent.ToLower() == "outlook-move" ||
                             strEvent.ToLower() == "outlook-select-sent-message" ||
                             strEvent.ToLower() == "outlook-change-account" ||
                             strEvent.ToLower() == "outlook-send" ||
                             strEvent.ToLower() == "outlook-send-direct" ||
                             strEvent.ToLower() == "outlook-toggle-flag" ||
                             strEvent.ToLower() == "outlook-download-attachment" ||
                             strEvent.ToLower() == "outlook-download-all-attachments")
                    {
                        // Route Outlook actions to the embedded OutlookPage
                        if (BrowserWindow?.CurrentBrowserPage != null)
                        {
                            // Outlook actions are dropped silently when no browser page is
                            // current.
#if USES_OTHER_PRODUCT // left out: the embedded OutlookPage is in no part of this program
                            _ = BrowserWindow.CurrentBrowserPage.HandleOutlookActionAsync(
                                strEvent.ToLower(), param);
#endif
                        }
                    }
                    else if (strEvent.ToLower() == "open-compose-from-preview")
                    {
                        // Preview "New" card: open compose page only (no recipient popup)
                        ShowEmailPage("compose");
                    }
                    else if (strEvent.ToLower() == "draft-updated")
                    {
                        var message = param as System.Collections.Generic.Dictionary<string, object>;
                        // Refresh recipient cards after tag operations (tagRemove/tagSet)
                        // Pass tag action info to SendDignifiedForm so it behaves like
                        // the popup User Selected window rather than a standard form
                        if (message != null && message.ContainsKey("tagAction"))
                        {
                            // The contact list is reached through dynamic, so a missing member
                            // fails only at run time.
#if USES_OTHER_PRODUCT // left out: the email window's contactListWindow is in no part of this program
                            dynamic contList = MainAppWindow.EmailMasterPage.contactListWindow.contactListPage;
                            contList.mitarenReference = message["tagAction"]?.ToString();
                            contList.mitarenInstructions = message.ContainsKey("tagName") ? message["tagName"]?.ToString() : "";
#endif
                            // Update filterDropdown to match selected tagName
                            string tagName = message.ContainsKey("tagName") ? message["tagName"]?.ToString() : "";
                            // A tagged update first opens the email page filtered by tag name. The
                            // call after this block then runs the default "email" command again.
                            if (!string.IsNullOrEmpty(tagName))
                                ShowEmailPage(tagName);
                        }
                        else
                        {
                            // Filter navigation: clear tag properties for normal filter view
#if USES_OTHER_PRODUCT // left out: the email window's contactListWindow is in no part of this program
                            dynamic contList = MainAppWindow.EmailMasterPage.contactListWindow.contactListPage;
                            contList.mitarenReference = "";
                            contList.mitarenInstructions = "";
#endif
                        }
                        ShowEmailPage();
                    }
                };

                BrowserWindow.OverlayEvent += delegate (String strEvent, Object param)
                {
                    if (strEvent.ToLower() == "anthropic-open-draft")
                    {
                        dynamic json = param as dynamic;
                        string packageId = json?.packageId?.ToString();
                        var openWindows = MainAppWindow.OpenWindowCombo.Items;
                        bool found = false;
                        foreach (OpenWindow ow in openWindows)
                        {
                            var page = ow.SlidingWindow?.PackagePage;
                            // Draft ids are compared as strings. A null packageId matches a page
                            // whose PackageId is also null.
                            if (page?.PackageId == packageId)
                            {
                                MainAppWindow.SwitchToOpenWindow(page);
                                UpdateLogonStatus($"Switched to open draft: {packageId}");
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            // A new draft uses the supplied title, or the package id when there is
                            // none.
                            string title = json?.title?.ToString() ?? packageId;
                            MainAppWindow.NewPackage("email", title, "generic // combined-tag");
                            UpdateLogonStatus($"Opened new draft for package: {packageId}");
                        }
                    }
                    else if (strEvent.ToLower() == "anthropic-open-draft-folder")
                    {
                        string packageId = param as string;
                        var openWindows = MainAppWindow.OpenWindowCombo.Items;
                        bool found = false;
                        foreach (OpenWindow ow in openWindows)
                        {
                            var page = ow.SlidingWindow?.PackagePage;
                            if (page?.PackageId == packageId)
                            {
                                MainAppWindow.SwitchToOpenWindow(page);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            // Open new compose tab in same folder as assistant, then switch to packages list
#if USES_OTHER_PRODUCT // left out: the key-list navigation (UpperKeyListItemBlock, ControlBox.SelectedGroup) is in no part of this program
                            UpperKeyListItemBlock kitemblockPackages = ControlBox.SelectedGroup.currentKItemBlock;
                            // When no "assistants" block exists, no draft is opened, but the
                            // status message below is still shown.
                            UpperKeyListItemBlock kitemblockAssistants = kitemblockPackages.GetRelativeKItemBlock("assistants");
                            if (kitemblockAssistants != null)
                            {
                                string folder = kitemblockAssistants.user1;
                                if (!string.IsNullOrEmpty(folder) && folder.Contains("/"))
                                    folder = folder.Split('/')[0]; // top folder only
                                MainAppWindow.NewPackage("email", null, folder);
                                UpperKeyListItemBlock kitemblockPackages2 = kitemblockAssistants.GetRelativeKItemBlock("packages");
                                if (kitemblockPackages2 != null)
                                    ControlBox.SelectKItem(kitemblockPackages2);
                            }
#endif
                            UpdateLogonStatus($"Opened new draft for package: {packageId}");
                        }
                    }
                    else if (strEvent.ToLower() == "anthropic-open-share")
                    {
                        dynamic json = param as dynamic;
                        string packageId = json?.packageId?.ToString();
                        var openWindows = MainAppWindow.OpenWindowCombo.Items;
                        bool found = false;
                        foreach (OpenWindow ow in openWindows)
                        {
                            var page = ow.SlidingWindow?.PackagePage;
                            if (page?.PackageId == packageId)
                            {
                                MainAppWindow.SwitchToOpenWindow(page);
                                UpdateLogonStatus($"Switched to open video edit page: {packageId}");
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            string title = json?.title?.ToString() ?? packageId;
                            MainAppWindow.NewPackage("multimedia", title, null);
                            UpdateLogonStatus($"Opened new video edit page for package: {packageId}");
                        }
                    }
                    else if (strEvent.ToLower() == "voice")
                    {
                        ShowVoiceCommandPopup();
                    }
                    else if (strEvent.ToLower() == "voice-search")
                    {
                        ShowSearchVoicePopup();
                    }
                };

                // The window's own commands (downloads, files, recording, email, AI, cast, ...) go to the handler in App.BrowserEvents.cs.
                BrowserWindow.OverlayEvent += new EllaFen.OverlayEventHandler(CreateBrowserEventHandler());

                EllaFen.ControlBox.RegisterWindow(BrowserWindow, "BrowserWindow", "Browser", true);

                return true;
            }
        }

        private static async Task HandleAIRequestAsync(Dictionary<string, object> message)
        {
            try
            {
                // This line throws when "action" is present but null; the outer catch then drops
                // the whole request.
                string action = message.ContainsKey("action") ? message["action"].ToString() : "";
                // cmdID is the JSON command name (e.g. "showAskAIRequest") from AIWindow's dropdown selection
                string strcmdID = message.ContainsKey("cmdID") ? message["cmdID"]?.ToString() ?? "" : "";

                string id = message.ContainsKey("id") ? message["id"]?.ToString() : null;
                // A "params" entry that is not a dictionary gives null, and the next line then
                // throws into the outer catch.
                var parameters = message.ContainsKey("params") ? message["params"] as Dictionary<string, object> : new Dictionary<string, object>();
                string prompt = parameters.ContainsKey("query") ? parameters["query"]?.ToString() : null;

                // An empty or missing query ends the request before any page reading or network
                // call.
                if (string.IsNullOrEmpty(prompt)) return;

                // Capture the current page's content + web research as a system prompt for the AI API call
                // (HTML parsing extracts key sections; web search pulls real-time info to avoid stale training data)
                string currentPageContent = null;
                try
                {
                    var page = BrowserWindow?.CurrentBrowserPage;
                    if (page != null)
                    {
                        // Always prefer OVERVIEW.md — built from all source pages
#if USES_OTHER_PRODUCT // left out: OVERVIEW.md pages are in no part of this program
                        var overviewJson = await page.GetOverviewContentAsync();
#else
                        string overviewJson = null;
#endif
                        if (!string.IsNullOrEmpty(overviewJson))
                        {
                            currentPageContent = overviewJson;
                        }
                        else
                        {
                            // Fallback: read only the current page's text
                            currentPageContent = await page.GetPageTextAsync();
                            if (!string.IsNullOrEmpty(currentPageContent))
                            {
                                // Escaping makes the text fit inside a JSON string literal. For
                                // example, a line break becomes the two characters \n and a quote
                                // becomes \".
                                currentPageContent = currentPageContent
                                    .Replace("\\", "\\\\")
                                    .Replace("\"", "\\\"")
                                    .Replace("\n", "\\n")
                                    .Replace("\r", "\\r")
                                    .Replace("\t", "\\t");
                            }
                        }
                    }
                }
                catch { }

                // Web research for AI context using the server's own research logic.
                // GET /Ai/research?message={userMessage}&contextDoc={page context}
                try
                {
                    var httpClient = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                    // Query values are URL-encoded, so page text and the prompt may contain any
                    // characters.
                    string researchUrl = AIApiUrl?.TrimEnd('/') + "/Ai/research?message=" + Uri.EscapeDataString(prompt);
                    if (!string.IsNullOrEmpty(currentPageContent))
                        researchUrl += "&contextDoc=" + Uri.EscapeDataString(currentPageContent);

                    var openAiKey = AppCredentials.OpenAIApiKey ?? "";
                    var anthropicKey = AppCredentials.AnthropicApiKey ?? "";
                    if (!string.IsNullOrEmpty(openAiKey)) researchUrl += "&openAiKey=" + Uri.EscapeDataString(openAiKey);
                    if (!string.IsNullOrEmpty(anthropicKey)) researchUrl += "&anthropicKey=" + Uri.EscapeDataString(anthropicKey);
                    LogEvent($"AI Research request to: {AIApiUrl?.TrimEnd('/') + "/Ai/research?message="}");
                    var researchResponse = await httpClient.GetAsync(researchUrl);
                    if (researchResponse.IsSuccessStatusCode)
                    {
                        var researchJson = await researchResponse.Content.ReadAsStringAsync();
                        dynamic researchData = Newtonsoft.Json.JsonConvert.DeserializeObject(researchJson);
                        string searchContext = researchData?.context?.ToString();
                        if (!string.IsNullOrEmpty(searchContext))
                        {
                            // Research text is escaped the same way and appended after a "---"
                            // separator line, or used alone when there was no page text.
                            string escaped = searchContext
                                .Replace("\\", "\\\\")
                                .Replace("\"", "\\\"")
                                .Replace("\n", "\\n")
                                .Replace("\r", "\\r")
                                .Replace("\t", "\\t");
                            if (!string.IsNullOrEmpty(currentPageContent))
                                currentPageContent += $"\n---\n{escaped}";
                            else
                                currentPageContent = escaped;
                            // Only the first 60 characters of the prompt are logged.
                            LogEvent($"AI Research: web research returned context for: {prompt.Substring(0, Math.Min(prompt.Length, 60))}");
                        }
                    }
                    else
                        LogEvent($"AI Research: Research endpoint returned {researchResponse.StatusCode}");
                }
                catch (Exception ex)
                {
                    // A failed research call is logged and the AI request still goes ahead with
                    // whatever page content was gathered.
                    LogEvent($"AI Research: Web research failed: {ex.Message}");
                }

                // Fire-and-forget to the API. Response arrives later via AI.HandleStreamResult in MitarenBrowserWindow.
                await new AIStreamHandler(_aiContextBridge, (json) =>
                {
                    // Internal-only envelopes are not sent to the web page.
                    try
                    {
                        // Envelopes with serviceID "callAI" and serviceAction "Response" are
                        // internal and are not shown. Anything that is not a JSON object is passed
                        // through to the popup.
                        var probe = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                        if (probe != null && probe.ContainsKey("serviceID")
                            && probe["serviceID"]?.ToString() == "callAI"
                            && probe.ContainsKey("serviceAction")
                            && probe["serviceAction"]?.ToString() == "Response")
                            return;
                    }
                    catch { }
                    BrowserWindow?.ShowPopupAnthropic(json);
                }).HandleAsync(prompt, id, currentPageContent);
                LogEvent($"AI Harness: START HandleAIRequestAsync - harness lock released after fire-and-forget");
            }
            catch (Exception)
            {
            }
        }

        private static async System.Threading.Tasks.Task HandleShareAIRequestAsync(System.Collections.Generic.Dictionary<string, object> message)
        {
            try
            {
                string action = message.ContainsKey("action") ? message["action"]?.ToString() : "";
                string id = message.ContainsKey("id") ? message["id"]?.ToString() : null;
                var parameters = message.ContainsKey("params") ? message["params"] as System.Collections.Generic.Dictionary<string, object> ?? new System.Collections.Generic.Dictionary<string, object>() : new System.Collections.Generic.Dictionary<string, object>();
                string prompt = parameters.ContainsKey("query") ? parameters["query"]?.ToString() : null;

                if (string.IsNullOrEmpty(prompt)) return;

                // Initialize context bridge if not already done
                if (_aiContextBridge == null)
                    _aiContextBridge = new AIContextBridge();

                await new AIStreamHandler(_aiContextBridge, (json) =>
                {
                    // Chunks may arrive off the UI thread, so they are marshalled to the
                    // dispatcher before the share form is touched.
                    System.Windows.Application.Current?.Dispatcher?.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            var probe = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                            if (probe == null)
                            {
                                LogEvent($"WebMessage: deserialization returned null for json: {json?.Substring(0, Math.Min(json?.Length ?? 0, 100))}");
                                return;
                            }

                            string type = probe.ContainsKey("type") ? probe["type"]?.ToString() : null;
                            // Only chunk and done messages are acted on; other types are ignored.
                            if (type == "mitaren-ai-chunk")
                            {
                                string chunk = probe.ContainsKey("text") ? probe["text"]?.ToString() : "";
                                BrowserWindow?.AppendAIChunkToShareForm(chunk);
                            }
                            else if (type == "mitaren-ai-done")
                            {
                                BrowserWindow?.ShareFormAIDone();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }));
                }).HandleAsync(prompt, id);
            }
            catch (Exception)
            {
            }
        }

        static void ShowVoiceCommandPopup()
        {
            LogEntry("commands", "App.ShowVoiceCommandPopup()");

            // Both voice popups share this one field, so only one of either kind can be open at a
            // time.
            if (_voicePopupWindow != null && _voicePopupWindow.IsLoaded)
            {
                _voicePopupWindow.Activate();
                return;
            }

            var popup = new SpeechLibrary.VoiceCommandPopup();

            var popupHost = new System.Windows.Window
            {
                Content = popup,
                Width = 700,
                Height = 100,
                WindowStyle = System.Windows.WindowStyle.None,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                Topmost = true,
                ShowInTaskbar = false,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Owner = BrowserWindow
            };

            popup.Submitted += (text) =>
            {
                if (BrowserWindow != null)
                    BrowserWindow.SetUrlBarText(text, false);
                popupHost.Close();
            };

            popup.Cancelled += () =>
            {
                popupHost.Close();
            };

            // Closing by any path releases the speech control and clears the field, so the next
            // request builds a new popup.
            popupHost.Closed += (s, e) =>
            {
                popup.Dispose();
                _voicePopupWindow = null;
            };

            _voicePopupWindow = popupHost;
            // The window is shown before listening starts, so the control is visible when
            // recognition begins.
            popupHost.Show();
            popup.StartListening();
        }

        static void ShowSearchVoicePopup()
        {
            if (_voicePopupWindow != null && _voicePopupWindow.IsLoaded)
            {
                _voicePopupWindow.Activate();
                return;
            }

            var popup = new SpeechLibrary.VoiceCommandPopup();

            var popupHost = new System.Windows.Window
            {
                Content = popup,
                Width = 700,
                Height = 100,
                WindowStyle = System.Windows.WindowStyle.None,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                Topmost = true,
                ShowInTaskbar = false,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Owner = BrowserWindow
            };

            popup.Submitted += (text) =>
            {
                // Recognized text goes to the search page here, not to the URL bar.
                if (BrowserWindow != null)
                    BrowserWindow.SetSearchPageText(text);
                popupHost.Close();
            };

            popup.Cancelled += () =>
            {
                popupHost.Close();
            };

            popupHost.Closed += (s, e) =>
            {
                popup.Dispose();
                _voicePopupWindow = null;
            };

            _voicePopupWindow = popupHost;
            popupHost.Show();
            popup.StartListening();
        }

        #region NavigateMitaren
        public static EllaFen.YoutubePlayerOverlayWindow PlayYoutubeVideo(string strYoutubeId, PlaylistViewer playlistViewer)
        {
            InitMitarenBrowserWindow(Calrorio.App.MainAppWindow);
            // This ensures the browser window exists before playback.
            return BrowserWindow.PlayYoutubeVideo(strYoutubeId);
        }

        public static void NavigateURL(string strURL, string strTitle = "", bool disableNavigation = false)
        {
            LogEntry("commands", "App.NavigateURL([URL])");
            InitMitarenBrowserWindow(Calrorio.App.MainAppWindow);
            BrowserWindow.Navigate(strURL, disableNavigation);
        }

        public static void NavigateURLWithAttach(string strURL, ComposePackagePage packagePage)
        {
            InitMitarenBrowserWindow(Calrorio.App.MainAppWindow, packagePage);
            BrowserWindow.EnableAttachMode();
            BrowserWindow.Navigate(strURL);
        }

        public static bool ShowYoutubeSearchWindow(Window windowToCover, ComposePackagePage PackagePage = null)
        {
            // Any previous search window is closed, so only one exists at a time.
            if (YoutubeSearchWindow != null)
            {
                YoutubeSearchWindow.Close();
            }

            YoutubeSearchWindow = new EllaFen.YoutubeSearchResultsWindow(windowToCover);
            string cachedSearchesFolder = GetCachedSearchesStoragePath();
            YoutubeSearchWindow.SetCachedSearchesFolder(cachedSearchesFolder);

            YoutubeSearchWindow.OverlayEvent += delegate (String strEvent, Object param)
            {
                switch (strEvent.ToLower())
                {
                    case "cancel":
                        YoutubeSearchWindow.Close();
                        if (PackagePage != null)
                        {
                            PackagePage.CloseAttachmentFrame(true);
                        }
                        break;
                    case "clearsearchterms":
                        SaveUserSetting("LastSearch", "");
                        break;
                    case "go":
                        var strURL = param as string;
                        // The handler proceeds only for a non-empty URL; other parameter types are
                        // ignored.
                        if (strURL != null && !string.IsNullOrEmpty(strURL))
                        {
                            if (PackagePage != null)
                            {
                                NavigateURLWithAttach(strURL, PackagePage);
                            }
                            else
                            {
                                NavigateURL(strURL);
                            }
                            YoutubeSearchWindow.Close();
                        }
                        break;

                    case "closepreview":
                        if (PackagePage == null)
                        {
                            // Without a page, a new multimedia package is created and captured by
                            // this handler for later events.
                            PackagePage = MainAppWindow.NewPackage("multimedia");
                        }
                        Page overlayPage2 = YoutubeSearchWindow.SetSharePage(PackagePage);
                        PackagePage.PostStatus += (strStatus) =>
                        {
                            if (strStatus == "cancel" || strStatus == "submitted")
                            {
                                YoutubeSearchWindow.ClearSharePage();
                            }
                            else if (strStatus == "stillprocessing")
                            {
                                overlayPage2.Visibility = Visibility.Hidden;
                            }
                            else if (strStatus == "sendpagecancel")
                            {
                                overlayPage2.Visibility = Visibility.Visible;
                            }
                        };
                        YoutubeSearchWindow.Close();
                        break;
                    case "cast":
                        var selectedResult = YoutubeSearchWindow.SelectedResult;
                        MainAppWindow.CastYoutube(selectedResult.id, selectedResult.title, selectedResult.LoResThumbnail);
                        break;
                    case "sharefrompreview":
                    case "previewended":
                        // Any answer other than No, including a closed dialog, goes ahead with
                        // attaching.
                        if (MessageBoxResult.No != MessageWindow.ShowMessageWindow($"attach youtube video?", $"yes or no", MessageBoxButton.YesNo))
                        {
                            if (PackagePage == null)
                            {
                                PackagePage = MainAppWindow.NewPackage("multimedia");
                            }
                            if (YoutubeSearchWindow.SelectedResult != null)
                            {
                                PackagePage.AttachYouTubeSearchResult(YoutubeSearchWindow.SelectedResult);
                            }
                            else
                            {
                                MessageWindow.ShowMessageWindow("error: YoutubeSearchWindow.SelectedResult=null");
                            }
                            Page overlayPage = YoutubeSearchWindow.SetSharePage(PackagePage);
                            PackagePage.PostStatus += (strStatus) =>
                            {
                                PlaySound("Sending");
                                switch (strStatus)
                                {
                                    case "processing":
                                        overlayPage.Visibility = Visibility.Hidden;
                                        break;
                                    case "cancel":
                                    case "submitted":
                                        YoutubeSearchWindow.ClearSharePage();
                                        break;
                                    case "preparepackageerror":
                                        overlayPage.Visibility = Visibility.Visible;
                                        break;
                                }
                            };
                        }
                        break;
                    case "sharefromresults":
                        /*2-9-24 force this to create  package window so that porn doesn't play in video viewer.
                         */
                    case "share":
                    case "queue":
                    case "cache":
                    case "downloadnow":
                        if (PackagePage == null)
                        {
                            PackagePage = MainAppWindow.NewPackage("multimedia");
                            // When the created package window closes, the captured page is cleared
                            // so the next share creates a new one.
                            PackagePage.m_SlidingFrameWindow.Closed += (object sender, EventArgs e) =>
                            {
                                PackagePage = null;
                            };
                        }
                        // "sharefromresults" falls through to this case but does not match "share"
                        // here.
                        if (strEvent.ToLower() == "share")
                        {
                            if (YoutubeSearchWindow.SelectedResult != null)
                            {
                                if (MessageBoxResult.Yes == MessageWindow.ShowMessageWindow(CRLF + YoutubeSearchWindow.SelectedResult.title + CRLF + YoutubeSearchWindow.SelectedResult.mediaDescription + CRLF + "\r\nduration:" + YoutubeSearchWindow.SelectedResult.duration + "\r\npublished:" + YoutubeSearchWindow.SelectedResult.published + "\r\nhttp://www.youtube.com?v=" + YoutubeSearchWindow.SelectedResult.id, "attach youtube video?", MessageBoxButton.YesNo))
                                {
                                    PackagePage.AttachYouTubeSearchResult(YoutubeSearchWindow.SelectedResult);
                                }
                                // After the yes/no prompt, closepreview is raised whatever the
                                // answer, so the share page is shown either way.
                                YoutubeSearchWindow.OnOverlayEvent("closepreview", null);
                            }
                        }
                        if (strEvent.ToLower() == "downloadnow" ||
                            strEvent.ToLower() == "queue" ||
                            strEvent.ToLower() == "cache")
                        {
                            //add default values to package page controls.
                            PackagePage.AddEmailRecipient(new Contact(CurrentUser));
                        }
                        break;
                    default:
                        break;
                }
            };

            YoutubeSearchWindow.ShowSearchOptions();
            return true;
        }
        #endregion 

        public static bool ShowUserChannelsPage()
        {
            if (FoldersPage.InFolderPage != null)
            {
                FoldersPage.InFolderPage.RunCommand("userchannels");
                return true;

            }

            if (FoldersPage.ChannelListPage == null)
            {
                MessageWindow.ShowMessageWindow("channel list error...please retry when connection resumes");
                return false;
            }
            MainAppWindow.FrameNavigate(FoldersPage.ChannelListPage, true);
            FoldersPage.ChannelListPage.RunCommand("userchannels");
            // This returns false even on success, to cancel the caller's navigation while the
            // channel list handles the command.
            return false; //cancel navigation, we're working on a child window
        }

        public static bool ShowGamesPage()
        {
            var strURL = "http://html5games.com/";
            MainAppWindow.RunOnlineViewer(strURL, false);
            MainAppWindow.OnlineViewerWindow.TitleBarText = "game pages under contruction";
            MainAppWindow.OnlineViewerWindow.SetColors(Brushes.Tomato, Brushes.White);
            return true;
        }

        static CastDeviceListPage _castDeviceListPage;

        public static bool ShowCastPage()
        {
            // One page, so its device searches run once.
            if (_castDeviceListPage == null)
                _castDeviceListPage = new CastDeviceListPage();
            MainAppWindow.FrameNavigate(_castDeviceListPage, true);
            return true;
        }

        /// <summary>
        /// The mail library's master page, made once, with its host events on the program's own
        /// calls (settings and log of the current user, the new-email notice, compose and commands).
        /// </summary>
        public static void InitEmailMasterPage()
        {
            if (EmailMasterPage != null)
                return;
            EmailMasterPage = new EmailLibrary.EmailMasterPage(GetEmailRootPath(), GetCredentialsPath(null));
            EmailMasterPage.GetSettingRequest += (string setting, ref string value) => value = GetUserSetting(setting, value);
            EmailMasterPage.SaveSettingRequest += (string setting, ref string value) => SaveUserSetting(setting, value);
            EmailMasterPage.LogEventRequest += LogEvent;
            EmailMasterPage.GetCurrentUserEmailRequest += () => CurrentUserEmail;
            EmailMasterPage.PackageUpdated += (account, folder, strEvent, item) =>
            {
                if (strEvent == "New")
                    ShowEmailMessageBalloon(account, folder, strEvent, item);
            };
            EmailMasterPage.MailCommandEvent += (cmd, param) =>
            {
                switch (cmd.ToLower())
                {
                    case "reply":
                    case "replyall":
                    case "forward":
                        var message = param as MimeKit.MimeMessage;
                        MainAppWindow.NewPackage("Multimedia", message?.Subject).ForwardedMessage = message;
                        break;
                    case "compose":
                    case "navigate":
                    case "summary":
                        MainAppWindow.RunCommand(cmd, param);
                        break;
                    case "close":
                        EmailWindow?.Hide();
                        break;
                    default:
                        // alert, restart, oauth_needs_reauth: the program has no call for them.
                        LogEvent("EmailMasterPage: mail command not handled: " + cmd);
                        break;
                }
            };
        }

        public static bool ShowEmailPage(string cmd = "email")
        {
            // The email page cannot open until the master page exists.
            if (EmailMasterPage == null)
            {
                LogEvent($"ShowEmailPage: EmailMasterPage is null, cannot open email window");
                System.Windows.MessageBox.Show("Email system is not initialized. Please wait for the application to fully load.", "Email Not Ready", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }

            if (EmailWindow != null)
            {
                if (EmailWindow.WindowState == System.Windows.WindowState.Minimized)
                    EmailWindow.WindowState = System.Windows.WindowState.Normal;
                EmailWindow.MatchMainWindowBounds();
                EmailWindow.Show();
                EmailWindow.Activate();
                EmailMasterPage.runCommand(cmd);
            }
            else
            {
                EmailWindow = new EmailLibrary.EmailWindow(Calrorio.App.MainAppWindow, EmailMasterPage);
                WindowStateManager.GetManager(EmailWindow, "EmailWindow", true);
                EmailWindow.OverlayEvent += (string strEvent, object param) =>
                {
                    switch (strEvent.ToLower())
                    {
                        case "btnnormal":
                        case "normal":
                            Calrorio.App.MainAppWindow.Normal();
                            break;
                        case "btnmin":
                        case "min":
                            Calrorio.App.MainAppWindow.Min();
                            break;
                        case "btnmax":
                        case "max":
                            Calrorio.App.MainAppWindow.Max();
                            break;
                        case "btnclose":
                            EmailWindow.Hide();
                            break;
                        default:
                            break;
                    }
                };
                // Closing is turned into hiding, so the single EmailWindow instance is kept and
                // reused by later calls.
                EmailWindow.Closing += (s, e) =>
                {
                    e.Cancel = true;
                    EmailWindow.Hide();
                };
                EmailWindow.Show();
                EllaFen.ControlBox.RegisterWindow(EmailWindow, "EmailWindow", "Email");
                // The command runs after the window is shown and registered, in both the new and
                // the reused window case.
                EmailMasterPage.runCommand(cmd);
            }
            return true;
        }

        public static bool ShowFacebookUserPage()
        {
            MainAppWindow.HideAllWindows();
            if (FacebookPage != null && FacebookPage.LoggedOn)
            {
                FacebookUserPage.DisplayUserData();
                MainAppWindow.FrameNavigate(FacebookUserPage, true);
                return true;
            }
            else
            {
                MainAppWindow.LogonFacebook();
            }
            return false;
        }

        public static bool ShowFacebookPage()
        {
            // A FacebookID of 0 means no account is linked, so the user is sent to logon instead.
            if (FacebookID == 0)
                MainAppWindow.LogonFacebook();
            else
            {
                FacebookPage.GoHome();
                MainAppWindow.FrameNavigate(FacebookPage, true);
            }
            return true;
        }

        //this is to address problem where Installation File is installed per all users and different folders are
        //created based on that
        public static string GetNotificationsFolder()
        {
            var strNotificationsFolder = System.IO.Path.Combine(GetAppDataPath(), "Notifications");
            if (!string.IsNullOrEmpty(CurrentUserEmail))
            {
                strNotificationsFolder = System.IO.Path.Combine(strNotificationsFolder, CurrentUserEmail.Replace("@", "_at_").Replace(".", "_"));
            }
            Calrorio.App.CreateDirectoryIfItDoesntExist(strNotificationsFolder);
            return strNotificationsFolder;
        }
    }
}
