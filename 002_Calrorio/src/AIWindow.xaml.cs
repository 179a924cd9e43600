/*
 * Shows an AI summary of a page in a window laid over its source window, streaming the answer in
 * as it arrives. RunOverWindow copies the source window's size and position, fills the header
 * fields, caps the page text and builds a default prompt, then starts RunAIAsync. RunAIAsync picks
 * an API key and provider, or shows a settings link if neither is set, and hands off to
 * StreamResponseAsync, which posts the prompt and reads server-sent lines into txtSummary. The
 * single CancellationTokenSource field is shared by a new run, the close button and Escape, which
 * each cancel the run in flight.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    public partial class AIWindow : Window
    {
        /// <summary>
        /// Static, so every AIWindow reuses one client; the 120-second timeout is set once here for
        /// all of them.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(120),
        };
        /// <summary>
        /// Belongs to the current run; RunAIAsync replaces it on each call, and closing or pressing
        /// Escape cancels it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public AIWindow()
        {
            InitializeComponent();
            ControlBox.SetState(WindowState.Normal);
        }

        /// <summary>
        /// Sizes the window from ActualWidth and ActualHeight, the rendered size of the source, so
        /// it covers it exactly. When a prompt is given, pageText is still passed on and only
        /// decides whether a summary is tried: empty or whitespace text stops the run even with a
        /// custom prompt.
        /// </summary>
        public void RunOverWindow(Window sourceWindow, string title, string url, string description, string pageText, string prompt = null)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            this.Width = sourceWindow.ActualWidth;
            this.Height = sourceWindow.ActualHeight;
            this.Left = sourceWindow.Left;
            this.Top = sourceWindow.Top;
            // As Owner, the source window keeps this one above it and closes it along with itself.
            this.Owner = sourceWindow;
            txtTitle.Text = title ?? "";
            txtUrl.Text = url ?? "";
            txtDescription.Text = description ?? "";
            txtSummary.Text = "";
            txtStatus.Text = "Summarizing...";

            FaceBackground.RandomFace();
            Show();

            // Force position after show to override WPF DPI adjustment
            // Re-applies Left and Top once layout has run, because the position set before Show
            // can be moved by DPI scaling.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                this.Left = sourceWindow.Left;
                this.Top = sourceWindow.Top;
            }));

            // Caps the text at 15000 characters and marks the cut, before the default prompt is
            // built from it.
            if (pageText != null && pageText.Length > 15000)
                pageText = pageText.Substring(0, 15000) + "\n\n[Content truncated]";
            // Example: with no prompt, a 20000-character page becomes its first 15000 characters
            // plus the marker, placed after the title and URL lines.
            if (string.IsNullOrEmpty(prompt))
                prompt = $"Summarize the following web page.\n\nTitle: {title}\nURL: {url}\n\nContent:\n{pageText}";
            // Not awaited; RunAIAsync catches its own errors and writes them into the window.
            RunAIAsync(pageText, prompt);
        }

        private async Task RunAIAsync(string pageText, string prompt)
        {
            // Cancels a run still streaming into this window, so the older stream stops at its
            // next line instead of overwriting the new summary.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            var ct = cancellationTokenSource.Token;

            try
            {
                // Checked before any key lookup, so an empty extraction shows a message without
                // touching the network.
                if (string.IsNullOrWhiteSpace(pageText))
                {
                    txtSummary.Text = "Could not extract page content.";
                    txtStatus.Text = "";
                    return;
                }

                string apiUrl = App.AIApiUrl;
                string apiKey = AppCredentials.OpenAIApiKey;
                string provider = "openai";
                // The OpenAI key wins when both are set; the Anthropic key is used only when the
                // OpenAI one is null or empty, and the provider name sent to the server follows
                // the chosen key.
                if (string.IsNullOrEmpty(apiKey))
                {
                    apiKey = AppCredentials.AnthropicApiKey;
                    provider = "anthropic";
                }

                if (string.IsNullOrEmpty(apiKey))
                {
                    // Replaces the summary with text plus a link; clicking it opens the
                    // credentials tab of the settings page in the main window and closes this
                    // window.
                    txtSummary.Inlines.Clear();
                    txtSummary.Inlines.Add("No API key configured. ");
                    var run = new System.Windows.Documents.Run("Open Settings > Accounts & Credentials");
                    var link = new System.Windows.Documents.Hyperlink(run);
                    link.Foreground = new SolidColorBrush(Color.FromRgb(124, 77, 255));
                    link.Click += (s, ev) => {
                        App.SettingsPage.SetTab("credentials");
                        App.MainAppWindow.FrameNavigate(App.SettingsPage, true);
                        Close();
                    };
                    txtSummary.Inlines.Add(link);
                    txtStatus.Text = "";
                    return;
                }

                txtProvider.Text = provider;
                await StreamResponseAsync(apiUrl, apiKey, provider, prompt, ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
            catch (Exception ex)
            {
                // Any other failure lands here, including a client timeout, whose cancellation
                // exception fails the filter above because ct was not cancelled.
                txtSummary.Text = $"Error: {ex.Message}";
                txtStatus.Text = "";
            }
        }

        /// <summary>
        /// Posts the prompt to the app's AI service and reads the reply as server-sent events, each
        /// "data: " line carrying a JSON object whose response field is the next piece of text.
        /// </summary>
        private async Task StreamResponseAsync(string apiUrl, string apiKey, string provider, string prompt, CancellationToken ct)
        {
            // The prompt goes out twice: as a top-level field and as the single user message.
            var payload = new { provider, prompt, messages = new[] { new { role = "user", content = prompt } } };
            var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
            // TrimEnd keeps a base URL that ends in a slash from producing a double slash before
            // AI/stream; the key travels in the X-AI-ApiKey header.
            var request = new HttpRequestMessage(HttpMethod.Post, apiUrl.TrimEnd('/') + "/AI/stream") { Content = content };
            request.Headers.Add("X-AI-ApiKey", apiKey);

            // ResponseHeadersRead returns once the headers arrive, so the body can be read line by
            // line while the server is still sending.
            var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
            if (!response.IsSuccessStatusCode)
            {
                // On a failed status the error body is shown with the status code and nothing is
                // streamed.
                string err = await response.Content.ReadAsStringAsync();
                txtSummary.Text = $"API error ({response.StatusCode}): {err}";
                txtStatus.Text = "";
                return;
            }

            using (var stream = await response.Content.ReadAsStreamAsync())
            using (var reader = new StreamReader(stream))
            {
                var sb = new StringBuilder();

                while (true)
                {
                    // Checked before every read, so a cancel ends the loop at the next line by
                    // throwing, which RunAIAsync swallows.
                    ct.ThrowIfCancellationRequested();
                    var line = await reader.ReadLineAsync();
                    // A null line means the stream ended without [DONE]; both end the loop the
                    // same way.
                    if (line == null) break;

                    if (string.IsNullOrEmpty(line)) continue;
                    if (!line.StartsWith("data: ")) continue;

                    // Example: "data: {\"response\":\"Hi\"}" leaves {"response":"Hi"}; lines
                    // without the prefix, such as event names, were skipped above.
                    var data = line.Substring(6);
                    if (data == "[DONE]") break;

                    try
                    {
                        // Chunks that fail to parse or carry no response text are dropped and
                        // reading goes on.
                        var obj = JsonConvert.DeserializeObject<dynamic>(data);
                        string text = (string)obj?.response;
                        if (!string.IsNullOrEmpty(text))
                        {
                            sb.Append(text);
                            // The whole text so far replaces txtSummary, not just the new piece:
                            // chunks "Hel" then "lo" show "Hel" then "Hello".
                            var current = sb.ToString();
                            this.Dispatcher.Invoke(() => txtSummary.Text = current);
                        }
                    }
                    catch { }
                }

                // Clearing the status marks the summary finished, whether the loop ended on [DONE]
                // or end of stream.
                this.Dispatcher.Invoke(() => txtStatus.Text = "");
            }
        }

        private void Lighthouse_Click(object sender, RoutedEventArgs e)
        {
            // Opens the window switcher at the lighthouse button and spins its icon one full turn
            // over 0.6 seconds.
            ControlBox.ShowWindowSwitcherAt(btnLighthouse);
            var anim = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(0.6))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };
            LighthouseRotation.BeginAnimation(RotateTransform.AngleProperty, anim);
        }

        private void Lighthouse_MouseEnter(object sender, MouseEventArgs e)
        {
            // Tells the caption controls the pointer is over the lighthouse button, which sits
            // outside them.
            ControlBox.SetExternalButtonHover(true);
        }

        private void Lighthouse_MouseLeave(object sender, MouseEventArgs e)
        {
            ControlBox.SetExternalButtonHover(false);
        }

        private void ControlBox_ButtonClick(string strCommand)
        {
            // Lowercased so both button names such as btnClose and plain commands such as Close
            // match.
            switch (strCommand.ToLower())
            {
                case "btnclose":
                case "close":
                    // Cancelling first makes the streaming loop end at its next line.
                    if (cancellationTokenSource != null) cancellationTokenSource.Cancel();
                    this.Close();
                    break;
                case "btnmin":
                case "min":
                    this.WindowState = WindowState.Minimized;
                    ControlBox.SetState(WindowState.Minimized);
                    break;
                case "btnmax":
                case "max":
                    // Toggles between maximized and normal, keeping the caption controls' state in
                    // step.
                    if (this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                        ControlBox.SetState(WindowState.Normal);
                    }
                    else
                    {
                        this.WindowState = WindowState.Maximized;
                        ControlBox.SetState(WindowState.Maximized);
                    }
                    break;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing on its body.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape acts like the close button: cancel the run, then close.
                if (cancellationTokenSource != null) cancellationTokenSource.Cancel();
                this.Close();
            }
        }
    }
}
