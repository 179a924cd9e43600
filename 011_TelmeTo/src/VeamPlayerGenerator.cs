/*
 * Builds a single self-contained HTML player page for a package and writes it as player.html in
 * the package's working folder. GeneratePlayerFiles first swaps in a theme derived from the
 * playlist. It then assembles fixed markup, a window.__VEAM_DATA__ block produced by
 * BuildEmbeddedJson, a stylesheet and four script blocks, writes the file with a short retry, and
 * restores the previous theme. BuildEmbeddedJson uses the Resolve* helpers and BuildCdnUrl to turn
 * each playlist item into either a path relative to the package folder or a bucket URL. The
 * stylesheet and scripts are read from a source folder found near the executable, and any file
 * that can't be read there falls back to the copy held in this class.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace TelmeTo
{
    /// <summary>
    /// The only state is the cached folder in _player2Dir and the shared HtmlThemeInfo.Current,
    /// which is replaced only while a page is being built. The public methods return a file path or
    /// null, never the HTML text.
    /// </summary>
    public static class VeamPlayerGenerator
    {
        /// <summary>
        /// Prefix for every CDN URL built here: the package store's bucket (setting TelmeToS3ServiceUrl,
        /// path style; AWS when empty). Avatars go under "&lt;ownerId&gt;/userprofile/" and
        /// package files under "&lt;ownerId&gt;/playlists/&lt;playlistId&gt;/". The embedded player
        /// and API scripts are given the same base.
        /// </summary>
        private static string CdnBase { get { return S3.S3URL.GetBucketRootURL("telmeto"); } }
        /// <summary>
        /// Cache for GetPlayer2Dir. It is null until the first probe, then either the folder path
        /// ending in a directory separator or an empty string meaning no folder was found. Nothing
        /// resets it, so a folder that appears later in the same process is not picked up.
        /// </summary>
        private static string _player2Dir;

        // Generate the Mitaren player files for a package WITHOUT showing the Windows
        // preview dialog. Returns the path to player.html or null on error.
        public static string GeneratePlayerFiles(SSPlayList playlist, Action<string> logEvent = null,
            bool hasPrevVeam = false, bool hasNextVeam = false, string prevVeamTitle = "", string nextVeamTitle = "",
            string prevVeamThumbnailUrl = "", string nextVeamThumbnailUrl = "")
        {
            // Convenience overload that discards the error text and returns the same path or null
            // as the overload below. A caller that must tell the user why generation failed needs
            // that overload instead.
            string _; return GeneratePlayerFiles(playlist, logEvent, out _, hasPrevVeam, hasNextVeam, prevVeamTitle, nextVeamTitle, prevVeamThumbnailUrl, nextVeamThumbnailUrl);
        }

        // Same as above but surfaces an actionable error string (e.g. a file lock) so the
        // preview window can tell the user instead of silently failing.
        public static string GeneratePlayerFiles(SSPlayList playlist, Action<string> logEvent, out string error,
            bool hasPrevVeam = false, bool hasNextVeam = false, string prevVeamTitle = "", string nextVeamTitle = "",
            string prevVeamThumbnailUrl = "", string nextVeamThumbnailUrl = "")
        {
            // Cleared first because an out parameter must be assigned on every path. Each failure
            // path below overwrites it before returning null, and the success path leaves it null.
            error = null;
            // A null playlist is rejected before the theme swap, so this path has nothing to
            // restore.
            if (playlist == null) { error = "No package to preview (playlist is null)."; return null; }

            // Temporarily switch the current theme to the playlist's own theme values
            // while the page is generated; the previous theme is restored afterwards.
            HtmlThemeInfo _prev = HtmlThemeInfo.Current;
            // Missing theme values fall back to the same defaults that BuildEmbeddedJson writes
            // into themeMode and accentColor, so the generated CSS and the embedded data agree.
            string resolvedAccent = playlist.ThemeAccentColor ?? "#0000FF";
            // Only the exact lower-case string "dark", or a null ThemeMode, selects the dark
            // palette. "light", "Dark" or any other value gives the light colours.
            bool resolvedIsDark = (playlist.ThemeMode ?? "dark") == "dark";
            // Background and text colours are fixed per mode; only the accent comes from the
            // playlist.
            string resolvedBg    = resolvedIsDark ? "#0a0a14" : "#f0f1f6";
            string resolvedText  = resolvedIsDark ? "#e0e0e8" : "#333333";
            // This must be set before any HTML is built, because GetPlayerCss and the theme-color
            // meta tag both read HtmlThemeInfo.Current. The finally block puts _prev back however
            // the try block is left.
            HtmlThemeInfo.Current = HtmlThemeInfo.CreateFromColors(resolvedIsDark, resolvedBg, resolvedText, resolvedAccent);

            // Everything from here runs under the swapped theme. Early returns inside this block
            // still pass through the finally. Exceptions that the write loop does not handle are
            // turned into an error string by the outer catch.
            try
            {
                string packageDir = playlist.PackageDirectory;
                // An empty working folder is reported as an error rather than thrown, and
                // generation stops before any markup is built.
                if (string.IsNullOrEmpty(packageDir)) { error = "This package has no working folder yet (PackageDirectory is empty), so the player can't be generated."; if (logEvent != null) logEvent("VeamPlayerGenerator: PackageDirectory is null/empty, skipping."); return null; }
                // The folder is created when it is missing so the write below has somewhere to go.
                // A failure here, such as an invalid path, ends in the outer catch.
                if (!Directory.Exists(packageDir))
                    Directory.CreateDirectory(packageDir);

                // The file name is appended directly, so PackageDirectory is expected to end with
                // a directory separator. For example, "pkg\" gives "pkg\player.html".
                string playerPath = packageDir + "player.html";
                // The first call searches for the source folder and caches the result, so the
                // Get*Css and Get*Js calls below reuse it without probing again.
                string p2 = GetPlayer2Dir();
                // An empty folder result means every part of the page comes from the copies held
                // in this class.
                if (logEvent != null) logEvent("VeamPlayerGenerator: generating player.html... Player2 source: " + (string.IsNullOrEmpty(p2) ? "(not found — using embedded)" : p2));

                // The page is built as one string in a fixed order: head meta tags and stylesheet,
                // static containers, then five script blocks. Element ids and classes written here
                // (cover-page, veam-playback, info-btn, datasheet-overlay, the veam-nav buttons)
                // must match what the scripts look up. The scripts test each lookup and skip their
                // work when an element is absent.
                var sb = new StringBuilder();
                sb.AppendLine("<!DOCTYPE html>");
                sb.AppendLine("<html lang=\"en\">");
                sb.AppendLine("<head>");
                sb.AppendLine("<meta charset=\"utf-8\" />");
                // The viewport tag makes the vw, vh and clamp() sizes in the stylesheet follow the
                // device width on phones.
                sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
                // The subject is HTML-encoded, with a fixed fallback when Subject is null. The
                // player script later sets document.title again from the embedded data.
                sb.AppendLine("<title>" + Esc(playlist.Subject ?? "Mitaren") + " - Mitaren</title>");
                // theme-color follows the background chosen above, e.g. "#0a0a14" for dark.
                sb.AppendLine("<meta name=\"theme-color\" content=\"" + Esc(HtmlThemeInfo.Current.BackgroundColor) + "\">");
                sb.AppendLine("<meta name=\"apple-mobile-web-app-capable\" content=\"yes\">");
                sb.AppendLine("<meta name=\"apple-mobile-web-app-status-bar-style\" content=\"black-translucent\">");
                sb.AppendLine("<style>");
                // GetPlayerCss appends the current theme's variables to whichever stylesheet it
                // returns, so the page carries the palette resolved above.
                sb.Append(GetPlayerCss());
                sb.AppendLine("</style>");
                sb.AppendLine("</head>");
                sb.AppendLine("<body>");

                // The embedded stylesheet hides this header with its .player-header rule.
                sb.AppendLine("<div class=\"player-header\">");
                sb.AppendLine("<span class=\"title\">Mitaren Player</span>");
                sb.AppendLine("</div>");

                // Starts hidden. The player script hides it again when it shows the cover or
                // starts playback.
                sb.AppendLine("<div id=\"loading-state\" class=\"loading-state\" style=\"display:none\">Loading...</div>");
                // Empty at load. The player script fills it with the cover from the embedded data,
                // and after the last item with the ending page.
                sb.AppendLine("<div id=\"cover-page\" class=\"cover-page\"></div>");

                // Playback viewport. Navigator.init in the engine script finds each child below by
                // class name, and the item templates render into .veam-content. Navigator shows
                // this viewport when playback starts and hides it on stop.
                sb.AppendLine("<div id=\"veam-playback\" class=\"veam-playback\" style=\"display:none\">");
                // Both arrows stay hidden until Navigator._updateNav shows them: previous only
                // after the first item, next only before the last.
                sb.AppendLine("<button class=\"veam-nav-prev\" style=\"display:none\" title=\"Previous\">&#10094;</button>");
                sb.AppendLine("<button class=\"veam-nav-next\" style=\"display:none\" title=\"Next\">&#10095;</button>");
                // Navigator writes "n / total" here and hides the counter for single-item
                // playlists.
                sb.AppendLine("<div class=\"veam-item-counter\" style=\"display:none\"></div>");
                // Navigator labels the current item as an external link, YouTube stream, local
                // file or cloud stream and sets the matching colour class.
                sb.AppendLine("<div class=\"veam-stream-indicator\" style=\"display:none\"></div>");
                // Calls Navigator.stop, which destroys the current item and shows the cover again;
                // the Escape key does the same during playback.
                sb.AppendLine("<button class=\"veam-nav-stop\" title=\"Back to cover\">&#10005;</button>");
                // Emptied and refilled on every item change by the active template.
                sb.AppendLine("<div class=\"veam-content\"></div>");
                sb.AppendLine("</div>");

                // The inline handler checks that VeamPlayer exists, so a click before the player
                // script has run does nothing instead of throwing. Outside preview mode the player
                // script hides this button.
                sb.AppendLine("<button id=\"theme-toggle\" class=\"theme-toggle\" title=\"Theme settings\" onclick=\"if(window.VeamPlayer)VeamPlayer.toggleTheme()\">");
                sb.AppendLine("<svg viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\">");
                sb.AppendLine("<path d=\"M9 21h6v-1H9v1zm3-19C8.14 2 5 5.14 5 9c0 2.38 1.19 4.47 3 5.74V17c0 .55.45 1 1 1h6c.55 0 1-.45 1-1v-2.26c1.81-1.27 3-3.36 3-5.74 0-3.86-3.14-7-7-7zm2.85 11.1l-.85.6V16h-4v-2.3l-.85-.6A4.997 4.997 0 0 1 7 9c0-2.76 2.24-5 5-5s5 2.24 5 5c0 1.63-.8 3.16-2.15 4.1z\"/>");
                sb.AppendLine("</svg>");
                sb.AppendLine("</button>");

                // The data sheet script attaches the click handler. Navigator hides this button
                // during playback and shows it again on stop.
                sb.AppendLine("<button id=\"info-btn\" class=\"info-btn\" title=\"Veam Data Sheet\">i</button>");

                // Hidden until the data sheet script adds the .active class. That script rebuilds
                // .datasheet-body from VeamPlayer.data every time the overlay opens.
                sb.AppendLine("<div id=\"datasheet-overlay\" class=\"datasheet-overlay\">");
                sb.AppendLine("<div class=\"datasheet-header\">");
                sb.AppendLine("<h2>Veam Data Sheet</h2>");
                sb.AppendLine("<button id=\"datasheet-close\" class=\"datasheet-close\" title=\"Close\">&times;</button>");
                sb.AppendLine("</div>");
                sb.AppendLine("<div class=\"datasheet-body\"></div>");
                sb.AppendLine("</div>");

                // The data block must precede the player script, because the player's init copies
                // from window.__VEAM_DATA__. Its presence also enables the player's preview-only
                // paths, such as the modify and share buttons that post messages to the host.
                sb.AppendLine("<script>");
                sb.Append("window.__VEAM_DATA__ = ");
                // When an item carries Info, this value is a JavaScript expression rather than
                // strict JSON, because that field is emitted as a JSON.parse call.
                sb.Append(BuildEmbeddedJson(playlist, logEvent, hasPrevVeam, hasNextVeam, prevVeamTitle, nextVeamTitle, prevVeamThumbnailUrl, nextVeamThumbnailUrl));
                sb.AppendLine(";");
                sb.AppendLine("</script>");

                // The embedded copy assigns window.VeamAPI and window.VeamWheel only when they are
                // not already defined.
                sb.AppendLine("<script>");
                sb.Append(GetVeamApiJs());
                sb.AppendLine("</script>");

                // The player script comes before the engine. Inline body scripts run while
                // document.readyState is still "loading", so both defer start-up to
                // DOMContentLoaded, by which time every block has run. The player also polls for
                // window.VeamEngine every 50 ms, so this order does not break start-up.
                sb.AppendLine("<script>");
                sb.Append(GetPlayerJs());
                sb.AppendLine("</script>");

                // Defines window.VeamEngine, which the player's play, stop and playlist-end
                // handling call into.
                sb.AppendLine("<script>");
                sb.Append(GetEngineJs());
                sb.AppendLine("</script>");

                // Placed last. It reads VeamPlayer.data only when the sheet is opened, by which
                // point the player script has defined it.
                sb.AppendLine("<script>");
                sb.Append(GetDataSheetJs());
                sb.AppendLine("</script>");

                sb.AppendLine("</body>");
                sb.AppendLine("</html>");

                string playerHtml = sb.ToString();

                // Retry the write a few times — a previous preview can still
                // hold player.html open for a moment after it's closed.
                Exception lastWriteError = null;
                // Up to three attempts. Only IOException is retried; other errors such as
                // UnauthorizedAccessException skip the retry and go to the outer catch.
                for (int attempt = 1; attempt <= 3; attempt++)
                {
                    // Each attempt writes the same string built above; nothing is regenerated
                    // between attempts.
                    try
                    {
                        // Replaces any existing player.html. Encoding.UTF8 writes a byte-order
                        // mark before the text, which matches the utf-8 charset declared in the
                        // head.
                        File.WriteAllText(playerPath, playerHtml, Encoding.UTF8);
                        if (logEvent != null) logEvent("VeamPlayerGenerator: player.html written (attempt " + attempt + ") at " + playerPath);
                        // Returning from inside the try still runs the outer finally, so the theme
                        // is restored on success too.
                        return playerPath;
                    }
                    catch (IOException ioEx)
                    {
                        // Kept so the final error can quote the last failure's message.
                        lastWriteError = ioEx;
                        if (logEvent != null) logEvent("VeamPlayerGenerator: write attempt " + attempt + " failed (IOException): " + ioEx.Message);
                        // Waits 150 ms after the first failure and 300 ms after the second. No
                        // wait follows the third attempt, so at most 450 ms is added before giving
                        // up.
                        if (attempt < 3) System.Threading.Thread.Sleep(150 * attempt);
                    }
                }
                // Reached only after three caught IOExceptions. The message tells the user the
                // file may still be held by another preview and asks them to retry.
                error = "Couldn't write player.html (" + (lastWriteError != null ? lastWriteError.Message : "file is locked") + "). Another preview may still be open — try again in a moment.";
                if (logEvent != null) logEvent("VeamPlayerGenerator: all write attempts failed for " + playerPath);
                return null;
            }
            catch (Exception ex)
            {
                // Any failure not handled above, including one thrown while building the HTML,
                // ends here. The caller gets the exception type name and message; the log gets the
                // full exception text including the stack trace.
                error = ex.GetType().Name + ": " + ex.Message;
                if (logEvent != null) logEvent("VeamPlayerGenerator error: " + ex);
                return null;
            }
            finally
            {
                // Restores the caller's theme whether generation succeeded, returned early or
                // threw, so HtmlThemeInfo.Current is swapped only for the duration of this call.
                HtmlThemeInfo.Current = _prev;
            }
        }

        // ----------------------------------------------------------------
        // Embedded data JSON
        // ----------------------------------------------------------------
        private static string BuildEmbeddedJson(SSPlayList playlist, Action<string> logEvent = null,
            bool hasPrevVeam = false, bool hasNextVeam = false, string prevVeamTitle = "", string nextVeamTitle = "",
            string prevVeamThumbnailUrl = "", string nextVeamThumbnailUrl = "")
        {
            // Builds, by string concatenation, the object assigned to window.__VEAM_DATA__. Every
            // string passes through JsonStr, so nulls become "" and characters that could end the
            // string or the script element are escaped. Keys match the PlayerData fields the
            // embedded player copies; that copy drops keys it does not list, such as hasPrev and
            // the neighbour thumbnails. Items, recipients and share options become arrays, each
            // using a first-element flag to place commas.
            var sb = new StringBuilder();
            sb.Append("{");
            sb.Append("\"subject\":" + JsonStr(playlist.Subject));
            // description is taken from playlist.Tag.
            sb.Append(",\"description\":" + JsonStr(playlist.Tag));
            // The data sheet shows ownerEmail only when it is non-empty. On the cover, the first
            // letter of ownerName becomes the avatar placeholder.
            sb.Append(",\"ownerName\":" + JsonStr(playlist.OwnerName));
            sb.Append(",\"ownerEmail\":" + JsonStr(playlist.OwnerEmail));
            sb.Append(",\"ownerId\":" + JsonStr(playlist.OwnerID));
            // playlistId and packageId both carry playlist.ID, and the data sheet shows both.
            sb.Append(",\"playlistId\":" + JsonStr(playlist.ID));
            sb.Append(",\"packageId\":" + JsonStr(playlist.ID));
            // version is a fixed "2" for every package.
            sb.Append(",\"version\":\"2\"");
            // dateCreated is the time of generation in UTC, in the sortable "s" pattern (date, a
            // "T", then the time, with no zone suffix). It is not the package's creation time.
            sb.Append(",\"dateCreated\":" + JsonStr(DateTime.UtcNow.ToString("s")));
            // threadId is copied into PlayerData but not shown by the embedded data sheet.
            sb.Append(",\"threadId\":" + JsonStr(playlist.ThreadID));
            // autoPlay is always true here. The embedded player's init chooses between showing the
            // cover and starting at once by item count, not by this flag.
            sb.Append(",\"autoPlay\":true");

            string channelName = "";
            // Only the first channel is used. A null or empty list leaves channelName empty, and
            // the cover then omits its channel box.
            if (playlist.Channels != null && playlist.Channels.Count > 0)
                channelName = playlist.Channels[0];
            sb.Append(",\"channelName\":" + JsonStr(channelName));
            // The neighbouring-package URLs are written empty. Only titles, thumbnails and the
            // hasPrev/hasNext flags come from the caller, with null titles and thumbnails written
            // as "".
            sb.Append(",\"nextVeamUrl\":\"\"");
            sb.Append(",\"nextVeamTitle\":" + JsonStr(nextVeamTitle ?? ""));
            sb.Append(",\"nextVeamThumbnailUrl\":" + JsonStr(nextVeamThumbnailUrl ?? ""));
            sb.Append(",\"prevVeamUrl\":\"\"");
            sb.Append(",\"prevVeamTitle\":" + JsonStr(prevVeamTitle ?? ""));
            sb.Append(",\"prevVeamThumbnailUrl\":" + JsonStr(prevVeamThumbnailUrl ?? ""));
            // Booleans are written bare so they parse as true and false rather than strings.
            sb.Append(",\"hasPrev\":" + (hasPrevVeam ? "true" : "false"));
            sb.Append(",\"hasNext\":" + (hasNextVeam ? "true" : "false"));

            // Thumbnail (cover image)
            string thumbUrl = ResolveThumbnailUrl(playlist);
            // An empty result makes the cover draw its placeholder block instead of an image.
            sb.Append(",\"thumbnailUrl\":" + JsonStr(thumbUrl));

            // Avatar — prefer local Avatar.jpg file, fall back to CDN
            string avatarUrl = "";
            // Built before the emptiness check. With a null PackageDirectory, concatenation gives
            // just "Avatar.jpg", but the short-circuit below keeps that bare name from being
            // tested against the process's working folder.
            string localAvatar = playlist.PackageDirectory + "Avatar.jpg";
            // A local Avatar.jpg is referenced by bare name because player.html is written to the
            // same folder. Without it the bucket copy is used, and with no owner id avatarUrl
            // stays empty.
            if (!string.IsNullOrEmpty(playlist.PackageDirectory) && File.Exists(localAvatar))
                avatarUrl = "Avatar.jpg";
            else if (!string.IsNullOrEmpty(playlist.OwnerID))
                avatarUrl = CdnBase + playlist.OwnerID + "/userprofile/Avatar.jpg";
            sb.Append(",\"avatarUrl\":" + JsonStr(avatarUrl));

            // Items
            sb.Append(",\"items\":[");
            // Counts every item, including companion thumbnails that are skipped below, so the
            // summary log can compare the total with the included count.
            int itemCount = playlist.PlayListItems?.Count ?? 0;
            int skippedThumbs = 0;
            int includedCount = 0;
            if (playlist.PlayListItems != null)
            {
                bool first = true;
                foreach (var item in playlist.PlayListItems)
                {
                    // An item without a Name takes the file name from FilePath. FileInfo throws on
                    // malformed paths, so such a failure is swallowed and the name stays empty.
                    string name = item.Name ?? "";
                    if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(item.FilePath))
                    {
                        try { name = new FileInfo(item.FilePath).Name; } catch { }
                    }

                    // Companion thumbnail images are dropped from the list. This covers any name
                    // containing "_thumbnail.jpg" in any letter case, such as
                    // "talk.mp4_thumbnail.jpg". They still serve as thumbnails through
                    // ResolveItemThumbnail.
                    if (name.IndexOf("_thumbnail.jpg", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Counted only for the summary log.
                        skippedThumbs++;
                        if (logEvent != null) logEvent("VeamPlayerGenerator: skipping thumbnail item: " + name);
                        continue;
                    }

                    // A comma goes before every element except the first. A skipped item never
                    // clears first, so a skipped leading item leaves no stray comma.
                    if (!first) sb.Append(",");
                    first = false;

                    // A client-supplied FileType is kept only if KnownFileTypes contains it,
                    // compared case-insensitively. Otherwise the type is detected from the name or
                    // URL; for example, FileType "spreadsheet" with name "a.mp3" gives "audio".
                    string fileType = !string.IsNullOrEmpty(item.FileType) && IsKnownFileType(item.FileType)
                        ? item.FileType
                        : DetectFileType(name, item.URL);
                    // Per-item thumbnail, resolved in the local-then-bucket order that
                    // ResolveItemThumbnail defines.
                    string itemThumb = ResolveItemThumbnail(playlist, item, name);
                    sb.Append("{");
                    sb.Append("\"name\":" + JsonStr(name));
                    sb.Append(",\"url\":" + JsonStr(item.URL));
                    sb.Append(",\"type\":" + JsonStr(fileType));
                    sb.Append(",\"description\":" + JsonStr(item.Description));
                    // Size is written as a string: FileSize when positive, otherwise the local
                    // file's length, otherwise "". The scripts parse it with parseInt, and an
                    // empty value hides the size line.
                    sb.Append(",\"size\":" + JsonStr(item.FileSize > 0 ? item.FileSize.ToString() : GetLocalFileSize(item.FilePath)));
                    sb.Append(",\"thumbnailUrl\":" + JsonStr(itemThumb));
                    // downloadUrl, htmlPath and pdfPath pass through unchanged. The embedded file
                    // template uses downloadUrl only when cdnUrl is empty.
                    sb.Append(",\"downloadUrl\":" + JsonStr(item.DownloadURL));
                    sb.Append(",\"htmlPath\":" + JsonStr(item.HtmlFilePath));
                    sb.Append(",\"pdfPath\":" + JsonStr(item.PdfFilePath));

                    // YouTube is detected by a substring anywhere in the URL. Such items get no
                    // local or bucket address, so cdnUrl stays empty and the video template falls
                    // back to item.url.
                    bool isYouTube = !string.IsNullOrEmpty(item.URL) && (item.URL.Contains("youtube.com") || item.URL.Contains("youtu.be"));
                    string localUri = "";
                    if (!isYouTube)
                    {
                        // cdnUrl holds a path relative to the package folder when the file exists
                        // on disk, and otherwise a bucket URL built from the item name. It stays
                        // empty when the file is absent and the name, owner id or playlist id is
                        // missing.
                        localUri = ResolveLocalFileUri(item, playlist.PackageDirectory);
                        if (string.IsNullOrEmpty(localUri))
                            localUri = BuildCdnUrl(playlist, name);
                    }
                    sb.Append(",\"cdnUrl\":" + JsonStr(localUri));

                    // Info is written as a JSON.parse call on its escaped text, so the browser
                    // rebuilds the object when the data script runs. The Info text must itself be
                    // valid JSON, or that script throws and window.__VEAM_DATA__ is never
                    // assigned.
                    if (!string.IsNullOrEmpty(item.Info))
                        sb.Append(",\"info\":JSON.parse(" + JsonStr(item.Info) + ")");
                    sb.Append("}");
                    includedCount++;
                    // includedCount grows only for items actually written, and numbers them from 1
                    // in the log.
                    if (logEvent != null) logEvent("VeamPlayerGenerator: included item #" + includedCount + ": " + name + " [" + fileType + "]");
                }
            }
            sb.Append("]");

            // For example, five items including one companion thumbnail log total=5 included=4
            // skippedThumbs=1.
            if (logEvent != null) logEvent("VeamPlayerGenerator: items total=" + itemCount + " included=" + includedCount + " skippedThumbs=" + skippedThumbs);

            // Recipients
            sb.Append(",\"recipients\":[");
            // Null Recipients or ShareOptions still produce empty arrays rather than a missing
            // key, so the scripts can read .length without checks.
            if (playlist.Recipients != null)
            {
                bool rFirst = true;
                foreach (var r in playlist.Recipients)
                {
                    if (!rFirst) sb.Append(",");
                    rFirst = false;
                    // Each recipient becomes an object with name and email. The data sheet shows
                    // the name, falling back to the email and then to "Unknown".
                    sb.Append("{\"name\":" + JsonStr(r.Name) + ",\"email\":" + JsonStr(r.EmailAddress) + "}");
                }
            }
            sb.Append("]");

            // ShareOptions
            sb.Append(",\"shareOptions\":[");
            if (playlist.ShareOptions != null)
            {
                bool soFirst = true;
                foreach (var so in playlist.ShareOptions)
                {
                    if (!soFirst) sb.Append(",");
                    soFirst = false;
                    // Share options are plain strings, each escaped through JsonStr.
                    sb.Append(JsonStr(so));
                }
            }
            sb.Append("]");

            // Theme info
            sb.Append(",\"themeMode\":" + JsonStr(playlist.ThemeMode ?? "dark"));
            // These use the same defaults as the theme chosen in GeneratePlayerFiles. The embedded
            // player sets themeMode as the data-theme attribute only when it is exactly "light" or
            // "dark".
            sb.Append(",\"accentColor\":" + JsonStr(playlist.ThemeAccentColor ?? "#0000FF"));

            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Chooses the cover image in this order. First, the playlist's Thumbnail as an http(s)
        /// URL, a file in the package folder, or an existing absolute path. Next, the first item's
        /// own thumbnail, its local file, or its bucket URL. Last, the Thumbnail's file name on the
        /// bucket. Returns "" when every step fails.
        /// </summary>
        private static string ResolveThumbnailUrl(SSPlayList playlist)
        {
            string thumb = playlist.Thumbnail;
            if (!string.IsNullOrEmpty(thumb))
            {
                // Any value starting with "http" in any case, https included, is returned
                // unchanged.
                if (thumb.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    return thumb;
                // Check if it's a local file in the package directory
                string localPath = playlist.PackageDirectory + thumb;
                // A relative name found in the package folder is returned as is, since the page is
                // written to that same folder. An absolute path found elsewhere is reduced to its
                // file name on the next lines.
                if (File.Exists(localPath))
                    return thumb; // relative path, served from same directory
                // If it's an absolute path, use just the filename
                if (File.Exists(thumb))
                    return Path.GetFileName(thumb);
            }

            // Fall back to first item's thumbnail, local file, or CDN
            if (playlist.PlayListItems != null && playlist.PlayListItems.Count > 0)
            {
                // Only the first item is considered as a fallback source.
                var firstItem = playlist.PlayListItems[0];
                string firstName = firstItem.Name ?? "";
                string itemThumb = ResolveItemThumbnail(playlist, firstItem, firstName);
                if (!string.IsNullOrEmpty(itemThumb)) return itemThumb;
                // Then try the actual image file itself
                string localUri = ResolveLocalFileUri(firstItem, playlist.PackageDirectory);
                // Used when the first item has no thumbnail of its own. The path comes back
                // relative to the package folder when the file lies inside it, otherwise as a bare
                // file name.
                if (!string.IsNullOrEmpty(localUri)) return localUri;
                // BuildCdnUrl needs a name plus both owner and playlist ids, and returns ""
                // otherwise, so the search continues to the last step.
                if (!string.IsNullOrEmpty(firstName))
                {
                    string cdn = BuildCdnUrl(playlist, firstName);
                    if (!string.IsNullOrEmpty(cdn)) return cdn;
                }
            }

            // If user set a thumbnail filename, try CDN
            if (!string.IsNullOrEmpty(thumb))
            {
                // Reached when nothing above returned. The bucket URL is built without checking
                // that the file exists there; a missing image is left for the browser to handle.
                string cdnThumb = BuildCdnUrl(playlist, Path.GetFileName(thumb));
                if (!string.IsNullOrEmpty(cdnThumb)) return cdnThumb;
            }

            // With "" the cover renders its placeholder block instead of an image.
            return "";
        }

        /// <summary>
        /// Chooses an item's thumbnail in this order. First, an explicit ThumbnailURL, used as a
        /// URL, a local name or a bucket name. Next, a "&lt;name&gt;_thumbnail.jpg" companion for
        /// common video formats, in the package folder or beside the source file. Then the image
        /// itself, if the item is an image found locally. Finally, a bucket URL for a video's
        /// companion or an image's own name. Returns "" when nothing applies.
        /// </summary>
        private static string ResolveItemThumbnail(SSPlayList playlist, SSPlayListItem item, string name)
        {
            if (!string.IsNullOrEmpty(item.ThumbnailURL))
            {
                if (item.ThumbnailURL.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    return item.ThumbnailURL;
                // Only the file name of a non-URL ThumbnailURL is kept, and it is looked for in
                // the package folder; for example, "media\a_thumb.jpg" becomes "a_thumb.jpg".
                string thumbName = Path.GetFileName(item.ThumbnailURL);
                if (File.Exists(playlist.PackageDirectory + thumbName))
                    return thumbName;
                // When the explicit thumbnail is not local, its bucket URL is returned straight
                // away. The companion and image checks below are therefore skipped for an item
                // whose ThumbnailURL has a file name, as long as owner and playlist ids are set.
                string cdnThumb = BuildCdnUrl(playlist, thumbName);
                if (!string.IsNullOrEmpty(cdnThumb)) return cdnThumb;
            }

            // Video items may have a companion _thumbnail.jpg that wasn't explicitly linked
            if (!string.IsNullOrEmpty(name) && System.Text.RegularExpressions.Regex.IsMatch(name, @"\.(mp4|wmv|avi|mov|mts)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                // The companion name keeps the video's extension: "clip.mp4" looks for
                // "clip.mp4_thumbnail.jpg". This is the same pattern BuildEmbeddedJson skips as a
                // list item.
                string videoThumbName = name + "_thumbnail.jpg";
                // Check package root first (backwards compat)
                if (File.Exists(playlist.PackageDirectory + videoThumbName))
                    return videoThumbName;
                // Check item's original source directory
                if (!string.IsNullOrEmpty(item.FilePath))
                {
                    // The second place searched is the folder the item's source file came from.
                    string itemDir = Path.GetDirectoryName(item.FilePath);
                    string itemThumb = Path.Combine(itemDir, videoThumbName);
                    if (File.Exists(itemThumb))
                    {
                        // A companion beside the source file is used only when it lies under the
                        // package folder, returned as a relative path with forward slashes. For
                        // example, package "C:\p\" and thumbnail
                        // "C:\p\media\clip.mp4_thumbnail.jpg" give "media/clip.mp4_thumbnail.jpg".
                        // Companions outside the package folder are ignored here.
                        string pkgFull = Path.GetFullPath(playlist.PackageDirectory);
                        string thumbFull = Path.GetFullPath(itemThumb);
                        if (thumbFull.StartsWith(pkgFull, StringComparison.OrdinalIgnoreCase))
                            return thumbFull.Substring(pkgFull.Length).Replace('\\', '/');
                    }
                }
            }

            // Image items: the image itself is the thumbnail if local
            if (!string.IsNullOrEmpty(name) && System.Text.RegularExpressions.Regex.IsMatch(name, @"\.(jpg|jpeg|png|gif|bmp|webp|svg)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                // An image item counts as its own thumbnail only if a file of that exact name is
                // in the package folder.
                if (File.Exists(playlist.PackageDirectory + name))
                    return name;
            }

            // Check if the item file itself is a local image
            if (!string.IsNullOrEmpty(item.FilePath) && File.Exists(item.FilePath))
            {
                // Falls back to the item's FilePath on disk and decides by extension alone,
                // returning just the file name.
                string ext = Path.GetExtension(item.FilePath).ToLowerInvariant();
                if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif" || ext == ".bmp" || ext == ".webp" || ext == ".svg")
                    return Path.GetFileName(item.FilePath);
            }

            // Last resort: builds bucket URLs from the name alone, without touching the disk.
            if (!string.IsNullOrEmpty(name))
            {
                // This list is wider than the local companion check above; it adds mpg, mpeg, mkv,
                // webm, flv, m4v and dvr-ms. Those videos can still get a bucket thumbnail URL
                // even though only mp4, wmv, avi, mov and mts companions are looked for locally.
                if (System.Text.RegularExpressions.Regex.IsMatch(name, @"\.(mp4|wmv|avi|mov|mts|mpg|mpeg|mkv|webm|flv|m4v|dvr-ms)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    // Returned without checking that the companion exists on the bucket.
                    string cdnThumb = BuildCdnUrl(playlist, name + "_thumbnail.jpg");
                    if (!string.IsNullOrEmpty(cdnThumb)) return cdnThumb;
                }
                // An image item's own bucket URL is used when none of the local checks found it.
                if (System.Text.RegularExpressions.Regex.IsMatch(name, @"\.(jpg|jpeg|png|gif|bmp|webp|svg)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    string cdnThumb = BuildCdnUrl(playlist, name);
                    if (!string.IsNullOrEmpty(cdnThumb)) return cdnThumb;
                }
            }
            // "" lets the templates skip the poster or cover art.
            return "";
        }

        /// <summary>
        /// Returns the length in bytes as a decimal string, or "" for an empty path, a missing file
        /// or a read failure.
        /// </summary>
        private static string GetLocalFileSize(string filePath)
        {
            // Checking existence first lets the common missing-file case return "" without raising
            // an exception.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return "";
            try
            {
                long size = new FileInfo(filePath).Length;
                return size.ToString();
            }
            catch { return ""; }
        }

        /// <summary>
        /// Returns the address the page can load the item's file from. When the file's full path
        /// starts with the full package path (compared case-insensitively), it returns the
        /// remainder with forward slashes; otherwise it returns just the file name. Returns "" when
        /// FilePath is empty or the file does not exist now, which callers treat as "not local" and
        /// move on to a bucket URL.
        /// </summary>
        private static string ResolveLocalFileUri(SSPlayListItem item, string packageDirectory = null)
        {
            if (!string.IsNullOrEmpty(item.FilePath) && File.Exists(item.FilePath))
            {
                if (!string.IsNullOrEmpty(packageDirectory))
                {
                    string filePath = Path.GetFullPath(item.FilePath);
                    string pkgDir = Path.GetFullPath(packageDirectory);
                    // A plain string prefix test on full paths. For example, package "C:\p\" and
                    // file "C:\p\sub\a.mp4" give "sub/a.mp4". GetFullPath normalises ".." segments
                    // first, so differently written paths to the same place still match.
                    if (filePath.StartsWith(pkgDir, StringComparison.OrdinalIgnoreCase))
                        return filePath.Substring(pkgDir.Length).Replace('\\', '/');
                }
                // A file outside the package folder, or any file when no package folder is given,
                // yields just its file name.
                return Path.GetFileName(item.FilePath);
            }
            return "";
        }

        /// <summary>
        /// For example, owner "u1", playlist "p9" and file "a.mp4" give CdnBase +
        /// "u1/playlists/p9/a.mp4". Returns "" when any of the three parts is empty.
        /// </summary>
        private static string BuildCdnUrl(SSPlayList playlist, string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(playlist.OwnerID) || string.IsNullOrEmpty(playlist.ID))
                return "";
            return CdnBase + playlist.OwnerID + "/playlists/" + playlist.ID + "/" + fileName;
        }

        /// <summary>
        /// Case-insensitive through the set's comparer, so "VIDEO" is accepted and kept exactly as
        /// written.
        /// </summary>
        private static bool IsKnownFileType(string fileType)
        {
            return KnownFileTypes.Contains(fileType);
        }

        /// <summary>
        /// Classifies by extension first and by URL second. Video, audio and image extensions come
        /// first; then YouTube URLs count as video and any other URL starting with "http" as a
        /// link. Everything else is a generic file.
        /// </summary>
        private static string DetectFileType(string name, string url)
        {
            string check = (name ?? url ?? "").ToLower();
            // This list is narrower than the thumbnail helpers' list: .mkv, .m4v and .mpeg are
            // absent, so such items become "file" and are shown as downloads.
            if (System.Text.RegularExpressions.Regex.IsMatch(check, @"\.(mp4|wmv|avi|mov|mts|flv|mpg|webm)$"))
                return "video";
            // Any of these becomes "audio", which the player renders with its spectrum visualiser
            // template.
            if (System.Text.RegularExpressions.Regex.IsMatch(check, @"\.(mp3|wav|ogg|m4a|flac|aac|wma|opus)$"))
                return "audio";
            // svg is absent here although the thumbnail helpers accept it. So "a.svg" becomes
            // "link" when its URL starts with "http", and "file" otherwise.
            if (System.Text.RegularExpressions.Regex.IsMatch(check, @"\.(jpg|jpeg|png|gif|bmp|webp)$"))
                return "image";
            // Tested on the URL as given rather than on check, because check holds the name
            // whenever one exists.
            if (!string.IsNullOrEmpty(url) && (url.Contains("youtube.com") || url.Contains("youtu.be")))
                return "video";
            // Any other http or https URL becomes a link, which the player shows in a sandboxed
            // iframe.
            if (!string.IsNullOrEmpty(url) && url.StartsWith("http"))
                return "link";
            // The fallback type, rendered by the player as an icon with a download button.
            return "file";
        }

        /// <summary>
        /// Returns a double-quoted literal valid both as JSON and as JavaScript; null gives "".
        /// </summary>
        private static string JsonStr(string s)
        {
            if (s == null) return "\"\"";
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t")
                .Replace("<", "\\u003c").Replace(">", "\\u003e").Replace("&", "\\u0026")
                .Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029") + "\"";
        }

        /// <summary>
        /// HTML-encodes for use in element text and attribute values; null becomes an empty string.
        /// </summary>
        private static string Esc(string s)
        {
            // HttpUtility.HtmlEncode encodes <, >, &, double quotes and apostrophes.
            return HttpUtility.HtmlEncode(s ?? "");
        }

        // ================================================================
        // Read Player2 source files from disk (so CSS/JS stay in one place)
        // Falls back to the embedded copies if the files aren't found.
        // ================================================================

        private static string GetPlayer2Dir()
        {
            // Searches for the source folder relative to the application's base directory, trying
            // three, two and then four levels up, and caches the first one that exists. Any
            // exception during the search is swallowed and recorded as not found.
            if (_player2Dir != null) return _player2Dir;
            try
            {
                // BaseDirectory is the application's own folder, not the current working
                // directory, so the result does not depend on where the process was launched from.
                string exeDir = AppDomain.CurrentDomain.BaseDirectory;
                // Order matters: the first existing candidate wins, so when several exist the
                // three-level one is used.
                string[] candidates = {
                    @"..\..\..\Calrorio.Web\Players\Player2",
                    @"..\..\Calrorio.Web\Players\Player2",
                    @"..\..\..\..\Calrorio.Web\Players\Player2"
                };
                foreach (string rel in candidates)
                {
                    // GetFullPath collapses the ".." parts. For example, base "app\bin\Debug\"
                    // with the two-level candidate resolves to a folder under "app\".
                    string full = Path.GetFullPath(Path.Combine(exeDir, rel));
                    if (Directory.Exists(full))
                    {
                        // The trailing separator keeps the cached value usable both with
                        // Path.Combine and with plain concatenation.
                        _player2Dir = full + Path.DirectorySeparatorChar;
                        return _player2Dir;
                    }
                }
            }
            catch { }
            // An empty string, not null, marks a finished search that found nothing, so the check
            // at the top stops later calls from searching again.
            _player2Dir = "";
            return _player2Dir;
        }

        /// <summary>
        /// Returns the file's text, or null when there is no folder, no such file or a read error.
        /// On null, each Get* method uses its own copy, so a folder holding only some of the files
        /// gives a page that mixes disk and in-class parts. The folder is cached, but the file
        /// itself is read again on every call.
        /// </summary>
        private static string TryReadPlayer2File(string relativePath)
        {
            string dir = GetPlayer2Dir();
            // With no source folder, null is returned before any path is built.
            if (string.IsNullOrEmpty(dir)) return null;
            try
            {
                string full = Path.Combine(dir, relativePath);
                // relativePath uses backslashes, such as "css\player.css", and is combined with
                // the cached folder.
                if (File.Exists(full)) return File.ReadAllText(full, Encoding.UTF8);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns the stylesheet for the page, always followed or interleaved with the current
        /// theme's CSS variables.
        /// </summary>
        private static string GetPlayerCss()
        {
            // Read before the file so that both branches use the theme that GeneratePlayerFiles
            // put in place.
            HtmlThemeInfo theme = HtmlThemeInfo.Current;
            string fromFile = TryReadPlayer2File(@"css\player.css");
            if (fromFile != null)
                return fromFile + "\n" + theme.GetCssVariables();

            // A verbatim string, so every doubled quote inside stands for one quote in the output,
            // as in the light-mode selector near the end. The theme variables are spliced in right
            // after the reset rule, so every rule below can use them. The html[data-theme="light"]
            // block at the end overrides a set of them once the player script sets that attribute.
            // Media queries at 640px and 360px shrink the cover, navigation buttons and theme
            // button on narrow screens.
            return @"
*, *::before, *::after { box-sizing: border-box; margin: 0; padding: 0; }
" + theme.GetCssVariables() + @"
html, body { height: 100%; font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif; background: var(--bg-primary); color: var(--text-primary); }
.player-header { display: none; }
.cover-page { display: flex; flex-direction: column; align-items: center; justify-content: center; min-height: 100vh; padding: 3vw 5vw 2vw; text-align: center; position: relative; }
.cover-thumbnail { width: 100%; max-width: 90vw; max-height: 35vh; object-fit: contain; border-radius: 12px; border: 1px solid var(--border-subtle); background: rgba(255,255,255,0.02); margin-bottom: 16px; box-shadow: 0 12px 60px rgba(0,0,0,0.5); }
.cover-thumbnail-placeholder { width: 100%; max-width: 90vw; height: 25vh; border-radius: 12px; border: 1px solid var(--border-subtle); background: rgba(255,255,255,0.02); margin-bottom: 16px; display: flex; align-items: center; justify-content: center; color: var(--text-muted); font-size: 72px; }
.cover-subject { font-size: clamp(24px, 5vw, 42px); font-weight: 700; color: var(--text-heading); margin-bottom: 12px; max-width: 90vw; line-height: 1.2; }
.cover-description { font-size: clamp(14px, 2.5vw, 18px); color: var(--text-muted); margin-bottom: 16px; max-width: 80vw; line-height: 1.5; }
.cover-owner { display: flex; align-items: center; gap: 12px; margin-bottom: 32px; }
.cover-avatar { width: 44px; height: 44px; border-radius: 50%; border: 2px solid var(--border-accent); object-fit: cover; background: rgba(255,255,255,0.05); }
.cover-avatar-placeholder { width: 44px; height: 44px; border-radius: 50%; border: 2px solid var(--border-accent); background: var(--accent-subtle); display: flex; align-items: center; justify-content: center; color: var(--text-accent); font-size: 18px; font-weight: 600; }
.cover-owner-name { font-size: 15px; font-weight: 500; color: var(--text-primary); }
.cover-play-btn { position: relative; display: inline-flex; align-items: center; gap: 14px; padding: 22px 60px; border-radius: 50px; border: 1px solid var(--accent-border); background: linear-gradient(135deg, var(--accent-1) 0%, var(--accent-3) 50%, var(--accent-4) 100%); color: #fff; font-size: clamp(17px, 2.5vw, 22px); font-weight: 700; cursor: pointer; letter-spacing: 1px; min-width: 210px; justify-content: center; overflow: hidden; z-index: 1; text-shadow: 0 2px 12px rgba(0,0,0,0.8); box-shadow: 0 0 30px var(--accent-glow), 0 4px 20px rgba(0,0,0,0.4), inset 0 1px 0 rgba(255,255,255,0.15); transition: transform 0.35s cubic-bezier(0.34, 1.56, 0.64, 1), box-shadow 0.35s ease; animation: play-glow-breathe 3s ease-in-out infinite; }
.cover-play-btn::before { content: ''; position: absolute; inset: 0; border-radius: inherit; background: linear-gradient(125deg, rgba(255,255,255,0.28) 0%, transparent 30%, rgba(255,255,255,0.1) 48%, transparent 62%, rgba(255,255,255,0.18) 100%); pointer-events: none; transition: opacity 0.4s; }
.cover-play-btn::after { content: ''; position: absolute; inset: -3px; border-radius: inherit; border: 2px solid var(--accent-border); pointer-events: none; animation: play-ring-breathe 3s ease-in-out infinite; }
.cover-play-btn:hover { transform: scale(1.08); box-shadow: 0 0 50px var(--accent-glow-strong), 0 8px 30px rgba(0,0,0,0.5), inset 0 1px 0 rgba(255,255,255,0.2); }
.cover-play-btn:hover::before { opacity: 0.6; animation: glass-flash 0.6s ease-out; }
.cover-play-btn:active { transform: scale(0.93); transition-duration: 0.1s; box-shadow: 0 0 60px var(--accent-glow-strong), 0 2px 10px rgba(0,0,0,0.3), inset 0 1px 0 rgba(255,255,255,0.25); }
.cover-play-btn .play-icon { font-size: 26px; display: inline-block; filter: drop-shadow(0 2px 8px rgba(0,0,0,0.6)); transition: transform 0.35s cubic-bezier(0.34, 1.56, 0.64, 1); }
.cover-play-btn:hover .play-icon { transform: scale(1.25) translateX(2px); }
.cover-item-count { margin-top: 16px; font-size: 14px; color: var(--text-muted); }
.cover-channel-info { margin-top: 28px; padding: 14px 28px; border-radius: 12px; background: var(--accent-tint); border: 1px solid var(--accent-subtle); text-align: center; }
.cover-channel-label { font-size: 10px; font-weight: 700; text-transform: uppercase; letter-spacing: 1.5px; color: var(--text-accent); margin-bottom: 4px; }
.cover-channel-name { font-size: clamp(15px, 2.5vw, 20px); font-weight: 600; color: var(--text-heading); }
.cover-veam-nav { display: flex; gap: 16px; margin-top: 28px; max-width: 90vw; flex-wrap: wrap; justify-content: center; }
.cover-veam-btn { position: relative; display: inline-flex; align-items: center; gap: 12px; padding: 14px 24px; border-radius: 14px; border: 1px solid var(--accent-border); background: var(--accent-tint); color: var(--text-primary); cursor: pointer; overflow: hidden; text-align: left; min-width: 160px; transition: transform 0.35s cubic-bezier(0.34, 1.56, 0.64, 1), background 0.3s, border-color 0.3s, box-shadow 0.3s; backdrop-filter: blur(8px); -webkit-backdrop-filter: blur(8px); }
.cover-veam-btn::before { content: ''; position: absolute; inset: 0; border-radius: inherit; background: linear-gradient(135deg, rgba(255,255,255,0.12) 0%, transparent 40%, rgba(255,255,255,0.04) 100%); pointer-events: none; }
.cover-veam-btn:hover { background: var(--accent-subtle); border-color: var(--accent-border-strong); transform: scale(1.04); box-shadow: 0 0 20px var(--accent-glow), 0 4px 12px rgba(0,0,0,0.3); }
.cover-veam-btn:active { transform: scale(0.96); transition-duration: 0.1s; }
.cover-veam-btn-arrow { font-size: 20px; color: var(--text-accent); flex-shrink: 0; }
.cover-veam-btn-text { display: flex; flex-direction: column; gap: 2px; min-width: 0; }
.cover-veam-btn-label { font-size: 11px; font-weight: 700; text-transform: uppercase; letter-spacing: 1px; color: var(--text-accent); }
.cover-veam-btn-title { font-size: 14px; font-weight: 500; color: var(--text-primary); white-space: nowrap; overflow: hidden; text-overflow: ellipsis; max-width: 200px; }
.cover-veam-next .cover-veam-btn-text { text-align: right; }
.cover-next-arrow { position: fixed; bottom: 24px; right: 24px; width: 48px; height: 48px; border-radius: 50%; border: 1px solid var(--border-subtle); background: rgba(255,255,255,0.08); color: var(--text-muted); cursor: pointer; display: flex; align-items: center; justify-content: center; transition: background 0.2s, color 0.2s, border-color 0.2s; z-index: 100; }
.cover-next-arrow:hover { background: rgba(255,255,255,0.15); color: var(--text-primary); border-color: var(--border-accent); }
.cover-next-arrow:active { transform: scale(0.93); }
.cover-next-arrow svg { width: 22px; height: 22px; }
.cover-page-ending .cover-thumbnail { max-height: 35vh; opacity: 0.85; }
.info-btn { position: fixed; bottom: 20px; right: 20px; width: 40px; height: 40px; border-radius: 50%; border: 1px solid var(--border-subtle); background: var(--info-btn-bg); color: var(--text-muted); font-size: 18px; font-weight: 700; font-style: italic; font-family: Georgia, 'Times New Roman', serif; cursor: pointer; display: flex; align-items: center; justify-content: center; transition: background 0.2s, color 0.2s; z-index: 100; }
.info-btn:hover { background: var(--info-btn-hover); color: var(--text-primary); }
.datasheet-overlay { position: fixed; inset: 0; background: var(--bg-primary); z-index: 200; overflow-y: auto; display: none; }
.datasheet-overlay.active { display: block; }
.datasheet-header { background: var(--bg-header); border-bottom: 1px solid var(--border-accent); padding: 16px 24px; display: flex; align-items: center; gap: 16px; position: sticky; top: 0; z-index: 10; }
.datasheet-header h2 { font-size: 18px; font-weight: 500; opacity: 0.8; letter-spacing: 0.5px; flex: 1; }
.datasheet-close { width: 36px; height: 36px; border-radius: 50%; border: 1px solid var(--border-subtle); background: rgba(255,255,255,0.05); color: var(--text-muted); font-size: 20px; cursor: pointer; display: flex; align-items: center; justify-content: center; transition: background 0.2s; }
.datasheet-close:hover { background: rgba(255,255,255,0.1); color: var(--text-primary); }
.datasheet-body { max-width: 960px; margin: 0 auto; padding: 32px; }
.section { margin-bottom: 28px; background: var(--bg-card); border: 1px solid var(--border-subtle); border-radius: 8px; overflow: hidden; }
.section-title { font-size: 11px; font-weight: 700; text-transform: uppercase; letter-spacing: 1.5px; color: var(--text-accent); padding: 14px 20px 10px; background: rgba(255,255,255,0.02); border-bottom: 1px solid rgba(255,255,255,0.06); }
.section-body { padding: 16px 20px; }
.field { display: flex; padding: 6px 0; border-bottom: 1px solid rgba(255,255,255,0.04); }
.field:last-child { border-bottom: none; }
.field-label { width: 160px; flex-shrink: 0; font-size: 12px; font-weight: 600; color: var(--text-muted); text-transform: uppercase; letter-spacing: 0.5px; padding-top: 2px; }
.field-value { font-size: 14px; line-height: 1.5; word-break: break-word; color: #d0d0dc; }
.field-value.subject { font-size: 20px; font-weight: 600; color: var(--text-heading); }
.field-value a { color: var(--link-color); text-decoration: none; }
.field-value a:hover { text-decoration: underline; }
.thumb-img { max-width: 320px; max-height: 200px; border-radius: 6px; margin-top: 4px; }
.avatar-img { width: 40px; height: 40px; border-radius: 50%; margin-right: 10px; vertical-align: middle; }
.item-card { background: rgba(255,255,255,0.02); border: 1px solid rgba(255,255,255,0.06); border-radius: 6px; padding: 14px 18px; margin-bottom: 10px; }
.item-card:last-child { margin-bottom: 0; }
.item-name { font-weight: 600; font-size: 14px; margin-bottom: 6px; color: #e8e8f0; }
.item-detail { font-size: 12px; color: var(--text-muted); margin-bottom: 3px; }
.item-thumb { max-width: 200px; max-height: 120px; border-radius: 4px; margin-top: 8px; }
.badge { display: inline-block; padding: 2px 8px; border-radius: 4px; font-size: 11px; font-weight: 600; text-transform: uppercase; letter-spacing: 0.5px; }
.badge-video { background: rgba(220,60,60,0.2); color: #ff8080; }
.badge-audio { background: rgba(60,180,60,0.2); color: #80ff80; }
.badge-image { background: rgba(60,120,220,0.2); color: #80b0ff; }
.badge-link { background: rgba(180,120,60,0.2); color: #ffc080; }
.badge-file { background: rgba(120,120,120,0.2); color: #b0b0b0; }
.recipient-list { display: flex; flex-wrap: wrap; gap: 6px; }
.recipient-chip { display: inline-block; padding: 4px 10px; border-radius: 12px; font-size: 12px; background: var(--accent-subtle); border: 1px solid var(--accent-border); }
.loading-state { text-align: center; padding: 80px 32px; font-size: 16px; color: var(--text-muted); }
.error-state { text-align: center; padding: 80px 32px; color: #ff6b6b; }

/* === PLAYBACK VIEWPORT === */
.veam-playback { position: fixed; inset: 0; top: 0; background: var(--bg-primary); z-index: 50; display: flex; align-items: center; justify-content: center; }
.veam-content { width: 100%; height: 100%; display: flex; align-items: center; justify-content: center; overflow: hidden; position: relative; }
.veam-nav-prev, .veam-nav-next { position: absolute; top: 50%; transform: translateY(-50%); width: 88px; height: 88px; border-radius: 50%; border: none; background: linear-gradient(135deg, var(--accent-1) 0%, var(--accent-3) 100%); color: #fff; font-size: 24px; cursor: pointer; display: flex; align-items: center; justify-content: center; z-index: 60; overflow: hidden; text-shadow: 0 2px 8px rgba(0,0,0,0.7); box-shadow: 0 0 20px var(--accent-tint), 0 4px 15px rgba(0,0,0,0.4), inset 0 1px 0 rgba(255,255,255,0.12); transition: transform 0.35s cubic-bezier(0.34, 1.56, 0.64, 1), box-shadow 0.3s ease, background 0.3s; backdrop-filter: blur(10px); -webkit-backdrop-filter: blur(10px); }
.veam-nav-prev::before, .veam-nav-next::before { content: ''; position: absolute; inset: 0; border-radius: 50%; background: linear-gradient(135deg, rgba(255,255,255,0.22) 0%, transparent 40%, rgba(255,255,255,0.06) 60%, transparent 100%); pointer-events: none; }
.veam-nav-prev::after, .veam-nav-next::after { content: ''; position: absolute; inset: -2px; border-radius: 50%; border: 1.5px solid var(--accent-subtle); pointer-events: none; transition: border-color 0.3s, box-shadow 0.3s; }
.veam-nav-prev { left: 20px; } .veam-nav-next { right: 20px; }
.veam-nav-prev:hover, .veam-nav-next:hover { transform: translateY(-50%) scale(1.15); box-shadow: 0 0 35px var(--accent-glow), 0 6px 20px rgba(0,0,0,0.5), inset 0 1px 0 rgba(255,255,255,0.15); background: linear-gradient(135deg, var(--accent-2) 0%, var(--accent-4) 100%); }
.veam-nav-prev:hover::after, .veam-nav-next:hover::after { border-color: var(--accent-border-strong); box-shadow: 0 0 12px var(--accent-glow); }
.veam-nav-prev:active, .veam-nav-next:active { transform: translateY(-50%) scale(0.9); transition-duration: 0.1s; }
.veam-nav-stop { position: absolute; top: 16px; right: 20px; width: 44px; height: 44px; border-radius: 50%; border: none; background: linear-gradient(135deg, var(--accent-1) 0%, var(--accent-2) 100%); color: rgba(255,255,255,0.65); font-size: 18px; cursor: pointer; display: none; align-items: center; justify-content: center; z-index: 60; overflow: hidden; box-shadow: 0 0 15px rgba(0,0,0,0.3), 0 2px 10px rgba(0,0,0,0.3), inset 0 1px 0 rgba(255,255,255,0.1); transition: transform 0.35s cubic-bezier(0.34, 1.56, 0.64, 1), box-shadow 0.3s, background 0.3s, color 0.3s; backdrop-filter: blur(10px); -webkit-backdrop-filter: blur(10px); }
.veam-nav-stop::before { content: ''; position: absolute; inset: 0; border-radius: 50%; background: linear-gradient(135deg, rgba(255,255,255,0.18) 0%, transparent 45%, rgba(255,255,255,0.05) 100%); pointer-events: none; }
.veam-nav-stop::after { content: ''; position: absolute; inset: -2px; border-radius: 50%; border: 1.5px solid rgba(255,255,255,0.12); pointer-events: none; transition: border-color 0.3s, box-shadow 0.3s; }
.veam-nav-stop:hover { background: linear-gradient(135deg, rgba(130,25,25,0.9) 0%, rgba(170,35,35,0.9) 100%); color: #fff; transform: scale(1.12) rotate(90deg); box-shadow: 0 0 30px rgba(220,60,60,0.4), 0 4px 15px rgba(0,0,0,0.4), inset 0 1px 0 rgba(255,255,255,0.1); }
.veam-nav-stop:hover::after { border-color: rgba(255,80,80,0.5); box-shadow: 0 0 10px rgba(255,80,80,0.3); }

.veam-nav-stop:active { transform: scale(0.88) rotate(90deg); transition-duration: 0.1s; }
.veam-item-counter { position: absolute; top: 16px; left: 50%; transform: translateX(-50%); font-size: 13px; color: var(--text-muted); background: rgba(0,0,0,0.5); padding: 4px 14px; border-radius: 12px; z-index: 60; }
.veam-stream-indicator { position: absolute; top: 18px; left: 20px; font-size: 11px; font-weight: 600; text-transform: uppercase; letter-spacing: 1.2px; padding: 5px 14px; border-radius: 14px; z-index: 60; opacity: 0.7; pointer-events: none; }
.veam-stream-local { color: #80ffb0; background: rgba(40,120,70,0.35); border: 1px solid rgba(80,200,120,0.3); }
.veam-stream-cloud { color: #80c0ff; background: rgba(40,80,140,0.35); border: 1px solid rgba(80,140,220,0.3); }
.veam-stream-external { color: #ffc080; background: rgba(140,90,30,0.35); border: 1px solid rgba(220,150,60,0.3); }

/* === COUNTDOWN TIMER === */
.veam-countdown { position: absolute; bottom: 20px; left: 50%; transform: translateX(-50%); display: flex; align-items: center; gap: 10px; padding: 8px 20px; border-radius: 20px; background: rgba(0,0,0,0.6); backdrop-filter: blur(8px); -webkit-backdrop-filter: blur(8px); border: 1px solid rgba(255,255,255,0.1); cursor: pointer; z-index: 60; transition: background 0.3s, border-color 0.3s, transform 0.2s; user-select: none; }
.veam-countdown:hover { background: rgba(0,0,0,0.75); border-color: rgba(255,255,255,0.2); transform: translateX(-50%) scale(1.05); }
.veam-countdown:active { transform: translateX(-50%) scale(0.95); }
.veam-countdown-ring { position: relative; width: 28px; height: 28px; flex-shrink: 0; }
.veam-countdown-ring svg { width: 28px; height: 28px; transform: rotate(-90deg); }
.veam-countdown-ring-bg { fill: none; stroke: rgba(255,255,255,0.12); stroke-width: 3; }
.veam-countdown-ring-fill { fill: none; stroke: var(--accent-border-strong); stroke-width: 3; stroke-linecap: round; transition: stroke-dashoffset 1s linear; }
.veam-countdown-seconds { font-size: 14px; font-weight: 600; color: rgba(255,255,255,0.7); min-width: 20px; text-align: center; }
.veam-countdown-label { font-size: 11px; color: rgba(255,255,255,0.4); text-transform: uppercase; letter-spacing: 0.5px; }
.veam-countdown-paused .veam-countdown-ring-fill { stroke: rgba(255,180,60,0.8); }
.veam-countdown-paused .veam-countdown-seconds { color: rgba(255,180,60,0.8); }
.veam-countdown-paused .veam-countdown-label { color: rgba(255,180,60,0.6); }

/* === TEMPLATES === */
.veam-template { width: 100%; height: 100%; display: flex; flex-direction: column; align-items: center; justify-content: center; padding: 0; position: absolute; inset: 0; }
.veam-item-title { font-size: clamp(16px, 3vw, 22px); font-weight: 600; color: var(--text-heading); text-align: center; max-width: 90vw; padding: 8px 16px; position: absolute; bottom: 100px; left: 50%; transform: translateX(-50%); background: rgba(0,0,0,0.7); border-radius: 6px; z-index: 5; }
.veam-item-desc { font-size: clamp(13px, 2vw, 16px); color: var(--text-muted); text-align: center; max-width: 80vw; padding: 6px 14px; position: absolute; bottom: 64px; left: 50%; transform: translateX(-50%); background: rgba(0,0,0,0.6); border-radius: 6px; line-height: 1.4; z-index: 5; }
.veam-template-video .veam-video, .veam-template-video .veam-video-frame { width: 100%; height: 100%; object-fit: contain; background: #000; position: absolute; inset: 0; border: none; }
.veam-yt-wrapper { position: absolute; inset: 0; background: #000; z-index: 1; }
.veam-yt-wrapper iframe { width: 100% !important; height: 100% !important; }
.veam-yt-replay { position: absolute; inset: 0; z-index: 10; cursor: pointer; background-color: rgba(0,0,0,0.85); background-repeat: no-repeat; background-position: center; background-size: 64px 64px; background-image: url(data:image/svg+xml;utf8;base64,PHN2ZyB4bWxucz0iaHR0cDovL3d3dy53My5vcmcvMjAwMC9zdmciIHdpZHRoPSIxMjgiIGhlaWdodD0iMTI4IiB2aWV3Qm94PSIwIDAgNTEwIDUxMCI+PHBhdGggZD0iTTI1NSAxMDJWMEwxMjcuNSAxMjcuNSAyNTUgMjU1VjE1M2M4NC4xNSAwIDE1MyA2OC44NSAxNTMgMTUzcy02OC44NSAxNTMtMTUzIDE1My0xNTMtNjguODUtMTUzLTE1M0g1MWMwIDExMi4yIDkxLjggMjA0IDIwNCAyMDRzMjA0LTkxLjggMjA0LTIwNC05MS44LTIwNC0yMDQtMjA0eiIgZmlsbD0iI0ZGRiIvPjwvc3ZnPg==); }
.veam-audio-backdrop { position: absolute; inset: -50px; background-size: cover; background-position: center; filter: blur(60px) saturate(1.6) brightness(0.32); z-index: 0; animation: veam-audio-backdrop-drift 25s ease-in-out infinite alternate; }
@keyframes veam-audio-backdrop-drift { 0% { transform: scale(1.1) rotate(-1deg); } 100% { transform: scale(1.25) rotate(1.5deg); } }
.veam-audio-backdrop-overlay { position: absolute; inset: 0; background: radial-gradient(ellipse at center, rgba(8,8,28,0.15) 0%, rgba(5,5,18,0.9) 100%); z-index: 1; }
.veam-audio-canvas { position: absolute; inset: 0; width: 100%; height: 100%; z-index: 2; pointer-events: none; }
.veam-audio-paused .veam-audio-canvas { opacity: 0.35; transition: opacity 0.4s ease; }
.veam-audio-playing .veam-audio-canvas { opacity: 1; transition: opacity 0.4s ease; }
.veam-audio-content { position: relative; z-index: 3; display: flex; flex-direction: column; align-items: center; justify-content: center; gap: 14px; padding: 28px 24px; width: 100%; height: 100%; box-sizing: border-box; }
.veam-audio-now-playing { font-size: 10px; font-weight: 600; letter-spacing: 4px; color: rgba(160,140,255,0.65); text-transform: uppercase; text-shadow: 0 0 18px rgba(140,120,255,0.35); margin-bottom: 2px; }
.veam-audio-art-ring { position: relative; width: min(44vw, 44vh); height: min(44vw, 44vh); max-width: 240px; max-height: 240px; flex-shrink: 0; border-radius: 50%; cursor: pointer; }
.veam-audio-ring-glow { position: absolute; inset: -14px; border-radius: 50%; border: 2px solid transparent; z-index: 0; transition: all 0.4s ease; }
.veam-audio-playing .veam-audio-ring-glow { border-color: rgba(120,100,255,0.25); box-shadow: 0 0 35px rgba(120,100,255,0.18), 0 0 80px rgba(120,100,255,0.08), inset 0 0 25px rgba(120,100,255,0.06); animation: veam-ring-pulse 2.5s ease-in-out infinite; }
@keyframes veam-ring-pulse { 0%, 100% { box-shadow: 0 0 35px rgba(120,100,255,0.18), 0 0 80px rgba(120,100,255,0.08); border-color: rgba(120,100,255,0.25); } 50% { box-shadow: 0 0 55px rgba(120,100,255,0.3), 0 0 100px rgba(120,100,255,0.15); border-color: rgba(140,120,255,0.45); } }
.veam-audio-art { position: relative; z-index: 1; width: 100%; height: 100%; border-radius: 50%; object-fit: cover; box-shadow: 0 8px 40px rgba(0,0,0,0.55); transition: filter 0.3s ease; }
.veam-audio-playing .veam-audio-art { animation: veam-art-spin 50s linear infinite; }
.veam-audio-paused .veam-audio-art { animation-play-state: paused; }
@keyframes veam-art-spin { from { transform: rotate(0deg); } to { transform: rotate(360deg); } }
.veam-audio-art-ring:hover .veam-audio-art { filter: brightness(1.12); }
.veam-audio-art-placeholder { position: relative; z-index: 1; width: 100%; height: 100%; border-radius: 50%; background: linear-gradient(135deg, rgba(80,60,180,0.22) 0%, rgba(40,30,100,0.12) 100%); border: 1px solid rgba(120,100,255,0.18); display: flex; align-items: center; justify-content: center; font-size: min(14vw, 68px); color: rgba(160,140,255,0.55); box-shadow: 0 8px 40px rgba(0,0,0,0.55); animation: veam-placeholder-breathe 4s ease-in-out infinite; }
@keyframes veam-placeholder-breathe { 0%, 100% { background: linear-gradient(135deg, rgba(80,60,180,0.22) 0%, rgba(40,30,100,0.12) 100%); } 50% { background: linear-gradient(135deg, rgba(100,80,200,0.32) 0%, rgba(60,50,140,0.22) 100%); } }
.veam-audio-title { font-size: 20px; font-weight: 600; color: #fff; text-align: center; max-width: 90%; overflow: hidden; text-overflow: ellipsis; white-space: nowrap; letter-spacing: 0.3px; text-shadow: 0 2px 12px rgba(0,0,0,0.45); }
.veam-audio-desc { font-size: 13px; color: rgba(255,255,255,0.5); text-align: center; max-width: 90%; overflow: hidden; text-overflow: ellipsis; white-space: nowrap; margin-top: -6px; }
.veam-audio-controls { display: flex; align-items: center; justify-content: center; gap: 22px; margin-top: 6px; }
.veam-audio-play-btn { width: 54px; height: 54px; border-radius: 50%; border: 2px solid rgba(255,255,255,0.18); background: rgba(120,100,255,0.22); color: #fff; font-size: 18px; cursor: pointer; display: flex; align-items: center; justify-content: center; flex-shrink: 0; transition: all 0.2s ease; backdrop-filter: blur(10px); -webkit-backdrop-filter: blur(10px); box-shadow: 0 4px 20px rgba(120,100,255,0.18); }
.veam-audio-play-btn:hover { background: rgba(120,100,255,0.4); border-color: rgba(255,255,255,0.3); transform: scale(1.1); box-shadow: 0 4px 30px rgba(120,100,255,0.35); }
.veam-audio-play-btn:active { transform: scale(0.94); }
.veam-audio-play-icon { line-height: 1; margin-left: 1px; }
.veam-audio-skip-btn { width: 38px; height: 38px; border-radius: 50%; border: 1px solid rgba(255,255,255,0.1); background: rgba(255,255,255,0.05); color: rgba(255,255,255,0.65); font-size: 15px; cursor: pointer; display: flex; align-items: center; justify-content: center; transition: all 0.2s ease; }
.veam-audio-skip-btn:hover { background: rgba(255,255,255,0.1); border-color: rgba(255,255,255,0.22); color: #fff; transform: scale(1.08); }
.veam-audio-skip-btn:active { transform: scale(0.9); }
.veam-audio-progress-wrap { display: flex; align-items: center; gap: 10px; width: 88%; max-width: 380px; }
.veam-audio-time { font-size: 11px; color: rgba(255,255,255,0.4); font-variant-numeric: tabular-nums; flex-shrink: 0; min-width: 32px; text-align: center; }
.veam-audio-progress { flex: 1; height: 4px; background: rgba(255,255,255,0.08); border-radius: 2px; cursor: pointer; position: relative; overflow: visible; transition: height 0.15s ease; }
.veam-audio-progress:hover { height: 6px; }
.veam-audio-progress-fill { height: 100%; width: 0%; background: linear-gradient(90deg, rgba(100,130,255,0.65) 0%, rgba(170,120,255,0.95) 100%); border-radius: 2px; transition: width 0.1s linear; position: relative; }
.veam-audio-progress-glow { position: absolute; top: 50%; left: 0%; width: 10px; height: 10px; border-radius: 50%; background: rgba(150,130,255,0.9); transform: translate(-50%, -50%); box-shadow: 0 0 12px rgba(140,120,255,0.55); opacity: 0; transition: opacity 0.2s ease, left 0.1s linear; }
.veam-audio-progress:hover .veam-audio-progress-glow { opacity: 1; }
#veam-audio-el { position: absolute; width: 0; height: 0; opacity: 0; pointer-events: none; }
.veam-template-image .veam-image { width: 100%; height: 100%; object-fit: contain; position: absolute; inset: 0; }
.veam-template-link { align-items: stretch; }
.veam-link-header { padding: 10px 20px; background: rgba(255,255,255,0.03); border-bottom: 1px solid var(--border-subtle); flex-shrink: 0; }
.veam-link-url { color: var(--link-color); font-size: 14px; text-decoration: none; }
.veam-link-frame { flex: 1; width: 100%; border: none; background: #fff; }
.veam-template-link .veam-item-title, .veam-template-link .veam-item-desc { display: none; }
.veam-template-file { gap: 16px; padding: 5vw; }
.veam-template-file .veam-item-title { display: block; position: static; transform: none; background: none; left: auto; bottom: auto; font-size: clamp(18px, 4vw, 28px); }
.veam-template-file .veam-item-desc { position: static; transform: none; background: none; left: auto; bottom: auto; }
.veam-file-icon { font-size: min(20vw, 120px); opacity: 0.5; }
.veam-file-size { font-size: 15px; color: var(--text-muted); }
.veam-file-download { position: relative; display: inline-block; margin-top: 16px; padding: 14px 40px; border-radius: 28px; background: linear-gradient(135deg, var(--accent-2) 0%, var(--accent-4) 50%, var(--accent-3) 100%); border: none; color: var(--text-heading); font-size: 16px; font-weight: 600; text-decoration: none; overflow: hidden; box-shadow: 0 0 20px var(--accent-glow), 0 4px 15px rgba(0,0,0,0.3), inset 0 1px 0 rgba(255,255,255,0.12); transition: transform 0.35s cubic-bezier(0.34, 1.56, 0.64, 1), box-shadow 0.3s; }
.veam-file-download::before { content: ''; position: absolute; inset: 0; border-radius: inherit; background: linear-gradient(125deg, rgba(255,255,255,0.22) 0%, transparent 35%, rgba(255,255,255,0.08) 50%, transparent 100%); pointer-events: none; }
.veam-file-download:hover { transform: scale(1.06); box-shadow: 0 0 35px var(--accent-glow), 0 6px 20px rgba(0,0,0,0.4), inset 0 1px 0 rgba(255,255,255,0.15); }
.veam-file-download:active { transform: scale(0.95); transition-duration: 0.1s; }

/* === PANELS === */
.veam-panel { position: absolute; z-index: 55; }
.veam-panel-header { top: 0; left: 0; right: 0; padding: 10px 20px; background: linear-gradient(180deg, rgba(0,0,0,0.7) 0%, transparent 100%); color: var(--text-heading); }
.veam-panel-footer { bottom: 40px; left: 0; right: 0; padding: 10px 20px; background: linear-gradient(0deg, rgba(0,0,0,0.7) 0%, transparent 100%); color: var(--text-primary); text-align: center; }
.veam-panel-marquee { bottom: 0; left: 0; right: 0; height: 32px; overflow: hidden; background: rgba(0,0,0,0.8); border-top: 1px solid var(--border-accent); }
.marquee-track { display: inline-block; white-space: nowrap; animation: marquee-scroll linear infinite; padding-left: 100%; }
@keyframes marquee-scroll { 0% { transform: translateX(0); } 100% { transform: translateX(-100%); } }
.marquee-text { font-size: 13px; color: var(--text-primary); line-height: 32px; }
.veam-panel-ad { top: 50%; transform: translateY(-50%); width: 120px; min-height: 200px; background: rgba(0,0,0,0.4); border: 1px solid var(--border-subtle); border-radius: 6px; display: flex; align-items: center; justify-content: center; color: var(--text-muted); font-size: 11px; }
.veam-panel-ad-left { left: 8px; } .veam-panel-ad-right { right: 8px; }

/* Video Play Overlay — big blue Mitaren button */
.veam-video-play-overlay { display: none; position: absolute; top: 50%; left: 50%; transform: translate(-50%, -50%); z-index: 15; width: 100px; height: 100px; border-radius: 50%; border: none; background: linear-gradient(135deg, #030a22 0%, #071640 25%, #0e2d6e 50%, #071842 75%, #030a22 100%); color: #fff; cursor: pointer; align-items: center; justify-content: center; overflow: hidden; box-shadow: 0 0 40px rgba(10,40,120,0.45), 0 6px 30px rgba(0,0,0,0.55), inset 0 1px 0 rgba(255,255,255,0.12); transition: transform 0.35s cubic-bezier(0.34, 1.56, 0.64, 1), box-shadow 0.35s ease; animation: play-glow-breathe 3s ease-in-out infinite; }
.veam-video-play-overlay.visible { display: flex; }
.veam-video-play-overlay.veam-yt-overlay { opacity: 1; }
.veam-video-play-overlay:not(.veam-yt-overlay) { opacity: 0.85; }
.veam-video-play-overlay::before { content: ''; position: absolute; inset: 0; border-radius: 50%; background: linear-gradient(125deg, rgba(255,255,255,0.25) 0%, transparent 30%, rgba(255,255,255,0.08) 50%, transparent 70%, rgba(255,255,255,0.15) 100%); pointer-events: none; }
.veam-video-play-overlay::after { content: ''; position: absolute; inset: -3px; border-radius: 50%; border: 2px solid rgba(60,120,220,0.35); pointer-events: none; animation: play-ring-breathe 3s ease-in-out infinite; }
.veam-video-play-overlay:hover { transform: translate(-50%, -50%) scale(1.12); box-shadow: 0 0 60px rgba(30,80,180,0.6), 0 8px 40px rgba(0,0,0,0.5), inset 0 1px 0 rgba(255,255,255,0.2); }
.veam-video-play-overlay:active { transform: translate(-50%, -50%) scale(0.92); transition-duration: 0.1s; }
.veam-video-play-icon { font-size: 42px; display: inline-block; filter: drop-shadow(0 2px 10px rgba(0,0,0,0.7)); margin-left: 6px; }

@keyframes play-glow-breathe { 0%, 100% { box-shadow: 0 0 30px var(--accent-glow), 0 4px 20px rgba(0,0,0,0.4), inset 0 1px 0 rgba(255,255,255,0.15); } 50% { box-shadow: 0 0 50px var(--accent-glow-strong), 0 4px 20px rgba(0,0,0,0.4), inset 0 1px 0 rgba(255,255,255,0.2); } }
@keyframes play-ring-breathe { 0%, 100% { border-color: var(--accent-border); } 50% { border-color: var(--accent-border-strong); } }
@keyframes glass-flash { 0% { opacity: 1; } 40% { opacity: 0.3; } 100% { opacity: 1; } }

@media (max-width: 640px) {
    .cover-page { padding: 2vw; justify-content: flex-start; padding-top: 2vh; }
    .cover-thumbnail { max-height: 28vh; }
    .cover-play-btn { padding: 18px 44px; min-width: 180px; }
    .field { flex-direction: column; }
    .field-label { width: auto; margin-bottom: 2px; }
    .datasheet-body { padding: 16px; }
    .veam-nav-prev, .veam-nav-next { width: 48px; height: 48px; font-size: 20px; }
    .veam-nav-prev { left: 10px; } .veam-nav-next { right: 10px; }
    .veam-nav-stop { width: 38px; height: 38px; }
    .veam-panel-ad { display: none; }
    .veam-template-audio { padding: 8vw 5vw; }
    .veam-template-file { padding: 8vw 5vw; }
    .cover-veam-nav { flex-direction: column; align-items: stretch; }
    .cover-veam-btn { min-width: 0; }
    .cover-veam-btn-title { max-width: 50vw; }
    .cover-veam-next .cover-veam-btn-text { text-align: left; }
}
@media (max-width: 360px) {
    .cover-page { padding: 2vw; }
    .cover-thumbnail-placeholder { height: 30vh; }
    .veam-nav-prev, .veam-nav-next { width: 42px; height: 42px; }
    .veam-nav-stop { width: 34px; height: 34px; font-size: 15px; }
    .theme-toggle { bottom: 14px; left: 14px; width: 36px; height: 36px; }
    .theme-toggle svg { width: 18px; height: 18px; }
}
.theme-toggle { position: fixed; bottom: 20px; left: 20px; width: 40px; height: 40px; border-radius: 50%; border: 1px solid var(--border-subtle); background: var(--info-btn-bg); color: var(--text-muted); cursor: pointer; display: flex; align-items: center; justify-content: center; transition: background 0.3s, color 0.3s, transform 0.3s; z-index: 100; }
.theme-toggle:hover { background: var(--info-btn-hover); color: var(--text-primary); transform: scale(1.1); }
.theme-toggle:active { transform: scale(0.92); transition-duration: 0.1s; }
.theme-toggle svg { width: 22px; height: 22px; fill: currentColor; transition: fill 0.3s; }
html[data-theme=""light""] { --bg-primary: #f0f1f6; --bg-header: linear-gradient(135deg, #e4e6f0 0%, #d4d8e8 100%); --bg-card: rgba(0,0,0,0.03); --text-primary: #333; --text-heading: #111; --text-muted: rgba(0,0,0,0.45); --text-accent: rgba(33,150,243,0.85); --link-color: #1e5cc0; --border-subtle: rgba(0,0,0,0.1); --border-accent: rgba(33,150,243,0.25); --play-btn-bg: rgba(30,80,180,0.15); --play-btn-hover: rgba(30,80,180,0.25); --info-btn-bg: rgba(0,0,0,0.06); --info-btn-hover: rgba(0,0,0,0.12); --accent-subtle: rgba(33,150,243,0.1); --accent-tint: rgba(33,150,243,0.06); }
";
        }

        /// <summary>
        /// Supplies the player script, which turns the embedded data into the cover page and hands
        /// the items to the engine. On start-up it copies from window.__VEAM_DATA__ only the keys
        /// PlayerData already has, applies the theme mode, and tells an embedding parent frame it
        /// is ready. It then registers the playlist-end handler and either starts a single
        /// non-playable item at once or shows the cover. It exposes window.VeamPlayer, whose
        /// methods the page's inline onclick handlers call.
        /// </summary>
        private static string GetPlayerJs()
        {
            // A player.js found on disk is used exactly as read.
            string fromFile = TryReadPlayer2File(@"js\player.js");
            // The CDN_BASE substitution below applies only to the in-class copy.
            if (fromFile != null) return fromFile;
            // The in-class copy reads mode from the query string (default "preview"); only preview
            // mode keeps the theme button, which posts "openThemeSettings" to the host webview.
            // needsCoverPage is true for several items or for one video or audio item, so a single
            // image starts at once while a single video waits on the cover. __applyAccentColor
            // scales each channel for darker shades; for example, "#0000FF" gives --accent-3
            // "#000059" (255 × 0.35 = 89.25, rounded to 89). On the ending page the arrows replay
            // the last item or post "modify" to the host.
            return @"
(function () {
    'use strict';
    var CDN_BASE = '" + CdnBase + @"';
    var params = new URLSearchParams(window.location.search);
    var mode = params.get('mode') || 'preview';
    var ownerid = params.get('ownerid') || params.get('userid') || '';
    var packageid = params.get('packageid') || '';
    var channel = params.get('channel') || '';
    var startIndex = parseInt(params.get('index')) || 0;

    var PlayerData = {
        subject: '', description: '', thumbnailUrl: '', ownerName: '', ownerEmail: '',
        ownerId: '', avatarUrl: '', playlistId: '', packageId: '', version: '',
        dateCreated: '', threadId: '', channel: channel, channelName: '',
        nextVeamUrl: '', nextVeamTitle: '', prevVeamUrl: '', prevVeamTitle: '',
        autoPlay: false, items: [], recipients: [],
        shareOptions: [], cdnBase: '', playlistUrl: '', themeMode: '', accentColor: '',
        _playlistDoc: null, _packageDoc: null
    };

    // --- Theme toggle (lightbulb) ---
    // In preview mode: opens WPF accent picker. Otherwise: hidden.
    (function initTheme() {
        // Hide lightbulb if not in preview mode
        if (mode !== 'preview') {
            var btn = document.getElementById('theme-toggle');
            if (btn) btn.style.display = 'none';
        }
    })();

    function toggleTheme() {
        // In preview mode, ask WPF to open the accent picker
        if (mode === 'preview') {
            try {
                if (window.chrome && window.chrome.webview) {
                    window.chrome.webview.postMessage(JSON.stringify({ type: 'openThemeSettings' }));
                } else {
                    console.warn('VeamPlayer: webview bridge not available');
                }
            } catch (e) { console.error('VeamPlayer toggleTheme error:', e); }
            return;
        }
    }

    function applyVeamTheme(themeMode) {
        if (themeMode === 'light' || themeMode === 'dark') {
            document.documentElement.setAttribute('data-theme', themeMode);
        }
    }

    function wireThemeToggle() {
        var btn = document.getElementById('theme-toggle');
        if (btn) btn.addEventListener('click', toggleTheme);
        // Update lightbulb title for preview mode
        if (btn && mode === 'preview') btn.title = 'Theme settings';
    }

    // Called from WPF via ExecuteScriptAsync to update accent color live
    window.__applyAccentColor = function(accentHex) {
        var root = document.documentElement;
        root.style.setProperty('--accent-color', accentHex);
        // Derive shades (simple darkening/lightening)
        function hexToRgb(hex) {
            hex = hex.replace('#','');
            return { r: parseInt(hex.substring(0,2),16), g: parseInt(hex.substring(2,4),16), b: parseInt(hex.substring(4,6),16) };
        }
        function rgbToHex(r,g,b) { return '#' + [r,g,b].map(function(c){ return Math.min(255,Math.max(0,Math.round(c))).toString(16).padStart(2,'0'); }).join(''); }
        function darken(rgb,f) { return { r:rgb.r*f, g:rgb.g*f, b:rgb.b*f }; }
        function lighten(rgb,f) { return { r:rgb.r+(255-rgb.r)*f, g:rgb.g+(255-rgb.g)*f, b:rgb.b+(255-rgb.b)*f }; }
        function rgba(rgb,a) { return 'rgba('+Math.round(rgb.r)+','+Math.round(rgb.g)+','+Math.round(rgb.b)+','+a+')'; }
        var c = hexToRgb(accentHex);
        root.style.setProperty('--accent-1', rgbToHex(c.r*0.1,c.g*0.1,c.b*0.1));
        root.style.setProperty('--accent-2', rgbToHex(c.r*0.2,c.g*0.2,c.b*0.2));
        root.style.setProperty('--accent-3', rgbToHex(c.r*0.35,c.g*0.35,c.b*0.35));
        root.style.setProperty('--accent-4', rgbToHex(c.r*0.55,c.g*0.55,c.b*0.55));
        root.style.setProperty('--accent-5', rgbToHex(c.r*0.75,c.g*0.75,c.b*0.75));
        var lt = lighten(c, 0.3);
        root.style.setProperty('--accent-6', rgbToHex(lt.r,lt.g,lt.b));
        root.style.setProperty('--accent-border', rgba(c, 0.3));
        root.style.setProperty('--accent-border-strong', rgba(c, 0.55));
        root.style.setProperty('--accent-glow', rgba(c, 0.3));
        root.style.setProperty('--accent-glow-strong', rgba(c, 0.5));
        root.style.setProperty('--accent-subtle', rgba(c, 0.15));
        root.style.setProperty('--accent-tint', rgba(c, 0.08));
        root.style.setProperty('--text-accent', rgba(c, 0.8));
        root.style.setProperty('--border-accent', rgba(c, 0.2));
        root.style.setProperty('--link-color', rgba(c, 0.9));
    };

    function esc(s) { var d = document.createElement('div'); d.textContent = s || ''; return d.innerHTML.replace(/""/g, '&quot;'); }

    function hasPlayableItem() { return PlayerData.items.length > 0 && (PlayerData.items[0].type === 'video' || PlayerData.items[0].type === 'audio'); }
    function needsCoverPage() { return PlayerData.items.length > 1 || (PlayerData.items.length === 1 && hasPlayableItem()); }

    function renderCoverPage(pageMode) {
        var container = document.getElementById('cover-page');
        if (!container) return;
        var isEnding = (pageMode === 'ending');
        container.className = 'cover-page' + (isEnding ? ' cover-page-ending' : '');
        var html = '';
        if (PlayerData.thumbnailUrl) {
            html += '<img class=""cover-thumbnail"" src=""' + esc(PlayerData.thumbnailUrl) + '"" onerror=""this.outerHTML=\'<div class=\\\'cover-thumbnail-placeholder\\\'>&#9654;</div>\'"" />';
        } else {
            html += '<div class=""cover-thumbnail-placeholder"">&#9654;</div>';
        }
        html += '<div class=""cover-subject"">' + esc(PlayerData.subject || 'Untitled Veam') + '</div>';
        if (PlayerData.description) { html += '<div class=""cover-description"">' + esc(PlayerData.description) + '</div>'; }
        html += '<div class=""cover-owner"">';
        html += '<img class=""cover-avatar"" src=""' + esc(PlayerData.avatarUrl) + '"" onerror=""this.outerHTML=\'<div class=cover-avatar-placeholder>' + esc(PlayerData.ownerName ? PlayerData.ownerName.charAt(0).toUpperCase() : '?') + '</div>\'"" />';
        html += '<span class=""cover-owner-name"">' + esc(PlayerData.ownerName || 'Unknown') + '</span>';
        html += '</div>';
        if (needsCoverPage()) {
            if (isEnding) {
                html += '<button class=""cover-play-btn"" onclick=""VeamPlayer.play()""><span class=""play-icon"">&#8634;</span> View Again</button>';
            } else {
                html += '<button class=""cover-play-btn"" onclick=""VeamPlayer.play()""><span class=""play-icon"">&#9654;</span> View</button>';
            }
            if (PlayerData.items.length > 1) { html += '<div class=""cover-item-count"">' + PlayerData.items.length + ' items</div>'; }
        }
        if (PlayerData.channelName) {
            html += '<div class=""cover-channel-info""><div class=""cover-channel-label"">Channel</div><div class=""cover-channel-name"">' + esc(PlayerData.channelName) + '</div></div>';
        }
        var hasPrev = !!PlayerData.prevVeamUrl, hasNext = !!PlayerData.nextVeamUrl;
        if (hasPrev || hasNext) {
            html += '<div class=""cover-veam-nav"">';
            if (hasPrev) {
                html += '<button class=""cover-veam-btn cover-veam-prev"" onclick=""VeamPlayer.goToPrevVeam()"">';
                html += '<span class=""cover-veam-btn-arrow"">&#10094;</span><span class=""cover-veam-btn-text""><span class=""cover-veam-btn-label"">Previous Veam</span>';
                if (PlayerData.prevVeamTitle) html += '<span class=""cover-veam-btn-title"">' + esc(PlayerData.prevVeamTitle) + '</span>';
                html += '</span></button>';
            }
            if (hasNext) {
                html += '<button class=""cover-veam-btn cover-veam-next"" onclick=""VeamPlayer.goToNextVeam()"">';
                html += '<span class=""cover-veam-btn-text""><span class=""cover-veam-btn-label"">Next Veam</span>';
                if (PlayerData.nextVeamTitle) html += '<span class=""cover-veam-btn-title"">' + esc(PlayerData.nextVeamTitle) + '</span>';
                html += '</span><span class=""cover-veam-btn-arrow"">&#10095;</span></button>';
            }
            html += '</div>';
        }
        if (window.__VEAM_DATA__ && PlayerData.items.length > 0) {
            var prevSvg = '<svg width=""24"" height=""24"" viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2"" stroke-linecap=""round"" stroke-linejoin=""round""><polyline points=""15 18 9 12 15 6""></polyline></svg>';
            var nextSvg = '<svg width=""24"" height=""24"" viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2"" stroke-linecap=""round"" stroke-linejoin=""round""><polyline points=""9 18 15 12 9 6""></polyline></svg>';
            if (isEnding) {
                html += '<button class=""cover-nav-prev"" onclick=""VeamPlayer.playLast()"" title=""Previous"">' + prevSvg + '</button>';
                html += '<button class=""cover-nav-next"" onclick=""VeamPlayer.modifyAction()"" title=""Next"">' + nextSvg + '</button>';
            } else {
                html += '<button class=""cover-nav-prev"" onclick=""VeamPlayer.modifyAction()"" title=""Previous"">' + prevSvg + '</button>';
                html += '<button class=""cover-nav-next"" onclick=""VeamPlayer.play(0)"" title=""Next"">' + nextSvg + '</button>';
            }
        } else if (isEnding) {
            html += '<button class=""cover-next-arrow"" onclick=""VeamPlayer.nextAction()"" title=""Next"">';
            html += '<svg width=""24"" height=""24"" viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2"" stroke-linecap=""round"" stroke-linejoin=""round""><polyline points=""9 18 15 12 9 6""></polyline></svg>';
            html += '</button>';
        }
        container.innerHTML = html;
        document.title = (PlayerData.subject || 'Mitaren') + ' - Mitaren';
    }

    function showCover() {
        var el = document.getElementById('loading-state'); if (el) el.style.display = 'none';
        var cp = document.getElementById('cover-page'); if (cp) cp.style.display = '';
        renderCoverPage('cover');
    }

    function showEndingPage() {
        var el = document.getElementById('loading-state'); if (el) el.style.display = 'none';
        var vp = document.getElementById('veam-playback'); if (vp) vp.style.display = 'none';
        var cp = document.getElementById('cover-page'); if (cp) cp.style.display = '';
        var ib = document.getElementById('info-btn'); if (ib) ib.style.display = '';
        renderCoverPage('ending');
    }

    function autoPlayStart(idx) {
        idx = idx || 0;
        var el = document.getElementById('loading-state'); if (el) el.style.display = 'none';
        renderCoverPage('cover');
        var cp = document.getElementById('cover-page'); if (cp) cp.style.display = 'none';
        if (window.VeamEngine) { VeamEngine.play(PlayerData.items, idx); }
        else { var ch = setInterval(function () { if (window.VeamEngine) { clearInterval(ch); VeamEngine.play(PlayerData.items, idx); } }, 50); }
    }

    function wirePlaylistEnd() {
        var wire = function () {
            if (window.VeamEngine && VeamEngine.EventBus) {
                VeamEngine.EventBus.on('playlistEnd', function () {
                    if (VeamEngine.Navigator) {
                        VeamEngine.Navigator._destroyCurrent();
                        VeamEngine.Navigator._active = false;
                        var vp = VeamEngine.Navigator._viewport;
                        if (vp) vp.style.display = 'none';
                        VeamEngine.PanelManager.hideAll();
                    }
                    try { if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage(JSON.stringify({ type: 'playlistEnd' })); } catch (ex) {}
                    showEndingPage();
                });
            } else { setTimeout(wire, 50); }
        };
        wire();
    }

    function init() {
        if (window.__VEAM_DATA__) {
            var d = window.__VEAM_DATA__;
            for (var k in d) { if (d.hasOwnProperty(k) && PlayerData.hasOwnProperty(k)) PlayerData[k] = d[k]; }
            PlayerData.autoPlay = !!d.autoPlay;
            applyVeamTheme(PlayerData.themeMode);
            if (window.parent !== window) { window.parent.postMessage({ type: 'mitaren-player-ready' }, '*'); }
            wirePlaylistEnd();
            if (PlayerData.items.length === 1 && !hasPlayableItem()) { autoPlayStart(0); }
            else { showCover(); }
            return;
        }
    }

    window.VeamPlayer = {
        data: PlayerData, mode: mode,
        play: function (startIndex) {
            if (window.VeamEngine && PlayerData.items.length > 0) {
                VeamEngine.play(PlayerData.items, startIndex || 0);
            }
        },
        stop: function () { if (window.VeamEngine) VeamEngine.stop(); },
        getPlayerData: function () { return PlayerData; },
        toggleTheme: toggleTheme,
        goToNextVeam: function () { if (PlayerData.nextVeamUrl) window.location.href = PlayerData.nextVeamUrl; },
        goToPrevVeam: function () { if (PlayerData.prevVeamUrl) window.location.href = PlayerData.prevVeamUrl; },
        modifyAction: function () {
            try { if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage(JSON.stringify({ type: 'modify' })); } catch (e) {}
        },
        playLast: function () {
            if (window.VeamEngine && PlayerData.items.length > 0) {
                VeamEngine.play(PlayerData.items, PlayerData.items.length - 1);
            }
        },
        nextAction: function () {
            if (window.__VEAM_DATA__) {
                try { if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage(JSON.stringify({ type: 'sharePreview' })); } catch (e) {}
            } else if (PlayerData.nextVeamUrl) {
                window.location.href = PlayerData.nextVeamUrl;
            }
        }
    };

    function startup() { wireThemeToggle(); try { init(); } catch (e) { console.error('VeamPlayer init error:', e); } }
    if (document.readyState === 'loading') { document.addEventListener('DOMContentLoaded', startup); } else { startup(); }
})();
";
        }

        /// <summary>
        /// Supplies the playback engine. EventBus carries events between parts, TemplateRegistry
        /// maps each item type to render, activate and destroy functions, PanelManager owns the
        /// overlay panels, and Navigator owns the viewport and current index. Navigator._goTo
        /// destroys the previous item's template before rendering and activating the next. When a
        /// template emits playFinished with auto-advance on, Navigator moves on, or emits
        /// playlistEnd after the last item. Navigation and YouTube player states are also posted to
        /// the host webview.
        /// </summary>
        private static string GetEngineJs()
        {
            // An engine.js found on disk replaces the copy below entirely.
            string fromFile = TryReadPlayer2File(@"js\engine.js");
            // The file is read again on every generation, so edits to it appear in the next page
            // built.
            if (fromFile != null) return fromFile;
            // In the in-class copy, Navigator.start sets the index to startIndex − 1 and calls
            // next, so start(items, 2) opens the third item; next past the last item emits
            // playlistEnd instead of moving. The image template shows each image for five seconds,
            // and clicking its countdown cancels the timer and calls setAutoAdvance(false), which
            // neither script here sets back to true. Arrow keys, space and Escape act only while
            // Navigator is active. Unknown types use the "file" template. If the audio analyser
            // setup throws, the canvas is hidden and playback continues.
            return @"
(function () {
    'use strict';

    // === YouTube IFrame API ===
    var _ytApiReady = false;
    var _ytApiCallbacks = [];
    (function () {
        var tag = document.createElement('script');
        tag.src = 'https://www.youtube.com/iframe_api';
        var first = document.getElementsByTagName('script')[0];
        if (first) first.parentNode.insertBefore(tag, first);
        else document.head.appendChild(tag);
    })();
    window.onYouTubeIframeAPIReady = function () {
        _ytApiReady = true;
        console.log('YT: IFrame API ready');
        for (var i = 0; i < _ytApiCallbacks.length; i++) { try { _ytApiCallbacks[i](); } catch (e) { console.error('YT callback error:', e); } }
        _ytApiCallbacks = [];
    };
    function _whenYTReady(cb) { if (_ytApiReady) cb(); else _ytApiCallbacks.push(cb); }
    function _ytStateString(state) {
        switch (state) {
            case -1: return 'unstarted';
            case 0: return 'ended';
            case 1: return 'playing';
            case 2: return 'paused';
            case 3: return 'buffering';
            case 5: return 'queued';
            default: return 'unknown';
        }
    }
    function _postMessage(msg) { try { if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage(JSON.stringify(msg)); } catch (e) {} }

    // === EventBus ===
    var EventBus = {
        _listeners: {},
        on: function (event, fn) { if (!this._listeners[event]) this._listeners[event] = []; this._listeners[event].push(fn); return fn; },
        off: function (event, fn) { var a = this._listeners[event]; if (!a) return; for (var i = a.length - 1; i >= 0; i--) { if (a[i] === fn) a.splice(i, 1); } },
        emit: function (event, data) { var a = this._listeners[event]; if (!a) return; for (var i = 0; i < a.length; i++) { try { a[i](data); } catch (e) { console.error('EventBus:', e); } } },
        once: function (event, fn) { var self = this; var w = function (d) { self.off(event, w); fn(d); }; this.on(event, w); }
    };

    // === TemplateRegistry ===
    var TemplateRegistry = {
        _templates: {},
        register: function (type, tpl) { this._templates[type] = tpl; },
        get: function (type) { return this._templates[type] || this._templates['file']; },
        types: function () { return Object.keys(this._templates); }
    };

    // === PanelManager ===
    var PanelManager = {
        _panels: {}, _container: null,
        init: function (c) { this._container = c; this._build(); },
        _build: function () {
            var c = this._container; if (!c) return;
            var names = ['header','footer','marquee','adLeft','adRight'];
            var classes = ['veam-panel veam-panel-header','veam-panel veam-panel-footer','veam-panel veam-panel-marquee','veam-panel veam-panel-ad veam-panel-ad-left','veam-panel veam-panel-ad veam-panel-ad-right'];
            for (var i = 0; i < names.length; i++) { var d = document.createElement('div'); d.className = classes[i]; d.style.display = 'none'; this._panels[names[i]] = d; c.appendChild(d); }
        },
        show: function (name, content) { var p = this._panels[name]; if (!p) return; if (content !== undefined) { if (typeof content === 'string') p.innerHTML = content; else { p.innerHTML = ''; p.appendChild(content); } } p.style.display = ''; EventBus.emit('panelShow', { panel: name }); },
        hide: function (name) { var p = this._panels[name]; if (!p) return; p.style.display = 'none'; },
        setMarquee: function (text, speed) { var p = this._panels.marquee; if (!p) return; p.innerHTML = '<div class=""marquee-track"" style=""animation-duration:' + (speed||60) + 's""><span class=""marquee-text"">' + esc(text) + '</span></div>'; p.style.display = ''; },
        hideAll: function () { for (var k in this._panels) { if (this._panels.hasOwnProperty(k)) this._panels[k].style.display = 'none'; } },
        getPanel: function (name) { return this._panels[name] || null; }
    };

    // === Navigator ===
    var Navigator = {
        _items: [], _currentIndex: -1, _viewport: null, _contentArea: null, _navPrev: null, _navNext: null, _itemCounter: null, _streamIndicator: null, _active: false, _autoAdvance: true,
        init: function (vp) {
            this._viewport = vp; this._contentArea = vp.querySelector('.veam-content');
            this._navPrev = vp.querySelector('.veam-nav-prev'); this._navNext = vp.querySelector('.veam-nav-next');
            this._itemCounter = vp.querySelector('.veam-item-counter');
            this._streamIndicator = vp.querySelector('.veam-stream-indicator');
            var self = this;
            if (this._navPrev) this._navPrev.addEventListener('click', function () { self.prev(); });
            if (this._navNext) this._navNext.addEventListener('click', function () { self.next(); });
            var stopBtn = vp.querySelector('.veam-nav-stop');
            if (stopBtn) stopBtn.addEventListener('click', function () { self.stop(); });
            document.addEventListener('keydown', function (e) {
                if (!self._active) return;
                if (e.key === 'ArrowRight' || e.key === ' ') { e.preventDefault(); self.next(); }
                if (e.key === 'ArrowLeft') { e.preventDefault(); self.prev(); }
                if (e.key === 'Escape') { e.preventDefault(); self.stop(); }
            });
            EventBus.on('playFinished', function () { if (self._autoAdvance && self._active) { if (self._currentIndex < self._items.length - 1) self.next(); else EventBus.emit('playlistEnd', {}); } });
        },
        start: function (items, startIndex) { this._items = items || []; this._currentIndex = (startIndex || 0) - 1; this._active = true; this._show(); this.next(); EventBus.emit('navigatorStart', { itemCount: items.length }); },
        stop: function () { this._destroyCurrent(); this._active = false; this._hide(); PanelManager.hideAll(); EventBus.emit('navigatorStop', {}); },
        next: function () { if (this._currentIndex >= this._items.length - 1) { EventBus.emit('playlistEnd', {}); return; } this._goTo(this._currentIndex + 1); },
        prev: function () { if (this._currentIndex <= 0) return; this._goTo(this._currentIndex - 1); },
        goTo: function (idx) { if (idx < 0 || idx >= this._items.length) return; this._goTo(idx); },
        getCurrentItem: function () { return this._items[this._currentIndex] || null; },
        getCurrentIndex: function () { return this._currentIndex; },
        getItemCount: function () { return this._items.length; },
        setAutoAdvance: function (v) { this._autoAdvance = v; },
        _goTo: function (idx) {
            this._destroyCurrent(); this._currentIndex = idx; var item = this._items[idx]; if (!item) return;
            var tpl = TemplateRegistry.get(item.type);
            if (tpl && tpl.render) tpl.render(item, this._contentArea);
            if (tpl && tpl.activate) tpl.activate(item, this._contentArea);
            this._updateNav(); EventBus.emit('navigate', { index: idx, item: item, total: this._items.length });
            _postMessage({ type: 'navigate', index: idx, itemType: item.type, itemName: item.name || '', total: this._items.length });
        },
        _destroyCurrent: function () { if (this._currentIndex < 0) return; var item = this._items[this._currentIndex]; if (!item) return; var tpl = TemplateRegistry.get(item.type); if (tpl && tpl.destroy) tpl.destroy(this._contentArea); if (this._contentArea) this._contentArea.innerHTML = ''; },
        _updateNav: function () {
            var hp = this._currentIndex > 0, hn = this._currentIndex < this._items.length - 1;
            if (this._navPrev) this._navPrev.style.display = hp ? '' : 'none';
            if (this._navNext) this._navNext.style.display = hn ? '' : 'none';
            if (this._itemCounter) { this._itemCounter.textContent = (this._currentIndex + 1) + ' / ' + this._items.length; this._itemCounter.style.display = this._items.length > 1 ? '' : 'none'; }
            if (this._streamIndicator) { var item = this._items[this._currentIndex]; if (item) { var isPreview = !!window.__VEAM_DATA__; var isLocal = isPreview && !!item.cdnUrl; var isLink = item.type === 'link'; var itemUrl = item.url || ''; var isYT = itemUrl.indexOf('youtube.com') !== -1 || itemUrl.indexOf('youtu.be') !== -1; if (isLink) { this._streamIndicator.textContent = 'opening external link'; this._streamIndicator.className = 'veam-stream-indicator veam-stream-external'; } else if (isYT) { this._streamIndicator.textContent = 'streaming from YouTube'; this._streamIndicator.className = 'veam-stream-indicator veam-stream-cloud'; } else if (isLocal) { this._streamIndicator.textContent = 'streaming locally'; this._streamIndicator.className = 'veam-stream-indicator veam-stream-local'; } else { this._streamIndicator.textContent = 'streaming from cloud'; this._streamIndicator.className = 'veam-stream-indicator veam-stream-cloud'; } this._streamIndicator.style.display = ''; } else { this._streamIndicator.style.display = 'none'; } }
        },
        _show: function () { if (this._viewport) this._viewport.style.display = ''; var c = document.getElementById('cover-page'); if (c) c.style.display = 'none'; var i = document.getElementById('info-btn'); if (i) i.style.display = 'none'; },
        _hide: function () { if (this._viewport) this._viewport.style.display = 'none'; var c = document.getElementById('cover-page'); if (c) c.style.display = ''; var i = document.getElementById('info-btn'); if (i) i.style.display = ''; }
    };

    function esc(s) { var d = document.createElement('div'); d.textContent = s || ''; return d.innerHTML.replace(/""/g, '&quot;'); }
    function formatBytes(b) { if (!b || isNaN(b)) return ''; b = parseInt(b,10); if (b < 1024) return b + ' B'; if (b < 1048576) return (b/1024).toFixed(1) + ' KB'; return (b/1048576).toFixed(1) + ' MB'; }

    // === Templates ===
    TemplateRegistry.register('video', {
        _ytPlayer: null,
        render: function (item, c) {
            var src = item.cdnUrl || item.url || '';
            var isYT = src.indexOf('youtube.com') !== -1 || src.indexOf('youtu.be') !== -1;
            var html = '<div class=""veam-template veam-template-video"">';
            if (isYT) {
                var vid = src.match(/(?:youtu\.be\/|youtube\.com\/(?:watch\?v=|embed\/))([^&?\/]+)/);
                vid = vid ? vid[1] : '';
                item._ytVideoId = vid;
                html += '<div class=""veam-yt-wrapper""><div id=""veam-yt-player""></div></div>';
                html += '<div class=""veam-yt-replay"" id=""veam-yt-replay"" style=""display:none""></div>';
                html += '<button class=""veam-video-play-overlay veam-yt-overlay visible"" id=""veam-video-play-overlay""><span class=""veam-video-play-icon"">&#9654;</span></button>';
            } else {
                html += '<video class=""veam-video"" controls autoplay playsinline' + (item.thumbnailUrl ? ' poster=""' + esc(item.thumbnailUrl) + '""' : '') + '><source src=""' + esc(src) + '"" type=""video/mp4""></video>';
                html += '<button class=""veam-video-play-overlay"" id=""veam-video-play-overlay""><span class=""veam-video-play-icon"">&#9654;</span></button>';
            }
            if (item.name) html += '<div class=""veam-item-title"">' + esc(item.name) + '</div>';
            if (item.description) html += '<div class=""veam-item-desc"">' + esc(item.description) + '</div>';
            html += '</div>'; c.innerHTML = html;
        },
        activate: function (item, c) {
            var self = this;
            if (item._ytVideoId) {
                _whenYTReady(function () {
                    console.log('YT: Creating player for ' + item._ytVideoId);
                    self._ytPlayer = new YT.Player('veam-yt-player', {
                        height: '100%', width: '100%',
                        videoId: item._ytVideoId,
                        playerVars: { autoplay: 1, controls: 1, rel: 0, modestbranding: 1, enablejsapi: 1, theme: 'dark', fs: 1 },
                        events: {
                            onReady: function (e) {
                                console.log('YT: Player ready');
                                _postMessage({ type: 'youtubeState', state: 'ready', videoId: item._ytVideoId });
                            },
                            onStateChange: function (e) {
                                var stateStr = _ytStateString(e.data);
                                console.log('YT: ' + stateStr + ' (' + e.data + ')');
                                _postMessage({ type: 'youtubeState', state: stateStr, videoId: item._ytVideoId });
                                var replayEl = document.getElementById('veam-yt-replay');
                                if (e.data === YT.PlayerState.ENDED) {
                                    console.log('YT: Video ended');
                                    if (replayEl) replayEl.style.display = '';
                                    EventBus.emit('playFinished', { item: item, type: 'video' });
                                }
                                var playOvl = document.getElementById('veam-video-play-overlay');
                                if (e.data === YT.PlayerState.PLAYING) { if (replayEl) replayEl.style.display = 'none'; if (playOvl) playOvl.classList.remove('visible'); }
                                if (e.data === YT.PlayerState.BUFFERING) { if (replayEl) replayEl.style.display = 'none'; if (playOvl) playOvl.classList.remove('visible'); }
                                if (e.data === YT.PlayerState.PAUSED) { if (playOvl) playOvl.classList.add('visible'); }
                            },
                            onError: function (e) {
                                console.log('YT: Error ' + e.data);
                                _postMessage({ type: 'youtubeState', state: 'error', videoId: item._ytVideoId, errorCode: e.data });
                            }
                        }
                    });
                    var replayEl = document.getElementById('veam-yt-replay');
                    if (replayEl) replayEl.addEventListener('click', function () {
                        if (self._ytPlayer && self._ytPlayer.seekTo) { self._ytPlayer.seekTo(0); self._ytPlayer.playVideo(); replayEl.style.display = 'none'; }
                    });
                    var playOvl = document.getElementById('veam-video-play-overlay');
                    if (playOvl) playOvl.addEventListener('click', function (ev) {
                        ev.stopPropagation();
                        if (self._ytPlayer && self._ytPlayer.playVideo) self._ytPlayer.playVideo();
                        playOvl.classList.remove('visible');
                    });
                });
            } else {
                var v = c.querySelector('video');
                if (v) {
                    var playOvl = c.querySelector('#veam-video-play-overlay');
                    v.addEventListener('ended', function () { EventBus.emit('playFinished', { item: item, type: 'video' }); });
                    v.addEventListener('pause', function () { if (!v.ended && playOvl) playOvl.classList.add('visible'); });
                    v.addEventListener('play', function () { if (playOvl) playOvl.classList.remove('visible'); });
                    v.addEventListener('click', function () { if (v.paused) v.play(); else v.pause(); });
                    if (playOvl) playOvl.addEventListener('click', function (ev) { ev.stopPropagation(); v.play(); });
                    var vPlayPromise = v.play();
                    if (vPlayPromise !== undefined) { vPlayPromise.catch(function () { if (playOvl) playOvl.classList.add('visible'); }); }
                }
            }
        },
        destroy: function (c) {
            if (this._ytPlayer) { try { this._ytPlayer.destroy(); } catch (e) {} this._ytPlayer = null; }
            var v = c.querySelector('video'); if (v) { v.pause(); v.src = ''; }
        }
    });

    TemplateRegistry.register('audio', {
        _animId: null, _analyser: null, _audioCtx: null, _sourceNode: null, _particles: [],
        render: function (item, c) {
            var src = item.cdnUrl || item.url || '';
            var thumb = item.thumbnailUrl || '';
            var html = '<div class=""veam-template veam-template-audio"">';
            if (thumb) html += '<div class=""veam-audio-backdrop"" style=""background-image:url(\'' + esc(thumb) + '\')""></div>';
            html += '<div class=""veam-audio-backdrop-overlay""></div>';
            html += '<canvas class=""veam-audio-canvas"" id=""veam-audio-canvas""></canvas>';
            html += '<div class=""veam-audio-content"">';
            html += '<div class=""veam-audio-now-playing"">N O W &nbsp; P L A Y I N G</div>';
            html += '<div class=""veam-audio-art-ring"" id=""veam-audio-art-ring"">';
            html += '<div class=""veam-audio-ring-glow""></div>';
            if (thumb) {
                html += '<img class=""veam-audio-art"" src=""' + esc(thumb) + '"" onerror=""this.style.display=\'none\';this.nextElementSibling.style.display=\'flex\'"" />';
                html += '<div class=""veam-audio-art-placeholder"" style=""display:none"">&#9835;</div>';
            } else {
                html += '<div class=""veam-audio-art-placeholder"">&#9835;</div>';
            }
            html += '</div>';
            if (item.name) html += '<div class=""veam-audio-title"">' + esc(item.name) + '</div>';
            if (item.description) html += '<div class=""veam-audio-desc"">' + esc(item.description) + '</div>';
            html += '<div class=""veam-audio-controls"">';
            html += '<button class=""veam-audio-skip-btn"" id=""veam-audio-prev"" title=""Previous"">&#9198;</button>';
            html += '<button class=""veam-audio-play-btn"" id=""veam-audio-play-btn"" title=""Play/Pause""><span class=""veam-audio-play-icon"" id=""veam-audio-play-icon"">&#10074;&#10074;</span></button>';
            html += '<button class=""veam-audio-skip-btn"" id=""veam-audio-next"" title=""Next"">&#9197;</button>';
            html += '</div>';
            html += '<div class=""veam-audio-progress-wrap"">';
            html += '<span class=""veam-audio-time"" id=""veam-audio-time-cur"">0:00</span>';
            html += '<div class=""veam-audio-progress"" id=""veam-audio-progress""><div class=""veam-audio-progress-fill"" id=""veam-audio-progress-fill""></div><div class=""veam-audio-progress-glow"" id=""veam-audio-progress-glow""></div></div>';
            html += '<span class=""veam-audio-time"" id=""veam-audio-time-dur"">0:00</span>';
            html += '</div>';
            html += '</div>';
            html += '<audio class=""veam-audio"" id=""veam-audio-el"" autoplay><source src=""' + esc(src) + '"">Your browser does not support audio.</audio>';
            html += '</div>'; c.innerHTML = html;
        },
        activate: function (item, c) {
            var self = this; self._particles = [];
            var audio = c.querySelector('#veam-audio-el'); if (!audio) return;
            var playBtn = c.querySelector('#veam-audio-play-btn'), playIcon = c.querySelector('#veam-audio-play-icon');
            var prevBtn = c.querySelector('#veam-audio-prev'), nextBtn = c.querySelector('#veam-audio-next');
            var timeCur = c.querySelector('#veam-audio-time-cur'), timeDur = c.querySelector('#veam-audio-time-dur');
            var progressBar = c.querySelector('#veam-audio-progress'), progressFill = c.querySelector('#veam-audio-progress-fill');
            var progressGlow = c.querySelector('#veam-audio-progress-glow');
            var canvas = c.querySelector('#veam-audio-canvas'), artRing = c.querySelector('#veam-audio-art-ring');
            var templateEl = c.querySelector('.veam-template-audio');
            function formatTime(s) { if (isNaN(s)||!isFinite(s)) return '0:00'; var m=Math.floor(s/60); var sec=Math.floor(s%60); return m+':'+(sec<10?'0':'')+sec; }
            function updatePlayState() {
                var paused = audio.paused;
                if (playIcon) playIcon.innerHTML = paused ? '&#9654;' : '&#10074;&#10074;';
                if (templateEl) { if (paused) { templateEl.classList.remove('veam-audio-playing'); templateEl.classList.add('veam-audio-paused'); } else { templateEl.classList.add('veam-audio-playing'); templateEl.classList.remove('veam-audio-paused'); } }
            }
            if (playBtn) playBtn.addEventListener('click', function () { if (audio.paused) audio.play(); else audio.pause(); });
            if (artRing) { artRing.style.cursor = 'pointer'; artRing.addEventListener('click', function () { if (audio.paused) audio.play(); else audio.pause(); }); }
            if (prevBtn) prevBtn.addEventListener('click', function () { Navigator.prev(); });
            if (nextBtn) nextBtn.addEventListener('click', function () { Navigator.next(); });
            audio.addEventListener('play', updatePlayState);
            audio.addEventListener('pause', updatePlayState);
            audio.addEventListener('ended', function () { updatePlayState(); EventBus.emit('playFinished', { item: item, type: 'audio' }); });
            audio.addEventListener('loadedmetadata', function () { if (timeDur) timeDur.textContent = formatTime(audio.duration); });
            audio.addEventListener('timeupdate', function () { if (timeCur) timeCur.textContent = formatTime(audio.currentTime); if (audio.duration && progressFill) { var pct=(audio.currentTime/audio.duration)*100; progressFill.style.width=pct+'%'; if (progressGlow) progressGlow.style.left=pct+'%'; } });
            if (progressBar) progressBar.addEventListener('click', function (e) { var rect=progressBar.getBoundingClientRect(); var pct=(e.clientX-rect.left)/rect.width; if (audio.duration) audio.currentTime=pct*audio.duration; });
            if (canvas) {
                try {
                    var ctx = canvas.getContext('2d');
                    var audioCtx = new (window.AudioContext || window.webkitAudioContext)();
                    var analyser = audioCtx.createAnalyser(); analyser.fftSize = 512; analyser.smoothingTimeConstant = 0.82;
                    var source = audioCtx.createMediaElementSource(audio); source.connect(analyser); analyser.connect(audioCtx.destination);
                    self._audioCtx = audioCtx; self._analyser = analyser; self._sourceNode = source;
                    var bufLen = analyser.frequencyBinCount; var dataArr = new Uint8Array(bufLen); var particles = self._particles;
                    function drawVis() {
                        self._animId = requestAnimationFrame(drawVis); analyser.getByteFrequencyData(dataArr);
                        var dpr=window.devicePixelRatio||1; var w=canvas.clientWidth; var h=canvas.clientHeight;
                        var cw=Math.floor(w*dpr); var ch=Math.floor(h*dpr);
                        if (canvas.width!==cw) canvas.width=cw; if (canvas.height!==ch) canvas.height=ch;
                        ctx.setTransform(dpr,0,0,dpr,0,0); ctx.clearRect(0,0,w,h);
                        var cx=w/2, cy=h*0.42, artR=Math.min(w,h)*0.16;
                        if (artRing) { var ar=artRing.getBoundingClientRect(); var cr=canvas.getBoundingClientRect(); cx=ar.left+ar.width/2-cr.left; cy=ar.top+ar.height/2-cr.top; artR=ar.width/2; }
                        var bassSum=0; for(var b=0;b<12;b++) bassSum+=dataArr[b]; var bassE=bassSum/(12*255);
                        ctx.beginPath(); ctx.arc(cx,cy,artR+4,0,Math.PI*2);
                        ctx.strokeStyle='rgba(120,100,255,'+(0.06+bassE*0.2)+')'; ctx.lineWidth=2;
                        ctx.shadowColor='rgba(120,100,255,'+(0.25+bassE*0.45)+')'; ctx.shadowBlur=18+bassE*20; ctx.stroke(); ctx.shadowBlur=0;
                        var barCount=80; var innerR=artR+8; var maxBarH=artR*0.65; var usable=Math.min(bufLen,128); var bw=(2*Math.PI*innerR/barCount)*0.5;
                        for(var i=0;i<barCount;i++){
                            var angle=(i/barCount)*Math.PI*2-Math.PI/2; var bi=Math.floor((i/barCount)*usable); var val=dataArr[bi]/255; var barH=val*maxBarH; if(barH<1.5)barH=1.5;
                            var cosA=Math.cos(angle),sinA=Math.sin(angle); var x1=cx+cosA*innerR,y1=cy+sinA*innerR,x2=cx+cosA*(innerR+barH),y2=cy+sinA*(innerR+barH);
                            var grad=ctx.createLinearGradient(x1,y1,x2,y2); grad.addColorStop(0,'rgba(80,120,255,'+(0.25+val*0.45)+')'); grad.addColorStop(0.5,'rgba(140,100,255,'+(0.4+val*0.45)+')'); grad.addColorStop(1,'rgba(210,130,255,'+(0.5+val*0.4)+')');
                            ctx.beginPath();ctx.moveTo(x1,y1);ctx.lineTo(x2,y2);ctx.lineWidth=bw;ctx.lineCap='round';ctx.strokeStyle=grad;ctx.stroke();
                            if(val>0.12){var ibh=barH*0.28;var ix1=cx+cosA*(innerR-2),iy1=cy+sinA*(innerR-2),ix2=cx+cosA*(innerR-2-ibh),iy2=cy+sinA*(innerR-2-ibh);ctx.beginPath();ctx.moveTo(ix1,iy1);ctx.lineTo(ix2,iy2);ctx.lineWidth=bw*0.5;ctx.lineCap='round';ctx.strokeStyle='rgba(100,140,255,'+(val*0.2)+')';ctx.stroke();}
                        }
                        if(bassE>0.3&&particles.length<55){var sc=Math.floor(bassE*3);for(var s=0;s<sc;s++){var pa=Math.random()*Math.PI*2;var pd=innerR+maxBarH*(0.3+Math.random()*0.7);particles.push({x:cx+Math.cos(pa)*pd,y:cy+Math.sin(pa)*pd,vx:Math.cos(pa)*(0.2+Math.random()*0.6),vy:Math.sin(pa)*(0.2+Math.random()*0.6)-0.4,size:1.2+bassE*2.5,life:1,decay:0.005+Math.random()*0.012,hue:220+Math.random()*80});}}
                        for(var p=particles.length-1;p>=0;p--){var pt=particles[p];pt.x+=pt.vx;pt.y+=pt.vy;pt.vy-=0.015;pt.life-=pt.decay;if(pt.life<=0){particles.splice(p,1);continue;}var alpha=pt.life*0.65;ctx.beginPath();ctx.arc(pt.x,pt.y,pt.size*pt.life,0,Math.PI*2);ctx.fillStyle='hsla('+pt.hue+',70%,72%,'+alpha+')';ctx.shadowColor='hsla('+pt.hue+',80%,60%,'+(alpha*0.4)+')';ctx.shadowBlur=5;ctx.fill();}
                        ctx.shadowBlur=0;ctx.setTransform(1,0,0,1,0,0);
                    }
                    drawVis();
                } catch (e) { canvas.style.display = 'none'; }
            }
            var playPromise = audio.play();
            if (playPromise !== undefined) { playPromise.catch(function () { updatePlayState(); }); }
            updatePlayState();
        },
        destroy: function (c) {
            if (this._animId) { cancelAnimationFrame(this._animId); this._animId = null; }
            if (this._audioCtx) { try { this._audioCtx.close(); } catch (e) {} this._audioCtx = null; this._analyser = null; this._sourceNode = null; }
            this._particles = [];
            var a = c.querySelector('#veam-audio-el'); if (a) { a.pause(); a.src = ''; }
        }
    });

    TemplateRegistry.register('image', {
        _timer: null, _tickInterval: null, _duration: 5000, _paused: false, _remaining: 0,
        render: function (item, c) {
            var src = item.cdnUrl || item.url || item.thumbnailUrl || '';
            var totalSec = Math.ceil(this._duration / 1000);
            var circ = 2 * Math.PI * 11;
            var html = '<div class=""veam-template veam-template-image"">';
            html += '<img class=""veam-image"" src=""' + esc(src) + '"" alt=""' + esc(item.name || '') + '"" onerror=""this.style.display=\'none\'"" />';
            if (item.name) html += '<div class=""veam-item-title"">' + esc(item.name) + '</div>';
            if (item.description) html += '<div class=""veam-item-desc"">' + esc(item.description) + '</div>';
            html += '<div class=""veam-countdown"" id=""veam-countdown"" title=""Click to pause auto-advance"">';
            html += '<div class=""veam-countdown-ring""><svg viewBox=""0 0 28 28""><circle class=""veam-countdown-ring-bg"" cx=""14"" cy=""14"" r=""11""/>';
            html += '<circle class=""veam-countdown-ring-fill"" id=""veam-countdown-ring"" cx=""14"" cy=""14"" r=""11"" stroke-dasharray=""' + circ.toFixed(1) + '"" stroke-dashoffset=""0""/>';
            html += '</svg></div>';
            html += '<span class=""veam-countdown-seconds"" id=""veam-countdown-sec"">' + totalSec + '</span>';
            html += '<span class=""veam-countdown-label"" id=""veam-countdown-label"">auto</span>';
            html += '</div></div>'; c.innerHTML = html;
        },
        activate: function (item, c) {
            var self = this; var totalMs = this._duration; var totalSec = Math.ceil(totalMs / 1000); var circ = 2 * Math.PI * 11;
            self._paused = false; self._remaining = totalSec;
            var secEl = document.getElementById('veam-countdown-sec'); var ringEl = document.getElementById('veam-countdown-ring');
            var labelEl = document.getElementById('veam-countdown-label'); var wrapEl = document.getElementById('veam-countdown');
            self._tickInterval = setInterval(function () {
                if (self._paused) return; self._remaining--;
                if (secEl) secEl.textContent = Math.max(self._remaining, 0);
                if (ringEl) { var p = 1 - (self._remaining / totalSec); ringEl.setAttribute('stroke-dashoffset', (circ * (1 - p)).toFixed(1)); }
            }, 1000);
            self._timer = setTimeout(function () { EventBus.emit('playFinished', { item: item, type: 'image' }); }, totalMs);
            if (wrapEl) { wrapEl.addEventListener('click', function () {
                if (!self._paused) { self._paused = true; if (self._timer) { clearTimeout(self._timer); self._timer = null; } Navigator.setAutoAdvance(false); wrapEl.classList.add('veam-countdown-paused'); if (labelEl) labelEl.textContent = 'paused'; wrapEl.title = 'Auto-advance paused'; }
            }); }
        },
        destroy: function () { if (this._timer) { clearTimeout(this._timer); this._timer = null; } if (this._tickInterval) { clearInterval(this._tickInterval); this._tickInterval = null; } }
    });

    TemplateRegistry.register('link', {
        render: function (item, c) {
            var src = item.url || '';
            var html = '<div class=""veam-template veam-template-link"">';
            html += '<div class=""veam-link-header""><a class=""veam-link-url"" href=""' + esc(src) + '"" target=""_blank"">' + esc(item.name || src) + '</a>';
            if (item.description) html += '<div class=""veam-item-desc"">' + esc(item.description) + '</div>';
            html += '</div><iframe class=""veam-link-frame"" src=""' + esc(src) + '"" sandbox=""allow-scripts allow-same-origin allow-popups""></iframe></div>'; c.innerHTML = html;
        },
        activate: function () {},
        destroy: function (c) { var f = c.querySelector('iframe'); if (f) f.src = 'about:blank'; }
    });

    // Foreign-video -> MP4 convert bridge (desktop app / ?mode=app only).
    function isForeignConvertibleVideo(item) {
        try {
            if (new URLSearchParams(window.location.search).get('mode') !== 'app') return false;
        } catch (e) { return false; }
        return /\.(mkv|avi|wmv|mov|mts|flv|mpg|mpeg|m4v|dvr-ms)$/i.test((item && (item.name || item.url)) || '');
    }
    function registerConvertBridge() {
        if (window.veamStartConvert) return;
        window.veamStartConvert = function (btn) {
            // Conversion isn't wired up yet -- surface an honest 'not implemented'
            // message instead of firing a broken convert. Download stays as fallback.
            var s = document.getElementById('veam-convert-status');
            if (s) s.textContent = 'Conversion isn\'t available yet. Please download the file for now.';
        };
        window.veamSetConvertProgress = function (pct) {
            var b = document.getElementById('veam-convert-btn');
            if (b) b.textContent = 'Converting... ' + Math.round(pct) + '%';
        };
        window.veamConvertFailed = function (msg) {
            var b = document.getElementById('veam-convert-btn');
            if (b) { b.disabled = false; b.textContent = 'Convert to MP4'; }
            var s = document.getElementById('veam-convert-status');
            if (s) s.textContent = msg || 'Conversion failed. You can still download the file.';
        };
    }

    TemplateRegistry.register('file', {
        render: function (item, c) {
            var src = item.cdnUrl || item.downloadUrl || item.url || '';
            var html = '<div class=""veam-template veam-template-file"">';
            html += '<div class=""veam-file-icon"">&#128196;</div>';
            html += '<div class=""veam-item-title"">' + esc(item.name || 'File') + '</div>';
            if (item.description) html += '<div class=""veam-item-desc"">' + esc(item.description) + '</div>';
            if (item.size) html += '<div class=""veam-file-size"">' + formatBytes(item.size) + '</div>';
            if (isForeignConvertibleVideo(item)) {
                registerConvertBridge();
                html += '<button class=""veam-file-download"" id=""veam-convert-btn"" data-name=""' + esc(item.name || '') + '"" onclick=""veamStartConvert(this)"">Convert to MP4 (coming soon)</button>';
                html += '<div id=""veam-convert-status"" class=""veam-item-desc"" style=""margin-top:8px""></div>';
            }
            if (src) html += '<a class=""veam-file-download"" href=""' + esc(src) + '"" target=""_blank"" download>Download</a>';
            html += '</div>'; c.innerHTML = html;
        },
        activate: function () {},
        destroy: function () {}
    });

    // === Engine Init ===
    var _engineInit = false;
    function initEngine() {
        if (_engineInit) return;
        var vp = document.getElementById('veam-playback'); if (!vp) return;
        _engineInit = true;
        Navigator.init(vp); PanelManager.init(vp);
    }

    window.VeamEngine = {
        EventBus: EventBus, TemplateRegistry: TemplateRegistry, Navigator: Navigator, PanelManager: PanelManager,
        init: initEngine,
        play: function (items, startIndex) { if (!items || items.length === 0) return; initEngine(); Navigator.start(items, startIndex || 0); },
        stop: function () { Navigator.stop(); }
    };

    // Global pause/play helpers for WebView2 interop (called from C# via ExecuteScriptAsync)
    window.veamPause = function () {
        var vp = document.querySelector('.veam-template-video video');
        if (vp && !vp.paused) vp.pause();
        var ap = document.querySelector('.veam-template-audio audio');
        if (ap && !ap.paused) ap.pause();
    };
    window.veamPlay = function () {
        var vp = document.querySelector('.veam-template-video video');
        if (vp && vp.paused) vp.play();
        var ap = document.querySelector('.veam-template-audio audio');
        if (ap && ap.paused) ap.play();
    };

    if (document.readyState === 'loading') { document.addEventListener('DOMContentLoaded', initEngine); } else { initEngine(); }
})();
";
        }

        /// <summary>
        /// Supplies window.VeamAPI and window.VeamWheel. Every call in the in-class API answers
        /// locally without a network request: isLoggedIn returns false, lists come back empty,
        /// reply and submitVote report success false, and avatarUrl builds a bucket URL from
        /// CdnBase and the user id.
        /// </summary>
        private static string GetVeamApiJs()
        {
            // An API file on disk replaces this copy entirely, including the CDN_BASE value
            // spliced in below.
            string fromFile = TryReadPlayer2File(@"js\veam-api.js");
            // The disk copy is read again on every generation.
            if (fromFile != null) return fromFile;
            return @"
window.VeamAPI = window.VeamAPI || (function () {
    var CDN_BASE = '" + CdnBase + @"';
    function httpsUrl(u) { return (u || '').replace(/^http:\/\//i, 'https://'); }
    function no() { return false; }
    function nullish() { return null; }
    function resolved(v) { return { then: function (f) { try { f(v); } catch (e) { } return resolved(v); }, catch: function () { return resolved(v); } }; }
    return {
        httpsUrl: httpsUrl,
        baseUrl: function () { return ''; },
        isLoggedIn: no,
        getAuth: nullish,
        resolveAvatarUrl: function () { return ''; },
        avatarUrl: function (uid) { return uid ? CDN_BASE + uid + '/userprofile/Avatar.jpg' : ''; },
        getChannel: function () { return resolved(null); },
        getContacts: function () { return resolved({ contacts: [] }); },
        getPackages: function () { return resolved({ packages: [] }); },
        getChannelPackages: function () { return resolved(null); },
        refreshProfile: function () { return resolved(null); },
        validateToken: function () { return resolved({ valid: false }); },
        reply: function () { return resolved({ success: false }); },
        getVoteResults: function () { return resolved(null); },
        submitVote: function () { return resolved({ success: false }); },
        isLocal: false
    };
})();
window.VeamWheel = window.VeamWheel || { svg: function () { return ''; }, html: function () { return ''; } };
";
        }

        /// <summary>
        /// Supplies the data sheet script. Each time the info button opens the overlay, it builds
        /// an HTML summary of VeamPlayer.data: package, sender, recipients and items. The close
        /// button or the Escape key hides the overlay again.
        /// </summary>
        private static string GetDataSheetJs()
        {
            // A datasheet.js on disk replaces this copy entirely.
            string fromFile = TryReadPlayer2File(@"js\datasheet.js");
            // The disk copy is read again on every generation.
            if (fromFile != null) return fromFile;
            // formatSize shows under 1024 bytes in B, under 1048576 in KB with one decimal, and
            // larger sizes in MB; for example, "1536" gives "1.5 KB". Each badge class is "badge-"
            // plus the item type, and the stylesheet colours only video, audio, image, link and
            // file badges. While the overlay is open, page scrolling is locked by setting the
            // body's overflow to hidden.
            return @"
(function () {
    'use strict';
    function esc(s) { var d = document.createElement('div'); d.textContent = s || ''; return d.innerHTML; }
    function formatSize(bytes) { if (!bytes || isNaN(bytes)) return ''; var b = parseInt(bytes, 10); if (b < 1024) return b + ' B'; if (b < 1048576) return (b / 1024).toFixed(1) + ' KB'; return (b / 1048576).toFixed(1) + ' MB'; }
    function field(label, value, extraClass, mono) {
        var style = mono ? ' style=""font-family:monospace;font-size:12px;opacity:0.6""' : '';
        var cls = extraClass ? ' ' + extraClass : '';
        return '<div class=""field""><div class=""field-label"">' + esc(label) + '</div><div class=""field-value' + cls + '""' + style + '>' + esc(value) + '</div></div>';
    }
    function renderDataSheet() {
        var data = window.VeamPlayer ? window.VeamPlayer.data : null;
        if (!data) return '';
        var html = '';
        html += '<div class=""section""><div class=""section-title"">Package Overview</div><div class=""section-body"">';
        html += field('Subject', data.subject, 'subject');
        if (data.description) html += field('Description', data.description);
        html += field('Package ID', data.packageId, null, true);
        html += field('Playlist ID', data.playlistId, null, true);
        if (data.version) html += field('Version', data.version);
        if (data.dateCreated) html += field('Date Created', data.dateCreated);
        html += '</div></div>';
        html += '<div class=""section""><div class=""section-title"">Sender</div><div class=""section-body"">';
        html += field('Name', data.ownerName);
        if (data.ownerEmail) html += field('Email', data.ownerEmail);
        html += field('Owner ID', data.ownerId, null, true);
        html += '</div></div>';
        if (data.recipients && data.recipients.length > 0) {
            html += '<div class=""section""><div class=""section-title"">Recipients (' + data.recipients.length + ')</div><div class=""section-body""><div class=""recipient-list"">';
            for (var i = 0; i < data.recipients.length; i++) { var r = data.recipients[i]; html += '<span class=""recipient-chip"">' + esc(r.name || r.email || 'Unknown') + '</span>'; }
            html += '</div></div></div>';
        }
        if (data.items && data.items.length > 0) {
            html += '<div class=""section""><div class=""section-title"">Playlist Items (' + data.items.length + ')</div><div class=""section-body"">';
            for (var j = 0; j < data.items.length; j++) {
                var item = data.items[j]; var bc = 'badge-' + item.type;
                html += '<div class=""item-card""><div class=""item-name""><span class=""badge ' + bc + '"">' + esc(item.type) + '</span> &nbsp;' + esc(item.name || '(untitled)') + '</div>';
                if (item.description) html += '<div class=""item-detail"">Description: ' + esc(item.description) + '</div>';
                if (item.size) html += '<div class=""item-detail"">Size: ' + formatSize(item.size) + '</div>';
                html += '</div>';
            }
            html += '</div></div>';
        }
        return html;
    }
    function showDataSheet() { var o = document.getElementById('datasheet-overlay'); if (!o) return; var b = o.querySelector('.datasheet-body'); if (b) b.innerHTML = renderDataSheet(); o.classList.add('active'); document.body.style.overflow = 'hidden'; }
    function hideDataSheet() { var o = document.getElementById('datasheet-overlay'); if (!o) return; o.classList.remove('active'); document.body.style.overflow = ''; }
    function wireButtons() {
        var ib = document.getElementById('info-btn'); if (ib) ib.addEventListener('click', showDataSheet);
        var cb = document.getElementById('datasheet-close'); if (cb) cb.addEventListener('click', hideDataSheet);
        document.addEventListener('keydown', function (e) { if (e.key === 'Escape') hideDataSheet(); });
    }
    window.VeamDataSheet = { show: showDataSheet, hide: hideDataSheet, render: renderDataSheet };
    if (document.readyState === 'loading') { document.addEventListener('DOMContentLoaded', wireButtons); } else { wireButtons(); }
})();
";
        }
        // Player templates: the set of item types handled by a dedicated template.
        // Anything outside this set (e.g. ".xls", ".exe", ".docx") is treated as an
        // unknown "file" item and rendered as a download — regardless of what the
        // client claimed in the playlist.
        private static readonly HashSet<string> KnownFileTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "video", "audio", "image", "link", "file", "textslide"
        };
    }
}
