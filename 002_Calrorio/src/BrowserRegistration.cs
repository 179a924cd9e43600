/*
 * Registers this app with the Windows shell, per user, as a browser, an EPUB reader and the
 * handler for its own scheme, and passes links on to whichever other browser the user chose.
 * Register writes ProgIds whose open commands all run exePath with the target as one quoted
 * argument, then points RegisteredApplications at a Capabilities key. Unregister deletes those
 * same paths. Register, Unregister and the context-menu methods all end with an SHChangeNotify so
 * the shell rereads associations. The Ensure methods look for an existing registration and call
 * the matching Register method only when it is missing or, for the main registration, when the
 * mitaren command names a different exe. OpenInDefaultBrowser reads the user's https choice,
 * resolves its open command through GetBrowserCommand and starts it with LaunchWithCommand,
 * falling back to msedge.exe and then to the shell.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Calrorio
{
    /// <summary>
    /// Writes and removes per-user (HKCU) shell registrations: ProgIds for URLs, HTML and EPUB, the
    /// mitaren scheme, a Default apps entry and two right-click verbs. Every key goes under HKCU,
    /// so none of this needs elevation.
    /// </summary>
    public static class BrowserRegistration
    {
        /// <summary>
        /// AppName is both the display name inside Capabilities and the value name under
        /// RegisteredApplications that IsRegistered and Unregister look for.
        /// </summary>
        private const string AppName = "Mitaren";
        private const string AppDescription = "Mitaren Browser";
        /// <summary>
        /// ProgIdUrl is also compared with the user's https choice in OpenInDefaultBrowser, so
        /// renaming it changes how this app recognises itself as the current default.
        /// </summary>
        private const string ProgIdUrl = "MitarenURL";
        private const string ProgIdHtml = "MitarenHTML";
        private const string ProgIdEpub = "MitarenEPUB";
        private const string ContextMenuVerb = "ShareViaMitaren";
        /// <summary>
        /// The * class attaches the verb to every file type; the AppliesTo value written in
        /// RegisterContextMenu narrows it to ShareableExtensions. IsContextMenuRegistered,
        /// UnregisterContextMenu and Unregister all use this same path.
        /// </summary>
        private const string ContextMenuRegistryPath = @"Software\Classes\*\shell\" + ContextMenuVerb;
        private const string EpubContextMenuVerb = "OpenWithMitaren";
        /// <summary>
        /// The verb sits directly under the .epub extension key, so it appears on .epub files
        /// whichever ProgId currently owns the extension.
        /// </summary>
        private const string EpubContextMenuRegistryPath = @"Software\Classes\.epub\shell\" + EpubContextMenuVerb;

        /// <summary>
        /// Each entry keeps its leading dot because RegisterContextMenu compares it with
        /// System.FileExtension, whose values include the dot.
        /// </summary>
        private static readonly string[] ShareableExtensions = new[]
        {
            ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp",
            ".mp4", ".avi", ".mov", ".wmv", ".mkv",
            ".mp3", ".wav", ".m4a",
            ".pdf", ".doc", ".docx", ".txt"
        };

        /// <summary>
        /// Always called here with SHCNE_ASSOCCHANGED and null items after the registry writes, so
        /// Explorer rereads handlers and icons without a sign-out.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const int SHCNF_IDLIST = 0x0000;

        /// <summary>
        /// Writes or overwrites every registration key for exePath. Returns true, or false on any
        /// exception. Keys written before a failure stay in place until Unregister removes them.
        /// Calling it again with a new path replaces all commands and icons.
        /// </summary>
        public static bool Register(string exePath)
        {
            try
            {
                // With exePath C:\Apps\Mitaren.exe this gives "C:\Apps\Mitaren.exe" "%1". Quoting
                // keeps paths and URLs with spaces as single arguments. IsProtocolPathCurrent
                // compares against this exact text.
                var commandStr = $"\"{exePath}\" \"%1\"";

                // HTML document handler
                using (var htmlKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ProgIdHtml))
                {
                    // The default value is the display name the shell shows for this type.
                    htmlKey.SetValue("", "Mitaren HTML Document");

                    using (var iconKey = htmlKey.CreateSubKey("DefaultIcon"))
                    {
                        // The form "path",0 selects the first icon resource in the exe.
                        iconKey.SetValue("", $"\"{exePath}\",0");
                    }

                    using (var cmdKey = htmlKey.CreateSubKey(@"shell\open\command"))
                    {
                        cmdKey.SetValue("", commandStr);
                    }
                }

                // URL protocol handler
                using (var urlKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ProgIdUrl))
                {
                    urlKey.SetValue("", "Mitaren URL");
                    // An empty URL Protocol value is what makes the shell treat a ProgId key as a
                    // URL handler.
                    urlKey.SetValue("URL Protocol", "");

                    using (var iconKey = urlKey.CreateSubKey("DefaultIcon"))
                    {
                        iconKey.SetValue("", $"\"{exePath}\",0");
                    }

                    using (var cmdKey = urlKey.CreateSubKey(@"shell\open\command"))
                    {
                        cmdKey.SetValue("", commandStr);
                    }
                }

                // mitaren:// protocol handler
                using (var protoKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\mitaren"))
                {
                    protoKey.SetValue("", "Mitaren Protocol");
                    // Makes mitaren: links start the exe with the full link as %1.
                    protoKey.SetValue("URL Protocol", "");

                    using (var iconKey = protoKey.CreateSubKey("DefaultIcon"))
                    {
                        iconKey.SetValue("", $"\"{exePath}\",0");
                    }

                    using (var cmdKey = protoKey.CreateSubKey(@"shell\open\command"))
                    {
                        cmdKey.SetValue("", commandStr);
                    }
                }

                // EPUB file handler
                using (var epubKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ProgIdEpub))
                {
                    epubKey.SetValue("", "Mitaren EPUB Reader");

                    using (var iconKey = epubKey.CreateSubKey("DefaultIcon"))
                    {
                        iconKey.SetValue("", $"\"{exePath}\",0");
                    }

                    using (var cmdKey = epubKey.CreateSubKey(@"shell\open\command"))
                    {
                        cmdKey.SetValue("", commandStr);
                    }
                }

                // Application capabilities
                using (var capKey = Registry.CurrentUser.CreateSubKey(@"Software\Mitaren\Capabilities"))
                {
                    // This is the Capabilities key that RegisteredApplications points to.
                    // FileAssociations and URLAssociations map extensions and schemes to the
                    // ProgIds written above, which is how Default apps offers this app for them.
                    capKey.SetValue("ApplicationName", AppName);
                    capKey.SetValue("ApplicationDescription", AppDescription);
                    capKey.SetValue("ApplicationIcon", $"\"{exePath}\",0");

                    using (var fileAssoc = capKey.CreateSubKey("FileAssociations"))
                    {
                        fileAssoc.SetValue(".htm", ProgIdHtml);
                        fileAssoc.SetValue(".html", ProgIdHtml);
                        fileAssoc.SetValue(".epub", ProgIdEpub);
                    }

                    using (var urlAssoc = capKey.CreateSubKey("URLAssociations"))
                    {
                        urlAssoc.SetValue("http", ProgIdUrl);
                        urlAssoc.SetValue("https", ProgIdUrl);
                    }
                }

                // StartMenuInternet registration (makes browser appear in Default apps list)
                using (var clientKey = Registry.CurrentUser.CreateSubKey(@"Software\Clients\StartMenuInternet\Mitaren.exe"))
                {
                    clientKey.SetValue("", AppName);

                    // A second copy of the same capabilities lives under the client key, and
                    // Unregister deletes both trees.
                    using (var capKey = clientKey.CreateSubKey("Capabilities"))
                    {
                        capKey.SetValue("ApplicationName", AppName);
                        capKey.SetValue("ApplicationDescription", AppDescription);
                        capKey.SetValue("ApplicationIcon", $"\"{exePath}\",0");

                        using (var fileAssoc = capKey.CreateSubKey("FileAssociations"))
                        {
                            fileAssoc.SetValue(".htm", ProgIdHtml);
                            fileAssoc.SetValue(".html", ProgIdHtml);
                            fileAssoc.SetValue(".epub", ProgIdEpub);
                        }

                        using (var urlAssoc = capKey.CreateSubKey("URLAssociations"))
                        {
                            urlAssoc.SetValue("http", ProgIdUrl);
                            urlAssoc.SetValue("https", ProgIdUrl);
                        }
                    }

                    using (var iconKey = clientKey.CreateSubKey("DefaultIcon"))
                    {
                        iconKey.SetValue("", $"\"{exePath}\",0");
                    }

                    using (var cmdKey = clientKey.CreateSubKey(@"shell\open\command"))
                    {
                        // This command passes no %1, so starting the app from the browser list
                        // gives it no argument.
                        cmdKey.SetValue("", $"\"{exePath}\"");
                    }
                }

                // RegisteredApplications
                using (var regKey = Registry.CurrentUser.CreateSubKey(@"Software\RegisteredApplications"))
                {
                    // The value is a path relative to HKCU. IsRegistered treats the presence of
                    // this value alone as meaning registered.
                    regKey.SetValue(AppName, @"Software\Mitaren\Capabilities");
                }

                // Notify shell of association changes
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes every key that Register and the two context-menu methods write. DeleteSubKeyTree
        /// with false does not throw for an absent key, so a partial or repeated uninstall still
        /// returns true; false comes only from some other exception. The Software\Mitaren parent
        /// and the RegisteredApplications key itself are left in place.
        /// </summary>
        public static bool Unregister()
        {
            try
            {
                // Remove all Mitaren keys
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + ProgIdUrl, false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + ProgIdHtml, false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + ProgIdEpub, false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\mitaren", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Mitaren\Capabilities", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Clients\StartMenuInternet\Mitaren.exe", false);

                // Remove context menu keys
                Registry.CurrentUser.DeleteSubKeyTree(ContextMenuRegistryPath, false);
                Registry.CurrentUser.DeleteSubKeyTree(EpubContextMenuRegistryPath, false);

                // Remove from RegisteredApplications
                using (var regKey = Registry.CurrentUser.OpenSubKey(@"Software\RegisteredApplications", true))
                {
                    // regKey is null when the key was never created, and DeleteValue with false
                    // ignores a missing value.
                    regKey?.DeleteValue(AppName, false);
                }

                // Notify shell of association changes
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the RegisteredApplications value exists. The exe it leads to is
        /// not checked here, which is why EnsureRegistered also calls IsProtocolPathCurrent.
        /// </summary>
        public static bool IsRegistered()
        {
            using (var regKey = Registry.CurrentUser.OpenSubKey(@"Software\RegisteredApplications"))
            {
                return regKey?.GetValue(AppName) != null;
            }
        }

        /// <summary>
        /// Returns true if the mitaren:// protocol path
        /// points to the exe at the supplied path. Used to detect stale registrations
        /// left behind by previously deleted install folders.
        /// </summary>
        private static bool IsProtocolPathCurrent(string exePath)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\mitaren\shell\open\command"))
                {
                    // A missing key or an empty value counts as not current, so EnsureRegistered
                    // rewrites everything.
                    if (key == null) return false;
                    var registered = key.GetValue("") as string;
                    if (string.IsNullOrEmpty(registered)) return false;
                    // expected must match the commandStr format in Register exactly, quotes and
                    // single space included, or every start would re-register.
                    var expected = $"\"{exePath}\" \"%1\"";
                    // Case-insensitive like Windows paths: C:\APPS\MITAREN.EXE matches
                    // c:\apps\mitaren.exe.
                    return string.Equals(registered, expected, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Ensures this app is registered as an http/https handler.
        /// Re-registers if the existing registration pointed to a different exe path
        /// (e.g. the user moved the install folder or deleted the old one).
        /// </summary>
        public static bool EnsureRegistered(string exePath)
        {
            // Both checks must pass to skip Register. A missing value, or a command that names
            // another exe, rewrites all keys.
            if (IsRegistered() && IsProtocolPathCurrent(exePath))
            {
                return true;
            }

            return Register(exePath);
        }

        /// <summary>
        /// Never throws: every failure ends in the last-resort branch, and that branch swallows its
        /// own exception.
        /// </summary>
        public static void OpenInDefaultBrowser(string url)
        {
            string progId = null;
            try
            {
                // Only the https UserChoice is read. When the key or value is absent, progId stays
                // null and the msedge.exe fallback runs.
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\https\UserChoice"))
                {
                    progId = key?.GetValue("ProgId") as string;
                }

                // Skipping ProgIdUrl keeps a link from being handed back to this app when it is
                // itself the default; that case goes to the msedge.exe fallback.
                if (!string.IsNullOrEmpty(progId) && progId != ProgIdUrl)
                {
                    // Look up the open command for this ProgId
                    var cmdPath = GetBrowserCommand(progId);
                    if (!string.IsNullOrEmpty(cmdPath))
                    {
                        // LaunchWithCommand returns without starting anything when it cannot parse
                        // the template, and this return still runs, so no fallback follows in that
                        // case.
                        LaunchWithCommand(cmdPath, url);
                        return;
                    }
                }

                // Fall back to msedge directly
                Process.Start(new ProcessStartInfo("msedge.exe", $"\"{EscapeUrlArgument(url)}\"") { UseShellExecute = false });
            }
            catch
            {
                // Last resort — let Windows decide
                try { if (progId != ProgIdUrl) Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
                catch { }
            }
        }

        /// <summary>
        /// Keeps quotes in a URL from breaking out of a quoted command-line argument.
        /// </summary>
        private static string EscapeUrlArgument(string url)
        {
            // A URL such as a?q="x" becomes a?q=%22x%22; null passes through as null.
            return url?.Replace("\"", "%22");
        }

        /// <summary>
        /// Reads the open command for a ProgId, checking both HKEY_CLASSES_ROOT and HKCU.
        /// </summary>
        private static string GetBrowserCommand(string progId)
        {
            string commandTemplate = null;

            // Check HKEY_CLASSES_ROOT first (works for system-registered browsers)
            using (var key = Registry.ClassesRoot.OpenSubKey($@"{progId}\shell\open\command"))
            {
                // ClassesRoot is the merged view of machine and per-user classes, so this also
                // finds per-user ProgIds. The HKCU read below runs only when this read yields
                // nothing.
                commandTemplate = key?.GetValue("") as string;
            }

            // Fall back to HKCU
            if (string.IsNullOrEmpty(commandTemplate))
            {
                using (var key = Registry.CurrentUser.OpenSubKey($@"Software\Classes\{progId}\shell\open\command"))
                {
                    commandTemplate = key?.GetValue("") as string;
                }
            }

            // Null when neither hive has an open command, which sends OpenInDefaultBrowser to its
            // fallback.
            return commandTemplate;
        }

        /// <summary>
        /// Parses a command template from the registry and launches the executable directly (UseShellExecute = false).
        /// Supports both "C:\path\to\app.exe" "%1" and C:\path\to\app.exe %1 formats.
        /// </summary>
        private static void LaunchWithCommand(string commandTemplate, string url)
        {
            // Escaping first lets either branch below wrap the URL in quotes without the URL's own
            // quotes ending the argument.
            url = EscapeUrlArgument(url);

            string exePath;
            string arguments;
            // For "C:\B\b.exe" --new %1 the closing quote is at index 11, so exePath is C:\B\b.exe
            // and arguments is --new %1. A template with no closing quote launches nothing.
            if (commandTemplate.StartsWith("\""))
            {
                var closingQuote = commandTemplate.IndexOf('"', 1);
                if (closingQuote < 0) return;
                exePath = commandTemplate.Substring(1, closingQuote - 1);
                arguments = commandTemplate.Substring(closingQuote + 1).Trim();
            }
            else
            {
                // For the unquoted C:\B\b.exe %1, .exe is found at index 6 and the cut falls at
                // 10, giving exePath C:\B\b.exe and arguments %1. A template with no .exe launches
                // nothing.
                var exeIndex = commandTemplate.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                if (exeIndex < 0) return;
                exeIndex += 4;
                exePath = commandTemplate.Substring(0, exeIndex);
                arguments = commandTemplate.Substring(exeIndex).Trim();
            }

            // Replace %1 with URL, or append URL if no %1 placeholder
            string finalArgs;
            // Every %1 is replaced by the escaped URL, so any quotes the template puts around %1
            // now wrap it. With no placeholder the URL is appended in quotes; empty arguments give
            // just "url".
            if (arguments.Contains("%1"))
            {
                finalArgs = arguments.Replace("%1", url);
            }
            else
            {
                finalArgs = (arguments + $" \"{url}\"").Trim();
            }

            // With UseShellExecute false, exePath is started directly, so it must be an executable
            // rather than a document or URL.
            Process.Start(new ProcessStartInfo(exePath, finalArgs) { UseShellExecute = false });
        }

        // --- Context Menu Registration ---

        public static bool RegisterContextMenu(string exePath)
        {
            // Adds a "Share via Mitaren" verb for the listed file types.
            try
            {
                // Build AppliesTo filter (OR semantics)
                var appliesTo = string.Join(" OR ",
                    System.Linq.Enumerable.Select(ShareableExtensions, ext => $"System.FileExtension:=\"{ext}\""));

                // appliesTo reads System.FileExtension:=".jpg" OR System.FileExtension:=".jpeg" OR
                // … with one clause per ShareableExtensions entry, and the shell shows the verb
                // only for files that match one clause.
                using (var verbKey = Registry.CurrentUser.CreateSubKey(ContextMenuRegistryPath))
                {
                    verbKey.SetValue("", "Share via Mitaren");
                    verbKey.SetValue("Icon", $"\"{exePath}\",0");
                    verbKey.SetValue("AppliesTo", appliesTo);

                    using (var cmdKey = verbKey.CreateSubKey("command"))
                    {
                        // The --share switch sets this command apart from the plain open commands,
                        // which pass %1 alone.
                        cmdKey.SetValue("", $"\"{exePath}\" --share \"%1\"");
                    }
                }

                // Notify shell of association changes
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes only the share verb; the EPUB verb stays until Unregister.
        /// </summary>
        public static bool UnregisterContextMenu()
        {
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(ContextMenuRegistryPath, false);
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks only that the key exists, not which exe its command names, so
        /// EnsureContextMenuRegistered leaves an existing entry untouched even if it was written
        /// for another path.
        /// </summary>
        public static bool IsContextMenuRegistered()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(ContextMenuRegistryPath))
            {
                return key != null;
            }
        }

        public static bool EnsureContextMenuRegistered(string exePath)
        {
            if (IsContextMenuRegistered())
            {
                return true;
            }

            return RegisterContextMenu(exePath);
        }

        // --- EPUB Context Menu Registration ---

        public static bool RegisterEpubContextMenu(string exePath)
        {
            try
            {
                using (var verbKey = Registry.CurrentUser.CreateSubKey(EpubContextMenuRegistryPath))
                {
                    verbKey.SetValue("", "Open with Mitaren");
                    verbKey.SetValue("Icon", $"\"{exePath}\",0");

                    using (var cmdKey = verbKey.CreateSubKey("command"))
                    {
                        // Same command text as the MitarenEPUB open verb.
                        cmdKey.SetValue("", $"\"{exePath}\" \"%1\"");
                    }
                }

                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Ensures the EPUB right-click "Open with Mitaren" entry is registered
        /// under HKCU. No-op if a verb key already exists.
        /// </summary>
        public static bool EnsureEpubContextMenuRegistered(string exePath)
        {
            // As with the share verb, only the key's existence is checked; its command path is not
            // compared with exePath.
            using (var key = Registry.CurrentUser.OpenSubKey(EpubContextMenuRegistryPath))
            {
                if (key != null)
                {
                    return true;
                }
            }

            return RegisterEpubContextMenu(exePath);
        }
    }
}
