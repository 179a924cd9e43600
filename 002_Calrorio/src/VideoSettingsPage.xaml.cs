/*
 * Settings page for the webcam recorder held by an owning AttachWebcamVideoPage. It lists capture
 * devices, per-device video adjustment sliders, encoding formats, audio formats and a frame rate.
 * The constructor fills the device lists from the owner's recorder. The two SetSource overloads
 * later rebuild the lists, one for WebcamRecorder and one for WebcamRecorderCV. While code fills
 * the lists, the settingSource flag is raised so the SelectionChanged handlers ignore those
 * changes. User choices are saved as installation settings, and device or encoding changes call
 * VideoPage.InitVideo to restart capture. The Closed and SelectManyCam events tell the host what
 * the user chose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Windows.Media.Devices;
using RecorderLibrary;
using Windows.Media.MediaProperties;
using EllaFen;

namespace Calrorio
{
    public partial class VideoSettingsPage : Page
    {
        /// <summary>
        /// Raised by btnClose_Click so the host can dismiss this page.
        /// </summary>
        public delegate void ClosedDelegate();
        public event ClosedDelegate Closed;
        public delegate void SelectManyCamDelegate();
        /// <summary>
        /// Raised by btnManyCam_Click, and only when ManyCam is already running; it is invoked
        /// without a null check, so a host must subscribe before that button is used.
        /// </summary>
        public event ClosedDelegate SelectManyCam;

        /// <summary>
        /// Owning page: the WebcamRecorder SetSource overload and the constructor read device lists
        /// from its webcamRecorder, and its InitVideo restarts capture after a change. It stays
        /// null only when the constructor receives null.
        /// </summary>
        AttachWebcamVideoPage VideoPage;
        /// <summary>
        /// True while code is filling or selecting items. Every SelectionChanged handler returns at
        /// once while it is set, so programmatic changes neither save settings nor restart video.
        /// Each population path must reset it to false at its end.
        /// </summary>
        bool settingSource = false;
        /// <summary>
        /// Last WebcamRecorder passed to SetSource; its mediaCapture supplies the device controls
        /// behind the adjustment sliders. It is null until that overload runs, and the encoding
        /// handler passes it back into SetSource.
        /// </summary>
        WebcamRecorder webcam;
 

        /// <summary>
        /// Rebuilds every list from scratch in a fixed order: video devices, adjustment sliders,
        /// encoding formats, audio devices, audio formats. Device names come from
        /// VideoPage.webcamRecorder, while the names to select come from the webcamRecorder
        /// argument.
        /// </summary>
        public void SetSource(WebcamRecorder webcamRecorder)
        {
            App.LogVideoRecorderEvent("VideoSettingsPage.SetSource - starting");
            webcam = webcamRecorder;
            // Raised before Items.Clear and the SelectedItem assignments below, because each of
            // those can fire SelectionChanged and would otherwise save settings and call InitVideo
            // mid-rebuild.
            settingSource = true;
            
            // Update video devices
            try
            {
                App.LogVideoRecorderEvent("VideoSettingsPage.SetSource - repopulating video devices");
                videoCapDevices.Items.Clear();
                if (VideoPage.webcamRecorder != null)
                {
                    var videoDevices = VideoPage.webcamRecorder.GetVideoDevices();
                    App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - found {videoDevices?.Count ?? 0} video devices");
                    
                    // With zero devices nothing is added and IsEnabled keeps whatever value it had
                    // before.
                    if (videoDevices != null && videoDevices.Count > 0)
                    {
                        foreach (var device in videoDevices)
                        {
                            videoCapDevices.Items.Add(device.Name);
                        }
                        // Set the combo box selection based on the current source name
                        videoCapDevices.IsEnabled = true;
                        // Video selection uses only an exact name match, unlike the audio list
                        // below, which also tries IsAudioDeviceMatch.
                        videoCapDevices.SelectedItem = webcamRecorder.VideoSourceName;
                        App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - enabled video dropdown with {videoDevices.Count} devices");
                    }
                }
                else
                {
                    App.LogVideoRecorderEvent("VideoSettingsPage.SetSource - VideoPage.webcamRecorder is null");
                }
            }
            catch (Exception ex)
            {
                App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - video devices error: {ex.Message}", true);
                // On failure the list holds only this placeholder text and is disabled, so the
                // user cannot pick it.
                videoCapDevices.Items.Add("Error loading video devices");
                videoCapDevices.IsEnabled = false;
            }
            
            // Update video adjustments
            VideoAdjustmentsPanel.Children.Clear();
            // Each capability's ToString must equal one of the names handled in
            // GetMediaDeviceControl; any other name adds no control.
            if (webcamRecorder.VideoCapabilities != null)
            {
                foreach (var capability in webcamRecorder.VideoCapabilities)
                {
                    CreateVideoAdjustmentControl(capability.ToString());
                }
            }

            // Update video encoding properties
            string Video = App.GetInstallationSetting("VideoEncodingProperties");
            videoEncodingPropertiesList.Items.Clear();
            if (webcamRecorder.VideoEncodingProperties != null)
            {
                foreach (var caption in webcamRecorder.VideoEncodingProperties)
                {
                    string formattedText = WebcamRecorder.FormatVideoEncodingProperties(caption);
                    videoEncodingPropertiesList.Items.Add(formattedText);
                    // The saved string is compared with each formatted entry. On a match the entry
                    // is selected and also written back to the recorder's
                    // FormattedVideoEncodingProperties. If nothing matches, there is no selection
                    // and the recorder property is left unchanged.
                    if (formattedText == Video)
                    {
                        videoEncodingPropertiesList.SelectedItem = formattedText;
                        webcamRecorder.FormattedVideoEncodingProperties = formattedText;
                    }
                }
            }

            // Update audio devices
            try
            {
                App.LogVideoRecorderEvent("VideoSettingsPage.SetSource - repopulating audio devices");
                audioCapDevices.Items.Clear();
                if (VideoPage.webcamRecorder != null)
                {
                    var audioDevices = VideoPage.webcamRecorder.GetAudioDevices();
                    App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - found {audioDevices?.Count ?? 0} audio devices");
                    
                    if (audioDevices != null && audioDevices.Count > 0)
                    {
                        foreach (var device in audioDevices)
                        {
                            audioCapDevices.Items.Add(device.Name);
                        }
                        // Set the combo box selection based on the current source name
                        audioCapDevices.IsEnabled = true;
                        string savedAudioDevice = webcamRecorder.AudioSourceName;
                        App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - looking for audio device '{savedAudioDevice}'");
                        // Matching runs in two passes: first an exact lookup among the items,
                        // then, only if that failed, the first item that passes
                        // IsAudioDeviceMatch. For example, a saved "Microphone (USB Audio)" is
                        // matched by the item "USB Audio", because the lower-cased saved name
                        // contains it.
                        bool audioDeviceMatched = audioCapDevices.Items.Contains(savedAudioDevice);
                        if (audioDeviceMatched)
                        {
                            audioCapDevices.SelectedItem = savedAudioDevice;
                        }
                        foreach (var item in audioCapDevices.Items)
                        {
                            string itemName = item.ToString();
                            if (!audioDeviceMatched && (itemName == savedAudioDevice || IsAudioDeviceMatch(itemName, savedAudioDevice)))
                            {
                                audioCapDevices.SelectedItem = item;
                                audioDeviceMatched = true;
                                App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - matched audio device '{itemName}'");
                                // Stops at the first fuzzy match, so item order decides between
                                // several candidates.
                                break;
                            }
                        }
                        if (!audioDeviceMatched)
                        {
                            App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - no match found for audio device '{savedAudioDevice}'");
                        }
                        App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - enabled audio dropdown with {audioDevices.Count} devices");
                    }
                }
                else
                {
                    App.LogVideoRecorderEvent("VideoSettingsPage.SetSource - VideoPage.webcamRecorder is null for audio");
                }
            }
            catch (Exception ex)
            {
                App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - audio devices error: {ex.Message}", true);
                audioCapDevices.Items.Add("Error loading audio devices");
                audioCapDevices.IsEnabled = false;
            }
            
            App.LogVideoRecorderEvent("VideoSettingsPage.SetSource - completed");
            
            // Update audio properties
            audioCapabilitiesList.Items.Clear();
            if (webcamRecorder.AudioCapabilities != null)
            {
                foreach (var caption in webcamRecorder.AudioCapabilities)
                {
                    audioCapabilitiesList.Items.Add(caption);
                    // Runs on every iteration but always sets index 0, so the first audio format
                    // ends up selected whenever the list is non-empty.
                    audioCapabilitiesList.SelectedIndex = 0;
                }
            }

            // Re-enables the handlers only after every list above has been refilled.
            settingSource = false;
        }

        /// <summary>Fills the FPS combo with standard options and selects the current app setting. Always includes 24 as default.</summary>
        private void PopulateFpsCombo()
        {
            // Items are the strings "N fps", and the saved setting is found by comparing the same
            // text.
            fpsCombo.Items.Clear();
            foreach (int fps in FpsOptions)
            {
                fpsCombo.Items.Add(fps.ToString() + " fps");
            }
            const int DefaultFps = 24;
            // Examples: a saved "30" selects "30 fps"; a saved "abc" fails to parse and falls back
            // to 24; a saved "60" parses but has no item, so the check below selects "24 fps".
            string savedFpsStr = App.GetInstallationSetting("VideoFps", DefaultFps.ToString());
            if (!int.TryParse(savedFpsStr, out int savedFps))
            {
                savedFps = DefaultFps;
            }
            string itemToSelect = savedFps.ToString() + " fps";
            foreach (var item in fpsCombo.Items)
            {
                if (item.ToString() == itemToSelect)
                {
                    fpsCombo.SelectedItem = item;
                    break;
                }
            }
            // SelectedIndex stays -1 only when no item text matched. Selecting by a string works
            // because the items are plain strings compared by value.
            if (fpsCombo.SelectedIndex == -1)
            {
                fpsCombo.SelectedItem = DefaultFps.ToString() + " fps";
            }
        }

        /// <summary>
        /// DefaultFps (24) must stay in this array, or the fallback selection in PopulateFpsCombo
        /// finds no item.
        /// </summary>
        private static readonly int[] FpsOptions = new int[] { 15, 18, 24, 30 };

        /// <summary>
        /// Fills only the device and frame-rate lists. The webcam field stays null until a
        /// SetSource overload is called, so no adjustment sliders or encoding formats appear before
        /// then.
        /// </summary>
        public VideoSettingsPage(AttachWebcamVideoPage page)
        {
            InitializeComponent();

            // Designer support when Page is null
            if (page == null)
            {
                // Returns with VideoPage null and settingSource false, so the lists are left
                // empty.
                return;
            }
            
            settingSource = true; // Set this first to prevent events during initialization
            VideoPage = page;

            // Initialize video devices
            try
            {
                if (VideoPage?.webcamRecorder != null)
                {
                    var videoDevices = VideoPage.webcamRecorder.GetVideoDevices();
                    if (videoDevices != null && videoDevices.Count > 0)
                    {
                        foreach (var device in videoDevices)
                        {
                            videoCapDevices.Items.Add(device.Name);
                        }
                        // Always select first device if none is selected
                        if (videoCapDevices.SelectedIndex == -1 && videoCapDevices.Items.Count > 0)
                        {
                            videoCapDevices.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        videoCapDevices.Items.Add("No video devices found");
                        videoCapDevices.IsEnabled = false;
                    }
                }
                else
                {
                    // Webcam recorder might not be initialized yet
                    videoCapDevices.Items.Add("Initializing...");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error loading video devices: {ex.Message}");
                videoCapDevices.Items.Add("Error loading video devices");
                videoCapDevices.IsEnabled = false;
            }

            // Initialize audio devices
            try
            {
                if (VideoPage?.webcamRecorder != null)
                {
                    var audioDevices = VideoPage.webcamRecorder.GetAudioDevices();
                    if (audioDevices != null && audioDevices.Count > 0)
                    {
                        foreach (var device in audioDevices)
                        {
                            audioCapDevices.Items.Add(device.Name);
                        }
                        // Always select first device if none is selected
                        if (audioCapDevices.SelectedIndex == -1 && audioCapDevices.Items.Count > 0)
                        {
                            audioCapDevices.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        audioCapDevices.Items.Add("No audio devices found");
                        audioCapDevices.IsEnabled = false;
                    }
                }
                else
                {
                    // Webcam recorder might not be initialized yet
                    audioCapDevices.Items.Add("Initializing...");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error loading audio devices: {ex.Message}");
                audioCapDevices.Items.Add("Error loading audio devices");
                audioCapDevices.IsEnabled = false;
            }

            // Called before the flag is cleared, so selecting the saved frame rate does not
            // re-save it.
            PopulateFpsCombo();
            settingSource = false; // Make sure this is reset so SelectionChanged events work
            App.LogVideoRecorderEvent("VideoSettingsPage constructor completed - settingSource reset to false");
        }


        /// <summary>
        /// Shared by both device lists, so it reads both and saves both whenever either one
        /// changes. If a list has no selection, the null SelectedItem is passed to
        /// SaveInstallationSetting as it is. InitVideo then restarts capture with the saved
        /// devices.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (settingSource)
            {
                App.LogVideoRecorderEvent($"ComboBox_SelectionChanged - skipping because settingSource=true");
                return;
            }

            // Despite its name, this holds the selected video device.
            object Network = videoCapDevices.SelectedItem;
            object audioDevice = audioCapDevices.SelectedItem;
            
            App.LogVideoRecorderEvent($"ComboBox_SelectionChanged - User selected Video='{Network}', Audio='{audioDevice}'");
            
            App.SaveInstallationSetting("VideoSource", Network);
            App.SaveInstallationSetting("AudioSource", audioDevice);
            
            App.LogVideoRecorderEvent($"ComboBox_SelectionChanged - Settings saved");

            if (VideoPage != null)
                VideoPage.InitVideo();
        }

        private void fpsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (settingSource)
                return;
            if (fpsCombo.SelectedItem == null)
                return;
            // Strips the suffix so only the number is stored, for example "30 fps" becomes "30",
            // which PopulateFpsCombo parses back. The frame rate is only saved; video is not
            // restarted here.
            string fpsText = fpsCombo.SelectedItem.ToString().Replace(" fps", "");
            App.SaveInstallationSetting("VideoFps", fpsText);
            App.LogVideoRecorderEvent("fpsCombo_SelectionChanged - saved VideoFps=" + fpsText);
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The button keeps a checked state, so it is unchecked before Closed is raised.
            btnClose.IsChecked = false;
            if (Closed != null)
                Closed();
        }

        private void btnManyCam_Click(object sender, RoutedEventArgs e)
        {
            // If ManyCam is running, its window is brought forward and the host is told to switch
            // to it. Otherwise a launch is attempted, and a failed launch opens the website
            // instead. A successful launch does not raise SelectManyCam.
            if (AttachWebcamVideoPage.ManyCam.IsManyCamRunning)
            {
                AttachWebcamVideoPage.ManyCam.BringManyCamToTop();
                SelectManyCam();
                return;
            }

            if (!AttachWebcamVideoPage.LaunchManyCam())
            {
                AttachWebcamVideoPage.LaunchManyCamWebSite();
            }
        }

        private void ResolutionChanged(object sender, RoutedEventArgs e)
        {

        }



        /// <summary>
        /// Choosing an audio format here neither saves a setting nor changes the recorder.
        /// </summary>
        private void audioCapabilitiesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Builds one adjustment block under VideoAdjustmentsPanel: a name label, a slider bounded
        /// by the device's Min and Max, min/max labels, a value readout and, when supported, an
        /// Auto checkbox. Moving the slider writes to the camera at once through TrySetValue.
        /// Nothing is built without a live mediaCapture or for an unknown capability name.
        /// </summary>
        private void CreateVideoAdjustmentControl(string capabilityName)
        {
            if (webcam == null || webcam.mediaCapture == null)
                return;

            MediaDeviceControl mediaDeviceControl = GetMediaDeviceControl(capabilityName);
            if (mediaDeviceControl == null)
                return;

            var capabilities = mediaDeviceControl.Capabilities;
            
            // Create a container for the control
            var container = new StackPanel
            {
                Margin = new Thickness(0, 8, 0, 0)
            };
            
            // Add label
            var label = new TextBlock
            {
                Text = capabilityName,
                Margin = new Thickness(0, 0, 0, 4),
                FontSize = 14
            };
            container.Children.Add(label);
            
            // Create slider with more space
            var slider = new Slider
            {
                Minimum = capabilities.Min,
                Maximum = capabilities.Max,
                Value = capabilities.Default,
                Margin = new Thickness(0, 4, 0, 4)
            };
            
            // Set current value if available
            if (mediaDeviceControl.TryGetValue(out double currentValue))
            {
                // The device's current value replaces Default when the device reports one.
                slider.Value = currentValue;
            }
            
            // Add min/max labels
            var minMaxPanel = new Grid();
            var minLabel = new TextBlock 
            { 
                Text = capabilities.Min.ToString(),
                TextAlignment = TextAlignment.Left
            };
            var maxLabel = new TextBlock 
            { 
                Text = capabilities.Max.ToString(),
                TextAlignment = TextAlignment.Right
            };
            minMaxPanel.Children.Add(minLabel);
            minMaxPanel.Children.Add(maxLabel);
            container.Children.Add(slider);
            container.Children.Add(minMaxPanel);
            
            // Add value display
            var valuePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 2, 0, 0)
            };
            var valueLabel = new TextBlock { Text = "Value: " };
            // "F0" rounds to a whole number, so 12.6 is shown as "13".
            var valueText = new TextBlock { Text = slider.Value.ToString("F0") };
            valuePanel.Children.Add(valueLabel);
            valuePanel.Children.Add(valueText);
            container.Children.Add(valuePanel);
            
            // Add Auto checkbox if supported
            if (capabilities.AutoModeSupported)
            {
                var autoCheckBox = new CheckBox
                {
                    Content = "Auto",
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 4, 0, 0)
                };
                
                // IsChecked is set before the Checked and Unchecked handlers are attached, so
                // showing the current auto state does not call TrySetAuto.
                if (mediaDeviceControl.TryGetAuto(out bool autoValue))
                {
                    autoCheckBox.IsChecked = autoValue;
                }
                
                autoCheckBox.Checked += (s, e) =>
                {
                    mediaDeviceControl.TrySetAuto(true);
                };
                
                autoCheckBox.Unchecked += (s, e) =>
                {
                    mediaDeviceControl.TrySetAuto(false);
                };
                
                container.Children.Add(autoCheckBox);
            }
            
            // Handle value changes
            slider.ValueChanged += (s, e) =>
            {
                // The Try result is ignored, so the readout shows the new value even if the device
                // rejects it.
                mediaDeviceControl.TrySetValue(e.NewValue);
                valueText.Text = e.NewValue.ToString("F0");
            };
            
            VideoAdjustmentsPanel.Children.Add(container);
        }

        /// <summary>
        /// Maps a capability name to the matching VideoDeviceController control. Exactly eight
        /// case-sensitive names are recognised; anything else, or a missing recorder, gives null.
        /// </summary>
        private MediaDeviceControl GetMediaDeviceControl(string capabilityName)
        {
            if (webcam == null || webcam.mediaCapture == null)
                return null;

            switch (capabilityName)
            {
                case "BacklightCompensation":
                    return webcam.mediaCapture.VideoDeviceController.BacklightCompensation;
                case "Zoom":
                    return webcam.mediaCapture.VideoDeviceController.Zoom;
                case "WhiteBalance":
                    return webcam.mediaCapture.VideoDeviceController.WhiteBalance;
                case "Pan":
                    return webcam.mediaCapture.VideoDeviceController.Pan;
                case "Hue":
                    return webcam.mediaCapture.VideoDeviceController.Hue;
                case "Exposure":
                    return webcam.mediaCapture.VideoDeviceController.Exposure;
                case "Contrast":
                    return webcam.mediaCapture.VideoDeviceController.Contrast;
                case "Brightness":
                    return webcam.mediaCapture.VideoDeviceController.Brightness;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Saves the formatted text, then calls SetSource(webcam) to rebuild the lists. Because the
        /// saved string now matches the selected entry, that rebuild also writes it into
        /// FormattedVideoEncodingProperties before InitVideo restarts capture. SetSource raises
        /// settingSource before clearing this list, so this handler does not run again. It relies
        /// on webcam having been set by an earlier SetSource(WebcamRecorder).
        /// </summary>
        private void videoEncodingPropertiesList_SelectionChanged(System.Object sender, SelectionChangedEventArgs e)
        {
            if (settingSource)
                return;

            if (videoEncodingPropertiesList.SelectedItem == null)
                return;

            // Save this as our new setting, name only
            string Formatted = videoEncodingPropertiesList.SelectedItem.ToString();
            App.SaveInstallationSetting("VideoEncodingProperties", Formatted);

            // Update existing UI with new settings
            SetSource(webcam);

            // Restart the recording with the new properties
            VideoPage.InitVideo();
        }

        /// <summary>
        /// Variant for WebcamRecorderCV. Device names come from the argument itself rather than
        /// from VideoPage, and audio names come from GetAudioRecorderDeviceNames. The adjustment
        /// area is replaced by a notice, and the frame rate is repopulated. The encoding and
        /// audio-format lists and the webcam field are left untouched. Any exception is only
        /// logged.
        /// </summary>
        internal void SetSource(WebcamRecorderCV webcamRecorder)
        {
            App.LogVideoRecorderEvent("VideoSettingsPage.SetSource(WebcamRecorderCV) - starting");
            try
            {
                settingSource = true;

                // Update video devices
                App.LogVideoRecorderEvent("VideoSettingsPage.SetSource - repopulating video devices");
                videoCapDevices.Items.Clear();
                if (webcamRecorder != null)
                {
                    var videoDevices = webcamRecorder.GetVideoDevices();
                    App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - found {videoDevices?.Count ?? 0} video devices");
                    
                    if (videoDevices != null && videoDevices.Count > 0)
                    {
                        foreach (var device in videoDevices)
                        {
                            videoCapDevices.Items.Add(device.Name);
                        }
                        // Set the combo box selection based on the current source name
                        videoCapDevices.IsEnabled = true;
                        string currentName = webcamRecorder.VideoSourceName;
                        // There is no break, so if several items equal the current name, the last
                        // one stays selected.
                        foreach (var item in videoCapDevices.Items)
                        {
                            if (item.ToString() == currentName)
                            {
                                videoCapDevices.SelectedItem = item;
                            }
                        }
                        App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - enabled video dropdown with {videoDevices.Count} devices");
                    }
                }

                // Update audio devices
                App.LogVideoRecorderEvent("VideoSettingsPage.SetSource - repopulating audio devices");
                audioCapDevices.Items.Clear();
                if (webcamRecorder != null)
                {
                    var audioDeviceNames = webcamRecorder.GetAudioRecorderDeviceNames();
                    App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - found {audioDeviceNames?.Count ?? 0} audio recorder devices");
                    
                    if (audioDeviceNames != null && audioDeviceNames.Count > 0)
                    {
                        foreach (string deviceName in audioDeviceNames)
                        {
                            App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - adding audio device: '{deviceName}'");
                            audioCapDevices.Items.Add(deviceName);
                        }
                        audioCapDevices.IsEnabled = true;

                        // Set the combo box selection based on the current source name
                        string currentAudioName = webcamRecorder.AudioSourceName;
                        App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - looking for audio device '{currentAudioName}'");
                        // Uses the same two-pass exact-then-fuzzy matching as the WebcamRecorder
                        // overload.
                        bool audioDeviceMatched = audioCapDevices.Items.Contains(currentAudioName);
                        if (audioDeviceMatched)
                        {
                            audioCapDevices.SelectedItem = currentAudioName;
                        }
                        foreach (var item in audioCapDevices.Items)
                        {
                            string itemName = item.ToString();
                            if (!audioDeviceMatched && (itemName == currentAudioName || IsAudioDeviceMatch(itemName, currentAudioName)))
                            {
                                audioCapDevices.SelectedItem = item;
                                audioDeviceMatched = true;
                                App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - matched audio device '{itemName}'");
                                break;
                            }
                        }
                        if (!audioDeviceMatched)
                        {
                            App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - no match found for audio device '{currentAudioName}'");
                        }
                        App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource - enabled audio dropdown with {audioDeviceNames.Count} audio recorder devices");
                    }
                }

                // Video adjustments are not available for this camera type
                VideoAdjustmentsPanel.Children.Clear();
                
                // Add informational message
                var infoText = new TextBlock
                {
                    Text = "Video adjustments not available for this camera type",
                    Foreground = System.Windows.Media.Brushes.Gray,
                    FontStyle = FontStyles.Italic,
                    Margin = new Thickness(0, 5, 0, 0)
                };
                VideoAdjustmentsPanel.Children.Add(infoText);

                PopulateFpsCombo();
                settingSource = false;
                App.LogVideoRecorderEvent("VideoSettingsPage.SetSource(WebcamRecorderCV) - completed");
            }
            catch (Exception ex)
            {
                App.LogVideoRecorderEvent($"VideoSettingsPage.SetSource(WebcamRecorderCV) - error: {ex.Message}", true);
            }
        }

        /// <summary>
        /// Checks if an audio device name from dropdown matches a saved audio device name.
        /// Ignores case and common prefixes such as "Microphone" and "Line In".
        /// </summary>
        private bool IsAudioDeviceMatch(string itemName, string savedName)
        {
            // A null or empty name on either side never matches.
            if (string.IsNullOrEmpty(itemName) || string.IsNullOrEmpty(savedName)) return false;
            
            // Lower-casing makes every comparison below case-insensitive.
            string itemLower = itemName.ToLowerInvariant();
            string savedLower = savedName.ToLowerInvariant();
            
            // One contains the other
            if (itemLower.Contains(savedLower) || savedLower.Contains(itemLower))
                return true;
            
            // Strip common prefixes to compare core device names
            string[] prefixes = { "microphone ", "microphone (", "line in ", "line in (" };
            string itemCore = itemLower;
            string savedCore = savedLower;
            
            foreach (string prefix in prefixes)
            {
                // Prefixes are tried in order against the progressively stripped text, and
                // trailing ')' characters are trimmed. For example, "microphone (realtek audio)"
                // matches "microphone " first and becomes "(realtek audio", so the later
                // "microphone (" prefix no longer applies. "line in (realtek audio)" strips to the
                // same core, so the two names match.
                if (itemCore.StartsWith(prefix)) itemCore = itemCore.Substring(prefix.Length).TrimEnd(')');
                if (savedCore.StartsWith(prefix)) savedCore = savedCore.Substring(prefix.Length).TrimEnd(')');
            }
            
            // Compare core names
            if (itemCore == savedCore) return true;
            // A substring test on the stripped cores catches names that differ only in extra text
            // around the shared device name.
            if (itemCore.Contains(savedCore) || savedCore.Contains(itemCore)) return true;
            
            return false;
        }
    }
}
