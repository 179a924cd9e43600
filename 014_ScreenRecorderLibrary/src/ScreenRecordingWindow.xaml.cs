/*
 * Drives a full-screen overlay that lets the user choose a monitor, mark a capture rectangle, and
 * then either record it to an MP4 through an external ffmpeg process or save it as a PNG. The
 * constructor picks the screen through blocking selector windows. The mouse handlers draw a
 * rectangle, and ConfirmSelection turns it into window-relative logical bounds (RecordArea*) and
 * physical screen pixels (RecordLeft/Top/Width/Height), then opens a RecordingControlWindow. That
 * window calls back into the public OnControlWindow* methods. Pausing ends the ffmpeg process and
 * keeps its file as a segment; resuming starts a new file; stopping joins the segments, offers
 * transcription and hands the result to the host page or the RecordingCompleted event. The close
 * paths share one order: close the control and selector windows, hide and close the overlay,
 * restore the host main window, then report cancellation where needed.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Path = System.IO.Path;
using Screen = System.Windows.Forms.Screen;

namespace ScreenRecorderLibrary
{
    public partial class ScreenRecordingWindow : Window, INotifyPropertyChanged
    {
        #region Win32 Interop for Click-Through and Capture Exclusion
        /// <summary>
        /// GetWindowLong and SetWindowLong are used as a read-modify-write pair on the extended
        /// style word, so that a single flag can be toggled while the other bits already set on the
        /// window stay as they are.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        /// <summary>
        /// SetWindowLong replaces the whole style word, which is why MakeWindowClickThrough and
        /// RestoreWindowInteraction first read the current value with GetWindowLong and OR or
        /// AND-NOT just the flags they change.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        // Hide a window from screen captures while keeping it visible to the user.
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowDisplayAffinity(IntPtr hWnd, uint dwAffinity);

        /// <summary>
        /// Index of the extended-style word in GetWindowLong and SetWindowLong; the two window
        /// flags below live in that word.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        /// <summary>
        /// With WS_EX_TRANSPARENT set, mouse input falls through to whatever window lies
        /// underneath. MakeWindowClickThrough adds it together with WS_EX_LAYERED, but
        /// RestoreWindowInteraction clears only WS_EX_TRANSPARENT, so the layered bit stays once it
        /// has been set.
        /// </summary>
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_LAYERED = 0x00080000;
        /// <summary>
        /// WM_NCHITTEST is the message OverlayWndProc intercepts while the resize handles are live.
        /// It answers HTTRANSPARENT or HTCLIENT for each cursor point.
        /// </summary>
        private const int WM_NCHITTEST = 0x0084;
        private const int HTTRANSPARENT = -1;
        private const int HTCLIENT = 1;
        /// <summary>
        /// Passed to SetWindowDisplayAffinity when recording starts, so the overlay's red border
        /// stays visible on the monitor but is left out of what screen grabbing sees.
        /// </summary>
        private const uint WDA_EXCLUDEFROMCAPTURE = 0x00000011;
        #endregion

        #region Constructor
        /// <summary>
        /// When this is non-null, attach results go to the page's AttachFile and cancellation to
        /// its Cancel. When it is null, as with the standalone constructor, the RecordingCompleted
        /// and RecordingCancelled events carry those results instead (see RaiseCancelled).
        /// </summary>
        private IRecordingHostPage HostPage;

        /// <summary>
        /// Backing field for the bound Description property. It starts empty, and the attach paths
        /// replace an empty or whitespace value with a dated default text.
        /// </summary>
        private string _description = "";

        /// <summary>
        /// The monitor is chosen before InitializeComponent runs. If the user presses ESC in the
        /// multi-monitor selector, the constructor returns with the XAML never loaded and Cancelled
        /// set to true, so a caller should check Cancelled before it shows the window.
        /// </summary>
        public ScreenRecordingWindow(IRecordingHostPage page, bool screenshotMode = false)
        {
            // Kept for the whole window lifetime; the attach and cancel paths choose between the
            // page and the events based on it.
            HostPage = page;
            // Must be set before ApplyScreenshotModeUi and before ConfirmSelection, which both
            // read it to switch between still-image and video behaviour.
            ScreenshotMode = screenshotMode;

            // Check if multiple screens and show selector
            if (Screen.AllScreens.Length > 1)
            {
                // Blocks while selector windows are shown on every monitor and polled. A null
                // result means the user pressed ESC instead of clicking a screen.
                _selectedScreen = ShowScreenSelector();
                if (_selectedScreen == null)
                {
                    Cancelled = true;
                    // With a host page, cancellation is delivered synchronously through
                    // HostPage.Cancel, so no event subscriber has to be attached yet. The
                    // standalone constructor defers it instead.
                    RaiseCancelled();
                    return;
                }
            }
            else
            {
                // On a single monitor no selector windows are created. _selectorWindows therefore
                // stays null, and ESC during area selection closes the overlay instead of
                // returning to a monitor choice.
                _selectedScreen = Screen.PrimaryScreen;
            }

            // InitializeComponent has to come before the next three calls, because they all touch
            // named XAML elements such as the toolbar buttons and instruction texts.
            InitializeComponent();
            // Binding to the window itself lets the description text box track the Description
            // property that transcription fills in later.
            DataContext = this;
            // Shows Start, hides Stop, and sets the host-window toggle according to whether a host
            // main window exists.
            SetToolbarPausedMode();
            // Seeds the capture size with the host's screen dimensions, replacing the 800x600
            // field defaults. ConfirmSelection overwrites these values later with the real
            // selection.
            SetScreen();
            ApplyScreenshotModeUi();

            // Get selected screen bounds
            var bounds = _selectedScreen.Bounds;
            // Bounds come from the chosen Screen object and are logged before the window is moved,
            // so the log shows the target geometry even if positioning misbehaves.
            LogToFile($"Selected screen bounds: Left={bounds.Left}, Top={bounds.Top}, Width={bounds.Width}, Height={bounds.Height}");
            LogToFile($"Number of screens: {Screen.AllScreens.Length}");

            // Position window on the selected screen
            this.Left = bounds.Left;
            // The overlay covers the chosen monitor exactly, so canvas coordinates measured from
            // the window's top-left corner lie on that monitor and convert to screen pixels
            // through PointToScreen.
            this.Top = bounds.Top;
            this.Width = bounds.Width;
            this.Height = bounds.Height;
            // Topmost keeps the selection overlay above every normal application window while the
            // user drags.
            this.Topmost = true;

            LogToFile($"Window set to: Left={this.Left}, Top={this.Top}, Width={this.Width}, Height={this.Height}");

            // Attach the event handlers
            this.MouseDown += ScreenRecordingWindow_MouseDown;
            // These handlers stay attached for the window's whole life. After a selection is
            // confirmed they return early because isSelecting is false.
            this.MouseUp += ScreenRecordingWindow_MouseUp;
            this.MouseMove += ScreenRecordingWindow_MouseMove;
            // The preview (tunnelling) key event reaches the window before any focused child
            // element, so ESC is seen even when a toolbar button has focus.
            this.PreviewKeyDown += ScreenRecordingWindow_PreviewKeyDown;

            // Reset focus for keyboard input
            this.Loaded += (s, e) =>
            {
                // Focus is taken so that ESC presses arrive at PreviewKeyDown from the start.
                this.Focus();
                // Runs once per window. The _hostMinimizedOnOpen flag keeps later Loaded events
                // from minimizing the host again.
                MinimizeHostOnOpen();
                // Runs here rather than in the constructor because TryGetLastArea compares the
                // saved window size with ActualWidth and ActualHeight, which hold real values only
                // after layout.
                UpdateLastPositionButton();
            };

            LogToFile("Selection enabled immediately");
        }

        /// <summary>
        /// Standalone constructor — no IRecordingHostPage page required.
        /// Use this when hosting the recorder outside a WPF page context.
        /// </summary>
        public ScreenRecordingWindow(bool screenshotMode = false)
        {
            // A null page makes RaiseCancelled and both attach handlers fall back to the public
            // events.
            HostPage = null;
            ScreenshotMode = screenshotMode;

            // Same monitor-selection step as the page-hosted constructor.
            if (Screen.AllScreens.Length > 1)
            {
                // Blocks until a monitor is clicked or ESC is pressed.
                _selectedScreen = ShowScreenSelector();
                if (_selectedScreen == null)
                {
                    // Set synchronously, so a caller can test Cancelled right after construction
                    // even though the event arrives later.
                    Cancelled = true;
                    // Dispatch asynchronously — subscribers attach after the constructor returns
                    Dispatcher.BeginInvoke(new System.Action(() => RecordingCancelled?.Invoke()), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    // Returning here leaves the XAML uninitialized, just as in the other
                    // constructor's cancel path.
                    return;
                }
            }
            else
            {
                // Single monitor: no selector windows exist, so _selectorWindows stays null.
                _selectedScreen = Screen.PrimaryScreen;
            }

            // Same initialization order as the page-hosted constructor: XAML first, then the
            // toolbar state, the capture size and the screenshot wording.
            InitializeComponent();
            DataContext = this;
            SetToolbarPausedMode();
            SetScreen();
            ApplyScreenshotModeUi();

            var bounds = _selectedScreen.Bounds;
            // Standalone log lines carry a prefix so the two construction paths can be told apart
            // in the log.
            LogToFile($"[Standalone] Selected screen bounds: Left={bounds.Left}, Top={bounds.Top}, Width={bounds.Width}, Height={bounds.Height}");

            // The overlay covers the selected monitor so that canvas coordinates map onto it.
            this.Left = bounds.Left;
            this.Top = bounds.Top;
            this.Width = bounds.Width;
            this.Height = bounds.Height;
            this.Topmost = true;

            // Same mouse and key wiring as the page-hosted constructor; the handlers gate
            // themselves on isSelecting.
            this.MouseDown += ScreenRecordingWindow_MouseDown;
            this.MouseUp += ScreenRecordingWindow_MouseUp;
            this.MouseMove += ScreenRecordingWindow_MouseMove;
            this.PreviewKeyDown += ScreenRecordingWindow_PreviewKeyDown;

            // Deferred to Loaded so the window has focus and real ActualWidth and ActualHeight
            // values before the last-area check runs.
            this.Loaded += (s, e) =>
            {
                // Focus lets ESC reach PreviewKeyDown, and MinimizeHostOnOpen returns at once when
                // no host main window exists.
                this.Focus();
                MinimizeHostOnOpen();
                UpdateLastPositionButton();
            };

            LogToFile("[Standalone] Selection enabled immediately");
        }
        #endregion

        #region Screen Selection
        /// <summary>
        /// Opens one ScreenSelectorWindow per monitor, each labelled with its 1-based index, and
        /// keeps them in _selectorWindows so that a later ESC can reuse them through
        /// ReturnToScreenSelection. The windows are closed here only on cancel. On success they
        /// stay open, with the chosen one marked selected and the others dimmed.
        /// </summary>
        private Screen ShowScreenSelector()
        {
            LogToFile("Showing screen selector for multiple monitors");

            // Show screen selector overlay on each screen
            _selectorWindows = new List<ScreenSelectorWindow>();
            // The loop index also provides the number shown on each screen: for example, the
            // second monitor in Screen.AllScreens is shown as 2.
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                var screen = Screen.AllScreens[i];
                // Each selector window receives its Screen, so the window that gets clicked can
                // report that Screen back through SelectedScreen.
                var selectorWindow = new ScreenSelectorWindow(screen, i + 1);
                _selectorWindows.Add(selectorWindow);
                selectorWindow.Show();
                LogToFile($"  Selector window {i + 1} shown on screen: {screen.Bounds.Left},{screen.Bounds.Top} {screen.Bounds.Width}x{screen.Bounds.Height}");
            }

            // Blocks in RunScreenSelection's polling loop until a click or ESC.
            Screen selectedScreen = RunScreenSelection();

            if (selectedScreen == null)
            {
                LogToFile("User pressed ESC — screen selection cancelled");
                // On cancel, every selector window is closed and the list is set to null, so no
                // later ESC tries to reuse them.
                CloseAllSelectorWindows();
            }

            return selectedScreen;
        }

        /// <summary>
        /// Runs the screen-selection polling loop: waits for a click or ESC.
        /// Returns the selected Screen, or null if cancelled via ESC.
        /// Caller is responsible for closing/hiding selector windows.
        /// </summary>
        private Screen RunScreenSelection()
        {
            // Runs a modal polling loop on the UI thread. DoEvents pumps messages so the selector
            // windows can take clicks, and then IsSelected on each window and the global ESC state
            // are checked about every 50 ms.
            LogToFile("Waiting for user to click a screen (ESC to cancel)...");

            // Drain any ESC left over from the previous region-selection phase
            while (ScreenSelectorWindow.IsEscapePressed())
            {
                // Waits in 20 ms steps until the ESC key is released. Otherwise a key still held
                // from the previous step would cancel this selection on its first pass.
                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(20);
            }

            // The first window found with IsSelected set becomes the result.
            ScreenSelectorWindow selectedWindow = null;
            bool cancelled = false;

            // The loop ends on a selection or on ESC. If both are seen in the same pass, cancelled
            // is true and the method returns null, so ESC wins.
            while (selectedWindow == null && !cancelled)
            {
                ScreenRecorderHost.DoEvents();

                // Windows are scanned in monitor order, and the first selected one is taken.
                foreach (var window in _selectorWindows)
                {
                    if (window.IsSelected)
                    {
                        selectedWindow = window;
                        break;
                    }
                }

                // Checked after the window scan in every pass, so holding ESC cancels even if a
                // click arrived in the same pass.
                if (ScreenSelectorWindow.IsEscapePressed())
                {
                    cancelled = true;
                }

                // The 50 ms sleep bounds how fast the loop spins; clicks made during the sleep are
                // handled at the next DoEvents.
                System.Threading.Thread.Sleep(50);
            }

            // On cancel the selector windows are left for the caller to close or reuse.
            if (cancelled)
                return null;

            // Taken from the selector window itself, which was built with its Screen in
            // ShowScreenSelector.
            var selectedScreen = selectedWindow.SelectedScreen;
            LogToFile($"User selected screen: {selectedScreen.Bounds.Left},{selectedScreen.Bounds.Top}");

            // All selector windows stay open. The chosen one is switched into its recording
            // appearance and the rest are dimmed, and they are only closed later through
            // CloseAllSelectorWindows.
            foreach (var window in _selectorWindows)
            {
                if (window == selectedWindow)
                {
                    // Puts the clicked monitor's selector window into its selected state.
                    window.SetAsSelected();
                    LogToFile("Selected screen set to recording mode");
                }
                else
                {
                    window.SetAsNonSelected();
                    LogToFile("Non-selected screen dimmed");
                }
            }

            return selectedScreen;
        }

        /// <summary>
        /// Safe to call more than once, because the list is set to null after the first pass and
        /// later calls then do nothing.
        /// </summary>
        private void CloseAllSelectorWindows()
        {
            // A null list means either a single monitor or an earlier close.
            if (_selectorWindows != null)
            {
                LogToFile($"Closing {_selectorWindows.Count} selector windows");
                foreach (var window in _selectorWindows)
                {
                    try
                    {
                        // Topmost is cleared before Hide and Close so the window cannot stay above
                        // the host being restored. A failure on one window is logged and the loop
                        // continues with the next.
                        window.Topmost = false;
                        window.Hide();
                        window.Close();
                        LogToFile("Selector window closed");
                    }
                    catch (Exception ex)
                    {
                        LogToFile("Error closing selector window: " + ex.Message);
                    }
                }
                // Setting the list to null also turns off the ESC route back to monitor selection,
                // because PreviewKeyDown requires more than one selector window.
                _selectorWindows = null;

                // Pumping messages and pausing 100 ms lets the hide and close messages be
                // processed before the caller goes on to restore other windows.
                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(100);
                LogToFile("All selector windows closed and events processed");
            }
        }
        #endregion

        #region Screen Setup
        /// <summary>
        /// Sets the capture size to the host's full screen dimensions, replacing the 800x600
        /// defaults. ConfirmSelection later replaces it with the even-trimmed selected region.
        /// </summary>
        private void SetScreen()
        {
            // Convert.ToInt32 is used because the host exposes the screen size as a non-int value.
            RecordWidth = Convert.ToInt32(ScreenRecorderHost.ScreenWidth);
            RecordHeight = Convert.ToInt32(ScreenRecorderHost.ScreenHeight);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Shared teardown for cancelling. It runs from the XAML close button, from the cancel X
        /// drawn on the selection, and, with null arguments, from OnControlWindowCancel,
        /// OnControlWindowCancelRecording and the ESC fallback. It does not stop the recording
        /// timer or ffmpeg itself; OnControlWindowCancelRecording does that before it calls in
        /// here.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            LogToFile("CloseButton_Click called");
            // The preview timer is stopped first, so its ticks cannot touch meters or the control
            // window after they are closed.
            if (_PreviewTimer != null)
            {
                _PreviewTimer.Stop();
                _PreviewTimer = null;
            }
            // Releases the microphone held by the level monitor.
            StopAudioMonitoring();
            // Closes the control window and sets its field to null, so later status updates
            // through _controlWindow?. do nothing.
            CloseControlWindow();

            // Clean close: close selector windows, close this window, restore main window.
            CloseAllSelectorWindows();
            // Topmost is dropped and the window hidden before Close, so the host window restored
            // below is not left under a topmost overlay while Close is processed.
            Topmost = false;
            // Hide takes effect at once, and the short pump and sleep let the desktop repaint
            // before the window is destroyed.
            Hide();
            ScreenRecorderHost.DoEvents();
            System.Threading.Thread.Sleep(100);
            // After Close this window's controls are no longer shown, but the code below only
            // calls static host helpers and RaiseCancelled.
            this.Close();
            LogToFile("Recording window closed");

            // The 200 ms pause lets the closed windows disappear before the host main window is
            // brought back.
            ScreenRecorderHost.DoEvents();
            System.Threading.Thread.Sleep(200);
            // The host main window is restored only after the overlay is gone, so it is not
            // covered by it.
            ScreenRecorderHost.RestoreMainWindow();
            LogToFile("Main window restored");

            ScreenRecorderHost.DoEvents();
            System.Threading.Thread.Sleep(100);
            LogToFile("Calling Cancel");
            // Cancellation is raised last, so the host page or event subscriber handles it after
            // its window is back on screen.
            RaiseCancelled();
        }

        /// <summary>
        /// ESC does different things depending on the phase. While selecting, it cancels an
        /// in-progress drag, else returns to monitor choice when several selector windows exist,
        /// else closes everything. After a region is confirmed but before recording starts, it
        /// steps back to area selection. During recording and after it, ESC is left unhandled.
        /// </summary>
        private void ScreenRecordingWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // All other keys pass through untouched.
            if (e.Key != Key.Escape)
                return;

            // isSelecting is true from construction until ConfirmSelection, and again after either
            // return-to-selection path.
            if (isSelecting)
            {
                // Marking the key handled stops ESC from reaching other handlers. The
                // monitor-return path is queued at Background priority rather than called inline,
                // so this key event finishes before RunScreenSelection's blocking loop starts.
                e.Handled = true;

                // A drag is in progress: MouseDown has created rect but MouseUp has not confirmed
                // it yet.
                if (_firstPointSet && rect != null)
                {
                    LogToFile("ESC: cancelling in-progress selection drag");
                    // Releases the capture taken in MouseDown, so later mouse events are no longer
                    // routed to the canvas.
                    canvas.ReleaseMouseCapture();
                    canvas.Children.Remove(rect);
                    rect = null;
                    // With the flag cleared, MouseMove and MouseUp ignore events until the next
                    // MouseDown.
                    _firstPointSet = false;
                }
                else if (_selectorWindows != null && _selectorWindows.Count > 1)
                {
                    // On a multi-screen setup, allow re-selecting a different monitor.
                    Dispatcher.BeginInvoke(
                        new System.Action(ReturnToScreenSelection),
                        System.Windows.Threading.DispatcherPriority.Background);
                }
                else
                {
                    // Reached on a single monitor, where _selectorWindows is null, or after the
                    // selector windows were closed; either way there is no monitor choice to go
                    // back to.
                    LogToFile("ESC: no screen selection to return to — cancelling");
                    // Null arguments are fine because CloseButton_Click reads neither argument.
                    CloseButton_Click(null, null);
                }
            }
            else if (_RecordingTimer == null && _finalVideoPathForAttach == null)
            {
                // Region is confirmed but recording hasn't started — step back to selection
                e.Handled = true;
                // A null _RecordingTimer means recording has not started, and a null
                // _finalVideoPathForAttach means no finished video or screenshot is waiting to be
                // attached. Once Stop runs, the timer field stays set (only stopped) and the
                // attach path is filled, so ESC no longer comes here.
                ReturnToAreaSelection();
            }
            // ESC during recording/transcription is ignored here.
        }

        /// <summary>
        /// Called by RecordingControlWindow to return to area selection.
        /// </summary>
        public void OnControlWindowBackToAreaSelection()
        {
            // Queued rather than run inline because ReturnToAreaSelection closes the control
            // window that is making this call, so its click handler can finish before its window
            // is closed.
            Dispatcher.BeginInvoke(
                new System.Action(ReturnToAreaSelection),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Undoes ConfirmSelection. It stops the preview meter and the microphone, closes the
        /// control window, removes the cutout, border and handles, clears the click-through flag,
        /// and puts the overlay back into drag mode.
        /// </summary>
        private void ReturnToAreaSelection()
        {
            // Logs with the ESC prefix even when the control window's back action triggered the
            // return.
            LogToFile("ESC: returning to area selection");

            // The preview timer only exists in video mode, so it can be null here.
            if (_PreviewTimer != null)
            {
                _PreviewTimer.Stop();
                _PreviewTimer = null;
            }
            // The microphone is released; a new ConfirmSelection starts it again.
            StopAudioMonitoring();
            CloseControlWindow();

            // Removes every rectangle from canvas and every handle from panelCanvas, and turns off
            // the hit-test filter.
            ClearSelectionArtifacts();
            // Clears WS_EX_TRANSPARENT so the overlay takes mouse input again. The WndProc hook
            // stays installed but passes messages on, because _handleHitTestActive is now false.
            RestoreWindowInteraction();

            // ConfirmSelection turned hit testing off on the overlay grid, so it must be on again
            // for new drags to reach the mouse handlers.
            overlayGrid.IsHitTestVisible = true;
            InstructionsPanel.Visibility = Visibility.Visible;

            // Re-enables the mouse handlers and the selecting branch of the ESC handler.
            isSelecting = true;
            _firstPointSet = false;

            // Activate and Focus bring keyboard input back, so the next ESC reaches
            // PreviewKeyDown.
            Activate();
            this.Focus();

            // The last-area file may have been rewritten by ConfirmSelection, so the button's
            // visibility is worked out again.
            UpdateLastPositionButton();
        }

        private void ReturnToScreenSelection()
        {
            // Reached only from PreviewKeyDown when more than one selector window exists, so
            // _selectorWindows is non-null here.
            LogToFile("ESC: returning to screen selection");

            // Hide (don't close) the overlay — we'll bring it back with the new screen
            Hide();
            // Hiding keeps the window object, its XAML and its hook alive for reuse on the new
            // monitor.
            ScreenRecorderHost.DoEvents();

            // Restore each selector window to a selectable state and show it
            foreach (var w in _selectorWindows)
            {
                // Resets each selector window so its IsSelected can be set by a fresh click.
                w.RestoreToSelectable();
            }
            // Lets the restored selector windows redraw before the polling loop starts.
            ScreenRecorderHost.DoEvents();

            // Blocks again in the same polling loop used at construction.
            var newScreen = RunScreenSelection();
            if (newScreen == null)
            {
                // User cancelled the screen selector too — cancel everything
                LogToFile("ESC at screen selection: cancelling entire process");
                // Cancelling here closes this window and every selector window, restores the host
                // window, and then raises cancellation.
                CloseAndRestoreMainWindow();
                // The return after raising cancellation keeps the code from touching the closed
                // window.
                RaiseCancelled();
                return;
            }

            // Moving the overlay onto the new monitor keeps canvas coordinates aligned with it for
            // the next drag.
            _selectedScreen = newScreen;
            var bounds = newScreen.Bounds;
            this.Left = bounds.Left;
            this.Top = bounds.Top;
            this.Width = bounds.Width;
            this.Height = bounds.Height;
            // Resets the capture size to the host's full screen size until a new region is
            // confirmed.
            SetScreen();

            // Clear any artifacts drawn on the previous screen
            ClearSelectionArtifacts();

            // The same state reset as ReturnToAreaSelection, done here because this path hid the
            // window instead of keeping it on screen.
            overlayGrid.IsHitTestVisible = true;
            InstructionsPanel.Visibility = Visibility.Visible;
            isSelecting = true;
            _firstPointSet = false;

            // The overlay was hidden, so it is made topmost, shown and given focus again before
            // the next drag.
            Topmost = true;
            Show();
            Activate();
            this.Focus();

            // The saved area is checked against this window's size, which may have changed with
            // the new monitor.
            UpdateLastPositionButton();
        }

        /// <summary>
        /// Removes yellow selection rect, recording border, cutout, resize handles, and cancel X.
        /// </summary>
        private void ClearSelectionArtifacts()
        {
            // The marching-ants animation is detached by passing null before the reference is
            // dropped, so it stops driving the old border.
            _recordingBorder?.BeginAnimation(Shape.StrokeDashOffsetProperty, null);

            // Every Rectangle on canvas is removed, whatever the fields point at: the drag
            // rectangle, the cutout and the border. ToList copies them first because removing
            // items while enumerating Children would throw.
            foreach (var child in canvas.Children.OfType<Rectangle>().ToList())
            {
                canvas.Children.Remove(child);
            }

            // The fields are set to null so that later null checks treat the artifacts as gone.
            rect = null;
            _recordingBorder = null;
            _cutout = null;
            // Handles and the cancel X live on panelCanvas, not on canvas, so they need their own
            // removal.
            RemoveResizeUI();
            // Turns off the WM_NCHITTEST filter, so OverlayWndProc passes every message on again.
            _handleHitTestActive = false;
        }

        /// <summary>
        /// Starts a drag: snaps the press point to the screen edges, places a zero-size yellow
        /// rectangle there, and captures the mouse on the canvas so moves and the release keep
        /// arriving even when the pointer crosses other elements.
        /// </summary>
        private void ScreenRecordingWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // After ConfirmSelection the overlay is no longer in drag mode, so presses do nothing.
            if (!isSelecting)
            {
                return;
            }

            // Check if selection is allowed to start
            if (!_canStartSelection)
            {
                // _canStartSelection starts true, so this branch only runs if that field is
                // cleared.
                LogToFile("MouseDown ignored - selection not yet enabled");
                return;
            }

            // For example, on a 1920-wide window a press at (10, 500) becomes (0, 500), so a drag
            // can start exactly on the left edge of the screen.
            startPoint = SnapToEdges(e.GetPosition(this));
            LogToFile($"Start point set at: {startPoint.X}, {startPoint.Y}");

            // Zero-size rectangle positioned at the drag start; its outer edge is kept
            // on the selection edge by PositionOuterBorder with a 3px stroke.
            rect = new Rectangle
            {
                Stroke = Brushes.Yellow,
                StrokeThickness = SelectionStrokeThickness,
                Width = 0,
                Height = 0
            };
            // The rectangle sits on canvas with the cutout and border, so ClearSelectionArtifacts
            // and ConfirmSelection can remove it from there.
            canvas.Children.Add(rect);
            // With width and height 0 and stroke 3, the rectangle is placed at the start point
            // minus 1.5 on each axis with a size of 3x3.
            PositionOuterBorder(rect, startPoint.X, startPoint.Y, 0, 0, SelectionStrokeThickness);

            // With this flag set, MouseMove and MouseUp act on the drag; the ESC handler clears it
            // to abandon the drag.
            _firstPointSet = true;
            // Capture stays on the canvas until MouseUp, ESC or a quick-select button releases it.
            canvas.CaptureMouse();
        }

        /// <summary>
        /// Resizes the drag rectangle to follow the pointer, working out the corner from whichever
        /// point is smaller on each axis.
        /// </summary>
        private void ScreenRecordingWindow_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves without a started drag, or after confirmation, are ignored.
            if (!isSelecting || !_firstPointSet || rect == null)
            {
                return;
            }

            // The moving corner snaps to the edges just as the start point did.
            Point currentPoint = SnapToEdges(e.GetPosition(this));

            // Calculate the rectangle dimensions
            double x = Math.Min(startPoint.X, currentPoint.X);
            // Taking Min of the two points lets a drag go left or up. For example, start (300,
            // 200) and current (100, 50) give x = 100 and y = 50.
            double y = Math.Min(startPoint.Y, currentPoint.Y);
            // Abs gives a positive size in either direction; with the same points, width is 200
            // and height is 150.
            double width = Math.Abs(currentPoint.X - startPoint.X);
            double height = Math.Abs(currentPoint.Y - startPoint.Y);

            // Keeps the rectangle's outline placed the same way as the later recording border.
            PositionOuterBorder(rect, x, y, width, height, SelectionStrokeThickness);
        }

        /// <summary>
        /// Snaps a point to the window edges when it comes within EdgeSnapDistance of
        /// them, so a drag can reach the exact edge of the screen.
        /// </summary>
        private const double EdgeSnapDistance = 15;

        /// <summary>
        /// Stroke thickness of the selection outline.
        /// </summary>
        private const double SelectionStrokeThickness = 3;

        private Point SnapToEdges(Point p)
        {
            // ActualWidth and ActualHeight are the overlay's size in logical units, which is the
            // same space e.GetPosition(this) reports in.
            double w = ActualWidth;
            double h = ActualHeight;

            // Each axis snaps on its own. With w = 1920, x = 15 becomes 0 because the test uses
            // <=, and x = 1906 becomes 1920. If the window were narrower than 30 units, the
            // left-edge rule would be checked first and win.
            if (p.X <= EdgeSnapDistance) p.X = 0;
            else if (p.X >= w - EdgeSnapDistance) p.X = w;

            // Same rule for the vertical axis, against the top and bottom edges.
            if (p.Y <= EdgeSnapDistance) p.Y = 0;
            else if (p.Y >= h - EdgeSnapDistance) p.Y = h;

            return p;
        }

        /// <summary>
        /// Shared geometry for any outline whose stroke must sit around a given content rect:
        /// the border is offset by half the stroke width and grows by the full stroke width.
        /// </summary>
        private void PositionOuterBorder(Rectangle border, double left, double top, double width, double height, double stroke)
        {
            // For example, content (100, 50, 200x150) with stroke 3 puts the border at (98.5,
            // 48.5) with a size of 203x153, so the stroke is centred on the content edge.
            double inset = stroke / 2.0;
            Canvas.SetLeft(border, left - inset);
            Canvas.SetTop(border, top - inset);
            // The size grows by the full stroke because half a stroke is added on each side.
            border.Width = width + stroke;
            border.Height = height + stroke;
        }

        /// <summary>
        /// Ends a drag: releases the mouse capture, snaps the release point and hands it to
        /// ConfirmSelection, which measures against startPoint.
        /// </summary>
        private void ScreenRecordingWindow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!isSelecting || !_firstPointSet || rect == null)
            {
                return;
            }

            // Capture is released before ConfirmSelection, which may make the overlay ignore hit
            // testing.
            canvas.ReleaseMouseCapture();

            // User finished drawing - confirm the selection
            Point endPoint = SnapToEdges(e.GetPosition(this));
            LogToFile($"End point set at: {endPoint.X}, {endPoint.Y}");

            // A click without movement gives a 0x0 area, which ConfirmSelection rejects as smaller
            // than _minRecordSize, and the overlay stays in drag mode.
            ConfirmSelection(endPoint);
        }

        /// <summary>
        /// Quick button - select entire screen for recording
        /// </summary>
        private void RecordEntireScreen_Click(object sender, RoutedEventArgs e)
        {
            // This button only has an effect while a selection can still be made.
            if (!isSelecting)
            {
                return;
            }

            // The whole overlay window is used, and that window already covers the chosen monitor.
            LogToFile("Record entire screen selected");

            // Release any ongoing mouse capture
            canvas.ReleaseMouseCapture();

            // Remove any partial selection
            if (rect != null)
            {
                canvas.Children.Remove(rect);
                rect = null;
            }

            // Any half-finished drag is dropped, so its MouseUp, if one follows, is ignored.
            _firstPointSet = false;

            // Confirm selection of entire screen (window is already sized to selected screen)
            startPoint = new Point(0, 0);
            // On a 1920x1080 overlay this confirms (0, 0) to (1920, 1080), the same as a drag from
            // corner to corner.
            ConfirmSelection(new Point(ActualWidth, ActualHeight));
        }

        #region Last Recording Area
        /// <summary>
        /// Path to the persisted "last recording area" record, shared across sessions.
        /// </summary>
        private static string LastAreaFilePath()
        {
            // The folder is created on every call; CreateDirectory does nothing when the folder
            // exists. One file is shared by every window and every run, so the last confirmed area
            // carries over between sessions.
            string dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mitaren", "ScreenRecorder");
            System.IO.Directory.CreateDirectory(dir);
            // The returned path always points into that per-user application data folder.
            return System.IO.Path.Combine(dir, "last-recording-area.txt");
        }

        /// <summary>
        /// Persists the confirmed capture rect (window-relative logical pixels) along
        /// with this window's overall size at the time, so the record can be rejected
        /// if the window is a different size/different screen later.
        /// </summary>
        private void SaveLastArea(double left, double top, double width, double height)
        {
            // Writes six comma-separated numbers: left, top, width, height, and then the window
            // width and height. For example, "100,50,640,480,1920,1080".
            try
            {
                // Invariant culture keeps the decimal point a dot. A culture that uses a decimal
                // comma would break the comma split in TryGetLastArea.
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                string content = string.Join(",",
                    left.ToString(inv),
                    top.ToString(inv),
                    width.ToString(inv),
                    height.ToString(inv),
                    ActualWidth.ToString(inv),
                    ActualHeight.ToString(inv));
                // The whole file is rewritten on each save, so only the latest area is kept.
                System.IO.File.WriteAllText(LastAreaFilePath(), content);
                LogToFile($"Saved last recording area: {left},{top} {width}x{height}");
            }
            catch (Exception ex)
            {
                // A failed save is only logged; selection and recording go on without it.
                LogToFile("SaveLastArea failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the persisted last recording area. Returns false if there is no
        /// record, it is unreadable, it was recorded at a different window size, or
        /// the area is too small to be a valid recording.
        /// </summary>
        private bool TryGetLastArea(out double left, out double top, out double width, out double height)
        {
            // The out values are set to zero first, so callers that discard them or ignore a false
            // result get defined values.
            left = top = width = height = 0;
            try
            {
                string path = LastAreaFilePath();
                // A missing file simply means no area was ever saved.
                if (!System.IO.File.Exists(path))
                    return false;

                // Trim drops a trailing newline before the split. More than six fields are
                // tolerated, and only the first six are read.
                string[] parts = System.IO.File.ReadAllText(path).Trim().Split(',');
                // Fewer than six fields is treated as an unusable record.
                if (parts.Length < 6)
                    return false;

                var inv = System.Globalization.CultureInfo.InvariantCulture;
                // A malformed number makes double.Parse throw, and the catch below turns that into
                // a false result.
                double l = double.Parse(parts[0], inv);
                double t = double.Parse(parts[1], inv);
                double w = double.Parse(parts[2], inv);
                double h = double.Parse(parts[3], inv);
                double savedW = double.Parse(parts[4], inv);
                double savedH = double.Parse(parts[5], inv);

                // The same 100-unit minimum used for drags and resizing, so a restored area can
                // always be confirmed.
                if (w < _minRecordSize || h < _minRecordSize)
                    return false;
                // Allows 1 unit of drift. A record saved at 1920x1080 matches a 1920.5-wide
                // window, but it is rejected on a 1600-wide monitor, because its coordinates would
                // point to a different place.
                if (Math.Abs(savedW - ActualWidth) > 1 || Math.Abs(savedH - ActualHeight) > 1)
                    return false;

                // Clamp to current window bounds in case of rounding drift
                w = Math.Min(w, ActualWidth);
                // For example, a saved width of 1921 on a 1920-wide window is cut to 1920.
                h = Math.Min(h, ActualHeight);
                // The left edge is kept between 0 and the last position where the area still fits.
                // With w = 1920 and a saved left of 5, Min(5, 0) gives 0.
                l = Math.Max(0, Math.Min(l, ActualWidth - w));
                t = Math.Max(0, Math.Min(t, ActualHeight - h));

                left = l; top = t; width = w; height = h;
                return true;
            }
            catch (Exception ex)
            {
                LogToFile("TryGetLastArea failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Shows or hides the "Last Position" button based on whether a usable saved area exists.
        /// </summary>
        private void UpdateLastPositionButton()
        {
            // Runs a full parse of the file just to decide visibility; the values are discarded.
            bool available = TryGetLastArea(out _, out _, out _, out _);
            // Collapsed rather than Hidden, so the toolbar layout closes the gap when there is no
            // saved area.
            LastPositionButton.Visibility = available ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Restores the saved area by feeding its corners through the same ConfirmSelection path a
        /// drag uses, so it gets the same validation, saving and control-window setup.
        /// </summary>
        private void LastPositionButton_Click(object sender, RoutedEventArgs e)
        {
            if (!isSelecting)
            {
                return;
            }

            // The file is read again here because it may have changed since
            // UpdateLastPositionButton last ran.
            if (!TryGetLastArea(out double left, out double top, out double width, out double height))
            {
                LogToFile("Last Position clicked but no usable saved area");
                return;
            }

            LogToFile($"Last Position: restoring {left},{top} {width}x{height}");

            // Any capture and partial rectangle from a drag the user started are dropped first.
            canvas.ReleaseMouseCapture();
            if (rect != null)
            {
                canvas.Children.Remove(rect);
                rect = null;
            }
            _firstPointSet = false;

            // ConfirmSelection measures from startPoint, so the saved top-left corner is put
            // there.
            startPoint = new Point(left, top);
            // The opposite corner is left plus width and top plus height; for example, (100, 50)
            // with 640x480 gives (740, 530).
            ConfirmSelection(new Point(left + width, top + height));
        }
        #endregion

        /// <summary>
        /// Confirms the selection with start and end points
        /// </summary>
        private void ConfirmSelection(Point endPoint)
        {
            // Central step from choosing a region to preparing to record. It checks the size,
            // saves the area, converts it to physical screen pixels, replaces the drag rectangle
            // with a cutout, border and handles, opens the control window and, in video mode,
            // starts the microphone preview.
            double x = Math.Min(startPoint.X, endPoint.X);
            double y = Math.Min(startPoint.Y, endPoint.Y);
            // Width and height are absolute values, so drags in any direction give the same area.
            double width = Math.Abs(endPoint.X - startPoint.X);
            double height = Math.Abs(endPoint.Y - startPoint.Y);

            // Validate minimum size
            if (width < _minRecordSize || height < _minRecordSize)
            {
                // A too-small area resets the drag but keeps the overlay in selecting mode, so the
                // user can simply try again.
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

            // Saved in window-relative logical units, before conversion, so a later restore can
            // feed the values straight back through ConfirmSelection.
            SaveLastArea(x, y, width, height);

            // Convert window-relative logical coordinates to physical screen pixels.
            // PointToScreen also applies device-scale (DPI) transformation.
            var canvasPoint = new Point(x, y);
            // The width and height are taken from the converted opposite corner, so they are in
            // physical pixels too.
            var screenPoint = PointToScreen(canvasPoint);
            // Both corners go through PointToScreen, so the size is measured in physical pixels.
            // On a display scaled to 150%, 200 logical units become 300 pixels.
            var screenEndPoint = PointToScreen(new Point(x + width, y + height));
            // The cast truncates toward zero, so a fractional pixel offset is dropped.
            RecordLeft = (int)screenPoint.X;
            RecordTop = (int)screenPoint.Y;

            // The H.264 encoding with yuv420p used for recording needs even frame sizes, so an odd
            // size is reduced by one. For example, 201 logical units at 150% give 301.5, truncated
            // to 301 and then trimmed to 300.
            RecordWidth = (int)(screenEndPoint.X - screenPoint.X);
            if (RecordWidth % 2 != 0) RecordWidth--;
            // Height gets the same truncation and even trim as width.
            RecordHeight = (int)(screenEndPoint.Y - screenPoint.Y);
            if (RecordHeight % 2 != 0) RecordHeight--;

            // Remove the temporary rectangle
            if (rect != null)
            {
                canvas.Children.Remove(rect);
                rect = null;
            }

            // Leaving selecting mode makes the mouse handlers return early and moves ESC to the
            // back-to-area branch.
            isSelecting = false;
            _firstPointSet = false;

            // Disable mouse interaction with overlay so clicks pass through to recording
            overlayGrid.IsHitTestVisible = false;
            // The instructions are hidden once the area is fixed; ReturnToAreaSelection shows them
            // again.
            InstructionsPanel.Visibility = Visibility.Collapsed;

            // Create cutout over the recording area
            CreateRecordingAreaCutout(x, y, width, height);

            // Open control window for recording controls
            bool isSingleScreen = Screen.AllScreens.Length <= 1;
            // The control window gets this overlay so it can call the OnControlWindow* methods. It
            // is also told whether other monitors exist and whether this is a screenshot session.
            _controlWindow = new RecordingControlWindow(this, isSingleScreen, ScreenshotMode);

            // Position near the recording area (but on the same screen)
            var topLeftScreen = PointToScreen(new Point(x, y));
            // The control window receives the area's top-left corner in screen pixels, the logical
            // width and height, and the chosen monitor, so it can place itself beside the area on
            // that monitor.
            _controlWindow.PositionNearRecordingArea(topLeftScreen.X, topLeftScreen.Y, width, height, _selectedScreen);

            // Shown before ShowReadyState, so the ready-state layout is applied to a window that
            // is already visible.
            _controlWindow.Show();
            // After this call EnableHandleHitTest turns on the WM_NCHITTEST filter, so the handles
            // can take drags while the rest of the overlay lets clicks through.
            _controlWindow.ShowReadyState();

            // Let the resize handles take input while the rest of the overlay passes clicks through
            EnableHandleHitTest();

            // Screenshots are one-shot captures — no preview audio monitor or ready-state preview timer.
            if (!ScreenshotMode)
            {
                // Start audio monitoring for both preview and recording
                StartAudioMonitoring();

                // Start a timer to update audio level meter in Ready state (preview)
                _PreviewTimer = new DispatcherTimer();
                // At 100 ms the level meter updates about ten times a second from the smoothed
                // level the audio callback keeps.
                _PreviewTimer.Interval = TimeSpan.FromMilliseconds(100);
                _PreviewTimer.Tick += PreviewTimer_Tick;
                _PreviewTimer.Start();
            }
        }

        /// <summary>
        /// Creates a transparent cutout in the overlay to show the recording area
        /// </summary>
        private void CreateRecordingAreaCutout(double left, double top, double width, double height)
        {
            // Store recording area bounds
            RecordAreaLeft = left;
            // The RecordArea fields hold the logical area shared by the handles, the cancel X, the
            // border animation, the panel placement code and the start-recording save.
            RecordAreaTop = top;
            RecordAreaWidth = width;
            RecordAreaHeight = height;

            // Create a cutout rectangle (transparent area in the overlay)
            _cutout = new Rectangle
            {
                Fill = Brushes.Transparent,
                Width = width,
                Height = height
            };
            Canvas.SetLeft(_cutout, left);
            Canvas.SetTop(_cutout, top);
            // The cutout has a transparent fill and no stroke. OnControlWindowStartRecording finds
            // it by exactly that pair of properties when it removes it.
            canvas.Children.Add(_cutout);

            // Create yellow border for recording area
            double borderThickness = 3;
            // The border has a stroke, so that same filter leaves it in place when recording
            // starts.
            _recordingBorder = new Rectangle
            {
                Stroke = Brushes.Yellow,
                StrokeThickness = borderThickness,
                Fill = Brushes.Transparent
            };
            // Placed with the same outer-border geometry as the drag rectangle, so the outline
            // does not move when the selection is confirmed.
            PositionOuterBorder(_recordingBorder, left, top, width, height, borderThickness);
            canvas.Children.Add(_recordingBorder);

            // Order matters. The handle lists and the cancel X have to exist before
            // PositionResizeHandles runs, because it returns early when both lists are null and
            // finishes by placing the cancel X.
            CreateResizeHandles();
            CreateCancelXButton();
            PositionResizeHandles();
        }

        /// <summary>
        /// Updates the recording area position and size
        /// </summary>
        private void UpdateRecordingArea(double left, double top, double width, double height)
        {
            // Called on every handle drag. It updates the logical area, moves the cutout, border
            // and handles, and recomputes the physical capture rectangle. Handles exist only
            // before recording starts, so this only affects where a later recording or screenshot
            // is taken.
            RecordAreaLeft = left;
            RecordAreaTop = top;
            RecordAreaWidth = width;
            RecordAreaHeight = height;

            // The cutout is gone once recording starts, hence the null check.
            if (_cutout != null)
            {
                Canvas.SetLeft(_cutout, left);
                Canvas.SetTop(_cutout, top);
                _cutout.Width = width;
                _cutout.Height = height;
            }

            if (_recordingBorder != null)
            {
                // The border's current stroke thickness is reused, so the outline geometry stays
                // the same as it was when created.
                PositionOuterBorder(_recordingBorder, left, top, width, height, _recordingBorder.StrokeThickness);
            }

            // The handles and the cancel X follow the new area.
            PositionResizeHandles();

            // Update recording dimensions
            var canvasPoint = new Point(left, top);
            // Same conversion and even trim as ConfirmSelection, so dragged areas also yield
            // physical, even-sized capture values.
            var screenPoint = PointToScreen(canvasPoint);
            var screenEndPoint = PointToScreen(new Point(left + width, top + height));
            RecordLeft = (int)screenPoint.X;
            RecordTop = (int)screenPoint.Y;

            // For example, a logical width of 333 at 100% scaling gives 333 pixels, which is
            // trimmed to 332.
            RecordWidth = (int)(screenEndPoint.X - screenPoint.X);
            if (RecordWidth % 2 != 0) RecordWidth--;
            RecordHeight = (int)(screenEndPoint.Y - screenPoint.Y);
            if (RecordHeight % 2 != 0) RecordHeight--;
        }

        #region Resize / Move Handles

        // Grip lines along the edges and compact dot handles.
        private static readonly string[] _edgeTags = { "T", "R", "B", "L" };
        /// <summary>
        /// Each handle's tag lists the edges it moves. ResizeHandle_DragDelta tests the letters T,
        /// R, B and L with Contains, so "TL" moves the top and left edges together.
        /// </summary>
        private static readonly string[] _cornerTags = { "TL", "TR", "BR", "BL" };
        /// <summary>
        /// Thickness of the invisible edge strips. Together with the dot diameter below, it sets
        /// how close the pointer must be to an edge to grab it.
        /// </summary>
        private const double _edgeGrip = 16;
        private const double _dotSize = 16;
        /// <summary>
        /// The smallest area side in logical units. The same value governs drag confirmation,
        /// restoring the last area and resizing.
        /// </summary>
        private const double _minRecordSize = 100;

        /// <summary>
        /// Builds twelve thumbs on panelCanvas: four transparent strips along the edges, then eight
        /// dots for the corners and edge midpoints. Being inside panelCanvas is what
        /// IsOverInteractiveHandle uses to decide which points take input, and the dots are added
        /// after the strips so they are drawn over them.
        /// </summary>
        private void CreateResizeHandles()
        {
            _edgeGrips = new List<Thumb>();
            _handleDots = new List<Thumb>();

            // Edges as grip lines
            foreach (string tag in _edgeTags)
            {
                // The strip's tag names its edge, and its cursor shows the resize direction for
                // that edge.
                var grip = new Thumb
                {
                    Tag = tag,
                    Cursor = CursorForHandle(tag),
                    Template = BuildRectTemplate(Brushes.Transparent, null)
                };
                // Every thumb shares one DragDelta handler, which reads the tag to know which
                // edges to move.
                grip.DragDelta += ResizeHandle_DragDelta;
                // Sizes and positions are set later by PositionResizeHandles.
                panelCanvas.Children.Add(grip);
                _edgeGrips.Add(grip);
            }

            // Corners as small dots
            foreach (string tag in _cornerTags)
                AddDot(tag);

            // Edge midpoints as small dots
            foreach (string tag in _edgeTags)
                AddDot(tag);
        }

        /// <summary>
        /// A corner dot and an edge-midpoint dot can share an edge letter. For example, the "T"
        /// strip and the "T" dot both move only the top edge.
        /// </summary>
        private void AddDot(string tag)
        {
            var dot = new Thumb
            {
                Tag = tag,
                Width = _dotSize,
                Height = _dotSize,
                Cursor = CursorForHandle(tag),
                Template = BuildDotTemplate()
            };
            // Unhooked again in RemoveResizeUI before the dot is removed.
            dot.DragDelta += ResizeHandle_DragDelta;
            panelCanvas.Children.Add(dot);
            _handleDots.Add(dot);
        }

        /// <summary>
        /// Builds a Thumb template in code. A transparent fill still takes hits, unlike a null
        /// fill, which is what lets the invisible edge strips be grabbed.
        /// </summary>
        private ControlTemplate BuildRectTemplate(System.Windows.Media.Brush fill, System.Windows.Media.Brush stroke)
        {
            var rectFactory = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
            rectFactory.SetValue(System.Windows.Shapes.Shape.FillProperty, fill);
            if (stroke != null)
            {
                rectFactory.SetValue(System.Windows.Shapes.Shape.StrokeProperty, stroke);
                rectFactory.SetValue(System.Windows.Shapes.Shape.StrokeThicknessProperty, 1.0);
            }
            // The template replaces the Thumb's default look with just this rectangle.
            return new ControlTemplate(typeof(System.Windows.Controls.Primitives.Thumb)) { VisualTree = rectFactory };
        }

        private ControlTemplate BuildDotTemplate()
        {
            // Dots are white circles with a dark 2-unit outline, so they stand out on light and
            // dark content alike.
            var ellipseFactory = new FrameworkElementFactory(typeof(System.Windows.Shapes.Ellipse));
            ellipseFactory.SetValue(System.Windows.Shapes.Shape.FillProperty, System.Windows.Media.Brushes.White);
            ellipseFactory.SetValue(System.Windows.Shapes.Shape.StrokeProperty,
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0x22, 0x22)));
            ellipseFactory.SetValue(System.Windows.Shapes.Shape.StrokeThicknessProperty, 2.0);
            return new ControlTemplate(typeof(System.Windows.Controls.Primitives.Thumb)) { VisualTree = ellipseFactory };
        }

        /// <summary>
        /// Maps a tag to the diagonal, vertical or horizontal resize cursor.
        /// </summary>
        private System.Windows.Input.Cursor CursorForHandle(string tag)
        {
            switch (tag)
            {
                case "TL":
                case "BR": return System.Windows.Input.Cursors.SizeNWSE;
                case "TR":
                case "BL": return System.Windows.Input.Cursors.SizeNESW;
                case "T":
                case "B": return System.Windows.Input.Cursors.SizeNS;
                // Both "L" and "R" fall into the default branch.
                default: return System.Windows.Input.Cursors.SizeWE; // L, R
            }
        }

        /// <summary>
        /// Places every handle from the current RecordArea values. For example, for the area (100,
        /// 50, 640x480), the top strip sits at (100, 42) with a size of 640x16, the right strip at
        /// (732, 50) with 16x480, and the right-midpoint dot's top-left at (732, 282).
        /// </summary>
        private void PositionResizeHandles()
        {
            // Nothing is placed until CreateResizeHandles has built the lists, and nothing after
            // RemoveResizeUI has cleared them.
            if (_edgeGrips == null && _handleDots == null) return;
            double left = RecordAreaLeft;
            double top = RecordAreaTop;
            double width = RecordAreaWidth;
            double height = RecordAreaHeight;
            double right = left + width;
            double bottom = top + height;
            double midX = left + width / 2;
            double midY = top + height / 2;

            double gripWidth = _edgeGrip;
            double dotSize = _dotSize;

            // Edge grips: long thin strips centered on each edge.
            if (_edgeGrips != null)
            {
                foreach (var grip in _edgeGrips)
                {
                    string tag = (string)grip.Tag;
                    switch (tag)
                    {
                        case "T":
                            // The top and bottom strips span the full area width and are centred
                            // on the edge, half inside the area and half outside.
                            grip.Width = width; grip.Height = gripWidth;
                            Canvas.SetLeft(grip, left); Canvas.SetTop(grip, top - gripWidth / 2);
                            break;
                        case "B":
                            grip.Width = width; grip.Height = gripWidth;
                            Canvas.SetLeft(grip, left); Canvas.SetTop(grip, bottom - gripWidth / 2);
                            break;
                        case "L":
                            // The left and right strips span the full height and are centred on
                            // the edge the same way.
                            grip.Width = gripWidth; grip.Height = height;
                            Canvas.SetLeft(grip, left - gripWidth / 2); Canvas.SetTop(grip, top);
                            break;
                        case "R":
                            grip.Width = gripWidth; grip.Height = height;
                            Canvas.SetLeft(grip, right - gripWidth / 2); Canvas.SetTop(grip, top);
                            break;
                    }
                }
            }

            // Dots: corners and edge midpoints, positioned so their center falls exactly on
            // the target handle point. All dots are the same (small, compact) size.
            if (_handleDots != null)
            {
                foreach (var dot in _handleDots)
                {
                    string tag = (string)dot.Tag;
                    double hx, hy;
                    switch (tag)
                    {
                        // hx and hy are the point the dot's centre must cover, such as the area's
                        // top-left corner.
                        case "TL": hx = left; hy = top; break;
                        case "TR": hx = right; hy = top; break;
                        case "BR": hx = right; hy = bottom; break;
                        case "BL": hx = left; hy = bottom; break;
                        case "T": hx = midX; hy = top; break;
                        case "B": hx = midX; hy = bottom; break;
                        case "L": hx = left; hy = midY; break;
                        default: hx = right; hy = midY; break; // R
                    }
                    // Offsetting by half the dot size puts the dot's centre exactly on the handle
                    // point.
                    Canvas.SetLeft(dot, hx - dotSize / 2);
                    Canvas.SetTop(dot, hy - dotSize / 2);
                }
            }

            // The cancel X is moved here as well, so every caller that repositions handles keeps
            // it in the area's corner.
            PositionCancelXButton();
        }

        /// <summary>
        /// Moves the edges named in the dragged thumb's tag by the drag change, keeps them inside
        /// the window and at least _minRecordSize apart, and applies the result through
        /// UpdateRecordingArea.
        /// </summary>
        private void ResizeHandle_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (Thumb)sender;
            string tag = (string)thumb.Tag;

            double newLeft = RecordAreaLeft;
            double newTop = RecordAreaTop;
            double newRight = RecordAreaLeft + RecordAreaWidth;
            double newBottom = RecordAreaTop + RecordAreaHeight;

            // Corner tags contain two letters, so for example "BR" changes both the right and the
            // bottom edges.
            if (tag.Contains("L")) newLeft += e.HorizontalChange;
            if (tag.Contains("R")) newRight += e.HorizontalChange;
            if (tag.Contains("T")) newTop += e.VerticalChange;
            if (tag.Contains("B")) newBottom += e.VerticalChange;

            // Edges are clamped to the overlay, so the area cannot leave the chosen monitor.
            newLeft = Math.Max(0, newLeft);
            newTop = Math.Max(0, newTop);
            newRight = Math.Min(ActualWidth, newRight);
            newBottom = Math.Min(ActualHeight, newBottom);

            // When the area gets too narrow, the dragged edge is pushed back. For example, with
            // the right edge at 740, dragging the left edge to 700 sets it to 640. Tags without L
            // move the right edge instead, to left + 100.
            if (newRight - newLeft < _minRecordSize)
            {
                if (tag.Contains("L")) newLeft = newRight - _minRecordSize;
                else newRight = newLeft + _minRecordSize;
            }
            // Height follows the same rule: a drag involving T pushes the top edge back, and any
            // other drag pushes the bottom edge.
            if (newBottom - newTop < _minRecordSize)
            {
                if (tag.Contains("T")) newTop = newBottom - _minRecordSize;
                else newBottom = newTop + _minRecordSize;
            }

            // Edges are turned back into an origin and size for UpdateRecordingArea.
            UpdateRecordingArea(newLeft, newTop, newRight - newLeft, newBottom - newTop);
        }

        private void CreateCancelXButton()
        {
            // High contrast so it reads against any screen content: white X on dark red.
            _cancelXButton = new Button
            {
                Content = "✕",
                Width = 34,
                Height = 34,
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xC0, 0x20, 0x20)),
                BorderBrush = Brushes.White,
                BorderThickness = new System.Windows.Thickness(2),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = "Cancel recording"
            };
            // Clicking the X runs the full cancel teardown, the same as the close button. The
            // handler is detached again in RemoveResizeUI.
            _cancelXButton.Click += CloseButton_Click;
            // Placed on panelCanvas so it counts as interactive in IsOverInteractiveHandle and can
            // take clicks while the rest of the overlay lets them through.
            panelCanvas.Children.Add(_cancelXButton);
        }

        private void PositionCancelXButton()
        {
            if (_cancelXButton == null) return;
            double size = _cancelXButton.Width;
            // Puts the X 12 units inside the area's top-right corner. For the area (100, 50,
            // 640x480) with a 34-unit button, it lands at x = 740 - 34 - 12 = 694 and y = 62.
            double x = RecordAreaLeft + RecordAreaWidth - size - 12;
            double y = RecordAreaTop + 12;
            // Clamped so the button stays fully inside the window even when the area touches a
            // screen edge.
            x = Math.Max(0, Math.Min(x, ActualWidth - size));
            y = Math.Max(0, Math.Min(y, ActualHeight - size));
            Canvas.SetLeft(_cancelXButton, x);
            Canvas.SetTop(_cancelXButton, y);
        }

        /// <summary>
        /// Removes resize handles and the cancel X button.
        /// </summary>
        private void RemoveResizeUI()
        {
            // Each thumb's DragDelta handler is detached before removal, so removed thumbs keep no
            // reference back to this window.
            if (_edgeGrips != null)
            {
                foreach (var grip in _edgeGrips)
                {
                    grip.DragDelta -= ResizeHandle_DragDelta;
                    panelCanvas.Children.Remove(grip);
                }
                // The lists are set to null so PositionResizeHandles does nothing until handles
                // are created again.
                _edgeGrips = null;
            }
            if (_handleDots != null)
            {
                foreach (var dot in _handleDots)
                {
                    dot.DragDelta -= ResizeHandle_DragDelta;
                    panelCanvas.Children.Remove(dot);
                }
                _handleDots = null;
            }

            if (_cancelXButton != null)
            {
                _cancelXButton.Click -= CloseButton_Click;
                panelCanvas.Children.Remove(_cancelXButton);
                // With the field null, PositionCancelXButton returns early.
                _cancelXButton = null;
            }
        }
        #endregion

        #region Hit Test (pass-through except over handles)

        /// <summary>
        /// To accept drags on the resize handles, we clear WS_EX_TRANSPARENT and handle
        /// WM_NCHITTEST so only the handles region accepts input; everywhere else passes
        /// events to the desktop below.
        /// </summary>
        private void EnableHandleHitTest()
        {
            // Order matters. The transparent style is cleared first so the window gets hit-test
            // messages at all, the hook is then installed, and only then does the flag make the
            // hook answer them.
            RestoreWindowInteraction();
            // The hook is installed once and reused on later calls.
            EnsureHwndHook();
            // With this flag set, OverlayWndProc decides input point by point.
            _handleHitTestActive = true;
        }

        private void EnsureHwndHook()
        {
            // Hooks only once; later calls return here.
            if (_hwndSource != null) return;
            // The native handle exists only after the window has been shown. Before that the
            // method returns without hooking, and a later call can try again because _hwndSource
            // is still null.
            var handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero) return;
            // Wraps the existing native window so a WndProc hook can be added to it.
            _hwndSource = HwndSource.FromHwnd(handle);
            _hwndSource?.AddHook(OverlayWndProc);
        }

        /// <summary>
        /// While _handleHitTestActive is set, each WM_NCHITTEST is answered: transparent where no
        /// handle lies under the point, client area where one does. All other messages are passed
        /// on with handled left false.
        /// </summary>
        private IntPtr OverlayWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCHITTEST && _handleHitTestActive)
            {
                // LOWORD=x, HIWORD=y in *physical screen* coordinates even on a high-DPI display.
                long v = lParam.ToInt64();
                // The screen coordinates are packed into lParam. Casting through short
                // sign-extends them, so points on monitors to the left of or above the primary one
                // keep their negative values; for example, a low word of 0xFF9C becomes -100.
                int x = (short)(v & 0xFFFF);
                int y = (short)((v >> 16) & 0xFFFF);
                // Marking the message handled stops default processing, so the value returned here
                // is what Windows uses.
                handled = true;

                var screenPt = new Point(x, y);
                // The hit test runs against WPF's visual tree at the cursor point.
                if (!IsOverInteractiveHandle(screenPt))
                {
                    // Tell Windows this point is transparent so events flow to the window
                    // underneath (the desktop or another application).
                    return (IntPtr)HTTRANSPARENT;
                }
                // A client-area answer lets WPF route the mouse input to the thumb or button under
                // the cursor.
                return (IntPtr)HTCLIENT;
            }
            return IntPtr.Zero;
        }

        private bool IsOverInteractiveHandle(Point screenPt)
        {
            try
            {
                // Physical (screen) pixels -> window-local logical units, then hit-test.
                var local = PointFromScreen(screenPt);
                // The hit is found in window-local logical units, after PointFromScreen has
                // converted the physical point.
                var hit = VisualTreeHelper.HitTest(this, local);
                DependencyObject d = hit?.VisualHit;

                // We treat everything inside panelCanvas (grip lines, dots, X) as
                // "interactive". Anything else -> HTTRANSPARENT.
                while (d != null)
                {
                    // Any element nested inside panelCanvas counts, so the thumb templates' inner
                    // shapes and the cancel X's text count too.
                    if (d == panelCanvas) return true;
                    d = VisualTreeHelper.GetParent(d);
                }
            }
            catch
            {
                // Conversions can fail mid-resize; fall through to "transparent".
            }
            return false;
        }
        #endregion

        #region Recording Border Animation
        /// <summary>
        /// Shows a red animated dashed border around the recording area.
        /// </summary>
        private void StartRecordingBorderAnimation()
        {
            // Recolours the recording border red with dashes and animates it. Its outline is
            // clamped inside the window, so an area that touches a screen edge still shows all
            // four sides.
            if (_recordingBorder == null) return;

            // Changing the stroke colour on the same rectangle keeps the reference that
            // ClearSelectionArtifacts uses to stop the animation.
            _recordingBorder.Stroke = Brushes.Red;
            // Dash lengths are in multiples of the stroke thickness, so 4 on and 4 off gives a
            // repeat of 8 units. That is why the offset animation runs from 8 to 0: one full cycle
            // per loop, with no visible jump.
            _recordingBorder.StrokeDashArray = new DoubleCollection { 4, 4 };
            _recordingBorder.StrokeDashCap = PenLineCap.Flat;

            // The border is placed here directly instead of through PositionOuterBorder, because
            // it is clamped to the window.
            double stroke = _recordingBorder.StrokeThickness;
            double inset = stroke / 2.0;
            // For a full-screen area (0, 0, 1920x1080) with stroke 3, the left edge becomes
            // Max(1.5, -1.5) = 1.5 and the right edge Min(1918.5, 1921.5) = 1918.5, giving a width
            // of 1917, so all of the stroke stays on screen.
            double left = Math.Max(inset, RecordAreaLeft - inset);
            double top = Math.Max(inset, RecordAreaTop - inset);
            double right = Math.Min(ActualWidth - inset, RecordAreaLeft + RecordAreaWidth + inset);
            double bottom = Math.Min(ActualHeight - inset, RecordAreaTop + RecordAreaHeight + inset);

            Canvas.SetLeft(_recordingBorder, left);
            Canvas.SetTop(_recordingBorder, top);
            // Max(0, ...) keeps the size from going negative if the clamped edges cross.
            _recordingBorder.Width = Math.Max(0, right - left);
            _recordingBorder.Height = Math.Max(0, bottom - top);

            // Animate dash offset for a "marching ants" effect
            var dashAnimation = new DoubleAnimation
            {
                From = 8,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.6),
                RepeatBehavior = RepeatBehavior.Forever
            };
            // Replaces any earlier animation on the dash offset; passing null in
            // ClearSelectionArtifacts stops it.
            _recordingBorder.BeginAnimation(Shape.StrokeDashOffsetProperty, dashAnimation);
        }
        #endregion

        /// <summary>
        /// Start recording button in ready state
        /// </summary>
        private void StartRecording_Click(object sender, RoutedEventArgs e)
        {
            // The overlay's own Start button and the control window's Start button go through the
            // same method.
            OnControlWindowStartRecording();
        }

        /// <summary>
        /// Called by RecordingControlWindow when Start Recording is clicked.
        /// </summary>
        public void OnControlWindowStartRecording()
        {
            // The order matters here. The area is saved, the preview timer stopped, the cutout and
            // handles removed, the border turned red, the overlay made click-through and left out
            // of capture, and only after a short pump and pause is ffmpeg started.
            LogToFile("OnControlWindowStartRecording called");

            // Persist the confirmed area when recording begins.
            SaveLastArea(RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight);

            // Stop the audio level timer
            if (_PreviewTimer != null)
            {
                // Only the preview timer is stopped. The microphone monitor is replaced when
                // StartRecordingTimer calls StartAudioMonitoring.
                _PreviewTimer.Stop();
                _PreviewTimer = null;
            }

            // Hide the toolbar and instructions while recording.
            ToolbarPanel.Visibility = Visibility.Collapsed;
            // The overlay's own toolbar and instructions are hidden so they do not sit over the
            // desktop while recording.
            InstructionsPanel.Visibility = Visibility.Collapsed;

            // Remove the transparent cutout (keep the border)
            foreach (var child in canvas.Children.OfType<Rectangle>().Where(r =>
                r.Fill == Brushes.Transparent && r.Stroke == null).ToList())
            {
                // Matches only the cutout (transparent fill, no stroke). The border has a stroke
                // and stays.
                canvas.Children.Remove(child);
            }
            // Set to null so UpdateRecordingArea skips the cutout from now on.
            _cutout = null;

            // Remove small handles for an unobtrusive recording state.
            RemoveResizeUI();
            // Handles are gone, so the WM_NCHITTEST filter is switched off and every point falls
            // to the click-through style set below.
            _handleHitTestActive = false;

            // Change the border to red and start the dash animation
            StartRecordingBorderAnimation();

            // Make window fully transparent but still capturable for hit testing
            // Use nearly-transparent background (alpha=1) so Windows still routes mouse events
            this.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(1, 0, 0, 0));
            // The grid behind the canvas gets no tint, so only the border is visible during
            // recording.
            overlayGrid.Background = System.Windows.Media.Brushes.Transparent;

            // Now make click-through so mouse events go to window behind (not this overlay)
            MakeWindowClickThrough();

            // Exclude the overlay window from its own capture so the border and panels
            // don't appear in the saved video file.
            try
            {
                // Failure here is only logged, and recording carries on.
                SetWindowDisplayAffinity(new System.Windows.Interop.WindowInteropHelper(this).Handle, WDA_EXCLUDEFROMCAPTURE);
                LogToFile("WDA_EXCLUDEFROMCAPTURE applied to overlay window");
            }
            catch (Exception ex)
            {
                LogToFile("Could not apply WDA_EXCLUDEFROMCAPTURE to overlay: " + ex.Message);
            }

            // Process UI to ensure window state is applied
            ScreenRecorderHost.DoEvents();
            // The 300 ms pause after pumping gives the window style and affinity changes time to
            // take effect before ffmpeg grabs its first frame.
            System.Threading.Thread.Sleep(300);

            // Start actual recording
            StartRecordingTimer();
        }

        /// <summary>
        /// Positions the Timer panel outside the recording area on an empty portion of the screen
        /// </summary>
        private void PositionTimerPanel()
        {
            // Panel dimensions
            double panelWidth = 350; // Estimated width of the panel
            // Tries candidate positions for a panel assumed to be 350x450, with a 20-unit gap, in
            // this order: below the area, above it, right of it, left of it, then the four corners
            // checked for overlap, and finally the top-left corner regardless. For example, on a
            // 1920x1080 window with the area (100, 100, 640x480): 100 + 480 + 20 + 450 + 20 = 1070
            // < 1080, so the panel goes below at left = 245, top = 600.
            double panelHeight = 450; // Estimated height of the panel
            double margin = 20; // Margin from the recording area

            // Try to position the panel below the recording area first
            double panelLeft = 0;
            double panelTop = 0;
            bool positionFound = false;

            // Priority 1: Below the recording area
            if (!positionFound && RecordAreaTop + RecordAreaHeight + margin + panelHeight + margin < this.Height)
            {
                // The panel is centred under the area. This candidate is rejected if centring
                // pushes it past either side margin, and the next candidate is tried.
                panelLeft = RecordAreaLeft + (RecordAreaWidth / 2) - (panelWidth / 2);
                panelTop = RecordAreaTop + RecordAreaHeight + margin;

                // Center horizontally within window bounds
                if (panelLeft >= margin && panelLeft + panelWidth + margin <= this.Width)
                {
                    positionFound = true;
                    LogToFile($"Timer positioned below: left={panelLeft}, top={panelTop}");
                }
            }

            // Priority 2: Above the recording area
            if (!positionFound && RecordAreaTop - margin - panelHeight > margin)
            {
                // Above the area, centred the same way and rejected the same way.
                panelLeft = RecordAreaLeft + (RecordAreaWidth / 2) - (panelWidth / 2);
                panelTop = RecordAreaTop - margin - panelHeight;

                // Center horizontally within window bounds
                if (panelLeft >= margin && panelLeft + panelWidth + margin <= this.Width)
                {
                    positionFound = true;
                    LogToFile($"Timer positioned above: left={panelLeft}, top={panelTop}");
                }
            }

            // Priority 3: Right of the recording area
            if (!positionFound && RecordAreaLeft + RecordAreaWidth + margin + panelWidth + margin < this.Width)
            {
                // Beside the area the vertical position is clamped rather than rejected, so this
                // choice is taken whenever there is horizontal room.
                panelLeft = RecordAreaLeft + RecordAreaWidth + margin;
                panelTop = RecordAreaTop + (RecordAreaHeight / 2) - (panelHeight / 2);

                // Ensure within vertical bounds
                panelTop = Math.Max(margin, Math.Min(panelTop, this.Height - panelHeight - margin));
                positionFound = true;
                LogToFile($"Timer positioned right: left={panelLeft}, top={panelTop}");
            }

            // Priority 4: Left of the recording area
            if (!positionFound && RecordAreaLeft - margin - panelWidth > margin)
            {
                // Left of the area, with the same vertical clamp as the right-hand choice.
                panelLeft = RecordAreaLeft - margin - panelWidth;
                panelTop = RecordAreaTop + (RecordAreaHeight / 2) - (panelHeight / 2);

                // Ensure within vertical bounds
                panelTop = Math.Max(margin, Math.Min(panelTop, this.Height - panelHeight - margin));
                positionFound = true;
                LogToFile($"Timer positioned left: left={panelLeft}, top={panelTop}");
            }

            // Priority 5-8: Fallback corners - try each corner until one doesn't overlap recording area
            if (!positionFound)
            {
                // Try top-left corner
                panelLeft = margin;
                // The corners are tried in the order top-left, bottom-right, top-right,
                // bottom-left, and each must not overlap the area.
                panelTop = margin;
                if (!RectsOverlap(panelLeft, panelTop, panelWidth, panelHeight,
                                RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Timer positioned fallback (top-left): left={panelLeft}, top={panelTop}");
                }
            }

            if (!positionFound)
            {
                // Try bottom-right corner
                panelLeft = this.Width - panelWidth - margin;
                panelTop = this.Height - panelHeight - margin;
                if (!RectsOverlap(panelLeft, panelTop, panelWidth, panelHeight,
                                RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Timer positioned fallback (bottom-right): left={panelLeft}, top={panelTop}");
                }
            }

            if (!positionFound)
            {
                // Try top-right corner
                panelLeft = this.Width - panelWidth - margin;
                panelTop = margin;
                if (!RectsOverlap(panelLeft, panelTop, panelWidth, panelHeight,
                                RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Timer positioned fallback (top-right): left={panelLeft}, top={panelTop}");
                }
            }

            if (!positionFound)
            {
                // Try bottom-left corner
                panelLeft = margin;
                panelTop = this.Height - panelHeight - margin;
                if (!RectsOverlap(panelLeft, panelTop, panelWidth, panelHeight,
                                RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Timer positioned fallback (bottom-left): left={panelLeft}, top={panelTop}");
                }
            }

            // Last resort: if still no good position, just put it in top-left (may overlap)
            if (!positionFound)
            {
                // The top-left corner is used even if it covers the area.
                panelLeft = margin;
                panelTop = margin;
                LogToFile($"Timer positioned last resort (top-left, may overlap): left={panelLeft}, top={panelTop}");
            }

            // Ensure panel doesn't go off screen
            panelLeft = Math.Max(0, Math.Min(panelLeft, this.Width - panelWidth));
            // Final clamp to the window. If the window is smaller than the panel, Min gives a
            // negative value and Max turns it into 0.
            panelTop = Math.Max(0, Math.Min(panelTop, this.Height - panelHeight));

            // Set the position
            Canvas.SetLeft(TimerPanel, panelLeft);
            // Only the canvas position is set; whether the panel is shown is decided elsewhere.
            Canvas.SetTop(TimerPanel, panelTop);

            LogToFile($"Timer panel final position: left={panelLeft}, top={panelTop}, panel size: {panelWidth}x{panelHeight}");
        }

        /// <summary>
        /// Helper method to check if two rectangles overlap
        /// </summary>
        private bool RectsOverlap(double left1, double top1, double width1, double height1,
                                 double left2, double top2, double width2, double height2)
        {
            // Touching edges do not count as overlap, because the tests use <=. For example, a
            // panel spanning 20 to 370 and an area starting at 370 do not overlap.
            return !(left1 + width1 <= left2 || left2 + width2 <= left1 ||
                    top1 + height1 <= top2 || top2 + height2 <= top1);
        }

        /// <summary>
        /// Positions the Toolbar panel near the recording area on an empty portion of the screen
        /// </summary>
        private void PositionToolbarPanel()
        {
            // Toolbar dimensions
            double panelWidth = 500; // Estimated width of the toolbar
            // Same candidate order as PositionTimerPanel, with the toolbar's estimated 500x200
            // size, so the results differ only by size.
            double panelHeight = 200; // Estimated height of the toolbar
            double margin = 20; // Margin from the recording area

            // Try to position the toolbar below the recording area first
            double panelLeft = 0;
            double panelTop = 0;
            bool positionFound = false;

            // Priority 1: Below the recording area
            if (!positionFound && RecordAreaTop + RecordAreaHeight + margin + panelHeight + margin < this.Height)
            {
                // The toolbar is centred below the area and rejected when it would cross a side
                // margin.
                panelLeft = RecordAreaLeft + (RecordAreaWidth / 2) - (panelWidth / 2);
                panelTop = RecordAreaTop + RecordAreaHeight + margin;

                // Center horizontally within window bounds
                if (panelLeft >= margin && panelLeft + panelWidth + margin <= this.Width)
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned below: left={panelLeft}, top={panelTop}");
                }
            }

            // Priority 2: Above the recording area
            if (!positionFound && RecordAreaTop - margin - panelHeight > margin)
            {
                panelLeft = RecordAreaLeft + (RecordAreaWidth / 2) - (panelWidth / 2);
                panelTop = RecordAreaTop - margin - panelHeight;

                // Center horizontally within window bounds
                if (panelLeft >= margin && panelLeft + panelWidth + margin <= this.Width)
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned above: left={panelLeft}, top={panelTop}");
                }
            }

            // Priority 3: Right of the recording area
            if (!positionFound && RecordAreaLeft + RecordAreaWidth + margin + panelWidth + margin < this.Width)
            {
                // The right-side choice clamps the vertical position and is taken whenever there
                // is horizontal room.
                panelLeft = RecordAreaLeft + RecordAreaWidth + margin;
                panelTop = RecordAreaTop + (RecordAreaHeight / 2) - (panelHeight / 2);

                // Ensure within vertical bounds
                panelTop = Math.Max(margin, Math.Min(panelTop, this.Height - panelHeight - margin));
                positionFound = true;
                LogToFile($"Toolbar positioned right: left={panelLeft}, top={panelTop}");
            }

            // Priority 4: Left of the recording area
            if (!positionFound && RecordAreaLeft - margin - panelWidth > margin)
            {
                panelLeft = RecordAreaLeft - margin - panelWidth;
                panelTop = RecordAreaTop + (RecordAreaHeight / 2) - (panelHeight / 2);

                // Ensure within vertical bounds
                panelTop = Math.Max(margin, Math.Min(panelTop, this.Height - panelHeight - margin));
                positionFound = true;
                LogToFile($"Toolbar positioned left: left={panelLeft}, top={panelTop}");
            }

            // Priority 5-8: Fallback corners - try each corner until one doesn't overlap recording area
            if (!positionFound)
            {
                // Try top-left corner
                panelLeft = margin;
                panelTop = margin;
                if (!RectsOverlap(panelLeft, panelTop, panelWidth, panelHeight,
                                RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned fallback (top-left): left={panelLeft}, top={panelTop}");
                }
            }

            if (!positionFound)
            {
                // Try bottom-right corner
                panelLeft = this.Width - panelWidth - margin;
                panelTop = this.Height - panelHeight - margin;
                if (!RectsOverlap(panelLeft, panelTop, panelWidth, panelHeight,
                                RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned fallback (bottom-right): left={panelLeft}, top={panelTop}");
                }
            }

            if (!positionFound)
            {
                // Try top-right corner
                panelLeft = this.Width - panelWidth - margin;
                panelTop = margin;
                if (!RectsOverlap(panelLeft, panelTop, panelWidth, panelHeight,
                                RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned fallback (top-right): left={panelLeft}, top={panelTop}");
                }
            }

            if (!positionFound)
            {
                // Try bottom-left corner
                panelLeft = margin;
                panelTop = this.Height - panelHeight - margin;
                if (!RectsOverlap(panelLeft, panelTop, panelWidth, panelHeight,
                                RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight))
                {
                    positionFound = true;
                    LogToFile($"Toolbar positioned fallback (bottom-left): left={panelLeft}, top={panelTop}");
                }
            }

            // Last resort: if still no good position, just put it in top-left (may overlap)
            if (!positionFound)
            {
                // The top-left corner is used even if the toolbar covers the area.
                panelLeft = margin;
                panelTop = margin;
                LogToFile($"Toolbar positioned last resort (top-left, may overlap): left={panelLeft}, top={panelTop}");
            }

            // Ensure panel doesn't go off screen
            panelLeft = Math.Max(0, Math.Min(panelLeft, this.Width - panelWidth));
            // Clamped to the window, as with the timer panel.
            panelTop = Math.Max(0, Math.Min(panelTop, this.Height - panelHeight));

            // Set the position
            Canvas.SetLeft(ToolbarPanel, panelLeft);
            Canvas.SetTop(ToolbarPanel, panelTop);

            LogToFile($"Toolbar panel final position: left={panelLeft}, top={panelTop}, panel size: {panelWidth}x{panelHeight}");
        }

        /// <summary>
        /// Generates a new video file path with .mp4 extension
        /// </summary>
        private string GetNewVideoFilePath()
        {
            // A fresh GUID per file gives every segment, and the joined output, its own name in
            // the host's temp folder for that GUID.
            string guid = ScreenRecorderHost.GetNewGUID();
            string extension = ".mp4";
            // The folder returned by the host is joined by plain string concatenation, so it has
            // to end with a separator.
            return ScreenRecorderHost.GetTempPath(guid) + guid + extension;
        }

        /// <summary>
        /// Holds the file ffmpeg is writing right now. It changes on each resume, so after a pause
        /// it no longer names the first segment.
        /// </summary>
        private string VideoFilePath { get => _VideoFilePath; set => _VideoFilePath = value; }

        /// <summary>
        /// Logs debug info to a file for debugging purposes
        /// </summary>
        private void LogToFile(string message)
        {
            // The log file name is fixed on the first call and includes the time to the second.
            // Every line carries a millisecond timestamp, and any logging failure is swallowed so
            // it cannot interrupt the caller.
            try
            {
                if (string.IsNullOrEmpty(_LogFilePath))
                {
                    string logDir = System.IO.Path.Combine(ScreenRecorderHost.GetAppPath(), "Logs");
                    if (!System.IO.Directory.Exists(logDir))
                    {
                        System.IO.Directory.CreateDirectory(logDir);
                    }
                    // Each overlay window writes its own log file, because the path is kept per
                    // instance.
                    _LogFilePath = System.IO.Path.Combine(logDir, "ScreenRecording_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
                }

                // Lines are appended with CRLF, one message per line. Multi-line messages, such as
                // the ffmpeg device list, keep their own line breaks.
                System.IO.File.AppendAllText(_LogFilePath, DateTime.Now.ToString("HH:mm:ss.fff") + " - " + message + "\r\n");
            }
            catch
            {
                // Ignore logging errors
            }
        }

        /// <summary>
        /// Logs debug info from control window
        /// </summary>
        public void LogFromControl(string message)
        {
            // The prefix marks lines sent by the control window in the shared log.
            LogToFile("[Control] " + message);
        }

        /// <summary>
        /// Opens input device 0 at 44.1 kHz mono with 16-bit samples and 50 ms buffers, about 2205
        /// samples or 4410 bytes per callback. It then shows the device name, or an error, in both
        /// overlay status texts and in the control window.
        /// </summary>
        private void StartAudioMonitoring()
        {
            // Release any monitor that is still running before starting a new one
            StopAudioMonitoring();

            try
            {
                // With no input device, the status shows the problem in red and no monitor is
                // created, so the level stays wherever it was.
                if (WaveInEvent.DeviceCount == 0)
                {
                    LogToFile("No audio input devices found");
                    // Dispatcher.Invoke runs the update inline when called from the UI thread,
                    // which is where this method is called from.
                    Dispatcher.Invoke(() =>
                    {
                        txtAudioStatus.Text = "No microphone detected";
                        txtAudioStatus.Foreground = Brushes.Red;
                        txtAudioStatusPreview.Text = "No microphone detected";
                        txtAudioStatusPreview.Foreground = Brushes.Red;
                        _controlWindow?.UpdateAudioStatus("No microphone detected", Brushes.Red);
                    });
                    return;
                }

                // Device 0's capabilities supply the name shown to the user.
                var deviceInfo = WaveInEvent.GetCapabilities(0);
                _CurrentAudioDevice = deviceInfo.ProductName;
                LogToFile("Starting audio monitoring on: " + _CurrentAudioDevice);

                _AudioMonitor = new WaveInEvent
                {
                    DeviceNumber = 0,
                    WaveFormat = new WaveFormat(44100, 1),
                    BufferMilliseconds = 50
                };

                // The handler is attached before recording starts, so the first buffer is not
                // missed.
                _AudioMonitor.DataAvailable += AudioMonitor_DataAvailable;
                _AudioMonitor.StartRecording();

                Dispatcher.Invoke(() =>
                {
                    txtAudioStatus.Text = _CurrentAudioDevice;
                    txtAudioStatus.Foreground = Brushes.Lime;
                    txtAudioStatusPreview.Text = _CurrentAudioDevice;
                    txtAudioStatusPreview.Foreground = Brushes.Lime;
                    _controlWindow?.UpdateAudioStatus(_CurrentAudioDevice, Brushes.Lime);
                });

                LogToFile("Audio monitoring started successfully");
            }
            catch (Exception ex)
            {
                LogToFile("Error starting audio monitoring: " + ex.Message);
                Dispatcher.Invoke(() =>
                {
                    txtAudioStatus.Text = "Audio monitoring failed";
                    txtAudioStatus.Foreground = Brushes.Red;
                    txtAudioStatusPreview.Text = "Audio monitoring failed";
                    txtAudioStatusPreview.Foreground = Brushes.Red;
                    _controlWindow?.UpdateAudioStatus("Audio monitoring failed", Brushes.Red);
                });
            }
        }

        /// <summary>
        /// Computes the peak of each buffer and smooths it into _CurrentAudioLevel, which the UI
        /// timers read. For example, starting at 0 with three full-scale buffers, the level goes to
        /// 0.3, then 0.51, then 0.657.
        /// </summary>
        private void AudioMonitor_DataAvailable(object sender, WaveInEventArgs e)
        {
            float maxSample = 0;
            // Steps two bytes at a time, one 16-bit sample per step.
            for (int i = 0; i < e.BytesRecorded; i += 2)
            {
                // The samples are little-endian: the low byte comes first and the high byte is
                // shifted up eight bits.
                short sample = (short)((e.Buffer[i + 1] << 8) | e.Buffer[i]);
                // Dividing by 32768 maps -32768 to exactly -1.0, so the absolute peak lies between
                // 0 and 1.
                float floatSample = sample / 32768f;
                if (Math.Abs(floatSample) > maxSample)
                {
                    maxSample = Math.Abs(floatSample);
                }
            }

            // 70% of the old level plus 30% of the new peak smooths out sudden jumps in the meter.
            _CurrentAudioLevel = _CurrentAudioLevel * 0.7f + (maxSample * 0.3f);
        }

        /// <summary>
        /// Stops, detaches and disposes the monitor, then sets the field to null, so repeated calls
        /// do nothing. The last smoothed level is kept in _CurrentAudioLevel.
        /// </summary>
        private void StopAudioMonitoring()
        {
            try
            {
                if (_AudioMonitor != null)
                {
                    // Recording is stopped before the handler is detached and the monitor
                    // disposed.
                    _AudioMonitor.StopRecording();
                    _AudioMonitor.DataAvailable -= AudioMonitor_DataAvailable;
                    _AudioMonitor.Dispose();
                    _AudioMonitor = null;
                    LogToFile("Audio monitoring stopped");
                }
            }
            catch (Exception ex)
            {
                LogToFile("Error stopping audio monitoring: " + ex.Message);
            }
        }

        /// <summary>
        /// Scales the smoothed level to both meters. For example, a level of 0.6 gives a 150-unit
        /// recording meter and a 120-unit preview meter, both yellow.
        /// </summary>
        private void UpdateAudioLevelMeter()
        {
            try
            {
                // Update recording state meter (250px max width)
                double maxWidth = 250;
                double meterWidth = _CurrentAudioLevel * maxWidth;
                AudioLevelMeter.Width = meterWidth;

                Brush meterColor;
                // Above 0.8 the meter turns red, above 0.5 yellow, and otherwise lime.
                if (_CurrentAudioLevel > 0.8f)
                    meterColor = Brushes.Red;
                else if (_CurrentAudioLevel > 0.5f)
                    meterColor = Brushes.Yellow;
                else
                    meterColor = Brushes.Lime;

                AudioLevelMeter.Fill = meterColor;

                // Update preview state meter (200px max width)
                double previewMaxWidth = 200;
                double previewMeterWidth = _CurrentAudioLevel * previewMaxWidth;
                AudioLevelMeterPreview.Width = previewMeterWidth;
                AudioLevelMeterPreview.Fill = meterColor; // Same color logic
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the same teardown as cancelling, stopping timers, the microphone and windows, and
        /// then opens the Windows sound control panel on the tab given in the argument. Errors are
        /// logged and shown in a message box.
        /// </summary>
        private void MicrophoneProperties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LogToFile("Opening microphone properties - cancelling recording window");

                // Stop any preview timer
                if (_PreviewTimer != null)
                {
                    _PreviewTimer.Stop();
                    _PreviewTimer = null;
                }

                // The recording timer is also stopped, in case this was reached mid-recording
                // through the control window.
                if (_RecordingTimer != null)
                {
                    _RecordingTimer.Stop();
                    _RecordingTimer = null;
                }

                StopAudioMonitoring();
                CloseControlWindow();
                CloseAllSelectorWindows();

                // Same hide, pump and close order as CloseButton_Click, so the host window does
                // not end up under the overlay.
                Topmost = false;
                Hide();
                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(100);
                Close();

                ScreenRecorderHost.RestoreMainWindow();
                LogToFile("Main window restored");

                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(100);
                // Cancellation is raised before the control panel opens, so the host has its
                // window back first.
                RaiseCancelled();

                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(200);

                LogToFile("Opening microphone properties dialog");
                // "control" with the mmsys.cpl argument opens the sound settings in a separate
                // process.
                Process.Start("control", "mmsys.cpl,,1");
            }
            catch (Exception ex)
            {
                LogToFile("Error opening microphone properties: " + ex.Message);
                System.Windows.MessageBox.Show("Could not open microphone settings: " + ex.Message, "Error");
            }
        }

        /// <summary>
        /// Starts dragging the timer panel. The mouse is captured so moves keep arriving, and the
        /// press is marked handled so it does not reach the window's selection handlers.
        /// </summary>
        private void TimerPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDraggingTimerPanel = true;
            _timerPanelDragStart = e.GetPosition(canvas);
            TimerPanel.CaptureMouse();
            e.Handled = true;
        }

        private void TimerPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDraggingTimerPanel)
            {
                // Moves the panel by the pointer's change since the last move; the drag start is
                // then updated to the current point. For example, going from (100, 100) to (110,
                // 95) moves the panel by +10, -5.
                Point currentPosition = e.GetPosition(canvas);
                double deltaX = currentPosition.X - _timerPanelDragStart.X;
                double deltaY = currentPosition.Y - _timerPanelDragStart.Y;

                double newLeft = Canvas.GetLeft(TimerPanel) + deltaX;
                double newTop = Canvas.GetTop(TimerPanel) + deltaY;

                Canvas.SetLeft(TimerPanel, newLeft);
                Canvas.SetTop(TimerPanel, newTop);

                _timerPanelDragStart = currentPosition;
                e.Handled = true;
            }
        }

        private void TimerPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDraggingTimerPanel)
            {
                // Releasing the capture ends the drag.
                _isDraggingTimerPanel = false;
                TimerPanel.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same dragging scheme as the timer panel, with its own flag and start point.
        /// </summary>
        private void ToolbarPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDraggingToolbarPanel = true;
            _toolbarPanelDragStart = e.GetPosition(canvas);
            ToolbarPanel.CaptureMouse();
            e.Handled = true;
        }

        private void ToolbarPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDraggingToolbarPanel)
            {
                // Each move shifts the toolbar by the pointer's change since the previous move.
                Point currentPosition = e.GetPosition(canvas);
                double deltaX = currentPosition.X - _toolbarPanelDragStart.X;
                double deltaY = currentPosition.Y - _toolbarPanelDragStart.Y;

                double newLeft = Canvas.GetLeft(ToolbarPanel) + deltaX;
                double newTop = Canvas.GetTop(ToolbarPanel) + deltaY;

                Canvas.SetLeft(ToolbarPanel, newLeft);
                Canvas.SetTop(ToolbarPanel, newTop);

                _toolbarPanelDragStart = currentPosition;
                e.Handled = true;
            }
        }

        private void ToolbarPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDraggingToolbarPanel)
            {
                // Releasing the capture ends the toolbar drag.
                _isDraggingToolbarPanel = false;
                ToolbarPanel.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// ORs in both flags, so that together with the almost-transparent background every click
        /// passes through the overlay while recording.
        /// </summary>
        private void MakeWindowClickThrough()
        {
            try
            {
                var hwnd = new WindowInteropHelper(this).Handle;
                int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                // The flags are OR'd into the current style, so bits set by WPF stay intact.
                SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT | WS_EX_LAYERED);
                LogToFile("Window made click-through");
            }
            catch (Exception ex)
            {
                LogToFile("Error making window click-through: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears only WS_EX_TRANSPARENT, so the overlay takes input again. WS_EX_LAYERED stays
        /// set.
        /// </summary>
        private void RestoreWindowInteraction()
        {
            try
            {
                var hwnd = new WindowInteropHelper(this).Handle;
                int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                // AND with the inverted flag turns that one bit off.
                SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle & ~WS_EX_TRANSPARENT);
                LogToFile("Window interaction restored");
            }
            catch (Exception ex)
            {
                LogToFile("Error restoring window interaction: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the recording timer and FFmpeg process
        /// </summary>
        private void StartRecordingTimer()
        {
            // Set video file path
            VideoFilePath = GetNewVideoFilePath();

            // Sets up one recording session: a new file path, the toolbar in recording mode, pause
            // bookkeeping reset, a 250 ms display timer, StartTime, the microphone, and then the
            // ffmpeg process.
            LogToFile("StartRecordingTimer called");
            // Start is hidden and Stop shown on the overlay's toolbar.
            SetToolbarRecordingMode();

            // Initialize pause/resume tracking
            _isPaused = false;
            // Any segments left from an earlier session in this window are forgotten.
            _videoSegments.Clear();
            _elapsedBeforePause = TimeSpan.Zero;

            // Start recording timer
            _RecordingTimer = new DispatcherTimer();
            // Four ticks a second keep the hh:mm:ss text close to the real elapsed time.
            _RecordingTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            _RecordingTimer.Tick += RecordingTimer_Tick;
            _RecordingTimer.Start();
            StartTime = DateTime.Now;

            // StartAudioMonitoring first stops any running monitor, so this replaces the one that
            // fed the preview meter.
            StartAudioMonitoring();

            // Start FFmpeg recording
            StartFFmpegRecording();
        }

        /// <summary>
        /// Returns the first DirectShow audio capture device listed by FFmpeg,
        /// or null if none is found.
        /// </summary>
        private string GetDefaultAudioDevice()
        {
            // Asks ffmpeg to list DirectShow devices and returns the first quoted name after the
            // "DirectShow audio devices" heading, skipping "Alternative name" lines. If there is
            // no such heading or no quoted name, it returns null, and StartFFmpegRecording then
            // records video only.
            try
            {
                // The same ffmpeg location is built in every method that starts ffmpeg.
                string ffmpegPath = Path.Combine(ScreenRecorderHost.GetAppPath(), "converter", "ffmpeg.exe");
                if (!File.Exists(ffmpegPath))
                {
                    LogToFile("FFmpeg not found, cannot list audio devices");
                    return null;
                }

                // List the DirectShow devices via FFmpeg.
                var listProcess = Process.Start(new ProcessStartInfo
                {
                    FileName = ffmpegPath,
                    Arguments = "-list_devices true -f dshow -i dummy",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                });

                try
                {
                    // The list is printed on stderr. ReadToEnd returns once ffmpeg closes that
                    // stream, so the 3 s WaitForExit normally returns at once.
                    string output = listProcess.StandardError.ReadToEnd();
                    listProcess.WaitForExit(3000);

                    LogToFile("FFmpeg audio devices:");
                    LogToFile(output);

                    // Splitting on '\n' leaves a '\r' at the end of each line, but that does not
                    // affect the search for quotes.
                    string[] lines = output.Split('\n');
                    bool inAudioSection = false;

                    foreach (string line in lines)
                    {
                        // Lines before the audio heading, such as video devices, are skipped.
                        if (line.Contains("DirectShow audio devices"))
                        {
                            inAudioSection = true;
                            continue;
                        }
                        if (!inAudioSection)
                            continue;

                        // Lines with quotes are name lines; lines naming an alternative device
                        // path are excluded.
                        if (line.Contains("\"") && !line.Contains("Alternative name"))
                        {
                            // The text between the first and last quote is taken. For example, a
                            // line reading [dshow] "Microphone (USB Audio)" yields Microphone (USB
                            // Audio).
                            int firstQuote = line.IndexOf('"');
                            int lastQuote = line.LastIndexOf('"');
                            if (firstQuote >= 0 && lastQuote > firstQuote)
                            {
                                string deviceName = line.Substring(firstQuote + 1, lastQuote - firstQuote - 1);
                                LogToFile("Found audio device: " + deviceName);
                                return deviceName;
                            }
                        }
                    }

                    LogToFile("No audio device found in FFmpeg output");
                    return null;
                }
                finally
                {
                    // The listing process is disposed on every path out of the inner block,
                    // including the early returns.
                    listProcess?.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogToFile("Error detecting audio device: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Starts FFmpeg recording process.
        /// Uses gdigrab for screen capture + dshow for audio at 15fps with ultrafast preset
        /// to keep file sizes smaller.
        /// </summary>
        private void StartFFmpegRecording()
        {
            // Builds and starts one ffmpeg process for the current segment. It grabs the desktop
            // region at the physical RecordLeft/Top/Width/Height at 15 frames per second, encodes
            // it with libx264 ultrafast at CRF 28 in yuv420p, adds AAC audio at 128 kb/s when a
            // device is found, and overwrites VideoFilePath with -y. Any failure is shown in a
            // message box.
            try
            {
                string ffmpegPath = Path.Combine(ScreenRecorderHost.GetAppPath(), "converter", "ffmpeg.exe");
                if (!File.Exists(ffmpegPath))
                {
                    throw new FileNotFoundException($"FFmpeg not found at: {ffmpegPath}");
                }

                // Log the geometry in play before the capture args are built.
                double dpiScaleX = 1.0;
                // The scale factor is read only for the log line below and does not affect the
                // capture values.
                try { dpiScaleX = VisualTreeHelper.GetDpi(this).DpiScaleX; } catch { }

                // Are we about to capture the entirety of the selected screen?
                bool isFullScreen = _selectedScreen != null
                    && RecordWidth >= _selectedScreen.Bounds.Width - 4
                    && RecordHeight >= _selectedScreen.Bounds.Height - 4;

                // isFullScreen is only logged. The 4-pixel tolerance covers the even trim; for
                // example, a 1079-pixel height trimmed to 1078 still counts against 1080.
                LogToFile($"FFmpeg geometry: offset=({RecordLeft},{RecordTop}) size={RecordWidth}x{RecordHeight} " +
                          $"dpiScale={dpiScaleX:0.###} fullScreen={isFullScreen} " +
                          $"selectedScreenBounds=({_selectedScreen?.Bounds.Left},{_selectedScreen?.Bounds.Top}," +
                          $"{_selectedScreen?.Bounds.Width}x{_selectedScreen?.Bounds.Height}) ffmpegExists={File.Exists(ffmpegPath)}");

                // Get audio device for recording
                string audioDevice = GetDefaultAudioDevice();
                string ffmpegArgs;

                if (!string.IsNullOrEmpty(audioDevice))
                {
                    LogToFile("Recording with audio device: " + audioDevice);
                    // Double quotes inside the device name are escaped with a backslash, so the
                    // name stays a single quoted argument.
                    string quotedDevice = audioDevice.Replace("\"", "\\\"");
                    // For the area 100, 50 with 640x480 pixels, the capture part reads "-offset_x
                    // 100 -offset_y 50 -video_size 640x480 -i desktop".
                    ffmpegArgs =
                        $"-f gdigrab -framerate 15 -offset_x {RecordLeft} -offset_y {RecordTop} " +
                        $"-video_size {RecordWidth}x{RecordHeight} -i desktop " +
                        $"-f dshow -i audio=\"{quotedDevice}\" " +
                        $"-c:v libx264 -preset ultrafast -crf 28 -c:a aac -b:a 128k " +
                        $"-pix_fmt yuv420p -y \"{VideoFilePath}\"";
                }
                else
                {
                    LogToFile("No audio device found, recording video only");
                    ffmpegArgs =
                        $"-f gdigrab -framerate 15 -offset_x {RecordLeft} -offset_y {RecordTop} " +
                        $"-video_size {RecordWidth}x{RecordHeight} -i desktop " +
                        $"-c:v libx264 -preset ultrafast -crf 28 -pix_fmt yuv420p " +
                        $"-y \"{VideoFilePath}\"";
                }

                LogToFile($"FFmpeg args: {ffmpegArgs}");

                // A new Process object is created for each segment and replaces the field, so the
                // pause, stop and cancel code always acts on the latest segment.
                _FFmpegProcess = new Process();
                _FFmpegProcess.StartInfo.FileName = ffmpegPath;
                _FFmpegProcess.StartInfo.Arguments = ffmpegArgs;
                _FFmpegProcess.StartInfo.UseShellExecute = false;
                _FFmpegProcess.StartInfo.CreateNoWindow = true;
                // stdin is redirected so pause, stop and cancel can write "q" to end the recording
                // cleanly.
                _FFmpegProcess.StartInfo.RedirectStandardInput = true;
                _FFmpegProcess.StartInfo.RedirectStandardError = true;
                _FFmpegProcess.StartInfo.RedirectStandardOutput = true;

                // ffmpeg writes its progress and errors to stderr. The lines are appended to
                // _FFmpegOutput, which nothing in this class clears, so it collects the output of
                // every segment and is shown in the error dialogs.
                _FFmpegProcess.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        _FFmpegOutput.AppendLine(e.Data);
                    }
                };

                // Log when FFmpeg exits unexpectedly during recording, with its exit
                // code and stderr tail.
                _FFmpegProcess.EnableRaisingEvents = true;
                // The Exited event fires on a worker thread. It logs only while the recording
                // timer exists and the recording is not paused, which excludes exits caused by
                // pausing.
                _FFmpegProcess.Exited += (sender, e) =>
                {
                    try
                    {
                        int exitCode = _FFmpegProcess.ExitCode;
                        // ExitCode is read before the condition is checked; any exception is
                        // swallowed by the empty catch.
                        if (_RecordingTimer != null && !_isPaused)
                        {
                            // Unexpected — still mid-recording, not a user-initiated stop.
                            string tail = _FFmpegOutput.ToString();
                            // Only the last 1500 characters are logged; for example, a
                            // 4000-character buffer is logged from character 2500 on.
                            if (tail.Length > 1500)
                                tail = tail.Substring(tail.Length - 1500);
                            LogToFile($"FFmpeg exited UNEXPECTEDLY during recording. ExitCode={exitCode}. Stderr tail:\r\n{tail}");
                        }
                    }
                    catch { }
                };

                // Start must come before BeginErrorReadLine, which needs a running process with
                // redirected stderr.
                _FFmpegProcess.Start();
                // Reading stderr asynchronously keeps it flowing, so ffmpeg does not block on a
                // full pipe during long recordings.
                _FFmpegProcess.BeginErrorReadLine();
                LogToFile($"FFmpeg process started (PID={_FFmpegProcess.Id})");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Failed to start recording: {ex.Message}", "Recording Error");
            }
        }

        /// <summary>
        /// Puts the overlay toolbar into its not-recording state. It also marks the host main
        /// window as not shown and updates the toggle's label to match.
        /// </summary>
        private void SetToolbarPausedMode()
        {
            StartRecordingButton.Visibility = Visibility.Visible;
            StopRecordingButton.Visibility = Visibility.Collapsed;
            // The host toggle only appears when the host has a main window that can be minimized
            // or restored.
            ShowHideMitarenButton.Visibility = ScreenRecorderHost.HasHostMainWindow ? Visibility.Visible : Visibility.Collapsed;
            _mitarenVisible = false;
            UpdateMitarenToggle();
        }

        /// <summary>
        /// Swaps the overlay copy and wizard instructions when capturing a still image instead of video.
        /// </summary>
        private void ApplyScreenshotModeUi()
        {
            // Only changes texts; video mode keeps the XAML defaults.
            if (!ScreenshotMode)
                return;

            InstructionsText.Text = "SELECT SCREENSHOT AREA";
            InstructionsStep3.Text = "Click Take Screenshot";
            RecordEntireScreenButton.Content = "Screenshot Entire Screen";
        }

        /// <summary>
        /// Hides Mitaren so captures show desktop/apps underneath. Runs once when the overlay opens.
        /// </summary>
        private void MinimizeHostOnOpen()
        {
            // One-shot per window. The flag is set before the host check, so a window without a
            // host main window also skips later calls.
            if (_hostMinimizedOnOpen)
                return;

            _hostMinimizedOnOpen = true;
            if (!ScreenRecorderHost.HasHostMainWindow)
                return;

            // Minimizing the host lets the overlay show the desktop and applications that will be
            // captured.
            ScreenRecorderHost.MinimizeMainWindow();
            _mitarenVisible = false;
            // Topmost, Activate and Focus bring the overlay back to the front and give it the
            // keyboard after the host window is minimized.
            Topmost = true;
            Activate();
            this.Focus();
        }

        /// <summary>
        /// Toggles the host main window between minimized and restored and keeps _mitarenVisible in
        /// step. After restoring, the overlay is made topmost and activated again so it stays in
        /// front.
        /// </summary>
        private void ShowHideMitarenButton_Click(object sender, RoutedEventArgs e)
        {
            if (_mitarenVisible)
            {
                ScreenRecorderHost.MinimizeMainWindow();
                _mitarenVisible = false;
            }
            else
            {
                ScreenRecorderHost.RestoreMainWindow();
                _mitarenVisible = true;
                Topmost = true;
                Activate();
            }
            UpdateMitarenToggle();
        }

        private void UpdateMitarenToggle()
        {
            // The label shows the action the next click will perform.
            ShowHideMitarenButton.Content = _mitarenVisible ? "Hide Mitaren" : "Show Mitaren";
        }

        private void SetToolbarRecordingMode()
        {
            // The overlay toolbar switches to Stop. Pause and Resume are switched by their own
            // handlers.
            StartRecordingButton.Visibility = Visibility.Collapsed;
            StopRecordingButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Updates audio level meter in Ready state
        /// </summary>
        private void PreviewTimer_Tick(object sender, EventArgs e)
        {
            // Pushes the smoothed microphone level to the overlay meters and to the control
            // window. Errors are swallowed, so a tick during teardown cannot crash.
            try
            {
                UpdateAudioLevelMeter();
                // The control window may already be closed, hence the null-conditional call.
                _controlWindow?.UpdateAudioLevel(_CurrentAudioLevel);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Updates recording timer display
        /// </summary>
        private void RecordingTimer_Tick(object sender, EventArgs e)
        {
            // Writes the elapsed time to the big timer, the mini bar and the control window. The
            // level meter in the control window is updated on the same tick.
            try
            {
                var timeSpan = CalculateRecordingTime();
                txtTimer.Text = timeSpan;
                MiniTimerText.Text = timeSpan;
                if (_controlWindow != null)
                {
                    _controlWindow.UpdateTimer(timeSpan);
                    _controlWindow.UpdateAudioLevel(_CurrentAudioLevel);
                }
            }
            catch (Exception ex)
            {
                // An exception's message is shown in place of the time, so a failure is visible in
                // the timer text.
                txtTimer.Text = ex.Message;
            }
        }

        /// <summary>
        /// Computes elapsed recording time, excluding paused time.
        /// </summary>
        private string CalculateRecordingTime()
        {
            // While paused, the current run counts as zero, so the total freezes. For example,
            // 00:01:30 recorded before a pause plus a resume 45 s ago shows 00:02:15. The hh
            // format shows only the hours part, so days are dropped from the display.
            var sessionElapsed = _isPaused ? TimeSpan.Zero : (DateTime.Now - StartTime);
            var totalElapsed = _elapsedBeforePause + sessionElapsed;
            string totalTimeString = @"hh\:mm\:ss";
            return totalElapsed.ToString(totalTimeString);
        }

        /// <summary>
        /// Stop recording button clicked
        /// </summary>
        private void StopRecording_Click(object sender, RoutedEventArgs e)
        {
            // The overlay button and the control window's Stop share the stop flow.
            OnControlWindowStopRecording();
        }

        /// <summary>
        /// Called by RecordingControlWindow when Stop is clicked.
        /// </summary>
        public void OnControlWindowStopRecording()
        {
            // Stops the timer and the microphone, ends ffmpeg by writing "q" (killing it after 5
            // s), joins segments if the recording was paused, and checks the result. A file over
            // 1024 bytes leads to the description and transcription step; otherwise an error
            // dialog is shown and the overlay closes with cancellation.
            LogToFile("=== OnControlWindowStopRecording called ===");

            // This value is replaced below by the joined or single-segment path.
            string finalVideoPath = VideoFilePath;

            // Stop timer
            if (_RecordingTimer != null)
            {
                // The timer is stopped but the field keeps the object, which is one reason ESC no
                // longer goes back to area selection after Stop.
                _RecordingTimer.Stop();
            }
            LogToFile("Timer stopped");

            // Stop audio monitoring
            StopAudioMonitoring();

            // Update UI
            TimerPanel.Visibility = Visibility.Collapsed;
            // The mini bar is hidden too, in case Stop came from the full panel while the bar was
            // showing.
            MiniRecordingButton.Visibility = Visibility.Collapsed;
            SetToolbarPausedMode();
            LogToFile("UI updated");

            // Stop FFmpeg properly - send 'q' to its stdin
            if (!_isPaused && _FFmpegProcess != null && !_FFmpegProcess.HasExited)
            {
                // Only reached while a segment is still running; a paused recording has no live
                // ffmpeg process.
                try
                {
                    LogToFile("Sending 'q' to FFmpeg stdin...");
                    // "q" on stdin asks ffmpeg to finish the file and exit. Writing the MP4's
                    // closing metadata at the end is what makes the file playable.
                    _FFmpegProcess.StandardInput.WriteLine("q");
                    _FFmpegProcess.StandardInput.Flush();

                    LogToFile("Waiting for FFmpeg to exit...");
                    // Waits up to 5 s for the exit, then kills the process and waits up to 2 s
                    // more.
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

                    // Give filesystem time to flush file buffers
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    // If anything fails, ffmpeg is killed anyway, so no capture process outlives
                    // the overlay.
                    LogToFile("Error stopping FFmpeg: " + ex.Message);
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
                // Recording was paused, FFmpeg already stopped
                LogToFile("Recording was paused, FFmpeg already stopped");
            }
            else
            {
                // Reached when ffmpeg failed to start or has already exited.
                LogToFile("FFmpeg process was null or already exited");
            }

            // Ensure all UI updates are processed
            ScreenRecorderHost.DoEvents();

            // Join the segments if the recording was paused at least once
            if (_videoSegments.Count > 0 || _isPaused)
            {
                // Any pause leaves at least one segment in the list, so joining is needed;
                // ConcatenateVideoSegments adds the last running segment itself.
                LogToFile("Multiple segments detected, concatenating...");
                // If joining fails, the last segment comes back instead.
                finalVideoPath = ConcatenateVideoSegments();
            }
            else
            {
                // An unpaused recording is a single file at VideoFilePath.
                finalVideoPath = VideoFilePath;
            }

            LogToFile("Checking if file exists: " + finalVideoPath);
            // A missing file leads to the error dialog and the cancel path below.
            if (System.IO.File.Exists(finalVideoPath))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(finalVideoPath);
                // The size is logged before the threshold check, so rejected files show up in the
                // log too.
                LogToFile($"File exists! Size: {fi.Length} bytes");

                // Only attach if file has something real
                if (fi.Length > 1024)
                {
                    // 1024 bytes is the cut-off between a real recording and an almost empty
                    // output.
                    LogToFile("File is valid, showing description panel for transcription");
                    // The click-through style is removed, so the description and attach controls
                    // can be used.
                    RestoreWindowInteraction();
                    // A non-null value marks the waiting-for-attach phase; the ESC handler stops
                    // acting and the attach and cancel handlers use this path.
                    _finalVideoPathForAttach = finalVideoPath;
                    // A dated default description, which is replaced if transcription returns
                    // text.
                    Description = "Screen recording " + DateTime.Now.ToString("g");
                    if (_controlWindow != null)
                    {
                        // The control window shows the description step when it exists; otherwise
                        // the overlay's own DescriptionPanel is shown.
                        _controlWindow.ShowDescriptionState("Recording Complete", "RECORDING COMPLETE");
                        _controlWindow.UpdateTranscriptionStatus("Transcribing audio...", new SolidColorBrush(Colors.Orange));
                    }
                    else
                    {
                        DescriptionPanel.Visibility = Visibility.Visible;
                        txtTranscriptionStatus.Text = "Transcribing audio...";
                    }
                    // Started without awaiting. The overlay stays open while transcription runs,
                    // and the user attaches or cancels later.
                    TranscribeVideoAudioAsync(finalVideoPath);
                    return;
                }
                else
                {
                    // The dialog includes the collected ffmpeg stderr to help explain why the
                    // output is empty.
                    System.Windows.MessageBox.Show(
                        $"Recording file is too small ({fi.Length} bytes) — likely no video data.\n\nFile: {finalVideoPath}\n\nFFmpeg output:\n{_FFmpegOutput}",
                        "Recording Error");
                }
            }
            else
            {
                // The missing-file dialog shows the same stderr output.
                System.Windows.MessageBox.Show(
                    $"Recording failed - video file was not created.\n\nFile: {finalVideoPath}\n\nFFmpeg output:\n{_FFmpegOutput}",
                    "Recording Error");
            }

            // Error path: close the window, restore the main window and cancel
            LogToFile("=== Error path: closing window ===");
            // The error path closes every window and restores the host before raising
            // cancellation.
            CloseAndRestoreMainWindow();
            RaiseCancelled();
        }

        /// <summary>
        /// Pause button clicked
        /// </summary>
        private void PauseRecording_Click(object sender, RoutedEventArgs e)
        {
            // The overlay button and the control window's Pause share this method.
            OnControlWindowPauseRecording();
        }

        /// <summary>
        /// Called by RecordingControlWindow when Pause is clicked.
        /// </summary>
        public void OnControlWindowPauseRecording()
        {
            // Pausing ends the current ffmpeg process and keeps its file as a segment; Resume
            // later starts a new file. For example, with StartTime 10:00:00 and a pause at
            // 10:01:30, _elapsedBeforePause grows by 1:30.
            LogToFile("=== OnControlWindowPauseRecording called ===");

            // A second Pause while already paused does nothing, so elapsed time is not added
            // twice.
            if (_isPaused)
                return;

            _isPaused = true;
            _pauseTime = DateTime.Now;
            // Adds the current run's length to the running total that CalculateRecordingTime uses.
            _elapsedBeforePause += DateTime.Now - StartTime;
            LogToFile($"Elapsed before pause: {_elapsedBeforePause}");

            // Stop timer
            if (_RecordingTimer != null)
            {
                // The timer stops, so the display freezes at the paused total.
                _RecordingTimer.Stop();
            }

            // Update UI
            PauseRecordingButton.Visibility = Visibility.Collapsed;
            // Pause and Resume swap places, and the indicators turn orange to show the paused
            // state.
            ResumeRecordingButton.Visibility = Visibility.Visible;
            txtTimer.Foreground = Brushes.Orange;
            txtRecordingStatus.Text = "⋮⋮  PAUSED  ⋮⋮";
            txtRecordingStatus.Foreground = Brushes.Orange;
            MiniDotIndicator.Fill = Brushes.Orange;
            MiniRecordingButton.BorderBrush = Brushes.Orange;
            // The control window switches to its paused layout.
            _controlWindow?.ShowPausedState();

            // Stop FFmpeg gracefully
            StopCurrentFFmpegSegment();

            // Store current segment
            if (System.IO.File.Exists(VideoFilePath))
            {
                // The segment is kept only if ffmpeg actually produced the file; a missing file is
                // left out of the join.
                _videoSegments.Add(VideoFilePath);
                LogToFile("Added segment to list: " + VideoFilePath);
            }

            // At this point no ffmpeg process is running until Resume.
            LogToFile("Recording paused");
        }

        /// <summary>
        /// Resume button clicked
        /// </summary>
        private void ResumeRecording_Click(object sender, RoutedEventArgs e)
        {
            // The overlay button and the control window's Resume share this method.
            OnControlWindowResumeRecording();
        }

        /// <summary>
        /// Called by RecordingControlWindow when Resume is clicked.
        /// </summary>
        public void OnControlWindowResumeRecording()
        {
            // Starts a new segment into a fresh file with the same capture geometry. StartTime is
            // reset so the time display continues from the paused total.
            LogToFile("=== OnControlWindowResumeRecording called ===");

            // Resume does nothing unless the recording is paused.
            if (!_isPaused)
                return;

            _isPaused = false;

            // Update UI
            ResumeRecordingButton.Visibility = Visibility.Collapsed;
            // Buttons and indicators return to the recording colours.
            PauseRecordingButton.Visibility = Visibility.Visible;
            txtTimer.Foreground = Brushes.Red;
            txtRecordingStatus.Text = "⋮⋮  RECORDING  ⋮⋮";
            txtRecordingStatus.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(170, 255, 255, 255));
            MiniDotIndicator.Fill = Brushes.Red;
            MiniRecordingButton.BorderBrush = Brushes.Red;
            _controlWindow?.ShowResumedState();

            // Create new video file path for this segment
            VideoFilePath = GetNewVideoFilePath();
            // The new segment gets its own GUID-named file; earlier segments stay listed in
            // _videoSegments.
            LogToFile("Starting new segment: " + VideoFilePath);

            // Resume timer
            StartTime = DateTime.Now;
            // The existing timer object is restarted rather than replaced.
            if (_RecordingTimer != null)
            {
                _RecordingTimer.Start();
            }

            // Start new FFmpeg segment
            StartFFmpegRecording();

            LogToFile("Recording resumed");
        }

        /// <summary>
        /// Stops the current FFmpeg segment gracefully
        /// </summary>
        private void StopCurrentFFmpegSegment()
        {
            // Ends the current segment the same way Stop does: "q" on stdin, up to 5 s to exit,
            // then a kill with a 2 s wait. The pause after it is shorter, at 500 ms.
            if (_FFmpegProcess != null && !_FFmpegProcess.HasExited)
            {
                try
                {
                    LogToFile("Stopping FFmpeg segment gracefully...");
                    _FFmpegProcess.StandardInput.WriteLine("q");
                    _FFmpegProcess.StandardInput.Flush();

                    // A clean exit lets ffmpeg finish the segment file; a kill may leave it
                    // incomplete.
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

                    // Give filesystem time to flush
                    System.Threading.Thread.Sleep(500);
                }
                catch (Exception ex)
                {
                    // On an error the process is killed if it is still running; failures of the
                    // kill itself are ignored.
                    LogToFile("Error stopping FFmpeg segment: " + ex.Message);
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
        /// Joins the recorded segments into one video with FFmpeg's concat demuxer.
        /// Falls back to the last segment if joining fails.
        /// </summary>
        private string ConcatenateVideoSegments()
        {
            // Joins the segments in the order they were recorded into a new MP4 by stream copy. On
            // success the segment files and list are deleted. On failure the segments stay on disk
            // and the last one is returned.
            if (_videoSegments.Count == 0)
            {
                LogToFile("No segments to concatenate");
                return VideoFilePath;
            }

            // Include the segment that was still running when Stop was pressed
            if (File.Exists(VideoFilePath) && !_videoSegments.Contains(VideoFilePath))
            {
                // After a Stop while recording, the live segment is not yet in the list. After a
                // Stop while paused, it was already added on pause, and the Contains check keeps
                // it from appearing twice.
                _videoSegments.Add(VideoFilePath);
            }

            // A single segment, for example from a pause followed by Stop, is returned as it is.
            if (_videoSegments.Count == 1)
            {
                LogToFile("Only one segment, no concatenation needed");
                return _videoSegments[0];
            }

            LogToFile($"Concatenating {_videoSegments.Count} segments...");

            try
            {
                string ffmpegPath = Path.Combine(ScreenRecorderHost.GetAppPath(), "converter", "ffmpeg.exe");
                // The output gets a new GUID name; the list file goes into a separate GUID temp
                // folder.
                string outputPath = GetNewVideoFilePath();
                string listPath = Path.Combine(ScreenRecorderHost.GetTempPath(ScreenRecorderHost.GetNewGUID()), "concat_list.txt");
                string listDir = Path.GetDirectoryName(listPath);
                if (!Directory.Exists(listDir))
                {
                    Directory.CreateDirectory(listDir);
                }

                // The list file is closed by the using block before ffmpeg reads it.
                using (var writer = new StreamWriter(listPath))
                {
                    foreach (string segment in _videoSegments)
                    {
                        // Entries use the concat-list form file '...'. Backslashes become slashes,
                        // and a single quote is written as '\'' to close the quote, add an escaped
                        // quote and reopen it. For example, C:\t\a'b.mp4 becomes file
                        // 'C:/t/a'\''b.mp4'.
                        string escapedSegment = segment.Replace("\\", "/").Replace("'", "'\\''");
                        writer.WriteLine("file '" + escapedSegment + "'");
                        LogToFile("  Added segment: " + segment);
                    }
                }

                // -safe 0 allows absolute paths in the list. -c copy joins without re-encoding,
                // which works because every segment comes from the same capture arguments and
                // size.
                string concatArgs = $"-f concat -safe 0 -i \"{listPath}\" -c copy -y \"{outputPath}\"";
                LogToFile("FFmpeg concat args: " + concatArgs);

                using (Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = ffmpegPath,
                    Arguments = concatArgs,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                }))
                {
                    // stderr is read to the end and then up to 30 s allowed for exit. If ffmpeg
                    // were still running, reading ExitCode would throw and the catch would return
                    // the last segment.
                    string output = process.StandardError.ReadToEnd();
                    process.WaitForExit(30000);
                    LogToFile($"FFmpeg concat exit code: {process.ExitCode}");
                    if (!string.IsNullOrEmpty(output))
                    {
                        LogToFile("FFmpeg concat output: " + output);
                    }

                    // Success needs both exit code 0 and an output file.
                    if (process.ExitCode == 0 && File.Exists(outputPath))
                    {
                        var outputInfo = new FileInfo(outputPath);
                        LogToFile($"Concatenated video created: {outputPath}, size: {outputInfo.Length} bytes");

                        foreach (string segment in _videoSegments)
                        {
                            try { if (File.Exists(segment)) File.Delete(segment); } catch { }
                        }
                        try { File.Delete(listPath); } catch { }

                        return outputPath;
                    }

                    // Segments are kept on disk in this case; only the last one is returned.
                    LogToFile("Concatenation failed, returning last segment");
                    return _videoSegments.Last();
                }
            }
            catch (Exception ex)
            {
                LogToFile("Error concatenating segments: " + ex.Message);
                return _videoSegments.Last();
            }
        }

        /// <summary>
        /// Transcribes the audio from the video file (optional - won't fail recording if unavailable)
        /// </summary>
        private async Task TranscribeVideoAudioAsync(string videoFilePath)
        {
            // Runs without being awaited by its caller, and all exceptions are caught here. It
            // extracts the audio as 16 kHz mono 16-bit PCM WAV into the system temp folder, passes
            // it to the host's transcriber, and puts the text into Description unless it is empty
            // or starts with "Error" or "No speech". Because it starts on the UI thread, each
            // await resumes there, so the status updates can touch controls.
            try
            {
                LogToFile("Starting transcription of video audio...");

                // Without a registered transcriber, the user is only asked to type a description.
                if (ScreenRecorderHost.TranscribeFileAsync == null)
                {
                    UpdateTranscriptionStatus("Enter a description", new SolidColorBrush(Colors.Orange));
                    LogToFile("No transcriber registered on ScreenRecorderHost - skipping transcription");
                    return;
                }

                // The WAV goes to the system temp folder, not the host's, and is deleted after
                // transcription.
                string tempAudioPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".wav");
                string ffmpegPath = Path.Combine(ScreenRecorderHost.GetAppPath(), "converter", "ffmpeg.exe");
                // -vn drops the video, and -ar 16000 -ac 1 produce 16 kHz mono samples.
                string extractArgs = $"-i \"{videoFilePath}\" -vn -acodec pcm_s16le -ar 16000 -ac 1 -y \"{tempAudioPath}\"";

                var startInfo = new ProcessStartInfo
                {
                    FileName = ffmpegPath,
                    Arguments = extractArgs,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };

                using (Process process = Process.Start(startInfo))
                {
                    // The stderr read is awaited, so the UI stays responsive while ffmpeg
                    // extracts; the WaitForExit after it is then brief.
                    await process.StandardError.ReadToEndAsync();
                    process.WaitForExit(30000);
                    LogToFile($"Audio extraction exit code: {process.ExitCode}");
                }

                if (File.Exists(tempAudioPath))
                {
                    // The transcription call is awaited too, so it does not block the window while
                    // it runs.
                    string transcription = await ScreenRecorderHost.TranscribeFileAsync(tempAudioPath);
                    // Results that start with "Error" or "No speech" are treated as failures and
                    // keep the default description.
                    if (!string.IsNullOrEmpty(transcription) && !transcription.StartsWith("Error") && !transcription.StartsWith("No speech"))
                    {
                        Description = transcription;
                        UpdateTranscriptionStatus("Transcription complete - edit if needed", new SolidColorBrush(Colors.Lime));
                        LogToFile("Transcription completed successfully");
                    }
                    else
                    {
                        UpdateTranscriptionStatus("Could not transcribe - enter description manually", new SolidColorBrush(Colors.Orange));
                        LogToFile("Transcription result: " + transcription);
                    }

                    // The temporary WAV is deleted whatever the result; a failed delete is
                    // ignored.
                    try { File.Delete(tempAudioPath); } catch { }
                }
                else
                {
                    // Reached when ffmpeg produced no WAV, for example because the recording has
                    // no audio track.
                    UpdateTranscriptionStatus("Could not extract audio for transcription", new SolidColorBrush(Colors.Orange));
                    LogToFile("Failed to extract audio for transcription");
                }
            }
            catch (Exception ex)
            {
                LogToFile("Transcription error: " + ex.Message);
                UpdateTranscriptionStatus("Transcription unavailable", new SolidColorBrush(Colors.Orange));
            }
        }

        /// <summary>
        /// Attach button clicked
        /// </summary>
        private void AttachButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes every window first, so the host main window is not blocked, and then hands
            // the file and description to the host page (AttachFile, then ShowItemsList) or,
            // without a page, to RecordingCompleted.
            LogToFile("=== AttachButton_Click called ===");
            try
            {
                // The description panel is hidden before the close sequence starts.
                DescriptionPanel.Visibility = Visibility.Collapsed;

                // Close the recording window first to avoid blocking the main window
                CloseControlWindow();
                CloseAllSelectorWindows();

                // Same close order as the cancel path: drop Topmost, hide, pump, pause, close.
                Topmost = false;
                Hide();
                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(100);
                Close();

                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(200);

                // The host window is restored before the file is handed over, so the attach lands
                // in a visible page.
                ScreenRecorderHost.RestoreMainWindow();
                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(100);

                // The file is handed over only if it still exists.
                if (!string.IsNullOrEmpty(_finalVideoPathForAttach) && System.IO.File.Exists(_finalVideoPathForAttach))
                {
                    // An empty or whitespace description is replaced with a dated default.
                    string desc = string.IsNullOrWhiteSpace(Description) ? "Screen recording " + DateTime.Now.ToString("g") : Description;
                    if (HostPage != null)
                    {
                        HostPage.AttachFile(_finalVideoPathForAttach, desc);
                        HostPage.ShowItemsList();
                    }
                    else
                    {
                        RecordingCompleted?.Invoke(_finalVideoPathForAttach, desc);
                    }
                    LogToFile("File attached successfully with description");
                }
            }
            catch (Exception ex)
            {
                LogToFile("Error in AttachButton_Click: " + ex.Message);
            }
        }

        /// <summary>
        /// Shared teardown without cancellation. It closes the control and selector windows, hides
        /// and closes the overlay, and restores the host; callers raise cancellation themselves
        /// when they need to.
        /// </summary>
        private void CloseAndRestoreMainWindow()
        {
            CloseControlWindow();
            CloseAllSelectorWindows();
            try
            {
                LogToFile("Closing recording window...");
                // Topmost is dropped and the window hidden before Close, with a short pump and
                // pause in between.
                Topmost = false;
                Hide();
                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(100);
                this.Close();
                LogToFile("Window closed successfully");
            }
            catch (Exception ex)
            {
                LogToFile($"ERROR closing window: {ex.GetType().Name}: {ex.Message}");
            }

            ScreenRecorderHost.DoEvents();
            System.Threading.Thread.Sleep(200);
            // The host main window is restored after a 200 ms pause for the overlay to disappear.
            ScreenRecorderHost.RestoreMainWindow();
            ScreenRecorderHost.DoEvents();
            System.Threading.Thread.Sleep(100);
            LogToFile("Main window restored");
        }

        /// <summary>
        /// Calls CleanupHotkey and then Close on the control window, logging any failure. The field
        /// is set to null even if closing throws, so repeated calls do nothing.
        /// </summary>
        private void CloseControlWindow()
        {
            if (_controlWindow != null)
            {
                try
                {
                    _controlWindow.CleanupHotkey();
                    _controlWindow.Close();
                    LogToFile("Control window closed");
                }
                catch (Exception ex)
                {
                    LogToFile("Error closing control window: " + ex.Message);
                }
                // From here on, every _controlWindow?. call elsewhere does nothing.
                _controlWindow = null;
            }
        }

        /// <summary>
        /// Shows the same status text and colour in the overlay's own line and in the control
        /// window's.
        /// </summary>
        private void UpdateTranscriptionStatus(string text, Brush color)
        {
            txtTranscriptionStatus.Text = text;
            txtTranscriptionStatus.Foreground = color;
            _controlWindow?.UpdateTranscriptionStatus(text, color);
        }

        /// <summary>
        /// Cancel description button clicked
        /// </summary>
        private void CancelDescription_Click(object sender, RoutedEventArgs e)
        {
            // The overlay's cancel button and the control window share this path.
            OnControlWindowCancelDescription();
        }

        /// <summary>
        /// Called by RecordingControlWindow when Attach is clicked.
        /// </summary>
        public void OnControlWindowAttach()
        {
            // Performs the same steps, in the same order, as AttachButton_Click; a change to one
            // usually needs the same change in the other.
            LogToFile("=== OnControlWindowAttach called ===");
            try
            {
                // The description panel is hidden before any window closes.
                DescriptionPanel.Visibility = Visibility.Collapsed;

                CloseControlWindow();
                CloseAllSelectorWindows();

                Topmost = false;
                Hide();
                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(100);
                Close();

                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(200);

                // The host main window is restored before the file is handed over.
                ScreenRecorderHost.RestoreMainWindow();
                ScreenRecorderHost.DoEvents();
                System.Threading.Thread.Sleep(100);

                if (!string.IsNullOrEmpty(_finalVideoPathForAttach) && System.IO.File.Exists(_finalVideoPathForAttach))
                {
                    // An empty description gets the dated default, as in AttachButton_Click.
                    string desc = string.IsNullOrWhiteSpace(Description) ? "Screen recording " + DateTime.Now.ToString("g") : Description;
                    if (HostPage != null)
                    {
                        HostPage.AttachFile(_finalVideoPathForAttach, desc);
                        HostPage.ShowItemsList();
                    }
                    else
                    {
                        RecordingCompleted?.Invoke(_finalVideoPathForAttach, desc);
                    }
                    LogToFile("File attached successfully with description");
                }
            }
            catch (Exception ex)
            {
                LogToFile("Error in OnControlWindowAttach: " + ex.Message);
            }
        }

        /// <summary>
        /// Throws away the finished capture: closes the windows, deletes the final video or
        /// screenshot, and raises cancellation. RaiseCancelled is outside the try, so the host is
        /// told even if the teardown threw.
        /// </summary>
        public void OnControlWindowCancelDescription()
        {
            LogToFile("=== OnControlWindowCancelDescription called ===");
            try
            {
                DescriptionPanel.Visibility = Visibility.Collapsed;

                CloseControlWindow();
                CloseAllSelectorWindows();

                Topmost = false;
                Hide();
                ScreenRecorderHost.DoEvents();
                // This path has no pauses between hiding, closing and restoring the host window.
                Close();

                ScreenRecorderHost.RestoreMainWindow();

                if (!string.IsNullOrEmpty(_finalVideoPathForAttach) && System.IO.File.Exists(_finalVideoPathForAttach))
                {
                    // Only the final file is deleted. Segment files are not touched here.
                    try { System.IO.File.Delete(_finalVideoPathForAttach); } catch { }
                }

                LogToFile("Recording cancelled by user");
            }
            catch (Exception ex)
            {
                LogToFile("Error in OnControlWindowCancelDescription: " + ex.Message);
            }
            RaiseCancelled();
        }

        /// <summary>
        /// Cancelling from the control window's ready state uses the close button's teardown.
        /// </summary>
        public void OnControlWindowCancel()
        {
            LogToFile("=== OnControlWindowCancel called ===");
            CloseButton_Click(null, null);
        }

        /// <summary>
        /// Fully cancel recording/preview, delete temp files if any, close overlay.
        /// </summary>
        public void OnControlWindowCancelRecording()
        {
            // Cancels mid-recording: the timer is stopped and set to null, the microphone
            // released, ffmpeg asked to quit and then killed after 1.5 s, the temp files deleted,
            // and finally the shared close teardown runs, which raises cancellation.
            LogToFile("=== OnControlWindowCancelRecording called ===");
            try
            {
                if (_RecordingTimer != null)
                {
                    _RecordingTimer.Stop();
                    // Setting the field to null as well as stopping it means the timer cannot be
                    // restarted by Resume.
                    _RecordingTimer = null;
                }

                StopAudioMonitoring();

                if (_FFmpegProcess != null && !_FFmpegProcess.HasExited)
                {
                    // Shorter waits than Stop are used because the output is thrown away.
                    try { _FFmpegProcess.StandardInput.WriteLine("q"); _FFmpegProcess.StandardInput.Flush(); } catch { }
                    try
                    {
                        if (!_FFmpegProcess.WaitForExit(1500))
                        {
                            _FFmpegProcess.Kill();
                            _FFmpegProcess.WaitForExit(1500);
                        }
                    }
                    catch { }
                }

                // Delete whatever temp video/segments were created
                try { if (System.IO.File.Exists(VideoFilePath)) System.IO.File.Delete(VideoFilePath); } catch { }
                foreach (var segment in _videoSegments)
                {
                    try { if (System.IO.File.Exists(segment)) System.IO.File.Delete(segment); } catch { }
                }
                _videoSegments.Clear();
                // Clearing the attach path keeps later attach handlers from acting on a deleted
                // file.
                _finalVideoPathForAttach = null;
            }
            catch (Exception ex)
            {
                LogToFile("Error cancelling recording: " + ex.Message);
            }

            // Hands over to the common teardown, which closes all windows, restores the host and
            // raises cancellation.
            CloseButton_Click(null, null);
        }

        /// <summary>
        /// Capture the selected recording area as a PNG and offer it for attaching.
        /// Uses the same area-selection workflow as recording.
        /// </summary>
        public void OnControlWindowScreenshot()
        {
            // Captures the confirmed area as a PNG. It hides every recorder window, waits for the
            // desktop to repaint, copies the physical-pixel rectangle from the screen, saves it to
            // a temp file, then shows the windows again and puts the control window into its
            // attach step with the PNG as the result.
            LogToFile("=== OnControlWindowScreenshot called ===");
            try
            {
                // These are the physical, even-trimmed screen values set by ConfirmSelection or by
                // a handle drag.
                int left = RecordLeft;
                int top = RecordTop;
                int width = RecordWidth;
                int height = RecordHeight;

                // A zero or negative size means no valid area; the method returns without hiding
                // anything.
                if (width <= 0 || height <= 0)
                {
                    LogToFile($"Screenshot skipped — invalid area {width}x{height}");
                    return;
                }

                // The logical area is saved, so the Last Position button can restore it next time.
                SaveLastArea(RecordAreaLeft, RecordAreaTop, RecordAreaWidth, RecordAreaHeight);

                // The preview timer and the microphone are stopped, because a screenshot needs no
                // audio.
                if (_PreviewTimer != null)
                {
                    _PreviewTimer.Stop();
                    _PreviewTimer = null;
                }
                StopAudioMonitoring();

                // Hide overlay and control window so captures show the desktop/apps underneath,
                // not Mitaren or this recorder.
                Hide();
                // The control window and the selector windows are hidden as well, so none of them
                // appear in the capture.
                _controlWindow?.Hide();
                if (_selectorWindows != null)
                {
                    foreach (var selector in _selectorWindows)
                    {
                        try { selector.Hide(); } catch { }
                    }
                }
                // Pumping messages lets the hides take effect before the 150 ms pause.
                ScreenRecorderHost.DoEvents();

                // Let the compositor finish drawing the un-dimmed desktop after hiding overlays.
                System.Threading.Thread.Sleep(150);

                // PNG path in the host temp folder, with its own GUID name.
                string screenshotPath = GetNewScreenshotFilePath();
                // The bitmap has exactly the capture size, with 32 bits per pixel.
                using (var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        // Copies the screen region starting at left, top into the bitmap's origin.
                        graphics.CopyFromScreen(left, top, 0, 0, new System.Drawing.Size(width, height), System.Drawing.CopyPixelOperation.SourceCopy);
                    }

                    // The bitmap is saved as a PNG before it is disposed at the end of the using
                    // block.
                    bitmap.Save(screenshotPath, System.Drawing.Imaging.ImageFormat.Png);
                }

                LogToFile($"Screenshot saved: {screenshotPath}");

                // Overlay was hidden only for the capture; bring it back.
                Show();
                // The overlay returns as topmost, and the control window is shown and activated
                // for the next step.
                Topmost = true;
                _controlWindow?.Show();
                _controlWindow?.Activate();

                // Reset any prior description state, then show drop/share actions.
                _finalVideoPathForAttach = screenshotPath;
                // Sets a dated default description; no transcription runs for images.
                Description = "Screenshot " + DateTime.Now.ToString("g");
                if (_controlWindow != null)
                {
                    _controlWindow.ShowDescriptionState("Screenshot Captured", "SCREENSHOT CAPTURED");
                    // An empty, transparent status clears the control window's transcription line.
                    _controlWindow.UpdateTranscriptionStatus("", new SolidColorBrush(Colors.Transparent));
                }
            }
            catch (Exception ex)
            {
                LogToFile("Error in OnControlWindowScreenshot: " + ex.Message);
                // Try to restore the overlay so the user isn't left with a hidden recorder
                try
                {
                    // On a failure the windows are shown again, so the recorder does not stay
                    // hidden.
                    Show();
                    Topmost = true;
                    _controlWindow?.Show();
                }
                catch { }
            }
        }

        /// <summary>
        /// Same naming scheme as video files, with a .png extension.
        /// </summary>
        private string GetNewScreenshotFilePath()
        {
            string guid = ScreenRecorderHost.GetNewGUID();
            return ScreenRecorderHost.GetTempPath(guid) + guid + ".png";
        }

        /// <summary>
        /// Copies the captured screenshot (on disk) to the Windows clipboard as an image.
        /// </summary>
        public void OnControlWindowCopyImageToClipboard()
        {
            // Loads the saved PNG and puts it on the clipboard. The file must exist; status
            // messages in the control window report the result.
            LogToFile("=== OnControlWindowCopyImageToClipboard called ===");
            try
            {
                if (string.IsNullOrEmpty(_finalVideoPathForAttach) || !System.IO.File.Exists(_finalVideoPathForAttach))
                {
                    LogToFile("Copy image skipped — no captured file on disk");
                    _controlWindow?.UpdateTranscriptionStatus("No image to copy", Brushes.Orange);
                    return;
                }

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole image during EndInit, so the PNG file is not held open
                // afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(_finalVideoPathForAttach, UriKind.Absolute);
                bitmap.EndInit();
                // Freezing makes the bitmap read-only before it is handed to the clipboard.
                bitmap.Freeze();

                // The clipboard write is retried if another process is holding the clipboard.
                SetClipboardImageWithRetry(bitmap);
                LogToFile("Screenshot image copied to clipboard");
                _controlWindow?.UpdateTranscriptionStatus("✓ Image copied to clipboard", Brushes.LightGreen);
            }
            catch (Exception ex)
            {
                LogToFile("Error copying image to clipboard: " + ex.Message);
                _controlWindow?.UpdateTranscriptionStatus("Copy failed", Brushes.OrangeRed);
            }
        }

        /// <summary>
        /// Copies the captured screenshot's full file path to the Windows clipboard as text.
        /// </summary>
        public void OnControlWindowCopyImagePathToClipboard()
        {
            // Copies only the path text, so it works even if the file has since been deleted.
            LogToFile("=== OnControlWindowCopyImagePathToClipboard called ===");
            try
            {
                if (string.IsNullOrEmpty(_finalVideoPathForAttach))
                {
                    LogToFile("Copy path skipped — no captured file path");
                    _controlWindow?.UpdateTranscriptionStatus("No path to copy", Brushes.Orange);
                    return;
                }

                // Uses the same retry loop as the image copy.
                SetClipboardTextWithRetry(_finalVideoPathForAttach);
                LogToFile("Screenshot path copied to clipboard: " + _finalVideoPathForAttach);
                _controlWindow?.UpdateTranscriptionStatus("✓ Path copied to clipboard", Brushes.LightGreen);
            }
            catch (Exception ex)
            {
                LogToFile("Error copying path to clipboard: " + ex.Message);
                _controlWindow?.UpdateTranscriptionStatus("Copy failed", Brushes.OrangeRed);
            }
        }

        /// <summary>
        /// Clipboard.SetImage/SetText can throw transiently (another process holds it).
        /// Retry a few times with a short pause, pumping messages between attempts,
        /// rather than failing the whole operation on the first miss.
        /// </summary>
        private void SetClipboardImageWithRetry(BitmapSource image)
        {
            // Up to five attempts. The filter catches failures on attempts 0 to 3 and pumps
            // messages with a 60 ms pause after each, so a fifth failure goes to the caller's
            // catch after at least 240 ms of waiting.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // A successful SetImage returns at once.
                    System.Windows.Clipboard.SetImage(image);
                    return;
                }
                catch when (attempt < 4)
                {
                    // Pumping between attempts lets this window's own clipboard messages run.
                    ScreenRecorderHost.DoEvents();
                    System.Threading.Thread.Sleep(60);
                }
            }
        }

        /// <summary>
        /// The same five-attempt scheme applied to text.
        /// </summary>
        private void SetClipboardTextWithRetry(string text)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // A successful SetText returns at once.
                    System.Windows.Clipboard.SetText(text);
                    return;
                }
                catch when (attempt < 4)
                {
                    ScreenRecorderHost.DoEvents();
                    System.Threading.Thread.Sleep(60);
                }
            }
        }

        /// <summary>
        /// The control window's microphone settings button runs the same teardown and opens the
        /// control panel.
        /// </summary>
        public void OnControlWindowMicrophoneProperties()
        {
            MicrophoneProperties_Click(null, null);
        }

        /// <summary>
        /// TimerPanel minimize button clicked — hide the full panel and show the mini floating bar
        /// </summary>
        private void MinimizeTimerButton_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the full timer panel for the small floating bar. The bar is 220x42, centred 20
            // units below the area and kept within the window's margins. For example, for the area
            // (100, 100, 640x480), it lands at left = 310, top = 600.
            LogToFile("TimerPanel minimized to mini bar");

            double barWidth = 220;
            double barHeight = 42;
            double margin = 20;

            double left = RecordAreaLeft + (RecordAreaWidth / 2) - (barWidth / 2);
            double top = RecordAreaTop + RecordAreaHeight + margin;
            // The clamp keeps the bar 20 units inside the window even when the area reaches the
            // bottom of the screen.
            left = Math.Max(margin, Math.Min(left, this.Width - barWidth - margin));
            top = Math.Max(margin, Math.Min(top, this.Height - barHeight - margin));

            Canvas.SetLeft(MiniRecordingButton, left);
            Canvas.SetTop(MiniRecordingButton, top);

            // The current time is copied in, so the bar is not blank until the next timer tick.
            MiniTimerText.Text = txtTimer.Text;

            TimerPanel.Visibility = Visibility.Collapsed;
            MiniRecordingButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Expand (chevron) button on the mini bar — bring the full panel back
        /// </summary>
        private void MiniExpandButton_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the mini bar back for the full timer panel.
            LogToFile("Mini bar expanded to full TimerPanel");

            MiniRecordingButton.Visibility = Visibility.Collapsed;
            TimerPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stop button on the mini bar — delegates to the standard stop flow
        /// </summary>
        private void MiniStopButton_Click(object sender, RoutedEventArgs e)
        {
            // The bar is hidden first; the Stop flow then also collapses it.
            LogToFile("Stop clicked from mini bar");

            MiniRecordingButton.Visibility = Visibility.Collapsed;
            // Runs the full Stop flow, including joining segments and the transcription step.
            OnControlWindowStopRecording();
        }

        /// <summary>
        /// Mini bar drag start — capture offset so dragging doesn't snap to cursor center
        /// </summary>
        private void MiniBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Presses that come from a button inside the bar are left alone, so Expand and Stop
            // still get their clicks instead of starting a drag.
            if (e.Source is Button)
                return;

            // Same drag scheme as the timer panel: capture the mouse and remember the start point.
            _isDraggingMiniBar = true;
            _miniBarDragStart = e.GetPosition(canvas);
            MiniRecordingButton.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// Moves the bar by the pointer's change since the previous move, then updates the start
        /// point.
        /// </summary>
        private void MiniBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDraggingMiniBar)
                return;

            Point currentPosition = e.GetPosition(canvas);
            double deltaX = currentPosition.X - _miniBarDragStart.X;
            double deltaY = currentPosition.Y - _miniBarDragStart.Y;

            double newLeft = Canvas.GetLeft(MiniRecordingButton) + deltaX;
            double newTop = Canvas.GetTop(MiniRecordingButton) + deltaY;

            Canvas.SetLeft(MiniRecordingButton, newLeft);
            Canvas.SetTop(MiniRecordingButton, newTop);

            _miniBarDragStart = currentPosition;
            e.Handled = true;
        }

        /// <summary>
        /// Releasing the capture ends the bar drag.
        /// </summary>
        private void MiniBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDraggingMiniBar)
            {
                _isDraggingMiniBar = false;
                MiniRecordingButton.ReleaseMouseCapture();
                e.Handled = true;
            }
        }
        #endregion

        #region Details (inner classes)
        /// <summary>
        /// Raised only when no host page exists, from either attach path, with the finished file's
        /// path and its description.
        /// </summary>
        public delegate void RecordingCompletedHandler(string filePath, string description);
        /// <summary>
        /// Subscribers receive the capture file path and the final description text.
        /// </summary>
        public event RecordingCompletedHandler RecordingCompleted;

        /// <summary>
        /// Raised only when there is no host page; with a page, Cancel is called on it instead.
        /// </summary>
        public event Action RecordingCancelled;

        /// <summary>
        /// Reports cancellation to exactly one receiver: the host page if there is one, otherwise
        /// the event's subscribers.
        /// </summary>
        private void RaiseCancelled()
        {
            if (HostPage != null)
                HostPage.Cancel();
            else
                RecordingCancelled?.Invoke();
        }

        /// <summary>
        /// Only the constructors set this, when the monitor choice is cancelled.
        /// </summary>
        public bool Cancelled { get; private set; }

        /// <summary>
        /// The anchor of the drag in window-relative logical units. The quick-select and
        /// last-position buttons also set it directly.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// The rectangle currently being dragged; it is null when no drag is in progress.
        /// </summary>
        private Rectangle rect;
        /// <summary>
        /// The yellow, and later red, outline of the confirmed area; it is null before confirmation
        /// and after clearing.
        /// </summary>
        private Rectangle _recordingBorder;
        /// <summary>
        /// The monitor the overlay covers; it changes only through ReturnToScreenSelection.
        /// </summary>
        private Screen _selectedScreen;
        /// <summary>
        /// Null on a single monitor or after CloseAllSelectorWindows; otherwise one window per
        /// monitor.
        /// </summary>
        private List<ScreenSelectorWindow> _selectorWindows;
        /// <summary>
        /// True between MouseDown and the end of that drag.
        /// </summary>
        private bool _firstPointSet;
        private RecordingControlWindow _controlWindow;
        /// <summary>
        /// Physical screen pixels, used by ffmpeg and CopyFromScreen.
        /// </summary>
        private int RecordLeft;
        private int RecordTop;
        /// <summary>
        /// Logical, window-relative bounds of the area, used for drawing, handles and saving.
        /// </summary>
        private double RecordAreaLeft;
        private double RecordAreaTop;
        private double RecordAreaWidth;
        private double RecordAreaHeight;
        private Rectangle _cutout;
        /// <summary>
        /// Created by CreateResizeHandles and set to null by RemoveResizeUI, as are the dots and
        /// the cancel button.
        /// </summary>
        private List<Thumb> _edgeGrips;
        private List<Thumb> _handleDots;
        private Button _cancelXButton;
        /// <summary>
        /// Set once by EnsureHwndHook. The hook then stays for the window's life and is switched on
        /// and off by _handleHitTestActive.
        /// </summary>
        private HwndSource _hwndSource;
        /// <summary>
        /// True only while the resize handles are live, between EnableHandleHitTest and recording
        /// start or clearing.
        /// </summary>
        private bool _handleHitTestActive;
        private string _VideoFilePath;
        /// <summary>
        /// Created when recording starts. Stop only stops it, while cancel also sets it to null,
        /// and the ESC handler reads its nullness.
        /// </summary>
        private DispatcherTimer _RecordingTimer;
        private DispatcherTimer _PreviewTimer;
        /// <summary>
        /// The ffmpeg process for the current segment, replaced on each resume.
        /// </summary>
        private Process _FFmpegProcess;
        private string _LogFilePath;
        private WaveInEvent _AudioMonitor;
        /// <summary>
        /// Written by the microphone callback and read by the UI timers; it holds the smoothed peak
        /// between 0 and 1.
        /// </summary>
        private float _CurrentAudioLevel;
        private string _CurrentAudioDevice;
        private bool _isDraggingTimerPanel;
        private Point _timerPanelDragStart;
        private bool _isDraggingToolbarPanel;
        private Point _toolbarPanelDragStart;
        private bool _isDraggingMiniBar;
        private Point _miniBarDragStart;
        /// <summary>
        /// True between Pause and Resume. Stop reads it to skip the ffmpeg shutdown and to decide
        /// whether to join segments.
        /// </summary>
        private bool _isPaused;
        private DateTime _pauseTime;
        /// <summary>
        /// The finished video or screenshot waiting for attach or discard; non-null marks that
        /// phase.
        /// </summary>
        private string _finalVideoPathForAttach;
        /// <summary>
        /// Whether the toggle last restored the host main window; it decides the toggle's next
        /// action and label.
        /// </summary>
        private bool _mitarenVisible;
        /// <summary>
        /// Makes MinimizeHostOnOpen run once per window.
        /// </summary>
        private bool _hostMinimizedOnOpen;
        /// <summary>
        /// Start of the current run only; time from earlier runs is kept in _elapsedBeforePause.
        /// </summary>
        private DateTime StartTime;

        /// <summary>
        /// MouseDown checks this gate before starting a drag; it starts out true.
        /// </summary>
        private bool _canStartSelection = true;
        /// <summary>
        /// True from construction until ConfirmSelection, and again after either
        /// return-to-selection path.
        /// </summary>
        private bool isSelecting = true;
        /// <summary>
        /// The capture width and height, kept even, not the monitor size;
        /// 800x600 applies only until SetScreen runs.
        /// </summary>
        private int RecordWidth = 800;
        private int RecordHeight = 600;
        /// <summary>
        /// Finished segment files in recording order; the concat list follows this order.
        /// </summary>
        private List<string> _videoSegments = new List<string>();
        /// <summary>
        /// Total recorded time from runs that have already ended in a pause.
        /// </summary>
        private TimeSpan _elapsedBeforePause = TimeSpan.Zero;
        /// <summary>
        /// Collects ffmpeg's stderr for the error dialogs and the log of an unexpected exit.
        /// </summary>
        private StringBuilder _FFmpegOutput = new StringBuilder();

        /// <summary>
        /// Fixed at construction; screenshot mode skips the microphone preview and changes the
        /// instruction texts.
        /// </summary>
        public bool ScreenshotMode { get; private set; }

        /// <summary>
        /// Bound through DataContext. The setter raises PropertyChanged only when the value
        /// changes, so when transcription writes the text it shows up in the bound description
        /// field.
        /// </summary>
        public string Description
        {
            get => _description;
            set { if (_description != value) { _description = value; OnPropertyChanged(); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Description setter does
        /// not pass a string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
