/*
 * Hosts the video editor control for one recording, turns its button clicks into attach, delete,
 * play and close actions, and builds preview thumbnails in the background once the page is
 * visible. BeginDeferredThumbnails stores the source video, output folder, ffmpeg path and sidecar
 * path. Either the Loaded handler or BeginDeferredThumbnails itself (if the page is already
 * loaded) then calls StartDeferredThumbnailGeneration. That method runs extraction off the UI
 * thread while a DispatcherTimer keeps reloading thumbnails into the editor. Closing actions hide
 * the editor in the owning items page and close FrameWindow when one is set; split results are
 * kept in FirstFileToAttach and SecondFileToAttach.
 */
using FFMpegUtils;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using EllaFen;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for EditVideoPage.xaml
    /// </summary>
    public partial class EditVideoPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Owning list page, used to attach through its PackagePage, to remove deleted recordings
        /// and to hide the editor; it is null-checked only on the close path.
        /// </summary>
        private PackageItemsPage ItemsPage;
        /// <summary>
        /// Optional host window; when set, every closing action also closes it.
        /// </summary>
        public FadingFrameWindow FrameWindow;
        public VideoEditorViewModel _videoEditorViewModel = null;
        // Deferred thumbnail generation state (set by BeginDeferredThumbnails)
        private string _deferSourceVideo = null;
        private string _deferThumbnailDir = null;
        private string _deferFfmpegPath = null;
        /// <summary>
        /// Destination that thumbnail1.jpg is copied to; null or empty skips the copy.
        /// </summary>
        private string _deferSidecar = null;
        /// <summary>
        /// Non-null only between StartThumbnailPolling and StopThumbnailPolling, so
        /// StopThumbnailPolling may be called more than once.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _thumbPollTimer = null;

        /// <summary>
        /// Pure pass-through to the control; the page keeps no copy of the mode.
        /// </summary>
        public VideoEditorControl.Modes Mode
        {
            get
            {
                return VideoEditor.Mode;
            }
            set
            {
                VideoEditor.Mode = value;
            }
        }
        /// <summary>
        /// The setter pushes the model into the control and the backing field, which is why the
        /// constructor assigns through the property.
        /// </summary>
        public VideoEditorViewModel videoEditorViewModel
        {
            get
            {
                return _videoEditorViewModel;
            }
            set
            {
                VideoEditor.ViewModel = value;
                _videoEditorViewModel = value;
            }
        }
        public string FirstFileToAttach;
        public string SecondFileToAttach;

        public EditVideoPage(PackageItemsPage itemspage, VideoEditorViewModel v, VideoEditorControl.Modes mode = default(VideoEditorControl.Modes))
        {
            InitializeComponent();
            videoEditorViewModel = v;
            ItemsPage = itemspage;
            VideoEditor.DataContext = videoEditorViewModel;
            // Every toolbar click from the editor control is routed to VideoEditor_ButtonClicked.
            VideoEditor.ButtonClicked += new VideoEditorControl.ButtonEventHandler(VideoEditor_ButtonClicked);
            this.Loaded += (s, e) =>
            {
                // The constructor's mode is applied on Loaded, so a Mode set through the property
                // before the page loads is overwritten here.
                VideoEditor.Mode = mode;
                // Kick off deferred thumbnail generation AFTER the UI is visible.
                if (_deferSourceVideo != null)
                {
                    StartDeferredThumbnailGeneration();
                }
            };
        }

        /// <summary>
        /// Called by PackageItemsPage immediately after it creates this editor.
        /// The work is deferred until the UI is rendered so the editor opens fast
        /// even for very large videos.
        /// </summary>
        public void BeginDeferredThumbnails(string sourceVideo, string thumbnailDir, string ffmpegPath, string sidecarThumbnail)
        {
            _deferSourceVideo = sourceVideo;
            _deferThumbnailDir = thumbnailDir;
            _deferFfmpegPath = ffmpegPath;
            _deferSidecar = sidecarThumbnail;
            // If the page is already loaded (edge case) start immediately.
            if (this.IsLoaded)
            {
                StartDeferredThumbnailGeneration();
            }
        }

        private async void StartDeferredThumbnailGeneration()
        {
            // Snapshot deferred state and clear it so we only run once.
            string src = _deferSourceVideo;
            string dir = _deferThumbnailDir;
            string ff = _deferFfmpegPath;
            string sidecar = _deferSidecar;
            // A null source means nothing was deferred or generation already ran.
            if (string.IsNullOrEmpty(src)) return;
            // Clearing only the source is enough, because the check above tests it; a later Loaded
            // event or a second call then returns early.
            _deferSourceVideo = null;

            // Count how many thumbnails already exist on disk (e.g. generated previously).
            int existingThumbs = 0;
            try
            {
                // If the folder can't be read, the empty catch leaves the count at zero and
                // extraction runs.
                if (Directory.Exists(dir))
                    existingThumbs = Directory.GetFiles(dir, "thumbnail*.jpg").Length;
            }
            catch { }

            // Only block the UI when we actually still need to extract frames.
            bool generationAlreadyComplete = existingThumbs >= 2;

            // The overlay and polling start either way; extraction itself is skipped when two or
            // more thumbnail*.jpg files exist, e.g. 3 files skip it and 1 file regenerates.
            ShowProcessingOverlay();
            StartThumbnailPolling();
            try
            {
                if (!generationAlreadyComplete)
                {
                    // Task.Run keeps ffmpeg extraction off the dispatcher; after the await,
                    // execution resumes on the UI thread, so the view model and control updates
                    // below run there.
                    int written = await System.Threading.Tasks.Task.Run(() =>
                        ThumbnailGenerator.GenerateMultipleThumbnails(src, dir, ff));
                }
                // Always try to promote thumbnail1.jpg to the sidecar (covers the
                // case where thumbnails were already on disk from a previous run).
                try
                {
                    string thumb1 = System.IO.Path.Combine(dir, "thumbnail1.jpg");
                    if (!string.IsNullOrEmpty(sidecar) && File.Exists(thumb1))
                    {
                        // Overwrites any existing sidecar; if the copy throws, the inner catch
                        // leaves DefaultThumbnail unchanged.
                        File.Copy(thumb1, sidecar, true);
                        if (videoEditorViewModel != null)
                        {
                            videoEditorViewModel.DefaultThumbnail = sidecar;
                            // Raised so bindings to SelectedThumbnailImage re-read after
                            // DefaultThumbnail changes.
                            videoEditorViewModel.OnPropertyChanged("SelectedThumbnailImage");
                        }
                    }
                }
                catch { }
            }
            catch { /* thumbnails are a convenience, not required */ }
            finally
            {
                // One last scan so any frames not yet picked up by the poll get loaded.
                StopThumbnailPolling();
                // Because this runs in finally, the overlay is hidden and the final reload happens
                // even when extraction throws.
                VideoEditor.ReloadThumbnails();
                HideProcessingOverlay();
            }
        }


        private void StartThumbnailPolling()
        {
            // DispatcherTimer ticks on the UI thread, so ReloadThumbnails can touch the control
            // directly while extraction is still writing frames.
            _thumbPollTimer = new System.Windows.Threading.DispatcherTimer();
            _thumbPollTimer.Interval = TimeSpan.FromMilliseconds(900);
            _thumbPollTimer.Tick += (s, e) =>
            {
                // Reload errors are swallowed so one failed tick doesn't stop the timer.
                try { VideoEditor.ReloadThumbnails(); } catch { }
            };
            _thumbPollTimer.Start();
        }
        private void StopThumbnailPolling()
        {
            if (_thumbPollTimer != null)
            {
                _thumbPollTimer.Stop();
                _thumbPollTimer = null;
            }
        }
        private void ShowProcessingOverlay()
        {
            // The null check lets these run even when the overlay element is absent.
            if (ProcessingOverlay != null) ProcessingOverlay.Visibility = Visibility.Visible;
        }
        private void HideProcessingOverlay()
        {
            if (ProcessingOverlay != null) ProcessingOverlay.Visibility = Visibility.Collapsed;
        }
        private void VideoEditor_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Button btn;
            // prefer the actual clicked source; fall back to sender
            if (e != null && e.OriginalSource != null)
                btn = e.OriginalSource as Button;
            else
                btn = sender as Button;
            // A click whose source is not a Button, or whose Tag is null, skips the switch and
            // goes straight to closing.
            if (btn != null)
            {
                if(btn.Tag!=null)
                switch (btn.Tag.ToString())
                {
                    case "aboutffmpeg":
                        App.NavigateURL("https://www.google.com/search?q=ffmpeg+command+line+conversion", "", false);
                        break;
                    // Returns instead of breaking, so playing the converted file keeps the editor
                    // open.
                    case "playconverted":
                        VideoEditor.ShowPlayer(true, true);
                        return;
                    case "attach":
                        // With an empty Transcription and FilePath ending in clip01.mp4, the
                        // attached label becomes clip01.
                        string strTranscription = !string.IsNullOrEmpty(videoEditorViewModel.Transcription) ? videoEditorViewModel.Transcription : System.IO.Path.GetFileNameWithoutExtension(videoEditorViewModel.FilePath);
                        this.ItemsPage.PackagePage.AttachFile(videoEditorViewModel.FilePath,strTranscription);
                        break;
                    case "cancel":
                        // Cancel, close and done all discard split results before the editor
                        // closes.
                        FirstFileToAttach = SecondFileToAttach = string.Empty;
                        break;
                    case "close":
                        FirstFileToAttach = SecondFileToAttach = string.Empty;
                        break;
                    case "delete":
                        {
                            string strFile = videoEditorViewModel.FilePath;
                            string strPrompt = "delete this recording?";
                            string strQualifier = "action can not be undone";
                            // Answering No still reaches the break, so the editor closes without
                            // deleting.
                            if (MessageWindow.ShowMessageWindow(strPrompt, strQualifier, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                FileInfo fileToDelete = new FileInfo(strFile);

                                try
                                {
                                    System.IO.File.Delete(strFile);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("error" + ex.Message, "error deleting file");
                                }
                                // The item is removed from the list even when the delete failed
                                // and showed an error.
                                ItemsPage.RemoveItemFromList(strFile);
                            }
                        }
                        break;
                    case "done":
                        FirstFileToAttach = SecondFileToAttach = string.Empty;
                        break;
                    // Unknown tags return without closing the editor.
                    default:
                        return;
                }
            }
            // Reached by every handled tag except playconverted, and whenever no tagged Button was
            // found.
            if (ItemsPage != null)
                ItemsPage.ShowEditor(false);
            if (FrameWindow != null)
                FrameWindow.CloseWindow();


        }

        /// <summary>
        /// Split reports parts in order: OneOfOne and OneOfTwo both set the first file, and only
        /// TwoOfTwo stores the second part and closes the editor.
        /// </summary>
        private void VideoEditor_Split(string strFilePath,  VideoSplitterControl.SplitStatus status )
        {
            // Any status not listed leaves both file fields unchanged and keeps the editor open.
            switch (status)
            {
                case VideoSplitterControl.SplitStatus.OneOfOne:
                    FirstFileToAttach = strFilePath;
                    break;
                case VideoSplitterControl.SplitStatus.OneOfTwo:
                    FirstFileToAttach = strFilePath;
                    break;
                case VideoSplitterControl.SplitStatus.TwoOfTwo:
                    SecondFileToAttach = strFilePath;
                    if (ItemsPage != null)
                        ItemsPage.ShowEditor(false);
                    if (FrameWindow != null)
                        FrameWindow.CloseWindow();
                    break;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Ensure polling stops and the editor is disposed when the page
            // is removed from its host.
            StopThumbnailPolling();
            // Polling is stopped first so a timer tick can't call ReloadThumbnails on the disposed
            // control.
            VideoEditor.Dispose();
        }
    }
}
