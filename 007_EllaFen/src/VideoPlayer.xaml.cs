using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace EllaFen
{
    /// <summary>
    /// VideoPlayer — video trimmer control.
    /// Previews a file, lets the user select a range on the timeline and exports the result
    /// (keep the range or cut it out) through the bundled FFmpeg tooling.
    /// </summary>
    public partial class VideoPlayer : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        // ---- events ---------------------------------------------------------
        public event ButtonEventHandler ButtonClicked;
        public event TickHandler Tick;
        public delegate void TickHandler(bool bPlaying, double position, double length);
        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);

        /// <summary>Fired after a new clip has been written to disk and reloaded as the active file.</summary>
        public event ClipSavedHandler ClipSaved;
        public delegate void ClipSavedHandler(string outputFilePath);

        /// <summary>Fired when the active file changes after exporting a new clip or rolling back.</summary>
        public event ActiveFileChangedHandler ActiveFileChanged;
        public delegate void ActiveFileChangedHandler(string filePath);

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        // ---- state ----------------------------------------------------------
        private readonly DispatcherTimer PlayerTimer;
        /// <summary>
        /// One step is 1/30 s regardless of the file's real frame rate.
        /// </summary>
        private const double FrameStepSeconds = 1.0 / 30.0;
        private const double SkipSeconds = 10.0;

        private double _videoLengthSec;
        private double _positionSec;
        private double _inRatio = 0.0;
        private double _outRatio = 1.0;
        private bool _isPlaying;
        private bool _playingSelection;   // auto-pause when range is exhausted
        private bool _enforceRange;       // whether the IN/OUT range is in effect

        // Last state the mode visuals were built for, so we only touch UI when something
        // actually changed (see UpdateModeVisuals).
        private string _chromeKey;

        // mouse-control state
        private bool _draggingIn;
        private bool _draggingOut;
        private bool _draggingSeek;

        private FileInfo _FileInfo;

        // ---- export state ---------------------------------------------------
        private Process _ffmpegProcess;
        private volatile bool _saveCancelled;

        // crop vs clip: KEEP the inner section (trim the ends) or CUT it out (join around)
        private bool _keepInner = true;

        // ---- crop history (rollback) ---------------------------------------
        // Each saved crop/clip pushes the file it replaced; Rollback pops back to it.
        private readonly Stack<string> _undoStack = new Stack<string>();

        // ---- filmstrip + ruler ---------------------------------------------
        // A strip of evenly-sampled frames behind the timeline (CapCut-style) + a time ruler,
        // so you can see where things are while you trim. Decoded with FFmpeg, async + cancellable.
        private const int FilmstripCount = 10;
        private readonly Image[] _filmstripTiles = new Image[FilmstripCount];
        private string _filmstripBuiltFor;
        private CancellationTokenSource _filmstripCts;

        // ---- misc -----------------------------------------------------------
        private readonly DispatcherTimer _toastTimer;
        private VideoEditorViewModel viewModel;
        private DateTime LastMouseMoveTime;

        public VideoPlayer()
        {
            InitializeComponent();

            mePlayer.ShowToolBar = false;
            mePlayer.Volume = 0.88;

            mePlayer.Tick += MePlayer_Tick;
            mePlayer.MediaEnded += MePlayer_MediaEnded;

            // 80 ms drives position readout, timeline layout and range enforcement; a selection
            // can run up to about one tick past Out before it pauses.
            PlayerTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(80) };
            PlayerTimer.Tick += PlayerTimer_Tick;
            PlayerTimer.Start();

            _toastTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2.4) };
            _toastTimer.Tick += (s, e) => { _toastTimer.Stop(); ToastBorder.Visibility = Visibility.Collapsed; };

            Loaded += (s, e) =>
            {
                LayoutTimeline();
                UpdateVolumeLabel();
                UpdateModeVisuals();
                Keyboard.Focus(this);
            };
        }

        public VideoEditorViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                viewModel = value;
                this.DataContext = viewModel;
            }
        }

        /// <summary>Primary input path (settable/gettable for existing hosts).</summary>
        public string SourceFilePath
        {
            get { return ViewModel?.FilePath; }
            set
            {
                // Clears history before loading. Rollback and post-save reloads go through
                // LoadSource and skip this, so they keep the stack.
                _undoStack.Clear();      // switching to a brand-new source starts a fresh session
                LoadSource(value);        // (rollback uses LoadSource directly so it keeps the stack)
            }
        }

        /// <summary>Points the player at a (new) source file and resets the trim state.</summary>
        private void LoadSource(string value)
        {
            // Every load starts with the full range, Crop mode and an unknown length (0). The
            // length is filled in later by the player ticks, and nothing depending on it acts
            // until then.
            _inRatio = 0.0;
            _outRatio = 1.0;
            _enforceRange = false;
            _videoLengthSec = 0;
            _positionSec = 0;
            _keepInner = true;
            // Cancels any filmstrip decode still running for the previous file before the new view
            // model replaces the path.
            ResetFilmstripAndRuler();
            ViewModel = new VideoEditorViewModel(value);

            if (!string.IsNullOrEmpty(value))
            {
                _FileInfo = new FileInfo(ViewModel.FilePath);
                StatusMessage = _FileInfo.Exists ? string.Empty : "file doesn't exist";
                mePlayer.Source = value;
                // Marked as playing right away so the transport shows Pause; this relies on the
                // player starting once a source is set.
                _isPlaying = true;
            }
            UpdateReadouts();
            UpdateTransport();
            LayoutTimeline();
            UpdateModeVisuals();
            UpdateRollbackButton();
        }

        // ---- public API -----------------------------------------------------

        /// <summary>This is the TOTAL video length, NOT the selection length.</summary>
        public double VideoLength => _videoLengthSec;

        /// <summary>This is the CURRENT playing seconds, NOT the selection seconds.</summary>
        public double PlayerPosition => _positionSec;

        public string StatusMessage
        {
            get { return txtStatusMessage.Text; }
            set { txtStatusMessage.Text = value; }
        }

        public void Play()
        {
            // The source can still be unset when a path was assigned before the player element was
            // ready.
            if (mePlayer.Source == null)
            {
                // lazily assign the source if a path was set before the element loaded
                if (!string.IsNullOrEmpty(ViewModel?.FilePath))
                {
                    mePlayer.Source = ViewModel.FilePath;
                }
            }

            // A selection exists only when an edge has moved more than 0.0001 of the length; the
            // tolerance keeps float noise at 0 or 1 from counting as a trim. The same test appears
            // in UpdateModeVisuals and UpdateReadouts and should stay in step with it.
            bool hasSelection = _videoLengthSec > 0 && (_inRatio > 0.0001 || _outRatio < 0.9999);
            // Within 0.05 s of the end counts as finished, so pressing Play after playback ran out
            // restarts instead of stalling on the last frame.
            bool atEnd = _videoLengthSec > 0 && _positionSec >= _videoLengthSec - 0.05;

            if (hasSelection)
            {
                _playingSelection = true;
                double start = _inRatio * _videoLengthSec;
                double end = _outRatio * _videoLengthSec;

                if (_keepInner)
                {
                    // CROP: only the kept section plays, from its start
                    if (atEnd || _positionSec < start || _positionSec >= end)
                    {
                        Seek(TimeSpan.FromSeconds(start));
                    }
                }
                else
                {
                    // CLIP: in a cut, the video actually skips the middle — playback runs back-to-back
                    // through the kept stretches (before In, then after Out). That's what the user sees
                    // when the cut is saved, so the preview has to match.
                    double headEnd = (start <= 0.05) ? end : 0.0;
                    // A position counts as kept when it is before In (with 0.05 s slack, so
                    // resting exactly on In counts as inside the cut) or at or after Out. Anything
                    // else restarts from the first kept stretch.
                    bool inKeptStretch = _positionSec < start - 0.05 || _positionSec >= end - 0.001;
                    if (atEnd || !inKeptStretch)
                    {
                        Seek(TimeSpan.FromSeconds(headEnd));
                    }
                }
            }
            else if (atEnd)
            {
                Seek(TimeSpan.Zero);
            }

            mePlayer.Play();
            _isPlaying = true;
            UpdateTransport();
        }

        public void Pause()
        {
            mePlayer.Pause();
            _isPlaying = false;
            _playingSelection = false;
            UpdateTransport();
        }

        public void Stop()
        {
            mePlayer.Stop();
            _isPlaying = false;
            _playingSelection = false;
            _positionSec = 0;
            UpdateTransport();
            UpdateReadouts();
            LayoutTimeline();
        }

        /// <summary>Shows/hides the options bar below the player.</summary>
        public void ShowOptionsBar(bool bShow)
        {
            OptionsBar.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetRange(double low, double high)
        {
            // An empty or inverted range (high <= low) leaves the ratios unchanged and only turns
            // enforcement off.
            if (high > low)
            {
                _inRatio = Clamp01(low);
                _outRatio = Clamp01(high);
                // The range only counts as active when it differs from the full length;
                // SetRange(0, 1) leaves playback unrestricted.
                _enforceRange = _inRatio > 0.0 || _outRatio < 1.0;
                // Seeks to In only when paused and the low edge is off the start, so a running
                // playback is not interrupted.
                if (!_isPlaying && low > 0)
                {
                    Seek(TimeSpan.FromSeconds(_inRatio * _videoLengthSec));
                }

            }
            else
            {
                _enforceRange = false;
            }
            UpdateReadouts();
            LayoutTimeline();
            UpdateModeVisuals();
        }

        // ---- media events ---------------------------------------------------

        private void MePlayer_Tick(MediaPlayer.State state, TimeSpan position, TimeSpan mediaLength)
        {
            if (mediaLength.TotalSeconds > 0)
                _videoLengthSec = mediaLength.TotalSeconds;
        }

        private void MePlayer_MediaEnded(object sender, EventArgs e)
        {
            _isPlaying = false;
            _playingSelection = false;
            UpdateTransport();
        }

        private void PlayerTimer_Tick(object sender, EventArgs e)
        {
            if (mePlayer == null) return;

            // Two sources feed the length: this timer and MePlayer_Tick. Both overwrite
            // _videoLengthSec only with a known, positive duration.
            if (mePlayer.HasDuration)
                _videoLengthSec = mePlayer.MediaLength.TotalSeconds;

            // The player position is not read back while a marker or the playhead is being
            // dragged; otherwise the drag value would be overwritten by the player's lagging
            // position on every tick.
            if (!_draggingSeek && !_draggingIn && !_draggingOut)
                _positionSec = mePlayer.MediaPosition.TotalSeconds;

            // build the filmstrip + ruler once we actually know the duration
            if (_videoLengthSec > 0 && !string.IsNullOrEmpty(ViewModel?.FilePath)
                && _filmstripBuiltFor != ViewModel.FilePath)
            {
                _filmstripBuiltFor = ViewModel.FilePath;
                BuildRuler();
                StartFilmstrip(ViewModel.FilePath, _videoLengthSec);
            }

            // If the user set a crop range, keep them inside it.
            EnforceSelectionBounds();

            UpdateReadouts();
            LayoutTimeline();

            Tick?.Invoke(_isPlaying, _positionSec, _videoLengthSec);
        }

        private void EnforceSelectionBounds()
        {
            // Only acts while playing with a known length, and only when a selection is being
            // played or a range is active. An inverted or empty range (Out <= In) is ignored.
            if (!_isPlaying || _videoLengthSec <= 0) return;
            if (!_playingSelection && !_enforceRange) return;
            if (_outRatio <= _inRatio) return;

            double start = _inRatio * _videoLengthSec;
            double end = _outRatio * _videoLengthSec;

            if (_keepInner)
            {
                // CROP — play just the kept section.
                if (_positionSec + 0.25 < start)
                {
                    Seek(TimeSpan.FromSeconds(start));       // enter the range (scrub / play dragged past it)
                }
                else if (_positionSec >= end)
                {
                    // reached Out — pause and rest AT the out edge, so a played-through selection ends
                    // (and shows) right where it stops, not back at In. Play() then resumes from In.
                    Pause();
                    Seek(TimeSpan.FromSeconds(end));
                }
            }
            else
            {
                // CLIP — in a cut the video SKIPS the middle, so as you play it jumps from the head
                // (before In) straight to the tail (after Out).
                if (_positionSec >= start && _positionSec < end)
                    Seek(TimeSpan.FromSeconds(end));
            }
        }

        private void Seek(TimeSpan ts)
        {
            if (ts < TimeSpan.Zero) ts = TimeSpan.Zero;
            if (_videoLengthSec > 0 && ts.TotalSeconds > _videoLengthSec)
                ts = TimeSpan.FromSeconds(_videoLengthSec);

            mePlayer.SeekTo(ts);
            _positionSec = ts.TotalSeconds;
        }

        // ---- transport controls --------------------------------------------

        private void PrevFrame_Click(object sender, RoutedEventArgs e)
        {
            Seek(TimeSpan.FromSeconds(_positionSec - FrameStepSeconds));
            UpdateReadouts();
            LayoutTimeline();
        }

        private void NextFrame_Click(object sender, RoutedEventArgs e)
        {
            Seek(TimeSpan.FromSeconds(_positionSec + FrameStepSeconds));
            UpdateReadouts();
            LayoutTimeline();
        }

        private void Rewind_Click(object sender, RoutedEventArgs e)
        {
            Seek(TimeSpan.FromSeconds(_positionSec - SkipSeconds));
            UpdateReadouts();
            LayoutTimeline();
        }

        private void FastForward_Click(object sender, RoutedEventArgs e)
        {
            Seek(TimeSpan.FromSeconds(_positionSec + SkipSeconds));
            UpdateReadouts();
            LayoutTimeline();
        }

        private void CropMode_Click(object sender, RoutedEventArgs e)
        {
            _keepInner = true;
            UpdateModeVisuals();
        }

        private void ClipMode_Click(object sender, RoutedEventArgs e)
        {
            _keepInner = false;
            UpdateModeVisuals();
        }

        private void ResetTrim_Click(object sender, RoutedEventArgs e)
        {
            _inRatio = 0.0;
            _outRatio = 1.0;
            _enforceRange = false;
            _keepInner = true;       // back to the default mode for a fresh selection
            UpdateReadouts();
            LayoutTimeline();
            UpdateModeVisuals();
        }

        // ---- rollback (undo the last save) ----------------------------------

        private void Rollback_Click(object sender, RoutedEventArgs e)
        {
            if (_undoStack.Count == 0) return;
            // Pop then LoadSource: the rolled-back file becomes active without being pushed again,
            // so repeated rollbacks walk further back until the stack is empty.
            string previous = _undoStack.Pop();
            LoadSource(previous);
            ActiveFileChanged?.Invoke(previous);
            StatusMessage = "rolled back to " + System.IO.Path.GetFileName(previous);
        }

        private void UpdateRollbackButton()
        {
            if (RollbackButton == null) return;
            RollbackButton.Visibility = _undoStack.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }



        // Colors for the Crop/Clip modes: a green marquee around the section you KEEP,
        // a red marquee around the section you REMOVE — like CapCut's keep/cut.
        // Frozen (immutable) brushes, shared by every control instance.
        private static Brush Frozen(Color c) { var b = new SolidColorBrush(c); b.Freeze(); return b; }
        private static readonly Brush KeepFill = Frozen(Color.FromArgb(0x33, 0x00, 0xE6, 0x76));   // green, ~20%
        private static readonly Brush KeepBorder = Frozen(Color.FromArgb(0xCC, 0x00, 0xE6, 0x76));   // green, ~80%
        private static readonly Brush RemoveFill = Frozen(Color.FromArgb(0x33, 0xFF, 0x17, 0x44));   // red, ~20%
        private static readonly Brush RemoveBorder = Frozen(Color.FromArgb(0xCC, 0xFF, 0x17, 0x44));   // red, ~80%
        // The dimmed area OUTSIDE the selection band — semi-transparent tint of that color.
        private static readonly Brush KeepDim = Frozen(Color.FromArgb(0x2E, 0x00, 0xE6, 0x76));      // green, faint
        private static readonly Brush RemoveDim = Frozen(Color.FromArgb(0x55, 0xFF, 0x17, 0x44));     // red, faint

        // Segmented Crop | Clip toggle: the selected side, the unselected (idle) side.
        private static readonly Brush ModeSelected = Frozen(Color.FromArgb(0xFF, 0x2A, 0x3A, 0x4C));  // lifted panel
        private static readonly Brush ModeIdle = Frozen(Color.FromArgb(0xFF, 0x1E, 0x2A, 0x38));      // unselected track

        // ---- Crop / Clip segmented toggle + its help sentence --------------

        // Filled segment per mode: green + white label for Crop, red + white label for Clip;
        // the unselected half is a transparent showing-through-to-the-track with muted gray text.
        private static readonly Brush CropSegOn = Frozen(Color.FromRgb(0x00, 0xC8, 0x53));
        private static readonly Brush ClipSegOn = Frozen(Color.FromRgb(0xFF, 0x17, 0x44));
        private static readonly Brush SegOff = Brushes.Transparent;   // track shows through around the segment
        private static readonly Brush SegTextOn = Brushes.White;
        private static readonly Brush SegTextOff = Frozen(Color.FromRgb(0x7C, 0x90, 0xA4));          // muted so the active segment pops

        // The mode words inside the help sentence — vivid green for "Crop" (keep), vivid red for "Clip" (remove).
        private static readonly Brush WordCrop = Frozen(Color.FromRgb(0x2E, 0xFF, 0x99));
        private static readonly Brush WordClip = Frozen(Color.FromRgb(0xFF, 0x5A, 0x72));
        private static readonly Brush HelpPlain = Frozen(Color.FromRgb(0xCB, 0xD9, 0xE5));

        private void UpdateModeVisuals()
        {
            if (CropButton == null) return;

            // Same thresholds as Play and UpdateReadouts: "trimmed" means either edge moved,
            // "bothMoved" means both moved inward.
            bool trimmed = _videoLengthSec > 0 && (_inRatio > 0.0001 || _outRatio < 0.9999);
            bool bothMoved = _videoLengthSec > 0 && _inRatio > 0.0001 && _outRatio < 0.9999;  // both edges dragged inward
            bool crop = _keepInner;
            // Show the Crop/Clip toggle, the trim action buttons AND the Crop/Clip help sentence
            // ONLY when a selection exists.
            Visibility selection = trimmed ? Visibility.Visible : Visibility.Collapsed;
            if (ModeToggleBorder != null) ModeToggleBorder.Visibility = selection;
            if (TrimActionsPanel != null) TrimActionsPanel.Visibility = selection;
            if (CropClipHelpBorder != null) CropClipHelpBorder.Visibility = selection;
            // The corner X (CancelEditButton) is hidden while a selection is active and shown
            // again at the default full-length state.
            if (CancelEditButton != null) CancelEditButton.Visibility = trimmed ? Visibility.Collapsed : Visibility.Visible;

            // The rest shouldn't re-run every time (it re-assigns text + brushes, which
            // forces visual re-compositing), so only refresh it on a real change.
            string key = trimmed + "|" + bothMoved + "|" + crop;
            // Cache key of the three inputs the rest of this method depends on; when it is
            // unchanged, brushes and text are left alone. Anything new the rest reads must be
            // added to this key.
            if (key == _chromeKey) return;
            _chromeKey = key;

            // "Crop"/"Clip" once both edges are moved in, "Keep"/"Cut" otherwise.
            CropButton.Content = bothMoved ? "Crop" : "Keep";
            ClipButton.Content = bothMoved ? "Clip" : "Cut";

            CropButton.Background = crop ? CropSegOn : SegOff;
            CropButton.Foreground = crop ? SegTextOn : SegTextOff;
            ClipButton.Background = crop ? SegOff : ClipSegOn;
            ClipButton.Foreground = crop ? SegTextOff : SegTextOn;

            // The save button echoes the active mode.
            if (txtSaveButton != null) txtSaveButton.Text = (bothMoved && crop) ? "Save Crop" : "Save Clip";

            UpdateCropClipHelp(crop, bothMoved);

            // Fast-cut is lossless copy (single in/out edge, no mid-cut render), so it only applies to
            // Crop — force it off and disable the toggle in Clip.
            if (FastCutCheck != null)
            {
                // Fast cut is a plain stream copy with one start and a duration. Clip needs a
                // concat render, so the check box is cleared and disabled there, and
                // SaveClip_Click also ignores it outside Crop.
                FastCutCheck.IsEnabled = crop;
                if (!crop) FastCutCheck.IsChecked = false;
            }

            SelectionBand.Background = crop ? KeepFill : RemoveFill;
            SelectionBand.BorderBrush = crop ? KeepBorder : RemoveBorder;
            // The dims are the inverse of the band: in Crop the outside is removed (red), in Clip
            // the outside is kept (green).
            LeftDim.Background = crop ? RemoveDim : KeepDim;      // dim the part outside the band
            RightDim.Background = crop ? RemoveDim : KeepDim;
            lblSelection.Foreground = crop ? KeepBorder : RemoveBorder;
        }

        /// <summary>
        /// Rebuilds the bold inline help sentence — "Save <Crop|Clip> to keep the <green> section and cut
        /// the <red> section." — bolding + tinting just the mode word (green for Crop, red for Clip).
        /// Done from the code-behind because WPF has no built-in conditional/enum bindings in XAML.
        /// </summary>
        private void UpdateCropClipHelp(bool crop, bool bothMoved)
        {
            // local helpers — Run has settable Foreground / Background / FontWeight / FontSize
            Run Plain(string t) => new Run(t) { Foreground = HelpPlain };
            Run Mode(string t, Brush c) => new Run(t) { Foreground = c, FontWeight = FontWeights.Bold, FontSize = 17 };
            Run Green(string t) => new Run(t) { Foreground = WordCrop, FontWeight = FontWeights.Bold };
            Run Red(string t) => new Run(t) { Foreground = WordClip, FontWeight = FontWeights.Bold };

            // The sentence names the same mode as the save button: "Crop" only when both edges
            // are dragged in and Crop is selected.
            if (txtCropClipHelp == null) return;
            var l = txtCropClipHelp.Inlines;
            l.Clear();
            // Must match the save button's label, which uses the same bothMoved && crop test.
            bool isCrop = bothMoved && crop;
            l.Add(Plain("Save "));
            l.Add(isCrop ? Mode("Crop", WordCrop) : Mode("Clip", WordClip));
            l.Add(Plain(" to keep the "));
            l.Add(Green("green"));
            l.Add(Plain(" section and cut the "));
            l.Add(Red("red"));
            l.Add(Plain(" section."));
        }

        private void PlayerPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.Focus(this);
            if (_isPlaying) Pause(); else Play();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Let real controls (TextBox, ComboBox, slider, buttons) keep their keys.
            var f = Keyboard.FocusedElement;
            // Focused input controls get their own arrow, space and Home/End keys; the shortcuts
            // below apply only when focus is elsewhere.
            if (f is TextBox || f is ComboBox || f is ComboBoxItem || f is Slider || f is System.Windows.Controls.Primitives.ButtonBase)
                return;

            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            switch (e.Key)
            {
                case Key.Space:
                    if (_isPlaying) Pause(); else Play();
                    break;
                case Key.Left:
                    // Shift steps one second; otherwise one 1/30 s frame. Seek clamps the result
                    // to [0, length].
                    Seek(TimeSpan.FromSeconds(_positionSec - (shift ? 1.0 : FrameStepSeconds)));
                    UpdateReadouts(); LayoutTimeline();
                    break;
                case Key.Right:
                    Seek(TimeSpan.FromSeconds(_positionSec + (shift ? 1.0 : FrameStepSeconds)));
                    UpdateReadouts(); LayoutTimeline();
                    break;
                case Key.Home:
                    Seek(TimeSpan.Zero);
                    UpdateReadouts(); LayoutTimeline();
                    break;
                case Key.End:
                    if (_videoLengthSec > 0) { Seek(TimeSpan.FromSeconds(_videoLengthSec)); UpdateReadouts(); LayoutTimeline(); }
                    break;
                case Key.Escape:
                    ResetTrim_Click(sender, e);
                    break;
                case Key.M:
                    ToggleMute();
                    break;
                case Key.Up:
                    mePlayer.Volume = Math.Min(1.0, mePlayer.Volume + 0.05);
                    SyncVolumeControls();
                    break;
                case Key.Down:
                    mePlayer.Volume = Math.Max(0.0, mePlayer.Volume - 0.05);
                    SyncVolumeControls();
                    break;
                default:
                    // Unhandled keys return before e.Handled is set, so they keep bubbling.
                    return;   // don't swallow keys the text boxes / live preview need
            }
            e.Handled = true;
        }

        // ---- timeline layout & interaction ---------------------------------

        private void TimelineCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // give the overlays a definite height once the canvas has been measured
            double h = TimelineCanvas.ActualHeight;
            if (h > 0)
            {
                SelectionBand.Height = h;
                PlayHead.Height = h;
                InMarker.Height = h;
                OutMarker.Height = h;
                LeftDim.Height = h;
                RightDim.Height = h;
            }
            LayoutFilmstrip();
            LayoutTimeline();
        }

        private void LayoutTimeline()
        {
            double w = TimelineCanvas.ActualWidth;
            if (w <= 0) return;

            double inX = _inRatio * w;
            double outX = _outRatio * w;
            // The playhead ratio is clamped so a position slightly past the length (or any value
            // while the length is 0) stays on the canvas.
            double headX = Clamp01(_videoLengthSec > 0 ? (_positionSec / _videoLengthSec) : 0) * w;

            Canvas.SetLeft(SelectionBand, inX);
            SelectionBand.Width = Math.Max(0, outX - inX);

            Canvas.SetLeft(LeftDim, 0);
            LeftDim.Width = Math.Max(0, inX);

            Canvas.SetLeft(RightDim, outX);
            RightDim.Width = Math.Max(0, w - outX);

            // 1.5 is half the 3 px playhead width, centring the line on the time.
            Canvas.SetLeft(PlayHead, headX - 1.5);

            // keep the triangle tip aligned to the playhead line (triangle spans X 0..16, tip at X 8)
            if (PlayHeadKnob != null) Canvas.SetLeft(PlayHeadKnob, headX - 8);

            Canvas.SetLeft(InMarker, inX - (InMarker.Width / 2.0));
            Canvas.SetLeft(OutMarker, outX - (OutMarker.Width / 2.0));
        }

        private void TimelineCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_videoLengthSec <= 0) return;
            Keyboard.Focus(this);
            double w = TimelineCanvas.ActualWidth;
            double x = e.GetPosition(TimelineCanvas).X;

            double inX = _inRatio * w;
            double outX = _outRatio * w;
            double grabTolerance = 10.0;     // px — make the in/out markers easy to grab

            // The In marker is tested before Out, so when both lie within 10 px of the click (a
            // very short range) In is the one grabbed.
            if (Math.Abs(x - inX) <= grabTolerance)
                _draggingIn = true;
            else if (Math.Abs(x - outX) <= grabTolerance)
                _draggingOut = true;
            else
            {
                _draggingSeek = true;
                SeekToTimelineX(x, w);
            }

            // Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming when the pointer
            // leaves the canvas; without it a drag could never end.
            TimelineCanvas.CaptureMouse();
            e.Handled = true;
        }

        private void TimelineCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!(_draggingIn || _draggingOut || _draggingSeek)) return;

            double w = TimelineCanvas.ActualWidth;
            if (w <= 0) return;

            double x = e.GetPosition(TimelineCanvas).X;
            double ratio = Clamp01(x / w);

            if (_draggingIn)
            {
                // Out - 0.001 and In + 0.001 keep the markers from crossing or meeting, so Out >
                // In always holds while dragging and the selection length stays positive.
                _inRatio = Math.Min(ratio, _outRatio - 0.001);
                Seek(TimeSpan.FromSeconds(_inRatio * _videoLengthSec));
                // A range is only enforced when an edge is actually moved off 0 or 1; dragging a
                // marker back to its end turns enforcement off.
                _enforceRange = (_inRatio > 0.0 || _outRatio < 1.0);   // a real range now exists
            }
            else if (_draggingOut)
            {
                _outRatio = Math.Max(ratio, _inRatio + 0.001);
                Seek(TimeSpan.FromSeconds(_outRatio * _videoLengthSec));
                _enforceRange = (_inRatio > 0.0 || _outRatio < 1.0);
            }
            else if (_draggingSeek)
            {
                SeekToTimelineX(x, w);
            }

            UpdateReadouts();
            LayoutTimeline();
            if (_draggingIn || _draggingOut)
                UpdateModeVisuals();   // re-show the Crop/Clip toggle once a selection exists (or all of it is dragged away)
        }

        private void TimelineCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _draggingIn = _draggingOut = _draggingSeek = false;
            TimelineCanvas.ReleaseMouseCapture();
        }

        private void SeekToTimelineX(double x, double w)
        {
            double ratio = Clamp01(x / w);
            Seek(TimeSpan.FromSeconds(ratio * _videoLengthSec));
        }

        // ======================================================================
        // RULER + FILMSTRIP (CapCut-style)
        // ======================================================================

        private void RulerCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            BuildRuler();
        }

        /// <summary>(Re)draws the time ruler above the filmstrip with labeled tick marks.</summary>
        private void BuildRuler()
        {
            RulerCanvas.Children.Clear();
            double w = RulerCanvas.ActualWidth;
            if (w <= 0 || _videoLengthSec <= 0) return;

            double interval = NiceTickInterval(_videoLengthSec, w);
            if (interval <= 0) return;

            var tickBrush = new SolidColorBrush(Color.FromRgb(0x3A, 0x4A, 0x5C));
            var textBrush = new SolidColorBrush(Color.FromRgb(0x7F, 0xB0, 0xC4));
            var rulerFont = new FontFamily("Segoe UI");
            var minorFont = 10.0;

            // The 0.001 slack lets a tick land exactly on the end despite float accumulation, e.g.
            // 0,10,…,90 for 90 s.
            for (double t = 0.0; t <= _videoLengthSec + 0.001; t += interval)
            {
                double x = (t / _videoLengthSec) * w;

                var tick = new Line { X1 = x, X2 = x, Y1 = 12, Y2 = 18, Stroke = tickBrush, StrokeThickness = 1 };
                RulerCanvas.Children.Add(tick);

                var label = new TextBlock { Text = FormatTimeShort(t), Foreground = textBrush, FontSize = minorFont, FontFamily = rulerFont };
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Labels are kept inside the canvas: the first is left-aligned at 0, any that
                // would run past the right edge is right-aligned to it, the rest are centred on
                // the tick.
                double left = x;
                if (x <= 1) left = 0;
                else if (x >= w - label.DesiredSize.Width) left = w - label.DesiredSize.Width;
                else left = x - (label.DesiredSize.Width / 2.0);
                Canvas.SetLeft(label, left);
                Canvas.SetTop(label, 0);
                RulerCanvas.Children.Add(label);
            }
        }

        /// <summary>Picks a "nice" tick interval (seconds) so the ruler isn't crowded at this zoom.</summary>
        private static double NiceTickInterval(double durationSec, double widthPx)
        {
            double[] candidates = { 1.0, 2.0, 5.0, 10.0, 15.0, 30.0, 60.0, 120.0, 300.0, 600.0, 900.0, 1800.0, 3600.0, 7200.0 };
            // About one tick per 90 px, never fewer than 4. Example: 900 px wide gives 10 target
            // ticks; for a 95 s video, 1, 2 and 5 give too many, so 10 s is chosen (9.5 ticks).
            int targetTicks = Math.Max(4, (int)(widthPx / 90.0));
            foreach (double c in candidates)
            {
                if (durationSec / c <= targetTicks) return c;
            }
            // Longer than 14 hours at this width falls back to the largest step, and the ruler may
            // then be crowded.
            return candidates[candidates.Length - 1];
        }

        /// <summary>Clears the filmstrip tiles and the ruler when a new source loads.</summary>
        private void ResetFilmstripAndRuler()
        {
            try { _filmstripCts?.Cancel(); } catch { }
            _filmstripBuiltFor = null;
            for (int i = 0; i < _filmstripTiles.Length; i++)
                if (_filmstripTiles[i] != null) _filmstripTiles[i].Source = null;
            RulerCanvas.Children.Clear();
        }

        /// <summary>Lazily creates the filmstrip Image tiles (once).</summary>
        private void EnsureFilmstripTiles()
        {
            // All tiles are created together, so the first slot being set means all are.
            if (_filmstripTiles[0] != null) return;
            for (int i = 0; i < FilmstripCount; i++)
            {
                var tile = new Image
                {
                    Stretch = Stretch.UniformToFill,
                    Opacity = 0.9,
                    SnapsToDevicePixels = true
                };
                _filmstripTiles[i] = tile;
                FilmstripCanvas.Children.Add(tile);
            }
        }

        private void LayoutFilmstrip()
        {
            if (_filmstripTiles[0] == null) return;
            double w = FilmstripCanvas.ActualWidth;
            double h = FilmstripCanvas.ActualHeight;
            if (w <= 0 || h <= 0) return;

            double tileW = w / FilmstripCount;
            for (int i = 0; i < FilmstripCount; i++)
            {
                var tile = _filmstripTiles[i];
                Canvas.SetLeft(tile, i * tileW);
                Canvas.SetTop(tile, 0);
                tile.Width = tileW + 1;   // small overlap so no sub-pixel seams between tiles
                tile.Height = h;

                // Clip each frame to its own column, so UniformToFill can't overflow the
                // strip and cover the rest of the timeline.
                tile.Clip = new RectangleGeometry(new Rect(0, 0, tileW + 1, h));
            }
        }

        /// <summary>
        /// Decodes FilmstripCount evenly-spaced frames ASYNC (off the UI thread) with FFmpeg and
        /// shows them as the timeline backdrop. Frames are cached to temp JPEG files keyed on the source,
        /// so switching to a previously-opened video reuses them instantly.
        /// </summary>
        private void StartFilmstrip(string inputPath, double durationSec)
        {
            EnsureFilmstripTiles();
            LayoutFilmstrip();

            string ffmpeg = FFMPEGUtilsWrapper.FFMpegPath;
            if (string.IsNullOrEmpty(ffmpeg) || !File.Exists(ffmpeg) || !File.Exists(inputPath) || durationSec <= 0)
                return;

            _filmstripCts = new CancellationTokenSource();
            var token = _filmstripCts.Token;

            string dir;
            try
            {
                long size = new FileInfo(inputPath).Length;
                // The cache folder key combines name, byte size and whole seconds of length, so a
                // re-saved file with a different size gets fresh thumbnails. Characters not
                // allowed in file names become '_'.
                string key = Path.GetFileNameWithoutExtension(inputPath) + "_" + size + "_" + (long)durationSec;
                foreach (char c in Path.GetInvalidFileNameChars()) key = key.Replace(c, '_');
                dir = Path.Combine(Path.GetTempPath(), "MitarenFilmstrip", key);
                Directory.CreateDirectory(dir);
            }
            catch { return; }

            Task.Run(() =>
            {
                for (int i = 0; i < FilmstripCount; i++)
                {
                    if (token.IsCancellationRequested) return;
                    // Example: 100 s and 10 tiles gives 5, 15, …, 95 s, one sample from the middle
                    // of each tenth.
                    double t = durationSec * (i + 0.5) / FilmstripCount;   // center of each tile's slice
                    string outFile = Path.Combine(dir, "thumb_" + i + ".jpg");

                    // Thumbnails already on disk are reused and ffmpeg is skipped for them.
                    if (!File.Exists(outFile))
                    {
                        string tsArg = t.ToString("0.###", CultureInfo.InvariantCulture);
                        // small thumbnails — fast to decode; -frames:v 1 = first matching frame at -ss
                        string args = "-y -ss " + tsArg + " -i \"" + inputPath + "\" -frames:v 1 -vf scale=200:-1 \"" + outFile + "\"";
                        RunFfmpegQuiet(ffmpeg, args, 15000);
                    }

                    if (token.IsCancellationRequested) return;
                    if (File.Exists(outFile))
                    {
                        int idx = i;
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            // The token is checked again on the UI thread, because a new source
                            // may have loaded between queueing this and running it.
                            if (token.IsCancellationRequested || _filmstripTiles[idx] == null) return;
                            try
                            {
                                var bmp = new BitmapImage();
                                using (var stream = new FileStream(outFile, FileMode.Open, FileAccess.Read))
                                {
                                    bmp.BeginInit();
                                    // OnLoad reads the whole image before the stream is disposed,
                                    // so the JPEG file is not held open afterwards. Freeze makes
                                    // the bitmap immutable.
                                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                                    bmp.StreamSource = stream;
                                    bmp.EndInit();
                                    bmp.Freeze();
                                }
                                _filmstripTiles[idx].Source = bmp;
                            }
                            catch { /* corrupt thumb — skip */ }
                        }));
                    }
                }
            }, token);
        }

        // ======================================================================
        // EXPORT  — cut via the bundled FFmpeg tooling
        // ======================================================================

        /// <summary>
        /// Saves the trimmed range straight next to the original (no folder prompt), as
        /// &lt;name&gt;_crop.mp4 or &lt;name&gt;_clip.mp4, then continues editing the saved file.
        /// </summary>
        private async void SaveClip_Click(object sender, RoutedEventArgs e)
        {
            if (_videoLengthSec <= 0 || string.IsNullOrEmpty(ViewModel?.FilePath))
            {
                StatusMessage = "nothing to save yet";
                return;
            }

            double startSec = _inRatio * _videoLengthSec;
            double endSec = _outRatio * _videoLengthSec;
            double duration = endSec - startSec;

            // Selections shorter than 0.1 s are rejected before any ffmpeg work starts.
            if (duration < 0.1)
            {
                StatusMessage = _keepInner ? "select a range to keep first" : "select a range to remove first";
                return;
            }
            // In Clip mode a range covering the whole length (within 0.05 s at each end) would
            // leave nothing, so it is refused.
            if (!_keepInner && startSec <= 0.05 && endSec >= _videoLengthSec - 0.05)
            {
                StatusMessage = "that would remove the whole video";
                return;
            }

            string ffmpeg = FFMPEGUtilsWrapper.FFMpegPath;
            if (string.IsNullOrEmpty(ffmpeg) || !File.Exists(ffmpeg))
            {
                StatusMessage = "ffmpeg not found";
                return;
            }

            bool fastCut = _keepInner && FastCutCheck?.IsChecked == true;
            // Used as the 100% mark for progress. Example: Clip of 10–25 s in a 60 s video keeps
            // 45 s.
            double keptDuration = _keepInner ? duration : (_videoLengthSec - duration);   // what the exported file will contain

            string inputPath = ViewModel.FilePath;
            // Crop → <name>_crop.mp4 (keeps the chosen section), Clip → <name>_clip.mp4 (cuts it out)
            string suffix = _keepInner ? "_crop" : "_clip";
            string outputPath = DeriveOutputPath(inputPath, suffix, ".mp4");   // saved beside the original, numbered if it already exists

            string args = _keepInner
                ? BuildKeepInnerArgs(fastCut, inputPath, outputPath, startSec, duration)
                : BuildRemoveMiddleArgs(inputPath, outputPath, startSec, endSec, _videoLengthSec);

            Pause();
            _saveCancelled = false;
            SaveClipButton.IsEnabled = false;
            SaveProgress.Value = 0;
            txtSaveTitle.Text = _keepInner ? "Saving crop…" : "Saving clip…";
            txtSaveStatus.Text = "starting…";
            SavePanel.Visibility = Visibility.Visible;

            // Run FFmpeg off the UI thread.
            bool success = await Task.Run(() => RunFfmpegExport(ffmpeg, args, outputPath, keptDuration));

            SavePanel.Visibility = Visibility.Collapsed;
            SaveClipButton.IsEnabled = true;
            // The process is disposed inside RunFfmpegExport by this point; clearing the field
            // stops CancelSave from reaching a disposed object.
            _ffmpegProcess = null;

            // Cancel is checked before success, so a partial file left behind by a killed ffmpeg
            // is deleted and never loaded.
            if (_saveCancelled)
            {
                StatusMessage = "save cancelled";
                try { if (File.Exists(outputPath)) File.Delete(outputPath); } catch { }
                return;
            }

            if (success && File.Exists(outputPath))
            {
                // ClipSaved fires with the new path before the stack push and reload, so a handler
                // still sees the old file as active.
                ClipSaved?.Invoke(outputPath);
                // Remember the file we're about to replace, so Rollback can restore it.
                string original = ViewModel?.FilePath;
                // The replaced file is pushed only after a successful save, so Rollback always
                // returns to a file that had been active.
                if (!string.IsNullOrEmpty(original)) _undoStack.Push(original);
                LoadSource(outputPath);                  // continue editing the saved clip (trim state resets)
                ActiveFileChanged?.Invoke(outputPath);
                StatusMessage = "saved: " + Path.GetFileName(outputPath);
            }
            else
            {
                StatusMessage = "export failed — check the source file and ffmpeg";
            }
        }

        /// <summary>Crop: keep [In,Out] by trimming the ends. Fast cut uses stream copy (instant, starts at ~In); otherwise re-encodes.</summary>
        private static string BuildKeepInnerArgs(bool fastCut, string inputPath, string outputPath, double startSec, double durSec)
        {
            string ss = startSec.ToString("0.###", CultureInfo.InvariantCulture);
            string d = durSec.ToString("0.###", CultureInfo.InvariantCulture);
            if (fastCut)
                return "-y -ss " + ss + " -t " + d + " -i \"" + inputPath + "\" -c copy -movflags +faststart \"" + outputPath + "\"";
            return "-y -ss " + ss + " -t " + d + " -i \"" + inputPath + "\" -c:v libx264 -preset veryfast -crf 20 -c:a aac -movflags +faststart \"" + outputPath + "\"";
        }

        /// <summary>Clip: cut [In,Out] OUT of the middle, keeping before + after. Re-encodes; head and tail are spliced on one timeline.</summary>
        private static string BuildRemoveMiddleArgs(string inputPath, string outputPath, double inSec, double outSec, double totalSec)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            // An edge within 0.05 s of the start or end counts as no head or no tail. With only
            // one stretch left a plain seek or length limit is enough, and no concat is needed.
            bool head = inSec > 0.05, tail = outSec < totalSec - 0.05;
            if (!head && tail)
                return "-y -ss " + outSec.ToString("0.###", invariant) + " -i \"" + inputPath + "\" -c:v libx264 -preset veryfast -crf 20 -c:a aac -movflags +faststart \"" + outputPath + "\"";
            if (head && !tail)
                return "-y -t " + inSec.ToString("0.###", invariant) + " -i \"" + inputPath + "\" -c:v libx264 -preset veryfast -crf 20 -c:a aac -movflags +faststart \"" + outputPath + "\"";

            string inStr = inSec.ToString("0.###", invariant), outStr = outSec.ToString("0.###", invariant);
            // Both stretches are trimmed from the single input and their timestamps reset to zero,
            // so concat joins them back to back. Example: In 10, Out 25 gives 0–10 followed by
            // 25–end.
            string fc = "[0:v]trim=start=0:end=" + inStr + ",setpts=PTS-STARTPTS[v0];" +
                        "[0:a]atrim=start=0:end=" + inStr + ",asetpts=PTS-STARTPTS[a0];" +
                        "[0:v]trim=start=" + outStr + ",setpts=PTS-STARTPTS[v1];" +
                        "[0:a]atrim=start=" + outStr + ",asetpts=PTS-STARTPTS[a1];" +
                        "[v0][a0][v1][a1]concat=n=2:v=1:a=1[outv][outa]";
            return "-y -i \"" + inputPath + "\" -filter_complex \"" + fc + "\" -map \"[outv]\" -map \"[outa]\" -c:v libx264 -preset veryfast -crf 20 -c:a aac -movflags +faststart \"" + outputPath + "\"";
        }

        private void CancelSave_Click(object sender, RoutedEventArgs e)
        {
            _saveCancelled = true;
            try
            {
                Process ffmpegProcess = _ffmpegProcess;
                // The field is read once into a local, since the export thread sets it and the
                // save handler clears it.
                if (ffmpegProcess != null && !ffmpegProcess.HasExited) ffmpegProcess.Kill();
            }
            catch { }
        }

        /// <summary>
        /// Derives an output file path directly beside the input,
        /// e.g. C:\Video\movie.mp4 → C:\Video\movie_crop.mp4 (or movie_crop2.mp4, …).
        /// </summary>
        /// <returns>the full output path.</returns>
        private string DeriveOutputPath(string inputPath, string suffix, string ext)
        {
            string dir = Path.GetDirectoryName(inputPath);
            string baseName = Path.GetFileNameWithoutExtension(inputPath);

            string outputPath = Path.Combine(dir, baseName + suffix + ext);
            int n = 2;
            // An existing file is never overwritten; numbering starts at 2, e.g. movie_crop.mp4,
            // then movie_crop2.mp4.
            while (File.Exists(outputPath))
            {
                // never overwrite: number the name until it's free (movie_crop2.mp4, movie_crop3.mp4…)
                outputPath = Path.Combine(dir, baseName + suffix + n + ext);
                n++;
            }
            return outputPath;
        }

        /// <summary>
        /// Runs an FFmpeg invocation (the bundled command-line tool),
        /// parsing its progress output to drive the progress bar, with a generous safety timeout.
        /// </summary>
        /// <returns>true if ffmpeg exited cleanly and wrote the output file.</returns>
        private bool RunFfmpegExport(string ffmpeg, string args, string outputPath, double durSec)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(ffmpeg)
                {
                    Arguments = args,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    // capture stderr so we can drive progress
                    RedirectStandardError = true
                };

                // ffmpeg writes "time=00:00:12.34" on stderr while encoding
                Regex timeRegex = new Regex(@"time=(\d+):(\d+):(\d+(?:\.\d+)?)");

                using (Process process = new Process())
                {
                    process.StartInfo = psi;
                    process.ErrorDataReceived += (s, ev) =>
                    {
                        if (string.IsNullOrEmpty(ev.Data)) return;
                        Match m = timeRegex.Match(ev.Data);
                        if (m.Success && durSec > 0)
                        {
                            // Example: "time=00:01:05.50" gives 0*3600 + 1*60 + 5.5 = 65.5 s; out
                            // of a 131 s clip that is 0.5, shown as 50%.
                            double h = int.Parse(m.Groups[1].Value);
                            double mi = int.Parse(m.Groups[2].Value);
                            double se = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
                            double cur = h * 3600.0 + mi * 60.0 + se;
                            // Clamped to [0,1] because ffmpeg's time can run slightly past the
                            // expected duration.
                            double pct = Math.Max(0, Math.Min(1, cur / durSec));
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                SaveProgress.Value = pct;
                                txtSaveStatus.Text = ((int)(pct * 100)).ToString() + "%";
                            }));
                        }
                    };

                    process.Start();
                    // Published right after Start so Cancel can kill the process while WaitForExit
                    // blocks.
                    _ffmpegProcess = process;
                    process.BeginErrorReadLine();

                    // 1,800,000 ms = 30 minutes; a run this long is killed and counted as failed.
                    if (!process.WaitForExit(1800000))      // 30 min safety, not a progress timeout
                    {
                        try { if (!process.HasExited) process.Kill(); } catch { }
                        return false;
                    }

                    if (process.ExitCode != 0)
                        return false;
                }

                // A clean exit code alone is not enough: the output must exist and be non-empty.
                return File.Exists(outputPath) && new FileInfo(outputPath).Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs an FFmpeg invocation to completion with no progress UI (used for the filmstrip
        /// thumbnails). Returns true on a clean exit.
        /// </summary>
        private static bool RunFfmpegQuiet(string ffmpeg, string args, int timeoutMs)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(ffmpeg)
                {
                    Arguments = args,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };
                using (Process p = Process.Start(psi))
                {
                    // stderr is drained before waiting; without reading, a full redirected pipe
                    // could block ffmpeg so it never exits.
                    p.StandardError.ReadToEnd();
                    if (!p.WaitForExit(timeoutMs))
                    {
                        try { if (!p.HasExited) p.Kill(); } catch { }
                        return false;
                    }
                    return p.ExitCode == 0;
                }
            }
            catch (Exception) { return false; }
        }

        // ----- utilities --------------------------------------------------------

        private void UpdateReadouts()
        {
            lblProgressStatus.Text = FormatTime(_positionSec);
            lblVideoLength.Text = FormatTime(_videoLengthSec);

            double start = _inRatio * _videoLengthSec;
            double end = _outRatio * _videoLengthSec;
            double dur = Math.Max(0, end - start);
            bool trimmed = _videoLengthSec > 0 && (_inRatio > 0.0001 || _outRatio < 0.9999);

            if (_videoLengthSec <= 0)
                lblSelection.Text = "full length";
            else if (!trimmed)
                lblSelection.Text = "full length (" + FormatTime(_videoLengthSec) + ")";
            else
                lblSelection.Text = FormatTime(start) + "  –  " + FormatTime(end) + "   (" + dur.ToString("0.0") + "s)";

            // the crop/clip help sentence appears only once a real trim exists
            if (CropClipHelpBorder != null)
                CropClipHelpBorder.Visibility = trimmed ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateTransport()
        {
            PlayButton.Visibility = _isPlaying ? Visibility.Collapsed : Visibility.Visible;
            PauseButton.Visibility = _isPlaying ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Toast(string message)
        {
            txtToast.Text = message;
            ToastBorder.Visibility = Visibility.Visible;
            _toastTimer.Stop();
            _toastTimer.Start();
        }

        // ---- formatting -----------------------------------------------------

        private static string FormatTime(double seconds)
        {
            if (seconds < 0 || double.IsNaN(seconds)) seconds = 0;
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            // Example: 65.5 s shows as 00:01:05.5. Negative or NaN values show as zero.
            return ts.ToString(@"hh\:mm\:ss\.f");
        }

        /// <summary>Compact time for ruler ticks: m:ss under an hour, h:mm:ss otherwise (frames dropped).</summary>
        private static string FormatTimeShort(double seconds)
        {
            if (seconds < 0 || double.IsNaN(seconds)) seconds = 0;
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            // Example: 95 s shows as 1:35, and 3725 s as 1:02:05.
            return ts.TotalHours >= 1.0 ? ts.ToString(@"h\:mm\:ss") : ts.ToString(@"m\:ss");
        }

        private static double Clamp01(double v)
        {
            if (v < 0) return 0;
            if (v > 1) return 1;
            return v;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            LastMouseMoveTime = DateTime.Now;
        }

        // ---- volume control --------------------------------------------------

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mePlayer == null) return;
            mePlayer.Volume = e.NewValue;
            // Moving the slider above zero also unmutes, so the label and sound agree.
            if (e.NewValue > 0 && mePlayer.IsMuted)
                mePlayer.IsMuted = false;
            UpdateVolumeLabel();
        }

        private void SyncVolumeControls()
        {
            if (VolumeSlider != null) VolumeSlider.Value = mePlayer.Volume;
            UpdateVolumeLabel();
        }

        private void ToggleMute()
        {
            mePlayer.IsMuted = !mePlayer.IsMuted;
            MuteButton.Opacity = mePlayer.IsMuted ? 0.4 : 1.0;
            UpdateVolumeLabel();
        }

        private void UpdateVolumeLabel()
        {
            if (lblVolume == null || mePlayer == null) return;
            if (mePlayer.IsMuted)
                lblVolume.Text = "muted";
            else
                lblVolume.Text = ((int)Math.Round(mePlayer.Volume * 100)).ToString() + "%";
        }

        // ---------------------------------------------------------------------
        #region Command execution handlers
        // (invoked by XAML commandbindings)

        private void Play_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mePlayer != null && (mePlayer.Source != null || !string.IsNullOrEmpty(ViewModel?.FilePath));
        }

        private void Play_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Play();
        }

        private void Pause_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _isPlaying;
        }

        private void Pause_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Pause();
        }

        private void Stop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Stop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Stop();
        }

        private void Mute_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Mute_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ToggleMute();
        }

        private void IncreaseVolume_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Volume steps are disabled while muted, since the change would not be heard.
            e.CanExecute = !mePlayer.IsMuted;
        }

        private void IncreaseVolume_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mePlayer.Volume = Math.Min(1.0, mePlayer.Volume + 0.1);
            SyncVolumeControls();
        }

        private void DecreaseVolume_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !mePlayer.IsMuted;
        }

        private void DecreaseVolume_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mePlayer.Volume = Math.Max(0.0, mePlayer.Volume - 0.1);
            SyncVolumeControls();
        }

        private void Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButtonClicked != null)
                ButtonClicked(sender, e);
        }

        private void Info_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Info_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButtonClicked != null)
                ButtonClicked(sender, e);
        }

        private void Convert_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Convert_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButtonClicked != null)
                ButtonClicked(sender, e);
        }

        private void Attach_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Attach_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButtonClicked != null)
                ButtonClicked(sender, e);
        }

        #endregion
    }
}
