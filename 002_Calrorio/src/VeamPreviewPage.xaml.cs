/*
 * Shows a playlist preview in a WebView2 control: once the page loads, the control is initialized,
 * the package directory is prepared and a generated player page is served from it through a
 * virtual host mapping. Preparation fills missing owner fields, copies the avatar, links or copies
 * media and thumbnails into the package directory, and remuxes MP4-family files whose mdat box
 * comes before moov. If the generator yields no file, its reason or a fallback summary page is
 * shown instead. A COM or disposed-object failure leads to one recreation of the control and one
 * retry, while other errors go to an inline error page or the PreviewError event. Messages posted
 * from the page are logged and forwarded through PlayerMessage, and Cleanup detaches handlers,
 * clears the mapping and disposes the control.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using System.Collections.Generic;
using TelmeTo;
using RecorderUtilsWrapper = EllaFen.FFMPEGUtilsWrapper;

namespace Calrorio
{
    public partial class VeamPreviewPage : Page
    {
        /// <summary>
        /// Host name that the package directory is mapped to; LoadPreview builds the player URL
        /// from it and Cleanup clears the mapping under the same name, so both depend on this one
        /// constant.
        /// </summary>
        private const string VirtualHost = "mitaren.preview";
        /// <summary>
        /// Playlist being previewed; LoadPreview writes missing owner fields back into this object,
        /// so the caller's playlist is changed.
        /// </summary>
        private readonly SSPlayList _playlist;
        /// <summary>
        /// Item the player should open at; any negative value, such as the default -1, leaves the
        /// index parameter off the player URL.
        /// </summary>
        private readonly int _startIndex;
        /// <summary>
        /// Set once EnsureCoreWebView2Async has succeeded and handlers are attached, and cleared by
        /// RecreateWebView; RefreshPreview, ExecuteScript, ReportPreviewError and Cleanup check it
        /// before touching CoreWebView2.
        /// </summary>
        private bool _webViewInitialized;
        // One-shot guard: if WebView2 init or navigation fails with an unusable control
        // handle, recreate the control once (preserving Name and Grid position) and retry.
        private bool _webViewRecreated;

        /// <summary>
        /// Win32 hard link creation, which returns false on failure; EnsureMediaFilesInPackageDir
        /// then falls back to a full copy, as happens when source and package directory lie on
        /// different volumes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateHardLink", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateHardLink(string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);

        /// <summary>
        /// Raised for each message posted from the page, with the extracted type value and the raw
        /// message string.
        /// </summary>
        public event Action<string, string> PlayerMessage;
        /// <summary>
        /// Raised with the user-facing error text, but only when that text could not be shown
        /// inside the WebView2 itself.
        /// </summary>
        public event Action<string> PreviewError;

        /// <summary>
        /// The constructor only stores its arguments and builds the XAML content; all loading waits
        /// for the Loaded event.
        /// </summary>
        public VeamPreviewPage(SSPlayList playlist, int startIndex = -1)
        {
            _playlist = playlist;
            _startIndex = startIndex;
            InitializeComponent();
            Loaded += VeamPreviewPage_Loaded;
        }

        /// <summary>
        /// The method is async void because it is an event handler; InitializeAndLoadAsync wraps
        /// its work in its own try/catch.
        /// </summary>
        private async void VeamPreviewPage_Loaded(object sender, RoutedEventArgs e)
        {
            App.LogEvent("VeamPreviewPage_Loaded: webViewInitialized=" + _webViewInitialized);
            await InitializeAndLoadAsync(false);
        }

        /// <summary>
        /// Environment creation and handler wiring happen only while _webViewInitialized is false,
        /// so a retry after RecreateWebView wires up the fresh control, while LoadPreview runs on
        /// every call.
        /// </summary>
        private async Task InitializeAndLoadAsync(bool isRetry)
        {
            try
            {
                if (!_webViewInitialized)
                {
                    await PreviewBrowser.EnsureCoreWebView2Async();
                    PreviewBrowser.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
                    // Surface a hard renderer crash in the log even if no load error fires.
                    PreviewBrowser.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
                    _webViewInitialized = true;
                    App.LogEvent("VeamPreviewPage: WebView2 initialized OK"
                        + (isRetry ? " (after recreate)" : ""));
                }
                LoadPreview();
            }
            catch (Exception ex)
            {
                // isRetry blocks a second round: a first COMException recreates the control and
                // calls again with true, and a failure in that call goes straight to
                // ReportPreviewError.
                if (!isRetry && IsRecoverableWebViewError(ex) && RecreateWebView())
                {
                    App.LogEvent("VeamPreviewPage: init failed with " + ex.GetType().Name
                        + " — recreated WebView2 and retrying once");
                    await InitializeAndLoadAsync(true);
                    return;
                }
                // Reached for errors that aren't COM or disposal related, when RecreateWebView
                // declines, and for any failure during the retry.
                ReportPreviewError("Load", null, ex);
            }
        }

        // Problems a fresh WebView2 control may recover from: any COM failure in the
        // exception chain, or a disposed control.
        private static bool IsRecoverableWebViewError(Exception ex)
        {
            // The whole InnerException chain is walked, so a COMException wrapped inside another
            // exception type still counts as recoverable.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is COMException)
                    return true;
                if (e is ObjectDisposedException)
                    return true;
            }
            return false;
        }

        // Replace the WebView2 control inside its parent Grid under the same Name so the
        // rest of the page (CoreWebView2_* handlers, virtual host mappings) keeps working.
        // Returns false if the control isn't in a Grid we know how to re-seat it in.
        private bool RecreateWebView()
        {
            // After one recreation in this page instance every later request is refused, which
            // limits both InitializeAndLoadAsync and LoadPreview to a single retry.
            if (_webViewRecreated) return false;
            try
            {
                var parent = PreviewBrowser?.Parent as Grid;
                if (parent == null)
                {
                    App.LogEvent("VeamPreviewPage: cannot recreate WebView2 — no parent Grid");
                    return false;
                }
                // One-shot: if this instance already recreated once we give up rather than loop.
                _webViewRecreated = true;

                // Best-effort detach of handlers before disposing the old control.
                try
                {
                    // CoreWebView2 is null when initialization never finished, and then there is
                    // nothing to unhook.
                    if (PreviewBrowser.CoreWebView2 != null)
                    {
                        PreviewBrowser.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                        PreviewBrowser.CoreWebView2.ProcessFailed -= CoreWebView2_ProcessFailed;
                    }
                }
                catch { /* handle already unusable — nothing to detach */ }

                // The index is read before the removal so the new control can take the same slot
                // in Children.
                int index = parent.Children.IndexOf(PreviewBrowser);
                try { PreviewBrowser.Dispose(); } catch { /* releasing a broken control */ }
                parent.Children.Remove(PreviewBrowser);

                var fresh = new Microsoft.Web.WebView2.Wpf.WebView2
                {
                    Name = "PreviewBrowser",
                    DefaultBackgroundColor = System.Drawing.Color.FromArgb(255, 10, 10, 20)
                };
                // After the removal Count is one smaller, so any index that was valid is at most
                // Count and Insert accepts it: a control at index 2 of 3 children is put back at 2
                // of 2, which appends it in the same last place. An index of -1 (not found) goes
                // to Add.
                if (index >= 0 && index <= parent.Children.Count)
                    parent.Children.Insert(index, fresh);
                else
                    parent.Children.Add(fresh);

                // Reassigning the generated field makes every later PreviewBrowser reference,
                // including those in LoadPreview and Cleanup, use the new control.
                PreviewBrowser = fresh;
                _webViewInitialized = false; // re-init env + handlers on the new instance
                App.LogEvent("VeamPreviewPage: WebView2 control recreated");
                return true;
            }
            catch (Exception rec)
            {
                App.LogEvent("VeamPreviewPage: WebView2 recreate failed: " + rec.Message);
                return false;
            }
        }

        /// <summary>
        /// Only logs the failure; no recreation or reload is started from here.
        /// </summary>
        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            App.LogEvent("VeamPreviewPage: WebView2 process failed — kind=" + e.ProcessFailedKind
                + ", reason=" + e.Reason + ", exit=" + e.ExitCode);
        }

        // Shows the error where the user can see it, with the detail logged for diagnosis.
        // Preferred display path: an inline HTML page in the WebView2; falls back to the
        // PreviewError event when that page can't be shown.
        private void ReportPreviewError(string stage, string detail, Exception ex = null)
        {
            // The log gets the exception's full ToString, stack included, while the user sees only
            // type name and message, e.g. a COMException with message "x" becomes "COMException:
            // x". Without an exception, an empty detail falls back to the generic sentence.
            string logDetail = ex != null ? ex.ToString() : (detail ?? "(no detail)");
            App.LogEvent("VeamPreviewPage ERROR [" + stage + "]: " + logDetail);
            string message = ex != null ? (ex.GetType().Name + ": " + ex.Message)
                : (string.IsNullOrEmpty(detail) ? "The preview couldn't be generated." : detail);
            bool displayed = false;
            try
            {
                // Inline display needs an initialized CoreWebView2; before initialization, or
                // right after a recreation has reset the flag, this is skipped and displayed stays
                // false.
                if (_webViewInitialized && PreviewBrowser?.CoreWebView2 != null)
                {
                    var theme = HtmlThemeInfo.Current;
                    // The message is HTML-encoded before insertion, so any markup characters in
                    // exception text appear as plain text.
                    PreviewBrowser.CoreWebView2.NavigateToString(
                        "<html><body style='" + theme.GetBodyStyle()
                        + "padding:40px;font-family:Segoe UI,Tahoma,sans-serif;line-height:1.5'>"
                        + "<h2 style='color:#ff6b6b;font-weight:600;margin-bottom:12px'>Preview couldn't be generated</h2>"
                        + "<p style='opacity:0.9'>" + System.Web.HttpUtility.HtmlEncode(message) + "</p>"
                        + "<p style='opacity:0.55;font-size:13px;margin-top:16px'>The error has been logged. "
                        + "Try previewing again; if it keeps failing, restarting Mitaren usually clears it.</p>"
                        + "</body></html>");
                    displayed = true;
                }
            }
            catch (Exception displayEx)
            {
                App.LogEvent("VeamPreviewPage: couldn't show inline error page: " + displayEx.Message);
            }
            // The event is only the fallback; an exception thrown by a subscriber is logged
            // instead of propagating back into the load path.
            if (!displayed)
            {
                try { PreviewError?.Invoke(message); }
                catch (Exception evEx) { App.LogEvent("VeamPreviewPage: PreviewError handler threw: " + evEx.Message); }
            }
        }

        /// <summary>
        /// Uses PreviewBrowser.CoreWebView2 directly, so it may only run after initialization,
        /// which is why it is called only from InitializeAndLoadAsync and RefreshPreview.
        /// </summary>
        private void LoadPreview()
        {
            try
            {
                App.LogEvent("VeamPreviewPage.LoadPreview: starting — pkgDir=" + (_playlist.PackageDirectory ?? "(null)")
                    + ", items=" + (_playlist.PlayListItems?.Count ?? 0)
                    + ", startIndex=" + _startIndex);
                // Keep the playlist's own owner, falling back to the currently-logged-in user.
                if (string.IsNullOrEmpty(_playlist.OwnerName)) _playlist.OwnerName = App.CurrentUserName;
                if (string.IsNullOrEmpty(_playlist.OwnerEmail)) _playlist.OwnerEmail = App.CurrentUserEmail;
                if (string.IsNullOrEmpty(_playlist.OwnerID)) _playlist.OwnerID = App.CurrentUserID;
                // The staging steps run before the generator, so the package directory already
                // holds the avatar, media, thumbnails and remuxed videos when the player files are
                // written. Each step logs and swallows its own errors, so one failing step does
                // not stop the preview.
                CopyAvatarToPackageDir();
                EnsureMediaFilesInPackageDir();
                EnsureVideosFastStart();

                // Call the generator directly so its result and failure reason can be checked.
                App.LogEvent("VeamPreviewPage.LoadPreview: generating player.html...");
                string reason;
                // A null or empty path means nothing was produced, and reason may then carry the
                // explanation that is shown to the user below.
                string playerPath = VeamPlayerGenerator.GeneratePlayerFiles(_playlist, message => App.LogEvent(message), out reason);
                App.LogEvent("VeamPreviewPage.LoadPreview: GeneratePlayerFiles returned "
                    + (playerPath ?? "(null)") + ", exists=" + (!string.IsNullOrEmpty(playerPath) && File.Exists(playerPath)));

                if (!string.IsNullOrEmpty(playerPath) && File.Exists(playerPath))
                {
                    // The folder of the returned file, not PackageDirectory, is what gets mapped,
                    // and the URL below assumes the file there is named player.html.
                    string pkgDir = Path.GetDirectoryName(playerPath);

                    // Access kind Allow lets pages of any origin reach the mapped files, not only
                    // pages served from the virtual host itself.
                    PreviewBrowser.CoreWebView2.SetVirtualHostNameToFolderMapping(
                        VirtualHost, pkgDir,
                        CoreWebView2HostResourceAccessKind.Allow);

                    string url = "https://" + VirtualHost + "/player.html?mode=preview";
                    if (_startIndex >= 0)
                        url += "&index=" + _startIndex;
                    PreviewBrowser.CoreWebView2.Navigate(url);
                    App.LogEvent("VeamPreviewPage: loaded " + playerPath + " via " + VirtualHost
                        + (_startIndex >= 0 ? " at index " + _startIndex : ""));
                    return;
                }

                // Generator ran but produced nothing. Surface its reason string.
                if (!string.IsNullOrEmpty(reason))
                {
                    ReportPreviewError("GeneratePlayerFiles", reason);
                    return;
                }

                // Otherwise try the old generation path and show a fallback page.
                if (!string.IsNullOrEmpty(_playlist.PackageDirectory)
                    && Directory.Exists(_playlist.PackageDirectory))
                {
                    // Runs only when the package directory exists; whether it runs or not, the
                    // page then shows GenerateFallbackHtml's summary.
                    _playlist.GenerateVeamHtml();
                }

                string html = GenerateFallbackHtml();
                PreviewBrowser.CoreWebView2.NavigateToString(html);
                App.LogEvent("VeamPreviewPage: showing fallback preview");
            }
            catch (Exception ex)
            {
                // Navigation failed with a possibly unusable control. Try a fresh control once.
                if (IsRecoverableWebViewError(ex) && RecreateWebView())
                {
                    // The retry task isn't awaited; InitializeAndLoadAsync catches its own
                    // failures, and because _webViewRecreated is now set, a further failure cannot
                    // recreate the control again.
                    App.LogEvent("VeamPreviewPage: LoadPreview failed with " + ex.GetType().Name
                        + " — recreated WebView2 and retrying once");
                    _ = InitializeAndLoadAsync(true);
                    return;
                }
                // Also reached when RecreateWebView declines because a recreation already happened
                // or the control isn't inside a Grid.
                ReportPreviewError("LoadPreview", null, ex);
            }
        }

        /// <summary>
        /// Does nothing before initialization; the Loaded handler performs the first load.
        /// </summary>
        public void RefreshPreview()
        {
            if (_webViewInitialized)
                LoadPreview();
        }

        /// <summary>
        /// The script's result is discarded and errors are only logged; before initialization the
        /// call does nothing.
        /// </summary>
        public async void ExecuteScript(string script)
        {
            try
            {
                if (_webViewInitialized && PreviewBrowser?.CoreWebView2 != null)
                    await PreviewBrowser.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                App.LogEvent("VeamPreviewPage.ExecuteScript error: " + ex.Message);
            }
        }

        private string GenerateFallbackHtml()
        {
            // Subject and Tag are HTML-encoded before insertion, and a null Subject shows as
            // "Untitled".
            string title = System.Web.HttpUtility.HtmlEncode(_playlist.Subject ?? "Untitled");
            string tag = System.Web.HttpUtility.HtmlEncode(_playlist.Tag ?? "");
            int count = _playlist.PlayListItems?.Count ?? 0;
            // Theme-aware tokens so the preview follows the current theme.
            var theme = HtmlThemeInfo.Current;

            // Doubled braces are literal CSS braces for string.Format, and {0} to {6} are the
            // arguments below; a count of 1 yields "1 item", 0 or 2 yield "0 items" or "2 items",
            // and an empty tag drops the tag div entirely.
            return string.Format(@"<!DOCTYPE html>
<html><head><style>
body {{ {0} padding: 40px; }}
h1 {{ font-size: 24px; font-weight: 500; margin-bottom: 12px; }}
.tag {{ color: {1}; font-size: 14px; margin-bottom: 20px; }}
.info {{ color: {2}; font-size: 13px; }}
</style></head><body>
<h1>{3}</h1>
{4}
<div class='info'>{5} item{6}</div>
</body></html>",
                theme.GetBodyStyle(),
                theme.MutedTextColor,
                theme.AccentTextColor,
                title,
                string.IsNullOrEmpty(tag) ? "" : "<div class='tag'>" + tag + "</div>",
                count,
                count == 1 ? "" : "s");
        }

        /// <summary>
        /// Items whose files exist outside the package directory get an entry of the same name
        /// inside it. When that name already exists there it is left as it is, so two items with
        /// the same file name from different folders share the first one's entry.
        /// </summary>
        private void EnsureMediaFilesInPackageDir()
        {
            try
            {
                string pkgDir = _playlist.PackageDirectory;
                if (string.IsNullOrEmpty(pkgDir) || !Directory.Exists(pkgDir))
                    return;
                if (_playlist.PlayListItems == null)
                    return;

                // The trailing separator makes the prefix test below match only real children:
                // without it, C:\pkg would also match C:\pkg2\clip.mp4.
                string fullPkgDir = Path.GetFullPath(pkgDir);
                if (!fullPkgDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    fullPkgDir += Path.DirectorySeparatorChar;

                foreach (var item in _playlist.PlayListItems)
                {
                    if (string.IsNullOrEmpty(item.FilePath) || !File.Exists(item.FilePath))
                        continue;

                    // Stage the item's thumbnail sidecar first, whether or not the media file
                    // itself needs linking/copying into the package dir.
                    EnsureThumbnailSidecar(item, fullPkgDir);

                    // Items already inside the package directory, by case-insensitive path prefix,
                    // need no link or copy.
                    if (Path.GetFullPath(item.FilePath).StartsWith(fullPkgDir, StringComparison.OrdinalIgnoreCase))
                        continue;

                    string destFile = Path.Combine(fullPkgDir, Path.GetFileName(item.FilePath));
                    if (!File.Exists(destFile))
                    {
                        try
                        {
                            // The log line says linked whether the link or the copy produced the
                            // file; a failed item is logged and the loop goes on with the next
                            // one.
                            if (!CreateHardLink(destFile, item.FilePath, IntPtr.Zero))
                                File.Copy(item.FilePath, destFile);
                            App.LogEvent("VeamPreviewPage: linked media to package dir: " + Path.GetFileName(item.FilePath));
                        }
                        catch (Exception linkEx)
                        {
                            App.LogEvent("VeamPreviewPage: media link/copy failed for " + Path.GetFileName(item.FilePath) + ": " + linkEx.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogEvent("VeamPreviewPage: EnsureMediaFilesInPackageDir error: " + ex.Message);
            }
        }

        // Some players refuse to start a video whose MP4 'moov' index box sits at the END of
        // the file. Such files in the package dir are remuxed with faststart at preview time;
        // files whose box list already starts with moov are left untouched.
        private static readonly Regex _faststartExt = new Regex(@"^\.(mp4|m4v|mov)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Scans only the top level of the package directory, after EnsureMediaFilesInPackageDir
        /// has placed linked media there; without an existing ffmpeg binary no file is checked.
        /// </summary>
        private void EnsureVideosFastStart()
        {
            try
            {
                string pkgDir = _playlist.PackageDirectory;
                if (string.IsNullOrEmpty(pkgDir) || !Directory.Exists(pkgDir))
                    return;
                string ffmpeg = RecorderUtilsWrapper.FFMpegPath;
                if (string.IsNullOrEmpty(ffmpeg) || !File.Exists(ffmpeg))
                {
                    App.LogEvent("VeamPreviewPage: faststart skipped — ffmpeg not found at " + (ffmpeg ?? "(null)"));
                    return;
                }
                foreach (string file in Directory.EnumerateFiles(Path.GetFullPath(pkgDir)))
                {
                    // Only mp4, m4v and mov extensions, in any case, are considered; other video
                    // types are never remuxed.
                    if (!_faststartExt.IsMatch(Path.GetExtension(file) ?? "")) continue;
                    if (IsMp4FastStart(file)) continue; // already faststarted (or not an mp4 box file)
                    App.LogEvent("VeamPreviewPage: faststart needed for " + Path.GetFileName(file)
                        + " (moov at end) — remuxing so it doesn't play black");
                    // RemuxFastStart renames the package file and writes a new one, so a
                    // hard-linked source keeps its original bytes.
                    RemuxFastStart(file, ffmpeg);
                }
            }
            catch (Exception ex)
            {
                App.LogEvent("VeamPreviewPage: EnsureVideosFastStart error: " + ex.Message);
            }
        }

        // True if the file STARTS with a moov box (faststarted) — or isn't MP4-family at all (then
        // there is nothing to do either way). False ONLY when an mdat box is reached first, which
        // is exactly the moov-at-end layout that hangs target players. Walks top-level 8(+8 large)
        // byte box headers from the file start; unparsable/garbage layouts report true (leave alone).
        private static bool IsMp4FastStart(string path)
        {
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    long fileLen = fs.Length;
                    long off = 0;
                    var hdr = new byte[16];
                    // At most 64 top-level boxes are read, and the walk also stops once fewer than
                    // 8 bytes remain. Example: ftyp of size 32 at offset 0, then moov at 32,
                    // returns true; ftyp 32, free 8, then mdat at 40, returns false.
                    for (int i = 0; i < 64 && off + 8 <= fileLen; i++)
                    {
                        fs.Position = off;
                        if (fs.Read(hdr, 0, 8) < 8) break;
                        // The box size is a big-endian 32-bit value that includes the header, so
                        // bytes 00 00 00 20 give 32.
                        long size = (long)hdr[0] << 24 | (long)hdr[1] << 16 | (long)hdr[2] << 8 | hdr[3];
                        string type = System.Text.Encoding.ASCII.GetString(hdr, 4, 4);
                        if (type == "moov") return true;
                        if (type == "mdat") return false;
                        // A size of 1 means the real size is the 64-bit big-endian value in the
                        // next 8 bytes, read into hdr[8..15].
                        if (size == 1) // 64-bit largesize follows the type
                        {
                            if (fs.Read(hdr, 8, 8) < 8) break;
                            size = (long)hdr[8] << 56 | (long)hdr[9] << 48 | (long)hdr[10] << 40 | (long)hdr[11] << 32
                                 | (long)hdr[12] << 24 | (long)hdr[13] << 16 | (long)hdr[14] << 8 | hdr[15];
                        }
                        if (size <= 0) break; // box-to-EOF terminator we can't act on — leave alone
                        off += size;
                    }
                }
            }
            catch { /* unreadable — leave alone */ }
            // Reached when the walk ends without meeting moov or mdat: past the end of file, after
            // 64 boxes, on a short header or on a zero size.
            return true;
        }

        // ffmpeg stream copy with +faststart: stderr drained so a full pipe can't wedge the
        // child. Any failure leaves the ORIGINAL file in place.
        private static void RemuxFastStart(string path, string ffmpeg)
        {
            // The temp file sits next to the original, so the final move is a rename within the
            // same folder.
            string tmp = path + ".faststart.tmp";
            try
            {
                // A stale temp file from an earlier attempt is removed first; a failed delete is
                // ignored because -y lets ffmpeg overwrite it.
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
                var psi = new ProcessStartInfo(ffmpeg)
                {
                    Arguments = "-y -loglevel error -i \"" + path + "\" -c copy -movflags +faststart \"" + tmp + "\"",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                };
                using (Process p = Process.Start(psi))
                {
                    // ReadToEnd returns only once ffmpeg closes stderr, so it must come before
                    // WaitForExit; -loglevel error keeps that output to error lines.
                    string err = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    // Output under 1024 bytes counts as a failure even with exit code 0, so an
                    // empty or stub file never replaces the original.
                    if (p.ExitCode != 0 || !File.Exists(tmp) || new FileInfo(tmp).Length < 1024)
                    {
                        App.LogEvent("VeamPreviewPage: faststart remux failed for " + Path.GetFileName(path)
                            + " (exit=" + p.ExitCode + "): " + (err ?? "").Trim());
                        try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
                        return;
                    }
                }
                // Swap: original → <name>.orig.bak, faststarted → original name; the backup is removed afterwards.
                string bak = path + ".orig.bak";
                try { if (File.Exists(bak)) File.Delete(bak); } catch { }
                // From here the original exists only under the .orig.bak name until the temp file
                // takes its name; the catch below moves it back if that second move fails.
                File.Move(path, bak);
                try { File.Move(tmp, path); }
                catch
                {
                    if (!File.Exists(path)) File.Move(bak, path); // restore so nothing is left missing
                    throw;
                }
                // The old data is deleted only after the new file is in place; a failed delete
                // leaves the .orig.bak file behind.
                try { File.Delete(bak); } catch { }
                App.LogEvent("VeamPreviewPage: faststarted " + Path.GetFileName(path) + " (moov moved to front)");
            }
            catch (Exception ex)
            {
                App.LogEvent("VeamPreviewPage: faststart remux error for " + Path.GetFileName(path) + ": " + ex.Message);
                // Any leftover temp file is removed; the original keeps its name unless the swap
                // above had already completed.
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
            }
        }

        // Stage "<item name>_thumbnail.jpg" in the package dir for video items: copied from a
        // cached sidecar next to the media file, or else extracted from the Shell thumbnail.
        private void EnsureThumbnailSidecar(SSPlayListItem item, string fullPkgDir)
        {
            try
            {
                // Only video extensions get a sidecar, and this list is wider than the one used
                // for faststart.
                if (!System.Text.RegularExpressions.Regex.IsMatch(Path.GetExtension(item.FilePath) ?? "", @"^\.(mp4|wmv|avi|mov|mts|mpg|mpeg|mkv|webm|flv|m4v)$",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    return;

                string fileName = Path.GetFileName(item.FilePath);
                // The sidecar is named after item.Name when set, otherwise after the file name:
                // Name "Intro" gives Intro_thumbnail.jpg, and no Name with clip.mp4 gives
                // clip.mp4_thumbnail.jpg. An existing sidecar is never overwritten.
                string itemName = !string.IsNullOrEmpty(item.Name) ? item.Name : fileName;
                string thumbDest = Path.Combine(fullPkgDir, itemName + "_thumbnail.jpg");
                if (File.Exists(thumbDest)) return;

                // The cached sidecar is looked for at the full media path plus "_thumbnail.jpg",
                // e.g. D:\v\clip.mp4_thumbnail.jpg.
                string thumbCached = item.FilePath + "_thumbnail.jpg";
                if (File.Exists(thumbCached))
                {
                    File.Copy(thumbCached, thumbDest);
                    App.LogEvent("VeamPreviewPage: staged thumbnail sidecar " + Path.GetFileName(thumbDest));
                    return;
                }

                // Otherwise the Windows Shell's extra-large thumbnail is encoded as JPEG; a null
                // bitmap produces no file and no log line.
                var shellFile = Microsoft.WindowsAPICodePack.Shell.ShellFile.FromFilePath(item.FilePath);
                var bitmapSource = shellFile.Thumbnail.ExtraLargeBitmapSource;
                if (bitmapSource != null)
                {
                    var encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource));
                    using (var fs = new FileStream(thumbDest, FileMode.Create))
                    {
                        encoder.Save(fs);
                    }
                    App.LogEvent("VeamPreviewPage: generated shell thumbnail sidecar " + Path.GetFileName(thumbDest));
                }
            }
            catch (Exception thumbEx)
            {
                App.LogEvent("VeamPreviewPage: EnsureThumbnailSidecar failed for " + Path.GetFileName(item.FilePath) + ": " + thumbEx.Message);
            }
        }

        private void CopyAvatarToPackageDir()
        {
            try
            {
                string pkgDir = _playlist.PackageDirectory;
                if (string.IsNullOrEmpty(pkgDir) || !Directory.Exists(pkgDir))
                    return;
                // The avatar is copied only when the package has none yet or the profile copy is
                // newer.
                string avatarSrc = App.GetUserProfileStoragePath() + "\\Avatar.jpg";
                if (!File.Exists(avatarSrc)) return;
                string avatarDst = pkgDir + "Avatar.jpg";
                if (File.Exists(avatarDst))
                {
                    // Equal or older timestamps skip the copy; a newer source overwrites the
                    // package copy.
                    if (File.GetLastWriteTime(avatarSrc) <= File.GetLastWriteTime(avatarDst))
                        return;
                }
                File.Copy(avatarSrc, avatarDst, true);
            }
            catch (Exception ex)
            {
                App.LogEvent("VeamPreviewPage: avatar copy failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Values are found by plain string search, not a JSON parser: for each key the first
        /// quoted string after the key and its colon is taken. E.g. {"type":"ended","state":"done"}
        /// gives type "ended" and detail "done"; detail goes only to the log, and subscribers get
        /// the raw message.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // A message posted as anything other than a string makes this call throw, which
                // ends in the catch below.
                string json = e.TryGetWebMessageAsString();
                if (string.IsNullOrEmpty(json)) return;
                string type = "";
                string detail = "";
                if (json.Contains("\"type\""))
                {
                    int keyPos = json.IndexOf("\"type\"");
                    // keyPos + 7 skips the quoted 6-character type key and the colon, so the
                    // search starts at or before the value's opening quote.
                    int open = json.IndexOf("\"", keyPos + 7);
                    int close = json.IndexOf("\"", open + 1);
                    if (open >= 0 && close > open)
                        type = json.Substring(open + 1, close - open - 1);
                }
                if (json.Contains("\"state\""))
                {
                    int keyPos = json.IndexOf("\"state\"");
                    // Same scheme for the state key, which is one character longer, hence + 8.
                    int open = json.IndexOf("\"", keyPos + 8);
                    int close = json.IndexOf("\"", open + 1);
                    if (open >= 0 && close > open)
                        detail = json.Substring(open + 1, close - open - 1);
                }
                App.LogEvent("VeamPreviewPage JS: " + type + " " + detail);
                PlayerMessage?.Invoke(type, json);
            }
            catch (Exception ex)
            {
                App.LogEvent("VeamPreviewPage WebMessage error: " + ex.Message);
            }
        }

        /// <summary>
        /// Handlers are detached first so nothing raises into this page during teardown; clearing
        /// the mapping has its own try, so a failure there still lets navigation and disposal run.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                if (_webViewInitialized && PreviewBrowser?.CoreWebView2 != null)
                {
                    PreviewBrowser.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                    PreviewBrowser.CoreWebView2.ProcessFailed -= CoreWebView2_ProcessFailed;
                    // Remove the virtual host mapping so WebView2 releases its hold on the
                    // package files. Clear mapping BEFORE the browser navigates to a blank page.
                    try
                    {
                        PreviewBrowser.CoreWebView2.ClearVirtualHostNameToFolderMapping(VirtualHost);
                        App.LogEvent("VeamPreviewPage: cleared virtual host mapping");
                    }
                    catch (Exception clearEx)
                    {
                        App.LogEvent("VeamPreviewPage: clear host mapping error: " + clearEx.Message);
                    }
                    PreviewBrowser.CoreWebView2.NavigateToString("<html><body></body></html>");
                }
                // Dispose the control so the native WebView2 process releases its file handles.
                try { PreviewBrowser?.Dispose(); }
                catch { /* disposing a broken control */ }
            }
            catch (Exception ex)
            {
                App.LogEvent("VeamPreviewPage: cleanup error: " + ex.Message);
            }
        }
    }
}
