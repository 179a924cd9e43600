/*
 * Program entry point that chooses a run mode from the first command-line argument. /s runs a
 * ScreensaverForm and /p runs one built with a window handle taken from the second argument. /c,
 * an unknown flag or no arguments at all show a message box instead. In both run modes the form
 * gets a set of panel labels parsed from any /panels: argument.
 */
using System;
using System.Windows.Forms;

namespace WelveZa
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length == 0)
            {
                // No args — show the configuration message
                ShowConfig();
                return;
            }

            string mode = args[0].ToLower().Trim();

            // Parse optional /panels:Label1,Label2 argument
            System.Collections.Generic.HashSet<string> enabledPanels =
                ParsePanels(args);

            // StartsWith on the lowered flag lets /S and suffixed forms match, and the checks run
            // in the order /s, /p, /c; a first argument of /panels:... also starts with /p and
            // lands in the next branch.
            if (mode.StartsWith("/s"))
            {
                Application.Run(new ScreensaverForm(enabledPanels));
                return;
            }
            if (mode.StartsWith("/p"))
            {
                // If no second argument parses as a long, nothing runs and the program exits.
                if (args.Length > 1 && long.TryParse(args[1], out long handle))
                {
                    Application.Run(new ScreensaverForm(new System.IntPtr(handle), enabledPanels));
                }
                return;
            }
            if (mode.StartsWith("/c"))
            {
                ShowConfig();
                return;
            }

            // Unknown flag — show the configuration message
            ShowConfig();
        }

        /// <summary>
        /// Scans every argument, so /panels: can appear anywhere and repeats merge. Each value is
        /// split on commas, trimmed and lowercased, and blanks are dropped; for example,
        /// /panels:News, ,Mail gives {news, mail}. With no /panels: argument the set is empty.
        /// </summary>
        private static System.Collections.Generic.HashSet<string> ParsePanels(string[] args)
        {
            var set = new System.Collections.Generic.HashSet<string>(
                System.StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                if (!arg.StartsWith("/panels:", StringComparison.OrdinalIgnoreCase)) continue;
                string value = arg.Substring("/panels:".Length);
                foreach (string p in value.Split(','))
                {
                    string trimmed = p.Trim().ToLower();
                    if (!string.IsNullOrEmpty(trimmed)) set.Add(trimmed);
                }
            }
            return set;
        }

        private static void ShowConfig()
        {
            MessageBox.Show(
                "Configure the Welveza from the Mitaren app settings.",
                "WelveZa",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }
}
