/*
 * Hosts a WebView2 player for either one local file or a downloaded package playlist. Both
 * constructors fill a PlayListReader and call InitWebViewAndLoadPlayer. That method either shows
 * an EPUB through a viewer page loaded as a string, or builds an SSPlayList, generates player.html
 * in the package folder, maps that folder to a virtual https host and navigates to the page.
 * Messages the page posts back are accepted only from that page, then dispatched to next,
 * previous, close, convert or RunCommand. Convert-on-play points playlist items at converted
 * videos, regenerates player.html and reloads it, while CleanUp cancels any convert and detaches
 * the page.
 */
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using SpeechLibrary;
using Calrorio;
using Microsoft.Web.WebView2.Core;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for HtmlPlaylistViewer.xaml
    /// </summary>
    public partial class HtmlPlaylistViewer : UserControl
    {
        /// <summary>
        /// Signature of OverlayEvent, which OnOverlayEvent raises with the same event string after
        /// RunCommand has handled it.
        /// </summary>
        public delegate void OverlayEventHandler(string strEvent);

        /// <summary>
        /// Hosting window; the next and previous handlers slide it and ask it to view another
        /// package, and CloseWindows closes it.
        /// </summary>
        public SlidingFrameWindow m_SlidingFrameWindow;
        /// <summary>
        /// In single-file mode this holds one item built by hand; in package mode it is read from
        /// the package's local storage path.
        /// </summary>
        public PlayListReader m_PlayListReader { get; set; }
        /// <summary>
        /// Null in single-file mode, so every package-only command and the sibling lookup in
        /// GeneratePlayerHtml do nothing then.
        /// </summary>
        private TelmeTo.SSPackageListItem m_PackageListItem;

        /// <summary>
        /// Set only after EnsureCoreWebView2Async completes, and cleared in CleanUp;
        /// ExecutePlayerJs, CloseWindows and CleanUp check it before touching CoreWebView2.
        /// </summary>
        private bool _webViewInitialized = false;
        private bool _isSingleFileMode = false;
        /// <summary>
        /// Recorded only in single-file mode, so CleanUp deletes that generated page while a
        /// package's page stays in its folder.
        /// </summary>
        private string _generatedPlayerHtmlPath = null;

        // The playlist being played + package folder, kept so a convert can
        // patch the playlist items (originals → converted paths) and rebuild
        // player.html in place.
        private TelmeTo.SSPlayList _currentPlaylist = null;
        /// <summary>
        /// Package folder with a trailing backslash; ResolveLocalInputPath uses it to find relative
        /// or name-only item files.
        /// </summary>
        private string _packageDir = null;
        /// <summary>
        /// Non-null exactly while a convert runs, which also blocks a second convert from starting.
        /// </summary>
        private System.Threading.CancellationTokenSource _convertCts = null;
        /// <summary>
        /// Incremented before each reload, giving the query values v=1, v=2 and so on.
        /// </summary>
        private int _reloadSeq = 0;

        // File name of the player page currently shown from mitaren.local;
        // only that page drives the viewer through web messages.
        private string _playerPageName = null;

        // Constructor for single-file viewing
        public HtmlPlaylistViewer(SlidingFrameWindow slidingframewindow, string strFileToView)
        {
            // Must run first so the named XAML elements such as PlayerWebView exist before the
            // loader touches them.
            InitializeComponent();

            m_SlidingFrameWindow = slidingframewindow;
            _isSingleFileMode = true;

            // No playlist file is read here; the subject is the file path itself. When the
            // reader's PackagePath is empty, InitWebViewAndLoadPlayer falls back to this file's
            // folder.
            m_PlayListReader = new PlayListReader();
            m_PlayListReader.Subject = strFileToView;
            PlayListItem item = new PlayListItem();
            item.FileName = strFileToView;
            m_PlayListReader.PlayListItems.Add(item);

            // This is async void, so the constructor returns before the page loads, and load
            // failures appear only in txtStatus.
            InitWebViewAndLoadPlayer();
            App.NowPlaying(this);
        }

        // Constructor for package playlist viewing
        public HtmlPlaylistViewer(SlidingFrameWindow slidingframewindow, TelmeTo.SSPackageListItem packagelistitem)
        {
            InitializeComponent();

            m_SlidingFrameWindow = slidingframewindow;
            // Only the package constructor forwards the window's key presses to this control.
            m_SlidingFrameWindow.KeyDown += new KeyEventHandler(m_SlidingFrameWindow_KeyDown);

            m_PackageListItem = packagelistitem;
            m_PackageListItem.LastTimePlayed = DateTime.Now;
            // Captured before the download call below and later passed to PlayListReader as the
            // playlist source.
            string strSourceFile = m_PackageListItem.LocalStoragePath;

            packagelistitem.LoadFileInformation();

            // A non-empty error ends construction early: m_PlayListReader stays null, no player
            // loads, and no view is counted.
            string errorString = packagelistitem.DownloadPlaylistIfNotLocal();
            if (!string.IsNullOrEmpty(errorString))
            {
                m_SlidingFrameWindow.TitleBarText = errorString;
                txtStatus.Text = errorString;
                return;
            }

            m_PlayListReader = new PlayListReader(strSourceFile);
            // Assigned even when the reader reports no error, which replaces whatever status text
            // was shown.
            txtStatus.Text = m_PlayListReader.Error;
            m_SlidingFrameWindow.TitleBarText = m_PlayListReader.Subject;
            m_SlidingFrameWindow.txtTitleBar.Visibility = Visibility.Collapsed;

            InitWebViewAndLoadPlayer();
            App.NowPlaying(this);

            // Counted on a separate thread so the constructor is not held up by the service call.
            IncrementPackageClientViews(packagelistitem.PackageID);

            // Remaining files download in the background only when the package is not fully local;
            // each progress message is logged.
            if (!packagelistitem.FullDownload)
            {
                packagelistitem.DownloadPackageFilesInBackground(delegate(string strMessage)
                {
                    App.LogEvent(strMessage);
                });
            }
        }

        /// <summary>
        /// Runs as async void from the constructors, so every failure must be caught here and shown
        /// in txtStatus. The playlist and player page are generated before the WebView2 environment
        /// is created, so a playlist error returns without ever starting the browser.
        /// </summary>
        private async void InitWebViewAndLoadPlayer()
        {
            try
            {
                // Handle EPUB single-file mode separately
                if (_isSingleFileMode && m_PlayListReader.PlayListItems.Count > 0)
                {
                    // The EPUB path is taken only for an existing file whose lowercased extension
                    // is .epub, so "Book.EPUB" qualifies. A missing EPUB falls through to the
                    // generic player.
                    string strSingleFile = m_PlayListReader.PlayListItems[0].FileName;
                    string ext = Path.GetExtension(strSingleFile)?.ToLower();
                    if (ext == ".epub" && File.Exists(strSingleFile))
                    {
                        await ShowEpubFile(strSingleFile);
                        return;
                    }
                }

                // Determine the package directory
                string packageDir = m_PlayListReader.PackagePath;
                // The folder comes from the reader, or else from the first item's file:
                // C:\Docs\a.mp4 gives C:\Docs. The backslash added below lets plain concatenation
                // form C:\Docs\player.html. With no folder at all the page path is the bare name
                // player.html.
                if (string.IsNullOrEmpty(packageDir) && m_PlayListReader.PlayListItems.Count > 0)
                {
                    string firstFile = m_PlayListReader.PlayListItems[0].FileName;
                    if (!string.IsNullOrEmpty(firstFile))
                    {
                        packageDir = Path.GetDirectoryName(firstFile);
                    }
                }

                if (!string.IsNullOrEmpty(packageDir) && !packageDir.EndsWith("\\"))
                    packageDir += "\\";

                string playerHtmlPath = packageDir + "player.html";

                // Check if we need to generate player.html
                if (_isSingleFileMode || !File.Exists(playerHtmlPath) || m_PackageListItem != null)
                {
                    App.LogEvent("HtmlPlaylistViewer: generating player.html" + (_isSingleFileMode ? " (single-file mode)" : "") + "...");

                    TelmeTo.SSPlayList generatedPlaylist = null;
                    string playlistXmlPath = packageDir + "playlist.xml";

                    // playlist.xml is preferred in package mode. Single-file mode, and a folder
                    // without playlist.xml, build the playlist from the reader instead.
                    if (!_isSingleFileMode && File.Exists(playlistXmlPath))
                    {
                        generatedPlaylist = TelmeTo.SSPlayList.LoadPlaylistFromFile(playlistXmlPath);
                    }
                    else
                    {
                        generatedPlaylist = BuildPlaylistFromReader(packageDir);
                    }

                    // A null playlist or any Error text stops loading; BuildPlaylistFromReader
                    // returns null on an exception, which shows here as "null playlist".
                    if (generatedPlaylist == null || !string.IsNullOrEmpty(generatedPlaylist.Error))
                    {
                        txtStatus.Text = "Error loading playlist: " + (generatedPlaylist?.Error ?? "null playlist");
                        return;
                    }

                    // Owner fields are copied from the package item only where the playlist left
                    // them empty, so values from playlist.xml take precedence.
                    if (m_PackageListItem != null)
                    {
                        if (string.IsNullOrEmpty(generatedPlaylist.OwnerID))
                            generatedPlaylist.OwnerID = m_PackageListItem.OwnerID;
                        if (string.IsNullOrEmpty(generatedPlaylist.OwnerName))
                            generatedPlaylist.OwnerName = m_PackageListItem.OwnerName;
                        if (string.IsNullOrEmpty(generatedPlaylist.OwnerEmail))
                            generatedPlaylist.OwnerEmail = m_PackageListItem.OwnerEmail;
                    }

                    // Keep the playlist + folder so a later convert can patch
                    // it and rebuild player.html in place.
                    _packageDir = packageDir;
                    // Kept so a later convert can change this same object and regenerate the page
                    // from it.
                    _currentPlaylist = generatedPlaylist;

                    // Use any previously-converted files instead of re-converting.
                    AdoptExistingConversions(generatedPlaylist);

                    // Runs after AdoptExistingConversions, so the page already points at videos
                    // converted earlier; the returned path replaces the one computed above.
                    playerHtmlPath = GeneratePlayerHtml(generatedPlaylist);
                    if (string.IsNullOrEmpty(playerHtmlPath) || !File.Exists(playerHtmlPath))
                    {
                        txtStatus.Text = "Failed to generate player.html";
                        return;
                    }

                    // Only the single-file page is recorded, since CleanUp deletes whatever path
                    // is recorded here.
                    if (_isSingleFileMode)
                        _generatedPlayerHtmlPath = playerHtmlPath;
                }
                else
                {
                    App.LogEvent("HtmlPlaylistViewer: using existing player.html from package");
                }

                // Create WebView2 environment
                var env = await CoreWebView2Environment.CreateAsync(
                    userDataFolder: Path.Combine(Path.GetTempPath(), "MitarenWebView2Cache"));
                // Both this path and ShowEpubFile use one user data folder under the temp
                // directory.
                await PlayerWebView.EnsureCoreWebView2Async(env);
                _webViewInitialized = true;

                // Serves the package folder over https under the virtual host, so the page and its
                // relative media load straight from disk.
                PlayerWebView.CoreWebView2.SetVirtualHostNameToFolderMapping("mitaren.local", packageDir, CoreWebView2HostResourceAccessKind.Allow);

                // Subscribed only on this path; CloseWindows and CleanUp remove it again.
                PlayerWebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

                string playerHtmlFileName = Path.GetFileName(playerHtmlPath);
                // Recorded before navigating so IsFromPlayerPage accepts messages as soon as the
                // page posts them.
                _playerPageName = playerHtmlFileName;
                // IsFromPlayerPage compares only the path, so the mode=app query does not affect
                // which messages are accepted.
                string navUrl = "https://mitaren.local/" + playerHtmlFileName + "?mode=app";
                PlayerWebView.CoreWebView2.Navigate(navUrl);

                // Shown only after Navigate has been called; the loader is collapsed here on
                // success and in the catch below on failure.
                PlayerWebView.Visibility = Visibility.Visible;
                Loader.Visibility = Visibility.Collapsed;

                App.LogEvent("HtmlPlaylistViewer: loaded " + playerHtmlPath + " via mitaren.local");
            }
            catch (Exception ex)
            {
                App.LogException(ex, "HtmlPlaylistViewer.InitWebViewAndLoadPlayer");
                txtStatus.Text = "Error: " + ex.Message;
                Loader.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the thumbnail URL for a sibling package item.
        /// </summary>
        private static string GetSiblingThumbUrl(TelmeTo.SSPackageListItem item)
        {
            // A ThumbnailURL starting with "http" in any case is returned as it is. Otherwise,
            // when both owner and package IDs are set, a media-host URL is built from them, with
            // ThumbnailURL as the file name or thumbnail.jpg when it is empty. For example, owner
            // 7 and package 42 with no thumbnail end in /7/playlists/42/thumbnail.jpg. A null
            // item, missing IDs or any exception give empty text.
            if (item == null) return "";
            try
            {
                string thumbURL = item.ThumbnailURL;
                if (!string.IsNullOrEmpty(thumbURL) && thumbURL.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    return thumbURL;
                }
                if (!string.IsNullOrEmpty(item.OwnerID) && !string.IsNullOrEmpty(item.PackageID))
                {
                    string thumbFile = !string.IsNullOrEmpty(thumbURL) ? thumbURL : "thumbnail.jpg";
                    return "https://media.example/" + item.OwnerID + "/playlists/" + item.PackageID + "/" + thumbFile;
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Converts a PlayListReader to an SSPlayList for player generation (fallback when playlist.xml is missing).
        /// </summary>
        private TelmeTo.SSPlayList BuildPlaylistFromReader(string packageDir)
        {
            try
            {
                // A reader with no ID gets a fresh GUID, so each call for such a reader makes a
                // playlist with a different ID.
                string playlistID = m_PlayListReader.ID ?? Guid.NewGuid().ToString();
                var playlist = new TelmeTo.SSPlayList(playlistID, packageDir, m_PlayListReader.Owner?.ID ?? "", App.GetPlaylistTemplatesDirectory(), App.LogEvent);
                playlist.Subject = m_PlayListReader.Subject;
                playlist.Tag = m_PlayListReader.Tag;
                playlist.ThreadID = m_PlayListReader.ThreadID;
                playlist.OwnerName = m_PlayListReader.Owner?.Name;
                playlist.OwnerEmail = m_PlayListReader.Owner?.EmailAddress;

                if (m_PlayListReader.Recipients != null)
                {
                    // Copied into a new list, so the playlist does not hold the reader's own
                    // recipients collection.
                    playlist.SetRecipients(new System.Collections.Generic.List<TelmeTo.ServiceReference.TelmeToUser>(m_PlayListReader.Recipients));
                }

                foreach (var item in m_PlayListReader.PlayListItems)
                {
                    var ssItem = new TelmeTo.SSPlayListItem();
                    // Name is only the file part of the path, for example a.mp4 from
                    // C:\Docs\a.mp4; ResolveLocalInputPath and FindConvertibleItem later match on
                    // it.
                    ssItem.Name = Path.GetFileName(item.FileName ?? "");
                    ssItem.FilePath = item.FileName;
                    ssItem.URL = item.URL;
                    ssItem.Description = item.Description;
                    ssItem.DownloadURL = item.DownloadURL;
                    ssItem.ThumbnailURL = item.ThumbnailURL;
                    ssItem.FileType = item.FileType;
                    playlist.PlayListItems.Add(ssItem);
                }

                return playlist;
            }
            catch (Exception ex)
            {
                App.LogException(ex, "HtmlPlaylistViewer.BuildPlaylistFromReader");
                return null;
            }
        }

        /// <summary>
        /// Loads the EPUB viewer page as a string, waits for that navigation to finish, then passes
        /// the whole book in as base64 text through script calls. Exceptions propagate to the catch
        /// in InitWebViewAndLoadPlayer, which shows them in txtStatus.
        /// </summary>
        private async Task ShowEpubFile(string filePath)
        {
            var env = await CoreWebView2Environment.CreateAsync(
                userDataFolder: Path.Combine(Path.GetTempPath(), "MitarenWebView2Cache"));

            await PlayerWebView.EnsureCoreWebView2Async(env);
            _webViewInitialized = true;

            string viewerHtml = EpubViewerHelper.GetViewerHtml();
            PlayerWebView.NavigateToString(viewerHtml);

            // This handler runs once: it unsubscribes itself and completes the task with the
            // navigation outcome. It is attached before the first await, so the completion raised
            // later cannot be missed.
            var tcs = new TaskCompletionSource<bool>();
            EventHandler<CoreWebView2NavigationCompletedEventArgs> handler = null;
            handler = (s, args) =>
            {
                PlayerWebView.NavigationCompleted -= handler;
                tcs.TrySetResult(args.IsSuccess);
            };
            PlayerWebView.NavigationCompleted += handler;
            bool navSuccess = await tcs.Task;

            if (!navSuccess)
            {
                txtStatus.Text = "Failed to load EPUB viewer";
                Loader.Visibility = Visibility.Collapsed;
                return;
            }

            // The whole file is read into memory, and base64 grows it by about a third: 3 MB of
            // EPUB becomes about 4 MB of text.
            byte[] epubBytes = File.ReadAllBytes(filePath);
            string base64 = Convert.ToBase64String(epubBytes);

            // Text up to 524288 characters goes in one call; longer text is appended in pieces to
            // a page global, then passed to loadEpub and deleted. For example, 1,200,000
            // characters give appends of 524288, 524288 and 151424.
            const int chunkSize = 524288;
            if (base64.Length <= chunkSize)
            {
                await PlayerWebView.CoreWebView2.ExecuteScriptAsync("loadEpub('" + base64 + "')");
            }
            else
            {
                await PlayerWebView.CoreWebView2.ExecuteScriptAsync("window._epubChunks = ''");
                for (int i = 0; i < base64.Length; i += chunkSize)
                {
                    string chunk = base64.Substring(i, Math.Min(chunkSize, base64.Length - i));
                    await PlayerWebView.CoreWebView2.ExecuteScriptAsync("window._epubChunks += '" + chunk + "'");
                }
                await PlayerWebView.CoreWebView2.ExecuteScriptAsync("loadEpub(window._epubChunks); delete window._epubChunks;");
            }

            PlayerWebView.Visibility = Visibility.Visible;
            Loader.Visibility = Visibility.Collapsed;
            // The title bar shows only the file name, not the full path.
            m_SlidingFrameWindow.TitleBarText = Path.GetFileName(filePath);
            App.LogEvent("HtmlPlaylistViewer: loaded EPUB " + filePath);
        }

        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // Logged before the source check, so messages from other pages also show up in the
                // log.
                string message = e.TryGetWebMessageAsString();
                // Log every message so the next person can see exactly
                // what the player's HTML is emitting.
                App.LogEntry("commands", "HtmlPlaylistViewer.WebMessage: " + message);

                // Only the generated player page may drive the viewer; anything else is logged and
                // dropped.
                if (!IsFromPlayerPage(e.Source))
                {
                    App.LogEntry("commands", "HtmlPlaylistViewer.WebMessage ignored from " + e.Source);
                    return;
                }

                // The player can emit either bare strings ("nextVeam") or
                // JSON-wrapped objects ({"type":"convertVideo","name":"…"}).
                // Peek at the front of the message to dispatch — don't
                // fail if it's neither.
                string msgType = message;
                // For text starting with "{", the first quoted value after the first "type" key
                // becomes the dispatch key: {"type":"convertVideo","name":"a.avi"} gives
                // convertVideo. If no quoted value is found, msgType stays the whole message.
                if (message != null && message.StartsWith("{"))
                {
                    // Cheap JSON-type extraction just for dispatch purposes.
                    // Full parsing happens inside ConvertVideo branch if we
                    // need specific fields.
                    int typeIdx = message.IndexOf("\"type\"");
                    if (typeIdx >= 0)
                    {
                        int colonIdx = message.IndexOf(':', typeIdx);
                        int start = message.IndexOf('"', colonIdx + 1);
                        int end = message.IndexOf('"', start + 1);
                        if (start >= 0 && end > start)
                            msgType = message.Substring(start + 1, end - start - 1);
                    }
                }

                switch (msgType)
                {
                    // All three names advance as if Next were clicked, with btnNext as sender so
                    // its DataContext can still pick the package.
                    case "playlistEnd":
                    case "ended":
                    case "nextVeam":
                        this.Dispatcher.Invoke(new Action(() => { btnNext_Click(btnNext, null); }));
                        break;
                    case "prevVeam":
                        this.Dispatcher.Invoke(new Action(() => { btnPrevious_Click(btnPrevious, null); }));
                        break;
                    case "closePreview":
                        this.Dispatcher.Invoke(new Action(() => { CloseWindows(); }));
                        break;
                    case "convertVideo":
                        // Taken from the raw message; when the name is empty, FindConvertibleItem
                        // falls back to the first item that needs converting.
                        string convName = ExtractJsonString(message, "name");
                        this.Dispatcher.Invoke(new Action(() => { StartConvertFromPlayer(convName); }));
                        break;
                    default:
                        // The "command:" prefix match is case-sensitive, while RunCommand
                        // lowercases the rest; "command:MarkRead" runs markread.
                        if (message != null && message.StartsWith("command:"))
                        {
                            string cmd = message.Substring("command:".Length);
                            this.Dispatcher.Invoke(new Action(() => { RunCommand(cmd); }));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "HtmlPlaylistViewer.WebMessageReceived");
            }
        }

        private bool IsFromPlayerPage(string source)
        {
            // Returns false for empty sources, for text that is not an absolute URI, and before
            // any player page name has been recorded.
            Uri uri;
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(_playerPageName) ||
                !Uri.TryCreate(source, UriKind.Absolute, out uri))
                return false;
            // The check needs all three to match: https scheme, the mitaren.local host, and the
            // unescaped path equal to _playerPageName, ignoring case. Query strings such as
            // ?mode=app&v=3 are not part of AbsolutePath, so reloaded pages still pass.
            return string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
                && string.Equals(uri.Host, "mitaren.local", StringComparison.OrdinalIgnoreCase)
                && string.Equals(Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'), _playerPageName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Takes command names from the page, the overlay and OnOverlayEvent, matched after
        /// lowercasing. Package-only commands do nothing without a package item, and unknown names
        /// beep. The folder stats are refreshed after every command, unknown ones included, through
        /// null-conditional access.
        /// </summary>
        public void RunCommand(string strCommand)
        {
            App.LogEntry("commands", "HtmlPlaylistViewer.RunCommand(" + strCommand + ")");

            switch (strCommand.ToLower())
            {
                case "marknew":
                    if (m_PackageListItem != null)
                        m_PackageListItem.Read = false;
                    break;
                case "markread":
                    if (m_PackageListItem != null)
                        m_PackageListItem.Read = true;
                    break;
                case "archive":
                    // The window closes first, then the package is flagged archived and the status
                    // and folder pages are updated.
                    CloseWindows();
                    if (m_PackageListItem != null)
                    {
                        m_PackageListItem.Archived = true;
                        App.StatusPage.ProcessPackageFlag(m_PackageListItem.PackageID);
                        App.FoldersPage.InFolderPage.UpdateStats();
                    }
                    break;
                case "folder":
                    if (m_PackageListItem != null)
                    {
                        // Starts a process on the package's local storage path with default start
                        // settings.
                        ProcessStartInfo startInfo = new ProcessStartInfo(m_PackageListItem.LocalStoragePath);
                        var process = new Process() { StartInfo = startInfo };
                        process.Start();
                    }
                    break;
                case "pause":
                    ExecutePlayerJs("veamPause()");
                    break;
                case "play":
                    ExecutePlayerJs("veamPlay()");
                    break;
                case "share":
                    // Playback is paused first so the share, forward or reply UI does not compete
                    // with a playing video.
                    ExecutePlayerJs("veamPause()");
                    if (m_PackageListItem != null)
                        MessageWindow.ShowSharePage(new SharePage(m_PackageListItem), "Share");
                    break;
                case "forward":
                    ExecutePlayerJs("veamPause()");
                    Respond("Forward");
                    break;
                case "respond":
                case "reply":
                    ExecutePlayerJs("veamPause()");
                    Respond("Reply");
                    break;
                case "followup":
                    if (m_PackageListItem != null)
                        m_PackageListItem.FollowUp = true;
                    break;
                case "clearfollowup":
                    if (m_PackageListItem != null)
                        m_PackageListItem.FollowUp = false;
                    break;
                case "close":
                    CloseWindows();
                    break;
                case "next":
                    btnNext_Click(btnNext, null);
                    break;
                case "previous":
                    btnPrevious_Click(btnPrevious, null);
                    break;
                case "cast":
                    if (m_PackageListItem != null)
                        App.CastPackage(m_PackageListItem);
                    break;
                default:
                    // Audible feedback is the only response to an unrecognised command.
                    App.Beep();
                    break;
            }
            App.FoldersPage?.InFolderPage?.UpdateStats();
        }

        private async void ExecutePlayerJs(string js)
        {
            // Returns at once before the view exists, so calls from commands or the convert
            // progress are dropped rather than failing.
            if (!_webViewInitialized || PlayerWebView.CoreWebView2 == null) return;
            try
            {
                // The page-side try/catch silently swallows errors from a missing or failing
                // player function; only host-side failures reach the log. Because the method is
                // async void, callers cannot wait for the script to run.
                await PlayerWebView.CoreWebView2.ExecuteScriptAsync("try { " + js + " } catch(e) {}");
            }
            catch (Exception ex)
            {
                App.LogException(ex, "HtmlPlaylistViewer.ExecutePlayerJs");
            }
        }

        private void Respond(string strResponseType)
        {
            // With a package, a response package is started from it. Without one, the first item's
            // file is used for an attachment package instead. With neither, nothing happens.
            if (m_PackageListItem != null)
            {
                App.MainAppWindow.NewResponsePackage(m_PackageListItem, strResponseType);
            }
            else
            {
                if (m_PlayListReader?.PlayListItems?.Count > 0)
                {
                    string strSourceFile = m_PlayListReader.PlayListItems[0].FileName;
                    App.MainAppWindow.NewAttachmentPackage(strSourceFile, strResponseType);
                }
            }
        }

        void TopOverlay_OverlayEvent(string strEvent, object param)
        {
            // Overlay events are treated as command names.
            RunCommand(strEvent);
        }

        void TopOverlay_StateChange(string strState, ref bool bCancel)
        {
            // A close request is turned into CloseWindows, and bCancel is set so the overlay's own
            // close is cancelled; other states pass through unchanged.
            if (strState == "close")
            {
                CloseWindows();
                bCancel = true;
            }
        }

        public void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // The slide starts before the next package is chosen, and even when none is found.
            m_SlidingFrameWindow.SlideFrameInFromNextButton();

            Button button = sender as Button;
            TelmeTo.SSPackageListItem item = null;
            if (button != null)
            {
                // A button carrying a package in its DataContext picks the target directly;
                // otherwise the App's next package after the current one is used.
                item = button.DataContext as TelmeTo.SSPackageListItem;
            }

            if (item == null)
            {
                if (m_PackageListItem != null)
                {
                    item = App.GetNextPackage(m_PackageListItem);
                }
            }

            if (item == null)
            {
                // Package mode closes when nothing comes next, while single-file mode stays open.
                if (!_isSingleFileMode)
                    CloseWindows();
                return;
            }

            m_SlidingFrameWindow.ViewPlaylist(item);
        }

        public void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            m_SlidingFrameWindow.SlideFrameLeft();

            // The sender is ignored and the previous package always comes from App; a null result
            // closes the windows.
            var prev = App.GetPreviousPackage(m_PackageListItem);
            if (prev == null)
            {
                CloseWindows();
                return;
            }
            m_SlidingFrameWindow.ViewPlaylist(prev);
        }

        public void btnPrevNextChannel_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Only buttons whose DataContext is an SSChannel start a channel; any other sender
                // is ignored.
                if (button.DataContext is TelmeTo.SSChannel item)
                {
                    App.PlayChannel(item);
                }
            }
        }

        private void CloseWindows()
        {
            try
            {
                // The page's handler is removed and the page blanked before the window closes, so
                // the page can no longer send next, close or convert messages. Failures here are
                // swallowed so the window still closes.
                if (_webViewInitialized && PlayerWebView.CoreWebView2 != null)
                {
                    PlayerWebView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                    PlayerWebView.Source = new Uri("about:blank");
                }
            }
            catch { }
            m_SlidingFrameWindow?.SlideUpAndClose(true);
        }

        public void CleanUp()
        {
            try
            {
                // Cancelling makes the running ConvertAsync stop through its token;
                // StartConvertFromPlayer's finally block still disposes and clears the source.
                try { _convertCts?.Cancel(); } catch { }
                if (_webViewInitialized && PlayerWebView.CoreWebView2 != null)
                {
                    PlayerWebView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                    PlayerWebView.Source = new Uri("about:blank");
                }
                // Cleared so any later ExecutePlayerJs call, such as a late progress update, does
                // nothing.
                _webViewInitialized = false;

                // Only the single-file page is deleted; a failed delete is ignored and the path is
                // forgotten either way.
                if (!string.IsNullOrEmpty(_generatedPlayerHtmlPath))
                {
                    try
                    {
                        if (File.Exists(_generatedPlayerHtmlPath))
                            File.Delete(_generatedPlayerHtmlPath);
                    }
                    catch { }
                    _generatedPlayerHtmlPath = null;
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "HtmlPlaylistViewer.CleanUp");
            }
        }

        private string GeneratePlayerHtml(TelmeTo.SSPlayList playlist)
        {
            bool bHasNext = false;
            bool bHasPrevious = false;
            string nextTitle = "";
            string prevTitle = "";
            string nextThumbUrl = "";
            string prevThumbUrl = "";

            // Neighbours are looked up only for packages, and the generator receives whether Next
            // and Previous exist plus their subjects and thumbnail URLs. In single-file mode these
            // stay false and empty.
            if (m_PackageListItem != null)
            {
                var nextPkg = App.GetNextPackage(m_PackageListItem);
                var prevPkg = App.GetPreviousPackage(m_PackageListItem);
                bHasNext = nextPkg != null;
                bHasPrevious = prevPkg != null;
                nextTitle = nextPkg?.Subject ?? "";
                prevTitle = prevPkg?.Subject ?? "";
                nextThumbUrl = GetSiblingThumbUrl(nextPkg);
                prevThumbUrl = GetSiblingThumbUrl(prevPkg);
            }

            // Returns the path of the generated page; both callers treat an empty result or a
            // missing file as failure.
            return TelmeTo.VeamPlayerGenerator.GeneratePlayerFiles(playlist, delegate (string strMessage)
            {
                App.LogEvent(strMessage);
            }, bHasPrevious, bHasNext, prevTitle, nextTitle, prevThumbUrl, nextThumbUrl);
        }

        // -- Convert-on-Play -----------------------------------------------

        private string ResolveLocalInputPath(TelmeTo.SSPlayListItem item)
        {
            // Candidates are tried in order: FilePath as given, FilePath under the package folder
            // when it is relative, then Name under the package folder. For example, FilePath
            // clips\a.avi with Name a.avi and folder C:\Pkg\ checks clips\a.avi against the
            // current directory, then C:\Pkg\clips\a.avi, then C:\Pkg\a.avi. The first that exists
            // is returned, else null.
            if (item == null) return null;
            var candidates = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(item.FilePath))
            {
                candidates.Add(item.FilePath);
                if (!Path.IsPathRooted(item.FilePath) && !string.IsNullOrEmpty(_packageDir))
                    candidates.Add(Path.Combine(_packageDir, item.FilePath));
            }
            if (!string.IsNullOrEmpty(item.Name) && !string.IsNullOrEmpty(_packageDir))
                candidates.Add(Path.Combine(_packageDir, item.Name));
            foreach (var p in candidates)
            {
                // An error while checking one candidate only skips that candidate.
                try { if (File.Exists(p)) return p; } catch { }
            }
            return null;
        }

        /// <summary>Re-point a playlist item at a converted video.</summary>
        private void RepointItemToConverted(TelmeTo.SSPlayListItem item, string convertedPath)
        {
            // Name is reset to the converted file name too, so a later lookup by the original name
            // no longer finds this item.
            item.FilePath = convertedPath;
            item.Name = Path.GetFileName(convertedPath);
            item.FileType = "video";
            item.URL = "";                   // local file wins over any remote URL
            item.DownloadURL = "";
        }

        /// <summary>Adopt files an earlier conversion already produced.</summary>
        private void AdoptExistingConversions(TelmeTo.SSPlayList playlist)
        {
            // For each item whose local file needs converting, an existing non-empty file at the
            // converter's output path is taken as a finished conversion and the item is repointed.
            // Empty outputs are left alone, so such an item keeps its original file. An exception
            // stops the loop and is logged, and items already repointed stay repointed.
            if (playlist == null || playlist.PlayListItems == null) return;
            try
            {
                foreach (var item in playlist.PlayListItems)
                {
                    string input = ResolveLocalInputPath(item);
                    if (input == null || !VideoConversionService.NeedsConversion(input)) continue;
                    string converted = VideoConversionService.GetConvertedFilePath(input);
                    if (File.Exists(converted) && new FileInfo(converted).Length > 0)
                        RepointItemToConverted(item, converted);
                }
            }
            catch (Exception ex) { App.LogException(ex, "HtmlPlaylistViewer.AdoptExistingConversions"); }
        }

        private TelmeTo.SSPlayListItem FindConvertibleItem(string name)
        {
            // Returns the convertible item whose Name matches name ignoring case, else the first
            // convertible item, else null. For example, if b.avi and c.mkv need converting,
            // "C.MKV" gives c.mkv and an empty name gives b.avi.
            if (_currentPlaylist == null || _currentPlaylist.PlayListItems == null) return null;
            TelmeTo.SSPlayListItem firstConvertible = null;
            foreach (var item in _currentPlaylist.PlayListItems)
            {
                string input = ResolveLocalInputPath(item);
                if (input == null || !VideoConversionService.NeedsConversion(input)) continue;
                if (firstConvertible == null) firstConvertible = item;
                if (!string.IsNullOrEmpty(name) &&
                    string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
                    return item;
            }
            return firstConvertible;
        }

        private async void StartConvertFromPlayer(string name)
        {
            if (_convertCts != null) return; // a convert is already running

            var item = FindConvertibleItem(name);
            string input = ResolveLocalInputPath(item);
            // Null when no item needs converting or its file is not on disk yet; the page is told
            // through veamConvertFailed with a message.
            if (item == null || input == null)
            {
                ExecutePlayerJs("veamConvertFailed('This file isn\\'t downloaded yet — try again in a moment.')");
                return;
            }

            // Created before the first await, so a second request arriving during the convert is
            // turned away by the check above.
            _convertCts = new System.Threading.CancellationTokenSource();
            App.LogEvent("HtmlPlaylistViewer: converting " + input);

            try
            {
                // Progress reaches the page only when the whole percent changes: 12.1, 12.7 and
                // 13.0 send 12 and then 13. BeginInvoke posts each script call onto the UI thread.
                int lastPct = -1;
                string converted = await VideoConversionService.ConvertAsync(input,
                    delegate (double percent, string status)
                    {
                        int p = (int)percent;
                        if (p == lastPct) return;
                        lastPct = p;
                        this.Dispatcher.BeginInvoke(new Action(() => ExecutePlayerJs("veamSetConvertProgress(" + p + ")")));
                    },
                    _convertCts.Token);

                // Success needs an existing output file; the item is repointed before the reload
                // so the regenerated page uses it.
                if (!string.IsNullOrEmpty(converted) && File.Exists(converted))
                {
                    RepointItemToConverted(item, converted);
                    App.LogEvent("HtmlPlaylistViewer: converted -> " + converted);
                    ReloadPlayerAfterConversion();
                }
                else
                {
                    ExecutePlayerJs("veamConvertFailed()");
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "HtmlPlaylistViewer.StartConvertFromPlayer");
                ExecutePlayerJs("veamConvertFailed()");
            }
            finally
            {
                // Cleared on every outcome so the next request can start a new convert.
                _convertCts?.Dispose();
                _convertCts = null;
            }
        }

        /// <summary>Regenerate player.html (now pointing at the converted file) and reload it.</summary>
        private void ReloadPlayerAfterConversion()
        {
            try
            {
                // _currentPlaylist already holds the repointed item, so regenerating from it makes
                // the page point at the converted video.
                if (_currentPlaylist == null) return;
                string newHtml = GeneratePlayerHtml(_currentPlaylist);
                if (string.IsNullOrEmpty(newHtml) || !File.Exists(newHtml))
                {
                    ExecutePlayerJs("veamConvertFailed('Reload failed.')");
                    return;
                }
                if (_isSingleFileMode)
                    _generatedPlayerHtmlPath = newHtml;

                // Navigate the WebView to the fresh page with a cache-buster query.
                string fileName = Path.GetFileName(newHtml);
                // Updated before navigating so messages from the reloaded page pass
                // IsFromPlayerPage.
                _playerPageName = fileName;
                // The first reload uses ?mode=app&v=1 and the next v=2, so each reload asks for a
                // distinct URL.
                string url = "https://mitaren.local/" + fileName + "?mode=app&v=" + (++_reloadSeq);
                PlayerWebView.CoreWebView2.Navigate(url);
            }
            catch (Exception ex)
            {
                App.LogException(ex, "HtmlPlaylistViewer.ReloadPlayerAfterConversion");
            }
        }

        /// <summary>Tiny hand-rolled JSON-string extractor. Avoids pulling in a
        /// JSON library for a single known field, and tolerates whitespace
        /// around the colon.</summary>
        private static string ExtractJsonString(string message, string field)
        {
            // Returns the text between the first two quotes after the colon that follows the first
            // quoted field name, or empty text when any piece is missing. For example, field
            // "name" in {"type":"convertVideo","name":"clip.avi"} gives clip.avi. The key match is
            // ordinal.
            if (string.IsNullOrEmpty(message)) return "";
            try
            {
                int key = message.IndexOf("\"" + field + "\"", StringComparison.Ordinal);
                if (key < 0) return "";
                int colon = message.IndexOf(':', key);
                if (colon < 0) return "";
                int start = message.IndexOf('"', colon + 1);
                if (start < 0) return "";
                int end = message.IndexOf('"', start + 1);
                if (end <= start) return "";
                return message.Substring(start + 1, end - start - 1);
            }
            catch { return ""; }
        }

        public void OnOverlayEvent(string strEvent, object param)
        {
            // The command runs first; subscribers then receive only the event string, without
            // param.
            RunCommand(strEvent);
            if (OverlayEvent != null)
                OverlayEvent(strEvent);
        }

        /// <summary>
        /// Raised only from OnOverlayEvent.
        /// </summary>
        public event OverlayEventHandler OverlayEvent;

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading the control triggers full cleanup, including deleting a single-file page.
            CleanUp();
        }

        public void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void m_SlidingFrameWindow_KeyDown(object sender, KeyEventArgs e)
        {
            UserControl_KeyDown(sender, e);
        }

        public TelmeTo.SSPackageListItem PackageListItem
        {
            get
            {
                // Null in single-file mode.
                return m_PackageListItem;
            }
        }

        private void IncrementPackageClientViews(string strPackageID)
        {
            // The service call runs on its own thread so the constructor is not blocked. A non-OK
            // result is logged, and any exception is swallowed so a failed count never reaches the
            // UI.
            new System.Threading.Thread(() =>
            {
                try
                {
                    var result = App.ServiceClient.IncrementPackageClientViews(strPackageID, App.CurrentUserID);
                    if (result.Results != TelmeTo.ServiceReference.TelmeToDBResults.OK)
                    {
                        App.LogEvent("IncrementPackageClientViews failed: " + result.Message);
                    }
                }
                catch { }
            }).Start();
        }

    }
}
