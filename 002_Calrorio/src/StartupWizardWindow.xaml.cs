/*
 * Runs the sign-in wizard that sits over the owner window and keeps the same size and position as
 * it. SetMode shows one page at a time in a frame, and each page's button event leads to the next
 * mode. Sign-in can take three routes: email plus code, browser OAuth for Google or Outlook, or an
 * IMAP check for Yahoo or AOL. The OAuth and Yahoo routes then request a service token through an
 * event-based async call, watched by a 30-second DispatcherTimer. The temp fields carry the
 * request's details to its completion handler. On success the handler stores the token in App
 * settings, hides the wizard and posts StatusPage.Logon to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.IO;
using TelmeTo;
using TelmeTo.ServiceReference;
using EllaFen;


namespace Calrorio
    {
        /// <summary>
        /// Interaction logic for StartupWizardWindow.xaml
        /// </summary>
        public partial class StartupWizardWindow : Window, IOverlayWindow, System.Windows.Forms.IWin32Window
        {
        /// <summary>
        /// Kept so that the two windows can follow each other's moves both ways, and so that screen
        /// switching can move the owner. This window then follows through the owner's
        /// LocationChanged handler.
        /// </summary>
        private System.Windows.Window _ownerWindow;
        /// <summary>
        /// Non-null from StartActivationClient until StopActivationClient. The start method returns
        /// early while this is set, so only one connection exists at a time.
        /// </summary>
        private MitarenNotificationClient _activationClient = null;
        /// <summary>
        /// Setting Left or Top on one window raises LocationChanged on the other, whose handler
        /// would copy the position back. Both handlers set this flag around their copy, so a move
        /// goes one way and stops.
        /// </summary>
        private bool _isMovingFromOwner = false;
        /// <summary>
        /// Filled by StartOAuthFlow and ContinueOAuthFlowWithResult, read by
        /// ServiceClient_GenerateTokenForOAuthUserCompleted, and set to null at the end of a
        /// successful completion. The completion event's arguments carry no email or provider, so
        /// these fields are the only link between the request and its reply.
        /// </summary>
        private string tempOAuthToken;
        private string tempOAuthEmail;
        private string tempOAuthDisplayName;
        private string tempOAuthPictureUrl;
        private string tempOAuthProvider;
        /// <summary>
        /// At most one timer exists, because StartServiceCallTimeout stops any previous timer
        /// first. It is null whenever no service call is being watched.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _serviceCallTimeoutTimer = null;
        /// <summary>
        /// Limits the wait for the token service to 30 seconds. The background account-creation
        /// loop in the OAuth completion handler uses the same constant as its count of one-second
        /// polls.
        /// </summary>
        private const int SERVICE_CALL_TIMEOUT_SECONDS = 30;
        /// <summary>
        /// Created fresh for each StartOAuthFlow call and disposed in its finally block. The
        /// Closing handler and the Cancel button call Cancel on it, which ends the browser wait.
        /// </summary>
        private System.Threading.CancellationTokenSource _oauthCancellationSource = null;
        /// <summary>
        /// Set by ShowProcessingOverlay. HideProcessingOverlay measures the time since this moment
        /// to enforce the minimum display time.
        /// </summary>
        private DateTime _overlayShownAt;
        /// <summary>
        /// Example: the overlay is shown, and a hide is requested 1,200 ms later.
        /// HideProcessingOverlay then waits the remaining 1,800 ms before collapsing it.
        /// </summary>
        private const int OVERLAY_MIN_DISPLAY_MS = 3000;
        /// <summary>
        /// Assigned in SetWindowToOverlay. The window holds the helper built for the current owner
        /// for its own lifetime.
        /// </summary>
        private OverlayWindowHelper Helper;
        /// <summary>
        /// Shows the first-run page before any owner wiring. It then hooks close, move and size
        /// events, and binds this window to the owner through SetWindowToOverlay.
        /// </summary>
        public StartupWizardWindow(Window owner)
        {
            InitializeComponent();

            // SetMode also starts fading out the loading overlay, so the first page appears as
            // soon as the window is built.
            SetMode(Mode.FirstRunMessageMode);
            this.Owner = owner;
            _ownerWindow = owner;
            App.LogEvent($"StartupWizardWindow created - Owner size: {owner.Width}x{owner.Height}, This size: {this.Width}x{this.Height}");

            // Log size changes
            this.SizeChanged += (s, e) =>
            {
                App.LogEvent($"StartupWizardWindow.SizeChanged: {e.PreviousSize.Width}x{e.PreviousSize.Height} -> {e.NewSize.Width}x{e.NewSize.Height}");
            };

            // Stop activation client when window is closed
            this.Closing += (s, e) =>
            {
                // Closing ends the activation client and cancels any browser sign-in that is still
                // waiting. The cancellation source may already be disposed, hence the catch.
                StopActivationClient();
                try
                {
                    _oauthCancellationSource?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // CancellationTokenSource already disposed, ignore
                }
            };

            // Move MainWindow when StartupWizardWindow is dragged (via Window_MouseDown)
            this.LocationChanged += (s, e) =>
            {
                // Dragging the wizard (see Window_MouseDown) copies its position onto the owner.
                // The flag keeps the owner's LocationChanged handler, added in SetWindowToOverlay,
                // from copying the position straight back.
                if (_ownerWindow != null && !_isMovingFromOwner)
                {
                    _isMovingFromOwner = true;
                    _ownerWindow.Left = this.Left;
                    _ownerWindow.Top = this.Top;
                    App.LogEvent($"StartupWizardWindow moved MainWindow to: {this.Left},{this.Top}");
                    _isMovingFromOwner = false;
                }
            };

            // Log owner size changes (for one-way binding verification)
            if (owner != null)
            {
                // This handler only logs. The actual size copying is subscribed separately in
                // SetWindowToOverlay.
                owner.SizeChanged += (s, e) =>
                {
                    App.LogEvent($"MainWindow.SizeChanged: {e.PreviousSize.Width}x{e.PreviousSize.Height} -> {e.NewSize.Width}x{e.NewSize.Height}");
                };
            }

            // Runs after Owner is set. It subscribes the owner-to-wizard size and position sync
            // and copies the owner's WindowState and DataContext once.
            SetWindowToOverlay(owner);

            App.LogEvent($"StartupWizardWindow after overlay - Size: {this.Width}x{this.Height}");
            // The local-services label appears only when the app runs against the test web
            // service.
            if (App.IsTestWebService) txtLocalServices.Visibility = System.Windows.Visibility.Visible;
            txtBuildInfo.Text = App.BuildInfo;
            // Puts the shared control box into its wizard layout. Screen choices made in the
            // control box arrive at ControlBox_DeviceClick.
            ControlBox.SetMode("startupwizard");
            ControlBox.DeviceClick += ControlBox_DeviceClick;
            }

        /// <summary>
        /// Acts only when the owner is a MainWindow; for any other owner type the click does
        /// nothing. Moving the owner raises its LocationChanged, and the handler from
        /// SetWindowToOverlay then moves this window to match. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        void ControlBox_DeviceClick(WpfScreen screen)
            {
            try
                {
                App.LogEvent("StartupWizardWindow: Screen selected - " + screen.DeviceNumber + " (" + screen.DeviceName + ")");
                
                // ALWAYS move both StartupWizard window AND its owner (usually MainWindow)
                var owner = _ownerWindow as MainWindow;
                
                if (owner != null)
                    {
                    // Move MainWindow (which will also move us via Move() method's overlay sync)
                    owner.Move(screen);
                    App.LogEvent("StartupWizardWindow: Moved both windows to screen " + screen.DeviceNumber);
                    }
                }
            catch (Exception ex)
                {
                App.LogException(ex, "StartupWizardWindow.ControlBox_DeviceClick");
                }
            }


        /// <summary>
        /// Sets up a one-way binding from the owner to this window. Owner resizes and moves are
        /// copied here, while a move of this window reaches the owner only through the
        /// constructor's LocationChanged handler.
        /// </summary>
        public void SetWindowToOverlay(Window WindowToOverlay)
        {
            App.LogEvent($"SetWindowToOverlay called - WindowToOverlay size: {WindowToOverlay.Width}x{WindowToOverlay.Height}");
            this.Helper = new OverlayWindowHelper(this, WindowToOverlay);

            // Sync size when owner window resizes - one way binding from owner to this window
            WindowToOverlay.SizeChanged += (s, e) =>
            {
                // Sizes with zero width or height are ignored. Example: an owner resized to
                // 1280x720 gives this window 1280x720, but a reported 0x720 leaves this window's
                // size unchanged.
                if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
                {
                    this.Width = e.NewSize.Width;
                    this.Height = e.NewSize.Height;
                    App.LogEvent($"StartupWizardWindow synced size to MainWindow: {this.Width}x{this.Height}");
                }
            };

            // Sync position when owner window moves
            WindowToOverlay.LocationChanged += (s, e) =>
            {
                // The same flag the constructor's handler uses. When the owner moved because this
                // window was dragged, the flag is set and this handler skips the copy.
                if (!_isMovingFromOwner)
                {
                    _isMovingFromOwner = true;
                    this.Left = WindowToOverlay.Left;
                    this.Top = WindowToOverlay.Top;
                    App.LogEvent($"StartupWizardWindow synced position to MainWindow: {this.Left},{this.Top}");
                    _isMovingFromOwner = false;
                }
            };

            // WindowState and DataContext are copied once, at call time. Later changes on the
            // owner are not followed.
            this.WindowState = WindowToOverlay.WindowState;
            this.DataContext = WindowToOverlay.DataContext;
            App.LogEvent($"SetWindowToOverlay complete - This size: {this.Width}x{this.Height}");

            }


        /// <summary>
        /// Logs the event name, then forwards it with its parameter to any OverlayEvent
        /// subscribers. With no subscribers it only logs.
        /// </summary>
        public void OnOverlayEvent(string strEvent, Object param = null)
            {
            App.LogEvent("OAuth Wizard: BrowserPageWindow:OnOverlayEvent:" + strEvent);
            if (OverlayEvent != null)
                OverlayEvent(strEvent, param);


            }

        /// <summary>
        /// Only logs the action and the parameter's ToString. No action changes the wizard's state.
        /// </summary>
        public void HandleAction(string strAction, Object param = null)
            {
            App.LogEvent("OAuth Wizard: HandleAction:" + strAction + ",param=" + (param != null ? param.ToString() : null));
            }
        public event OverlayEventHandler OverlayEvent;


        /// <summary>
        /// Each value selects one case in SetMode. StorageFolderMode is the only value that shows a
        /// grid instead of a frame page.
        /// </summary>
        public enum Mode
            {
            FirstRunMessageMode,
            TutorialMode,
            StorageFolderMode,
            SyncSettingsMode,
            SelectAuthProviderMode,
            EnterEmailMode,
            EnterCodeMode,
            YahooLoginMode,
            PostLoginSetupMode
            }

        /// <summary>
        /// These page fields are static, so every wizard instance shares the same page objects.
        /// Each is built on its first SetMode call and reused after that. Its ButtonClick-style
        /// event is subscribed only when it is built, so that event goes to the handler of the
        /// wizard instance that built the page.
        /// </summary>
        public static TutorialPage TutorialPage = null;
        public static Calrorio.Tutorials.PostLoginSetupPage PostLoginSetupPage = null;
        public static FirstRunPage FirstRunPage = null;
        public static SelectAuthProviderPage SelectAuthProviderPage = null;
        public static EnterEmailPage EnterEmailPage = null;
        public static EnterCodePage EnterCodePage = null;
        public static SyncSettingsPage SyncSettingsPage = null;
        public static YahooLoginPage YahooLoginPage = null;

        /// <summary>
        /// Collapses the frame and the storage grid, then makes visible only what the chosen mode
        /// needs. The meaning of param and param2 depends on the mode: for EnterEmailMode they are
        /// a prefilled email and a status line, for SelectAuthProviderMode param2 is a status line,
        /// and for YahooLoginMode param is the provider name.
        /// </summary>
        public void SetMode(Mode mode, string param = null, string param2 = null)
        {
            App.LogEvent($"OAuth Wizard: SetMode({mode}, param={param ?? "(null)"}, param2={param2 ?? "(null)"})");
            FramePanel.Visibility = System.Windows.Visibility.Collapsed;
            StorageFolderGrid.Visibility = System.Windows.Visibility.Collapsed;

            // PostLoginSetup uses its own background image; hide the common one to avoid overlap
            bool isPostLoginSetup = mode == Mode.PostLoginSetupMode;
            // Only the post-login page hides the shared background image and the folder button.
            // Every other mode shows both again, so leaving that page restores them.
            BackgroundImage.Visibility = isPostLoginSetup ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            btnFolder.Visibility = isPostLoginSetup ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

            switch (mode)
            {
                case Mode.SelectAuthProviderMode:
                    if (SelectAuthProviderPage == null)
                    {
                        SelectAuthProviderPage = new SelectAuthProviderPage();
                        SelectAuthProviderPage.ProviderSelected += SelectAuthProviderPage_ProviderSelected;
                    }
                    // The status is cleared on each entry, so an old error does not stay on
                    // screen. A status passed in param2 is then shown in its place.
                    SelectAuthProviderPage.ClearStatus();
                    if (!string.IsNullOrEmpty(param2))
                        SelectAuthProviderPage.SetStatus(param2);
                    PageFrame.Navigate(SelectAuthProviderPage);
                    FramePanel.Visibility = System.Windows.Visibility.Visible;
                    break;

                case Mode.EnterCodeMode:
                    if (EnterCodePage == null)
                    {
                        EnterCodePage = new EnterCodePage();
                    }
                    // The page is static and this mode can be entered many times, for example
                    // again after a wrong code. Removing the handler before adding it keeps
                    // exactly one TokenValidated subscription from this window.
                    EnterCodePage.TokenValidated -= EnterCodePage_TokenValidated;
                    EnterCodePage.TokenValidated += EnterCodePage_TokenValidated;
                    PageFrame.Navigate(EnterCodePage);
                    FramePanel.Visibility = System.Windows.Visibility.Visible;
                    // Opens the activation connection so a code confirmed elsewhere can complete
                    // validation. It does nothing if a connection is already open.
                    StartActivationClient();
                    break;

                case Mode.EnterEmailMode:
                    if (EnterEmailPage == null)
                    {
                        EnterEmailPage = new EnterEmailPage();
                        EnterEmailPage.ButtonClick += EnterEmailPage_ButtonClick;
                    }
                    // The test-user list is rebuilt each time the page is entered. Prefill and
                    // status are applied only when the caller passed them.
                    EnterEmailPage.PopulateTestUsers();
                    if (!string.IsNullOrEmpty(param))
                        EnterEmailPage.txtEmail.Text = param;
                    if (!string.IsNullOrEmpty(param2))
                        EnterEmailPage.txtStatus.Text = param2;
                    PageFrame.Navigate(EnterEmailPage);
                    FramePanel.Visibility = System.Windows.Visibility.Visible;
                    break;

                case Mode.YahooLoginMode:
                    if (YahooLoginPage == null)
                    {
                        YahooLoginPage = new YahooLoginPage();
                        YahooLoginPage.ButtonClick += YahooLoginPage_ButtonClick;
                    }
                    // The email, password and status are cleared on every entry, so a previous
                    // attempt's password is never shown again. SetProvider gets "yahoo" or "aol"
                    // from SelectAuthProviderPage_ProviderSelected.
                    YahooLoginPage.txtEmail.Text = "";
                    YahooLoginPage.txtPassword.Password = "";
                    YahooLoginPage.SetStatus("");
                    if (!string.IsNullOrEmpty(param))
                        YahooLoginPage.SetProvider(param);
                    PageFrame.Navigate(YahooLoginPage);
                    FramePanel.Visibility = System.Windows.Visibility.Visible;
                    break;

                case Mode.FirstRunMessageMode:
                    if (FirstRunPage == null)
                    {
                        FirstRunPage = new FirstRunPage();
                        FirstRunPage.ButtonClick += FirstRunPage_ButtonClick;
                    }
                    PageFrame.Navigate(FirstRunPage);
                    FramePanel.Visibility = System.Windows.Visibility.Visible;
                    break;

                case Mode.TutorialMode:
                    if (TutorialPage == null)
                    {
                        TutorialPage = new TutorialPage();
                        TutorialPage.ButtonClick += TutorialPage_ButtonClick;
                    }
                    PageFrame.Navigate(TutorialPage);
                    FramePanel.Visibility = System.Windows.Visibility.Visible;
                    break;

                case Mode.SyncSettingsMode:
                    if (SyncSettingsPage == null)
                    {
                        SyncSettingsPage = new SyncSettingsPage();
                        // The "manualsync" command is sent only when the page is first built, not
                        // on later entries.
                        SyncSettingsPage.RunCommand("manualsync");
                        SyncSettingsPage.ButtonClick += SyncSettingsPage_ButtonClick;
                    }
                    // Creates the storage folder from txtFolder's current text, which
                    // ShowFolderBrowserDialog sets, before the sync page is shown.
                    App.CreateDirectoryIfItDoesntExist(txtFolder.Text);
                    PageFrame.Navigate(SyncSettingsPage);
                    FramePanel.Visibility = System.Windows.Visibility.Visible;
                    break;

                // This mode uses the storage-folder grid instead of the frame, so FramePanel stays
                // collapsed.
                case Mode.StorageFolderMode:
                    StorageFolderGrid.Visibility = System.Windows.Visibility.Visible;
                    break;

                case Mode.PostLoginSetupMode:
                    if (PostLoginSetupPage == null)
                    {
                        PostLoginSetupPage = new Calrorio.Tutorials.PostLoginSetupPage();
                        PostLoginSetupPage.ButtonClick += PostLoginSetupPage_ButtonClick;
                    }
                    PageFrame.Navigate(PostLoginSetupPage);
                    FramePanel.Visibility = System.Windows.Visibility.Visible;
                    break;

                default:
                    // Reached only for a value outside the named members, such as a cast integer.
                    // Nothing is shown, but the loading overlay is still hidden below.
                    App.LogEvent($"OAuth Wizard: SetMode — UNHANDLED mode '{mode}', no page shown (wizard will be blank)");
                    break;
            }

            // Hide the friendly loading overlay now that we've actually set the page mode
            HideLoadingOverlay();
        }

        /// <summary>
        /// Returns at once when the overlay is already not visible, so only the first SetMode call
        /// runs the fade. The fade takes opacity from 1 to 0 over 400 ms, and the element is
        /// collapsed when the animation completes.
        /// </summary>
        private void HideLoadingOverlay()
        {
            // Fade out the loading overlay and hide it after the fade completes
            if (LoadingOverlay.Visibility != System.Windows.Visibility.Visible) return;
            var fade = new System.Windows.Media.Animation.DoubleAnimation(1.0, 0.0, TimeSpan.FromMilliseconds(400));
            fade.Completed += (s, e) => { LoadingOverlay.Visibility = System.Windows.Visibility.Collapsed; };
            LoadingOverlay.BeginAnimation(UIElement.OpacityProperty, fade);
        }

        /// <summary>
        /// Handles the code page's result and always stops the activation client first. An invalid
        /// code with resend set goes back to the email page with a prompt; an invalid code without
        /// resend reloads the code page, which starts the client again. A valid code closes the
        /// wizard and logs on with the email and token stored by EnterEmailPage_ButtonClick.
        /// </summary>
        void EnterCodePage_TokenValidated(bool valid, bool resend)
        {
            StopActivationClient();

            if (valid == false)
            {
                if (resend)
                {
                    SetMode(Mode.EnterEmailMode, null, "please verify email");
                    return;
                }
                SetMode(Mode.EnterCodeMode);
                return;
            }

            // Hide and clearing App.StartupWizardWindow take effect at once. The Close is posted
            // at Background priority, so it runs after this handler has returned from Logon.
            this.result = System.Windows.Forms.DialogResult.OK;
            this.Hide();
            App.StartupWizardWindow = null;
            // Defer Close() to a later dispatcher frame so we don't kill the UI thread synchronously
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                try { this.Close(); } catch { }
            }));

            App.StatusPage.Logon(App.CurrentUserEmail,App.Token);
        }

        /// <summary>
        /// An async void method, so callers do not wait for the connection. The validation event
        /// may arrive off the UI thread, so it is marshalled with Dispatcher.Invoke before touching
        /// the code page. If the connect throws, the error is logged but _activationClient stays
        /// assigned, so later calls return early until StopActivationClient clears it.
        /// </summary>
        private async void StartActivationClient()
        {
            if (_activationClient != null) return;

            try
            {
                _activationClient = new MitarenNotificationClient();

                _activationClient.TokenValidated += (args) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        EnterCodePage?.RunCommand("tokenvalidation");
                    });
                };

                await _activationClient.ConnectForInstallationAsync(App.AIApiUrl, App.InstallationID);
            }
            catch (Exception ex)
            {
                App.LogEvent("StartupWizard: Activation client failed - " + ex.Message);
            }
        }

        /// <summary>
        /// Disposing and clearing the field lets the next StartActivationClient open a new
        /// connection.
        /// </summary>
        private void StopActivationClient()
        {
            if (_activationClient != null)
            {
                _activationClient.Dispose();
                _activationClient = null;
            }
        }

        /// <summary>
        /// An empty handler. No command from the code page is acted on here.
        /// </summary>
        private void EnterCodePage_ButtonClick(string strCommand)
        {
        }
        /// <summary>
        /// A null token means the page's Back button. Otherwise the code route continues: the token
        /// goes into App.Token, the code page opens and receives the token, and the email becomes
        /// the current user.
        /// </summary>
        void EnterEmailPage_ButtonClick(TelmeToToken token)
        {
            if (token == null)
            {
                // User clicked Back — return to provider selection
                SetMode(Mode.SelectAuthProviderMode);
                return;
            }

            // Demo account: skip code verification entirely
            if (token.Email == "demo@mitaren.com")
            {
                App.LogEvent("StartupWizard: demo account — skipping code verification");
                App.CurrentUserEmail = token.Email;
                App.Token = token.Token;
                this.result = System.Windows.Forms.DialogResult.OK;
                this.Hide();
                App.StartupWizardWindow = null;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    try { this.Close(); } catch { }
                }));
                App.StatusPage.Logon(token.Email, token.Token);
                return;
            }

            App.Token = token.Token;
            // SetMode builds EnterCodePage if it does not exist, so the page's Token must be
            // assigned after this call and not before.
            SetMode(Mode.EnterCodeMode);
            EnterCodePage.Token = token;
            App.SavePassword = true;
            App.CurrentUserEmail = token.Email;
        }

        /// <summary>
        /// An async void method started from provider selection. It shows the sign-in overlay and
        /// awaits the browser OAuth helper, then either reports the failure or hands the email and
        /// access token to ContinueOAuthFlowWithResult. Cancellation can come from the Cancel
        /// button or from closing the window, and arrives either as an OperationCanceledException
        /// or as a failed result whose Error is one.
        /// </summary>
        private async void StartOAuthFlow(string provider)
        {
            App.LogEvent($"OAuth Wizard: StartOAuthFlow called for provider: {provider}");
            // Create a fresh CancellationTokenSource for this OAuth session
            _oauthCancellationSource?.Dispose();
            _oauthCancellationSource = new System.Threading.CancellationTokenSource();
            try
            {
                // Update status message
                if (SelectAuthProviderPage != null)
                {
                    SelectAuthProviderPage.SetStatus($"Launching {provider} authentication...");
                    // Lets the new status text render before the long await begins.
                    App.DoEventsWPF();
                }

                // Brand-specific full-screen sign-in overlay
                string brandName = (provider == "google" ? "Google" : "Microsoft");
                ShowProcessingOverlay("Sign in with " + brandName + " in your browser...\n" +
                                    "Waiting for you to complete sign-in.\n\n" +
                                    "If you closed the browser, click Cancel below.");

                EmailLibrary.OAuthResult result = null;
                if (provider == "outlook")
                {
                    App.LogEvent($"OAuth Wizard: Calling MitarenOAuthHelper.GetOutlookOAuthAsync");
                    // The session's cancellation token is passed so that the Cancel button can end
                    // the wait for the browser.
                    result = await EmailLibrary.MitarenOAuthHelper.GetOutlookOAuthAsync("", false, true, null, _oauthCancellationSource.Token);
                    App.LogEvent($"OAuth Wizard: Outlook OAuth returned. Email: {result?.Email}, Success: {result?.Success}");
                }
                else if (provider == "google")
                {
                    App.LogEvent($"OAuth Wizard: Calling MitarenOAuthHelper.GetGmailOAuthAsync");
                    result = await EmailLibrary.MitarenOAuthHelper.GetGmailOAuthAsync("", _oauthCancellationSource.Token);
                    App.LogEvent($"OAuth Wizard: Gmail OAuth returned. Email: {result?.Email}, Success: {result?.Success}");
                }

                // Application may have exited during browser-based OAuth (e.g. log-off logs out current user)
                if (!this.IsLoaded)
                    return;
                // The browser usually has focus after sign-in, so the wizard is raised before any
                // result or error is shown.
                BringToForeground();

                // Handles a failed result that came back without an exception. A cancellation
                // carried in result.Error gets a friendlier message than other errors.
                if (!result.Success)
                {
                    string errorMsg = result.Error != null ? result.Error.Message : "Unknown error occurred";
                    App.LogEvent($"OAuth Wizard: ERROR - OAuth failed: {errorMsg}");
                    HideProcessingOverlay();

                    // Check if user cancelled
                    string displayMsg = "OAuth authentication failed.\n\n" + errorMsg;
                    if (result.Error is System.OperationCanceledException)
                    {
                        displayMsg = "OAuth authentication was cancelled.\n\n" +
                                   "Please try again if you want to sign in.";
                    }

                    // Short errors go inline; long ones get a short status plus a dialog. Example:
                    // "token expired" (13 characters, no newline) becomes the status
                    // "Authentication failed: token expired", while any message with a newline or
                    // over 100 characters gets "see instructions" and a message box.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (SelectAuthProviderPage != null)
                        {
                            // Show simple status message for longer error messages
                            if (errorMsg.Contains("\n") || errorMsg.Length > 100)
                            {
                                SelectAuthProviderPage.SetStatus("Authentication failed - see instructions");
                                // Also show detailed dialog
                                System.Windows.MessageBox.Show(displayMsg, "Authentication Failed",
                                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            }
                            else
                            {
                                SelectAuthProviderPage.SetStatus("Authentication failed: " + errorMsg);
                            }
                        }
                    });
                    return;
                }

                // OAuth successful - we have the email AND access token
                App.LogEvent($"OAuth Wizard: OAuth successful - Email: {result.Email}, Name: {result.DisplayName}");
                // Kept for the service completion handler. It saves the display name and picture
                // later, after logon.
                tempOAuthEmail = result.Email;
                tempOAuthDisplayName = result.DisplayName;
                tempOAuthPictureUrl = result.PictureUrl;

                // Pass the access token directly - no need to extract from overlay
                await ContinueOAuthFlowWithResult(result.Email, result.AccessToken, provider);
            }
            catch (OperationCanceledException)
            {
                // If the window has already unloaded, nothing is touched. Otherwise the overlay is
                // hidden and the provider page shows a retry message.
                App.LogEvent("OAuth Wizard: OAuth flow was cancelled by user");
                if (!this.IsLoaded)
                    return;
                HideProcessingOverlay();
                BringToForeground();

                this.Dispatcher.Invoke(() =>
                {
                    if (SelectAuthProviderPage != null)
                        SelectAuthProviderPage.SetStatus("Authentication cancelled. Please try again.");
                });
            }
            catch (Exception ex)
            {
                // Exceptions from the token step also land here, because
                // ContinueOAuthFlowWithResult is awaited inside this try.
                App.LogException(ex, "OAuth Wizard: StartOAuthFlow");
                // Application may have exited (e.g. log-off logged out current user)
                if (!this.IsLoaded)
                    return;
                HideProcessingOverlay();
                BringToForeground();

                string errorMsg = "OAuth authentication failed:\n\n" + ex.Message;
                if (ex.InnerException != null)
                    errorMsg += "\n\nDetails: " + ex.InnerException.Message;

                App.LogEvent($"OAuth Wizard: Showing error to user: {errorMsg}");
                this.Dispatcher.Invoke(() =>
                {
                    if (SelectAuthProviderPage != null)
                        SelectAuthProviderPage.SetStatus("Error: " + ex.Message);
                    System.Windows.MessageBox.Show(errorMsg, "OAuth Authentication Error",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                });
            }
            finally
            {
                // Clean up the cancellation source
                _oauthCancellationSource?.Dispose();
                // Runs once ContinueOAuthFlowWithResult returns, which is right after the token
                // service call is started, not when it completes. From then on the Cancel button
                // has nothing to cancel, and only the service timer bounds the wait.
                _oauthCancellationSource = null;
            }
        }

        /// <summary>
        /// Bring StartupWizardWindow to the front after browser-based sign-in.
        /// </summary>
        private void BringToForeground()
        {
            // WPF window operations must run on the dispatcher thread.
            // BeginInvoke is async, so the caller doesn't block while waiting for the UI.
            if (!this.Dispatcher.CheckAccess())
            {
                // Posts itself onto the UI thread and returns, so a background caller does not
                // block.
                this.Dispatcher.BeginInvoke(new Action(BringToForeground));
                return;
            }
            try
            {
                // Activate, then Topmost set to true and straight back to false, raises the window
                // above others without leaving it permanently on top.
                this.Activate();
                this.Topmost = true;
                this.Topmost = false;
                this.Focus();
            }
            catch (Exception ex)
            {
                App.LogEvent("StartupWizardWindow: BringToForeground failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Chooses between a direct logon for a returning user and a new service token. A known
        /// email with a stored token or saved password logs on at once. Otherwise Google tokens are
        /// checked for mail permissions, and the service call is started with a timeout. Its reply
        /// is handled in ServiceClient_GenerateTokenForOAuthUserCompleted.
        /// </summary>
        private async System.Threading.Tasks.Task ContinueOAuthFlowWithResult(string email, string token, string provider)
        {
            try
            {
                // Check if user already exists in Mitaren user list (returning user)
                var existingUser = App.GetUserList().FirstOrDefault(u => string.Equals(u.EmailAddress, email, StringComparison.OrdinalIgnoreCase));
                // The email is matched without regard to case. The OAuth token and provider are
                // saved for any known user, even one who goes on to token generation below.
                if (existingUser != null)
                {
                    App.LogEvent($"OAuth Wizard: User {email} already exists - refreshing OAuth token and proceeding with login");
                    // Maps "outlook" to Microsoft and "google" to Google; any other value is saved
                    // as given.
                    string providerName = provider == "outlook" ? "Microsoft" :
                                      provider == "google" ? "Google" : provider;

                    // Update the OAuth token for existing user (refresh token)
                    App.Settings.SaveSetting(email, "mitaren_oauth_token", token);
                    App.Settings.SaveSetting(email, "mitaren_oauth_provider", providerName);
                    App.LogEvent($"OAuth Wizard: Saved refreshed OAuth token for existing user {email}, provider: {providerName}");

                    // Check if they have a Mitaren password (not just "pending")
                    string existingPassword = App.Settings.GetSetting(email, "Token", "");
                    // Either setting being non-empty counts as existing credentials. Only when
                    // both are empty does the flow fall through to token generation.
                    string existingSavedPassword = App.Settings.GetSetting(email, "SavedPassword", "");

                    if (!string.IsNullOrEmpty(existingPassword) ||
                        !string.IsNullOrEmpty(existingSavedPassword))
                    {
                        // Returning user with valid Mitaren credentials - proceed with login
                        App.CurrentUserEmail = email;
                        // Example: Token holds a value but SavedPassword is empty. The Token value
                        // is then written through App.SavedPassword, so the logon below has a
                        // password to use.
                        if (string.IsNullOrEmpty(existingSavedPassword) && !string.IsNullOrEmpty(existingPassword))
                        {
                            // Token was stored but SavedPassword wasn't, persist under SavedPassword
                            App.SavedPassword = existingPassword;
                            App.LogEvent($"OAuth Wizard: Persisted SavedPassword from Token for existing user");
                        }
                        // The logon argument is whatever App.SavedPassword returns after that
                        // write. PasswordEntered gets the raw Token setting, which is empty when
                        // only SavedPassword was stored.
                        string hashedPwd = App.SavedPassword;
                        App.LogEvent($"OAuth Wizard: Existing user has credentials - logging in directly (hashed pwd length={hashedPwd.Length})");
                        App.PasswordEntered = existingPassword;
                        App.SavePassword = true;

                        HideProcessingOverlay();
                        this.result = System.Windows.Forms.DialogResult.OK;
                        this.Hide();
                        // Logon is posted at Normal priority so the Hide is processed first. This
                        // path neither clears App.StartupWizardWindow nor closes the window.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            App.LogEvent($"OAuth Wizard: Dispatcher calling Logon for existing user");
                            App.StatusPage.Logon(email, hashedPwd, true);
                            App.LogEvent($"OAuth Wizard: Logon completed for existing user");
                        }));
                        return;
                    }
                    // No Mitaren credentials - continue to generate a token (skip auto-login)
                    App.LogEvent($"OAuth Wizard: Existing user has no Mitaren token - generating one");
                }

                // For Google, validate token has required scopes before generating Mitaren token
                if (provider == "google")
                {
                    // A Google token is checked for mail scopes before any service token is
                    // requested.
                    App.LogEvent($"OAuth Wizard: Verifying Gmail token has required permissions...");
                    if (SelectAuthProviderPage != null)
                    {
                        SelectAuthProviderPage.SetStatus("Verifying Gmail permissions...");
                        App.DoEventsWPF();
                    }

                    try
                    {
                        var validationResult = await EmailLibrary.MitarenOAuthHelper.ValidateGmailTokenAsync(email);

                        if (!validationResult.Success)
                        {
                            string errorMsg = validationResult.Error?.Message ?? "Gmail permissions verification failed";
                            App.LogEvent($"OAuth Wizard: Gmail token validation failed: {errorMsg}");

                            // Check if it's missing scopes - offer re-authentication
                            if (errorMsg.Contains("IMAP") || errorMsg.Contains("permission") || errorMsg.Contains("access"))
                            {
                                // The keyword test is case-sensitive. Example: "Insufficient
                                // permission" contains "permission" and stops the flow with the
                                // permissions dialog, but "Permission denied" matches none of the
                                // three words, so the flow goes on to token generation.
                                HideProcessingOverlay();
                                this.Dispatcher.Invoke(() =>
                                {
                                    if (SelectAuthProviderPage != null)
                                        SelectAuthProviderPage.SetStatus("Gmail permissions not granted");

                                    System.Windows.MessageBox.Show(
                                        "Gmail sign-in requires full email access permissions.\n\n" +
                                        "When Google asks for permissions, please click 'Allow' for all requested permissions:\n" +
                                        "• Read, compose, send, and permanently delete all your email\n" +
                                        "• View your email address\n" +
                                        "• View your profile info\n\n" +
                                        "If you previously denied these permissions, you may need to:\n" +
                                        "1. Go to myaccount.google.com/permissions\n" +
                                        "2. Remove Mitaren from the list\n" +
                                        "3. Try signing in again\n\n" +
                                        "Please try again and grant all permissions.",
                                        "Gmail Permissions Required",
                                        System.Windows.MessageBoxButton.OK,
                                        System.Windows.MessageBoxImage.Warning);
                                });
                                return;
                            }
                            // For other errors, log but continue (will fail at IMAP test with clear error)
                        }
                        else
                        {
                            // Validation exceptions and other failures are only logged, and the
                            // flow continues to token generation.
                            App.LogEvent($"OAuth Wizard: Gmail token validation successful");
                        }
                    }
                    catch (Exception validationEx)
                    {
                        App.LogEvent($"OAuth Wizard: Gmail token validation exception (non-fatal): {validationEx.Message}");
                        // Continue even if validation fails - it will fail at IMAP test with clear error
                    }
                }

                // Token generation completed successfully - got the OAuth token directly
                App.LogEvent($"OAuth Wizard: Token received successfully - generating TelmeTo token");
                // The current email is set before the service call, so it is already in place when
                // the completion handler runs.
                App.CurrentUserEmail = email;

                // Generate TelmeTo token using the service client
                string providerName2 = "Unknown";
                // Providers other than "outlook" and "google" are sent to the service as
                // "Unknown".
                if (provider == "outlook") providerName2 = "Microsoft";
                else if (provider == "google") providerName2 = "Google";

                App.LogEvent($"OAuth Wizard: Calling GenerateTokenForOAuthUserAsync for {providerName2}");

                if (SelectAuthProviderPage != null)
                {
                    SelectAuthProviderPage.SetStatus("Generating secure token...");
                    App.DoEventsWPF();
                }
                // The order below matters. The overlay is shown, the timeout starts, the
                // completion handler is subscribed, and only then is the call made, so the reply
                // cannot arrive before its handler exists.
                ShowProcessingOverlay("Generating secure token...");

                // Start timeout timer for service call
                StartServiceCallTimeout();

                // Subscribe to the service completion event
                App.ServiceClient.GenerateTokenForOAuthUserCompleted += ServiceClient_GenerateTokenForOAuthUserCompleted;

                // Call the service to generate TelmeTo token
                App.ServiceClient.GenerateTokenForOAuthUserAsync(email, App.InstallationID, providerName2, token);

                // Store the token temporarily - it will be used in the callback
                tempOAuthToken = token;
                // The provider here is the display name (Microsoft, Google or Unknown). The
                // completion handler tests for "Microsoft" in it to decide on the custom-domain
                // prompt and the profile-photo fetch.
                tempOAuthProvider = providerName2;
            }
            catch (Exception ex)
            {
                // The timer may already have started when the exception was thrown, so it is
                // stopped before the overlay is hidden and the error is shown.
                App.LogException(ex, "OAuth Wizard: ContinueOAuthFlowWithResult");
                StopServiceCallTimeout();
                HideProcessingOverlay();
                string errorMsg = "Failed to complete OAuth setup:\n\n" + ex.Message;
                if (ex.InnerException != null)
                    errorMsg += "\n\nDetails: " + ex.InnerException.Message;

                App.LogEvent($"OAuth Wizard: Showing error to user: {errorMsg}");
                this.Dispatcher.Invoke(() =>
                {
                    if (SelectAuthProviderPage != null)
                        SelectAuthProviderPage.SetStatus("Error: " + ex.Message);
                    System.Windows.MessageBox.Show(errorMsg, "OAuth Setup Error",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                });
            }
        }

        /// <summary>
        /// Any running timer is stopped first, so only one timeout is ever pending. A
        /// DispatcherTimer ticks on the UI thread, so the tick handler may touch controls directly.
        /// </summary>
        private void StartServiceCallTimeout()
        {
            StopServiceCallTimeout();

            _serviceCallTimeoutTimer = new System.Windows.Threading.DispatcherTimer();
            _serviceCallTimeoutTimer.Interval = TimeSpan.FromSeconds(SERVICE_CALL_TIMEOUT_SECONDS);
            _serviceCallTimeoutTimer.Tick += ServiceCallTimeoutTimer_Tick;
            _serviceCallTimeoutTimer.Start();

            App.LogEvent($"OAuth Wizard: Started service call timeout timer ({SERVICE_CALL_TIMEOUT_SECONDS}s)");
        }

        /// <summary>
        /// Safe to call repeatedly. The Tick handler is removed and the field cleared, so a stopped
        /// timer can never report a timeout.
        /// </summary>
        private void StopServiceCallTimeout()
        {
            if (_serviceCallTimeoutTimer != null)
            {
                _serviceCallTimeoutTimer.Stop();
                _serviceCallTimeoutTimer.Tick -= ServiceCallTimeoutTimer_Tick;
                _serviceCallTimeoutTimer = null;
                App.LogEvent($"OAuth Wizard: Stopped service call timeout timer");
            }
        }

        /// <summary>
        /// Acts as a one-shot timer: it stops itself on the first tick. It removes both the OAuth
        /// and the Yahoo completion handlers, since it does not track which call is pending. A
        /// reply that arrives later is therefore ignored. The user is told to retry on both pages.
        /// </summary>
        private void ServiceCallTimeoutTimer_Tick(object sender, EventArgs e)
        {
            StopServiceCallTimeout();
            App.LogEvent($"OAuth Wizard: Service call timed out!");

            // Unsubscribe from service events
            App.ServiceClient.GenerateTokenForOAuthUserCompleted -= ServiceClient_GenerateTokenForOAuthUserCompleted;
            App.ServiceClient.GenerateTokenForOAuthUserCompleted -= ServiceClient_GenerateTokenForYahooUserCompleted;

            HideProcessingOverlay();

            // Show timeout error
            this.Dispatcher.Invoke(() =>
            {
                if (SelectAuthProviderPage != null)
                    SelectAuthProviderPage.SetStatus("Connection timed out - please try again");
                EnableYahooButtons();

                System.Windows.MessageBox.Show(
                    "The server did not respond in time.\n\n" +
                    "This could be due to:\n" +
                    "• Slow internet connection\n" +
                    "• Server temporarily unavailable\n\n" +
                    "Please check your internet connection and try again.",
                    "Connection Timeout",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            });
        }

        /// <summary>
        /// An empty email means Back. Otherwise the buttons are disabled while the IMAP login is
        /// tried. A failure re-enables them with the reason, while success saves the account
        /// settings and continues with ContinueYahooLoginFlow.
        /// </summary>
        private async void YahooLoginPage_ButtonClick(string email, string password)
        {
            App.LogEvent($"Yahoo Login: YahooLoginPage_ButtonClick called with email: {email}");

            // Check if user clicked Back (email is null)
            if (string.IsNullOrEmpty(email))
            {
                App.LogEvent($"Yahoo Login: Back button clicked - returning to provider selection");
                SetMode(Mode.SelectAuthProviderMode);
                return;
            }

            try
            {
                // Disable buttons during processing
                YahooLoginPage.OKButton.IsEnabled = false;
                YahooLoginPage.BackButton.IsEnabled = false;
                YahooLoginPage.SetStatus("Testing connection...");

                // Check if user already exists in Mitaren user list
                var existingUser = App.GetUserList().FirstOrDefault(u => u.EmailAddress.Equals(email, StringComparison.OrdinalIgnoreCase));
                // A known user only changes the log line. Credentials are tested and a token
                // requested exactly as for a new user.
                if (existingUser != null)
                {
                    App.LogEvent($"Yahoo Login: User {email} already exists - re-validating credentials and proceeding with login");
                }

                // Test IMAP connection before proceeding
                App.LogEvent($"Yahoo Login: Testing IMAP connection for {email}");
                YahooLoginPage.SetStatus("Connecting to Yahoo mail server...");

                var (success, error) = await TestYahooImapConnection(email, password);

                // The buttons are re-enabled only on the failure paths. On success they stay
                // disabled until the service reply or the timeout re-enables them.
                if (!success)
                {
                    App.LogEvent($"Yahoo Login: IMAP test failed for {email}: {error}");
                    YahooLoginPage.SetStatus($"Connection failed: {error}");
                    YahooLoginPage.OKButton.IsEnabled = true;
                    YahooLoginPage.BackButton.IsEnabled = true;
                    return;
                }

                App.LogEvent($"Yahoo Login: IMAP test successful for {email}");
                YahooLoginPage.SetStatus("Connection successful! Setting up account...");

                // Set up user directory and settings (done before API call so directory exists for GenerateTokenForOAuthUser)
                App.CurrentUserEmail = email;
                App.Settings.SaveSetting(email, "YahooPassword", password);
                App.Settings.SaveSetting(email, "Provider", "Yahoo");

                // Generate a local placeholder token so App.Token is never empty during the API call window
                string localToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{email}:{DateTime.UtcNow.Ticks}"));
                // A provisional token built from "email:ticks" encoded as Base64, so the value
                // differs on each attempt. The service token replaces both values in the Yahoo
                // completion handler.
                App.Token = localToken;
                App.SavedPassword = localToken;

                // Set placeholder UserID so the user list shows the account immediately.
                if (string.IsNullOrEmpty(App.Settings.GetSetting(email, "ID", "")))
                {
                    // A random GUID is stored only when no ID exists yet. The completion handler's
                    // "pending" placeholder then sees an ID already set and leaves it alone.
                    App.Settings.SaveSetting(email, "ID", Guid.NewGuid().ToString());
                }

                App.LogEvent($"Yahoo Login: User setup complete for {email}");

                // Store Yahoo details for service completion
                tempOAuthEmail = email;
                // Set for the shared flow state. The Yahoo completion handler itself reads
                // tempYahooEmail, which ContinueYahooLoginFlow sets.
                tempOAuthProvider = "Yahoo";

                // Proceed with token generation
                await ContinueYahooLoginFlow(email, password);
            }
            catch (Exception ex)
            {
                App.LogException(ex, "Yahoo Login: YahooLoginPage_ButtonClick");
                YahooLoginPage.SetStatus($"Error: {ex.Message}");
                YahooLoginPage.OKButton.IsEnabled = true;
                YahooLoginPage.BackButton.IsEnabled = true;
            }
        }

        private async System.Threading.Tasks.Task<(bool success, string error)> TestYahooImapConnection(string email, string password)
        {
            try
            {
                // Determine IMAP server - Yahoo uses different servers for different domains
                string imapServer = "imap.mail.yahoo.com";
                if (email.ToLower().Contains("@aol."))
                    imapServer = "imap.aol.com";

                using (var client = new MailKit.Net.Imap.ImapClient())
                {
                    // Connect to Yahoo IMAP server with SSL
                    await client.ConnectAsync(imapServer, 993, MailKit.Security.SecureSocketOptions.SslOnConnect);

                    // Authenticate
                    await client.AuthenticateAsync(email, password);

                    // Test successful - check folders exist
                    var folders = await client.GetFoldersAsync(client.PersonalNamespaces[0]);
                    // Listing the first personal namespace's folders proves that the login can
                    // read mail. An account with no personal namespace fails at the index and is
                    // reported by the general catch.
                    App.LogEvent($"Yahoo Login: IMAP test found {folders.Count} folders");

                    await client.DisconnectAsync(true);
                    return (true, null);
                }
            }
            catch (MailKit.Security.AuthenticationException authEx)
            {
                // An authentication failure gets a fixed hint about the App Password. Every other
                // failure passes the exception message through.
                App.LogEvent($"Yahoo Login: IMAP authentication failed: {authEx.Message}");
                return (false, "Authentication failed. Check your email and App Password are correct.");
            }
            catch (Exception ex)
            {
                App.LogEvent($"Yahoo Login: IMAP test failed: {ex.Message}");
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Saves the Yahoo account's settings and starts the service token request. The password
        /// goes in as the fourth argument, where the OAuth route passes an access token. The reply
        /// goes to ServiceClient_GenerateTokenForYahooUserCompleted, and the timeout guards the
        /// wait.
        /// </summary>
        private async System.Threading.Tasks.Task ContinueYahooLoginFlow(string email, string password)
        {
            try
            {
                App.LogEvent($"Yahoo Login: Continuing login flow for {email}");

                // Store for service completion
                tempYahooEmail = email;
                tempYahooPassword = password;

                // Create user directory if needed (IMAP connection may have already validated credentials)
                string userDataPath = System.IO.Path.Combine(App.GetDataPath(), email);
                // The user's data folder is created under the data path before the service call,
                // which expects it to exist.
                if (!System.IO.Directory.Exists(userDataPath))
                {
                    System.IO.Directory.CreateDirectory(userDataPath);
                    App.LogEvent($"Yahoo Login: Created user directory: {userDataPath}");
                }

                // Store Yahoo credentials in settings (use email-specific storage)
                App.Settings.SaveSetting(email, "YahooPassword", password);
                App.Settings.SaveSetting(email, "mitaren_oauth_provider", "Yahoo");
                App.Settings.SaveSetting(email, "Name", email.Split('@')[0]);

                // Generate TelmeTo token using the service client (Yahoo signature: email, installationId, provider, password)
                App.LogEvent($"Yahoo Login: Calling GenerateTokenForOAuthUserAsync for Yahoo");

                YahooLoginPage.SetStatus("Generating secure token...");
                ShowProcessingOverlay("Generating secure token...");
                // As in the OAuth route, the timer and the subscription are both set up before the
                // call is made.
                StartServiceCallTimeout();

                // Subscribe to the service completion event
                App.ServiceClient.GenerateTokenForOAuthUserCompleted += ServiceClient_GenerateTokenForYahooUserCompleted;

                // Call the service to generate TelmeTo token with provider and password
                App.ServiceClient.GenerateTokenForOAuthUserAsync(email, App.InstallationID, "Yahoo", password);

                App.LogEvent($"Yahoo Login: Waiting for token generation...");
            }
            catch (Exception ex)
            {
                // An exception before the call leaves the overlay hidden and the buttons enabled.
                // Any timer already started keeps running.
                App.LogException(ex, "Yahoo Login: ContinueYahooLoginFlow");
                HideProcessingOverlay();
                YahooLoginPage?.SetStatus($"Error: {ex.Message}");
                EnableYahooButtons();
            }
        }

        /// <summary>
        /// Stops the timer and unsubscribes first, so one reply is handled once and no timeout
        /// follows it. Each failure branch posts a status message and re-enables the buttons.
        /// Success stores the service token, hides the wizard and posts the logon; this path does
        /// not close the window or clear App.StartupWizardWindow.
        /// </summary>
        private void ServiceClient_GenerateTokenForYahooUserCompleted(object sender, GenerateTokenForOAuthUserCompletedEventArgs e)
        {
            StopServiceCallTimeout();

            // Unsubscribe from service events
            App.ServiceClient.GenerateTokenForOAuthUserCompleted -= ServiceClient_GenerateTokenForYahooUserCompleted;
            HideProcessingOverlay();

            try
            {
                if (e.Error != null)
                {
                    App.LogException(e.Error, "Yahoo Login: GenerateTokenForOAuthUser service call failed");
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        YahooLoginPage?.SetStatus($"Error generating token: {e.Error.Message}");
                        EnableYahooButtons();
                    }));
                    return;
                }

                if (e.Cancelled)
                {
                    App.LogEvent($"Yahoo Login: GenerateTokenForOAuthUser was cancelled");
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        YahooLoginPage?.SetStatus("Token generation cancelled");
                        EnableYahooButtons();
                    }));
                    return;
                }

                // Get the result
                var token = e.Result;

                // A null reply, a null Result, or any Results value other than Success are all
                // treated as failure. The message falls back to "Unknown error".
                if (token == null || token.Result == null || token.Result.Results != TelmeToDBResults.Success)
                {
                    string errorMsg = token?.Result?.Message ?? "Unknown error";
                    App.LogEvent($"Yahoo Login: GenerateTokenForOAuthUser failed: {errorMsg}");
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        YahooLoginPage?.SetStatus($"Error: {errorMsg}");
                        EnableYahooButtons();
                    }));
                    return;
                }

                // The service token replaces the provisional value from YahooLoginPage_ButtonClick
                // as both App.Token and App.SavedPassword.
                string mitarenToken = token.Token;
                App.LogEvent($"Yahoo Login: Mitaren token received successfully, NewUser={token.NewUser}");

                // Store credentials
                App.Token = mitarenToken;
                App.CurrentUserEmail = tempYahooEmail;
                App.SavedPassword = mitarenToken;

                // Set UserID placeholder immediately so the user list shows the account right away.
                if (string.IsNullOrEmpty(App.Settings.GetSetting(tempYahooEmail, "ID", "")))
                {
                    // Usually skipped on this route, because the GUID written in
                    // YahooLoginPage_ButtonClick already fills the ID.
                    App.Settings.SaveSetting(tempYahooEmail, "ID", "pending");
                    App.LogEvent($"Yahoo Login: Set placeholder UserID for " + tempYahooEmail);
                }

                this.result = System.Windows.Forms.DialogResult.OK;
                App.LogEvent($"Yahoo Login: Mitaren token saved - calling StatusPage.Logon");

                // Close the wizard window immediately - authentication complete
                Hide();

                // Logon is posted to the dispatcher so the Hide is processed before logon work
                // begins.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    App.LogEvent($"Yahoo Login: Dispatcher calling Logon");
                    App.StatusPage.Logon(tempYahooEmail, mitarenToken);
                    App.LogEvent($"Yahoo Login: Logon completed");
                }));
            }
            catch (Exception ex)
            {
                App.LogException(ex, "Yahoo Login: ServiceClient_GenerateTokenForYahooUserCompleted");
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    YahooLoginPage?.SetStatus($"Error: {ex.Message}");
                    EnableYahooButtons();
                }));
            }
        }

        /// <summary>
        /// The null check matters: the timeout handler calls this on the OAuth route, where the
        /// Yahoo page may never have been built.
        /// </summary>
        private void EnableYahooButtons()
        {
            if (YahooLoginPage == null) return;
            YahooLoginPage.OKButton.IsEnabled = true;
            YahooLoginPage.BackButton.IsEnabled = true;
        }

        /// <summary>
        /// Any command from the sync page ends the wizard with OK.
        /// </summary>
        void SyncSettingsPage_ButtonClick(string strCommand)
        {
            this.result = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// The tutorial always leads to the storage-folder step, whatever command it sends.
        /// </summary>
        void TutorialPage_ButtonClick(string strCommand)
        {
            SetMode(Mode.StorageFolderMode);
        }



        /// <summary>
        /// The completion flag is saved for the current user. The window is only hidden here, not
        /// closed.
        /// </summary>
        void PostLoginSetupPage_ButtonClick(string strCommand)
        {
            App.LogEntry("commands", "PostLoginSetupPage_ButtonClick(" + strCommand + ")");
            // Mark as seen so the wizard doesn't show again for this user
            App.SaveUserSetting("SetupWizardCompleted", true);
            this.Hide();
        }

        /// <summary>
        /// First run always leads on to provider selection.
        /// </summary>
        void FirstRunPage_ButtonClick(string strCommand)
        {
            SetMode(Mode.SelectAuthProviderMode);
        }

        /// <summary>
        /// Routes the chosen provider. The email and token parameters are not read, and unknown
        /// provider strings do nothing. Yahoo and AOL share one login page and differ only in the
        /// provider name passed to it. Back shows the main window, logs off and hides the wizard.
        /// </summary>
        void SelectAuthProviderPage_ProviderSelected(string provider, string email = null, string token = null)
        {
            switch (provider)
            {
                case "facebook":
                    this.result = System.Windows.Forms.DialogResult.OK;
                    Hide();
                    App.MainAppWindow.LogonFacebook();
                    break;

                case "google":
                    // Must be set before StartOAuthFlow, because ShowProcessingOverlay reads this
                    // field to pick the logo.
                    _oauthProvider = "google";
                    StartOAuthFlow("google");
                    break;

                case "outlook":
                    _oauthProvider = "outlook";
                    StartOAuthFlow("outlook");
                    break;

                case "yahoo":
                    SetMode(Mode.YahooLoginMode, "yahoo");
                    break;

                case "aol":
                    SetMode(Mode.YahooLoginMode, "aol");
                    break;

                case "email":
                    SetMode(Mode.EnterEmailMode);
                    break;

                case "back":
                    // User clicked Back from "Choose an Email Provider" — exit to email selection
                    App.MainAppWindow.Visibility = System.Windows.Visibility.Visible;
                    App.LogOff(true);
                    this.Hide();
                    break;
            }
        }

        /// <summary>
        /// Static, so the choice is shared by all instances. "outlook" selects the Outlook logo,
        /// and anything else, including null on the Yahoo route, selects the Google logo.
        /// </summary>
        static string _oauthProvider;

        /// <summary>
        /// Set in ContinueYahooLoginFlow and read by the Yahoo completion handler, including inside
        /// its posted logon.
        /// </summary>
        private string tempYahooEmail;
        private string tempYahooPassword;

        // Provider logos drawn as path geometry
        private const string OverlayOutlookLogo = "M29.799999,11.800001L29.799999,24.000002C29.799999,24.000002,29.9,24.500002,29.299999,24.500002L19.3,24.500002 19.3,15.500001 21.200001,17.100001C21.200001,17.100001,22,17.700002,22.9,17.100001z M9.1000001,11.800001C10.6,11.800001 11.8,13.500001 11.8,15.600001 11.8,17.700002 10.6,19.400002 9.1000001,19.400002 7.6000001,19.400002 6.4000001,17.700002 6.4000001,15.600001 6.4000001,13.500001 7.6000001,11.800001 9.1000001,11.800001z M9.2,10.300001C6.9000001,10.300001 5.1000001,12.700001 5.0999999,15.600001 5.1000001,18.500001 7,20.900002 9.2,20.900002 11.4,20.900002 13.3,18.500001 13.3,15.600001 13.3,12.700001 11.5,10.300001 9.2,10.300001z M19.2,9.6000004L29.4,9.6000004C30.100001,10.000001,29.5,10.500001,29.5,10.500001L22.600001,15.900002C22.100001,16.300002,21.700001,15.900002,21.700001,15.900002L19.2,14.000001z M19.2,7.4000006L31.100001,7.4000006C31.9,7.4000006,32,8.2000008,32,8.2000008L32,20.500002C32,21.200002,31.600001,21.200002,31.600001,21.200002L30.600001,21.200002 30.600001,9.000001 19.2,9.000001z M18.3,0L18.3,30.700003 0,27.700003 0,3.2999992z";
        private const string OverlayGoogleLogo = "M17.814981,20.068008C17.652993,20.068008 17.347026,20.077011 16.892009,20.090012 16.434001,20.104004 15.887982,20.138 15.249005,20.184998 14.613996,20.236008 13.93199,20.305008 13.200973,20.388 12.478012,20.475006 11.778978,20.585999 11.114977,20.730011 10.743029,20.81601 10.262012,20.947998 9.6570321,21.126999 9.0469858,21.30101 8.4500019,21.559006 7.8519803,21.891006 7.2499911,22.223999 6.7369915,22.651001 6.3040086,23.162003 5.8660208,23.674011 5.6520316,24.290009 5.6520316,25.018005 5.6520316,25.766006 5.9059988,26.450012 6.4189984,27.062012 6.9319984,27.672012 7.6819974,28.210999 8.6559955,28.684006 9.6240121,29.151001 10.801012,29.506012 12.181015,29.74501 13.554977,29.988998 15.090009,30.109009 16.780986,30.109009 19.842017,30.109009 22.140966,29.688004 23.681003,28.850006 25.217012,28.011002 25.993011,26.942001 25.993011,25.646011 25.993011,25.126999 25.871001,24.652008 25.618011,24.218002 25.37198,23.78801 25.002961,23.37001 24.499971,22.968002 24.001985,22.567001 23.293979,22.141998 22.381992,21.693008 21.468969,21.243011 20.436011,20.733002 19.272987,20.159012 19.033973,20.100006 18.803994,20.068008 18.601968,20.068008z M14.68797,1.4170074C13.861006,1.4170074 13.038009,1.5500031 12.233994,1.8110046 11.429002,2.0740051 10.757006,2.4060059 10.241016,2.8040009 9.6910287,3.2460022 9.3279916,3.7320099 9.1320077,4.2550049 8.9440204,4.7830048 8.8439838,5.3240051 8.8439838,5.8789978 8.8439838,6.572998 9.0029794,7.3540039 9.3069955,8.2140045 9.6160165,9.076004 10.100024,9.8789978 10.757006,10.636002 11.421983,11.387009 12.241013,12.025009 13.215011,12.533005 14.197004,13.047012 15.361005,13.30101 16.722026,13.30101 17.519998,13.30101 18.298013,13.197998 19.051978,12.98201 19.798011,12.768005 20.424964,12.483002 20.911962,12.128998 21.631993,11.630005 22.074987,11.095001 22.230014,10.527008 22.389011,9.9580078 22.467013,9.4820099 22.467013,9.098999 22.467013,8.3450012 22.303989,7.526001 21.981969,6.6330109 21.661962,5.7460022 21.170018,4.9170074 20.520972,4.1490021 19.864967,3.3800049 19.051978,2.7350006 18.084024,2.2080078 17.098979,1.678009 15.975994,1.4170074 14.68797,1.4170074z M18.54197,0L31.652002,0 27.538968,1.5440063 23.540012,1.5440063 24.881013,2.3140106C25.412994,2.6269989 25.915008,3.0149994 26.394012,3.4780121 26.869964,3.9400024 27.279996,4.477005 27.615995,5.0859985 27.949002,5.697998 28.118985,6.3950043 28.118985,7.1790009 28.118985,7.9300079 27.962979,8.6009979 27.642972,9.1829987 27.331998,9.7680054 26.923003,10.294006 26.428008,10.762009 25.933013,11.231003 25.352998,11.654007 24.704011,12.025009L22.702975,13.10701C22.290012,13.395004 21.886998,13.694 21.485021,14.008011 21.087011,14.31601 20.881993,14.712006 20.881993,15.188004 20.881993,15.656998 21.118993,16.035004 21.587987,16.312012 22.059972,16.591003 22.493014,16.813004 22.876987,16.985001L25.187959,18.167007C25.822967,18.556 26.420989,18.945007 26.995999,19.34201 27.564969,19.736008 28.08096,20.161011 28.535977,20.619003 28.981959,21.07901 29.343959,21.585999 29.594997,22.137009 29.850001,22.690002 29.972011,23.324005 29.972011,24.042007 29.972011,25.044998 29.628993,26.021011 28.929958,26.964005 28.236966,27.91301 27.20596,28.763 25.837005,29.516006 24.467012,30.270004 22.772983,30.872009 20.751012,31.322006 18.718972,31.775009 16.389995,32 13.744002,32 11.413987,32 9.3920175,31.834 7.6819974,31.494003 5.9650198,31.156998 4.5320379,30.710007 3.3879961,30.150009 2.2440158,29.591003 1.3909894,28.95401 0.83099271,28.236008 0.27203323,27.520004 -1.345179E-07,26.768005 0,25.979004 -1.345179E-07,25.218002 0.34301703,24.359009 1.0410142,23.397003 1.7350441,22.436005 3.0079919,21.590012 4.8649842,20.859009 5.8480154,20.471008 6.900016,20.159012 8.0209867,19.912003 9.1390268,19.667999 10.244006,19.480011 11.343981,19.34201 12.444016,19.206009 13.486007,19.109009 14.470991,19.050003 15.452984,18.994003 16.304973,18.950012 17.010966,18.921005 16.572002,18.53801 16.161967,18.130005 15.785015,17.706009 15.415997,17.284012 15.228009,16.738007 15.228009,16.061005 15.228009,15.703003 15.290021,15.406998 15.415997,15.166 15.538006,14.925003 15.673992,14.682999 15.832989,14.44101 15.510967,14.470001 15.184003,14.490005 14.835981,14.505005 14.485029,14.519012 14.139021,14.528 13.809981,14.528 12.095994,14.528 10.587023,14.339005 9.2770273,13.956009 7.9700223,13.577011 6.8470374,13.07901 5.9310233,12.463013 5.0200135,11.846008 4.3290354,11.141998 3.8760327,10.343002 3.4139973,9.5510101 3.1849936,8.7420044 3.1849936,7.9230042 3.1849936,6.951004 3.5259966,5.9670105 4.1780344,4.9720001 4.8430115,3.9720001 5.8480154,3.0839996 7.1899935,2.2949982 9.0400278,1.2920074 10.959032,0.65901184 12.957016,0.39601135 14.954023,0.13200378 16.814006,0 18.54197,0z";


        /// <summary>
        /// Defaults to OK. Only the control box's close button sets Cancel.
        /// </summary>
        public System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.OK;
        /// <summary>
        /// The starting folder for the folder dialog, replaced by each normalized choice.
        /// </summary>
        public string SelectedPath = "C:\\Mitaren Storage\\";
        /// <summary>
        /// The explicit WinForms handle lets WinForms dialogs treat this WPF window as their owner.
        /// It comes from the window's HwndSource, which exists only once the window has been shown;
        /// before that, FromVisual returns null.
        /// </summary>
        System.IntPtr System.Windows.Forms.IWin32Window.Handle
            {
            get
                {
                System.Windows.Interop.HwndSource source =
                    (System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(this);

                return source.Handle;
                }
            }
        /// <summary>
        /// The storage panel is hidden while the dialog is open. The chosen path is then normalized
        /// and written to both SelectedPath and txtFolder. Example: "D:\Data" becomes "D:\Data\"
        /// plus the fixed storage folder name, while a path that already contains that name only
        /// gains a trailing backslash if it lacks one. After Cancel, the dialog keeps the starting
        /// path, which goes through the same normalization.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowFolderBrowserDialog()
            {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            dialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            dialog.SelectedPath = this.SelectedPath;
            this.StorageFolderPanel.Visibility = Visibility.Collapsed;

            System.Windows.Forms.DialogResult result = dialog.ShowDialog(this.GetIWin32Window());

            this.StorageFolderPanel.Visibility = Visibility.Visible;
            string sPath = dialog.SelectedPath;

            if (!sPath.EndsWith("\\"))
                sPath = sPath + "\\";

            if (!sPath.Contains("Mitaren Storage"))
                sPath = sPath + "Mitaren Storage";

            this.txtFolder.Text = this.SelectedPath = sPath;
            return result;

            }

        /// <summary>
        /// The dialog's result is not checked; the normalized path is applied either way.
        /// </summary>
        private void Change_Click(object sender, RoutedEventArgs e)
            {
            ShowFolderBrowserDialog();
            }

        /// <summary>
        /// Hides the wizard and opens the email page with account addition started and the provider
        /// preselected. The 300 ms and 200 ms delays give each page time to load before the next
        /// command is sent. Any exception is logged and the wizard stays hidden.
        /// </summary>
        private async void NavigateToEmailAccountSetup(string provider)
        {
            App.LogEvent($"StartupWizard: Navigating to email account setup for {provider}");
            Hide();

            // Initialize EmailMasterPage if needed
            try
            {
                if (App.EmailMasterPage == null)
                {
                    App.LogEvent($"StartupWizard: Initializing EmailMasterPage for {provider} setup");
                    App.InitEmailMasterPage();
                }

                // Navigate to email page with account addition active
                if (App.MainAppWindow != null)
                {
                    App.MainAppWindow.RunCommand("Email");

                    // Give the email page time to initialize
                    await System.Threading.Tasks.Task.Delay(300);

                    // Trigger account addition flow
                    if (App.EmailMasterPage != null)
                    {
                        App.EmailMasterPage.runCommand("addaccount");

                        // Give the account page time to load
                        await System.Threading.Tasks.Task.Delay(200);

                        // Pre-select the provider if possible
                        if (App.EmailMasterPage.NewAccountPage != null)
                        {
                            await App.EmailMasterPage.NewAccountPage.runCommand(provider);
                            App.LogEvent($"StartupWizard: Pre-selected {provider} provider");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, $"StartupWizard: Error navigating to email setup for {provider}");
            }
        }

        /// <summary>
        /// OK on the first page moves on to provider selection.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
            {
            SetMode(Mode.SelectAuthProviderMode);

            }

        /// <summary>
        /// Only the top strip drags the window. Example: with a control box 30 pixels tall, presses
        /// at Y of 64 or less start a drag, and a press at 65 is ignored. A triple click is
        /// ignored, and a drag needs the left button and Normal state. The drag raises
        /// LocationChanged, which moves the owner along.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
            try
                {
                if (e.GetPosition(this).Y > ControlBox.ActualHeight + 34)
                    return;
                if (e.ClickCount == 3)
                    return;

                if (e.ChangedButton == System.Windows.Input.MouseButton.Left && this.WindowState == System.Windows.WindowState.Normal)
                    this.DragMove();
                }
            catch (Exception ex)
                {
                App.LogException(ex);
                }

            }


        /// <summary>
        /// The timestamp is taken at once, while the UI changes are posted with BeginInvoke, so any
        /// thread may call this. An empty message keeps the overlay's previous text. The logo
        /// follows _oauthProvider.
        /// </summary>
        private void ShowProcessingOverlay(string message = "")
        {
            _overlayShownAt = DateTime.UtcNow;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!string.IsNullOrEmpty(message))
                {
                    ProcessingOverlayText.Text = message;
                }

                if (_oauthProvider == "outlook")
                {
                    OverlayProviderLogo.Data = System.Windows.Media.Geometry.Parse(OverlayOutlookLogo);
                }
                else
                {
                    OverlayProviderLogo.Data = System.Windows.Media.Geometry.Parse(OverlayGoogleLogo);
                }

                ProcessingOverlay.Visibility = System.Windows.Visibility.Visible;
            }));
        }

        /// <summary>
        /// An async void method, so callers go on without waiting out the minimum display time.
        /// Example: a hide requested 500 ms after the overlay appeared waits 2,500 ms more. If the
        /// continuation resumes off the UI thread, the collapse is marshalled through the
        /// dispatcher.
        /// </summary>
        private async void HideProcessingOverlay()
        {
            // Ensure overlay shows for at least 3 seconds to avoid jarring flash
            double elapsed = (DateTime.UtcNow - _overlayShownAt).TotalMilliseconds;
            if (elapsed < OVERLAY_MIN_DISPLAY_MS)
            {
                await System.Threading.Tasks.Task.Delay((int)(OVERLAY_MIN_DISPLAY_MS - elapsed));
            }

            if (this.Dispatcher.CheckAccess())
            {
                ProcessingOverlay.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProcessingOverlay.Visibility = System.Windows.Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// Cancelling the token ends the awaited OAuth helper, either through the
        /// OperationCanceledException catch in StartOAuthFlow or as a failed result. Once token
        /// generation has started the source is null, so the button only hides the overlay while
        /// the service call and its timer continue.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogEvent("StartupWizardWindow: Cancel button clicked - hiding overlay and cancelling pending OAuth");
            HideProcessingOverlay();

            // Cancel the OAuth flow - this will throw OperationCanceledException in the waiting code
            try
            {
                _oauthCancellationSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // CancellationTokenSource already disposed, ignore
            }
        }

        /// <summary>
        /// An empty handler.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
            {

            }

        /// <summary>
        /// An empty handler.
        /// </summary>
        private void btnMin_Click(object sender, RoutedEventArgs e)
            {

            }

        /// <summary>
        /// Close sets Cancel, closes this window (its Closing handler stops the activation client
        /// and cancels OAuth), clears the App reference and closes the main window. Normal toggles
        /// between Normal and Maximized. The "screens" case subscribes this same method to the main
        /// window's control box. The other listed commands do nothing.
        /// </summary>
        private void ControlBox_ButtonClick(string strCommand)
            {
            switch(strCommand)
            {
                case "btnScreens":
                    break;
                case "btnClose":
                    this.result = System.Windows.Forms.DialogResult.Cancel;
                    this.Close();
                    App.StartupWizardWindow = null;
                    App.MainAppWindow.Close();
                    break;
                case "btnNormal":
                    if (WindowState == System.Windows.WindowState.Normal)
                        WindowState = System.Windows.WindowState.Maximized;
                    else
                        WindowState = System.Windows.WindowState.Normal;
                    break;
                case "btnMin":
                    break;

                case "screens":
                    App.MainAppWindow.ControlBox.ButtonClick += new ControlBox.ButtonClickDelegate(ControlBox_ButtonClick);
                    break;



            }



            }

        /// <summary>
        /// Move this StartupWizard to the next available screen
        /// </summary>
        private void MoveToNextScreen()
        {
            try
            {
                var screens = WpfScreen.AllScreens(this).ToList();
                // With one screen or none there is nowhere to move, so the method returns.
                if (screens.Count <= 1)
                {
                    App.LogEvent("StartupWizardWindow: Only one screen available, cannot switch");
                    return; // Only one screen, can't switch
                }

                var currentScreen = WpfScreen.GetScreenFrom(this);
                // If the current screen is not found, the index stays -1 and the next index
                // becomes 0. Example: with 3 screens and the current one at index 2, (2 + 1) % 3
                // gives 0, so the window wraps to the first screen.
                int currentIndex = -1;

                // Find current screen index
                for (int i = 0; i < screens.Count; i++)
                {
                    if (screens[i].DeviceName == currentScreen.DeviceName)
                    {
                        currentIndex = i;
                        break;
                    }
                }

                // Get next screen (cycle through)
                int nextIndex = (currentIndex + 1) % screens.Count;
                var nextScreen = screens[nextIndex];

                App.LogEvent($"StartupWizardWindow: Switching from screen {currentScreen.DeviceNumber} to screen {nextScreen.DeviceNumber}");

                // Move window to next screen - keep it large and visible
                var workArea = nextScreen.WorkingArea;
                // Centres the window in the target working area. Example: with a left edge of
                // 1920, a width of 1920 and a window 1280 wide, Left becomes 1920 + 320 = 2240.
                double newLeft = workArea.Left + (workArea.Width - this.Width) / 2;
                double newTop = workArea.Top + (workArea.Height - this.Height) / 2;

                // Move MainWindow since Move() will also move us via its overlay sync
                if (_ownerWindow != null)
                {
                    // Only the owner is moved. Its LocationChanged handler from SetWindowToOverlay
                    // then moves this window to the same spot.
                    _ownerWindow.Left = newLeft;
                    _ownerWindow.Top = newTop;
                    App.LogEvent($"StartupWizardWindow: Moved MainWindow to {newLeft},{newTop} on screen {nextScreen.DeviceNumber}");
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex, "StartupWizardWindow.MoveToNextScreen");
            }
        }

        /// <summary>
        /// Opens the app data folder by passing its path to Process.Start.
        /// </summary>
        private void btnFolder_Click(object sender, RoutedEventArgs e)
            {
            System.Diagnostics.Process.Start(App.GetAppDataPath());
            }

        /// <summary>
        /// Proceeds unless the user answers No. The app exits only after the launcher has been
        /// started with "--reset-data"; when the launcher is not found or the start throws, an
        /// error is shown and the app keeps running.
        /// </summary>
        private void btnResetMitaren_Click(object sender, RoutedEventArgs e)
            {
            if (MessageWindow.ShowMessageWindow("reset all accounts and data?", "are you sure?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            try
                {
                string launcherExe = ResolveLauncherPath();
                if (launcherExe != null)
                    {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(launcherExe, "--reset-data") { UseShellExecute = false });
                    }
                else
                    {
                    MessageWindow.ShowMessageWindow("could not find RenteVel.exe", "reset failed");
                    return;
                    }
                }
            catch (Exception ex)
                {
                App.LogException(ex);
                MessageWindow.ShowMessageWindow(ex.Message, "reset failed");
                return;
                }

            Environment.Exit(0);
            }

        /// <summary>
        /// Tries two locations relative to the app's base directory and returns a full path, or
        /// null if neither file exists. Example: with base "C:\App\bin\", the first check resolves
        /// to "C:\App\RenteVel\RenteVel.exe". The second goes three levels up and into
        /// RenteVel\bin\Release.
        /// </summary>
        private string ResolveLauncherPath()
            {
            string debugExe = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "..\\RenteVel\\RenteVel.exe");
            if (System.IO.File.Exists(debugExe))
                return System.IO.Path.GetFullPath(debugExe);

            string releaseExe = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,
                "..\\..\\..\\RenteVel\\bin", "Release", "RenteVel.exe");
            if (System.IO.File.Exists(releaseExe))
                return System.IO.Path.GetFullPath(releaseExe);
            return null;
            }

        /// <summary>
        /// Opens the link in the default browser and marks the event handled, so WPF does not also
        /// navigate to it.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
            {
            BrowserRegistration.OpenInDefaultBrowser(e.Uri.AbsoluteUri);
            e.Handled = true;
            }

        /// <summary>
        /// Completes the OAuth route once the service replies. It stores the service token as the
        /// session and persisted credential, saves OAuth details for mail sync, and may prompt for
        /// a Microsoft account email. It then hides the wizard, posts logon and close, and starts a
        /// delayed background pass that updates the profile and sets up the mail account.
        /// </summary>
        private async void ServiceClient_GenerateTokenForOAuthUserCompleted(object sender, GenerateTokenForOAuthUserCompletedEventArgs e)
            {
            // Stopping the timer and unsubscribing first means the reply is handled once and the
            // timeout cannot also fire.
            StopServiceCallTimeout();

            // Unsubscribe from service events to prevent memory leaks
            App.ServiceClient.GenerateTokenForOAuthUserCompleted -= ServiceClient_GenerateTokenForOAuthUserCompleted;
            HideProcessingOverlay();

            try
                {
                // Check for errors
                if (e.Error != null)
                    {
                    App.LogException(e.Error, "OAuth Wizard: GenerateTokenForOAuthUser service call failed");
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (SelectAuthProviderPage != null)
                            SelectAuthProviderPage.SetStatus($"Error generating token: {e.Error.Message}");
                    }));
                    return;
                    }

                if (e.Cancelled)
                    {
                    App.LogEvent($"OAuth Wizard: GenerateTokenForOAuthUser was cancelled");
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (SelectAuthProviderPage != null)
                            SelectAuthProviderPage.SetStatus("Token generation cancelled");
                    }));
                    return;
                    }

                // Get the result
                var token = e.Result;

                // The same success test as the Yahoo route: a null reply, a null Result or any
                // non-Success value stops here with a status message.
                if (token == null || token.Result == null || token.Result.Results != TelmeToDBResults.Success)
                    {
                    string errorMsg = token?.Result?.Message ?? "Unknown error";
                    App.LogEvent($"OAuth Wizard: GenerateTokenForOAuthUser failed: {errorMsg}");
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (SelectAuthProviderPage != null)
                            SelectAuthProviderPage.SetStatus("Error: " + errorMsg);
                    }));
                    return;
                    }

                // Success! Extract the Mitaren token
                string mitarenToken = token.Token;
                App.LogEvent($"OAuth Wizard: TelmeTo token received successfully, NewUser={token.NewUser}");

                // Store the Mitaren token in the session cache, and also in the persistent
                // user settings file.
                App.Token = mitarenToken;
                // The email comes from the temp field set in StartOAuthFlow. The token saved under
                // "Token" below is what ContinueOAuthFlowWithResult checks on a later sign-in to
                // treat the user as returning.
                App.CurrentUserEmail = tempOAuthEmail;
                App.PasswordEntered = mitarenToken;
                App.SavePassword = true;

                // Continue with rest of flow
                App.SavedPassword = mitarenToken;
                App.Settings.SaveSetting(tempOAuthEmail, "Token", mitarenToken);
                App.LogEvent($"OAuth Wizard: Persisted Token to settings for {tempOAuthEmail}");

                // Proceed with login using the Mitaren token
                string hashedPassword = App.SavedPassword;
                // Only the length is logged, never the value.
                App.LogEvent($"OAuth Wizard: HashedPassword length={hashedPassword.Length} (will pass to Logon)");

                // Save display name from OAuth for new users
                if (!string.IsNullOrEmpty(tempOAuthDisplayName) &&
                    tempOAuthDisplayName != tempOAuthEmail &&
                    !tempOAuthDisplayName.Contains("@"))
                {
                    App.SaveUserSetting("UserName", tempOAuthDisplayName);
                    App.SaveUserSetting("Name", tempOAuthDisplayName);
                    App.LogEvent($"OAuth Wizard: Pre-saved display name to settings: {tempOAuthDisplayName}");
                }

                // Set placeholder UserID so the user list shows the account immediately.
                if (string.IsNullOrEmpty(App.Settings.GetSetting(tempOAuthEmail, "ID", "")))
                {
                    // Both ID and UserID get the "pending" placeholder only when empty, so an
                    // existing user's real IDs are kept.
                    App.Settings.SaveSetting(tempOAuthEmail, "ID", "pending");
                    App.LogEvent($"OAuth Wizard: Set placeholder UserID for " + tempOAuthEmail);
                }

                // Also set the UserID used by GetUserList()
                if (string.IsNullOrEmpty(App.Settings.GetSetting(tempOAuthEmail, "UserID", "")))
                {
                    App.Settings.SaveSetting(tempOAuthEmail, "UserID", "pending");
                    App.LogEvent($"OAuth Wizard: Set placeholder UserID (for user list) for " + tempOAuthEmail);
                }

                this.result = System.Windows.Forms.DialogResult.OK;
                App.LogEvent($"OAuth Wizard: TelmeTo token saved - App.Token and App.SavedPassword both set to mitarenToken");



                // Update the user list to refresh the canSignIn property in LogonListPage
                if (App.LogonListPage != null)
                {
                    // Refreshes the sign-in list so the new account shows as ready to sign in.
                    App.LogonListPage.UpdateUserList();
                }


                // Close the wizard window immediately - authentication successful
                // Capture all needed values before closing
                string savedEmail = tempOAuthEmail;
                // These copies are needed because the temp fields are set to null at the end of
                // this handler, before the posted logon and the background task run.
                string savedHashedPassword = hashedPassword;
                string savedDisplayName = tempOAuthDisplayName;
                string savedPictureUrl = tempOAuthPictureUrl;
                string savedToken = tempOAuthToken;
                string savedOAuthProvider = tempOAuthProvider;

                App.LogEvent($"OAuth Wizard: Preparing to save OAuth credentials - Email: {savedEmail}, Token: {(!string.IsNullOrEmpty(savedToken) ? "PRESENT" : "MISSING")}, Provider: {savedOAuthProvider}");

                // Save OAuth credentials for email sync
                if (!string.IsNullOrEmpty(savedToken) && !string.IsNullOrEmpty(savedEmail))
                {
                    // Check if Microsoft account and we need to prompt for account email
                    string microsoftAccountEmailFromUser = null;

                    // Normalize provider name for comparison (might be "microsoft" or "Microsoft")
                    bool isMicrosoft = savedOAuthProvider != null &&
                                      savedOAuthProvider.IndexOf("Microsoft", StringComparison.OrdinalIgnoreCase) >= 0;

                    // A Microsoft sign-in on any domain other than the four consumer domains opens
                    // a modal prompt for the Microsoft account email. An answer is saved for later
                    // use; a cancel or empty answer saves nothing, and the flow carries on either
                    // way.
                    if (isMicrosoft)
                    {
                        // Check if email is not Microsoft primary domain (might be custom/work domain)
                        bool isMicrosoftPrimaryDomain = savedEmail.EndsWith("@outlook.com",
                            StringComparison.OrdinalIgnoreCase) ||
                            savedEmail.EndsWith("@hotmail.com", StringComparison.OrdinalIgnoreCase) ||
                            savedEmail.EndsWith("@live.com", StringComparison.OrdinalIgnoreCase) ||
                            savedEmail.EndsWith("@msn.com", StringComparison.OrdinalIgnoreCase);

                        if (!isMicrosoftPrimaryDomain)
                        {
                            App.LogEvent($"OAuth Wizard: Detected Microsoft custom domain: {savedEmail}");
                            // Ask user for their Microsoft account email
                            var prompt = new EmailLibrary.MicrosoftAccountPromptDialog(savedEmail);
                            if (prompt.ShowDialog() == true && !string.IsNullOrEmpty(prompt.MicrosoftAccountEmail))
                            {
                                microsoftAccountEmailFromUser = prompt.MicrosoftAccountEmail;
                                App.LogEvent($"OAuth Wizard: User provided Microsoft account email: {microsoftAccountEmailFromUser}");
                                // Save it for future use
                                App.Settings.SaveSetting(savedEmail, "microsoft_account_email", microsoftAccountEmailFromUser);
                            }
                            else
                            {
                                App.LogEvent($"OAuth Wizard: User cancelled Microsoft account email prompt");
                            }
                        }
                    }

                    // The provider is saved as "Unknown" when null. The two reads that follow only
                    // log what was stored.
                    App.Settings.SaveSetting(savedEmail, "mitaren_oauth_token", savedToken);
                    App.Settings.SaveSetting(savedEmail, "mitaren_oauth_provider", savedOAuthProvider ?? "Unknown");

                    App.LogEvent($"OAuth Wizard: ✓ Successfully saved OAuth credentials for email sync - Email: {savedEmail}, Provider: {savedOAuthProvider}");

                    // Verify the token was saved
                    string verifyToken = App.Settings.GetSetting(savedEmail, "mitaren_oauth_token", "");
                    string verifyProvider = App.Settings.GetSetting(savedEmail, "mitaren_oauth_provider", "");
                    App.LogEvent($"OAuth Wizard: Verification - Token: {(!string.IsNullOrEmpty(verifyToken) ? "PRESENT" : "MISSING")}, Provider: {verifyProvider}");
                }
                else
                {
                    App.LogEvent($"OAuth Wizard: ✗ Failed to save OAuth credentials - Token or Email is empty");
                }

                App.LogEvent($"OAuth Wizard: Starting email auto-configuration");

                // This prevents the hang by letting the UI update first before calling Logon
                App.LogEvent($"OAuth Wizard: Calling Logon with BeginInvoke");
                // Logon is posted at Normal priority and Close at Background, so the dispatcher
                // runs Logon before the deferred Close.
                this.result = System.Windows.Forms.DialogResult.OK;
                this.Hide();
                App.StartupWizardWindow = null;

                // Defer Close() to a later dispatcher frame so the wizard fully tears down
                // before App.StatusPage.Logon() runs on this thread
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    try { this.Close(); } catch { }
                }));

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    App.LogEvent($"OAuth Wizard: Dispatcher calling Logon");
                    App.StatusPage.Logon(savedEmail, savedHashedPassword, true);
                    App.LogEvent($"OAuth Wizard: Logon completed");
                }));

                // Do remaining setup work in background
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    // Small delay to let UI update first
                    await System.Threading.Tasks.Task.Delay(2000);
                    // Runs on a pool thread after a 2-second delay, then returns to the UI thread
                    // for all user and page updates.
                    await this.Dispatcher.InvokeAsync(async () =>
                    {
                        // Update CurrentUser with display name and picture if available
                        if (App.CurrentUser != null)
                        {

                            // Update display name if we have one and it's different from email
                            if (!string.IsNullOrEmpty(savedDisplayName) && 
                                savedDisplayName != savedEmail && 
                                !savedDisplayName.Contains("@"))
                            {
                                // The same display-name rule as before logon: non-empty, not the
                                // email and no '@'.
                                App.CurrentUser.Name = savedDisplayName;
                                App.LogEvent($"OAuth Wizard: Updated CurrentUser.Name to: {savedDisplayName}");
                            }

                            // Update avatar picture if we have one
                            if (!string.IsNullOrEmpty(savedPictureUrl))
                            {
                                App.CurrentUser.SmallAvatar = savedPictureUrl;
                                App.LogEvent($"OAuth Wizard: Updated CurrentUser.SmallAvatar to: {savedPictureUrl}");
                            }

                            // For Microsoft OAuth users without a picture, fetch profile photo from Graph API
                            if (string.IsNullOrEmpty(savedPictureUrl) && savedOAuthProvider == "Microsoft")
                            {
                                // The Graph photo is fetched only for provider "Microsoft" with no
                                // picture URL, and only when Avatar.jpg is missing or empty. A
                                // received photo is written to disk, shown on the settings page if
                                // it exists, and recorded in the user settings. Errors are logged
                                // and do not stop the mail setup below.
                                try
                                {
                                    string profilePath = App.GetUserProfileStoragePath();
                                    if (!string.IsNullOrEmpty(profilePath))
                                    {
                                        string avatarPath = System.IO.Path.Combine(profilePath, "Avatar.jpg");
                                        if (!System.IO.File.Exists(avatarPath) || new System.IO.FileInfo(avatarPath).Length == 0)
                                        {
                                            App.LogEvent($"OAuth Wizard: Fetching Microsoft profile photo from Graph API");
                                            byte[] photoBytes = await EmailLibrary.MitarenOAuthHelper.FetchMicrosoftProfilePhotoAsync(savedEmail);
                                            if (photoBytes != null && photoBytes.Length > 0)
                                            {
                                                System.IO.File.WriteAllBytes(avatarPath, photoBytes);
                                                App.LogEvent($"OAuth Wizard: Saved Microsoft profile photo to {avatarPath} ({photoBytes.Length} bytes)");
                                                // Update UI immediately
                                                if (App.SettingsPage != null)
                                                    App.SettingsPage.SetAvatar(avatarPath);
                                                App.SaveUserSetting("Avatar", "Avatar.jpg");
                                                App.SaveUserSetting("AvatarImage", avatarPath);
                                                App.SaveUserSetting("ProfileStatus", "Changed");
                                            }
                                            else
                                            {
                                                App.LogEvent($"OAuth Wizard: No Microsoft profile photo available");
                                            }
                                        }
                                    }
                                }
                                catch (Exception photoEx)
                                {
                                    App.LogEvent($"OAuth Wizard: Error fetching Microsoft photo: {photoEx.Message}");
                                }
                            }

                            // Save updated user info
                            App.WriteCurrentUserToFile();
                        }

                        App.LogEvent($"OAuth Wizard: OAuth login flow completed");

                        // Automatically trigger email account auto-configuration after OAuth
                        App.LogEvent($"OAuth Wizard: Starting background email auto-configuration");
                        try
                        {
                            // Get the EmailMasterPage type dynamically
                            var emailMasterPageType = Type.GetType("EmailLibrary.EmailMasterPage, EmailLibrary");
                            // The email page type is looked up by assembly-qualified name and
                            // reached through reflection. A missing type or field is logged and
                            // skipped.
                            if (emailMasterPageType != null)
                            {
                                var masterPageProperty = emailMasterPageType.GetField("MasterPage", 
                                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                                
                                if (masterPageProperty != null)
                                {
                                    // Check if EmailMasterPage is already initialized
                                    var masterPage = masterPageProperty.GetValue(null);
                                    
                                    // When the email page already exists, AutoConfigureOnLogin is
                                    // called, and awaited if it returns a Task.
                                    if (masterPage != null)
                                    {
                                        // EmailMasterPage exists, call AutoConfigureOnLogin normally
                                        App.LogEvent($"OAuth Wizard: EmailMasterPage exists, calling AutoConfigureOnLogin");
                                        var autoConfigMethod = emailMasterPageType.GetMethod("AutoConfigureOnLogin", 
                                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

                                        if (autoConfigMethod != null)
                                        {
                                            var autoConfigTask = autoConfigMethod.Invoke(masterPage, null) as System.Threading.Tasks.Task;
                                            if (autoConfigTask != null)
                                            {
                                                await autoConfigTask;
                                                App.LogEvent($"OAuth Wizard: AutoConfigureOnLogin completed successfully");
                                            }
                                        }
                                        else
                                        {
                                            App.LogEvent($"OAuth Wizard: AutoConfigureOnLogin method not found");
                                        }
                                    }
                                    else
                                    {
                                        // EmailMasterPage is null, trigger Email command to initialize it
                                        App.LogEvent($"OAuth Wizard: EmailMasterPage.MasterPage is null, triggering Email command to initialize");
                                        
                                        // Setting the flag to prevent auto-opening the email notifications page
                                        var suppressProperty = emailMasterPageType.GetField("SuppressAutoOpenAfterConfig",
                                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                                        if (suppressProperty != null)
                                        {
                                            // Set before the email page is created, so it is in
                                            // effect when that page configures itself.
                                            suppressProperty.SetValue(null, true);
                                            App.LogEvent($"OAuth Wizard: Set SuppressAutoOpenAfterConfig = true");
                                        }
                                        
                                        // Trigger the Email command which will initialize EmailMasterPage
                                        // and call AutoConfigureOnLogin() when it loads
                                        if (App.MainAppWindow != null)
                                        {
                                            var runCommandMethod = App.MainAppWindow.GetType().GetMethod("RunCommand", 
                                                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                                            if (runCommandMethod != null)
                                            {
                                                // Invoked with two arguments, "Email" and null, so
                                                // it needs a public RunCommand that takes two
                                                // parameters.
                                                runCommandMethod.Invoke(App.MainAppWindow, new object[] { "Email", null });
                                                App.LogEvent($"OAuth Wizard: Email command triggered to initialize EmailMasterPage");

                                                // Wait for email account to be created (up to 30 seconds)
                                                App.LogEvent($"OAuth Wizard: Waiting for email account to be created...");
                                                // Polls once a second, up to 30 times, for the
                                                // accounts list to gain an entry, and returns on the
                                                // first non-empty check. Example: an account that
                                                // appears after about 4 seconds ends the loop on its
                                                // fourth or fifth poll.
                                                for (int i = 0; i < SERVICE_CALL_TIMEOUT_SECONDS; i++)
                                                {
                                                    await System.Threading.Tasks.Task.Delay(1000);

                                                    // Check if account has been created
                                                    var masterPage2 = masterPageProperty.GetValue(null);
                                                    if (masterPage2 != null)
                                                    {
                                                        var accountsPageProperty = emailMasterPageType.GetField("AccountsPage", 
                                                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                                                        if (accountsPageProperty != null)
                                                        {
                                                            // AccountsPage is read as a static field, so the
                                                            // instance passed to GetValue is ignored.
                                                            var accountsPage = accountsPageProperty.GetValue(masterPage2);
                                                            if (accountsPage != null)
                                                            {
                                                                var accountsProperty = accountsPage.GetType().GetProperty("Accounts", 
                                                                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                                                                if (accountsProperty != null)
                                                                {
                                                                    var accounts = accountsProperty.GetValue(accountsPage) as System.Collections.IList;
                                                                    if (accounts != null && accounts.Count > 0)
                                                                    {
                                                                        App.LogEvent($"OAuth Wizard: Email account created successfully ({accounts.Count} account(s) found)");
                                                                        return;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // Log once when the wait runs out
                                                    if (i == SERVICE_CALL_TIMEOUT_SECONDS - 1)
                                                    {
                                                        // Runs only on the last pass (i = 29), so the
                                                        // timeout is logged once.
                                                        App.LogEvent($"OAuth Wizard: Timeout waiting for email account creation");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    App.LogEvent($"OAuth Wizard: MasterPage property not found on EmailMasterPage");
                                }
                            }
                            else
                            {
                                App.LogEvent($"OAuth Wizard: EmailMasterPage type not found");
                            }
                        }
                        catch (Exception ex)
                        {
                            App.LogException(ex, "OAuth Wizard: Error triggering email auto-configuration");
                        }
                    });
                        });

                // Clean up temporary variables
                tempOAuthToken = null;
                // Cleared right after the logon and the background task are scheduled. Those use
                // the local copies captured earlier, so clearing here does not affect them.
                tempOAuthEmail = null;
                tempOAuthDisplayName = null;
                tempOAuthPictureUrl = null;
                tempOAuthProvider = null;
                }
            catch (Exception ex)
                {
                // Errors thrown while handling the reply are logged and shown on the provider
                // page. The overlay is already hidden and the timer stopped.
                App.LogException(ex, "OAuth Wizard: ServiceClient_GenerateTokenForOAuthUserCompleted");
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (SelectAuthProviderPage != null)
                        SelectAuthProviderPage.SetStatus("Error: " + ex.Message);
                }));
                }

        }



    }

}
