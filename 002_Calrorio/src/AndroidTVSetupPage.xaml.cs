/*
 * Lets the user install an Android TV receiver APK on a TV over the network with adb, and then
 * start it. The install handler checks the typed address and finds adb and the APK by probing
 * fixed folders in order. It then runs connect, install and launch as separate adb processes on
 * worker threads, checking each command's text output for keywords before going on. All output is
 * added to the on-screen log through the dispatcher. The device list page passed in is kept so the
 * refresh button can make it search again before navigating back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class AndroidTVSetupPage : Page
    {
        /// <summary>
        /// Page that opened this one; it is used only by RefreshDevices_Click, which calls it with
        /// a null-conditional call.
        /// </summary>
        private CastDeviceListPage _castDeviceListPage;

        public AndroidTVSetupPage(CastDeviceListPage castDeviceListPage)
        {
            InitializeComponent();
            _castDeviceListPage = castDeviceListPage;
        }

        /// <summary>
        /// A blank or whitespace-only prefill leaves the text box as the XAML sets it; anything
        /// else is shown trimmed.
        /// </summary>
        public AndroidTVSetupPage(CastDeviceListPage castDeviceListPage, string prefillIp)
            : this(castDeviceListPage)
        {
            if (!string.IsNullOrWhiteSpace(prefillIp))
                txtTVIP.Text = prefillIp.Trim();
        }

        private async void InstallViaADB_Click(object sender, RoutedEventArgs e)
        {
            string ip = txtTVIP.Text.Trim();
            // Spaces and double quotes are refused because ip is inserted unquoted into the adb
            // argument strings below, where either would split or break the arguments. The exact
            // text "192.168.1." and empty input are refused as well.
            if (string.IsNullOrEmpty(ip) || ip == "192.168.1." || ip.Any(c => char.IsWhiteSpace(c) || c == '"'))
            {
                txtADBStatus.Foreground = System.Windows.Media.Brushes.Orange;
                txtADBStatus.Text = "Please enter your TV's IP address.";
                return;
            }

            // The button stays disabled for the whole adb sequence and is re-enabled on every exit
            // path, so a second click cannot start overlapping adb runs while the awaits are
            // pending.
            btnInstallADB.IsEnabled = false;
            txtADBLog.Visibility = Visibility.Visible;
            txtADBLog.Text = "";
            txtADBStatus.Foreground = System.Windows.Media.Brushes.White;
            txtADBStatus.Text = "Connecting to TV...";

            try
            {
                string adbPath = FindADB();
                if (adbPath == null)
                {
                    txtADBStatus.Foreground = System.Windows.Media.Brushes.Orange;
                    txtADBStatus.Text = "ADB not found. Click the setup guide link below to install Android platform-tools.";
                    btnInstallADB.IsEnabled = true;
                    return;
                }

                string apkPath = FindAPK();
                if (apkPath == null)
                {
                    txtADBStatus.Foreground = System.Windows.Media.Brushes.Orange;
                    txtADBStatus.Text = "Mitaren APK not found. Please build the MitarenAndroidTV project first.";
                    btnInstallADB.IsEnabled = true;
                    return;
                }

                AppendLog($"Using ADB: {adbPath}");
                AppendLog($"Using APK: {apkPath}");
                AppendLog($"Connecting to {ip}:5555...");

                string connectResult = await RunADB(adbPath, $"connect {ip}:5555");
                AppendLog(connectResult);

                if (connectResult.Contains("connected") || connectResult.Contains("already"))
                {
                    txtADBStatus.Text = "Connected! Installing Mitaren...";
                    AppendLog("Installing APK (this may take a minute)...");

                    // -s aims the command at the address just connected, -r reinstalls over an
                    // existing copy, and the APK path is quoted so folders with spaces still pass
                    // as one argument.
                    string installResult = await RunADB(adbPath, $"-s {ip}:5555 install -r \"{apkPath}\"");
                    AppendLog(installResult);

                    // Only output containing "Success" counts as installed. RunProcessSync returns
                    // stderr when stdout is empty, so error text arrives here too and takes the
                    // else branch.
                    if (installResult.Contains("Success"))
                    {
                        txtADBStatus.Foreground = System.Windows.Media.Brushes.Lime;
                        txtADBStatus.Text = "Mitaren installed successfully! Open the app on your TV, then click Refresh Devices.";

                        AppendLog("Launching Mitaren on TV...");
                        // Starts the app's activity by its component name with am start; the
                        // result is only logged and does not change the status line.
                        string launchResult = await RunADB(adbPath,
                            $"-s {ip}:5555 shell am start -n com.mitaren.androidtv/crc6461caa9cb1dcb5d62.SplashActivity");
                        AppendLog(launchResult);
                    }
                    else
                    {
                        txtADBStatus.Foreground = System.Windows.Media.Brushes.Orange;
                        txtADBStatus.Text = "Install failed. Check the log below for details.";
                    }
                }
                else
                {
                    txtADBStatus.Foreground = System.Windows.Media.Brushes.Orange;
                    txtADBStatus.Text = "Could not connect. Make sure USB Debugging is enabled and your TV accepted the connection.";
                    AppendLog("Tip: Check your TV screen - it may be showing a prompt to allow USB debugging from this computer.");
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown during the sequence is shown in red in the status line and
                // also written to the log.
                txtADBStatus.Foreground = System.Windows.Media.Brushes.Red;
                txtADBStatus.Text = $"Error: {ex.Message}";
                AppendLog($"Exception: {ex.Message}");
            }
            finally
            {
                btnInstallADB.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the first adb.exe found, probing in order: a Tools folder beside the executable,
        /// the per-user Android SDK platform-tools folder, then the first line printed by the
        /// Windows where command. It returns null when none exists, and failures of where are
        /// swallowed.
        /// </summary>
        private string FindADB()
        {
            // 1. Check Tools folder next to the executable
            string localTools = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools", "adb.exe");
            if (File.Exists(localTools)) return localTools;

            // 2. Check common Android SDK locations
            string sdkDefault = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Android", "Sdk", "platform-tools", "adb.exe");
            if (File.Exists(sdkDefault)) return sdkDefault;

            // 3. Check PATH
            try
            {
                string output = RunProcessSync("where", "adb");
                if (!string.IsNullOrEmpty(output))
                {
                    // where can print several matches, one per line; only the first is used, so
                    // output "C:\a\adb.exe" then "C:\b\adb.exe" yields C:\a\adb.exe.
                    string first = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                    if (File.Exists(first)) return first;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Checks the Tools folder beside the executable first, then a Tools folder two directory
        /// levels above it. The second path is passed through GetFullPath so the logged path has no
        /// .. segments. Returns null when neither file exists.
        /// </summary>
        private string FindAPK()
        {
            // 1. Next to the exe / in Tools subfolder
            string appDir = AppDomain.CurrentDomain.BaseDirectory;

            string localTools = Path.Combine(appDir, "Tools", "MitarenAndroidTV.apk");
            if (File.Exists(localTools)) return localTools;

            // 2. Tools folder two levels up
            string siblingTools = Path.Combine(appDir, "..", "..", "Tools", "MitarenAndroidTV.apk");
            if (File.Exists(siblingTools)) return Path.GetFullPath(siblingTools);

            return null;
        }

        /// <summary>
        /// Runs the blocking process call on a thread-pool thread so the UI thread keeps responding
        /// while adb works; AppendLog marshals log text back through the dispatcher.
        /// </summary>
        private async Task<string> RunADB(string adbPath, string arguments)
        {
            return await Task.Run(() => RunProcessSync(adbPath, arguments));
        }

        /// <summary>
        /// Starts the process hidden with both streams redirected and returns stdout, or stderr
        /// when stdout is empty. Stdout is read to its end before stderr, so the call blocks until
        /// the process closes its output; the later wait is capped at 60 seconds.
        /// </summary>
        private string RunProcessSync(string fileName, string arguments)
        {
            using (var proc = Process.Start(new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            }))
            {
                string stdout = proc.StandardOutput.ReadToEnd();
                string stderr = proc.StandardError.ReadToEnd();
                proc.WaitForExit(60000);
                return string.IsNullOrEmpty(stdout) ? stderr : stdout;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke lets this be called from any thread. Each entry has its trailing
        /// whitespace trimmed and then gets exactly one newline, and the box scrolls so the newest
        /// line is visible.
        /// </summary>
        private void AppendLog(string text)
        {
            Dispatcher.Invoke(() =>
            {
                txtADBLog.Text += text.TrimEnd() + Environment.NewLine;
                txtADBLog.ScrollToEnd();
            });
        }

        /// <summary>
        /// Opens the adb documentation page through the app's shared URL helper.
        /// </summary>
        private void ADBHelpLink_Click(object sender, RoutedEventArgs e)
        {
            App.NavigateURL("https://developer.android.com/tools/adb", "", false);
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

        /// <summary>
        /// Starts a new search on both device lists of the calling page and then returns to it, so
        /// a freshly installed receiver can show up there.
        /// </summary>
        private void RefreshDevices_Click(object sender, RoutedEventArgs e)
        {
            _castDeviceListPage?.RefreshAll();
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }
    }
}
