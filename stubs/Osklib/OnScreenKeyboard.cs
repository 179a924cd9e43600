// Stand-in for Osklib (not served by any registry): opens and closes the system's on-screen keyboard program (osk.exe on Windows).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Osklib
{
    public static class OnScreenKeyboard
    {
        static Process _process;

        public static bool IsOpened()
        {
            return (_process != null && !_process.HasExited) || Process.GetProcessesByName("osk").Length > 0;
        }

        public static void Show()
        {
            if (IsOpened()) return;
            string osk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "osk.exe");
            if (!File.Exists(osk)) return;
            _process = Process.Start(new ProcessStartInfo(osk) { UseShellExecute = true });
        }

        public static void Close()
        {
            foreach (var p in Process.GetProcessesByName("osk").Concat(_process != null && !_process.HasExited ? new[] { _process } : new Process[0]))
            {
                try { p.Kill(); } catch (InvalidOperationException) { }
            }
            _process = null;
        }
    }
}
