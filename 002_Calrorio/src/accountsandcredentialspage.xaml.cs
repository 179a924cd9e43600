/*
 * Settings page that lists saved browser credentials and manages the AI provider keys and the
 * preferred provider. On load it builds the credential list, reads the stored keys and provider on
 * a worker thread, shows the keys masked and reselects the saved provider. The credentials live in
 * the static MitarenBrowserWindow.CredentialManager, which is created on demand from the user's
 * storage path; each credential becomes a card built in code, and add, delete and clear-all
 * rebuild the whole list afterwards. Pasting a key saves it and selects its provider, and testing
 * a key posts a short prompt to the server's streaming endpoint and judges it by the first data
 * line returned. The _suppressProviderChange flag is shared by the loader, the paste path and the
 * dropdown handler, so that code-driven selections are not saved as user choices.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Newtonsoft.Json;
using EllaFen;

namespace Calrorio
{
    /// <summary>
    /// Accounts and Credentials Settings Page - allows users to enter and manage API keys
    /// </summary>
    public partial class AccountsAndCredentialsPage : UserControl
    {
        // Shared HttpClient for API key testing to avoid socket exhaustion
        private static readonly System.Net.Http.HttpClient _testHttpClient = new System.Net.Http.HttpClient
        {
            Timeout = TimeSpan.FromSeconds(15)
        };

        public AccountsAndCredentialsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF can raise Loaded more than once, each time the control re-enters the visual tree, so
        /// the credentials and keys are read again each time rather than once in the constructor.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadAllDataAsync();
        }

        /// <summary>
        /// Credentials are loaded first and synchronously because that step creates UI elements.
        /// Only the AppCredentials reads go to a worker thread, and the code after the await
        /// resumes on the UI context, so the text blocks and combo box can be set directly.
        /// </summary>
        private async Task LoadAllDataAsync()
        {
            // Bind the browser credentials first.
            LoadBrowserCredentials();

            // Read the stored keys + the saved provider off the UI thread.
            string azureKey = null;
            // These locals are captured by the Task.Run lambda, written on the worker thread and
            // read only after the await has completed.
            string azureRegion = null;
            string openAIKey = null;
            string anthropicKey = null;
            string aiProvider = null;
            await Task.Run(() =>
            {
                azureKey = AppCredentials.AzureSpeechKey;
                azureRegion = AppCredentials.AzureSpeechRegion;
                openAIKey = AppCredentials.OpenAIApiKey;
                anthropicKey = AppCredentials.AnthropicApiKey;
                aiProvider = AppCredentials.AIProvider;
            });

            // An empty or missing key shows "Not configured"; otherwise MaskKey shows only its
            // first and last four characters.
            txtAzureKeyStatus.Text = !string.IsNullOrEmpty(azureKey) ? MaskKey(azureKey) : "Not configured";
            txtAzureRegion.Text = !string.IsNullOrEmpty(azureRegion) ? azureRegion : "-";

            txtOpenAIKeyStatus.Text = !string.IsNullOrEmpty(openAIKey) ? MaskKey(openAIKey) : "Not configured";
            txtAnthropicKeyStatus.Text = !string.IsNullOrEmpty(anthropicKey) ? MaskKey(anthropicKey) : "Not configured";

            // Restore the saved provider without triggering the settings-save handler.
            _suppressProviderChange = true;
            // Selects the item whose string Tag equals the stored provider id. If the stored value
            // is null or matches no Tag, the loop finds nothing and the current selection is left
            // as it is.
            for (int i = 0; i < cmbAIProvider.Items.Count; i++)
            {
                var item = cmbAIProvider.Items[i] as ComboBoxItem;
                if ((item?.Tag as string) == aiProvider)
                {
                    cmbAIProvider.SelectedIndex = i;
                    break;
                }
            }
            // Setting SelectedIndex raises SelectionChanged synchronously, so the handler has
            // already returned early by the time the flag is cleared here.
            _suppressProviderChange = false;
        }

        #region Browser Credentials Management

        /// <summary>
        /// Creates the BrowserCredentialManager for the user's storage path
        /// if it doesn't exist yet.
        /// </summary>
        private void EnsureCredentialManagerInitialized()
        {
            // The manager is a static shared with the browser window and is built only once. If
            // the storage path is null or empty it stays null, which is why every caller below
            // checks it or uses the null-conditional operator.
            if (MitarenBrowserWindow.CredentialManager == null)
            {
                string userRootStoragePath = App.GetUserRootStoragePath();
                if (!string.IsNullOrEmpty(userRootStoragePath))
                {
                    MitarenBrowserWindow.CredentialManager = new BrowserCredentialManager(userRootStoragePath);
                }
            }
        }

        /// <summary>
        /// Load and display saved browser credentials
        /// </summary>
        private void LoadBrowserCredentials()
        {
            // Clearing first lets this method be called again after an add, delete or clear-all
            // without leaving duplicate cards.
            pnlBrowserCredentials.Children.Clear();

            try
            {
                EnsureCredentialManagerInitialized();

                // A missing manager and an empty credential list both end in the same placeholder
                // text.
                if (MitarenBrowserWindow.CredentialManager != null
                    && MitarenBrowserWindow.CredentialManager.Credentials.Count > 0)
                {
                    foreach (var cred in MitarenBrowserWindow.CredentialManager.Credentials)
                    {
                        var credentialCard = CreateCredentialCard(cred);
                        pnlBrowserCredentials.Children.Add(credentialCard);
                    }
                }
                else
                {
                    var txtNoCredentials = new TextBlock
                    {
                        Text = "(No saved browser credentials)",
                        Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 102, 102)),
                        FontStyle = FontStyles.Italic,
                        Margin = new Thickness(0, 5, 0, 5)
                    };
                    pnlBrowserCredentials.Children.Add(txtNoCredentials);
                }
            }
            catch (Exception ex)
            {
                // Load failures are shown inline in the list panel instead of in a dialog, so
                // opening the page never blocks on a message box.
                var txtError = new TextBlock
                {
                    Text = "Error loading credentials: " + ex.Message,
                    Foreground = new SolidColorBrush(System.Windows.Media.Colors.OrangeRed),
                    Margin = new Thickness(0, 5, 0, 5)
                };
                pnlBrowserCredentials.Children.Add(txtError);
            }
        }

        /// <summary>
        /// Create a UI card for a saved credential
        /// </summary>
        private Border CreateCredentialCard(SavedCredential cred)
        {
            var border = new Border
            {
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(51, 51, 51)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 5, 0, 5)
            };

            var stackPanel = new StackPanel();

            // The star column lets the domain take the remaining width, and the auto column keeps
            // the delete button at its natural size on the right.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Falls back from Domain to Url to "Unknown", so a credential without both still gets
            // a heading.
            var txtDomain = new TextBlock
            {
                Text = cred.Domain ?? cred.Url ?? "Unknown",
                FontWeight = FontWeights.SemiBold,
                FontSize = 14,
                Foreground = new SolidColorBrush(System.Windows.Media.Colors.White),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(txtDomain, 0);
            grid.Children.Add(txtDomain);

            // The Tag carries the credential's Id, which DeleteCredential_Click reads to know
            // which credential to remove, so a single handler can serve every card.
            var btnDelete = new Button
            {
                Content = "X",
                Width = 26,
                Height = 26,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(155, 0, 0)),
                Foreground = new SolidColorBrush(System.Windows.Media.Colors.White),
                BorderThickness = new Thickness(0),
                Tag = cred.Id,
                ToolTip = "Delete credential"
            };
            btnDelete.Click += DeleteCredential_Click;
            Grid.SetColumn(btnDelete, 1);
            grid.Children.Add(btnDelete);

            stackPanel.Children.Add(grid);

            var usernamePanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            usernamePanel.Children.Add(new TextBlock
            {
                Text = "Username:",
                Width = 80,
                FontSize = 12,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(136, 136, 136))
            });
            usernamePanel.Children.Add(new TextBlock
            {
                Text = cred.Username ?? "-",
                FontSize = 12,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(204, 204, 204))
            });
            stackPanel.Children.Add(usernamePanel);

            var passwordPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
            passwordPanel.Children.Add(new TextBlock
            {
                Text = "Password:",
                Width = 80,
                FontSize = 12,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(136, 136, 136)),
                VerticalAlignment = VerticalAlignment.Center
            });

            // Starts masked; the toggle button swaps this text between the mask and the plain
            // password.
            var txtPassword = new TextBlock
            {
                Text = MaskPassword(cred.Password),
                FontSize = 12,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(204, 204, 204)),
                VerticalAlignment = VerticalAlignment.Center,
                Width = 150
            };
            passwordPanel.Children.Add(txtPassword);

            // The Tag bundles this card's password text block with the unmasked password, so the
            // shared toggle handler can find both without searching the visual tree.
            var btnToggle = new Button
            {
                Content = "Show",
                Width = 50,
                Height = 22,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(74, 74, 74)),
                Foreground = new SolidColorBrush(System.Windows.Media.Colors.White),
                BorderThickness = new Thickness(0),
                FontSize = 10,
                Margin = new Thickness(10, 0, 0, 0),
                Tag = new PasswordToggleData
                {
                    PasswordTextBlock = txtPassword,
                    ActualPassword = cred.Password
                }
            };
            btnToggle.Click += TogglePasswordVisibility_Click;
            passwordPanel.Children.Add(btnToggle);

            stackPanel.Children.Add(passwordPanel);

            var dateSavedPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
            dateSavedPanel.Children.Add(new TextBlock
            {
                Text = "Last used:",
                Width = 80,
                FontSize = 11,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 102, 102))
            });
            // DateTime.MinValue marks a credential that has never been used, as set by
            // AddCredential_Click; other dates use the culture's "g" short date and time format.
            dateSavedPanel.Children.Add(new TextBlock
            {
                Text = cred.LastUsed != DateTime.MinValue ? cred.LastUsed.ToString("g") : "Never",
                FontSize = 11,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 102, 102))
            });
            stackPanel.Children.Add(dateSavedPanel);

            border.Child = stackPanel;
            return border;
        }

        /// <summary>
        /// The visible state is read from the button's own caption: "Show" means the password is
        /// currently masked. A null password is shown as "-" when revealed.
        /// </summary>
        private void TogglePasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is PasswordToggleData toggleData)
            {
                if (btn.Content.ToString() == "Show")
                {
                    toggleData.PasswordTextBlock.Text = toggleData.ActualPassword ?? "-";
                    btn.Content = "Hide";
                }
                else
                {
                    toggleData.PasswordTextBlock.Text = MaskPassword(toggleData.ActualPassword);
                    btn.Content = "Show";
                }
            }
        }

        /// <summary>
        /// Tag payload for the show/hide-password toggle button.
        /// </summary>
        private class PasswordToggleData
        {
            public TextBlock PasswordTextBlock { get; set; }
            public string ActualPassword { get; set; }
        }

        /// <summary>
        /// The mask is capped at 12 stars, so longer passwords do not reveal their length: a
        /// 20-character password shows 12 stars, and a 5-character one shows 5. Null or empty input
        /// gives "-".
        /// </summary>
        private string MaskPassword(string password)
        {
            if (string.IsNullOrEmpty(password)) return "-";
            return new string('*', Math.Min(password.Length, 12));
        }

        /// <summary>
        /// Acts only when the Tag is a string id and the user confirms. The list is rebuilt from
        /// the manager afterwards, so the removed card disappears.
        /// </summary>
        private void DeleteCredential_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string credentialId)
            {
                var result = MessageBox.Show("Delete this saved credential?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        MitarenBrowserWindow.CredentialManager?.DeleteCredential(credentialId);
                        LoadBrowserCredentials();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error deleting credential: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void AddCredential_Click(object sender, RoutedEventArgs e)
        {
            // Domain and username are trimmed, but the password is taken exactly as typed, so
            // leading or trailing spaces stay part of it.
            string domain = txtNewDomain.Text?.Trim();
            string username = txtNewUsername.Text?.Trim();
            string password = txtNewPassword.Password;

            // The checks run in the order domain, username, password; the first empty field gets a
            // warning and the focus, and nothing is saved.
            if (string.IsNullOrEmpty(domain))
            {
                MessageBox.Show("Please enter a domain.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtNewDomain.Focus();
                return;
            }
            if (string.IsNullOrEmpty(username))
            {
                MessageBox.Show("Please enter a username.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtNewUsername.Focus();
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Please enter a password.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtNewPassword.Focus();
                return;
            }

            try
            {
                // The manager may not exist yet if this page has never loaded credentials, so it
                // is created here before use.
                EnsureCredentialManagerInitialized();

                // LastUsed is set to DateTime.MinValue so the new card shows "Never" until the
                // credential is actually used.
                var cred = new SavedCredential
                {
                    Domain = domain,
                    Username = username,
                    Password = password,
                    DateSaved = DateTime.Now,
                    LastUsed = DateTime.MinValue
                };

                MitarenBrowserWindow.CredentialManager?.AddOrUpdateCredential(cred);

                // The inputs are cleared only after the add call returns, so a thrown exception
                // leaves the user's entry in place to retry.
                txtNewDomain.Text = "";
                txtNewUsername.Text = "";
                txtNewPassword.Password = "";

                LoadBrowserCredentials();
                MessageBox.Show("Credential added successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error adding credential: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region AI Section

        /// <summary>Mask a stored key for display (first/last 4 chars).</summary>
        private string MaskKey(string key)
        {
            // For example, a 20-character key shows its first 4 characters, 12 stars and its last
            // 4. Keys of 8 characters or fewer become all stars, because first and last four would
            // reveal the whole key; a 9-character key shows 4, one star, then 4.
            if (string.IsNullOrEmpty(key)) return "-";
            if (key.Length <= 8) return new string('*', key.Length);
            return key.Substring(0, 4) + new string('*', key.Length - 8) + key.Substring(key.Length - 4);
        }

        /// <summary>Set while the dropdown is changed from code, so the change isn't persisted.</summary>
        private bool _suppressProviderChange;

        /// <summary>
        /// Persists the Tag of the user's choice as the preferred provider. Items without a string
        /// Tag are ignored, and code-driven changes return early while the suppress flag is set.
        /// </summary>
        private void ProviderCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_suppressProviderChange) return; // restoring, don't persist
            var item = cmbAIProvider.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                var tag = item.Tag as string;
                if (tag != null) AppCredentials.AIProvider = tag;
            }
        }

        /// <summary>
        /// The CommandId given to the "Back to Settings" command must equal the string checked in
        /// OpenAddKeyWithInstructions' callback, or the button will do nothing.
        /// </summary>
        private void OpenAIGetKey_Click(object sender, RoutedEventArgs e)
        {
            App.LogEvent("[AddKey] OpenAI Add Key clicked");
            OpenAddKeyWithInstructions("https://platform.openai.com/api-keys",
                new BrowserInstructions
                {
                    Title = "Get OpenAI API Key",
                    Steps =
                    {
                        "Sign in or create an OpenAI account",
                        "Click \"Create new secret key\"",
                        "Copy the key (starts with sk-)",
                        "Come back to Settings and paste it in the OpenAI card",
                        "Click Save, then Test to verify"
                    },
                    Commands =
                    {
                        new BrowserInstructionCommand { Label = "Back to Settings", CommandId = "backtosettings" }
                    }
                });
        }

        /// <summary>
        /// Unlike the other provider, this one opens the page in the system browser through shell
        /// execution; a failure to launch is only logged, with no message to the user.
        /// </summary>
        private void AnthropicGetKey_Click(object sender, RoutedEventArgs e)
        {
            App.LogEvent("[AddKey] Anthropic Add Key clicked");
            // Open in the system browser.
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://console.anthropic.com/settings/keys",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                App.LogEvent("[AddKey] Failed to open system browser: " + ex.Message);
            }
        }

        /// <summary>
        /// Navigates the embedded browser to an Add Key URL and pops up the steps sidebar
        /// with a "Back to Settings" command that hides the browser again.
        /// </summary>
        private void OpenAddKeyWithInstructions(string url, BrowserInstructions instructions)
        {
            // Navigation is requested first, then the browser window is fetched; if
            // App.BrowserWindow is null the page is still navigated but no instruction panel
            // appears.
            App.NavigateURL(url, "", false);
            var browserWindow = App.BrowserWindow;
            if (browserWindow != null)
            {
                browserWindow.ShrinkPanels();
                // The callback closes over browserWindow and reacts to the "backtosettings"
                // command only; any other command id is ignored.
                var page = new BrowserInstructionsPage(instructions, (cmd) =>
                {
                    if (cmd == "backtosettings")
                    {
                        // Close the side panel and the browser so the user lands back on Settings.
                        browserWindow.HideSidePanel();
                        browserWindow.Hide();
                    }
                });
                browserWindow.ShowSidePanel(page, BrowserPanelDock.Left);
            }
        }

        /// <summary>
        /// The save callback stores the key, refreshes the masked status and clears any previous
        /// test result, which would describe the old key.
        /// </summary>
        private void OpenAIPaste_Click(object sender, RoutedEventArgs e) =>
            PasteKey("OpenAI", "openai", k =>
            {
                AppCredentials.OpenAIApiKey = k;
                txtOpenAIKeyStatus.Text = !string.IsNullOrEmpty(k) ? MaskKey(k) : "Not configured";
                txtOpenAITestResult.Text = "";
            });

        private void AnthropicPaste_Click(object sender, RoutedEventArgs e) =>
            PasteKey("Anthropic", "anthropic", k =>
            {
                AppCredentials.AnthropicApiKey = k;
                txtAnthropicKeyStatus.Text = !string.IsNullOrEmpty(k) ? MaskKey(k) : "Not configured";
                txtAnthropicTestResult.Text = "";
            });

        /// <summary>
        /// Paste the provider's API key straight from the clipboard (Add Key) — saves it
        /// and makes that provider the preferred AI provider.
        /// </summary>
        private void PasteKey(string providerName, string providerId, Action<string> saveKey)
        {
            // Clipboard access can throw, for example when another process holds the clipboard, so
            // a failure is treated the same as an empty clipboard.
            string clip = null;
            try { clip = System.Windows.Clipboard.GetText()?.Trim(); }
            catch { /* clipboard unavailable */ }

            // An empty or whitespace-only clipboard saves nothing and leaves the provider
            // unchanged.
            if (string.IsNullOrEmpty(clip))
            {
                MessageBox.Show("Nothing on the clipboard. Copy your API key first.", providerName,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            saveKey(clip);

            // Make this provider the preferred one without re-triggering persistence.
            _suppressProviderChange = true;
            // Same Tag lookup as in LoadAllDataAsync, with the flag set so the handler does not
            // also save the selection.
            for (int i = 0; i < cmbAIProvider.Items.Count; i++)
            {
                var item = cmbAIProvider.Items[i] as ComboBoxItem;
                if ((item?.Tag as string) == providerId)
                {
                    cmbAIProvider.SelectedIndex = i;
                    break;
                }
            }
            _suppressProviderChange = false;
            // The provider is written explicitly after the flag is cleared, so it is stored even
            // if no dropdown item has a matching Tag.
            AppCredentials.AIProvider = providerId;
        }

        /// <summary>
        /// The key is read from AppCredentials at click time, so the test always uses the last
        /// saved key, not any unsaved text.
        /// </summary>
        private async void OpenAITest_Click(object sender, RoutedEventArgs e) =>
            await TestApiKeyAsync(AppCredentials.OpenAIApiKey, "openai", txtOpenAITestResult, btnOpenAITest);

        private async void AnthropicTest_Click(object sender, RoutedEventArgs e) =>
            await TestApiKeyAsync(AppCredentials.AnthropicApiKey, "anthropic", txtAnthropicTestResult, btnAnthropicTest);

        /// <summary>
        /// Verifies a key by requesting a one-word AI response via the server's
        /// streaming endpoint, with a timeout so the result always shows up.
        /// </summary>
        private async Task TestApiKeyAsync(string apiKey, string provider, TextBlock resultText, Button testButton)
        {
            // With no stored key the result is shown at once and no request is sent.
            if (string.IsNullOrEmpty(apiKey))
            {
                resultText.Text = "No key";
                resultText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 102, 102));
                return;
            }

            // Disabling the button prevents overlapping tests on the same result text; the finally
            // block restores it on every exit path, including the early returns.
            testButton.IsEnabled = false;
            testButton.Content = "...";
            resultText.Text = "Testing...";
            resultText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(170, 170, 170));

            try
            {
                // TrimEnd keeps a base URL that ends in a slash from producing a double slash
                // before "AI/stream".
                string endpoint = App.DefaultAIApiUrl.TrimEnd('/') + "/AI/stream";
                var requestBody = new System.Net.Http.StringContent(
                    JsonConvert.SerializeObject(new { provider, prompt = "Say hello in one word." }),
                    System.Text.Encoding.UTF8, "application/json");

                // The provider id travels in the JSON body and the key in the X-AI-ApiKey header.
                var req = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, endpoint)
                {
                    Content = requestBody
                };
                req.Headers.Add("X-AI-ApiKey", apiKey);

                // The 10-second token covers both the send and the line reading, while the shared
                // client's 15-second timeout is the outer limit. ResponseHeadersRead lets
                // SendAsync return once headers arrive, so the body can be read as a stream.
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                {
                    var response = await _testHttpClient.SendAsync(req,
                        System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cts.Token);

                    // A non-success status ends the test with its numeric code, for example a 401
                    // response shows "X Failed (401)".
                    if (!response.IsSuccessStatusCode)
                    {
                        resultText.Text = "X Failed (" + (int)response.StatusCode + ")";
                        resultText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 102, 102));
                        return;
                    }

                    // Read line by line, checking the timeout between lines.
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        while (true)
                        {
                            // The token is checked before each read, so the 10-second limit is
                            // enforced between lines of the stream.
                            cts.Token.ThrowIfCancellationRequested();
                            string line = await reader.ReadLineAsync();
                            if (line == null) break;
                            // Only lines starting with "data: " count; blank lines and any other
                            // lines are skipped.
                            if (string.IsNullOrEmpty(line) || !line.StartsWith("data: ")) continue;

                            // Six is the length of the "data: " prefix.
                            string payload = line.Substring(6); // after "data: "
                            // Only the first data line decides the result: a payload starting with
                            // "[Error:" marks the key invalid, and any other payload counts as a
                            // working key. The method returns after that one line without reading
                            // the rest of the stream.
                            if (payload.StartsWith("[Error:"))
                            {
                                resultText.Text = "X Invalid key";
                                resultText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 102, 102));
                            }
                            else
                            {
                                resultText.Text = "OK Working";
                                resultText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 255, 102));
                            }
                            return;
                        }

                        // Stream ended with no data — treat as working.
                        resultText.Text = "OK Working";
                        resultText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 255, 102));
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // TaskCanceledException derives from OperationCanceledException, so this catch
                // handles both the 10-second token and the client's own 15-second timeout.
                resultText.Text = "X Timeout";
                resultText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 102, 102));
            }
            catch (Exception)
            {
                // Any other failure, such as a network error or malformed response, shows a
                // generic "X Error", and the exception details are not shown.
                resultText.Text = "X Error";
                resultText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 102, 102));
            }
            finally
            {
                testButton.IsEnabled = true;
                testButton.Content = "Test";
            }
        }

        #endregion

        /// <summary>
        /// After confirmation the manager clears all credentials and the list is rebuilt; if the
        /// manager is null the call is skipped, the list is still reloaded, and the success message
        /// is still shown.
        /// </summary>
        private void ClearBrowserCredentials_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Clear all saved browser credentials?\n\nThis action cannot be undone.",
                "Confirm Clear All", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    MitarenBrowserWindow.CredentialManager?.ClearAll();
                    LoadBrowserCredentials();
                    MessageBox.Show("All browser credentials cleared.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error clearing credentials: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
