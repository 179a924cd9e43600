/*
 * Sends a typed prompt to a Node.js command-line script and shows what it prints. Button_Click
 * dispatches on each button's Uid, and quick-command buttons only copy their Tag into the prompt
 * box. RunCommandWithBeep starts node with the script path and the quoted prompt. It streams
 * standard output into txtOutput line by line and collects standard error separately. On exit the
 * combined text replaces the streamed output; an exception is written to the output box with an
 * error sound.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class CodingPage : Page
    {
        public CodingPage()
        {
            InitializeComponent();
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // A null sender, a null Uid or an unknown value matches no case, so the click does
            // nothing.
            string commandType = (sender as Button)?.Uid?.ToString();

            switch (commandType)
            {
                case "run":
                    await RunClaudeCode(txtPrompt.Text);
                    break;
                case "clear":
                    txtPrompt.Text = string.Empty;
                    txtOutput.Text = string.Empty;
                    txtStatus.Text = "Ready";
                    break;
                case "close":
                    // GoBack runs only when the navigation journal has an earlier entry; otherwise
                    // close is ignored.
                    if (this.NavigationService.CanGoBack)
                    {
                        this.NavigationService.GoBack();
                    }
                    break;
            }
        }

        private void QuickCommand_Click(object sender, RoutedEventArgs e)
        {
            string command = (sender as Button)?.Tag?.ToString();
            if (!string.IsNullOrEmpty(command))
            {
                txtPrompt.Text = command;
            }
        }

        private async Task RunClaudeCode(string prompt)
        {
            if (string.IsNullOrWhiteSpace(prompt))
            {
                txtStatus.Text = "Please enter a command";
                return;
            }

            try
            {
                txtStatus.Text = "Running command...";
                ProgressPanel.Visibility = Visibility.Visible;
                txtOutput.Text = string.Empty;

                string output = await RunCommandWithBeep("claude", prompt);
                txtOutput.Text = output;
                txtStatus.Text = "Command completed!";
                ProgressPanel.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                txtOutput.Text = $"Error: {ex.Message}\n\nStack Trace:\n{ex.StackTrace}\n\nInner Exception: {ex.InnerException?.Message}";
                txtStatus.Text = "Error occurred";
                ProgressPanel.Visibility = Visibility.Collapsed;
                SystemSounds.Hand.Play(); // Error beep
            }
        }

        /// <summary>
        /// Under the Windows command-line rule, 2n+1 backslashes before a quote mean n backslashes
        /// plus a literal quote. Each backslash run before a quote is therefore doubled and the
        /// quote escaped, so a\"b becomes a\\\"b. Trailing backslashes are doubled because the
        /// closing quote follows them. An empty value becomes "" so it still counts as one
        /// argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "\"\"";
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        private async Task<string> RunCommandWithBeep(string command, string arguments)
        {
            // Use the actual Claude CLI JavaScript file
            string claudePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "npm", "node_modules", "@anthropic-ai", "claude-code", "cli.js");
            
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = "node", // Use Node.js to run the JavaScript CLI
                Arguments = $"\"{claudePath}\" {QuoteArgument(arguments)}",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = @"C:\Repos\TelmeTo"
            };

            StringBuilder outputBuilder = new StringBuilder();
            StringBuilder errorBuilder = new StringBuilder();

            using (Process process = new Process())
            {
                process.StartInfo = psi;
                // Called on a pool thread for each line. The lock shares outputBuilder with the
                // UI-thread refresh, and each line posts a full copy so output appears while the
                // process runs.
                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        lock (outputBuilder) { outputBuilder.AppendLine(e.Data); }
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            lock (outputBuilder) { txtOutput.Text = outputBuilder.ToString(); }
                        }));
                    }
                };

                // Standard error is only gathered here and is shown after the standard output once
                // the process exits.
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        errorBuilder.AppendLine(e.Data);
                    }
                };

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // Waiting on a pool thread keeps the UI responsive. The parameterless WaitForExit
                // also waits for the redirected streams to end, so both builders are complete
                // before the return.
                await Task.Run(() => process.WaitForExit());

                // Plays on every exit, whatever the exit code.
                SystemSounds.Asterisk.Play(); // Success beep
                
                return outputBuilder.ToString() + errorBuilder.ToString();
            }
        }
    }
}
