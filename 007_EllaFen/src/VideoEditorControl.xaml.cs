/*
 * Hosts a media player together with splitter, converter, options, file-info, folder-settings,
 * directory-selector and link panels, and switches between them. Routed commands and tagged
 * buttons all go through Button_Clicked, which passes the tag to RunCommand; commands it does not
 * consume are re-raised through ButtonClicked for the host. Setting SourceFilePath builds a new
 * VideoEditorViewModel and pushes both the path and that model into each child, so all panels
 * share one model. Player ticks reach the splitter while it is visible, and a finished split
 * either reloads the player or returns to the file selector.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Unosquare.FFME.Common;
using System.Diagnostics;

using FFMpegUtils;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for VideoEditorControl.xaml
    /// </summary>
    public partial class VideoEditorControl : UserControl, INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// Read straight from the converter child on each access, so it reflects whatever the
        /// converter last produced.
        /// </summary>
        public string ConvertedFilePath { get
            {
                return VideoConverter.ConvertedFilePath;
            }
        }
        public string SourceFilePath
        {
            get
            {
                // Null until a model has been assigned or the DataContext holds a
                // VideoEditorViewModel.
                if (ViewModel == null)
                {
                    return null;
                }
                return ViewModel.FilePath;
            }
            set
            {
                // The ViewModel setter hands the new model to every child and sets DataContext
                // before the path itself is distributed below; the model's constructor also
                // creates a Thumbnails folder beside the file.
                ViewModel = new VideoEditorViewModel(value);
                // The selector only receives the value here when it names a folder; a plain file
                // path skips this.
                if (Directory.Exists(value))
                {
                    this.DirectoryAndFileSelector.FilePath = value;
                }
                VideoConverter.SourceFilePath = value;
                VideoSplitter.SourceFilePath = value;
                this.VideoPlayer.SourceFilePath = value;
                OnPropertyChanged("SourceFilePath");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private Modes _Mode;
        /// <summary>
        /// HideAll runs first, which collapses every panel and stops and hides the player, so only
        /// the chosen mode's view ends up shown. SplitMode calls ShowPlayer, which makes the player
        /// visible and starts playback rather than opening the splitter panel.
        /// </summary>
        public Modes Mode
        {
            get
            {
                return _Mode;
            }
            set
            {
                _Mode = value;
                HideAll();
                switch (value)
                {
                    case Modes.SplitMode:
                        ShowPlayer();
                        break;
                    case Modes.ConvertMode:
                        ShowConverter();
                        break;
                    case Modes.OptionsMode:
                        ShowOptions();
                        break;

                }
            }
        }
        public VideoEditorViewModel ViewModel
        {
            get
            {
                // Lazily adopts a model supplied through DataContext binding and caches it after
                // the first non-null result.
                if (viewModel == null)
                {
                    viewModel = this.DataContext as VideoEditorViewModel;
                }
                return viewModel;
            }
            set
            {
                viewModel = value;
                this.VideoPlayer.ViewModel = value;
                VideoSplitter.ViewModel = value;
                VideoConverter.ViewModel = value;
                this.VideoOptions.ViewModel = value;
                // DataContext is set after every child has the model, so bindings resolve against
                // the same instance the children use.
                this.DataContext = viewModel;
            }
        }
        private VideoEditorViewModel viewModel = null;
        private DispatcherTimer DeleteTimer;
        #endregion
        public VideoEditorControl()
        {
            // Assigned before InitializeComponent so the FFmpeg folder is already set when the
            // XAML children, including the player, are constructed.
            Unosquare.FFME.Library.FFmpegDirectory = FFMPEGUtilsWrapper.FFMpegPath;
            InitializeComponent();
            this.VideoPlayer.Tick += VideoPlayer_Tick;
            this.VideoPlayer.ActiveFileChanged += VideoPlayer_ActiveFileChanged;
            // Starts with every panel collapsed and the player stopped and hidden.
            HideAll();
            var DataContext = this.VideoPlayer.ViewModel;
        }


        /// <summary>
        /// Updates the existing model in place instead of building a new one, so ThumbnailsPath
        /// still points at the folder of the file the model was created for. Null or empty paths
        /// are ignored.
        /// </summary>
        private void VideoPlayer_ActiveFileChanged(string filePath)
        {
            if (ViewModel != null && !string.IsNullOrEmpty(filePath))
            {
                ViewModel.FilePath = filePath;
            }
        }

        /// <summary>
        /// Position and play state reach the splitter only while it is on screen, so its sliders
        /// track playback without work when hidden.
        /// </summary>
        private void VideoPlayer_Tick(bool bPlaying, double position, double length)
        {
            if (VideoSplitter.IsVisible)
            {
                VideoSplitter.PlayerPosition = position;
                VideoSplitter.IsMediaPlaying = bPlaying;
            }
        }
        public void HideAllExceptPlayer()
        {
            HideAll(true);
        }
        /// <summary>
        /// Clears the status text and collapses each panel. The final call either leaves the player
        /// visible without starting playback (bExceptPlayer true) or stops and hides it.
        /// ShowSplitter(false) also turns the player's options bar back on.
        /// </summary>
        public void HideAll(bool bExceptPlayer = false)
        {
            // hide everything but the video box
            txtStatusMessage.Text = string.Empty;
            ShowFolderSettings(false);
            ShowSplitter(false);
            ShowConverter(false);
            ShowDirectoryAndFileSelector(false);
            ShowFileInfo(false);
            ShowOptions(false);
            ShowLink(false);
            ShowPlayer(bExceptPlayer, false);
        }
        public void ShowFileInfo(bool bShow = true, bool bPlay = true)
        {
            Visibility visibility = Visibility.Collapsed;
            if (bShow)
            {
                // The file-info panel gets the current path each time it is shown, so it reflects
                // the latest SourceFilePath.
                this.FileInfoControl.FilePath = this.SourceFilePath;
                visibility = Visibility.Visible;
            }
            this.FileInfoControl.Visibility = visibility;
        }
        public void ShowPlayer(bool bShow = true, bool bPlay = true)
        {
            if (bShow)
            {
                this.VideoPlayer.Visibility = Visibility.Visible;
                if (bPlay)
                {
                    this.VideoPlayer.Play();
                }
            }
            else
            {
                this.VideoPlayer.Stop();
                // Hidden keeps the player's layout space, unlike the other panels, which are
                // Collapsed.
                this.VideoPlayer.Visibility = Visibility.Hidden;
            }

        }
        private void ShowLink(bool bShow = true)
        {
            Visibility visibility = Visibility.Collapsed;
            if (bShow)
            {
                visibility = Visibility.Visible;
            }
            LinkPanel.Visibility = visibility;
        }

        public void ShowSplitter(bool bShow = true)
        {
            Visibility visibility = Visibility.Collapsed;
            // The player's options bar is shown exactly when the splitter is not.
            this.VideoPlayer.ShowOptionsBar(!bShow);
            if (bShow)
            {
                // Pausing before copying length and position means the splitter starts from the
                // frame currently on screen.
                this.VideoPlayer.Pause();
                VideoSplitter.VideoLength = VideoPlayer.VideoLength;
                VideoSplitter.PlayerPosition = VideoPlayer.PlayerPosition;
                visibility = Visibility.Visible;
            }
            VideoSplitter.Visibility = visibility;
        }
        public void ShowConverter(bool bShow = true)
        {
            Visibility visibility = Visibility.Collapsed;
            if (bShow)
            {
                visibility = Visibility.Visible;
                this.VideoPlayer.Pause();
            }
            this.VideoConverter.Visibility = visibility;
        }
        public void ShowOptions(bool bShow = true)
        {
            Visibility visibility = Visibility.Collapsed;
            if (bShow)
            {
                visibility = Visibility.Visible;
                this.VideoPlayer.Pause();
            }
            this.VideoOptions.Visibility = visibility;
        }
        public void Stop()
        {
            this.StatusMessage("");
            this.VideoPlayer.Stop();
        }
        #region show controls

        public void ShowFolderSettings(bool bShow = true)
        {
            Visibility visibility = Visibility.Collapsed;
            if (bShow)
            {
                visibility = Visibility.Visible;
            }
            this.FolderSettings.Visibility = visibility;
        }

        public void ShowDirectoryAndFileSelector(bool bShow = true)
        {
            Visibility visibility = Visibility.Collapsed;
            if (bShow)
            {
                visibility = Visibility.Visible;
            }
            // The selector's folder is refreshed from SourceFilePath even when the panel is being
            // hidden.
            if (!string.IsNullOrEmpty(SourceFilePath))
            {
                FileInfo fileInfo = new System.IO.FileInfo(SourceFilePath);
                this.DirectoryAndFileSelector.Directory = fileInfo.DirectoryName;
            }
            this.DirectoryAndFileSelector.Visibility = visibility;
        }

        #endregion
        #region shortcuts and commands

        /// <summary>
        /// Every routed command handler forwards to Button_Clicked with its own sender, and each
        /// CanExecute handler always allows execution.
        /// </summary>
        private void Close_Executed(object sender, RoutedEventArgs e)
        {
            Button_Clicked(sender, e);
        }

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void Split_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void Convert_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void Convert_Executed(object sender, RoutedEventArgs e)
        {
            Button_Clicked(sender, e);
        }

        private void Split_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Button_Clicked(sender, e);
        }
        private void Open_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Button_Clicked(sender, e);
        }
        private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Button_Clicked(sender, e);
        }
        #endregion

        #region show dialogs
        void ShowOpenDialog()
        {
        }
        #endregion
        #region button handlers
        /// <summary>
        /// Returns true when the command is fully handled here and must not reach the host; false
        /// lets Button_Clicked raise ButtonClicked. For example, "info" hides all panels, shows
        /// file info and returns true, so the host never sees it, while "close" stops the player
        /// and returns false, so the host is told. Unknown tags show a message box and still return
        /// false.
        /// </summary>
        private bool RunCommand(string strCommand)
        {
            MitarenLogger.LogCommand("VideoEditorControl.RunCommand(" + strCommand + ")");

            switch (strCommand)
            {
                case "convert":
                    ShowConverter();
                    return false;
                case "playsplitter":
                    this.VideoPlayer.Play();
                    return false;
                case "pausesplitter":
                    this.VideoPlayer.Pause();
                    return false;
                case "edit":
                case "split":
                case "splitter":
                    HideAllExceptPlayer();
                    return false;
                case "cut":
                    // after we finish a split or conversion, we don't cut to the file,
                    // we just stop the player
                    this.VideoPlayer.Stop();
                    // Breaks out to the shared return false, so the host still receives "cut".
                    break;
                case "hideallexceptplayer":
                    HideAllExceptPlayer();
                    return false;
                case "browse":
                case "directoryandfileselector":
                    HideAll();
                    ShowDirectoryAndFileSelector();
                    return true;
                case "foldersettings":
                    HideAll();
                    ShowFolderSettings();
                    return false;
                case "info":
                    HideAll();
                    ShowFileInfo();
                    return true;
                case "converter":
                    HideAll();
                    ShowConverter();
                    return true;
                case "playconverted":
                    {
                        bool b = File.Exists(this.VideoConverter.ConvertedFilePath);
                        // Assigning SourceFilePath builds a fresh model and loads the converted
                        // file into the player before playback starts.
                        this.SourceFilePath = this.VideoConverter.ConvertedFilePath;
                        HideAllExceptPlayer();
                        this.VideoPlayer.Play();
                        return false;
                    }
                case "attach":
                    HideAllExceptPlayer();
                    return false;
                case "backtoplayer":
                    HideAllExceptPlayer();
                    return true;
                case "done":
                case "close":
                case "cancel":
                    this.VideoPlayer.Stop();
                    return false;
                case "play":
                    HideAllExceptPlayer();
                    this.VideoPlayer.Play();
                    return false;
                case "thumbnaileditor":
                    HideAll();
                    ShowOptions();
                    return false;
                case "delete":
                    break;
                default:
                    MessageBox.Show(strCommand);
                    break;
            }
            return false;
        }
        /// <summary>
        /// OriginalSource is preferred over sender when present. A Hyperlink is wrapped in a
        /// temporary Button carrying its Tag and sent to ButtonClicked with null args, skipping
        /// RunCommand entirely. A Button with a tag goes through RunCommand and is forwarded unless
        /// that returns true.
        /// </summary>
        private void Button_Clicked(object sender, RoutedEventArgs e)
        {
            Button button;
            if (e != null && e.OriginalSource != null)
            {
                button = e.OriginalSource as Button;
            }
            else
            {
                button = sender as Button;
            }
            if (button == null)
            {
                var h = e.OriginalSource as Hyperlink;
                if (h != null && h.Tag != null && ButtonClicked != null)
                {
                    Button b = new Button();
                    b.Tag = h.Tag;
                    this.ButtonClicked(b, null);
                }
                return;
            }
            if (button != null)
            {
                if (button.Tag != null)
                {
                    string strCommand = button.Tag.ToString();
                    if (RunCommand(strCommand))
                    {
                        return;
                    }
                }
                else
                {
                    // this happens for the thumbnail buttons,
                    // they call this control
                    MessageBox.Show("no tag" + sender.ToString());
                }
            }
            if (ButtonClicked != null)
            {
                // The host receives the original sender and args, not the Button resolved above.
                ButtonClicked(sender, e);
            }
        }
        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);
        public event ButtonEventHandler ButtonClicked;
        public enum Modes { SplitMode, ConvertMode, OptionsMode };
        #endregion
        #region DirectoryAndFileSelector
        /// <summary>
        /// Hides everything, then loads the file as the new source. The extension is lowercased
        /// before matching, so "clip.MP4" gives ".mp4" and opens the options panel. Any extension
        /// outside the list, including an empty one, shows a status message and the link panel
        /// instead.
        /// </summary>
        private void DirectoryAndFileSelector_FileListBoxSelected(FileInfo SelectedFileInfo)
        {
            HideAll();
            // Switching the source file also controls the viewmodel and the ability of the player
            // to play it
            this.SourceFilePath = SelectedFileInfo.FullName;

            string strExt = System.IO.Path.GetExtension(SourceFilePath);
            switch (strExt.ToLower())
            {
                case ".mpg":
                case ".mp4":
                case ".mkv":
                case ".mp3":
                case ".avi":
                case ".wmv":
                case ".wav":

                case ".jpg":
                case ".gif":
                case ".png":
                case ".svg":
                case ".bmp":
                case ".mpeg":

                    this.ShowOptions();
                    break;
                default:
                    {
                        // StatusMessage calls HideAll, so it must run before ShowLink or the link
                        // panel would be collapsed again.
                        StatusMessage("mitaren does not open these files: " + strExt);
                        this.txtLink.Text = this.SourceFilePath;
                        this.LinkImage.DataContext = this.SourceFilePath;
                        ShowLink();
                    }
                    break;
            }
        }

        private void StatusMessage(string s)
        {
            // HideAll wipes the status text and collapses the panels before the new message is
            // written, so the message appears on an otherwise cleared view.
            HideAll();
            this.txtStatusMessage.Text = s;
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            // Hands the current source path to Process.Start.
            Process.Start(SourceFilePath);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            StatusMessage("");
            this.LinkPanel.Visibility = Visibility.Hidden;
            // ShowDirectoryAndFileSelector points the selector at the folder of the current source
            // file.
            ShowDirectoryAndFileSelector();
        }

        #endregion

        #region splitter events
        public event SplitEventHandler Split;
        public delegate void SplitEventHandler(string strFilePath, VideoSplitterControl.SplitStatus Status);

        /// <summary>
        /// The host is notified first. OneOfOne reloads the single result in the player. TwoOfTwo
        /// returns to the selector pointed at the result. Any other status stops after the
        /// notification.
        /// </summary>
        private void VideoSplitter_Split(string strFilePath, VideoSplitterControl.SplitStatus status)
        {
            if (Split != null)
            {
                Split(strFilePath, status);
            }
            switch (status)
            {
                case VideoSplitterControl.SplitStatus.OneOfOne:
                    HideAllExceptPlayer();
                    this.SourceFilePath = strFilePath;
                    break;
                case VideoSplitterControl.SplitStatus.TwoOfTwo:
                    HideAll();
                    this.DirectoryAndFileSelector.FilePath = strFilePath;
                    ShowDirectoryAndFileSelector();
                    break;
            }
        }

        private void VideoSplitter_SlidersChanged(double low, double high)
        {
            // Slider bounds go directly to the player as its playback range.
            this.VideoPlayer.SetRange(low, high);
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
        public void Play()
        {
            this.VideoPlayer.Play();
        }

        public void ReloadThumbnails()
        {
            this.VideoOptions.ReloadThumbnails();
        }

        /// <summary>
        /// Only stops playback and clears the status; event subscriptions stay in place.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
