/*
 * Records webcam video with audio on a WPF page and hands the finished file to a
 * ComposePackagePage as an attachment. Startup runs Page_Loaded, then InitVideo, then
 * LoadVideoDeviceFromSettings, which reads the saved device names from installation settings
 * before the webcamRecorder control is initialized with them. The recording toolbar reports each
 * state change through RecorderBar_ButtonClick, which dispatches to Record, Pause,
 * ResumeRecording, Attach, AttachWithDescription or Cancel. Attach stops the recorder and, on a
 * background thread, either copies a single-pass MP4 or merges separate video and audio files with
 * FFmpeg. It then passes the result to the package page along with a factory that transcribes the
 * audio later. VideoExportFileName is set by Record and read by both attach methods, so Record
 * must run before either of them.
 */
using FFMpegUtils;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using RecorderLibrary;
using SpeechLibrary;
using TelmeTo;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EllaFen;

namespace Calrorio;
public partial class AttachWebcamVideoPage : Page, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the caller's name when no argument is given; Description passes
    /// its own name explicitly.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Backing field for Description, which the XAML can bind to because the constructor sets
    /// DataContext to this page.
    /// </summary>
    private string _description = "";

    public string Description
    {
        get => _description;
        set
        {
            // Raising the event only on a real change keeps bindings from refreshing when the same
            // text is assigned again.
            if (_description != value)
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
    }

    /// <summary>
    /// Default description attached to the recording before the user has had a chance
    /// to type their own: the kind of media (clip, in this case video), how long it was,
    /// and when it was made.
    /// </summary>
    private string BuildDefaultDescription()
    {
        // Reads _lastRecordingSeconds, so Attach must capture the length before calling this.
        // Example: 75 seconds gives "Video recording (1 min 15 sec) " followed by the current time
        // in the culture's short "g" date and time format.
        return $"Video recording ({FormatRecordingLength(_lastRecordingSeconds)}) {DateTime.Now:g}";
    }

    /// <summary>Formats total seconds as hours / minutes / seconds, leaving out any zero units.</summary>
    private static string FormatRecordingLength(int totalSeconds)
    {
        // Negative input is clamped to zero, so the result is "0 sec" rather than negative units.
        if (totalSeconds < 0) totalSeconds = 0;
        // Example: 3725 seconds splits into 3725/3600 = 1 hour, (3725%3600)/60 = 2 minutes and
        // 3725%60 = 5 seconds, which gives "1 hr 2 min 5 sec".
        int hours = totalSeconds / 3600;
        int minutes = (totalSeconds % 3600) / 60;
        int seconds = totalSeconds % 60;

        var parts = new List<string>();
        if (hours > 0) parts.Add($"{hours} hr");
        if (minutes > 0) parts.Add($"{minutes} min");
        // Seconds are always appended, even when zero, so 0 gives "0 sec" and 3600 gives "1 hr 0
        // sec".
        parts.Add($"{seconds} sec");
        return string.Join(" ", parts);
    }

    /// <summary>
    /// Receives the finished attachments and supplies PackageId, which Record uses to build the
    /// temp path for each recording.
    /// </summary>
    ComposePackagePage PackagePage;

    /// <summary>Length (in seconds) of the last recording, captured before the timer was reset.</summary>
    private int _lastRecordingSeconds;

    SpeechLibrary.Listener _speechListener;
    public string AudioCompressorName;
    /// <summary>
    /// Starts at 24 and is overwritten from the "VideoFps" installation setting by
    /// LoadVideoDeviceFromSettings.
    /// </summary>
    public int VideoFps = 24;
    public string VideoCompressorName;
    VideoSettingsPage VideoSettingsPage;
    /// <summary>
    /// Static, so it is shared by every instance of this page; each call to
    /// InitializeManyCamInterface replaces it.
    /// </summary>
    public static ManyCamInterface ManyCam;
    /// <summary>
    /// Since this page is recreated a lot during testing, there is a chance a the recorder was not closed after the page was deleted.
    /// This allows us to force the correct page to close.
    /// </summary>
    public static AttachWebcamVideoPage TheOneVideoPage; // hold on to ONE and only ONE! Attempt to clean up after a footloose page
    /// <summary>
    /// Stays false from Record until the recorder's video file has bytes; RecorderBar_TimerTick
    /// uses it to switch from the "processing" status to the visible timer.
    /// </summary>
    private bool TimerHasBeenReset = false;
    /// <summary>
    /// Counts timer ticks spent waiting for the video file to grow; once it passes 15, the
    /// slow-camera hint is shown.
    /// </summary>
    private int nLoops = 0;

    System.IO.MemoryMappedFiles.MemoryMappedFile _memfile;
    /// <summary>
    /// Set by Pause and cleared by ResumeRecording; it decides whether a "recording" toolbar state
    /// resumes or starts a new recording.
    /// </summary>
    bool _isPaused = false;
    /// <summary>
    /// Full path of the MP4 for the current recording, built from a new GUID in Record. Attach
    /// writes the processed file here, and AttachWithDescription attaches it as it stands.
    /// </summary>
    string VideoExportFileName; 

    // Most recent processed files of the last recording, set by Attach()
    string _processedVideoFile = null;
    /// <summary>
    /// Stays null after a single-pass attach, because that path has no separate audio file.
    /// </summary>
    string _processedAudioFile = null;

    // Guards Attach() against a double-click or a second button signal while an attach
    // is already in flight.
    private bool _isAttaching = false;

    /// <summary>
    /// InitializeComponent must run before the named controls are touched. The settings page gets a
    /// back-reference to this page, and its Closed and SelectManyCam events are wired here. The
    /// toolbar starts disabled and the recorder's start and stop times are set to zero ticks.
    /// </summary>
    public AttachWebcamVideoPage(ComposePackagePage Page)
    {
        PackagePage = Page;
        InitializeComponent();
        DataContext = this;
        _speechListener = new SpeechLibrary.Listener();
        VideoSettingsPage = new VideoSettingsPage(this);
        VideoSettingsPage.Closed += SettingsPage_Closed;
        VideoSettingsPage.SelectManyCam += VideoSettingsPage_SelectManyCam;
        RecorderBar.VisiblityStateChanged(RecordingToolbar.VisiblityStates.DISABLED);
        txtStatus.Text = RecorderBar.txtStatus.Text = "Initializing...";
        txtStatus.Text = RecorderBar.txtState.Text = "Initializing...";
        RecorderBar.StateColor = Colors.Orange;
        ShowOverlayMessage("Select a video source");
        webcamRecorder.TimeStarted = new DateTime(0);
        webcamRecorder.TimeStopped = new DateTime(0);
    }

    public string AudioSourceName
    {
        get; set;
    }
    public string VideoSourceName
    {
        get; set;
    }
    public string VideoEncodingProperties
    {
        get; set;
    }

    /// <summary>
    /// Device setup sequence: load the saved names, create the static interface, and open the
    /// settings panel if no video source is saved. It bails out if the system has no cameras or no
    /// microphones. Otherwise it initializes the recorder and binds it to the settings page. Any
    /// exception is logged, shown in txtError and rethrown to Page_Loaded.
    /// </summary>
    public void InitVideo()
    {
        try
        {
            App.LogVideoRecorderEvent("InitVideo - starting initialization");

            App.LogVideoRecorderEvent("InitVideo - calling LoadVideoDeviceFromSettings");
            LoadVideoDeviceFromSettings();

            App.LogVideoRecorderEvent($"InitVideo - loaded settings: VideoSource='{VideoSourceName}', AudioSource='{AudioSourceName}'");

            App.LogVideoRecorderEvent("InitVideo - calling InitializeManyCamInterface");
            InitializeManyCamInterface();
            App.LogVideoRecorderEvent("InitVideo - InitializeManyCamInterface completed");

            // With no saved source, the recorder is disposed and the settings panel is opened so
            // the user can pick a device; recording cannot start from this path.
            if (String.IsNullOrEmpty(VideoSourceName))
            {
                App.LogVideoRecorderEvent("InitVideo - VideoSourceName is empty, showing settings");
                ShowOverlayMessage("Select a video source");
                ResetVideo();
                // Passing null for sender and args works because btnSettings_Click uses neither.
                btnSettings_Click(null, null);
                return;
            }

            var videoDevices = RecorderLibrary.Camera.GetVideoDevices();
            if (videoDevices is null || videoDevices.Count == 0)
            {
                App.LogVideoRecorderEvent("InitVideo - no video devices found on system", isError: true);
                MessageWindow.ShowMessageWindow("No video devices found. Please connect a camera and try again.","Video");
                return;
            }

            var audioDevices = RecorderLibrary.Camera.GetAudioDevices();
            if (audioDevices is null || audioDevices.Count == 0)
            {
                App.LogVideoRecorderEvent("InitVideo - no audio devices found on system", isError: true);
                MessageWindow.ShowMessageWindow("No audio devices found. Please connect a microphone and try again.", "Audio");
                return;
            }

            App.LogVideoRecorderEvent($"InitVideo - calling ShowOverlayMessage with: {VideoSourceName}");
            ShowOverlayMessage(VideoSourceName);
            App.LogVideoRecorderEvent($"InitVideo - showing overlay for video source: {VideoSourceName}");

            App.LogVideoRecorderEvent("InitVideo - checking webcam status setting");
            // The "webcamstatus" value is saved by webcamRecorder_StatusChange. Any stored status
            // other than "failure" turns on the static override flag; after a recorded failure,
            // the flag is left as it was.
            if (App.GetInstallationSetting("webcamstatus") != "failure")
            {
                WebcamRecorder.OverrideVCRedistWarning = true;
            }

            App.LogVideoRecorderEvent($"InitVideo - about to call webcamRecorder.Init with Video='{VideoSourceName}', Audio='{AudioSourceName}', FPS={VideoFps}");
            if (webcamRecorder == null)
            {
                App.LogVideoRecorderEvent("InitVideo - webcamRecorder is NULL!", isError: true);
            }

            // The FFmpeg path is assigned before Init so the recorder has it from the start.
            webcamRecorder.FFMpegPath = FFMPEGUtilsWrapper.FFMpegPath;
            webcamRecorder.Init(VideoSourceName, VideoEncodingProperties, AudioSourceName, VideoFps);
            App.LogVideoRecorderEvent("InitVideo - webcamRecorder.Init completed");

            App.LogVideoRecorderEvent("InitVideo - calling VideoSettingsPage.SetSource");
            if (VideoSettingsPage == null)
            {
                App.LogVideoRecorderEvent("InitVideo - VideoSettingsPage is NULL!", isError: true);
            }
            VideoSettingsPage.SetSource(webcamRecorder);
            App.LogVideoRecorderEvent("InitVideo - VideoSettingsPage.SetSource completed");

            // WebcamRecorder.Error is static; an empty value after Init is taken to mean the
            // camera is usable, and only then does the status read "Ready to record".
            txtError.Text = WebcamRecorder.Error;
            App.LogVideoRecorderEvent($"InitVideo - completed successfully. Error status: '{WebcamRecorder.Error}'");
            App.LogVideoRecorderEvent($"InitVideo - txtError.Text is now: '{txtError.Text}'");

            if (string.IsNullOrEmpty(WebcamRecorder.Error))
            {
                txtStatus.Text = "Ready to record";
                App.LogVideoRecorderEvent("InitVideo - Set status to 'Ready to record'");
            }
        }
        catch (Exception ex)
        {
            App.LogVideoRecorderEvent($"InitVideo - failed with exception: {ex.Message}", isError: true);
            App.LogVideoRecorderEvent($"InitVideo - stack trace: {ex.StackTrace}", isError: true);
            txtError.Text = "Init failed: " + ex.Message;
            // Rethrows after logging; Page_Loaded catches it, so txtError keeps the message shown
            // to the user.
            throw;
        }
    }

    public void VideoLogEntry(string strEntry)
    {
        VideoLog.Items.Insert(0, strEntry); //So that the last one will be in the visible part of the ListBox
    }

    /// <summary>
    /// Runs a two-stage animation. The font grows from 1 to 60 over 3 seconds, then da_Completed
    /// shrinks it from 60 to 0 over 1 second, and finally Da2_Completed clears and hides the text.
    /// The toolbar is also switched to its NEW_MESSAGE state.
    /// </summary>
    private void ShowOverlayMessage(string message)
    {
        RecorderBar.VisiblityStateChanged(RecordingToolbar.VisiblityStates.NEW_MESSAGE);
        txtOverlay.Text = message;
        txtOverlay.Visibility = Visibility.Visible;
        txtOverlay.FontSize = 1;
        var duration = new Duration(new TimeSpan(0, 0, 3));

        double toValue = 60;
        DoubleAnimation da = new DoubleAnimation(1, toValue, duration);
        da.Completed += da_Completed;
        txtOverlay.BeginAnimation(TextBlock.FontSizeProperty, da);
    }
    /// <summary>
    /// Second stage, started only when the 3-second grow animation completes.
    /// </summary>
    void da_Completed(object sender, EventArgs e)
    {
        var duration = new Duration(new TimeSpan(0, 0, 1));

        double toValue = 0;
        DoubleAnimation da = new DoubleAnimation(60, toValue, duration);
        da.Completed += Da2_Completed;
        txtOverlay.BeginAnimation(TextBlock.FontSizeProperty, da);
    }
 
    /// <summary>
    /// Last stage: the text is cleared and hidden once the shrink finishes.
    /// </summary>
    private void Da2_Completed(object sender, EventArgs e)
    {
        txtOverlay.Text = "";
        txtOverlay.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Only hides the text; any running font animation continues, and its chain still ends by
    /// clearing the text.
    /// </summary>
    private void HideOverlayMessage()
    {
        txtOverlay.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Shows the settings frame and hides the toolbar buttons before checking devices, so the panel
    /// stays open even when a device list is empty. When both kinds of device exist, the recorder
    /// is initialized again with the current names and bound to the settings page.
    /// </summary>
    private void btnSettings_Click(object sender, RoutedEventArgs e)
    {
        btnSettings.IsChecked = true;
        SettingsFrame.Navigate(VideoSettingsPage);
        SettingsFrame.Visibility = Visibility.Visible;
        ToolBarButtonsPanel.Visibility = Visibility.Collapsed;

        var videoDevices = RecorderLibrary.Camera.GetVideoDevices();
        if (videoDevices is null || videoDevices.Count == 0)
        {
            MessageWindow.ShowMessageWindow("No video devices found. Please connect a camera and try again.", "Video");
            return;
        }

        var audioDevices = RecorderLibrary.Camera.GetAudioDevices();
        if (audioDevices is null || audioDevices.Count == 0)
        {
            MessageWindow.ShowMessageWindow("No audio devices found. Please connect a microphone and try again.", "Audio");
            return;
        }

        webcamRecorder.Init(VideoSourceName, VideoEncodingProperties, AudioSourceName, VideoFps);
        VideoSettingsPage.SetSource(webcamRecorder);
    }

    /// <summary>
    /// The discard assignment forces the IsManyCamInstalled getter to run now, so whatever it does
    /// happens during initialization.
    /// </summary>
    public static void InitializeManyCamInterface()
    {
        ManyCam = new ManyCamInterface();
        _ = ManyCam.IsManyCamInstalled;
    }
    /// <summary>
    /// Starts the executable by file name alone; any exception, such as the file not being found,
    /// is reported as false.
    /// </summary>
    public static bool LaunchManyCam()
    {
        try
        {
            Process manyCamProcess = new Process();
            manyCamProcess.StartInfo = new ProcessStartInfo("manycam.exe");
            manyCamProcess.Start();
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }
    /// <summary>
    /// Exceptions from Process.Start are not caught here and reach the caller.
    /// </summary>
    public static void LaunchManyCamWebSite()
    {
        Process p = new Process();
        p.StartInfo = new ProcessStartInfo("http://download.manycam.com/");
        p.Start();
    }



    private void SelectManyCam()
    {
    }

    /// <summary>
    /// Disposes the recorder, so it must be initialized again before the next use. The static slot
    /// is cleared only when it points at this page, which leaves a registration held by another
    /// instance in place.
    /// </summary>
    public void ResetVideo()
    {
        VideoLogEntry("Reset");
        webcamRecorder.Dispose();
        if (TheOneVideoPage == this)
            TheOneVideoPage = null;
    }

    public string AudioCapabilties
    {
        get
        {
            try
            {
                return String.Empty;
            }
            catch (Exception ex)
            {
                return "Unable to display audio capabilities.n\n" + ex.Message + "\n\n" + ex.ToString();
            }
        }
    }

    public string VideoCapabilties
    {
        get
        {
            try
            {
                return String.Empty.ToLower();
            }
            catch (Exception ex)
            {
                return "Unable to display video capabilities.\n\n" + ex.Message + "\n\n" + ex.ToString();
            }
        }
    }

    /// <summary>
    /// Reads the video source, audio source, encoding properties and FPS from installation
    /// settings. When a device name is empty, it saves the first entry from the settings page's
    /// device list and calls itself again so the remaining steps run with the stored name. On any
    /// exception, the three names are blanked.
    /// </summary>
    void LoadVideoDeviceFromSettings()
    {
        try
        {
            var settings = VideoSettingsPage;

            VideoSourceName = App.GetInstallationSetting("VideoSource", "");
            AudioSourceName = App.GetInstallationSetting("AudioSource", "");
            VideoEncodingProperties = App.GetInstallationSetting("VideoEncodingProperties", "");//VideoEncodingProperties cannot be saved as part of the settings file.  Something about "at offset 0x4F"
            // Example: "30" gives 30, while "" or "abc" fails to parse and falls back to 24.
            VideoFps = int.TryParse(App.GetInstallationSetting("VideoFps", "24"), out int v) ? v : 24;

            // DEBUG: Log the raw settings to see what we're actually getting
            App.LogVideoRecorderEvent($"LoadVideoDeviceFromSettings - RAW settings: VideoSource='{VideoSourceName}', AudioSource='{AudioSourceName}'");

            VideoLogEntry("Loading Video Source: " + VideoSourceName + "...");

            if (txtVideoDeviceName != null) txtVideoDeviceName.Text = VideoSourceName;
            if (txtVideoProperties != null) txtVideoProperties.Text = VideoEncodingProperties;

            // If no saved video device, use the first available one
            if (String.IsNullOrEmpty(VideoSourceName))
            {
                // An empty device list only updates the label; execution continues to the audio
                // steps with an empty video name.
                if (settings is not null && settings.videoCapDevices is not null && settings.videoCapDevices.Items.Count == 0)
                {
                    if (txtVideoDeviceName != null) txtVideoDeviceName.Text = "no video source available";
                }
                else
                {
                    if (settings is not null && settings.videoCapDevices is not null && settings.videoCapDevices.Items.Count > 0)
                    {
                        var firstCameraDevice = settings.videoCapDevices.Items[0];
                        if (firstCameraDevice is not null)
                        {
                            // The second pass reads back the name just saved, so it takes this
                            // branch again only if that stored value comes back empty.
                            App.SaveInstallationSetting("VideoSource", firstCameraDevice);
                            LoadVideoDeviceFromSettings();
                        }
                    }
                    // The else branch returns even when the settings page or its list is null.
                    // When a device was saved, the recursive call has already done the audio
                    // steps, so they do not run twice.
                    return;
                }
            }

            App.LogVideoRecorderEvent($"LoadVideoDeviceFromSettings - Using AudioSourceName from InstallationSetting: '{AudioSourceName}'");

            VideoLogEntry("Loading Audio Source:" + AudioSourceName + "...");
            if (txtAudioDeviceName != null) txtAudioDeviceName.Text = AudioSourceName;

            // If no saved audio device, use the first available one
            if (String.IsNullOrEmpty(AudioSourceName))
            {
                // An empty audio list only updates the label and falls through to the source-name
                // check below.
                if (settings is not null && settings.audioCapDevices is not null && settings.audioCapDevices.Items.Count == 0)
                {
                    if (txtAudioDeviceName != null) txtAudioDeviceName.Text = "no audio source available";
                }
                else if (settings is not null && settings.audioCapDevices is not null && settings.audioCapDevices.Items.Count > 0)
                {
                    var firstAudioDevice = settings.audioCapDevices.Items[0];
                    if (firstAudioDevice is not null)
                    {
                        App.SaveInstallationSetting("AudioSource", firstAudioDevice);
                        LoadVideoDeviceFromSettings();
                    }
                    // Unlike the video branch, a null settings page or list does not return here;
                    // it falls through to the source-name check below.
                    return;
                }
            }

            // A video source whose name equals this literal exactly, case-sensitive, is routed to
            // SelectManyCam.
            if ("manycam" == VideoSourceName)
            {
                SelectManyCam();
            }
        }
        catch (Exception ex)
        {
            // Log error and set empty values
            App.LogVideoRecorderEvent($"LoadVideoDeviceFromSettings failed: {ex.Message}", isError: true);
            // With the names blanked, InitVideo takes its empty-source path and opens the settings
            // panel; VideoFps keeps whatever value it already had.
            VideoSourceName = "";
            AudioSourceName = "";
            VideoEncodingProperties = "";
        }
    }

    #region events

    /// <summary>
    /// Mirrors the toolbar timer onto the page. Until the recorder's file has bytes, the timer is
    /// hidden, the status shows progress and every tick logs the file size. The first tick that
    /// sees a non-empty file resets the toolbar's seconds to 0, so the count runs from when data
    /// actually arrived. After that, ticks only copy the timer text. Exceptions are logged and a
    /// beep is played.
    /// </summary>
    private void RecorderBar_TimerTick()
    {
        try
        {
            txtTimer.Text = RecorderBar.txtTimer.Text;
            if (TimerHasBeenReset)
            {
                txtTimer.Visibility = Visibility.Visible;
                return;
            }
            // Post-increment compares the old value, so ticks 1 through 16 see 0 to 15 and the
            // hint first appears on the 17th waiting tick.
            if (nLoops++ > 15)
            {
                txtStatus.Text = "...taking a long time.   if the camera doesn't initialize, try another USB port";
            }
            else if (!txtStatus.Text.StartsWith("initializing"))
            {
                txtStatus.Text = "processing";
            }

            txtTimer.Visibility = Visibility.Hidden;
            string strFileSize = (txtTimer.Text + " (" + GetBufferFileSize().ToString() + ")");

            VideoLogEntry(strFileSize);
            // new double() is 0.0, so this fires once the file holds at least one byte.
            if (GetBufferFileSize() > new double())
            {
                RecorderBar.Seconds = 0;
                TimerHasBeenReset = true;
            }
        }
        catch (Exception ex)
        {
            App.LogEvent("Beep-Error in RecorderBar_TimerTick:" + ex.Message);
            App.Beep();
        }
    }

    /// <summary>
    /// Returns the file length in bytes as a double, or 0 while the file does not exist yet; a null
    /// or invalid VideoFilePath makes FileInfo throw, which the tick handler catches.
    /// </summary>
    double GetBufferFileSize()
    {
        var fileInfo = new FileInfo(webcamRecorder.VideoFilePath);
        if (fileInfo.Exists)
        {
            return fileInfo.Length;

        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Copies the toolbar's status and instructions onto the page and tints them with the toolbar's
    /// state color, then dispatches on the lowercased state name.
    /// </summary>
    private void RecorderBar_ButtonClick(string strState, string strStatus, string strInstructions)
    {
        txtState.Text = strStatus;
        txtInstructions.Text = strInstructions;
        txtInstructions.Foreground = new SolidColorBrush(RecorderBar.StateColor);
        var color = RecorderBar.StateColor;
        // Integer division of the byte alpha: for example, 255 becomes 85, so the border shows a
        // faint version of the state color.
        color.A /= 3;
        StateBorder.Background = new SolidColorBrush(color);

        // The toolbar buttons show only while the state is "Paused" (case-sensitive here) or the
        // status begins with "new".
        if (strState == "Paused" || strStatus.StartsWith("new"))
            ToolBarButtonsPanel.Visibility = Visibility.Visible;

        else ToolBarButtonsPanel.Visibility = Visibility.Collapsed;

        switch (strState.ToLower())
        {
            case "recording":
                // Decides between continuing a paused recording and starting a fresh one with a
                // new file name.
                if (_isPaused)
                {
                    ResumeRecording();
                }
                else
                {
                    Record();
                }
                break;

            case "paused":
                Pause();
                break;

            case "attaching":
                // When the description panel is visible, the existing VideoExportFileName is
                // attached as it stands, with no stop or processing; otherwise Attach stops the
                // recorder and processes the recording.
                if (DescriptionPanel.Visibility == Visibility.Visible)
                {
                    AttachWithDescription();
                }
                else
                {
                    Attach();
                }
                break;

            case "canceling":
                Cancel();
                break;

            case "playing":
                break;

            // Any state not handled above just beeps.
            default:
                App.PlaySound("Beep");
                break;
        }
    }

    /// <summary>
    /// Refuses to start until the recorder reports IsReady, and resets the timer so the toolbar
    /// does not count a recording that never began. When ready, it hides the settings panel, picks
    /// a new GUID-named MP4 under the package's temp path, applies the saved FPS and starts the
    /// recorder.
    /// </summary>
    private void Record()
    {
        if (!webcamRecorder.IsReady)
        {
            App.LogVideoRecorderEvent("Record ignored — camera not ready yet (IsReady == false)", isError: true);
            RecorderBar.ResetTimer();
            ShowOverlayMessage("Camera is still starting up — press Record again in a moment");
            txtStatus.Text = "Camera is still loading...";
            App.PlaySound("Beep");
            VideoLogEntry("Record ignored — camera not ready");
            return;
        }

        try
        {
            SettingsPage_Closed();
            var newGuid = App.GetNewGUID();
            // The GUID is appended directly to the returned folder path, so that path supplies any
            // trailing separator; each recording gets a distinct file.
            VideoExportFileName = $"{App.GetPackageTempPath(PackagePage.PackageId, newGuid)}{newGuid}.mp4";
            webcamRecorder.FilePath = VideoExportFileName;
            // FPS is read again on every recording; an unparsable setting leaves the recorder's
            // current Fps unchanged.
            if (int.TryParse(App.GetInstallationSetting("VideoFps", "24"), out int fps2)) webcamRecorder.Fps = fps2;

            webcamRecorder.Record();
            HideOverlayMessage();
            App.PlaySound("Record");

            VideoLogEntry("Record");
            // The "initializing..." status and the cleared flag make RecorderBar_TimerTick hide
            // the timer until the new file starts growing.
            txtStatus.Text = "initializing...";
            TimerHasBeenReset = false;
        }
        catch (Exception ex)
        {
            App.LogException(ex, "AttachWebcamVideoPage:Record()");
            MessageWindow.ShowMessageWindow(ex.Message, "an error occurred... check the logs");
        }
    }

    /// <summary>
    /// Only sets the flag, stops the toolbar timer and plays a sound; webcamRecorder is not called
    /// here.
    /// </summary>
    private void Pause()
    {
        _isPaused = true;
        RecorderBar.StopTimer();
        App.PlaySound("Pause");
        VideoLogEntry("Pause");
    }

    void ResumeRecording()
    {
        _isPaused = false;
        RecorderBar.StartTimer();
        App.PlaySound("Record");
        VideoLogEntry("Resume");
    }

    /// <summary>
    /// Builds thumbnails next to the export file. The frame at 3 is copied to "_thumbnail.jpg", or
    /// the avatar is copied instead when no frame was produced. Multiple thumbnails are then
    /// generated, and the avatar is copied to Thumbnails\Avatar.jpg beside the video.
    /// </summary>
    private static void GenerateThumbnails(string videoFile, string exportFileName, string ffmpegPath, string avatarFile)
    {
        var generatedThumbnailPath = exportFileName + "_generatedthumbnail.jpg";
        ThumbnailGenerator thumbnailGenerator = new(videoFile, generatedThumbnailPath, 3)
        {
            FFMpegEXEPath = ffmpegPath
        };
        thumbnailGenerator.GenerateThumbnail();

        // Copy the 3-second frame (fallback to avatar if it failed)
        string thumbnailFile = exportFileName + "_thumbnail.jpg";
        if (File.Exists(generatedThumbnailPath))
            File.Copy(generatedThumbnailPath, thumbnailFile, overwrite: true);
        else if (File.Exists(avatarFile))
            File.Copy(avatarFile, thumbnailFile, overwrite: true);

        thumbnailGenerator.GenerateMultipleThumbnails();

        // Place avatar alongside the video so the me tile can find it via the same path as contact tiles
        if (File.Exists(avatarFile))
        {
            // The null-forgiving operator assumes the export path has a parent directory.
            var thumbnailsDir = Path.Combine(new FileInfo(exportFileName).DirectoryName!, "Thumbnails");
            if (!Directory.Exists(thumbnailsDir))
                Directory.CreateDirectory(thumbnailsDir);
            File.Copy(avatarFile, Path.Combine(thumbnailsDir, "Avatar.jpg"), overwrite: true);
        }
    }

    /// <summary>
    /// Writes a video-only MP4 from the recorded video, copying the stream when it is
    /// already H.264 and re-encoding it otherwise.
    /// </summary>
    private static void TranscodeVideoOnly(string videoFile, string outputPath, string ffmpegPath, bool videoIsH264)
    {
        // An H.264 source is stream-copied unchanged; anything else is re-encoded with libx264
        // into the yuv420p pixel format.
        string videoArgs = videoIsH264
            ? "-c:v copy"
            : "-c:v libx264 -pix_fmt yuv420p";

        // "-movflags +faststart" places the MP4 index at the front of the file, "-an" drops audio
        // and "-y" overwrites an existing output.
        var psi = new ProcessStartInfo(ffmpegPath)
        {
            Arguments = $"-i \"{videoFile}\" {videoArgs} -movflags +faststart -an -y \"{outputPath}\"",
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardError = true,
        };
        using var proc = Process.Start(psi)!;
        // Draining stderr before waiting keeps FFmpeg from blocking on a full pipe; ReadToEnd
        // returns when FFmpeg closes the stream.
        proc.StandardError.ReadToEnd();
        // Waits at most 600,000 ms (10 minutes); the return value is not used.
        proc.WaitForExit(600_000);
    }

    /// <summary>
    /// async void, so every exception is caught inside; an escaped one would have no caller to
    /// receive it. The flag drops duplicate triggers while a run is in progress. UI-thread work
    /// happens first: the overlay is shown, the length is captured, the timer is reset and the
    /// recorder is stopped. File work then runs on a background thread, and finally the editor is
    /// opened with a transcription factory.
    /// </summary>
    private async void Attach()
    {
        if (_isAttaching)
        {
            return;   // already attaching - ignore the duplicate signal
        }
        _isAttaching = true;

        try
        {
            // Show the processing overlay while the video is processed/converted.
            AttachProcessingOverlay.Visibility = Visibility.Visible;

            // Remember the just-completed recording's length (for the default
            // description) before the timer is reset.
            _lastRecordingSeconds = RecorderBar.Seconds;

            RecorderBar.ResetTimer();
            txtStatus.Text = RecorderBar.txtState.Text = txtState.Text = txtInstructions.Text = "processing...";

            // Stopping must come before reading the recorder's paths and flags below, so they
            // describe the finished recording.
            webcamRecorder.Stop();

            Description = BuildDefaultDescription();

            string exportPath = VideoExportFileName;
            string ffmpegExe = FFMPEGUtilsWrapper.FFMpegPath;
            string avatarFile = App.GetUserProfileStoragePath() + "\\Avatar.jpg";

            // Capture recorder state on the UI thread before moving to a background thread
            var recorder = webcamRecorder;
            bool usingSinglePass = recorder.UsingSinglePassFFmpeg;
            bool videoIsH264 = recorder.RecordedVideoIsH264;

            // A factory rather than a started task: no audio extraction or transcription begins
            // here, only when the package page invokes it.
            Func<Task<string>> transcriptionTaskFactory;
            string descriptionToUse;

            if (usingSinglePass)
            {
                // ---------------------------------------------------------------
                // SINGLE-PASS PATH
                // ---------------------------------------------------------------
                // The output is already an MP4 with the source device's audio.
                _processedVideoFile = recorder.SinglePassOutputPath;
                _processedAudioFile = null;

                // Move the file off the UI thread so the UI stays responsive
                string singlePassSource = _processedVideoFile;
                await Task.Run(() =>
                {
                    // When the recorder already wrote to the export path, no copy is needed.
                    if (singlePassSource != exportPath)
                    {
                        File.Copy(singlePassSource, exportPath, overwrite: true);
                    }
                });

                // Extract a mono 16 kHz WAV from the MP4 for transcription.
                transcriptionTaskFactory = () =>
                    Task.Run(() =>
                    {
                        // A GUID-named WAV in the system temp folder; the finally block deletes it
                        // even if transcription throws, and any error from deleting is ignored.
                        string wavPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
                        try
                        {
                            // "-vn" drops video and "pcm_s16le" writes 16-bit little-endian PCM.
                            var psi = new ProcessStartInfo(ffmpegExe)
                            {
                                Arguments = $"-i \"{exportPath}\" -vn -acodec pcm_s16le -ar 16000 -ac 1 -y \"{wavPath}\"",
                                UseShellExecute = false,
                                CreateNoWindow = true,
                                RedirectStandardError = true,
                            };
                            var proc = Process.Start(psi)!;
                            proc.StandardError.ReadToEnd();
                            // Waits up to 30 seconds for the extraction before transcribing
                            // whatever WAV exists.
                            proc.WaitForExit(30_000);
                            // The transcript string becomes the result of the task the factory
                            // returns.
                            return _speechListener.TranscribeFile(wavPath);

                        }
                        finally
                        {
                            try { if (File.Exists(wavPath)) File.Delete(wavPath); } catch { }
                        }
                    });
                descriptionToUse = BuildDefaultDescription();
            }
            else
            {
                // ---------------------------------------------------------------
                // CLASSIC PATH: mux video + audio with VideoAudioMerge
                // ---------------------------------------------------------------
                _processedVideoFile = recorder.VideoFilePath;
                _processedAudioFile = recorder.AudioFilePath;

                string videoFile = _processedVideoFile;
                string audioFile = _processedAudioFile;
                // The recorder's measured audio/video offset is passed to the merge as
                // AudioOffsetMs.
                double offsetMs = recorder.AudioVideoOffsetMs;

                await Task.Run(() =>
                {
                    // Merges only when the audio file exists and is non-empty; otherwise the
                    // video-only fallback below produces the output.
                    if (!string.IsNullOrEmpty(audioFile) && File.Exists(audioFile)
                        && new FileInfo(audioFile).Length > 0)
                    {
                        new VideoAudioMerge(videoFile, audioFile, exportPath)
                        {
                            FFMpegEXEPath = ffmpegExe,
                            AudioOffsetMs = offsetMs,
                            VideoAlreadyH264 = videoIsH264,
                        }.DoMergeSync();
                    }

                    // Record picks a fresh GUID name, so a missing or empty file here means the
                    // merge was skipped or failed, and a video-only MP4 is written instead.
                    if (!File.Exists(exportPath) || new FileInfo(exportPath).Length == 0)
                    {
                        TranscodeVideoOnly(videoFile, exportPath, ffmpegExe, videoIsH264);
                    }
                });

                // Transcribe the recorded audio file in the background.
                string audioPath = _processedAudioFile;
                transcriptionTaskFactory = () =>
                    Task.Run(() => _speechListener.TranscribeFile(audioPath));

                descriptionToUse = BuildDefaultDescription();
            }

            // Always open the editor page immediately; transcription runs in the background.
            PackagePage.AttachFile(exportPath,
                descriptionToUse,
                bOpenEditor: true,
                strTag: null,
                transcriptionFactory: transcriptionTaskFactory);

            // Returns the package page to its item list while transcription may still be running.
            PackagePage.ShowItemsList();

            VideoLogEntry(usingSinglePass
                ? "Attach (single-pass) - opened editor, transcription running in background"
                : "Attach - opened editor, transcription running in background");
        }
        catch (Exception ex)
        {
            App.LogException(ex, "AttachWebcamVideoPage:Attach()");
            MessageWindow.ShowMessageWindow(ex.Message, "an error occurred... check the logs");
        }
        finally
        {
            // Runs on success and failure alike, so the overlay always closes and a failed attach
            // can be tried again.
            AttachProcessingOverlay.Visibility = Visibility.Collapsed;
            _isAttaching = false;
        }
    }

    /// <summary>
    /// Attaches VideoExportFileName without stopping or processing the recording. A blank or
    /// whitespace-only description falls back to the default text. After a successful attach, the
    /// panel is hidden and Description is cleared; on an exception, both are left as they were.
    /// </summary>
    private void AttachWithDescription()
    {
        try
        {
            string description = Description;
            // Fall back to the default description when none was entered.
            if (string.IsNullOrWhiteSpace(description))
            {
                description = BuildDefaultDescription();
            }

            PackagePage.AttachFile(VideoExportFileName,
                description,
                bOpenEditor: true,
                strTag: null);

            PackagePage.ShowItemsList();
            DescriptionPanel.Visibility = Visibility.Collapsed;
            Description = "";
            VideoLogEntry("AttachWithDescription");
        }
        catch (Exception ex)
        {
            App.LogException(ex, "AttachWebcamVideoPage:AttachWithDescription()");
            MessageWindow.ShowMessageWindow(ex.Message, "an error occurred... check the logs");
        }
    }

    /// <summary>
    /// Order matters: the recorder is cancelled before the timer reset and ResetVideo disposes it.
    /// After this, the recorder needs Init again before the next use.
    /// </summary>
    private void Cancel()
    {
        webcamRecorder.Cancel();
        RecorderBar.ResetTimer();
        ResetVideo();
        DescriptionPanel.Visibility = Visibility.Collapsed;
        Description = "";
        PackagePage.ShowItemsList();
        VideoLogEntry("Cancel");
    }

    /// <summary>
    /// When playback ends, the toolbar is moved to its paused state.
    /// </summary>
    private void Player_MediaEnded(object sender, RoutedEventArgs e)
    {
        RecorderBar.Pause();
        VideoLogEntry("Player_MediaEnded");
    }

    /// <summary>
    /// Hides the settings frame and brings back the toolbar buttons; it runs both from the settings
    /// page's Closed event and at the start of Record.
    /// </summary>
    private void SettingsPage_Closed()
    {
        try
        {
            SettingsFrame.Visibility = Visibility.Hidden;
            ToolBarButtonsPanel.Visibility = Visibility.Visible;
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
    }

    private void VideoSettingsPage_SelectManyCam()
    {
        SelectManyCam();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        MessageWindow.ShowMessageWindow("This will be a speaker icon that will only show when recording.  By default it will mute when you record, but if you turn it off, it will save and restore the setting");
    }

    private void videoCapDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }

    /// <summary>
    /// Disposes the recorder when the page unloads; Page_Loaded runs InitVideo again if the page is
    /// shown once more.
    /// </summary>
    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        ResetVideo();
    }

    private void RecorderBar_Loaded(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// The button reads "-" while the log is collapsed and "+" while it is shown; the sender is
    /// assumed to be a Button.
    /// </summary>
    private void ShowLogButton_Click(object sender, RoutedEventArgs e)
    {
        Button? btn = sender as Button;

        if (VideoLog.Visibility == Visibility.Visible)
        {
            btn!.Content = "-";
            VideoLog.Visibility = Visibility.Collapsed;
        }
        else
        {
            btn!.Content = "+";
            VideoLog.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// InitVideo failures are logged and swallowed here, so the page still appears with the error
    /// text that InitVideo put in txtError.
    /// </summary>
    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        App.LogVideoRecorderEvent("AttachWebcamVideoPage.Page_Loaded - calling InitVideo");
        try
        {
            InitVideo();
            App.LogVideoRecorderEvent("AttachWebcamVideoPage.Page_Loaded - InitVideo completed successfully");
        }
        catch (Exception ex)
        {
            App.LogVideoRecorderEvent($"AttachWebcamVideoPage.Page_Loaded - InitVideo failed: {ex.Message}", isError: true);
        }
    }

    private void wfh_LayoutError(object sender, System.Windows.Forms.Integration.LayoutExceptionEventArgs e)
    {
        // With ThrowException set to false, the layout error is dropped instead of raised.
        e.ThrowException = false; //It can reeeeeeally throw a fit
    }

    private void PlayerRecorderBorder_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    private void SizeRecorder()
    {
    }

    private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        SizeRecorder();
    }

    private void wfh_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {

    }

    private void RecorderBorder_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    /// <summary>
    /// Refreshes the capability and encoding text and saves the status under "webcamstatus", which
    /// InitVideo checks on its next run.
    /// </summary>
    private void webcamRecorder_StatusChange(string status)
    {
        txtVideoCapabilties.Text = webcamRecorder.VideoCapabilitiesString;
        txtVideoProperties.Text = webcamRecorder.FormattedVideoEncodingProperties;
        App.SaveInstallationSetting("webcamstatus", status);
    }
    #endregion
}
