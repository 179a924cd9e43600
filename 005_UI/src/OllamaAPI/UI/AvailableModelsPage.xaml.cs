/*
 * Lists the models offered by the registry and marks those already downloaded by comparing base
 * names with the local model list, both fetched through the shared client. Install and uninstall
 * buttons carry a model name in their Tag, find the matching list item, and run the client call
 * off the UI thread. While they run, they update that item's bindable state and the status bar.
 * After a successful install, a JSON metadata file named after the model is written under the
 * user's application-data folder, and loading reads such files back into the local models'
 * details.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using System.Diagnostics;

namespace OllamaAPI.UI
{
    public partial class AvailableModelsPage : Page
    {
        /// <summary>
        /// Shared API client supplied by the host; every list, install and delete call goes through
        /// it.
        /// </summary>
        private readonly OllamaApiClient _client;
        private readonly ObservableCollection<ModelListItem> _models;
        /// <summary>
        /// Folder holding one metadata JSON file per model, named "&lt;model name&gt;.json".
        /// </summary>
        private readonly string _modelMetadataPath;
        /// <summary>
        /// Raised by the Close button; what happens next is left to the subscriber.
        /// </summary>
        public event EventHandler OnClose;

        public AvailableModelsPage(OllamaApiClient client)
        {
            InitializeComponent();
            _client = client;
            _models = new ObservableCollection<ModelListItem>();
            lstAvailableModels.ItemsSource = _models;

            // Initialize metadata path
            _modelMetadataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "OllamaAPI",
                "ModelMetadata");
            // Creates the folder tree if it is missing and does nothing if it already exists, so
            // later reads and writes can assume it is there.
            Directory.CreateDirectory(_modelMetadataPath);

            // Async void and not awaited, so the constructor returns while loading continues;
            // LoadModels handles its own errors.
            LoadModels();
        }

        /// <summary>
        /// Reduces a name to its lowercase base for comparison: "library/" and "ollama/" are
        /// removed wherever they occur, and everything from the first colon on is dropped, so
        /// "library/Llama2:13b-q4_0" becomes "llama2". A null name throws on the first Replace.
        /// </summary>
        internal static string NormalizeModelName(string name)
        {
            // Remove library/ prefix if it exists
            var normalized = name.Replace("library/", "").Replace("ollama/", "");

            // Remove any model name variations like :latest, :latest-q4_0
            if (normalized.Contains(":"))
            {
                normalized = normalized.Split(':')[0];
            }

            // Make lowercase for consistent comparison
            normalized = normalized.ToLowerInvariant();

            return normalized;
        }

        /// <summary>
        /// Rebuilds the list from scratch: it clears the items, fetches the local models and then
        /// the registry list, and adds one item per registry entry. A failure shows an error box
        /// and keeps whatever items were already added.
        /// </summary>
        private async void LoadModels()
        {
            try
            {
                txtStatus.Text = "Loading models...";
                _models.Clear();

                // Get downloaded models first
                var downloadedModels = await _client.ListModelsAsync();

                // Load metadata for downloaded models
                foreach (var model in downloadedModels.Models)
                {
                    LoadModelMetadata(model);
                }

                // Create normalized sets of downloaded model names (without tags)
                var installedNames = new HashSet<string>(
                    downloadedModels.Models.Select(m => NormalizeModelName(m.Name)));

                Debug.WriteLine($"Installed models: {string.Join(", ", installedNames)}");

                // Get registry models
                var availableModels = await _client.ListAvailableModelsAsync(true);
                Debug.WriteLine($"Found {availableModels.Count} available models");

                // Process registry models
                foreach (var model in availableModels)
                {
                    var normalizedName = NormalizeModelName(model.Name);
                    // Matches by base name only, so a registry entry counts as installed when any
                    // downloaded variant shares it; for example, local "mistral:7b-q4_0" marks
                    // registry "mistral" installed.
                    var isInstalled = installedNames.Contains(normalizedName);

                    Debug.WriteLine($"Model {model.Name} (normalized: {normalizedName}) - Installed: {isInstalled}");

                    string[] tags = null;
                    if (model.Tags != null)
                    {
                        tags = model.Tags.ToArray();
                    }

                    // The description is HTML-decoded (for example "&amp;" becomes "&") and falls
                    // back to fixed text when missing; the install button shows only for models
                    // not yet installed.
                    var listItem = new ModelListItem
                    {
                        Name = model.Name,
                        Description = WebUtility.HtmlDecode(model.Description ?? "No description available"),
                        LastUpdated = model.LastUpdated,
                        Tags = tags,
                        IsInstalled = isInstalled,
                        ShowInstallButton = !isInstalled,
                        CanInstall = true
                    };

                    _models.Add(listItem);
                }

                txtStatus.Text = $"Loaded {_models.Count} models";
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error loading models: {ex}");
                MessageBox.Show($"Error loading models: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                txtStatus.Text = "Error loading models";
            }
        }

        /// <summary>
        /// Reads "&lt;name&gt;.json" for a downloaded model and copies its description, family and
        /// parameter size into Details, creating Details if absent. A missing file leaves the model
        /// untouched, and any read or parse failure is only logged, so one bad file does not stop
        /// loading.
        /// </summary>
        private void LoadModelMetadata(Model model)
        {
            try
            {
                string metadataFile = Path.Combine(_modelMetadataPath, $"{model.Name}.json");
                if (File.Exists(metadataFile))
                {
                    string json = File.ReadAllText(metadataFile);
                    var metadata = JsonConvert.DeserializeObject<ModelMetadata>(json);

                    // Store metadata in the model's Details
                    if (model.Details == null)
                    {
                        model.Details = new ModelDetails();
                    }

                    model.Details.Description = metadata.Description;
                    model.Details.Family = metadata.ModelFamily;
                    model.Details.Parameter = metadata.ParameterSize;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error loading metadata for model {model.Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Writes the item's descriptive fields to "&lt;name&gt;.json" as indented JSON, replacing
        /// any earlier file, with the current time as the install date. Errors are only logged, so
        /// a failed write does not undo a successful install.
        /// </summary>
        private void SaveModelMetadata(ModelListItem model)
        {
            try
            {
                var metadata = new ModelMetadata
                {
                    Name = model.Name,
                    Description = model.Description,
                    ModelFamily = model.ModelFamily,
                    ParameterSize = model.ParameterSize,
                    QuantizationLevel = model.QuantizationLevel,
                    Tags = model.Tags,
                    LastUpdated = model.LastUpdated,
                    InstalledDate = DateTime.Now
                };

                string metadataFile = Path.Combine(_modelMetadataPath, $"{model.Name}.json");
                string json = JsonConvert.SerializeObject(metadata, Formatting.Indented);
                File.WriteAllText(metadataFile, json);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error saving metadata for model {model.Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// The clicked button's Tag must hold the model name; the lookup compares it with the exact
        /// Name, not the normalized form.
        /// </summary>
        private async void InstallModel_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var modelName = button?.Tag as string;

            if (string.IsNullOrEmpty(modelName))
                return;

            var model = _models.FirstOrDefault(m => m.Name == modelName);
            if (model == null || !model.CanInstall)
                return;

            // Marks the item busy and shows the page progress bar; the finally block resets both.
            model.IsInstalling = true;
            progressBar.Visibility = Visibility.Visible;
            txtStatus.Text = $"Installing {model.Name}...";

            var startTime = DateTime.Now;

            var progress = new Progress<string>(status =>
            {
                var elapsed = DateTime.Now - startTime;
                // Formats the elapsed time by its size: 3725 s gives "1h 2m 5s", 75 s gives "1m
                // 15s" and 42 s gives "42s".
                var elapsedStr = elapsed.TotalHours >= 1
                    ? $"{elapsed.Hours}h {elapsed.Minutes}m {elapsed.Seconds}s"
                    : elapsed.TotalMinutes >= 1
                        ? $"{elapsed.Minutes}m {elapsed.Seconds}s"
                        : $"{elapsed.Seconds}s";

                Dispatcher.Invoke(() =>
                {
                    var currentStatus = status;
                    if (status.Contains("%"))
                    {
                        // Takes the last space-separated word before the first "%", so "pulling
                        // 45.2% done" yields "45.2". That value becomes InstallProgress and is
                        // shown with the elapsed time; reports without a parsable percentage are
                        // shown unchanged.
                        var percentMatch = status.Split('%')[0].Split(' ').Last();
                        if (double.TryParse(percentMatch, out double percent))
                        {
                            model.InstallProgress = percent;
                            currentStatus = $"{status} ({elapsedStr} elapsed)";
                        }
                    }

                    model.StatusMessage = currentStatus;
                    txtStatus.Text = currentStatus;
                });
            });

            try
            {
                // Runs the install off the UI thread; awaiting it resumes here once the client
                // finishes or throws.
                await Task.Run(async () =>
                {
                    await _client.InstallModelAsync(model.Name, progress);
                });

                await Dispatcher.InvokeAsync(() =>
                {
                    var totalTime = DateTime.Now - startTime;
                    string elapsedStr = totalTime.TotalHours >= 1
                        ? $"{totalTime.Hours}h {totalTime.Minutes}m {totalTime.Seconds}s"
                        : totalTime.TotalMinutes >= 1
                            ? $"{totalTime.Minutes}m {totalTime.Seconds}s"
                            : $"{totalTime.Seconds}s";

                    // Reached only when the install call returned without throwing; the item flips
                    // to installed and its metadata file is written.
                    model.IsInstalled = true;
                    model.ShowInstallButton = false;
                    model.StatusMessage = $"Installation complete (took {elapsedStr})";
                    txtStatus.Text = $"Successfully installed {model.Name} in {elapsedStr}";

                    SaveModelMetadata(model);
                });
            }
            catch (Exception ex)
            {
                // A failure leaves IsInstalled and ShowInstallButton as they were, so the item can
                // be installed again.
                await Dispatcher.InvokeAsync(() =>
                {
                    MessageBox.Show($"Error installing model: {ex.Message}", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    model.StatusMessage = $"Error: {ex.Message}";
                    txtStatus.Text = $"Error installing {model.Name}";
                });
            }
            finally
            {
                // Runs after both success and failure, so the item never stays marked as
                // installing.
                await Dispatcher.InvokeAsync(() =>
                {
                    model.IsInstalling = false;
                    progressBar.Visibility = Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// Requires an installed item and an explicit Yes in the confirmation box before deleting
        /// through the client.
        /// </summary>
        private async void UninstallModel_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var modelName = button?.Tag as string;

            if (string.IsNullOrEmpty(modelName))
                return;

            var model = _models.FirstOrDefault(m => m.Name == modelName);
            if (model == null || !model.IsInstalled)
                return;

            var result = MessageBox.Show(
                $"Are you sure you want to uninstall {model.Name}?",
                "Confirm Uninstall",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
                return;

            try
            {
                txtStatus.Text = $"Uninstalling {model.Name}...";
                progressBar.Visibility = Visibility.Visible;

                // The delete runs off the UI thread; the lines after the await run back on it and
                // change the item only if the delete succeeded.
                await Task.Run(async () =>
                {
                    await _client.DeleteModelAsync(model.Name);
                });

                model.IsInstalled = false;
                model.ShowInstallButton = true;
                txtStatus.Text = $"Successfully uninstalled {model.Name}";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error uninstalling model: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                txtStatus.Text = $"Error uninstalling {model.Name}";
            }
            finally
            {
                progressBar.Visibility = Visibility.Collapsed;
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            LoadModels();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            OnClose?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Shape of the per-model JSON file: SaveModelMetadata writes every field, while
    /// LoadModelMetadata reads only the description, family and parameter size.
    /// </summary>
    public class ModelMetadata
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ModelFamily { get; set; }
        public string ParameterSize { get; set; }
        public string QuantizationLevel { get; set; }
        public string[] Tags { get; set; }
        public DateTime? LastUpdated { get; set; }
        public DateTime InstalledDate { get; set; }
    }
}
