/*
 * Presents windows sized and placed over the main application window, hosting either a Page in a
 * frame or a built-in message box with caption, text and button panels. Page helpers and the
 * message-box helpers block in ShowDialog and yield a result, while ShowNonModalMessage,
 * UpdateMessage and HideMessage run a non-blocking notice that can change text in place.
 * _MessageWindow serves pages and notices, _Window serves message boxes, and a flag refuses nested
 * message boxes. Showing dims the main window to half opacity and closing restores it, and
 * dragging this window can move the main window along.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading; 
using System.Media;
using EllaFen;
using System.ComponentModel;
using EllaFen;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {

        /// <summary>
        /// Last known Left and Top of this window, seeded on Loaded and refreshed on every move;
        /// they are compared with the main window's position, which Setup makes equal at the start.
        /// </summary>
        private double _previousLeft;
        private double _previousTop;
        private bool _isBeingDragged = false;
        /// <summary>
        /// True only while MessageWindow_LocationChanged is shifting the main window; the handler
        /// skips any shift while it is set.
        /// </summary>
        private bool _isUpdatingMainWindow = false; // Prevent infinite loop
        private const double POSITION_TOLERANCE = 5; // Tolerance in pixels

        /// <summary>
        /// Set in OnClosing and never reset, so the static helpers treat a window that has begun
        /// closing as gone.
        /// </summary>
        bool IsClosing = false;
        /// <summary>
        /// Outcome read by the modal helpers after ShowDialog returns; if it is still None it
        /// becomes Cancel when the window closes.
        /// </summary>
        public MessageBoxResult Result;


        /// <summary>
        /// Window used by the page helpers and by the non-modal notice; constructing a new
        /// MessageWindow closes the one held here.
        /// </summary>
        public static MessageWindow _MessageWindow; 
        public Page _Page = null;
        /// <summary>
        /// Window used by the message-box helpers, kept apart from _MessageWindow.
        /// </summary>
        private static MessageWindow _Window;
        /// <summary>
        /// True while a message box is open in ShowDialog; further message-box requests return
        /// Cancel at once instead of nesting.
        /// </summary>
        private static bool _isShowingMessageWindow = false;


        /// <summary>
        /// Because the static helpers write _MessageWindow = new MessageWindow(), this constructor
        /// runs before the assignment and closes the previous window that the reference still
        /// holds.
        /// </summary>
        public MessageWindow()
        {
            // Check if there's already a MessageWindow and it's visible, then close it
            if (_MessageWindow != null)
            {
                try
                {
                    if (_MessageWindow.IsVisible && !_MessageWindow.IsClosing)
                    {
                        _MessageWindow.Close();
                    }
                }
                catch
                {
                    // Ignore errors when checking/closing existing window
                }
            }

            InitializeComponent();
            Closed += MessageWindow_Closed;
            // Seeds drag tracking with the position the window really has once it is shown.
            Loaded += (s, e) =>
            {
                _previousLeft = Left;
                _previousTop = Top;
            };
            LocationChanged += MessageWindow_LocationChanged;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Set before the base call so Closing handlers and queued work already see the window
            // as leaving.
            IsClosing = true;
            base.OnClosing(e);
        }

        private void MessageWindow_Closed(object sender, EventArgs e)
        {
            // Closing by any route other than a result button, such as Button_Click_1 or
            // HideMessage, reports Cancel.
            if (Result == MessageBoxResult.None)
                Result = MessageBoxResult.Cancel;

            // Restore main window opacity when message window closes normally
            RestoreMainWindow();
        }


        /// <summary>
        /// Each page helper creates a new _MessageWindow, which closes any previous one, closes it
        /// when the page raises ButtonClicked, and blocks in ShowPage at full opacity until it
        /// closes.
        /// </summary>
        public static void ShowPackageOptionsPage(PackageOptionsPage packageoptionspage, string strCaption="")
        {
            _MessageWindow = new MessageWindow();
            _MessageWindow.txtCaption.Text = strCaption;

            packageoptionspage.ButtonClicked += messagepage_ButtonClicked;
            ShowPage(packageoptionspage, 1);
        }

        public static void ShowShareLinkPage(ShareLinkPage sharelinkpage, string strCaption = "Share Link")
        {
            _MessageWindow = new MessageWindow();
            _MessageWindow.txtCaption.Text = strCaption;

            sharelinkpage.ButtonClicked += messagepage_ButtonClicked;
            ShowPage(sharelinkpage,1);
        }

        public static void ShowSharePage(SharePage sharepage, string strCaption = "Share")
        {
            _MessageWindow = new MessageWindow();
            _MessageWindow.txtCaption.Text = strCaption;

            sharepage.ButtonClicked += messagepage_ButtonClicked;
            ShowPage(sharepage,1);
        }

        public static void ShowRatePage(RatePage ratepage, string strCaption = "Rate")
        {
            _MessageWindow = new MessageWindow();
            _MessageWindow.txtCaption.Text = strCaption;

            ratepage.ButtonClicked += messagepage_ButtonClicked;
            ShowPage(ratepage,1);
        }

        public static void ShowInfoPage(InfoPage infopage, string strCaption = "Info")
        {
            _MessageWindow = new MessageWindow();
            _MessageWindow.txtCaption.Text = strCaption;

            infopage.ButtonClicked += messagepage_ButtonClicked;
            ShowPage(infopage,1);
        }

        /// <summary>
        /// Same blocking flow at 0.90 opacity; it returns whatever _MessageWindow holds once
        /// ShowDialog has returned.
        /// </summary>
        public static MessageWindow ShowModalMessagePage(MessagePage messagepage, string strCaption = "")
        {
            _MessageWindow = new MessageWindow();
            _MessageWindow.txtCaption.Text = strCaption;

            messagepage.ButtonClicked += messagepage_ButtonClicked;
            ShowPage(messagepage, 0.90);

            return _MessageWindow;
        }

        public static MessageWindow ShowModalPackageValidationPage(ValidatePackageConfirmation validationPage, string strCaption = "")
        {
            _MessageWindow = new MessageWindow();
            _MessageWindow.txtCaption.Text = strCaption;

            validationPage.ButtonClicked += messagepage_ButtonClicked;
            ShowPage(validationPage, 0.98);

            return _MessageWindow;
        }

        // iOS-style non-modal message that doesn't block the main window
        public static MessageWindow ShowNonModalMessage(string strMessage, string strCaption)
        {
            App.LogEvent($"ShowNonModalMessage: Showing message - Caption: '{strCaption}', Message: '{strMessage}'");

            // If a message window is already visible, animate to show the NEW message content
            // This prevents stacking multiple loading overlays
            if (_MessageWindow != null && _MessageWindow.IsVisible && !_MessageWindow.IsClosing)
            {
                UpdateMessage(strMessage, strCaption);
                return _MessageWindow;
            }

            // Close any existing window first (in case it's in a bad state)
            HideMessage();

            // Must create WPF windows on the main (UI) thread
            App.MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                _MessageWindow = new MessageWindow();
                var window = _MessageWindow;
                window.Setup();
                window.txtMessage.Text = strMessage;
                window.txtCaption.Text = strCaption;
                // Fades the window in to 0.88 opacity and dims the main window; Topmost keeps it
                // above other windows, and Show returns at once.
                window.ApplyShowAnimations(0.88);
                // Show as non-modal window (no ShowDialog)
                window.Topmost = true;
                window.Show();
            }));

            return _MessageWindow;
        }

        // Animate to a new message without creating a new window
        // Uses two-phase animation: fade out → update text → fade in
        public static void UpdateMessage(string strMessage, string strCaption)
        {
            // ShowNonModalMessage and this method call each other only on opposite visibility
            // checks, so a missing window ends in creation and a visible one in an in-place
            // update, without looping.
            if (_MessageWindow == null || !_MessageWindow.IsVisible || _MessageWindow.IsClosing)
            {
                // No window to update, create a new one
                ShowNonModalMessage(strMessage, strCaption);
                return;
            }

            App.LogEvent($"UpdateMessage: Transitioning to - Caption: '{strCaption}', Message: '{strMessage}'");
            _MessageWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Checked again because the window may close between posting and running.
                if (_MessageWindow == null || !_MessageWindow.IsVisible || _MessageWindow.IsClosing)
                    return;

                // Both text blocks fade out over 200 ms; on completion the texts are replaced and
                // faded back in over 200 ms, about 400 ms in all.
                Duration duration = new Duration(TimeSpan.FromMilliseconds(200));

                // Phase 1: Fade out current text
                DoubleAnimation fadeOut = new DoubleAnimation(1, 0, duration);
                fadeOut.Completed += (s, e) =>
                {
                    if (_MessageWindow == null) return;

                    // Update text while invisible
                    _MessageWindow.txtMessage.Text = strMessage;
                    _MessageWindow.txtCaption.Text = strCaption;

                    // Phase 2: Fade in new text
                    DoubleAnimation fadeIn = new DoubleAnimation(0, 1, duration);
                    _MessageWindow.txtMessage.BeginAnimation(OpacityProperty, fadeIn);
                    _MessageWindow.txtCaption.BeginAnimation(OpacityProperty, fadeIn);
                };
                _MessageWindow.txtMessage.BeginAnimation(OpacityProperty, fadeOut);
                _MessageWindow.txtCaption.BeginAnimation(OpacityProperty, fadeOut);
            }));
        }

        public static void ShowStartupMessage(string strMessage = "Starting up...", string strCaption = "Please wait")
        {
            App.LogEvent($"ShowStartupMessage: {strCaption} - {strMessage}");
            // Defer if main window isn't ready yet (splash screen provides visual during startup)
            if (App.MainAppWindow == null)
            {
                App.LogEvent("ShowStartupMessage: MainAppWindow not ready yet, deferring");
                // Returns without showing or storing the message.
                return;
            }
            ShowNonModalMessage(strMessage, strCaption);
        }

        // Call this to dismiss the non-modal message
        public static bool HideMessage()
        {
            // Returns false when nothing was shown or Close threw, and true when the window was
            // closed here or was already closing; each branch that finds a window clears the
            // reference.
            if (_MessageWindow == null)
            {
                App.LogEvent("HideMessage: _MessageWindow is null, nothing to hide");
                return false;
            }

            try
            {
                if (_MessageWindow.IsClosing)
                {
                    App.LogEvent("HideMessage: _MessageWindow is already closing");
                    _MessageWindow = null;
                    return true;
                }

                App.LogEvent("HideMessage: Calling _MessageWindow.Close()");
                _MessageWindow.Close();
                _MessageWindow = null;
                App.LogEvent("HideMessage: _MessageWindow closed and set to null");
                
                // Restore main window opacity
                RestoreMainWindow();
                
                return true;
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                _MessageWindow = null;
                return false;
            }
        }

        static void ShowPage(Page page, double opacity = 0.9)
        {

            // Reuses the window a helper has just created, or makes one.
            if(_MessageWindow==null)
                _MessageWindow = new MessageWindow();

            MessageWindow window = _MessageWindow;
            window._Page = page;
            // Setup sees _Page set, so the frame panel is shown and the message-box panel hidden.
            window.Setup();

            window.ApplyShowAnimations(opacity);

            if (window != null && !window.IsClosing)
            {
                // ShowDialog blocks until a page button or the user closes the window.
                window.ShowDialog();
            }

            if(_MessageWindow!=null)
                _MessageWindow.Topmost = false;
            
            // Restore main window opacity after dialog closes
            RestoreMainWindow();
        }




        /// <summary>
        /// Shared ButtonClicked handler: any button on a hosted page closes the current
        /// _MessageWindow, which unblocks ShowPage.
        /// </summary>
        static void messagepage_ButtonClicked(System.Windows.Controls.Button b, Page p)
        {
            if (_MessageWindow != null)
                _MessageWindow.Close();
        }





        /// <summary>
        /// Starts all show animations together: over 500 ms the window fades from 0 to
        /// targetOpacity, message text grows from 12 to 24, the buttons grid grows to 200 high and
        /// the caption border to 100 high; the buttons fade in over 800 ms.
        /// </summary>
        void ApplyShowAnimations(double targetOpacity = 0.95)
        {
            //Opacity Animation
            Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, 500));

            this.Opacity = 0;
            DoubleAnimation da1 = new DoubleAnimation(0, targetOpacity, duration);
            this.BeginAnimation(Window.OpacityProperty, da1);


            //Caption Text Animation
            DoubleAnimation da4 = new DoubleAnimation(12, 24, duration);
            this.txtMessage.BeginAnimation(TextBlock.FontSizeProperty, da4);

            //Buttons grid animation
            DoubleAnimation da2 = new DoubleAnimation(0, 200, duration);
            ButtonsGrid.BeginAnimation(HeightProperty, da2);

            DoubleAnimation da3 = new DoubleAnimation(0, 1, new Duration(new TimeSpan(0, 0, 0, 0, 800)));
            ButtonsGrid.BeginAnimation(OpacityProperty, da3);

            //Caption Grid Animation
            DoubleAnimation da5 = new DoubleAnimation(0, 100, duration);
            CaptionBorder.BeginAnimation(HeightProperty, da5);
            
            // Dim the main window when message window shows
            DimMainWindow();
        }
        
        private static void DimMainWindow()
        {
            if (App.MainAppWindow == null) return;
            
            // Background priority runs the dimming after pending Normal work, and Dim and Restore
            // posted from one thread run in posting order, so the last one posted decides the main
            // window's opacity.
            App.MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    // Set immediately without animation to avoid any flickering
                    App.MainAppWindow.Opacity = 0.5;
                }
                catch (Exception ex)
                {
                    App.LogException(ex);
                }
            }));
        }
        
        private static void RestoreMainWindow()
        {
            if (App.MainAppWindow == null) return;
            
            App.MainAppWindow.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    // Set immediately without animation to avoid any flickering
                    App.MainAppWindow.Opacity = 1.0;
                }
                catch (Exception ex)
                {
                    App.LogException(ex);
                }
            }));
        }


        public static MessageBoxResult ShowMessageWindow(string strMessage)
        {
            return ShowMessageWindow(strMessage, "");
        }

        /// <summary>
        /// Both texts are lowercased before display, so "Saved" appears as "saved"; the
        /// three-argument overload keeps the casing.
        /// </summary>
        public static MessageBoxResult ShowMessageWindow(string strMessage, string strCaption)
        {
            return ShowMessageWindow(strMessage.ToLower(), strCaption.ToLower(), MessageBoxButton.OK);
        }

        void Setup()
        {
            // Being owned by the main window keeps this window above it and ties it to the main
            // window's lifetime.
            Owner = App.MainAppWindow;
            
            // Ensure main window is properly focused
            if (App.MainAppWindow != null)
            {
                App.MainAppWindow.Activate();
                App.MainAppWindow.Topmost = true;
                App.MainAppWindow.Topmost = false; // Reset topmost after activation
            }
            
            // Use ActualWidth/ActualHeight if available, otherwise fall back to Width/Height
            double mainWidth = App.MainAppWindow.ActualWidth;
            double mainHeight = App.MainAppWindow.ActualHeight;
            
            // If ActualWidth/ActualHeight are 0 (window not rendered yet), use Width/Height
            if (mainWidth <= 0) mainWidth = App.MainAppWindow.Width;
            if (mainHeight <= 0) mainHeight = App.MainAppWindow.Height;
            
            // Final fallback to reasonable defaults
            if (mainWidth <= 0) mainWidth = 1280;
            if (mainHeight <= 0) mainHeight = 720;
            
            // Example: ActualWidth 0 and Width 900 give 900, and ActualHeight 0 with Height 0 give
            // 720; Top and Left are copied so the window sits exactly over the main window.
            Width = mainWidth;
            Height = mainHeight;
            Top = App.MainAppWindow.Top;
            Left = App.MainAppWindow.Left;
            if (App.MainAppWindow.WindowState == WindowState.Maximized && mainWidth > 100)
            {
                // Don't maximize MessageWindow on startup when MainAppWindow is still tiny
                this.WindowState = WindowState.Maximized;
            }
            
            Topmost = true;
            
            // _Page must be set before Setup, as ShowPage does; the message-box helpers leave it
            // null to get the built-in panel.
            if (_Page != null)
            {
                PageFrame.Navigate(_Page);
                PageFramePanel.Visibility = Visibility.Visible;
                MessageBoxPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                PageFramePanel.Visibility = Visibility.Hidden;
                MessageBoxPanel.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Shows a blocking message box and returns the pressed button's result, or Cancel when
        /// another message box is already open, when the window closes without a result button, or
        /// when anything throws.
        /// </summary>
        public static MessageBoxResult ShowMessageWindow(string strMessage, string strCaption, MessageBoxButton buttons)
        {
            
            try
            {
                // Prevent nested message boxes
                if (_isShowingMessageWindow)
                {
                    return MessageBoxResult.Cancel;
                }
                
                // When a message box is visible but the nesting flag is clear, the new text and
                // caption are appended to it and None is returned without waiting.
                if (_Window != null && _Window.IsVisible == true)
                {
                    // Append to existing message
                    _Window.txtMessage.Text += strMessage;
                    _Window.txtCaption.Text += strCaption;
                    App.PlaySound("Question");
                    return MessageBoxResult.None;
                }
                
                // Set flag before creating window
                _isShowingMessageWindow = true;
                
                // Create new message window for this message
                _Window = new MessageWindow();
                _Window.Setup();
                
                App.PlaySound("Question");
                _Window.txtMessage.Text = strMessage;
                _Window.txtCaption.Text = strCaption;

                // Only OK, OKCancel and YesNo have panels; YesNoCancel throws, and the catch turns
                // that into a logged Cancel.
                switch (buttons)
                {
                    case MessageBoxButton.OK:
                        _Window.OKOnly.Visibility = Visibility.Visible;
                        break;
                    case MessageBoxButton.OKCancel:
                        _Window.OKCancel.Visibility = Visibility.Visible;
                        break;
                    case MessageBoxButton.YesNo:
                        _Window.YesNo.Visibility = Visibility.Visible;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(buttons));
                }

                _Window.ApplyShowAnimations(0.95);

                _Window.ShowDialog();
                // Read after ShowDialog returns, by which time Button_Click or the Closed handler
                // has set it.
                MessageBoxResult result = _Window.Result;
                
                // Clean up dimming
                RestoreMainWindow();
                
                // Always reset the flag after window closes
                _isShowingMessageWindow = false;

                return result;
            }
            catch (Exception ex)
            {
                // Ensure flag is reset even if there's an error
                _isShowingMessageWindow = false;
                RestoreMainWindow();
                App.LogException(ex);
                return MessageBoxResult.Cancel;
            }

        }

        /// <summary>
        /// Maps the pressed button's text, lowercased, to a result: "OK" gives OK and "No" gives
        /// No; any other text gives None, which the Closed handler then turns into Cancel.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Get button content and convert to lowercase once to avoid redundant ToLower() calls
            string buttonContent = (sender as Button).Content.ToString().ToLower();
            
            switch (buttonContent)
            {
                case "ok":
                    Result = MessageBoxResult.OK;
                    break;
                case "cancel":
                    Result = MessageBoxResult.Cancel;
                    break;
                case "yes":
                    Result = MessageBoxResult.Yes;
                    break;
                case "no":
                    Result = MessageBoxResult.No;
                    break;
                default:
                    Result = MessageBoxResult.None;
                    break;
            }

            Close();
        }

        /// <summary>
        /// Delete maps to Yes and Draft, below, maps to No; ShowDeleteOrDraftDialog returns these
        /// to its caller.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            Close();
        }

        private void DraftButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }

        /// <summary>
        /// Same blocking flow as ShowMessageWindow with the Delete/Draft panel: Yes for delete, No
        /// for draft, and Cancel when closed any other way, nested or failing. It has no append
        /// path for a message box that is already visible.
        /// </summary>
        public static MessageBoxResult ShowDeleteOrDraftDialog(string strMessage, string strCaption)
        {
            try
            {
                // Prevent nested message boxes
                if (_isShowingMessageWindow)
                {
                    return MessageBoxResult.Cancel;
                }
                
                // Set flag before creating window
                _isShowingMessageWindow = true;
                
                // Create new message window for this message
                _Window = new MessageWindow();
                _Window.Setup();
                
                App.PlaySound("Question");
                _Window.txtMessage.Text = strMessage;
                _Window.txtCaption.Text = strCaption;
                _Window.DeleteOrDraft.Visibility = Visibility.Visible;

                _Window.ApplyShowAnimations(0.95);

                _Window.ShowDialog();
                MessageBoxResult result = _Window.Result;
                
                // Clean up dimming
                RestoreMainWindow();
                
                // Always reset the flag after window closes
                _isShowingMessageWindow = false;

                return result;
            }
            catch (Exception ex)
            {
                // Ensure flag is reset even if there's an error
                _isShowingMessageWindow = false;
                RestoreMainWindow();
                App.LogException(ex);
                return MessageBoxResult.Cancel;
            }
        }

        /// <summary>
        /// Closes without setting Result, so the caller sees Cancel.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Moves the main window by the amount this window moved, only while this window itself is
        /// being dragged and only if the main window is still within 5 pixels of this window's last
        /// position. Example: previous Left 100, main Left 102 and new Left 130 give a delta of 30,
        /// and the main window moves to 132.
        /// </summary>
        private void MessageWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                // When MessageWindow is dragged, move the MainAppWindow by the same amount
                if (_isBeingDragged && !_isUpdatingMainWindow && App.MainAppWindow != null)
                {
                    double mainCurrentLeft = App.MainAppWindow.Left;
                    double mainCurrentTop = App.MainAppWindow.Top;
                    
                    // Check if MainAppWindow position is within tolerance of last known position
                    // This prevents overwriting MainAppWindow position if it was moved independently
                    if (Math.Abs(_previousLeft - mainCurrentLeft) <= POSITION_TOLERANCE &&
                        Math.Abs(_previousTop - mainCurrentTop) <= POSITION_TOLERANCE)
                    {
                        // Calculate the delta (how much the MessageWindow moved)
                        double deltaLeft = Left - _previousLeft;
                        double deltaTop = Top - _previousTop;
                        
                        // Only update if there's actually a movement
                        if (Math.Abs(deltaLeft) > 0.1 || Math.Abs(deltaTop) > 0.1)
                        {
                            // Update the MainAppWindow position by the same amount (incremental)
                            _isUpdatingMainWindow = true;
                            App.MainAppWindow.Left += deltaLeft;
                            App.MainAppWindow.Top += deltaTop;
                            _isUpdatingMainWindow = false;
                        }
                    }
                }

                // Update previous position tracking
                _previousLeft = Left;
                _previousTop = Top;
            }
            catch (Exception ex)
            {
                App.LogException(ex, "MessageWindow_LocationChanged");
            }
        }
        
        /// <summary>
        /// A left-button press drags the owner, or the main window when there is no owner, rather
        /// than this window; only when neither exists is this window dragged, with _isBeingDragged
        /// set so LocationChanged makes the main window follow. DragMove blocks until the button is
        /// released.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    // Track the starting position
                    double startLeft = Left;
                    double startTop = Top;

                    // Use DragMove to move the parent window (MainAppWindow)
                    Window parent = this.Owner ?? App.MainAppWindow;
                    if (parent != null)
                    {
                        parent.DragMove();
                    }
                    else
                    {
                        // Fallback: if no parent, move this window
                        _isBeingDragged = true;
                        this.DragMove();
                        _isBeingDragged = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Cleared here too because DragMove throws when the left button is no longer down,
                // which would otherwise leave the flag set.
                _isBeingDragged = false;
                App.LogException(ex);
            }
        }
    }
    
}
