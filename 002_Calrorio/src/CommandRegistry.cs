/*
 * Keeps a static table of commands, each with a name, description, category, optional aliases and
 * an internal flag, built once by RegisterAll when the class is first touched. Every name and
 * alias points into one case-insensitive dictionary, so Lookup and IsKnown resolve any spelling of
 * a name or alias to the same CommandInfo. An ordered list keeps registration order and feeds both
 * the All property and the full help text. GetHelpText either describes one command found through
 * Lookup or builds the full listing, which drops internal commands, groups the rest by category
 * and orders the groups with CategoryOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calrorio
{
    /// <summary>
    /// Single source of truth for all /command: names accepted by the app,
    /// and the source of the /command:help output.
    /// </summary>
    public static class CommandRegistry
    {
        /// <summary>
        /// Plain data for one command; Add fills every property once at registration, and nothing
        /// in the registry changes them afterwards.
        /// </summary>
        public class CommandInfo
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Category { get; set; }
            // additional names accepted (case-insensitive) that resolve to this command
            public string[] Aliases { get; set; }
            // internal/diagnostic command - hidden from the default help listing
            public bool IsInternal { get; set; }

            /// <summary>
            /// Comma-joined alias list for help output, or null when there are none; callers test
            /// for null to decide whether to print aliases at all. For folders it yields "inbox,
            /// newrecent".
            /// </summary>
            public string AliasDisplay
            {
                get
                {
                    if (Aliases == null || Aliases.Length == 0)
                        return null;
                    return string.Join(", ", Aliases);
                }
            }
        }

        /// <summary>
        /// Every registered command in registration order, internal ones included; All exposes it
        /// and BuildFullHelp groups it.
        /// </summary>
        private static readonly List<CommandInfo> _commands = new List<CommandInfo>();
        /// <summary>
        /// Maps each name and alias to its CommandInfo with ordinal case-insensitive comparison, so
        /// "HOME" and "Welcome" both resolve to home.
        /// </summary>
        private static readonly Dictionary<string, CommandInfo> _lookup =
            new Dictionary<string, CommandInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Field initializers run before this body, so both collections exist when RegisterAll
        /// fills them, and the table is complete before any caller's first Lookup or IsKnown.
        /// </summary>
        static CommandRegistry()
        {
            RegisterAll();
        }

        /// <summary>
        /// Appends to the ordered list and indexes the name and each alias. Indexing by assignment
        /// means a repeated name or alias replaces the earlier dictionary entry without throwing,
        /// while both entries stay in the list and in the help listing.
        /// </summary>
        private static void Add(string name, string description, string category,
                                string[] aliases = null, bool isInternal = false)
        {
            var info = new CommandInfo
            {
                Name = name,
                Description = description,
                Category = category,
                Aliases = aliases,
                IsInternal = isInternal
            };
            _commands.Add(info);
            _lookup[name] = info;
            if (aliases != null)
            {
                foreach (var alias in aliases)
                    _lookup[alias] = info;
            }
        }

        /// <summary>
        /// Looks up a command by name or alias. Returns null if unknown.
        /// </summary>
        public static CommandInfo Lookup(string command)
        {
            // Guards null because Dictionary.TryGetValue throws ArgumentNullException on a null
            // key; an unknown name leaves info at its default of null.
            if (command == null)
                return null;
            CommandInfo info;
            _lookup.TryGetValue(command, out info);
            return info;
        }

        public static bool IsKnown(string command)
        {
            // Same null guard as Lookup; aliases and internal commands count as known.
            return command != null && _lookup.ContainsKey(command);
        }

        /// <summary>
        /// Exposes the ordered list as read-only, internal commands included; only the full help
        /// listing filters those out.
        /// </summary>
        public static IReadOnlyList<CommandInfo> All
        {
            get { return _commands; }
        }

        /// <summary>
        /// Builds the /command:help text.
        /// </summary>
        public static string GetHelpText(string specificCommand = null)
        {
            // Any non-empty argument goes through Lookup, so an alias or an internal command still
            // gets its own entry even though the full listing hides internal ones.
            if (!string.IsNullOrEmpty(specificCommand))
            {
                var info = Lookup(specificCommand);
                if (info == null)
                    return "Unknown command: " + specificCommand + "\nRun /command:help for a list of all commands.";
                var single = new StringBuilder();
                // {0,-24} left-aligns the label in 24 columns, so "home" is followed by 20 spaces
                // before its description, lining up with the (aliases) and (category) rows.
                single.AppendLine("  " + string.Format("{0,-24} {1}", info.Name, info.Description));
                if (info.AliasDisplay != null)
                    single.AppendLine("  " + string.Format("{0,-24} {1}", "(aliases)", info.AliasDisplay));
                single.AppendLine("  " + string.Format("{0,-24} {1}", "(category)", info.Category));
                return single.ToString();
            }

            return BuildFullHelp();
        }

        private static string BuildFullHelp()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Mitaren Command Reference");
            sb.AppendLine("==========================");
            sb.AppendLine();
            sb.AppendLine("Usage:  mitaren.exe /command:<name>");
            sb.AppendLine("   or:  mitaren.exe /command:help [command]");
            sb.AppendLine("   or:  mitaren://runcommand?command=<name>");
            sb.AppendLine();

            // Grouping keys on the Category value, not on where Add was called, so "search", added
            // among the navigation lines, appears under Browser ahead of youtube and games.
            // GroupBy keeps first-appearance order inside each group and OrderBy is stable, so
            // categories of equal rank keep the order in which they first appeared.
            foreach (var grouping in _commands
                .Where(c => !c.IsInternal)
                .GroupBy(c => c.Category)
                .OrderBy(g => CategoryOrder(g.Key)))
            {
                sb.AppendLine("--- " + grouping.Key + " ---");
                foreach (var cmd in grouping)
                {
                    // Aliases go on the same line after the description here, unlike the
                    // single-command view, which gives them their own row.
                    string aliases = cmd.AliasDisplay != null
                        ? "  (also: " + cmd.AliasDisplay + ")"
                        : "";
                    sb.AppendLine(string.Format("  {0,-24} {1}{2}", cmd.Name, cmd.Description, aliases));
                }
                sb.AppendLine();
            }

            sb.AppendLine("Flags:");
            sb.AppendLine("  /startminimized        Start the app minimized (no splash)");
            sb.AppendLine();
            sb.AppendLine("You can also pass a URL directly:  mitaren.exe https://example.com");

            return sb.ToString();
        }

        /// <summary>
        /// Ranks categories for the full listing; matching is exact and case-sensitive, and any
        /// other category, Internal included, gets 99 and sorts after System.
        /// </summary>
        private static int CategoryOrder(string category)
        {
            switch (category)
            {
                case "Navigation": return 0;
                case "Email": return 1;
                case "Compose": return 2;
                case "Recording": return 3;
                case "Channels": return 4;
                case "Browser": return 5;
                case "Social": return 6;
                case "Status": return 7;
                case "Account": return 8;
                case "System": return 9;
                default: return 99;
            }
        }

        /// <summary>
        /// Registration order sets the order of commands within each category of the full listing.
        /// Commands marked isInternal stay resolvable through Lookup and IsKnown but are left out
        /// of BuildFullHelp.
        /// </summary>
        private static void RegisterAll()
        {
            // --- Navigation ---
            Add("home", "Go to home page", "Navigation", new[] { "welcome" });
            Add("folders", "Show inbox / folders", "Navigation", new[] { "inbox", "newrecent" });
            Add("navigate", "Open the browser", "Navigation");
            Add("search", "Open browser search", "Browser");
            Add("lobby", "Show the lobby", "Navigation");
            Add("fileexplorer", "Open file browser", "Navigation");
            Add("reminders", "Open the reminders test page", "Navigation");

            // --- Email ---
            Add("email", "Open email", "Email");
            Add("drafts", "Toggle drafts window", "Email");

            // --- Compose ---
            Add("compose", "Compose a new veam", "Compose", new[] { "createxek" });
            Add("playlist", "Open playlist builder", "Compose");
            Add("feedback", "Send feedback to Mitaren", "Compose");

            // --- Recording ---
            Add("screenshot", "Take a screenshot", "Recording");
            Add("recordscreen", "Record the screen", "Recording", new[] { "record" });
            Add("recordvideo", "Record video from webcam", "Recording");
            Add("recordaudio", "Record audio", "Recording");

            // --- Channels ---
            Add("channels", "Show channels", "Channels");
            Add("userchannels", "Show your channels", "Channels");
            Add("discover", "Discover / subscriptions", "Channels");
            Add("channelsync", "Trigger channel sync", "Channels", new[] { "sync" });
            Add("unviewedpackages", "Show unviewed items", "Channels");

            // --- Browser ---
            Add("youtube", "Open YouTube", "Browser");
            Add("games", "Open games", "Browser");

            // --- Social ---
            Add("facebook", "Show Facebook page", "Social");
            Add("socialimport", "Social import page", "Social", new[] { "import", "export" });
            Add("discussions", "Show discussions", "Social", new[] { "meetandgreet", "startdiscussion" });
            Add("recommended", "Show recommended content", "Social");
            Add("cast", "Cast a package", "Social", new[] { "remote" });

            // --- Status ---
            Add("status", "Show sync status", "Status", new[] { "syncstatus", "logs" });
            Add("uploads", "Show outgoing uploads", "Status");
            Add("downloads", "Show incoming downloads", "Status");
            Add("errorflag", "Show diagnostics", "Status", new[] { "errors", "syncerrors" });
            Add("notifications", "Show notifications / summary", "Status", new[] { "summary" });
            Add("queue", "Show queued / flagged items", "Status", new[] { "queued", "flagged" });

            // --- Account ---
            Add("settings", "Open settings", "Account");
            Add("userprofile", "Edit user profile", "Account", new[] { "user" });
            Add("emailsettings", "Email settings", "Account");
            Add("syncsettings", "Sync settings", "Account");
            Add("updates", "Check for updates", "Account");
            Add("about", "About Mitaren", "Account");
            Add("logoff", "Log out and restart", "Account");
            Add("people", "Show contacts", "Account", new[] { "contacts" });
            // Its category is System, and because it is added before ask, it heads the System
            // group in the full listing.
            Add("help", "Open feedback and support page", "System");

            // --- System ---
            Add("ask", "Open AI assistant", "System");
            Add("speech", "Open speech page", "System");
            Add("tutorial", "Show setup wizard", "System");
            Add("support", "Open feedback and support page", "System");
            Add("bug", "Report a bug", "System");

            // --- Internal / diagnostic (hidden from default help) ---
            Add("processcmdline", "Process command lines (internal)", "Internal", isInternal: true);
            Add("menu", "Toggle top menu", "Internal", isInternal: true);
            Add("showstripmenu", "Show strip menu", "Internal", isInternal: true);
            Add("closestripmenu", "Hide strip menu", "Internal", isInternal: true);
            Add("anchor", "Anchor navigation", "Internal", isInternal: true);
            Add("newyoutubeveam", "Compose YouTube veam", "Internal", isInternal: true);
            Add("attachyoutube", "Attach YouTube (unused)", "Internal", isInternal: true);
            Add("logofffacebook", "Log off Facebook", "Internal", isInternal: true);
        }
    }
}
