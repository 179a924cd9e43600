using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("RenteVel.Tests")]

namespace RenteVel
{
    /// <summary>
    /// The launcher: "--reset-data" empties the program's data folder and starts the program again;
    /// without it, starts the program and watches it, offering a restart when it is gone.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--reset-data")
            {
                // The program exits right after starting the launcher: let it let go of its files.
                foreach (Process p in Process.GetProcessesByName(MitarenRunningMonitor.ProcessName))
                    p.WaitForExit(10000);
                ResetData(GetAppDataPath());
                StartProgram();
                return;
            }

            Application.EnableVisualStyles();
            StartProgram();
            MitarenRunningMonitor monitor = new MitarenRunningMonitor();
            NotificationForm popup = null;
            monitor.MitarenNotRunning += (s, e) =>
            {
                popup = new NotificationForm(new MitarenNotRunningContent(() =>
                {
                    StartProgram();
                    monitor.ResetNotificationState();
                }));
                popup.Show();
            };
            monitor.MitarenRunning += (s, e) =>
            {
                if (popup != null && !popup.IsDisposed)
                    popup.Close();
            };
            monitor.Start();
            Application.Run();
        }

        /// <summary>
        /// The program's data folder, as the program itself names it (LocalApplicationData\Mitaren).
        /// </summary>
        internal static string GetAppDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mitaren");
        }

        internal static void ResetData(string appDataPath)
        {
            if (!Directory.Exists(appDataPath))
                return;
            foreach (string file in Directory.GetFiles(appDataPath))
            {
                try { File.Delete(file); }
                catch { }
            }
            foreach (string dir in Directory.GetDirectories(appDataPath))
            {
                try { Directory.Delete(dir, true); }
                catch { }
            }
        }

        static void StartProgram()
        {
            string exe = ResolveProgramPath();
            if (exe != null)
                Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false });
        }

        static string ResolveProgramPath()
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory;
            // The program finds the launcher in ..\RenteVel\ beside its own folder.
            string installLayout = Path.Combine(appDir, "..", "Calrorio", "Calrorio.exe");
            if (File.Exists(installLayout))
                return Path.GetFullPath(installLayout);
            string devLayout = Path.Combine(appDir, "..", "..", "..", "002_Calrorio", "bin", "Debug", "Calrorio.exe");
            if (File.Exists(devLayout))
                return Path.GetFullPath(devLayout);
            return null;
        }
    }
}
