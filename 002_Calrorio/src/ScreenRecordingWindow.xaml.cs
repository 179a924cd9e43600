/*
 * Shows a borderless overlay on one monitor, lets the user drag out a capture rectangle, and
 * records that region with an external ffmpeg.exe into temporary MP4 files, with audio when a
 * DirectShow input is found. Control moves from a constructor (which may block on a per-monitor
 * selector) through the mouse handlers to ConfirmSelection, which stores the region in pixels for
 * ffmpeg and in window units for panel layout, then starts a live microphone meter.
 * StartRecording_Click starts the timer and the first ffmpeg process. Pause ends that process and
 * keeps its file as a segment, Resume starts a new one, and Stop joins the segments. A description
 * panel then offers an audio transcription before the file is attached to the package page or
 * handed out through RecordingCompleted. Most state is shared between these handlers through
 * fields: the region, the current file path, the segment list and the pause flags.
 */
using CallLibrary;
using CastLib;
using NAudio.Wave;
using RecorderLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using Meziantou.Framework.WPF;
using SpeechLibrary;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ScreenRecordingWindow.xaml
    /// </summary>
    public partial class ScreenRecordingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created in both constructors and used only by TranscribeVideoAudioAsync to turn the WAV
        /// track pulled from the finished recording into description text.
        /// </summary>
        private Listener _speechListener;

        #region Win32 API for click-through
        /// <summary>
        /// GetWindowLong and SetWindowLong read and write the overlay's extended window style bits;
        /// only MakeWindowClickThrough and RestoreWindowInteraction call them, with GWL_EXSTYLE as
        /// the index.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        /// <summary>
        /// The style constants are combined into the current style with bitwise OR to set them and
        /// with AND-NOT to clear them; WS_EX_TRANSPARENT lets mouse input fall through to whatever
        /// window is underneath the overlay.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_LAYERED = 0x00080000;
        #endregion
        /// <summary>
        /// Taken from the page given to the first constructor and null in the parameterless one; a
        /// null PackagePage makes AttachButton_Click raise RecordingCompleted instead of attaching,
        /// and the ?. calls turn the page Cancel calls into no-ops.
        /// </summary>
        private AttachScreenRecordingPage AttachScreenRecordingPage;
        private ComposePackagePage PackagePage;

        /// <summary>
        /// Raised only from AttachButton_Click and only when PackagePage is null, with the final
        /// MP4 path and the description that was chosen (or a timestamp fallback when it is blank).
        /// </summary>
        public event ScreenRecordingWindow.RecordingCompletedHandler RecordingCompleted;
        public delegate void RecordingCompletedHandler(string filePath, string description);

        /// <summary>
        /// Backing field for Description; XAML can bind to it because both constructors set
        /// DataContext to this window, and StopRecording_Click and the transcription task both
        /// write the property.
        /// </summary>
        private string _description = "";
        public string Description
        {
            get { return _description; }
            set
            {
                // Raising only on a real change keeps the binding from echoing back the same text
                // the user just typed.
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when the argument is left out; the
        /// Description setter passes its name explicitly, so the result is the same either way.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// startPoint is the MouseDown position in window coordinates; rect is the red rubber band
        /// being dragged and is null whenever no drag is in progress.
        /// </summary>
        private Point startPoint;
        private System.Windows.Shapes.Rectangle rect;
        /// <summary>
        /// The WinForms Screen whose Bounds place and size the overlay window; chosen before
        /// InitializeComponent runs.
        /// </summary>
        private Screen _selectedScreen;
        /// <summary>
        /// Stays true until ConfirmSelection accepts a region; after that all three selection mouse
        /// handlers return at once, so clicks no longer start a new rectangle.
        /// </summary>
        private bool isSelecting = true;
        /// <summary>
        /// Start at 800x600, are overwritten by SetScreen from App values, and are overwritten
        /// again by ConfirmSelection with the even pixel size of the region; the last values are
        /// what ffmpeg receives as -video_size.
        /// </summary>
        private int ScreenWidth = 800;
        private int ScreenHeight = 600;
        private List<ScreenSelectorWindow> _selectorWindows;
        /// <summary>
        /// _canStartSelection is set once by the 500 ms timer in the constructor; _firstPointSet is
        /// true only between an accepted MouseDown and the MouseUp that confirms or rejects the
        /// rectangle.
        /// </summary>
        private bool _canStartSelection = false;
        private bool _firstPointSet = false;
        /// <summary>
        /// Physical screen pixel coordinates of the region's top-left corner, handed to gdigrab as
        /// -offset_x and -offset_y; on a monitor left of or above the primary one they can be
        /// negative.
        /// </summary>
        private int RecordLeft;
        private int RecordTop;
        
        // Recording area bounds (for positioning panels outside the recording area)
        private double RecordAreaLeft;
        /// <summary>
        /// Unlike RecordLeft and RecordTop, these four stay in window coordinates as the user
        /// dragged them, because they are compared with this.Width and this.Height when placing the
        /// toolbar and timer panels.
        /// </summary>
        private double RecordAreaTop;
        private double RecordAreaWidth;
        private double RecordAreaHeight;

        /// <summary>
        /// Path of the segment ffmpeg is writing or last wrote; StartRecordingTimer and
        /// ResumeRecording_Click each replace it with a fresh GUID-named path, so no segment
        /// overwrites another.
        /// </summary>
        private string _VideoFilePath;
        
        /// <summary>
        /// Ticks every 250 ms while recording; Pause stops it without discarding it, so Resume
        /// restarts the same instance and its handler stays attached once.
        /// </summary>
        private DispatcherTimer _RecordingTimer;
        /// <summary>
        /// Runs only between ConfirmSelection and StartRecording_Click; each path that leaves that
        /// phase stops it and sets it to null.
        /// </summary>
        private DispatcherTimer _PreviewTimer; // For updating audio meter during preview
        /// <summary>
        /// The process for the current segment only; each StartFFmpegRecording call replaces it,
        /// and its redirected stdin is how the code asks ffmpeg to stop.
        /// </summary>
        private Process _FFmpegProcess;
        /// <summary>
        /// Collects stderr lines from every segment process for the life of the window, appended
        /// from the process's output callback rather than the UI thread; it is shown only in the
        /// error message boxes.
        /// </summary>
        private System.Text.StringBuilder _FFmpegOutput = new System.Text.StringBuilder();
        private string _LogFilePath = null;
        /// <summary>
        /// Start of the current segment, reset on start and on each resume; CalculateRecordingTime
        /// adds the time since it to _elapsedBeforePause.
        /// </summary>
        private DateTime StartTime;
        
        // Audio input
        private WaveInEvent _AudioMonitor;
        /// <summary>
        /// Smoothed peak level in the range 0 to 1, written by the NAudio capture callback and read
        /// by the UI timers with no lock; it is a single float, and float reads and writes are
        /// atomic in .NET.
        /// </summary>
        private float _CurrentAudioLevel = 0;
        private string _CurrentAudioDevice;

        // Panel dragging
        private bool _isDraggingTimerPanel = false;
        /// <summary>
        /// Each drag start point is the last mouse position relative to canvas; it is moved forward
        /// after every move so each MouseMove applies only the new increment.
        /// </summary>
        private Point _timerPanelDragStart;
        private bool _isDraggingToolbarPanel = false;
        private Point _toolbarPanelDragStart;

        // Pause/Resume support
        private bool _isPaused = false;
        /// <summary>
        /// Finished segment files in recording order; PauseRecording_Click appends the one that
        /// just ended, and ConcatenateVideoSegments may append the current one before joining them.
        /// </summary>
        private List<string> _videoSegments = new List<string>();
        private DateTime _pauseTime;
        /// <summary>
        /// Total duration of completed segments; for example two segments of 40 s and 25 s leave
        /// 00:01:05 here while paused.
        /// </summary>
        private TimeSpan _elapsedBeforePause = TimeSpan.Zero;
        /// <summary>
        /// Set only when Stop produced a file larger than 1024 bytes; AttachButton_Click attaches
        /// it and CancelDescription_Click deletes it.
        /// </summary>
        private string _finalVideoPathForAttach;

        /// <summary>
        /// Page-mode constructor: the screen is chosen first, then controls are built and the
        /// window is laid over that screen's bounds, and selection is armed after a delay.
        /// </summary>
        public ScreenRecordingWindow(AttachScreenRecordingPage page)
        {
            AttachScreenRecordingPage = page;
            PackagePage = AttachScreenRecordingPage.PackagePage;
            // With more than one monitor ShowScreenSelector blocks here until a monitor is
            // clicked; with one monitor the primary screen is used without showing any selector.
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                _selectedScreen = ShowScreenSelector();
                // On a null screen the page is cancelled and the constructor returns before
                // InitializeComponent, so this instance never gets its named controls or mouse
                // handlers.
                if (_selectedScreen == null)
                {
                    AttachScreenRecordingPage.Cancel();
                    return;
                }
            }
            else
               _selectedScreen = Screen.PrimaryScreen;
            // InitializeComponent has to come before SetToolbarPausedMode, which sets the
            // visibility of named buttons that only exist after it runs.
            InitializeComponent();
            this.DataContext = this;
            // Initialize speech listener for transcription
            _speechListener = new Listener();
            SetToolbarPausedMode();
            SetScreen();

            // Use selected screen's resolution instead of app's logical resolution
            var selectedBounds = _selectedScreen.Bounds;
            LogToFile($"Selected screen bounds: Left={selectedBounds.Left}, Top={selectedBounds.Top}, Width={selectedBounds.Width}, Height={selectedBounds.Height}");
            LogToFile($"Number of screens: {System.Windows.Forms.Screen.AllScreens.Length}");

            // Set window to match the selected screen exactly
            this.Left = selectedBounds.Left;
            this.Top = selectedBounds.Top;
            this.Width = selectedBounds.Width;
            this.Height = selectedBounds.Height;
            this.Topmost = true;

            LogToFile($"Window set to: Left={this.Left}, Top={this.Top}, Width={this.Width}, Height={this.Height}");

            // All three handlers are gated by isSelecting, and MouseDown also by
            // _canStartSelection, which the timer below sets.
            this.MouseDown += ScreenRecordingWindow_MouseDown;
            this.MouseUp += ScreenRecordingWindow_MouseUp;
            this.MouseMove += ScreenRecordingWindow_MouseMove;
            // Add delay before enabling selection to prevent accidental capture
            // of the mouse-up from clicking the screen selector window
            DispatcherTimer delayTimer = new DispatcherTimer();
            delayTimer.Interval = TimeSpan.FromMilliseconds(500);
            // The tick handler stops its own timer, so it fires once and only flips the flag a
            // single time.
            delayTimer.Tick += (s, e) =>
            {
                _canStartSelection = true;
                delayTimer.Stop();
                LogToFile("Selection now enabled");
            };
            delayTimer.Start();
            LogToFile("Selection will be enabled in 500ms");
        }

        /// <summary>
        /// Standalone constructor: the same sequence as the page version, but with no page, so a
        /// cancelled screen choice closes the window and a finished recording is reported through
        /// RecordingCompleted.
        /// </summary>
        public ScreenRecordingWindow()
        {
            AttachScreenRecordingPage = null;
            PackagePage = null;
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                _selectedScreen = ShowScreenSelector();
                if (_selectedScreen == null)
                {
                    Close();
                    return;
                }
            }
            else
               _selectedScreen = Screen.PrimaryScreen;
            InitializeComponent();
            this.DataContext = this;
            _speechListener = new Listener();
            SetToolbarPausedMode();
            SetScreen();

            // Use selected screen's resolution instead of app's logical resolution
            var selectedBounds = _selectedScreen.Bounds;
            LogToFile($"[Standalone] Selected screen bounds: Left={selectedBounds.Left}, Top={selectedBounds.Top}, Width={selectedBounds.Width}, Height={selectedBounds.Height}");

            // Set window to match the selected screen exactly
            this.Left = selectedBounds.Left;
            this.Top = selectedBounds.Top;
            this.Width = selectedBounds.Width;
            this.Height = selectedBounds.Height;
            this.Topmost = true;

            this.MouseDown += ScreenRecordingWindow_MouseDown;
            this.MouseUp += ScreenRecordingWindow_MouseUp;
            this.MouseMove += ScreenRecordingWindow_MouseMove;
            // Add delay before enabling selection to prevent accidental capture
            // of the mouse-up from clicking the screen selector window
            DispatcherTimer delayTimer = new DispatcherTimer();
            delayTimer.Interval = TimeSpan.FromMilliseconds(500);
            delayTimer.Tick += (s, e) =>
            {
                _canStartSelection = true;
                delayTimer.Stop();
                LogToFile("Selection now enabled");
            };
            delayTimer.Start();
            LogToFile("[Standalone] Selection will be enabled in 500ms");
        }

        /// <summary>
        /// Shows the screen selector overlay and waits for user to click a monitor
        /// </summary>
        private System.Windows.Forms.Screen ShowScreenSelector()
        {
            LogToFile("Showing screen selector for multiple monitors");

            // Create selector windows for each screen
            _selectorWindows = new List<ScreenSelectorWindow>();
            ScreenSelectorWindow clickedWindow = null;

            // One numbered ScreenSelectorWindow is shown per monitor; every click handler writes
            // to the same captured local clickedWindow, so the last window clicked wins.
            for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
            {
                var screen = System.Windows.Forms.Screen.AllScreens[i];
                var selectorWindow = new ScreenSelectorWindow(screen, i + 1);
                selectorWindow.ScreenClicked += (sender, e) =>
                {
                    clickedWindow = sender as ScreenSelectorWindow;
                };
                _selectorWindows.Add(selectorWindow);
                selectorWindow.Show();

                LogToFile($"  Selector window {i + 1} shown on screen: {screen.Bounds.Left},{screen.Bounds.Top} {screen.Bounds.Width}x{screen.Bounds.Height}");
            }

            // Block until user clicks a screen
            LogToFile("Waiting for user to click a screen...");
            // The loop polls every 50 ms with no timeout; the click handler can only run on this
            // same UI thread, so the loop relies on App.DoEventsWPF to let it through while the
            // constructor is still on the stack.
            while (clickedWindow == null)
            {
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(50);
            }

            // The returned Screen comes from the clicked window's SelectedScreen, not from the
            // AllScreens index used to create it.
            var selectedScreen = clickedWindow.SelectedScreen;
            LogToFile($"User selected screen: {selectedScreen.Bounds.Left},{selectedScreen.Bounds.Top}");

            // Update visuals on all windows FIRST (before moving main window)
            foreach (var window in _selectorWindows)
            {
                // The selector windows are not closed here; they stay up in their selected or
                // non-selected look until CloseAllSelectorWindows runs on one of the exit paths.
                if (window == clickedWindow)
                {
                    window.SetAsSelected();
                    LogToFile($"Selected screen set to recording mode");
                }
                else
                {
                    window.SetAsNonSelected();
                    LogToFile($"Non-selected screen dimmed");
                }
            }

            // DON'T close selector windows yet - keep main window on primary screen
            // until recording finishes

            return selectedScreen;
        }

        /// <summary>
        /// Closes every selector window, logging per-window errors without stopping the loop, then
        /// sets the list to null so later calls from other exit paths do nothing.
        /// </summary>
        private void CloseAllSelectorWindows()
        {
            if (_selectorWindows != null)
            {
                LogToFile($"Closing {_selectorWindows.Count} selector windows");
                foreach (var window in _selectorWindows)
                {
                    try
                    {
                        window.Topmost = false;
                        window.Hide();
                        if (window.IsVisible)
                        {
                            window.Close();
                        }
                        LogToFile($"Selector window closed");
                    }
                    catch (Exception ex)
                    {
                        LogToFile($"Error closing selector window: {ex.Message}");
                    }
                }
                _selectorWindows = null;

                // Force UI update to ensure windows are fully closed
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(100);

                LogToFile($"All selector windows closed and events processed");
            }
        }

        private void SetScreen()
        {
            // These values are provisional: ConfirmSelection replaces both with the pixel size of
            // the dragged region before any recording starts.
            ScreenWidth = System.Convert.ToInt32(App.ScreenWidth);
            ScreenHeight = System.Convert.ToInt32(App.ScreenHeight);
        }

        /// <summary>
        /// Cancels before recording: the preview timer and microphone monitor are released, the
        /// selector windows go before the overlay is hidden and closed, the main window is restored
        /// after that, and the page Cancel runs last.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            LogToFile("CloseButton_Click called");

            // Stop preview timer
            if (_PreviewTimer != null)
            {
                _PreviewTimer.Stop();
                _PreviewTimer = null;
            }

            // Stop audio monitoring
            StopAudioMonitoring();

            // Close selector windows FIRST (main window needs to come forward)
            CloseAllSelectorWindows();

            // Hide and close window
            this.Topmost = false;
            this.Hide();

            // Process events to ensure window closes
            App.DoEventsWPF();
            System.Threading.Thread.Sleep(100);

            // Close the window
            this.Close();

            LogToFile("Recording window closed");

            // Give UI time to fully close all windows before restoring main
            App.DoEventsWPF();
            System.Threading.Thread.Sleep(200);

            // Restore main window LAST (after selector windows are closed)
            App.MainAppWindow.Max();
            LogToFile("Main window restored");

            // Process events to ensure main window shows
            App.DoEventsWPF();
            System.Threading.Thread.Sleep(100);

            LogToFile("Calling Cancel");
            AttachScreenRecordingPage?.Cancel();
        }

        private void ScreenRecordingWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Once a region is confirmed isSelecting stays false, so this returns on every later
            // click.
            if (!isSelecting) return;
            if (!_canStartSelection)
            {
                LogToFile("MouseDown ignored - selection not yet enabled");
                return;
            }

            // The red rectangle starts at zero size at the click point and grows in MouseMove;
            // each accepted MouseDown adds a new rectangle to canvas.
            startPoint = e.GetPosition(this);
            LogToFile($"Start point set at: {startPoint.X}, {startPoint.Y}");

            rect = new System.Windows.Shapes.Rectangle
            {
                Stroke = Brushes.Red,
                StrokeThickness = 3,
                Width = 0,
                Height = 0
            };
            canvas.Children.Add(rect);
            Canvas.SetLeft(rect, startPoint.X);
            Canvas.SetTop(rect, startPoint.Y);
            _firstPointSet = true;

            // Capture mouse to continue receiving events even when dragging
            canvas.CaptureMouse();
        }

        private void ScreenRecordingWindow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!isSelecting || !_firstPointSet || rect == null) return;

            // Min and Abs make dragging in any direction work: start (300,200) and current
            // (100,250) give left 100, top 200, width 200, height 50.
            Point currentPoint = e.GetPosition(this);

            double x = Math.Min(startPoint.X, currentPoint.X);
            double y = Math.Min(startPoint.Y, currentPoint.Y);
            double width = Math.Abs(currentPoint.X - startPoint.X);
            double height = Math.Abs(currentPoint.Y - startPoint.Y);

            Canvas.SetLeft(rect, x);
            Canvas.SetTop(rect, y);
            rect.Width = width;
            rect.Height = height;
        }

        private void ScreenRecordingWindow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!isSelecting || !_firstPointSet || rect == null) return;

            // Release mouse capture
            canvas.ReleaseMouseCapture();

            Point endPoint = e.GetPosition(this);
            LogToFile($"End point set at: {endPoint.X}, {endPoint.Y}");

            ConfirmSelection(endPoint);
        }

        private void ConfirmSelection(Point endPoint)
        {
            // Same normalization as MouseMove, so the region is the same whichever corner the drag
            // ended on.
            double left = Math.Min(startPoint.X, endPoint.X);
            double top = Math.Min(startPoint.Y, endPoint.Y);
            double width = Math.Abs(endPoint.X - startPoint.X);
            double height = Math.Abs(endPoint.Y - startPoint.Y);

            // Minimum size check - smaller selections might cause FFmpeg issues
            if (width < 100 || height < 100)
            {
                // A region under 100 units on either side removes the rectangle and clears
                // _firstPointSet but leaves isSelecting true, so the user just drags again.
                LogToFile($"Selection too small ({width}x{height}), resetting");
                if (rect != null)
                {
                    canvas.Children.Remove(rect);
                    rect = null;
                }
                _firstPointSet = false;
                return;
            }
            
            LogToFile($"Selection confirmed: {width}x{height}");

            // Convert to screen coordinates
            Point p = new Point(left, top);
            // PointToScreen converts window-relative coordinates to physical screen pixels, which
            // gdigrab needs for its offset. Width and height are taken from the converted opposite
            // corner, so they are in physical pixels too.
            Point screenPoint = this.PointToScreen(p);
            Point screenEndPoint = this.PointToScreen(new Point(left + width, top + height));

            RecordLeft = (int)screenPoint.X;
            RecordTop = (int)screenPoint.Y;
            // The int casts truncate toward zero, and odd sizes are reduced by one because libx264
            // with yuv420p needs even dimensions; for example corners at (150,75) and (1351.5,976)
            // give 1201 then 1200 wide and 901 then 900 high.
            ScreenWidth = (int)(screenEndPoint.X - screenPoint.X);
            // Ensure even width
            if (ScreenWidth % 2 != 0) ScreenWidth--;
            ScreenHeight = (int)(screenEndPoint.Y - screenPoint.Y);
            // Ensure even height
            if (ScreenHeight % 2 != 0) ScreenHeight--;

            // Remove selection rectangle
            if (rect != null)
            {
                canvas.Children.Remove(rect);
                rect = null;
            }

            // From here the three selection mouse handlers return immediately.
            isSelecting = false;
            _firstPointSet = false;

            // Make window click-through so user can interact with the app they want to record
            overlayGrid.IsHitTestVisible = false; // Disable hit testing on overlay

            // Hide instructions
            InstructionsPanel.Visibility = Visibility.Collapsed;

            // Create a cut-out visual to show the recording area with border
            CreateRecordingAreaCutout(left, top, width, height);

            // Position and show toolbar panel
            PositionToolbarPanel();
            // The placement call just above reads the RecordArea fields, so it has to follow
            // CreateRecordingAreaCutout.
            ToolbarPanel.Visibility = Visibility.Visible;

            // Start audio monitoring FIRST, then preview timer
            StartAudioMonitoring();

            // Start preview timer for audio levels
            _PreviewTimer = new DispatcherTimer();
            // The preview timer only reads _CurrentAudioLevel, which the monitor started just
            // before keeps updating, and redraws both meters ten times a second.
            _PreviewTimer.Interval = TimeSpan.FromMilliseconds(100);
            _PreviewTimer.Tick += PreviewTimer_Tick;
            _PreviewTimer.Start();
        }

        /// <summary>
        /// Stores the region for panel layout and adds two rectangles: a transparent one with no
        /// stroke, which StartRecording_Click later finds and removes by exactly that combination,
        /// and a red border grown by the stroke thickness on every side; a WPF Rectangle draws its
        /// stroke inside its own bounds, so for an 800-wide region the 804-wide border at left
        /// minus 2 keeps its 2-unit band just outside the captured pixels.
        /// </summary>
        private void CreateRecordingAreaCutout(double left, double top, double width, double height)
        {
            // Store recording area bounds for panel positioning
            RecordAreaLeft = left;
            RecordAreaTop = top;
            RecordAreaWidth = width;
            RecordAreaHeight = height;

            // Create a transparent rectangle to show the recording area
            var cutoutRect = new System.Windows.Shapes.Rectangle
            {
                Fill = Brushes.Transparent,
                Width = width,
                Height = height
            };
            Canvas.SetLeft(cutoutRect, left);
            Canvas.SetTop(cutoutRect, top);
            canvas.Children.Add(cutoutRect);

            // Add a visible border around the recording area (2px red)
            double borderThickness = 2;
            var borderRect = new System.Windows.Shapes.Rectangle
            {
                Stroke = Brushes.Red,
                StrokeThickness = borderThickness,
                Width = width + (borderThickness * 2),
                Height = height + (borderThickness * 2),
                Fill = Brushes.Transparent
            };
            Canvas.SetLeft(borderRect, left - borderThickness);
            Canvas.SetTop(borderRect, top - borderThickness);
            canvas.Children.Add(borderRect);
        }

        private void StartRecording_Click(object sender, RoutedEventArgs e)
        {
            // Stop preview timer FIRST to stop updating audio meter
            if (_PreviewTimer != null)
            {
                _PreviewTimer.Stop();
                _PreviewTimer = null;
            }

            // Hide the toolbar panel during recording
            ToolbarPanel.Visibility = Visibility.Collapsed;

            // Hide instructions panel
            InstructionsPanel.Visibility = Visibility.Collapsed;

            // Remove the transparent cut-out rectangle (no stroke) but keep the red border
            var existingRects = canvas.Children.OfType<System.Windows.Shapes.Rectangle>().ToList();

            // Brushes.Transparent returns the same shared instance each time, so reference
            // comparison matches the cutout rectangle, while the border is kept because its Stroke
            // is red.
            foreach (var r in existingRects.Where(r => r.Fill == Brushes.Transparent && r.Stroke == null))
            {
                canvas.Children.Remove(r);
            }

            // Make window background completely transparent
            this.Background = Brushes.Transparent;

            // Position timer panel outside the recording region
            PositionTimerPanel();

            // Add timer panel to the panel canvas (separate from overlay so hit testing works)
            if (!panelCanvas.Children.Contains(TimerPanel))
            {
                panelCanvas.Children.Add(TimerPanel);
            }
            // TimerPanel sits on panelCanvas rather than the overlay canvas, whose grid stopped
            // hit testing in ConfirmSelection, so the panel still gets the clicks for its buttons
            // and dragging.
            TimerPanel.Visibility = Visibility.Visible;

            // Allow mouse events to process so panels are visible immediately
            App.DoEventsWPF();

            // Small delay to ensure panel is rendered and visible
            System.Threading.Thread.Sleep(300);
            
            // Do NOT touch the main app window - leave it in whatever state it was
            // The recording will capture only the selected screen area

            StartRecordingTimer();
        }

        /// <summary>
        /// Tries placements for a 350x450 panel in a fixed order (below, above, right, left, then
        /// four corners that must not overlap the region) and finally clamps the result into the
        /// window. Example in a 1920x1080 window with the region at (100,100) sized 800x500: below
        /// needs 1090 &lt; 1080 and fails, above needs -370 &gt; 20 and fails, right needs 1290
        /// &lt; 1920 and succeeds with left 920 and top 100+250-225 = 125.
        /// </summary>
        private void PositionTimerPanel()
        {
            double panelWidth = 350; // Width of the timer panel
            double panelHeight = 450; // Height of the timer panel
            double margin = 20; // Spacing from recording area

            double left = 0;
            double top = 0;
            bool positionFound = false;

            // Try to position below the recording area
            if (!positionFound && RecordAreaTop + RecordAreaHeight + margin + panelHeight + margin < this.Height)
            {
                left = RecordAreaLeft + (RecordAreaWidth / 2) - (panelWidth / 2);
                top = RecordAreaTop + RecordAreaHeight + margin;

                // Ensure panel is fully on screen
                if (left >= margin && left + panelWidth + margin <= this.Width)
                {
                    positionFound = true;
                    LogToFile($"Timer positioned below: left={left}, top={top}");
                }
            }

            // Try to position above the recording area
            if (!positionFound && RecordAreaTop - margin - panelHeight > margin)
            {
                left = RecordAreaLeft + (RecordAreaWidth / 2) - (panelWidth / 2);
                top = RecordAreaTop - margin - panelHeight;

                if (left >= margin && left + panelWidth + margin <= this.Width)
                {
                    positionFound = true;
                    LogToFile($"Timer positioned above: left={left}, top={top}");
                }
            }

            // Try to position to the right of the recording area
            if (!positionFound && RecordAreaLeft + RecordAreaWidth + margin + panelWidth + margin < this.Width)
            {
                left = RecordAreaLeft + RecordAreaWidth + margin;
                top = RecordAreaTop + (RecordAreaHeight / 2) - (panelHeight / 2);

                // Ensure panel is fully on screen
                top = Math.Max(margin, Math.Min(top, this.Height - panelHeight - margin));
                positionFound = true;
                LogToFile($"Timer positioned right: left={left}, top={top}");
            }

            // Try to position to the left of the recording area
            if (!positionFound && RecordAreaLeft - margin - panelWidth > margin)
            {
                left = RecordAreaLeft - margin - panelWidth;
                top = RecordAreaTop + (RecordAreaHeight / 2) - (panelHeight / 2);
                top = Math.Max(margin, Math.Min(top, this.Height - panelHeight - margin));
                positionFound = true;
                LogToFile($"Timer positioned left: left={left}, top={top}");
            }

            // Fallback: Try top-left corner
            if (!positionFound)
            {
                left = margin;
                top = margin;
                // Corner candidates are checked against the whole recording region with
                // RectsOverlap; the first that does not overlap is used.
                if (!RectsOverlap(left, top, panelWidth, panelHeight, RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Timer positioned fallback (top-left): left={left}, top={top}");
                }
            }

            // Fallback: Try bottom-right corner
            if (!positionFound)
            {
                left = this.Width - panelWidth - margin;
                top = this.Height - panelHeight - margin;
                if (!RectsOverlap(left, top, panelWidth, panelHeight, RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Timer positioned fallback (bottom-right): left={left}, top={top}");
                }
            }

            // Fallback: Try top-right corner
            if (!positionFound)
            {
                left = this.Width - panelWidth - margin;
                top = margin;
                if (!RectsOverlap(left, top, panelWidth, panelHeight, RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Timer positioned fallback (top-right): left={left}, top={top}");
                }
            }

            // Fallback: Try bottom-left corner
            if (!positionFound)
            {
                left = margin;
                top = this.Height - panelHeight - margin;
                if (!RectsOverlap(left, top, panelWidth, panelHeight, RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Timer positioned fallback (bottom-left): left={left}, top={top}");
                }
            }

            // Last resort: position at top-left even if it might overlap slightly
            if (!positionFound)
            {
                left = margin;
                top = margin;
                LogToFile($"Timer positioned last resort (top-left, may overlap): left={left}, top={top}");
            }

            // Ensure panel is within window bounds
            left = Math.Max(0, Math.Min(left, this.Width - panelWidth));
            top = Math.Max(0, Math.Min(top, this.Height - panelHeight));

            Canvas.SetLeft(TimerPanel, left);
            Canvas.SetTop(TimerPanel, top);

            LogToFile($"Timer panel final position: left={left}, top={top}, panel size: {panelWidth}x{panelHeight}");
        }

        /// <summary>
        /// Returns true when the rectangles share any area; edges that only touch count as not
        /// overlapping, so a panel from 0 to 100 and a region starting at 100 do not overlap.
        /// </summary>
        private bool RectsOverlap(double left1, double top1, double width1, double height1,
            double left2, double top2, double width2, double height2)
        {
            return !(left1 + width1 <= left2 ||
                     left2 + width2 <= left1 ||
                     top1 + height1 <= top2 ||
                     top2 + height2 <= top1);
        }

        /// <summary>
        /// Same placement order and clamping as PositionTimerPanel, with a 500x200 panel. Example
        /// in a 1920x1080 window with the region at (100,100) sized 800x500: below needs 840 &lt;
        /// 1080, left is 100+400-250 = 250, and 250+500+20 = 770 fits, so the toolbar goes at (250,
        /// 620).
        /// </summary>
        private void PositionToolbarPanel()
        {
            double panelWidth = 500; // Width of the toolbar panel (two rows now)
            double panelHeight = 200; // Height of the toolbar panel (two rows now)
            double margin = 20; // Spacing from recording area

            double left = 0;
            double top = 0;
            bool positionFound = false;

            // Try to position BELOW the recording area (preferred now)
            if (!positionFound && RecordAreaTop + RecordAreaHeight + margin + panelHeight + margin < this.Height)
            {
                left = RecordAreaLeft + (RecordAreaWidth / 2) - (panelWidth / 2);
                top = RecordAreaTop + RecordAreaHeight + margin;

                // Ensure panel is fully on screen
                if (left >= margin && left + panelWidth + margin <= this.Width)
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned below: left={left}, top={top}");
                }
            }

            // Try to position ABOVE the recording area
            if (!positionFound && RecordAreaTop - margin - panelHeight > margin)
            {
                left = RecordAreaLeft + (RecordAreaWidth / 2) - (panelWidth / 2);
                top = RecordAreaTop - margin - panelHeight;

                if (left >= margin && left + panelWidth + margin <= this.Width)
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned above: left={left}, top={top}");
                }
            }

            // Try to position to the right of the recording area
            if (!positionFound && RecordAreaLeft + RecordAreaWidth + margin + panelWidth + margin < this.Width)
            {
                left = RecordAreaLeft + RecordAreaWidth + margin;
                top = RecordAreaTop + (RecordAreaHeight / 2) - (panelHeight / 2);

                // Ensure panel is fully on screen
                top = Math.Max(margin, Math.Min(top, this.Height - panelHeight - margin));
                positionFound = true;
                LogToFile($"Toolbar positioned right: left={left}, top={top}");
            }

            // Try to position to the left of the recording area
            if (!positionFound && RecordAreaLeft - margin - panelWidth > margin)
            {
                left = RecordAreaLeft - margin - panelWidth;
                top = RecordAreaTop + (RecordAreaHeight / 2) - (panelHeight / 2);
                top = Math.Max(margin, Math.Min(top, this.Height - panelHeight - margin));
                positionFound = true;
                LogToFile($"Toolbar positioned left: left={left}, top={top}");
            }

            // Fallback: Try top-left corner
            if (!positionFound)
            {
                left = margin;
                top = margin;
                if (!RectsOverlap(left, top, panelWidth, panelHeight, RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned fallback (top-left): left={left}, top={top}");
                }
            }

            // Fallback: Try bottom-right corner
            if (!positionFound)
            {
                left = this.Width - panelWidth - margin;
                top = this.Height - panelHeight - margin;
                if (!RectsOverlap(left, top, panelWidth, panelHeight, RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned fallback (bottom-right): left={left}, top={top}");
                }
            }

            // Fallback: Try top-right corner
            if (!positionFound)
            {
                left = this.Width - panelWidth - margin;
                top = margin;
                if (!RectsOverlap(left, top, panelWidth, panelHeight, RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned fallback (top-right): left={left}, top={top}");
                }
            }

            // Fallback: Try bottom-left corner
            if (!positionFound)
            {
                left = margin;
                top = this.Height - panelHeight - margin;
                if (!RectsOverlap(left, top, panelWidth, panelHeight, RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned fallback (bottom-left): left={left}, top={top}");
                }
            }

            // Last resort: position at top-left even if it might overlap slightly
            if (!positionFound)
            {
                left = margin;
                top = margin;
                LogToFile($"Toolbar positioned last resort (top-left, may overlap): left={left}, top={top}");
            }

            // Ensure panel is within window bounds
            left = Math.Max(0, Math.Min(left, this.Width - panelWidth));
            top = Math.Max(0, Math.Min(top, this.Height - panelHeight));

            Canvas.SetLeft(ToolbarPanel, left);
            Canvas.SetTop(ToolbarPanel, top);

            LogToFile($"Toolbar panel final position: left={left}, top={top}, panel size: {panelWidth}x{panelHeight}");
        }

        private string GetNewVideoFilePath()
        {
            // One GUID names both the temp folder passed to App.GetTempPath and the file, and the
            // two are joined by plain concatenation, so the path App.GetTempPath returns must end
            // with a separator.
            string sGUID = App.GetNewGUID();
            string extension = ".mp4";
            return App.GetTempPath(sGUID) + sGUID + extension;
        }

        private string VideoFilePath
        {
            get 
            { 
                return _VideoFilePath;
            }
            set
            {
                _VideoFilePath = value;
            }
        }

        /// <summary>
        /// The log path is created on the first call, in a Logs folder under the application path
        /// with a name stamped to the second, so each window instance writes one file; every
        /// failure is swallowed so logging can never interrupt recording.
        /// </summary>
        private void LogToFile(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(_LogFilePath))
                {
                    string logDir = System.IO.Path.Combine(App.GetAppPath(), "Logs");
                    if (!System.IO.Directory.Exists(logDir))
                    {
                        System.IO.Directory.CreateDirectory(logDir);
                    }
                    _LogFilePath = System.IO.Path.Combine(logDir, $"ScreenRecording_{DateTime.Now:yyyyMMdd_HHmmss}.log");
                }
                // Each entry is one line such as "14:03:07.125 - Timer stopped".
                System.IO.File.AppendAllText(_LogFilePath, $"{DateTime.Now:HH:mm:ss.fff} - {message}\r\n");
            }
            catch { }
        }

        private void StartAudioMonitoring()
        {
            try
            {
                // Release any monitor that is already running
                StopAudioMonitoring();

                // Check if any audio devices are available
                if (WaveInEvent.DeviceCount == 0)
                {
                    LogToFile("No audio input devices found");
                    this.Dispatcher.Invoke(() =>
                    {
                        txtAudioStatus.Text = "No microphone detected";
                        txtAudioStatus.Foreground = Brushes.Red;
                        txtAudioStatusPreview.Text = "No microphone detected";
                        txtAudioStatusPreview.Foreground = Brushes.Red;
                    });
                    return;
                }

                // Get the default audio input device info
                var deviceInfo = WaveInEvent.GetCapabilities(0);
                // Device 0 is used for both the name shown and the meter; the recording itself
                // uses whichever device GetDefaultAudioDevice finds through ffmpeg, which is
                // chosen separately.
                _CurrentAudioDevice = deviceInfo.ProductName;

                LogToFile($"Starting audio monitoring on: {_CurrentAudioDevice}");

                // Start monitoring audio input
                _AudioMonitor = new WaveInEvent()
                {
                    DeviceNumber = 0, // Use default device
                    WaveFormat = new WaveFormat(44100, 1), // 44.1kHz, mono
                    BufferMilliseconds = 50
                };

                // WaveFormat(44100, 1) is 16-bit PCM, which matches the two-byte samples read in
                // AudioMonitor_DataAvailable; a 50 ms buffer holds 2205 samples, or 4410 bytes.
                _AudioMonitor.DataAvailable += AudioMonitor_DataAvailable;
                _AudioMonitor.StartRecording();

                this.Dispatcher.Invoke(() =>
                {
                    txtAudioStatus.Text = $"{_CurrentAudioDevice}";
                    txtAudioStatus.Foreground = Brushes.Lime;
                    txtAudioStatusPreview.Text = $"{_CurrentAudioDevice}";
                    txtAudioStatusPreview.Foreground = Brushes.Lime;
                });

                LogToFile("Audio monitoring started successfully");
            }
            catch (Exception ex)
            {
                LogToFile($"Error starting audio monitoring: {ex.Message}");
                this.Dispatcher.Invoke(() =>
                {
                    txtAudioStatus.Text = "Audio monitoring failed";
                    txtAudioStatus.Foreground = Brushes.Red;
                    txtAudioStatusPreview.Text = "Audio monitoring failed";
                    txtAudioStatusPreview.Foreground = Brushes.Red;
                });
            }
        }

        /// <summary>
        /// Runs on NAudio's capture thread for each buffer; it finds the buffer's peak and only
        /// updates the shared level, leaving all drawing to the UI timers.
        /// </summary>
        private void AudioMonitor_DataAvailable(object sender, WaveInEventArgs e)
        {
            // Calculate audio level (peak)
            float maxLevel = 0;
            for (int i = 0; i < e.BytesRecorded; i += 2)
            {
                // Samples are little-endian: bytes 0x00 then 0x40 make 16384, which normalizes to
                // 0.5, and -32768 gives the maximum of 1.0.
                short sample = (short)((e.Buffer[i + 1] << 8) | e.Buffer[i]);
                float normalized = Math.Abs(sample / 32768f);
                if (normalized > maxLevel)
                    maxLevel = normalized;
            }

            // Exponential smoothing keeps the meter from flickering: starting at 0 with a steady
            // 0.5 peak, the level goes 0.15, 0.255, 0.3285 and approaches 0.5.
            _CurrentAudioLevel = _CurrentAudioLevel * 0.7f + maxLevel * 0.3f; // Smooth the value
        }

        /// <summary>
        /// Releases the monitor: recording stops before the handler is detached and the device is
        /// disposed, and the field is set to null so calling this again does nothing.
        /// </summary>
        private void StopAudioMonitoring()
        {
            try
            {
                if (_AudioMonitor != null)
                {
                    _AudioMonitor.StopRecording();
                    _AudioMonitor.DataAvailable -= AudioMonitor_DataAvailable;
                    _AudioMonitor.Dispose();
                    _AudioMonitor = null;
                    LogToFile("Audio monitoring stopped");
                }
            }
            catch (Exception ex)
            {
                LogToFile($"Error stopping audio monitoring: {ex.Message}");
            }
        }

        /// <summary>
        /// Scales the level onto two bars and colours both the same way: level 0.6 gives a 150-wide
        /// yellow toolbar bar and a 120-wide preview bar, above 0.8 is red and 0.5 or less is lime.
        /// </summary>
        private void UpdateAudioLevelMeter()
        {
            try
            {
                // Update toolbar audio level meter (horizontal bar)
                // Max width is 250, so scale accordingly
                double maxWidth = 250;
                double meterWidth = _CurrentAudioLevel * maxWidth;
                AudioLevelMeter.Width = meterWidth;

                // Color based on level
                Brush meterColor;
                if (_CurrentAudioLevel > 0.8f)
                {
                    meterColor = Brushes.Red;
                }
                else if (_CurrentAudioLevel > 0.5f)
                {
                    meterColor = Brushes.Yellow;
                }
                else
                {
                    meterColor = Brushes.Lime;
                }

                AudioLevelMeter.Fill = meterColor;

                // Update preview audio meter too
                double previewMaxWidth = 200;
                double previewMeterWidth = _CurrentAudioLevel * previewMaxWidth;
                AudioLevelMeterPreview.Width = previewMeterWidth;
                AudioLevelMeterPreview.Fill = meterColor;
            }
            catch { }
        }

        /// <summary>
        /// Tears the whole recording window down as Cancel would, including an active recording
        /// timer, before opening the sound settings, so the Topmost overlay is gone by the time the
        /// settings window appears.
        /// </summary>
        private void MicrophoneProperties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LogToFile("Opening microphone properties - cancelling recording window");

                // Stop any recording timers/monitors
                if (_PreviewTimer != null)
                {
                    _PreviewTimer.Stop();
                    _PreviewTimer = null;
                }
                if (_RecordingTimer != null)
                {
                    _RecordingTimer.Stop();
                    _RecordingTimer = null;
                }
                StopAudioMonitoring();

                // Close selector windows FIRST (main window needs to come forward)
                CloseAllSelectorWindows();

                // Hide and close window
                this.Topmost = false;
                this.Hide();

                // Process events to ensure window closes
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(100);

                // Close the window
                this.Close();

                // Restore main window
                App.MainAppWindow.Max();
                LogToFile("Main window restored");

                // Process events to ensure main window shows
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(100);

                // Cancel the original recording flow (if initiated from upload)
                AttachScreenRecordingPage?.Cancel();

                // Give UI time to settle
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(200);

                // Now open Windows microphone settings
                LogToFile("Opening microphone properties dialog");
                // Starts the Windows Control Panel with the mmsys.cpl sound applet; if that
                // throws, the catch logs it and shows a message box.
                Process.Start("control", "mmsys.cpl,,1");
            }
            catch (Exception ex)
            {
                LogToFile($"Error opening microphone properties: {ex.Message}");
                System.Windows.MessageBox.Show($"Could not open microphone settings: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Starts a drag; capturing the mouse on the panel keeps move and up events arriving even
        /// when the pointer outruns the panel, and Handled stops the click reaching the controls
        /// underneath.
        /// </summary>
        private void TimerPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDraggingTimerPanel = true;
            _timerPanelDragStart = e.GetPosition(canvas);
            TimerPanel.CaptureMouse();
            e.Handled = true;
        }

        private void TimerPanel_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_isDraggingTimerPanel)
            {
                Point currentPos = e.GetPosition(canvas);
                double deltaX = currentPos.X - _timerPanelDragStart.X;
                double deltaY = currentPos.Y - _timerPanelDragStart.Y;

                // Applies only the movement since the last event: a drag start at (100,100) and a
                // move to (110,95) shift the panel by +10 and -5.
                double newLeft = Canvas.GetLeft(TimerPanel) + deltaX;
                double newTop = Canvas.GetTop(TimerPanel) + deltaY;

                Canvas.SetLeft(TimerPanel, newLeft);
                Canvas.SetTop(TimerPanel, newTop);

                _timerPanelDragStart = currentPos;
                e.Handled = true;
            }
        }

        private void TimerPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDraggingTimerPanel)
            {
                _isDraggingTimerPanel = false;
                TimerPanel.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        private void ToolbarPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same drag pattern as the timer panel, with separate state, so the two panels can be
            // dragged independently.
            _isDraggingToolbarPanel = true;
            _toolbarPanelDragStart = e.GetPosition(canvas);
            ToolbarPanel.CaptureMouse();
            e.Handled = true;
        }

        private void ToolbarPanel_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_isDraggingToolbarPanel)
            {
                Point currentPos = e.GetPosition(canvas);
                double deltaX = currentPos.X - _toolbarPanelDragStart.X;
                double deltaY = currentPos.Y - _toolbarPanelDragStart.Y;

                double newLeft = Canvas.GetLeft(ToolbarPanel) + deltaX;
                double newTop = Canvas.GetTop(ToolbarPanel) + deltaY;

                Canvas.SetLeft(ToolbarPanel, newLeft);
                Canvas.SetTop(ToolbarPanel, newTop);

                _toolbarPanelDragStart = currentPos;
                e.Handled = true;
            }
        }

        private void ToolbarPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDraggingToolbarPanel)
            {
                _isDraggingToolbarPanel = false;
                ToolbarPanel.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        // Make window click-through using Win32 API
        private void MakeWindowClickThrough()
        {
            try
            {
                var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                // ORs both flags into the existing extended style, leaving all other bits as they
                // were.
                SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT | WS_EX_LAYERED);
                LogToFile("Window made click-through");
            }
            catch (Exception ex)
            {
                LogToFile($"Error making window click-through: {ex.Message}");
            }
        }

        // Restore window interaction (call this after recording stops if needed)
        private void RestoreWindowInteraction()
        {
            try
            {
                var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                // Clears only WS_EX_TRANSPARENT; WS_EX_LAYERED stays set.
                SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle & ~WS_EX_TRANSPARENT);
                LogToFile("Window interaction restored");
            }
            catch (Exception ex)
            {
                LogToFile($"Error restoring window interaction: {ex.Message}");
            }
        }


        /// <summary>
        /// Starts the first segment: new file path, pause state reset, a 250 ms UI timer, StartTime
        /// for the clock, the meter monitor, then ffmpeg.
        /// </summary>
        private void StartRecordingTimer()
        {
            VideoFilePath = GetNewVideoFilePath();
            LogToFile($"StartRecordingTimer called");
            SetToolbarRecordingMode();
            _isPaused = false;
            _videoSegments.Clear();
            _elapsedBeforePause = TimeSpan.Zero;

            _RecordingTimer = new DispatcherTimer();
            _RecordingTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            _RecordingTimer.Tick += RecordingTimer_Tick;
            _RecordingTimer.Start();
            StartTime = DateTime.Now;

            StartAudioMonitoring();
            StartFFmpegRecording();
        }
        
        /// <summary>
        /// Runs ffmpeg's DirectShow device listing and returns the first quoted name after the
        /// audio section header, or null when ffmpeg.exe is missing, nothing matches or anything
        /// throws; null makes the recording video-only.
        /// </summary>
        private string GetDefaultAudioDevice()
        {
            try
            {
                string ffmpegPath = System.IO.Path.Combine(App.GetAppPath(), "converter", "ffmpeg.exe");
                if (!System.IO.File.Exists(ffmpegPath))
                    return null;
                
                // Use ffmpeg -list_devices to find audio devices
                using (var listProcess = Process.Start(new ProcessStartInfo
                {
                    FileName = ffmpegPath,
                    Arguments = "-list_devices true -f dshow -i dummy",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                }))
                {
                    // ffmpeg writes the device list to stderr and then exits because "dummy" is
                    // not a real input, so reading stderr to the end collects the whole list.
                    string output = listProcess.StandardError.ReadToEnd();
                    listProcess.WaitForExit(3000);
                    
                    // Parse output for audio device names
                    // Format: [dshow @ ...] "Device Name" (audio)
                    LogToFile("FFmpeg audio devices:");
                    LogToFile(output);
                    
                    // Find the first audio device
                    string[] lines = output.Split('\n');
                    bool inAudioSection = false;
                    foreach (var line in lines)
                    {
                        if (line.Contains("DirectShow audio devices"))
                        {
                            inAudioSection = true;
                            continue;
                        }
                        // Alternative name lines are skipped and the text between the first and
                        // last quote is taken, so a line like [dshow @ 0000] "Microphone Array"
                        // (audio) yields Microphone Array.
                        if (inAudioSection && line.Contains("\"") && !line.Contains("Alternative name"))
                        {
                            // Extract device name between quotes
                            int start = line.IndexOf('"');
                            int end = line.LastIndexOf('"');
                            if (start >= 0 && end > start)
                            {
                                string deviceName = line.Substring(start + 1, end - start - 1);
                                LogToFile($"Found audio device: {deviceName}");
                                return deviceName;
                            }
                        }
                    }
                    
                    LogToFile("No audio device found in FFmpeg output");
                }
            }
            catch (Exception ex)
            {
                LogToFile($"Error detecting audio device: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Builds the gdigrab command for the stored region at 15 frames per second with libx264
        /// ultrafast and CRF 28, adds an AAC track from the detected dshow device when there is
        /// one, and starts ffmpeg with stdin redirected so it can later be stopped with q.
        /// </summary>
        private void StartFFmpegRecording()
        {
            try
            {
                string ffmpegPath = System.IO.Path.Combine(App.GetAppPath(), "converter", "ffmpeg.exe");
                
                if (!System.IO.File.Exists(ffmpegPath))
                {
                    throw new System.IO.FileNotFoundException($"FFmpeg not found at: {ffmpegPath}");
                }

                // Auto-detect audio device
                string audioDevice = GetDefaultAudioDevice();

                string arguments;
                if (!string.IsNullOrEmpty(audioDevice))
                {
                    // Quotes inside the device name are backslash-escaped so the audio= argument
                    // stays one quoted token; -y lets ffmpeg overwrite the target path.
                    LogToFile($"Recording with audio device: {audioDevice}");
                    // Record both screen and audio
                    arguments = $"-f gdigrab -framerate 15 -offset_x {RecordLeft} -offset_y {RecordTop} " +
                               $"-video_size {ScreenWidth}x{ScreenHeight} -i desktop " +
                               $"-f dshow -i audio=\"{audioDevice.Replace("\"", "\\\"")}\" " +
                               $"-c:v libx264 -preset ultrafast -crf 28 " +
                               $"-c:a aac -b:a 128k " +
                               $"-pix_fmt yuv420p -y \"{VideoFilePath}\"";
                }
                else
                {
                    LogToFile("No audio device found, recording video only");
                    arguments = $"-f gdigrab -framerate 15 -offset_x {RecordLeft} -offset_y {RecordTop} " +
                               $"-video_size {ScreenWidth}x{ScreenHeight} -i desktop " +
                               $"-c:v libx264 -preset ultrafast -crf 28 " +
                               $"-pix_fmt yuv420p -y \"{VideoFilePath}\"";
                }

                _FFmpegProcess = new Process();
                _FFmpegProcess.StartInfo.FileName = ffmpegPath;
                _FFmpegProcess.StartInfo.Arguments = arguments;
                _FFmpegProcess.StartInfo.UseShellExecute = false;
                _FFmpegProcess.StartInfo.CreateNoWindow = true;
                _FFmpegProcess.StartInfo.RedirectStandardInput = true;
                _FFmpegProcess.StartInfo.RedirectStandardError = true;
                _FFmpegProcess.StartInfo.RedirectStandardOutput = true;
                // Only stderr is read, line by line, into _FFmpegOutput; ffmpeg writes its
                // progress and errors there.
                _FFmpegProcess.ErrorDataReceived += (sender, e) => 
                { 
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        _FFmpegOutput.AppendLine(e.Data);
                    }
                };
                _FFmpegProcess.Start();
                _FFmpegProcess.BeginErrorReadLine();
            }
            catch (Exception ex)
            {
                // A failure here is only reported; the timer and meter keep running and the later
                // Stop finds no file and takes its error path.
                System.Windows.MessageBox.Show("Failed to start recording: " + ex.Message, "Recording Error");
            }
        }

        private void SetToolbarPausedMode()
        {
            // Two toolbar modes: paused shows Start and hides Stop, recording does the reverse.
            StartRecordingButton.Visibility = Visibility.Visible;
            StopRecordingButton.Visibility = Visibility.Collapsed;
        }

        private void SetToolbarRecordingMode()
        {
            StartRecordingButton.Visibility = Visibility.Collapsed;
            StopRecordingButton.Visibility = Visibility.Visible;
        }

        private void PreviewTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                UpdateAudioLevelMeter();
            }
            catch { }
        }

        /// <summary>
        /// Any exception in the tick is shown in the timer text instead of being thrown.
        /// </summary>
        private void RecordingTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                txtTimer.Text = CalculateRecordingTime();
                UpdateAudioLevelMeter();
            }
            catch (Exception ex)
            {
                txtTimer.Text = ex.Message;
            }
        }

        private string CalculateRecordingTime()
        {
            // While paused the live part is zero, so the clock freezes; for example 00:01:30
            // before the pause plus 45 s since resume shows 00:02:15.
            TimeSpan currentSegmentElapsed = _isPaused ? TimeSpan.Zero : DateTime.Now - StartTime;
            TimeSpan totalElapsed = _elapsedBeforePause + currentSegmentElapsed;
            string timeFormat = "hh\\:mm\\:ss";
            return totalElapsed.ToString(timeFormat);
        }

        /// <summary>
        /// Stops the clock and meter, stops ffmpeg unless it already stopped on pause, joins
        /// segments when pause was used, then checks the result: a file over 1024 bytes opens the
        /// description panel, anything else shows the ffmpeg output and closes the window.
        /// </summary>
        private void StopRecording_Click(object sender, RoutedEventArgs e)
        {
            LogToFile("=== StopRecording_Click called ===");
            
            string finalVideoPath = VideoFilePath;
            
            // Stop main timer
            if (_RecordingTimer != null)
            {
                _RecordingTimer.Stop();
            }
            LogToFile("Timer stopped");

            // Stop audio monitoring
            StopAudioMonitoring();

            // Update UI FIRST (before quit, which may block during concatenation)
            TimerPanel.Visibility = Visibility.Collapsed;
            SetToolbarPausedMode();
            LogToFile("UI updated");

            // Stop FFmpeg gracefully by sending 'q' to stdin
            // Only if currently recording (not paused - FFmpeg already stopped when paused)
            if (!_isPaused && _FFmpegProcess != null && !_FFmpegProcess.HasExited)
            {
                try
                {
                    LogToFile("Sending 'q' to FFmpeg stdin...");
                    // Writing q to stdin makes ffmpeg finish and write a complete MP4; Kill is
                    // used only if it has not exited after 5 seconds.
                    _FFmpegProcess.StandardInput.WriteLine("q");
                    _FFmpegProcess.StandardInput.Flush();
                    
                    // Wait longer for FFmpeg to finalize the video file
                    LogToFile("Waiting for FFmpeg to exit...");
                    if (!_FFmpegProcess.WaitForExit(5000))
                    {
                        LogToFile("FFmpeg didn't exit gracefully, killing process...");
                        _FFmpegProcess.Kill();
                        _FFmpegProcess.WaitForExit(2000);
                        LogToFile("FFmpeg killed");
                    }
                    else
                    {
                        LogToFile($"FFmpeg exited with code: {_FFmpegProcess.ExitCode}");
                    }
                    
                    // Extra wait for file system to flush
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    LogToFile($"Error stopping FFmpeg: {ex.Message}");
                    try
                    {
                        if (!_FFmpegProcess.HasExited)
                        {
                            _FFmpegProcess.Kill();
                            _FFmpegProcess.WaitForExit(2000);
                        }
                    }
                    catch { }
                }
            }
            else if (_isPaused)
            {
                LogToFile("Recording was paused, FFmpeg already stopped");
            }
            else
            {
                LogToFile("FFmpeg process was null or already exited");
            }

            // Process events so UI updates (e.g. timer panel hidden) are visible
            // before the potentially blocking concatenation below
            App.DoEventsWPF();

            // Handle multiple segments - concatenate if paused/resumed was used
            if (_videoSegments.Count > 0 || _isPaused)
            {
                // Joining is needed whenever a segment was saved by Pause or the recording is
                // still paused; ConcatenateVideoSegments returns the single file unchanged when
                // there is only one.
                LogToFile("Multiple segments detected, concatenating...");
                finalVideoPath = ConcatenateVideoSegments();
            }
            else
            {
                finalVideoPath = VideoFilePath;
            }

            // Check if file exists
            LogToFile($"Checking if file exists: {finalVideoPath}");
            if (System.IO.File.Exists(finalVideoPath))
            {
                var fileInfo = new System.IO.FileInfo(finalVideoPath);
                LogToFile($"File exists! Size: {fileInfo.Length} bytes");
                
                // Files of 1024 bytes or less count as failed recordings and go to the error
                // message.
                if (fileInfo.Length > 1024) // File should have some content
                {
                    LogToFile("File is valid, showing description panel for transcription");
                    
                    // Store the final video path for attaching later
                    _finalVideoPathForAttach = finalVideoPath;
                    
                    // Prepopulate description with timestamp
                    Description = $"Screen recording {DateTime.Now:g}";
                    
                    // Show description panel and start transcription
                    DescriptionPanel.Visibility = Visibility.Visible;
                    // The transcription task is started without being awaited, so this handler
                    // returns and the panel stays open while the task later fills in Description
                    // and the status text.
                    txtTranscriptionStatus.Text = "Transcribing audio...";
                    
                    // Start transcription in background
                    TranscribeVideoAudioAsync(finalVideoPath);
                    return; // Don't close window yet - wait for user to click Attach or Cancel
                }
                else
                {
                    System.Windows.MessageBox.Show($"Recording file is too small ({fileInfo.Length} bytes) — likely no video data.\n\nFile: {finalVideoPath}\n\nFFmpeg output:\n{_FFmpegOutput}", "Recording Error");
                }
            }
            else
            {
                System.Windows.MessageBox.Show($"Recording failed - video file was not created.\n\nFile: {finalVideoPath}\n\nFFmpeg output:\n{_FFmpegOutput}", "Recording Error");
            }

            // Close selector windows and close recording window (only for error paths)
            LogToFile("=== Error path: closing window ===");
            CloseAndRestoreMainWindow();
        }

        private void PauseRecording_Click(object sender, RoutedEventArgs e)
        {
            LogToFile("=== PauseRecording_Click called ===");
            
            if (_isPaused) return;

            _isPaused = true;
            _pauseTime = DateTime.Now;
            // Adds this segment's running time to the total before ffmpeg is stopped; a second
            // Pause while paused returns earlier and adds nothing.
            _elapsedBeforePause += DateTime.Now - StartTime;
            LogToFile($"Elapsed before pause: {_elapsedBeforePause}");
            
            // Stop current timer
            if (_RecordingTimer != null)
            {
                _RecordingTimer.Stop();
            }
            
            // Update UI
            PauseRecordingButton.Visibility = Visibility.Collapsed;
            ResumeRecordingButton.Visibility = Visibility.Visible;
            txtTimer.Foreground = System.Windows.Media.Brushes.Orange;
            txtRecordingStatus.Text = "⋮⋮  PAUSED  ⋮⋮";
            txtRecordingStatus.Foreground = System.Windows.Media.Brushes.Orange;
            
            // Stop current FFmpeg segment and save it
            StopCurrentFFmpegSegment();
            
            // Store current segment path
            if (System.IO.File.Exists(VideoFilePath))
            {
                _videoSegments.Add(VideoFilePath);
                LogToFile($"Added segment to list: {VideoFilePath}");
            }
            
            LogToFile("Recording paused");
        }

        private void ResumeRecording_Click(object sender, RoutedEventArgs e)
        {
            LogToFile("=== ResumeRecording_Click called ===");
            
            if (!_isPaused) return;

            // Resume always writes to a new GUID-named path, leaving the paused segment's file
            // untouched in the list.
            _isPaused = false;
            
            // Update UI
            ResumeRecordingButton.Visibility = Visibility.Collapsed;
            PauseRecordingButton.Visibility = Visibility.Visible;
            txtTimer.Foreground = System.Windows.Media.Brushes.Red;
            txtRecordingStatus.Text = "⋮⋮  RECORDING  ⋮⋮";
            txtRecordingStatus.Foreground = new SolidColorBrush(Color.FromArgb(170, 255, 255, 255));

            // Start new video file path for resumed segment
            VideoFilePath = GetNewVideoFilePath();
            LogToFile($"Starting new segment: {VideoFilePath}");
            
            // Start new timer
            StartTime = DateTime.Now;
            if (_RecordingTimer != null)
            {
                _RecordingTimer.Start();
            }
            
            StartFFmpegRecording();
            LogToFile("Recording resumed");
        }

        /// <summary>
        /// Same stop sequence as in StopRecording_Click (q, a 5 second wait, then Kill), followed
        /// by a shorter 500 ms sleep; it does nothing if the process is null or has already exited.
        /// </summary>
        private void StopCurrentFFmpegSegment()
        {
            if (_FFmpegProcess != null && !_FFmpegProcess.HasExited)
            {
                try
                {
                    LogToFile("Stopping FFmpeg segment gracefully...");
                    _FFmpegProcess.StandardInput.WriteLine("q");
                    _FFmpegProcess.StandardInput.Flush();
                    
                    if (!_FFmpegProcess.WaitForExit(5000))
                    {
                        LogToFile("FFmpeg didn't exit gracefully, killing...");
                        _FFmpegProcess.Kill();
                        _FFmpegProcess.WaitForExit(2000);
                    }
                    else
                    {
                        LogToFile($"FFmpeg segment exited with code: {_FFmpegProcess.ExitCode}");
                    }
                    System.Threading.Thread.Sleep(500);
                }
                catch (Exception ex)
                {
                    LogToFile($"Error stopping FFmpeg segment: {ex.Message}");
                    try
                    {
                        if (!_FFmpegProcess.HasExited)
                        {
                            _FFmpegProcess.Kill();
                            _FFmpegProcess.WaitForExit(2000);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns the single file to attach: the current path when no segments were saved, the
        /// only segment when there is one, otherwise a new MP4 joined by ffmpeg's concat demuxer.
        /// Example: record A, pause, resume B, stop gives the list [A, B] and a new joined file,
        /// and A and B are deleted.
        /// </summary>
        private string ConcatenateVideoSegments()
        {
            if (_videoSegments.Count == 0)
            {
                LogToFile("No segments to concatenate");
                return VideoFilePath;
            }
            // The current segment is added here only when it exists and is not already listed,
            // which covers stopping after a resume; stopping while paused finds it already listed.
            if (System.IO.File.Exists(VideoFilePath) && !_videoSegments.Contains(VideoFilePath))
            {
                _videoSegments.Add(VideoFilePath);
            }
            if (_videoSegments.Count == 1)
            {
                LogToFile("Only one segment, no concatenation needed");
                return _videoSegments[0];
            }
            
            LogToFile($"Concatenating {_videoSegments.Count} segments...");
            
            try
            {
                string ffmpegPath = System.IO.Path.Combine(App.GetAppPath(), "converter", "ffmpeg.exe");
                string concatVideoPath = GetNewVideoFilePath();
                
                // Create concat list file
                string listFilePath = System.IO.Path.Combine(App.GetTempPath(App.GetNewGUID()), "concat_list.txt");
                string listDir = System.IO.Path.GetDirectoryName(listFilePath);
                if (!System.IO.Directory.Exists(listDir))
                {
                    System.IO.Directory.CreateDirectory(listDir);
                }
                
                using (var writer = new System.IO.StreamWriter(listFilePath))
                {
                    foreach (var segment in _videoSegments)
                    {
                        // Escape single quotes and normalize path for FFmpeg
                        string escapedPath = segment.Replace("\\", "/").Replace("'", "'\\''");
                        // Backslashes become slashes and each single quote becomes '\'' for the
                        // list's quoting rules, so C:\Temp\it's.mp4 is written as file
                        // 'C:/Temp/it'\''s.mp4'.
                        writer.WriteLine($"file '{escapedPath}'");
                        LogToFile($"  Added segment: {segment}");
                    }
                }
                
                // Run FFmpeg concat
                string arguments = $"-f concat -safe 0 -i \"{listFilePath}\" -c copy -y \"{concatVideoPath}\"";
                
                // -safe 0 lets the list hold absolute paths, and -c copy joins the streams without
                // re-encoding, so all segments must share their codec parameters.
                LogToFile($"FFmpeg concat args: {arguments}");
                
                using (var process = Process.Start(new ProcessStartInfo
                {
                    FileName = ffmpegPath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                }))
                {
                    // Read output to get any errors
                    string output = process.StandardError.ReadToEnd();
                    process.WaitForExit(30000); // Wait up to 30 seconds
                    
                    LogToFile($"FFmpeg concat exit code: {process.ExitCode}");
                    if (!string.IsNullOrEmpty(output))
                    {
                        LogToFile($"FFmpeg concat output: {output}");
                    }
                    
                    // Segments and the list file are deleted only when exit code 0 and an output
                    // file are both present; on failure the last segment is returned and every
                    // segment stays on disk.
                    if (process.ExitCode == 0 && System.IO.File.Exists(concatVideoPath))
                    {
                        var fileInfo = new System.IO.FileInfo(concatVideoPath);
                        LogToFile($"Concatenated video created: {concatVideoPath}, size: {fileInfo.Length} bytes");
                        
                        // Clean up temp segments after successful concat
                        foreach (var segment in _videoSegments)
                        {
                            try
                            {
                                if (System.IO.File.Exists(segment))
                                {
                                    System.IO.File.Delete(segment);
                                }
                            }
                            catch { }
                        }
                        // Clean up concat list
                        try
                        {
                            System.IO.File.Delete(listFilePath);
                        }
                        catch { }
                        
                        return concatVideoPath;
                    }
                    else
                    {
                        LogToFile("Concatenation failed, returning last segment");
                        return _videoSegments.Last();
                    }
                }
            }
            catch (Exception ex)
            {
                LogToFile($"Error concatenating segments: {ex.Message}");
                return _videoSegments.Last();
            }
        }

        // Transcribe audio from recorded video file using speech recognition
        private async Task TranscribeVideoAudioAsync(string videoFilePath)
        {
            try
            {
                LogToFile("Starting transcription of video audio...");
                
                // First, extract audio from video to a temp WAV file
                string tempAudioPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"{Guid.NewGuid()}.wav");
                // The video's audio is converted to 16 kHz mono 16-bit PCM WAV in the system temp
                // folder before it is handed to the listener.
                string ffmpegPath = System.IO.Path.Combine(App.GetAppPath(), "converter", "ffmpeg.exe");
                
                // Use ffmpeg to extract audio to WAV format (required by SpeechLibrary)
                string extractArgs = $"-i \"{videoFilePath}\" -vn -acodec pcm_s16le -ar 16000 -ac 1 -y \"{tempAudioPath}\"";
                using (var extractProcess = Process.Start(new ProcessStartInfo
                {
                    FileName = ffmpegPath,
                    Arguments = extractArgs,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                }))
                {
                    // stderr is drained asynchronously so ffmpeg cannot stall on a full pipe, and
                    // the continuation after await returns to the UI thread, where the later
                    // status text updates run.
                    await extractProcess.StandardError.ReadToEndAsync();
                    extractProcess.WaitForExit(30000);
                    LogToFile($"Audio extraction exit code: {extractProcess.ExitCode}");
                }
                
                // When no WAV was produced the status text says so and Description keeps the
                // timestamp text set by StopRecording_Click.
                if (System.IO.File.Exists(tempAudioPath))
                {
                    // Use SpeechLibrary Listener to transcribe
                    string transcription = await _speechListener.TranscribeFile(tempAudioPath);
                    
                    // Results that are empty or start with Error or No speech count as failures; a
                    // good result replaces whatever is in Description at that moment, including
                    // edits the user made while waiting.
                    if (!string.IsNullOrEmpty(transcription) && 
                        !transcription.StartsWith("Error") && 
                        !transcription.StartsWith("No speech"))
                    {
                        Description = transcription;
                        txtTranscriptionStatus.Text = "Transcription complete - edit if needed";
                        txtTranscriptionStatus.Foreground = new SolidColorBrush(Colors.Lime);
                        LogToFile("Transcription completed successfully");
                    }
                    else
                    {
                        txtTranscriptionStatus.Text = "Could not transcribe - enter description manually";
                        txtTranscriptionStatus.Foreground = new SolidColorBrush(Colors.Orange);
                        LogToFile($"Transcription result: {transcription}");
                    }
                    
                    // Clean up temp file
                    try { System.IO.File.Delete(tempAudioPath); } catch { }
                }
                else
                {
                    txtTranscriptionStatus.Text = "Could not extract audio for transcription";
                    txtTranscriptionStatus.Foreground = new SolidColorBrush(Colors.Orange);
                    LogToFile("Failed to extract audio for transcription");
                }
            }
            catch (Exception ex)
            {
                LogToFile($"Transcription error: {ex.Message}");
                txtTranscriptionStatus.Text = "Transcription unavailable";
                txtTranscriptionStatus.Foreground = new SolidColorBrush(Colors.Orange);
            }
        }

        /// <summary>
        /// Closes the overlay and restores the main window first, then attaches the file: to the
        /// package page when one is set, otherwise through RecordingCompleted. If the stored path
        /// is empty or the file is gone, nothing is attached and no event is raised.
        /// </summary>
        private void AttachButton_Click(object sender, RoutedEventArgs e)
        {
            LogToFile("=== AttachButton_Click called ===");
            try
            {
                // Hide description panel and attach file
                DescriptionPanel.Visibility = Visibility.Collapsed;
                
                // Close windows cleanly
                CloseAllSelectorWindows();
                this.Topmost = false;
                this.Hide();

                // Process events to ensure window closes
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(100);

                // Close the recording window
                this.Close();
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(200);

                App.MainAppWindow.Max();

                // Process events to ensure main window shows
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(100);

                // Attach the video file with description
                if (!string.IsNullOrEmpty(_finalVideoPathForAttach) && System.IO.File.Exists(_finalVideoPathForAttach))
                {
                    // A blank or whitespace description falls back to a timestamp at attach time.
                    string fileDescription = string.IsNullOrWhiteSpace(Description) ?
                        $"Screen recording {DateTime.Now:g}" : Description;
                    
                    if (PackagePage != null)
                    {
                        PackagePage.AttachFile(_finalVideoPathForAttach, fileDescription, true);
                        PackagePage.ShowItemsList();
                    }
                    else
                    {
                        // Standalone mode - fire event
                        RecordingCompleted?.Invoke(_finalVideoPathForAttach, fileDescription);
                    }
                    LogToFile("File attached successfully with description");
                }
            }
            catch (Exception ex)
            {
                LogToFile($"Error in AttachButton_Click: {ex.Message}");
            }
        }

        /// <summary>
        /// Exit used by the error paths of StopRecording_Click: selector windows first, then the
        /// overlay, then the main window, with DoEventsWPF and sleeps between steps; an error
        /// closing the overlay is logged and the main window is restored anyway.
        /// </summary>
        private void CloseAndRestoreMainWindow()
        {
            // Close all selector windows
            CloseAllSelectorWindows();

            try
            {
                LogToFile("Closing recording window...");
                this.Topmost = false;
                this.Hide();

                // Process events to ensure window closes
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(100);

                // Close the window
                this.Close();
                LogToFile("Window closed successfully");
            }
            catch (Exception ex)
            {
                LogToFile($"ERROR closing window: {ex.GetType().Name}: {ex.Message}");
            }

            // Give UI time to fully close all windows before restoring main
            App.DoEventsWPF();
            System.Threading.Thread.Sleep(200);

            // Show main app window
            App.MainAppWindow.Max();
            
            // Process events to ensure main window shows
            App.DoEventsWPF();
            System.Threading.Thread.Sleep(100);
            
            LogToFile("Main window restored");
        }

        /// <summary>
        /// Closes the windows and then deletes the finished recording, so after Cancel only the log
        /// remains; segments joined by ConcatenateVideoSegments were already deleted when the join
        /// succeeded.
        /// </summary>
        private void CancelDescription_Click(object sender, RoutedEventArgs e)
        {
            LogToFile("=== CancelDescription_Click called ===");
            try
            {
                // Hide description panel
                DescriptionPanel.Visibility = Visibility.Collapsed;
                
                // Close and restore
                CloseAllSelectorWindows();
                this.Topmost = false;
                this.Hide();
                
                App.DoEventsWPF();
                this.Close();
                
                App.MainAppWindow.Max();
                
                // Delete the temp recording file since user cancelled
                if (!string.IsNullOrEmpty(_finalVideoPathForAttach) && System.IO.File.Exists(_finalVideoPathForAttach))
                {
                    try { System.IO.File.Delete(_finalVideoPathForAttach); } catch { }
                }
                
                LogToFile("Recording cancelled by user");
            }
            catch (Exception ex)
            {
                LogToFile($"Error in CancelDescription_Click: {ex.Message}");
            }
        }
    }
}
