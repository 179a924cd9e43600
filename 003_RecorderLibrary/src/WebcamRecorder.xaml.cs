/*
 * Finds a camera by display name among the media frame source groups, and optionally a microphone
 * by name, and uses them to start a MediaCapture session. It then shows a live preview in the WPF
 * Preview element through MediaCaptureWPF.CapturePreview and records MP4 files with low-lag
 * recording. Init leads to GetInitalizationSettings and its two lookups, then InitWithSettings,
 * which cleans up the old session, initializes, lists MJPG formats and capabilities, picks a
 * stream format and starts preview; Record and Stop come after. The instance fields mediaCapture,
 * previewCapture and mediaRecording carry the session between these calls, and the static Error
 * and runtime flags are shared by every instance. Outcomes reach callers only through the
 * StatusChange event, because the public entry points are async void.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Microsoft.Win32;
using EllaFen;

namespace RecorderLibrary
{
    public partial class WebcamRecorder
    {
        #region Public variables

        /// <summary>
        /// The live session; CleanupCameraAsync replaces it on each initialization, and it is
        /// disposed by cleanup, by Dispose or after a failed preview start.
        /// </summary>
        public MediaCapture mediaCapture;
        /// <summary>
        /// Filled by Init; in this file these names are read only by the log line in Record.
        /// </summary>
        public string VideoSourceName;
        public string AudioSourceName;

        /// <summary>
        /// Stays null until InitWithSettings creates it, so VideoCapabilitiesString must be read
        /// only after an initialization has reached that point.
        /// </summary>
        public List<string> VideoCapabilities;

        #endregion

        #region Private fields

        /// <summary>
        /// Wraps mediaCapture as an image source for Preview; it is replaced on every successful
        /// initialization.
        /// </summary>
        private MediaCaptureWPF.CapturePreview previewCapture;
        /// <summary>
        /// Created by Record and needed by Stop and by the record-limit handler, so neither of
        /// those may run before Record.
        /// </summary>
        private LowLagMediaRecording mediaRecording;

        // The initialized mediaCaptureInitializationSettings instance
        private MediaCaptureInitializationSettings _captureInitSettings;

        #endregion

        #region Public fields

        /// <summary>
        /// Static, so it is shared by all instances; the constructor copies it into txtError, which
        /// lets a new control show the last lookup or capture failure.
        /// </summary>
        public static string Error;

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent must come first because the next line and LoadDLLs write to
        /// txtError.
        /// </summary>
        public WebcamRecorder()
        {
            this.InitializeComponent();
            this.txtError.Text = Error;

            LoadDLLs();
        }


        /// <summary>
        /// Loads MediaCaptureWPF.dll and MediaCaptureWPF.Native.dll from the entry assembly's
        /// folder and from its MediaCaptureWPF\x86 and x64 subfolders, looking up a "StartAsync"
        /// export each time.
        /// </summary>
        public static bool DoesMediaCaptureWPFNativeDLLLoad()
        {
            try
            {
                RegistryKey vcredistKeyx64 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\12.0\VC\Runtimes\x64");
                RegistryKey vcredistKeyx86 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\12.0\VC\Runtimes\x86");

                // Paths are resolved next to the host executable's entry assembly, not next to
                // this library.
                string binPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

                string dllPath1 = System.IO.Path.Combine(binPath, "MediaCaptureWPF.dll");
                string dllPath2 = System.IO.Path.Combine(binPath, "MediaCaptureWPF.Native.dll");
                
                bool file1Exists = System.IO.File.Exists(dllPath1);
                bool file2Exists = System.IO.File.Exists(dllPath2);
                
                string path1 = System.IO.Path.Combine(binPath, @"MediaCaptureWPF\x86\MediaCaptureWPF.dll");
                string path2 = System.IO.Path.Combine(binPath, @"MediaCaptureWPF\x64\MediaCaptureWPF.dll");

                bool path1Exists = System.IO.File.Exists(path1);
                bool path2Exists = System.IO.File.Exists(path2);

                string path3 = System.IO.Path.Combine(binPath, @"MediaCaptureWPF\x86\MediaCaptureWPF.Native.dll");
                string path4 = System.IO.Path.Combine(binPath, @"MediaCaptureWPF\x64\MediaCaptureWPF.Native.dll");

                bool path3Exists = System.IO.File.Exists(path3);
                bool path4Exists = System.IO.File.Exists(path4);

                IntPtr ptr1 = NativeMethods.LoadLibrary(dllPath1);
                IntPtr proc1 = NativeMethods.GetProcAddress(ptr1, "StartAsync");

                IntPtr ptr2 = NativeMethods.LoadLibrary(dllPath2);
                IntPtr proc2 = NativeMethods.GetProcAddress(ptr2, "StartAsync");


                IntPtr p = NativeMethods.LoadLibrary(path1);
                IntPtr procPtr = NativeMethods.GetProcAddress(p, "StartAsync");

                NativeMethods.LoadLibrary(path3);
                NativeMethods.GetProcAddress(p, "StartAsync");

                NativeMethods.LoadLibrary(path2);
                NativeMethods.GetProcAddress(p, "StartAsync");

                NativeMethods.LoadLibrary(path4);
                NativeMethods.GetProcAddress(p, "StartAsync");

                // A non-zero handle means that the x86 MediaCaptureWPF.dll under the
                // MediaCaptureWPF subfolder loaded; the other loads do not change the result.
                return p != IntPtr.Zero;
            }
            catch(System.Exception ex)
            {
                // Any exception along the way is turned into false rather than thrown to the
                // caller.
                return false;
            }
        }

        /// <summary>
        /// Loads the x86 MediaCaptureWPF.Native.dll first and then the x86 MediaCaptureWPF.dll,
        /// both from the MediaCaptureWPF\x86 folder next to the entry assembly.
        /// </summary>
        private void LoadDLLs()
        {
            try
            {
                RegistryKey vcredistKeyx64 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\12.0\VC\Runtimes\x64");
                RegistryKey vcredistKeyx86 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\12.0\VC\Runtimes\x86");

                string binPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                string path1 = System.IO.Path.Combine(binPath, @"MediaCaptureWPF\x86\MediaCaptureWPF.dll");

                string path2 = System.IO.Path.Combine(binPath, @"MediaCaptureWPF\x64\MediaCaptureWPF.dll");

                bool path1Exists = System.IO.File.Exists(path1);
                bool path2Exists = System.IO.File.Exists(path2);

                string path3 = System.IO.Path.Combine(binPath, @"MediaCaptureWPF\x86\MediaCaptureWPF.Native.dll");
                string path4 = System.IO.Path.Combine(binPath, @"MediaCaptureWPF\x64\MediaCaptureWPF.Native.dll");

                bool path3Exists = System.IO.File.Exists(path3);
                bool path4Exists = System.IO.File.Exists(path4);

                IntPtr ptr = NativeMethods.LoadLibrary(path3);

                IntPtr proc = NativeMethods.GetProcAddress(ptr, "StartAsync");

                IntPtr p = NativeMethods.LoadLibrary(path1);

                IntPtr procPtr = NativeMethods.GetProcAddress(ptr, "StartAsync");

                var d = AppDomain.CurrentDomain.GetAssemblies();

                var d2 = AppDomain.CurrentDomain.GetAssemblies();

                
            }
            catch (Exception ex)
            {
                // Failures are shown rather than thrown, so the constructor still finishes and the
                // control can display the message.
                this.txtError.Text = ex.Message;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Async void, so callers cannot await it; success or failure arrives later as a "success"
        /// or "failure" StatusChange.
        /// </summary>
        public async void Init(string videoDeviceName, string VideoEncodingProperties, string audioDeviceName)
        {
            VideoSourceName = videoDeviceName;
            AudioSourceName = audioDeviceName;

            // This is the preferred format key. When it is null or empty, SetMediaStreamProperties
            // adopts the first MJPG format and raises "FormattedVideoEncodingPropertiesChanged".
            FormattedVideoEncodingProperties = VideoEncodingProperties;

            // Returns null only when no camera matches videoDeviceName; a missing microphone does
            // not make it null.
            MediaCaptureInitializationSettings settings = await GetInitalizationSettings(videoDeviceName, audioDeviceName);

            if (settings != null)
            {
                await InitWithSettings(settings);
            }
            else
            {
                // When no settings are produced (the named camera was not found), the error
                // set by GetInitalizationSettings is shown and reported as a failure.
                this.txtError.Text = Error;
                this.StatusChanged("failure");
            }

        }

        /// <summary>
        /// Returns a SystemDevices object whose two lists are already filled; the bool from the
        /// populate call is always true and is ignored.
        /// </summary>
        public async Task<SystemDevices> GetSystemDevicesAsync()
        {
            SystemDevices devices = new SystemDevices();
            var result = await devices.PopulateMediaFrameSourceGroups();
            return devices;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// The camera is required but the microphone is optional: an empty or unmatched audio name
        /// leaves AudioDeviceId as an empty string, while the capture mode is still AudioAndVideo.
        /// </summary>
        private async Task<MediaCaptureInitializationSettings> GetInitalizationSettings(string VideoSource, string AudioSource)
        {
            var frameSourceGroup = await LookupVideoSourceGroup(VideoSource);
            if (frameSourceGroup == null)
            {
                // Stored in the static Error so that Init can show it after receiving null.
                Error = "No video recording device found:" + VideoSource;
                return null;
            }

            string VideoSourceId = frameSourceGroup.Id;
            string AudioSourceId = string.Empty;

            if (!String.IsNullOrEmpty(AudioSource))
            {
                var audioDevice = await LookupAudioDevice(AudioSource);
                if (audioDevice != null)
                {
                    AudioSourceId = audioDevice.Id;
                }
            }

            // Each call builds fresh settings and overwrites _captureInitSettings.
            _captureInitSettings = new MediaCaptureInitializationSettings();
            _captureInitSettings.AudioDeviceId = AudioSourceId; ;
            _captureInitSettings.VideoDeviceId = VideoSourceId;
            _captureInitSettings.StreamingCaptureMode = StreamingCaptureMode.AudioAndVideo;
            // Photos, if any are taken, come from the preview stream instead of a separate photo
            // stream.
            _captureInitSettings.PhotoCaptureSource = PhotoCaptureSource.VideoPreview;
            return _captureInitSettings;
        }

        /// <summary>
        /// Utility Function to lookup our device
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private async Task<DeviceInformation> LookupAudioDevice(string name)
        {
            // Matching is exact and case-sensitive, and it runs only over the filtered list from
            // GetAudioDevices, so devices excluded there can never be found by name. It returns
            // the first match, or null.
            SystemDevices systemDevices = new SystemDevices();
            foreach (var info in await systemDevices.GetAudioDevices())
            {
                if (info.Name == name)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Utility Function to lookup our device
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private async Task<MediaFrameSourceGroup> LookupVideoSourceGroup(string name)
        {
            // Returns the first group that has a VideoPreview or VideoRecord source whose device
            // name equals name exactly. Unlike GetVideoSourceGroups, it applies no name-based
            // exclusion.
            MediaFrameSourceGroup match = null;
            var groups = await MediaFrameSourceGroup.FindAllAsync();
            EllaFen.MitarenLogger.LogEvent(string.Format("RecorderLibrary: Found {0} frame sources...", groups.Count));
            // foreach group in list of groups
            foreach (var group in groups)
            {
                EllaFen.MitarenLogger.LogEvent("RecorderLibrary: Group: " + group.DisplayName);
                EllaFen.MitarenLogger.LogEvent(string.Format("RecorderLibrary: Found {0} source infos...", group.SourceInfos.Count));
                // foreach Media Frame Source Info in list of SourceInfos
                foreach (var info in group.SourceInfos)
                {
                    EllaFen.MitarenLogger.LogEvent("RecorderLibrary: MediaFrameSourceInfo :" + info.ToString());
                    // if info is media stream type VideoPreview or VideoRecord
                    if (info.MediaStreamType == MediaStreamType.VideoPreview || info.MediaStreamType == MediaStreamType.VideoRecord)
                    {
                        // Plain string equality, so a difference in case or spacing yields no
                        // match and Init reports failure.
                        if (info.DeviceInformation.Name == name)
                        {
                            match = group;
                            EllaFen.MitarenLogger.LogEvent("RecorderLibrary: Found Device : " + info.DeviceInformation.Name + ":" + info.DeviceInformation.Id);
                        }
                    }
                    // Once a match is found, this break and the one below stop both loops, so a
                    // later group with the same device name is never chosen.
                    if (match != null)
                    {
                        break;
                    }
                }
                if (match != null)
                {
                    break;
                }
            }

            return match;
        }


        /// <summary>
        /// Stops preview, detaches the Preview source and disposes the session; if stopping fails,
        /// a beep and the message are shown and the exception does not escape.
        /// </summary>
        private async Task CleanupCameraAsync()
        {
            if (mediaCapture != null)
            {
                try
                {
                    await mediaCapture.StopPreviewAsync();

                    this.Preview.Source = null;

                    mediaCapture.Dispose();
                    mediaCapture = null;
                }
                catch (Exception ex)
                {
                    this.Beep();
                    this.txtError.Text = ex.Message;
                }
            }
        }

        /// <summary>
        /// Lists devices for a caller to choose from; both list properties remain null until
        /// PopulateMediaFrameSourceGroups has run.
        /// </summary>
        public class SystemDevices
        {
            /// <summary>
            /// Video groups are gathered first and audio second; each step awaits the one before
            /// it.
            /// </summary>
            public async Task<bool> PopulateMediaFrameSourceGroups()
            {
                this.VideoSourceGroups = await GetVideoSourceGroups();
                this.AudioDevices = await GetAudioDevices();
                return true;
            }


            public List<RecordingDevice> VideoSourceGroups { get; private set; }

            public List<DeviceInformation> AudioDevices { get; private set; }

            /// <summary>
            /// Keeps audio capture devices except those whose names IsMetaOculusDevice matches and
            /// those for which Camera.IsErroneousAudioDevice returns true.
            /// </summary>
            public async Task<List<DeviceInformation>> GetAudioDevices()
            {
                DeviceInformationCollection audioDevices = await DeviceInformation.FindAllAsync(DeviceClass.AudioCapture);
                var devices = new List<DeviceInformation>();
                foreach (var device in audioDevices)
                {
                    if (!IsMetaOculusDevice(device.Name) && !Camera.IsErroneousAudioDevice(device.Name))
                    {
                        devices.Add(device);
                    }
                }
                return devices;
            }

            private static bool IsMetaOculusDevice(string deviceName)
            {
                if (string.IsNullOrEmpty(deviceName)) return false;
                // The check is a case-insensitive substring test against three phrases; a null or
                // empty name returns false, so that device is kept.
                var lower = deviceName.ToLowerInvariant();
                // Exclude Meta/Oculus virtual camera and mic devices
                return lower.Contains("meta quest") || lower.Contains("oculus") || lower.Contains("meta virtual");
            }

            /// <summary>
            /// Adds one RecordingDevice per VideoPreview or VideoRecord source, so a group exposing
            /// both kinds appears twice. Exclusion is decided once per group by its display name.
            /// </summary>
            private async Task<List<RecordingDevice>> GetVideoSourceGroups()
            {
                var list = new List<RecordingDevice>();

                var groups = await MediaFrameSourceGroup.FindAllAsync();
                EllaFen.MitarenLogger.LogEvent(string.Format("RecorderLibrary: Found {0} frame sources...", groups.Count));

                foreach (var group in groups)
                {
                    if (IsMetaOculusDevice(group.DisplayName))
                    {
                        EllaFen.MitarenLogger.LogEvent("RecorderLibrary: Skipping Meta/Oculus device: " + group.DisplayName);
                        continue;
                    }
                    EllaFen.MitarenLogger.LogEvent("RecorderLibrary: Group: " + group.DisplayName);
                    EllaFen.MitarenLogger.LogEvent(string.Format("RecorderLibrary: Found {0} source infos...", group.SourceInfos.Count));

                    foreach (var info in group.SourceInfos)
                    {
                        if ((info.MediaStreamType == MediaStreamType.VideoPreview || info.MediaStreamType == MediaStreamType.VideoRecord))
                        {;
                            var device = new RecordingDevice(group, info);
                            list.Add(device);
                        }
                    }
                }

                return list;
            }

            /// <summary>
            /// Pairs a source group with one of its source infos; both are set in the constructor
            /// and are read-only from outside.
            /// </summary>
            public class RecordingDevice
            {
                public MediaFrameSourceGroup MediaFrameSourceGroup { get; private set; }

                public MediaFrameSourceInfo MediaFrameSourceInfo { get; private set; }

                public RecordingDevice(MediaFrameSourceGroup mediaFrameSourceGroup, MediaFrameSourceInfo mediaFrameSourceInfo)
                {
                    this.MediaFrameSourceInfo = mediaFrameSourceInfo;
                    this.MediaFrameSourceGroup = mediaFrameSourceGroup;
                }
            }
        }

        #endregion

        #region Public properties

        public List<string> AudioCapabilities;
        public string AudioCapabilitiesString = string.Empty;

        /// <summary>
        /// When this is false and OverrideVCRedistWarning is also false, both initialization paths
        /// stop before preview and show the runtime message, without raising StatusChange.
        /// </summary>
        public static bool VCRedistLibrariesInstalled;

        /// <summary>
        /// Record and Stop set this to true; after that, every instance skips the runtime check and
        /// clears txtError when it initializes.
        /// </summary>
        public static bool OverrideVCRedistWarning;


        /// <summary>
        /// Appends CRLF after each name; for example, ["Brightness","Zoom"] gives
        /// "Brightness\r\nZoom\r\n", and an empty list gives an empty string.
        /// </summary>
        public string VideoCapabilitiesString
        {
            get
            {
                string retVal = String.Empty;
                foreach (var str in VideoCapabilities)
                {
                    retVal += str + "\r\n";
                }
                return retVal;
            }
        }

        /// <summary>
        /// Holds the MJPG VideoRecord formats of the current device and is rebuilt on each
        /// InitWithSettings.
        /// </summary>
        public List<VideoEncodingProperties> VideoEncodingProperties;




        #endregion

        #region Private fields

        private string _FormattedVideoEncodingProperties;

        #endregion

        #region Private properties
        /// <summary>
        /// Set by SetMediaStreamProperties to the MJPG format whose formatted string equals
        /// FormattedVideoEncodingProperties.
        /// </summary>
        private VideoEncodingProperties _SelectedVideoEncodingProperties;

        /// <summary>
        /// The VideoEncodingProperties selected for use with preview and recording
        /// </summary>
        private VideoEncodingProperties SelectedVideoEncodingProperties
        {
            get { return _SelectedVideoEncodingProperties; }
            set
            {
                _SelectedVideoEncodingProperties = value;
            }
        }

        #endregion


        #region Private methods

        private async Task InitWithSettings(MediaCaptureInitializationSettings settings)
        {
            // Any previous session is released before a new MediaCapture is created, so only one
            // session is held at a time.
            await CleanupCameraAsync();

            this.mediaCapture = new MediaCapture();
            // Here the handlers are attached before InitializeAsync, whereas InitWithSourceGroup
            // attaches them after it.
            this.mediaCapture.Failed += MediaCapture_Failed;

            this.mediaCapture.RecordLimitationExceeded += MediaCapture_RecordLimitationExceeded;

            // The rest runs on the application's dispatcher because it reads and writes UI
            // elements such as txtError and Preview.
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                VideoCapabilities = new List<string>();

                // Both lists are recreated each time, so entries from a previously opened camera
                // do not carry over.
                this.VideoEncodingProperties = new List<VideoEncodingProperties>();

                // Initialize MediaCapture
                await this.mediaCapture.InitializeAsync(settings);
                foreach (var mse in this.mediaCapture.VideoDeviceController.GetAvailableMediaStreamProperties(MediaStreamType.VideoRecord))
                {
                    if (mse is VideoEncodingProperties mseVEP)
                    {
                        // Only the MJPG subtype is kept; SetMediaStreamProperties applies the same
                        // filter, so other subtypes can never be selected.
                        if (mseVEP.Subtype == "MJPG")
                        {
                            this.VideoEncodingProperties.Add(mseVEP);
                        }
                    }
                }

                // Each supported control adds its name in this fixed order; HDR is tested through
                // HdrVideoControl.Supported rather than through a Capabilities object.
                var videoDeviceController = this.mediaCapture.VideoDeviceController;
                if (videoDeviceController.Brightness.Capabilities.Supported)
                {
                    this.AddVideoCapability("Brightness");
                }

                if (videoDeviceController.Contrast.Capabilities.Supported)
                {
                    this.AddVideoCapability("Contrast");
                }

                if (videoDeviceController.Exposure.Capabilities.Supported)
                {
                    this.AddVideoCapability("Exposure");
                }

                if (videoDeviceController.Focus.Capabilities.Supported)
                {
                    this.AddVideoCapability("Focus");
                }

                if (videoDeviceController.Hue.Capabilities.Supported)
                {
                    this.AddVideoCapability("Hue");
                }

                if (videoDeviceController.Pan.Capabilities.Supported)
                {
                    this.AddVideoCapability("Pan");
                }

                if (videoDeviceController.WhiteBalance.Capabilities.Supported)
                {
                    this.AddVideoCapability("WhiteBalance");
                }

                if (videoDeviceController.Zoom.Capabilities.Supported)
                {
                    this.AddVideoCapability("Zoom");
                }

                if (videoDeviceController.BacklightCompensation.Capabilities.Supported)
                {
                    this.AddVideoCapability("BacklightCompensation");
                }

                if (videoDeviceController.HdrVideoControl.Supported)
                {
                    this.AddVideoCapability("Hdr");
                }

                try
                {
                    if (!VCRedistLibrariesInstalled && !OverrideVCRedistWarning)
                    {
                        this.txtError.Text = "The Visual C++ redistributable libraries don't appear to be installed on this system.";
                        // Leaving here raises no StatusChange, and the session stays initialized
                        // without a preview.
                        return;
                    }
                    else if (OverrideVCRedistWarning)
                    {
                        this.txtError.Text = string.Empty;
                    }

                    // SetMediaStreamProperties is async void, so it runs only until its first
                    // await before preview creation continues here.
                    this.SetMediaStreamProperties();

                    // The preview wrapper is created from the initialized session, bound to
                    // Preview, and then started; "success" is raised only after StartAsync
                    // completes.
                    this.previewCapture = new MediaCaptureWPF.CapturePreview(this.mediaCapture);
                    this.Preview.Source = this.previewCapture;

                    await this.previewCapture.StartAsync();
                    this.StatusChanged("success");
                }
                catch (Exception exUnauthorized)
                {
                    // Every exception in the try block lands here and shows the same runtime
                    // message, whatever the cause; the session is disposed but the field keeps its
                    // reference.
                    this.StatusChanged("failure");
                    this.txtError.Text = "The Visual C++ redistributable libraries don't appear to be installed on this system.";
                    this.Beep();
                    this.mediaCapture.Dispose();
                }
            });
        }

        private async void InitWithSourceGroup(MediaFrameSourceGroup frameSourceGroup)
        {
            // This initializes from a frame source group directly; unlike InitWithSettings, it
            // neither selects a stream format nor lists capabilities, and it does not go through
            // the dispatcher.
            await CleanupCameraAsync();

            this.mediaCapture = new MediaCapture();
            var settings = new MediaCaptureInitializationSettings
            {
                SourceGroup = frameSourceGroup
            };
            // The settings name only the source group, so audio and capture mode are left at their
            // defaults.
            await this.mediaCapture.InitializeAsync(settings);

            this.mediaCapture.Failed += MediaCapture_Failed;
            this.mediaCapture.RecordLimitationExceeded += MediaCapture_RecordLimitationExceeded;

            try
            {
                if (!VCRedistLibrariesInstalled && !OverrideVCRedistWarning)
                {
                    this.txtError.Text = "The Visual C++ redistributable libraries don't appear to be installed on this system.";
                    return;
                }
                else if (OverrideVCRedistWarning)
                {
                    this.txtError.Text = string.Empty;
                }

                this.previewCapture = new MediaCaptureWPF.CapturePreview(this.mediaCapture);
                this.Preview.Source = this.previewCapture;

                await this.previewCapture.StartAsync();
                this.StatusChanged("success");
            }
            catch (Exception)
            {
                // On any failure, the same runtime message, beep and disposal are used as in
                // InitWithSettings.
                this.StatusChanged("failure");
                this.txtError.Text = "The Visual C++ redistributable libraries don't appear to be installed on this system.";
                this.Beep();
                this.mediaCapture.Dispose();
            }
        }

        private async void SetMediaStreamProperties()
        {
            try
            {
                // For each MJPG format, the first one becomes the preferred key if none was set.
                // Every format whose key equals the preferred one is then selected, so when
                // several formats produce the same key, the last of them wins.
                foreach (var mse in this.mediaCapture.VideoDeviceController.GetAvailableMediaStreamProperties(MediaStreamType.VideoRecord))
                {
                    if (mse is VideoEncodingProperties p)
                    {
                        if (p.Subtype == "MJPG")
                        {
                            if (string.IsNullOrEmpty(this.FormattedVideoEncodingProperties))
                            {
                                this.FormattedVideoEncodingProperties = FormatVideoEncodingProperties(p);
                                this.StatusChanged("FormattedVideoEncodingPropertiesChanged");
                            }
                            if (this.FormattedVideoEncodingProperties == FormatVideoEncodingProperties(p))
                            {
                                this.SelectedVideoEncodingProperties = p;
                            }
                        }
                    }
                }

                // If no format matched, nothing is applied and the device keeps its current stream
                // formats.
                if (SelectedVideoEncodingProperties != null)
                {
                    // The same format is applied to both the preview and the record streams, so
                    // the recorded resolution matches the preview.
                    await mediaCapture.VideoDeviceController.SetMediaStreamPropertiesAsync(MediaStreamType.VideoPreview, SelectedVideoEncodingProperties);
                    await mediaCapture.VideoDeviceController.SetMediaStreamPropertiesAsync(MediaStreamType.VideoRecord, SelectedVideoEncodingProperties);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and because the method is async void, callers never
                // see them.
                EllaFen.MitarenLogger.LogEvent("RecorderLibrary: WebcamRecorder Beep");
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// This stops preview and disposes the session but does not touch mediaRecording, so Stop
        /// should come first if a recording is running.
        /// </summary>
        public async void Dispose()
        {
            try
            {
                if (this.mediaCapture != null)
                {
                    await this.mediaCapture.StopPreviewAsync();
                    this.mediaCapture.Dispose();
                }

                if (this.previewCapture != null)
                {
                    this.previewCapture = null;
                }
            }
            catch(Exception ex)
            {
                this.Beep();
            }
        }

        private void Beep()
        {
            // This is an audible signal plus a log entry, used by the error paths.
            System.Console.Beep();
            EllaFen.MitarenLogger.LogEvent("RecorderLibrary: WebcamRecorder Beep");
        }
        #endregion

        #region Event Handlers

        // Define the delegate
        public delegate void StatusChangeEventHandler(string status);

        public event StatusChangeEventHandler StatusChange;

        /// <summary>
        /// Raised synchronously on the calling thread; this file sends "success", "failure" and
        /// "FormattedVideoEncodingPropertiesChanged".
        /// </summary>
        private void StatusChanged(string status)
        {
            // Trigger the event
            if (this.StatusChange != null)
            {
                this.StatusChange.Invoke(status);
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// This must be a full path whose directory already exists; Record splits it into folder
        /// and file name.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// The file actually written; with GenerateUniqueName, its name can differ from the one in
        /// FilePath.
        /// </summary>
        private StorageFile file;

        private async void MediaCapture_RecordLimitationExceeded(MediaCapture sender)
        {
            // Stops the active recording when the capture limit is hit; FinishAsync is left to
            // Stop.
            await this.mediaRecording.StopAsync();
            EllaFen.MitarenLogger.LogEvent("RecorderLibrary: Record limitation exceeded.");
        }

        /// <summary>
        /// Needs a successful initialization and a FilePath. An existing file is kept, and the new
        /// file gets a numbered name instead, which is why the name may differ from FilePath.
        /// </summary>
        public async void Record()
        {
            EllaFen.MitarenLogger.LogEvent($"[WebcamRecorder] Record: file={FilePath}, video={VideoSourceName}, audio={AudioSourceName}");
            // Set before recording so that every later initialization skips the runtime check.
            OverrideVCRedistWarning = true;
            string directory = System.IO.Path.GetDirectoryName(FilePath);
            string filename = System.IO.Path.GetFileName(FilePath);
            StorageFolder storageFolder = await StorageFolder.GetFolderFromPathAsync(directory);

            this.file = await storageFolder.CreateFileAsync(filename, CreationCollisionOption.GenerateUniqueName);

            // Prepares an MP4 recording with automatic quality into the created file; it must be
            // prepared before StartAsync can be called.
            this.mediaRecording = await this.mediaCapture.PrepareLowLagRecordToStorageFileAsync(MediaEncodingProfile.CreateMp4(VideoEncodingQuality.Auto), this.file);
            
            await this.mediaRecording.StartAsync();
        }

        public async void Stop()
        {
            EllaFen.MitarenLogger.LogEvent("[WebcamRecorder] Stop");
            OverrideVCRedistWarning = true;
            // StopAsync ends capture and FinishAsync then releases the prepared recording, so this
            // order must be kept; Record must have run first.
            await this.mediaRecording.StopAsync();
            await this.mediaRecording.FinishAsync();
        }


        #endregion

        #region Protected methods
        private void MediaCapture_Failed(MediaCapture sender, MediaCaptureFailedEventArgs e)
        {
            // The Failed event can arrive off the UI thread, so the UI update is marshalled
            // through the control's dispatcher and waits for it to finish.
            this.Dispatcher.Invoke(() =>
            {
                // Kept in the static Error as well, so later instances display it on construction.
                Error = e.Message;
                this.txtError.Text = e.Message;
                this.txtError.Visibility = Visibility.Visible;
            });
        }
        #endregion

        #region Private methods
        private void AddVideoCapability(string capability)
        {
            // VideoCapabilities must already exist; InitWithSettings creates it before any call
            // here.
            VideoCapabilities.Add(capability);
        }

        /// <summary>
        /// Compared by exact string equality with FormatVideoEncodingProperties output, so a value
        /// must match that format character for character.
        /// </summary>
        public string FormattedVideoEncodingProperties
        {
            get { return _FormattedVideoEncodingProperties; }
            set
            {
                _FormattedVideoEncodingProperties = value;
            }
        }

        private static string FormatSpeed(uint nBitsPerSecond)
        {
            // Divides the bit rate by 1024 twice; for example, 4,194,304 gives 4 and 12,000,000
            // gives about 11.44.
            var nBytesPerSecond = (float)nBitsPerSecond / 1024 / 1024;

            // "0k" rounds to a whole number followed by a literal k: 11.44 becomes "11k", and any
            // rate below 524,288 becomes "0k".
            return nBytesPerSecond.ToString("0k");
        }

        public static string FormatVideoEncodingProperties(VideoEncodingProperties p)
        {
            var strSpeed = FormatSpeed(p.Bitrate);

            // The frame rate uses integer division, so 30000/1001 gives 29 and a zero denominator
            // throws. A 1920×1080 format at 30000/1001 and 4,194,304 bps yields "1920 x 1080 29fps
            // 4kbps", and formats that differ only below this rounding share a key.
            return string.Format("{0} x {1} {2}fps {3}bps", p.Width, p.Height, (p.FrameRate.Numerator / p.FrameRate.Denominator), strSpeed);
        }
        #endregion
    }
}
