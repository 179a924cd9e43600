/*
 * Code-behind for a user control that runs one email file through a set of Ollama models and shows
 * each model's parsed analysis. On construction it lists the available models into lstModels, and
 * selection changes keep SelectedModelNames and a count label in step. The Next button builds a
 * prompt from the package item's email file into txtPrompt. Go runs AnalyzeEmail, which calls
 * ProcessOneModel once per chosen model, in list order, under one two-minute token. Each model
 * gets an AIModelResult row whose Status becomes Processing, Success, Error or Timeout, and every
 * step is appended to LogMessages through the UI dispatcher.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.Threading;
using OllamaAPI;
using OllamaAPI.UI;
using TelmeTo;
using EllaFen.TabbedBrowser;
using System.Windows.Documents;
using Forms = System.Windows.Forms;

namespace EmailLibrary
{
    public partial class AIModelsResults  : UserControl, INotifyPropertyChanged

    {


        private string _emailPath;
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Raises PropertyChanged for bindings; with no argument, CallerMemberName supplies the
        /// name of the calling property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Property for email path
        public string EmailPath
        {
            get => _emailPath;
            // Acts only when the value changes: it writes the path into txtEmailPath, showing an
            // empty box for null, then notifies. Assigning the same path again does nothing.
            set
            {
                if (_emailPath != value)
                {
                    _emailPath = value;
                    txtEmailPath.Text = value ?? string.Empty;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Source of the email file path; btnNext_Click copies its EmailMessageFilePath into
        /// EmailPath before the prompt is built.
        /// </summary>
        SSPackageListItem PackageListItem { get; set; }
        private bool _isAnalyzing;

        /// <summary>
        /// True while an analysis runs; both AnalyzeEmail and PerformEmailAnalysis set it and clear
        /// it in finally blocks, so it returns to false even when analysis throws.
        /// </summary>
        public bool IsAnalyzing
        {
            get { return _isAnalyzing; }
            set
            {
                if (_isAnalyzing != value)
                {
                    _isAnalyzing = value;
                    OnPropertyChanged();
                }
            }
        }


        public ObservableCollection<AIModelResult> Results { get; } = new ObservableCollection<AIModelResult>();
        public ICommand CopyCommand { get; private set; }
        /// <summary>
        /// AddLogMessage appends to it on the dispatcher, and each analysis run clears it first.
        /// </summary>
        public ObservableCollection<LogMessage> LogMessages { get; } = new ObservableCollection<LogMessage>();

        private List<string> _selectedModelNames = new List<string>();
        public List<string> SelectedModelNames
        {
            get => _selectedModelNames;
            // Replaces the list outright, notifies and refreshes the count label, so the UI only
            // follows when a new list is assigned, not when this one is changed in place.
            set
            {
                _selectedModelNames = value;
                OnPropertyChanged(nameof(SelectedModelNames));
                UpdateSelectedCountText();
            }
        }

        /// <summary>
        /// InitializeComponent must run first because the following lines touch named controls.
        /// LoadAvailableModels is started without awaiting, so the constructor returns before the
        /// model list is filled and lstModels.ItemsSource stays null until the fetch finishes.
        /// </summary>
        public AIModelsResults(SSPackageListItem packageListItem)
        {
            PackageListItem = packageListItem;
            InitializeComponent();

            // Set DataContext to this instance
            this.DataContext = this;
            liveResultsList.DataContext = this;

            // Bind data sources
            resultsListView.ItemsSource = Results;
            liveResultsList.ItemsSource = LogMessages;

            // Initialize commands
            CopyCommand = new RelayCommand(CopyToClipboard);

            // Initialize model selection
            InitializeModelSelection();

            // Load available models
            LoadAvailableModels();
        }

        /// <summary>
        /// Hooks selection changes, including those made by SelectAll and UnselectAll, so they all
        /// flow into UpdateSelectedModels.
        /// </summary>
        private void InitializeModelSelection()
        {
            // Add event handler for SelectionChanged to update the SelectedModelNames property
            if (lstModels != null)
            {
                lstModels.SelectionChanged += LstModels_SelectionChanged;
            }
        }

        private void LstModels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectedModels();
        }

        /// <summary>
        /// Rebuilds the names from the current selection; each selected item must be a Model, or
        /// Cast throws. Example: picking two models yields a two-name list and the label '2 models
        /// selected'.
        /// </summary>
        private void UpdateSelectedModels()
        {
            // Convert selected items to model names list
            SelectedModelNames = lstModels.SelectedItems
                .Cast<Model>()
                .Select(m => m.Name)
                .ToList();

            // Update count text
            UpdateSelectedCountText();
        }

        private void UpdateSelectedCountText()
        {
            if (txtSelectedCount != null)
            {
                txtSelectedCount.Text = $"{SelectedModelNames.Count} models selected";
            }
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Select all items in the lstModels ListView
            lstModels.SelectAll();
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            // Clear all selections in the lstModels ListView
            lstModels.UnselectAll();
        }

        /// <summary>
        /// Tabs are found by header text, so the header must read exactly 'Prompt'; if none
        /// matches, nothing happens. The prompt is rebuilt from the email file on each click, and
        /// the Prompt tab is shown even when reading fails, leaving the previous text in txtPrompt.
        /// </summary>
        private async void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Find the Prompt tab
            var promptTab = tabControl.Items.Cast<TabItem>().FirstOrDefault(t => t.Header.ToString() == "Prompt");

            if (promptTab != null)
            {
                EmailPath = PackageListItem.EmailMessageFilePath;

                // Generate the prompt only when the user clicks "Next"
                try
                {
                    AddLogMessage("Generating analysis prompt...", "System");
                    var prompt = await EmailAnalyzerPrompt.GetPromptFromFile(this.EmailPath);

                    // Set the generated prompt in the text area
                    txtPrompt.Text = prompt;
                    AddLogMessage("Analysis prompt generated");
                }
                catch (Exception ex)
                {
                    AddLogMessage($"Error: Failed to read email file: {ex.Message}", isError: true);

                    MessageBox.Show($"Failed to read email file: {ex.Message}",
                        "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Navigate to the Prompt tab
                tabControl.SelectedItem = promptTab;
            }
        }

        /// <summary>
        /// Clears results and log, runs PerformEmailAnalysis, and in finally switches to the tab
        /// headed 'Results', so the user lands there whether the analysis succeeded, failed or
        /// returned early.
        /// </summary>
        public async Task AnalyzeEmail()
        {
            // Clear previous results and messages
            Results.Clear();
            LogMessages.Clear();

            // Mark as analyzing
            IsAnalyzing = true;

            try
            {
                // Start the analysis
                await PerformEmailAnalysis();
            }
            finally
            {
                // Mark as not analyzing when done
                IsAnalyzing = false;

                // Switch to the Results tab
                var resultsTab = tabControl.Items.Cast<TabItem>().FirstOrDefault(t => t.Header.ToString() == "Results");
                if (resultsTab != null)
                {
                    tabControl.SelectedItem = resultsTab;
                }
            }
        }

        /// <summary>
        /// Queries Ollama for installed models with a fresh client. On a null or empty list it
        /// warns and returns an empty list without touching lstModels.ItemsSource; on an exception
        /// it only logs. Otherwise it replaces ItemsSource on the dispatcher and re-reads the
        /// selection so SelectedModelNames matches the new items.
        /// </summary>
        private async Task<List<Model>> LoadAvailableModels()
        {
            try
            {
                var ollamaClient = new OllamaApiClient();
                AddLogMessage("Fetching available models...", "System");

                var modelsResponse = await ollamaClient.ListModelsAsync();

                if (modelsResponse?.Models == null || modelsResponse.Models.Count == 0)
                {
                    AddLogMessage("Error: No Ollama models available.", isError: true);
                    MessageBox.Show("No Ollama models available. Please ensure Ollama is running and has models installed.",
                        "Model Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return new List<Model>();
                }

                AddLogMessage($"Found {modelsResponse.Models.Count} models");

                // Update the ListView to display available models
                Application.Current.Dispatcher.Invoke(() =>
                {
                    lstModels.ItemsSource = modelsResponse.Models;
                    UpdateSelectedModels();
                });

                return modelsResponse.Models;
            }
            catch (Exception ex)
            {
                AddLogMessage($"Error loading models: {ex.Message}", isError: true);
                return new List<Model>();
            }
        }

        /// <summary>
        /// Validates the path, makes sure the model list exists, then sends txtPrompt.Text to each
        /// chosen model in turn. A missing file stops early with a message box; any exception is
        /// logged rather than rethrown, so AnalyzeEmail's finally always runs.
        /// </summary>
        private async Task PerformEmailAnalysis()
        {
            // Switch to the Results tab
            tabControl.SelectedItem = tabResults;

            // The path is what the existence check tests.
            string emailPath = EmailPath;
            try
            {
                // Clear previous results
                Results.Clear();
                LogMessages.Clear();
                EmailPath = emailPath;
                IsAnalyzing = true;

                if (string.IsNullOrEmpty(emailPath) || !File.Exists(emailPath))
                {
                    AddLogMessage("Error: Email file not found or path is invalid.", isError: true);
                    MessageBox.Show("Email file not found or path is invalid.",
                        "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                AddLogMessage($"Analyzing email: " + this.EmailPath);

                // Initialize the Ollama API client
                OllamaApiClient ollamaApiClient = new OllamaApiClient();
                AddLogMessage("Initializing Ollama API client");

                // Make sure models are loaded
                if (lstModels.ItemsSource == null)
                {
                    // Reached when lstModels has no items source yet, for example while the
                    // constructor's fetch is still running or after it found no models.
                    await LoadAvailableModels();
                }

                AddLogMessage("Starting model processing...");

                // Create a single cancellation token source with a timeout
                var cts = new CancellationTokenSource();

                // Set a reasonable overall timeout (2 minutes should be more than enough)
                cts.CancelAfter(TimeSpan.FromMinutes(2));

                // Set when at least one model ends in Success; decides between the final error log
                // line and the success log line.
                bool anySuccess = false;

                // Get list of selected models (or use all models if none selected)
                var modelsToProcess = SelectedModelNames.Count > 0
                    ? lstModels.ItemsSource.Cast<Model>().Where(m => SelectedModelNames.Contains(m.Name)).ToList()
                    : lstModels.ItemsSource.Cast<Model>().ToList();

                // The list keeps the order of lstModels.ItemsSource, not the order in which models
                // were selected, and Contains compares names exactly.
                AddLogMessage($"Processing {modelsToProcess.Count()} selected models");

                // Process each model in turn
                foreach (var model in modelsToProcess)
                {
                    // Create a placeholder result for UI
                    var result = new AIModelResult();

                    // Add to UI immediately
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The fields are set inside the dispatcher call because Results is bound
                        // to resultsListView; the row shows as Processing until ProcessOneModel
                        // changes its Status.
                        result.ModelName = model.Name;
                        result.Status = "Processing";
                        Results.Add(result);
                    });

                    // Models run one after another and share the two-minute token, so time used by
                    // earlier models is gone for later ones: if the first takes 90 seconds, the
                    // second has about 30 left before it is marked Timeout.
                    AddLogMessage($"Starting analysis with model: {model.Name}");

                    // Process this model with the shared cancellation token
                    await ProcessOneModel(model.Name, txtPrompt.Text, result, cts.Token);

                    // Track if any model succeeded
                    if (result.Status == "Success")
                    {
                        // Status is compared to the exact string Success that ProcessOneModel
                        // writes; matching results are also echoed to the console.
                        anySuccess = true;
                        DisplayAnalysisResult(result.Results);
                    }
                }

                // Check if any model succeeded
                if (!anySuccess)
                {
                    AddLogMessage("Error: No models were able to successfully analyze the email", isError: true);
                    return;
                }

                AddLogMessage("Analysis completed successfully");
            }
            catch (Exception ex)
            {
                AddLogMessage($"Error: {ex.Message}", isError: true);
            }
            finally
            {
                // Ensure UI updates are complete
                IsAnalyzing = false;
            }
        }

        /// <summary>
        /// Sends one prompt to one model and records the outcome on result: Success with the parsed
        /// EmailAnalysisModel, Error for empty replies, unparsable JSON or other exceptions, or
        /// Timeout when the token fires first. It never rethrows, so the caller's loop always moves
        /// on to the next model. These Status strings match the cases StatusToColorConverter
        /// colours.
        /// </summary>
        private async Task ProcessOneModel(string modelName, string prompt, AIModelResult result, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            OllamaApiClient ollamaApiClient = null;
            try
            {
                AddLogMessage($"Processing with model: {modelName}...", modelName);

                // Create a dedicated client for this model request
                ollamaApiClient = new OllamaApiClient();

                // Send the request directly 
                var generateTask = ollamaApiClient.GenerateAIResponseAsync(prompt, modelName, null, null);
                // Task.Delay with an infinite wait completes only when the token is cancelled, so
                // WhenAny returns it only on timeout; ThrowIfCancellationRequested then raises
                // OperationCanceledException for the catch below.
                var completedTask = await Task.WhenAny(generateTask, Task.Delay(Timeout.Infinite, cancellationToken));
                if (completedTask != generateTask)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
                // Awaiting the finished task again unwraps its result, or rethrows its exception
                // into the general catch.
                var generateResponse = await generateTask;

                stopwatch.Stop();
                // A null response or empty Text counts as Error, with a fixed RawResponse so the
                // row is never blank.
                if (generateResponse == null || string.IsNullOrEmpty(generateResponse.Text))
                {
                    AddLogMessage($"Model {modelName} returned empty response", modelName, isError: true);
                    result.Status = "Error";
                    result.ErrorMessage = "Empty response from model";
                    result.ElapsedTime = stopwatch.Elapsed;
                    result.RawResponse = "No response received from model.";
                    Console.WriteLine("Set status to ERROR for " + modelName);
                    return;
                }

                AddLogMessage($"Received response from {modelName} ({stopwatch.Elapsed.TotalSeconds:F2}s)", modelName);

                // Parsing works on the trimmed text, while RawResponse below keeps the untrimmed
                // original.
                var responseContent = generateResponse.Text.Trim();
                AddLogMessage($"Processing response from {modelName}...", modelName);

                // Store raw response
                result.RawResponse = generateResponse.Text;

                // Try to find JSON in the response (it might have extra text around it)
                int jsonStart = responseContent.IndexOf('{');
                int jsonEnd = responseContent.LastIndexOf('}');

                // Cuts from the first '{' to the last '}' to drop prose around the JSON. Example:
                // 'Sure: {...} Done' becomes '{...}'. With no braces, or with a '}' only before
                // the first '{', the whole trimmed text is parsed as it is.
                if (jsonStart >= 0 && jsonEnd > jsonStart)
                {
                    responseContent = responseContent.Substring(jsonStart, jsonEnd - jsonStart + 1);
                }

                // Parse failures are caught here, so the row becomes Error with the message and
                // keeps the raw response already stored.
                try
                {
                    // Deserialize the JSON response to our model
                    var analysisResult = EmailAnalysisModel.FromJson(responseContent);
                    AddLogMessage($"Successfully parsed analysis from {modelName}", modelName);

                    result.Status = "Success";
                    result.Results = analysisResult;
                    result.ElapsedTime = stopwatch.Elapsed;
                    Console.WriteLine("Set status to SUCCESS for " + modelName);

                    // Log the analysis score details
                    AddLogMessage($"Analysis results: Spam={analysisResult.SpamScore}/5, Importance={analysisResult.Importance}/5, Urgency={analysisResult.Urgency}/5",
                        modelName);
                }
                catch (Exception ex)
                {
                    AddLogMessage($"Failed to parse response from {modelName}: {ex.Message}", modelName, isError: true);

                    result.Status = "Error";
                    result.ErrorMessage = $"Failed to parse response: {ex.Message}";
                    result.ElapsedTime = stopwatch.Elapsed;
                    Console.WriteLine("Set status to ERROR for " + modelName);
                }
            }
            catch (OperationCanceledException)
            {
                // Reached only through the timeout check above; the row becomes Timeout, and a
                // response is reported as partial only if RawResponse was stored earlier.
                stopwatch.Stop();
                AddLogMessage($"Timeout: Model {modelName} took too long to respond", modelName, isError: true);

                result.Status = "Timeout";
                result.ElapsedTime = stopwatch.Elapsed;
                Console.WriteLine("Set status to TIMEOUT for " + modelName);

                // If we have a partial response, keep it
                if (!string.IsNullOrEmpty(result.RawResponse))
                {
                    AddLogMessage($"Partial response was captured before timeout", modelName);
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as one from the client or the request, marks the row
                // Error and fills RawResponse with a placeholder if it is still empty.
                stopwatch.Stop();
                AddLogMessage($"Error processing model {modelName}: {ex.Message}", modelName, isError: true);

                result.Status = "Error";
                result.ErrorMessage = ex.Message;
                result.ElapsedTime = stopwatch.Elapsed;
                Console.WriteLine("Set status to ERROR for " + modelName);

                // Ensure we have something for raw response
                if (string.IsNullOrEmpty(result.RawResponse))
                {
                    result.RawResponse = "No response data available.";
                }
            }
        }

        /// <summary>
        /// Callable from any thread because the add runs through the application dispatcher. A null
        /// modelName is logged as System, and the view scrolls to the end only while the tab headed
        /// 'Log' is selected.
        /// </summary>
        private void AddLogMessage(string content, string modelName = null, bool isError = false)
        {
            var logMessage = new LogMessage
            {
                Content = content,
                ModelName = modelName ?? "System",
                IsUser = false,
                IsError = isError,
                Timestamp = DateTime.Now
            };

            Application.Current.Dispatcher.Invoke(() =>
            {
                LogMessages.Add(logMessage);

                // Auto-scroll if we're on the log tab
                var logTab = tabControl.Items.Cast<TabItem>().FirstOrDefault(t => t.Header.ToString() == "Log");
                if (logTab != null && logTab.IsSelected)
                {
                    liveResultsViewer.ScrollToEnd();
                }
            });
        }

        /// <summary>
        /// Target of CopyCommand; anything but a non-empty string is ignored, and a clipboard
        /// failure is reported in a message box instead of being thrown.
        /// </summary>
        private void CopyToClipboard(object parameter)
        {
            if (parameter is string text && !string.IsNullOrEmpty(text))
            {
                try
                {
                    Forms.Clipboard.SetText(text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to copy to clipboard: {ex.Message}",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Console-only trace of a successful analysis; scores are printed against a scale of 5,
        /// and a null analysis prints nothing.
        /// </summary>
        private void DisplayAnalysisResult(EmailAnalysisModel analysis)
        {
            if (analysis == null) return;

            // Write the analysis result to the console
            Console.WriteLine($"=== Email Analysis Results ===");
            Console.WriteLine($"From: {analysis.SenderName} <{analysis.Sender}>");
            Console.WriteLine($"Subject: {analysis.Subject}");
            Console.WriteLine($"Category: {analysis.Category}");
            Console.WriteLine($"Spam Score: {analysis.SpamScore}/5");
            Console.WriteLine($"Importance: {analysis.Importance}/5");
            Console.WriteLine($"Urgency: {analysis.Urgency}/5");
            Console.WriteLine($"Sentiment: {analysis.Sentiment}/5");
            Console.WriteLine($"Summary: {analysis.Summary}");
        }

        /// <summary>
        /// Resets the control for reuse: shows the first tab and clears the model selection, which
        /// through SelectionChanged empties SelectedModelNames.
        /// </summary>
        internal async Task Init()
        {
            this.tabControl.SelectedIndex = 0;
            btnClearAll_Click(null, null);
        }
        /// <summary>
        /// Shows the model management page over the control in AvailableModelsFrame; each click
        /// builds a new page and subscribes to its OnClose.
        /// </summary>
        private void btnManageModels_Click(object sender, RoutedEventArgs e)
        {
            // Show the models management page in the overlay frame
            AvailableModelsFrame.Visibility = Visibility.Visible;

            var page = new OllamaAPI.UI.AvailableModelsPage(new OllamaApiClient());
            page.OnClose += ModelsPage_OnClose;
            AvailableModelsFrame.Navigate(page);
        }
        /// <summary>
        /// Hides the overlay and reloads the models so added or removed ones appear; if none
        /// remain, the old list is kept and a warning is shown.
        /// </summary>
        private async void ModelsPage_OnClose(object sender, EventArgs e)
        {
            // Close the models page
            AvailableModelsFrame.Content = null;
            AvailableModelsFrame.Visibility = Visibility.Collapsed;

            // Refresh the models list in case any were added/removed
            await LoadAvailableModels();
        }

        /// <summary>
        /// Uses whatever text txtPrompt holds, which is empty or stale unless Next has built the
        /// prompt.
        /// </summary>
        private async void btnGo_Click(object sender, RoutedEventArgs e)
        {
            await AnalyzeEmail();
        }
    }
}
