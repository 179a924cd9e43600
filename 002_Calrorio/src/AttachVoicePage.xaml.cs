/*
 * Page that records voice messages through the VoiceRecorder control and attaches them to the
 * owning ComposePackagePage. A press on the recorder bar is routed by its state string to record,
 * resume, play, pause, attach or cancel, and status events from the recorder update the labels and
 * colours. Attach copies thumbnail images next to the recording and starts the export. When the
 * export finishes, the page merges the recording with an avatar image into an mp4 on a background
 * thread and attaches the result with a deferred transcription. Record must run before Attach,
 * because it sets the export path that the later steps build on. The input device index is stored
 * in the app settings and restored when the page loads.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WinForms = System.Windows.Forms;
using System.Windows.Threading;
using System.ComponentModel;


namespace Calrorio
{
    /// <summary>
    /// Interaction logic for AttachVoicePage.xaml
    /// </summary>
    public partial class AttachVoicePage : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when no argument is given, so
        /// property setters can call this with no arguments.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

       
        string _description = "";

        public string Description
        {
            get => _description;
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same text again
                // does not make bindings refresh.
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }
        ComposePackagePage PackagePage;
        int ButtonFrameHeight = 100;
        /// <summary>
        /// Used only in the export handler, to transcribe the recorded mp3 when the attachment asks
        /// for it.
        /// </summary>
        SpeechLibrary.Listener _speechListener;

        public AttachVoicePage(ComposePackagePage Page)
        {
            PackagePage = Page;
            InitializeComponent();
            // Bindings in the page's XAML, such as the one to Description, resolve against the
            // page itself.
            this.DataContext = this;
            _speechListener = new SpeechLibrary.Listener();
            // Device listing and recorder setup wait for Loaded instead of running in the
            // constructor.
            this.Loaded += AttachVoicePage_Loaded;
        }

        private void AttachVoicePage_Loaded(object sender, RoutedEventArgs e)
        {
            SetupVoiceRecorder();
            var devices = VoiceRecorder.GetInputDevices();
            AudioSourcesCombo.DataContext = devices;
            // The assignments chain: the saved index (0 if none is stored) is given to the
            // recorder, and the same value becomes the combo's selection.
            AudioSourcesCombo.SelectedIndex = (VoiceRecorder.DeviceIndex = DeviceIndex);
        }

        /// <summary>
        /// Stored in section "Sound" under the key "DeviceIndex". Writing it saves the setting
        /// straight away.
        /// </summary>
        public int DeviceIndex
        {
            get
            {
                return (App.Settings.GetSettingInt("Sound", "DeviceIndex", 0));
            }
            set
            {
                App.Settings.SaveSetting("Sound", "DeviceIndex", value);
            }
        }
        public void SetupVoiceRecorder()
        {
            try
            {
                App.LogEvent("Begin SetupVoiceRecorder()");
                // Removing the handler before adding it leaves exactly one subscription, even
                // though this method runs on Loaded and again after every device change.
                VoiceRecorder.StatusChanged -= VoiceRecorder_StatusChanged;
                VoiceRecorder.StatusChanged += VoiceRecorder_StatusChanged;

                // Only empty boxes get defaults (target 92, quiet 2, rate 1, gain 100). Values the
                // user typed are kept.
                if (String.IsNullOrEmpty(txtTargetLevel.Text)) { txtTargetLevel.Text = "92"; }
                if (String.IsNullOrEmpty(txtQuietLevel.Text)) { txtQuietLevel.Text = "2"; }
                if (String.IsNullOrEmpty(txtAmplificationRate.Text)) { txtAmplificationRate.Text = "1"; }
                if (String.IsNullOrEmpty(txtAmplificationGain.Text)) { txtAmplificationGain.Text = "100"; }

                App.LogEvent("End SetupVoiceRecorder()");
            }
            catch (Exception Ex)
            {
                // Exceptions are logged and swallowed, so a failed setup leaves the page open
                // rather than crashing it.
                App.LogEvent("Exception in SetupVoiceRecorder: " + Ex.Message);
            }
        }

        private void VoiceRecorder_StatusChanged(string strNewStatus)
        {
            StatusLabel.Content = strNewStatus;
            UserMessageLabel.Text = VoiceRecorder.UserMessage;
            // The comparison is exact and case-sensitive. When the recorder reports its time
            // limit, the recording is attached automatically, as if Attach had been pressed.
            if ("Time limit reached" == strNewStatus)
            {
                Attach();
            }
        }

        private void VoiceRecorder_WaveAnalysisSelectedRangeChanged(int nStartMS, int nEndMS)
        {
            // Shows the selection in milliseconds as "start:end", for example "1500:3200".
            lblSelection.Content = nStartMS.ToString() + ":" + nEndMS.ToString();

            // Equal ends mean an empty selection. For example, 1500:1500 disables Cut, Copy and
            // Crop, while 1500:3200 enables them.
            if (nStartMS == nEndMS)
            {
                EnableCutCopyCropButtons(false);
            }
            else
            {
                EnableCutCopyCropButtons(true);
            }
        }

        private void EnableCutCopyCropButtons(bool bEnabled)
        {
            btnCrop.IsEnabled = btnCut.IsEnabled = btnCopy.IsEnabled = bEnabled;
        }
        private void VoiceRecorder_GraphicsVisiblityStateChanged(RecorderLibrary.AudioRecorder.VisiblityStates state)
        {
            switch (state)
            {
                case RecorderLibrary.AudioRecorder.VisiblityStates.InitialState:
                case RecorderLibrary.AudioRecorder.VisiblityStates.StandardState:
                    this.lblRecording.Content = "New message";

                    this.PlayerBorder.Background = App.GetRadialPlayerBorderBackground(System.Windows.Media.Colors.Lime);
                    break;

                case RecorderLibrary.AudioRecorder.VisiblityStates.PausedState:
                    // The label is checked before it is cleared. A pause that ends playback still
                    // reads "playing...", so the blue border stays instead of turning yellow.
                    if (lblRecording.Content.ToString() != "playing...")
                    {
                        this.PlayerBorder.Background = App.GetRadialPlayerBorderBackground(System.Windows.Media.Colors.Yellow);
                    }
                    this.lblRecording.Content = "";
                    break;

                case RecorderLibrary.AudioRecorder.VisiblityStates.PlayingState:
                    this.lblRecording.Content = "playing...";
                    this.PlayerBorder.Background = App.GetRadialPlayerBorderBackground(System.Windows.Media.Colors.Blue);
                    break;

                case RecorderLibrary.AudioRecorder.VisiblityStates.RecordingState:
                    this.lblRecording.Content = "recording...";

                    this.PlayerBorder.Background = App.GetRadialPlayerBorderBackground(System.Windows.Media.Colors.DarkRed);
                    break;
            }

        }

        #region BUTTON HANDLERS
        void Record()
        {
            App.PlaySound("Record");

            // Empty boxes are refilled here too. The level values are not read by the recorder.
            if (String.IsNullOrEmpty(txtTargetLevel.Text)) { txtTargetLevel.Text = "92"; }
            if (String.IsNullOrEmpty(txtQuietLevel.Text)) { txtQuietLevel.Text = "2"; }
            if (String.IsNullOrEmpty(txtAmplificationRate.Text)) { txtAmplificationRate.Text = "1"; }
            if (String.IsNullOrEmpty(txtAmplificationGain.Text)) { txtAmplificationGain.Text = "100"; }

            string strGuid = App.GetNewGUID();
            // The path is the package's temp folder for a fresh GUID, plus that GUID and ".mp3".
            // The thumbnail and mp4 paths are later derived from it.
            strExportFileName = App.GetPackageTempPath(PackagePage.PackageId, strGuid) + strGuid + ".mp3";
            // Whatever StartRecording returns is shown in the error-code box.
            txtErrorCode.Text = VoiceRecorder.StartRecording(strExportFileName);
        }

        /// <summary>
        /// Set by Record. Attach and VoiceRecorder_ExportFinished both build their file names from
        /// it.
        /// </summary>
        string strExportFileName;

        private void VoiceRecorder_PlaybackDone()
        {
           
        }

        void Pause()
        {
            App.PlaySound("Pause");
            // During playback, Pause only stops playback and returns. The orange "paused" look
            // applies only to a recording in progress.
            if (VoiceRecorder.IsPlaying == true)
            {
                VoiceRecorder.StopPlayback();
                return;
            }

            VoiceRecorder.PauseRecording();
            this.PlayerBorder.Background = App.GetRadialPlayerBorderBackground(System.Windows.Media.Colors.Orange);
            this.lblRecording.Content = "paused";
        }

        void ResumeRecording()
        {
            App.PlaySound("Record");
            VoiceRecorder.ResumeRecording();
            this.PlayerBorder.Background = App.GetRadialPlayerBorderBackground(System.Windows.Media.Colors.DarkRed);
            this.lblRecording.Content = "recording...";
        }


        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("not implemented yet");
        }

        void Play()
        {
            App.PlaySound("Play");
            // Pressing Play while recording sets a flag and stops the recording. Playback then
            // starts in VoiceRecorder_RecordingStopped, once the recorder reports that it has
            // stopped.
            if (VoiceRecorder.IsRecording == true)
            {
                this.PlayWhenRecordingStops = true;
                VoiceRecorder.StopRecording();
                return;
            }

            VoiceRecorder.Play();
            VoiceRecorder.PlaySelection();
        }

        /// <summary>
        /// Set by Play. VoiceRecorder_RecordingStopped reads it and clears it.
        /// </summary>
        bool PlayWhenRecordingStops;
        private void VoiceRecorder_RecordingStopped()
        {
            if (this.PlayWhenRecordingStops == true)
            {
                VoiceRecorder.Play();
            }
            // The flag is cleared on every stop, so a later stop not caused by Play does not start
            // playback.
            PlayWhenRecordingStops = false;
        }

        private void btnCrop_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCut_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnPaste_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        void Attach()
        {
            // Removing the handler before adding it keeps one subscription, whether Attach comes
            // from the button or from the time-limit status.
            VoiceRecorder.ExportFinished -= VoiceRecorder_ExportFinished;
            VoiceRecorder.ExportFinished += VoiceRecorder_ExportFinished;
            if (VoiceRecorder.CurrentState == RecorderLibrary.AudioRecorder.VisiblityStates.RecordingState)
            {
                VoiceRecorder.StopRecording();
            }
            // voicemail.png is copied beside the recording under the name
            // "<recording>_thumbnail.jpg", overwriting any existing file.
            string sourceImagePath = strExportFileName + "_thumbnail.jpg";
            File.Copy(App.GetImagePath("voicemail.png"), sourceImagePath, true);
            FileInfo fiSourceImage = new FileInfo(sourceImagePath);
            // The Thumbnails folder goes in the same directory as the recording. It receives
            // voicemail.png, every file in AudioIcons, and the user's avatar when one exists.
            string thumbnailsDir = Path.Combine(fiSourceImage.DirectoryName, "Thumbnails");

            if (!Directory.Exists(thumbnailsDir))
                Directory.CreateDirectory(thumbnailsDir);

            string imageFile = "voicemail.png";
            string DestFile = Path.Combine(thumbnailsDir, imageFile);
            File.Copy(App.GetImagePath(imageFile), DestFile, true);


            DirectoryInfo dirInfo = new DirectoryInfo(App.GetImagePath("AudioIcons"));

            foreach (FileInfo fiSourceFile in dirInfo.GetFiles())
            {
                imageFile = fiSourceFile.Name;
                DestFile = Path.Combine(thumbnailsDir, imageFile);
                string SourceFile = App.GetImagePath(imageFile);
                File.Copy(fiSourceFile.FullName, DestFile, true);
            }
            string sourceAvatarPath = App.GetUserProfileStoragePath() + "\\Avatar.jpg";
            DestFile = Path.Combine(thumbnailsDir, "Avatar.jpg");
            // The avatar is optional; if it is missing, the copy is skipped.
            if (File.Exists(sourceAvatarPath) == true)
            {
                File.Copy(sourceAvatarPath, DestFile, true);
            }

            // The export runs in the recorder. Its result arrives in VoiceRecorder_ExportFinished.
            VoiceRecorder.StartExport();
        }

        /// <summary>
        /// Merges the exported recording with the user's avatar into an mp4 and attaches it,
        /// falling back to the plain recording when the merge fails.
        /// </summary>
        private async void VoiceRecorder_ExportFinished(bool bSuccess)
        {

            // A failed export attaches nothing.
            if (!bSuccess) { return; }

            try
            {
                string strAvatarFile = App.GetUserProfileStoragePath() + "\\Avatar.jpg";
                if (File.Exists(strAvatarFile) == false)
                {
                    // Falls back to the bundled avatar.png when the user has no stored avatar.
                    strAvatarFile = App.GetImagePath("avatar.png");
                }
                // Only the extension changes, for example "...\abc.mp3" becomes "...\abc.mp4".
                string strMerged = Path.ChangeExtension(strExportFileName, ".mp4");
                var merge = new EllaFen.FFMPEGUtilsWrapper.PhotoAudioMerge(strAvatarFile, strExportFileName, strMerged);
                merge.FFMpegEXEPath = EllaFen.FFMPEGUtilsWrapper.FFMpegPath;
                // The merge runs on a thread-pool thread so the UI stays responsive. Code after
                // the await continues in the handler's captured context.
                var mergeTask = Task.Run(() => merge.MergeFiles());
                bool bIsMerged = await mergeTask;
                string fullSourceAudioPath = strExportFileName;
                // The path is copied into a local first, so a later Record that changes
                // strExportFileName does not change what gets transcribed. Transcription does not
                // start here: AttachFile receives the delegate. Even when the mp4 is attached, it
                // is the mp3 that gets transcribed.
                Func<Task<string>> transcribeAction = () => Task.Run(() => _speechListener.TranscribeFile(fullSourceAudioPath));

                // The "g" format is the current culture's short date plus short time.
                string desc = "Audio recording " + DateTime.Now.ToString("g");
                // The mp4 is used only if the merge reports success and the file actually exists.
                // Otherwise the plain mp3 is attached.
                if (bIsMerged && File.Exists(strMerged))
                {
                    // The mp4's thumbnail is a copy of the same avatar image that was merged into
                    // it.
                    string thumbnail_path = strMerged + "_thumbnail.jpg";
                    File.Copy(strAvatarFile, thumbnail_path, true);
                    PackagePage.AttachFile(strMerged, desc, true, null, transcribeAction, "audio");
                    PackagePage.ShowItemsList();
                    return;
                }
                else
                {
                    PackagePage.AttachFile(strExportFileName, desc, true, null, transcribeAction, "audio");
                    PackagePage.ShowItemsList();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the merge, the copy or the attach falls back to attaching the
                // mp3, with no transcription delegate.
                App.LogException(ex, "AttachVoicePage:VoiceRecorder_ExportFinished()");
                string desc = "Audio recording " + DateTime.Now.ToString("g");
                PackagePage.AttachFile(strExportFileName, desc, true, null, null, "audio");
                PackagePage.ShowItemsList();
            }
        }

        private void Cancel()
        {
            // Cancel hides the description panel and clears Description, which notifies bindings,
            // then returns to the item list. The recorder is not stopped here.
            DescriptionPanel.Visibility = Visibility.Collapsed;
            Description = "";
            PackagePage.ShowItemsList();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            PackagePage.NavigateToAudioSettingsPage();
        }

        private void Host_LayoutError(object sender, WinForms.Integration.LayoutExceptionEventArgs e)
        {
            // Layout exceptions from the WinForms host are marked as handled instead of being
            // rethrown.
            e.ThrowException = false;
        }


        private void RecorderBar_ButtonClick(string strState, string strStatus, string strInstructions)
        {
            // The state is lowercased before matching, so "Recording" and "recording" behave the
            // same. An unknown state only beeps.
            switch (strState.ToLower())
            {
                case "recording":
                    // "recording" resumes a paused recording. Otherwise it starts a new recording
                    // with a new file name.
                    if (VoiceRecorder.IsPaused == true)
                    {
                        ResumeRecording();
                    }
                    else
                    {
                        Record();
                    }
                    break;

                case "playing":
                    Play();
                    break;

                case "paused":
                    Pause();
                    break;

                case "attaching":
                    Attach();
                    break;
                case "canceling":
                    Cancel();
                    break;

                default:
                    App.Beep("RecorderBar_ButtonClick invalid state");
                    break;
            }
        }

        private void AudioSourcesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = AudioSourcesCombo.SelectedIndex;
            // The chosen device is given to the recorder and saved to settings. Setup then runs
            // again to keep one status subscription and refill any empty level boxes.
            DeviceIndex = (VoiceRecorder.DeviceIndex = index);
            SetupVoiceRecorder();
        }

        private void SilenceSuppression_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void SilenceSuppression_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        private void MicBoost_Checked(object sender, RoutedEventArgs e)
        {
            // Checking boost raises the gain to 3400. The other three values match the unboosted
            // defaults.
            txtTargetLevel.Text = "92";
            txtQuietLevel.Text = "2";
            txtAmplificationRate.Text = "1";
            txtAmplificationGain.Text = "3400";
        }

        private void MicBoost_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking restores all four defaults, including a gain of 100.
            txtTargetLevel.Text = "92";
            txtQuietLevel.Text = "2";
            txtAmplificationRate.Text = "1";
            txtAmplificationGain.Text = "100";
        }
    }
}
