/*
 * Hosts a page in a frame inside a window sized and placed over another window, and fades out a
 * loading overlay once the first navigation completes. Title-bar commands from ControlBox go
 * through RunCommand, which forwards each command to OverlayEvent subscribers before it handles
 * roll-up and close itself. The caller fills the side navigation panel through SetFolders,
 * SetOpenEmails and SetOpenVeams, and each selection there is raised back through OverlayEvent
 * with the selected item for the subscriber to handle. The lighthouse button and an
 * EmailMasterPage's LighthouseClicked event both open the ControlBox window switcher and spin the
 * lighthouse icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using EllaFen;
using Cursors = System.Windows.Input.Cursors;

namespace EmailLibrary
{
    /// <summary>
    /// Interaction logic for EmailWindow.xaml
    /// </summary>
    public partial class EmailWindow : Window
    {
        /// <summary>
        /// Window being overlaid; MatchMainWindowBounds copies its state, size and position, and
        /// does nothing while this is null.
        /// </summary>
        private Window _mainWindow;
        OverlayWindowHelper Helper;
        /// <summary>
        /// The navigation tree panel and its toggle button panel are always kept in opposite
        /// visibility states, following this flag.
        /// </summary>
        private bool _isNavTreeVisible = false; 

        /// <summary>
        /// Frame_Navigated is attached before Navigate is called, so the first navigation's event
        /// is caught and ends the loading overlay.
        /// </summary>
        public EmailWindow( Window WindowToOverlay, Page page )
        {
            InitializeComponent();
            ControlBox.RegisterWindow(this, "EmailWindow", "Email", false);

            _mainWindow = WindowToOverlay;
            SetWindowToOverlay( WindowToOverlay ); // Note: overlay will set the top/left
            frame.Navigated += Frame_Navigated;
            this.Show();
            frame.Navigate( page );

            // Only an EmailMasterPage gets the lighthouse handler; any other page type is
            // navigated to with no such hookup.
            if (page is EmailMasterPage emailMaster)
            {
                emailMaster.LighthouseClicked += (s, ev) =>
                {
                    // Trigger animation from email window
                    ControlBox.ShowWindowSwitcherAt(btnLighthouse, -9);
                    // Spins from 0 to 360 degrees over 0.6 s; starting a new animation on the
                    // angle replaces one already running, so the spin restarts at 0.
                    var spin = new System.Windows.Media.Animation.DoubleAnimation(0, 360, TimeSpan.FromSeconds(0.6));
                    spin.EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut };
                    LighthouseRotation.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, spin);
                };
            }
        }

        private void Frame_Navigated( object sender, System.Windows.Navigation.NavigationEventArgs e )
        {
            // Unsubscribes itself, so only the first navigation fades the overlay and later
            // navigations leave it alone.
            frame.Navigated -= Frame_Navigated;
            var fade = new DoubleAnimation( 1, 0, TimeSpan.FromSeconds( 0.4 ) );
            fade.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            // The overlay is collapsed after fading out, so it no longer covers the page or takes
            // mouse input.
            fade.Completed += (s, a) =>
            {
                LoadingOverlay.Visibility = Visibility.Collapsed;
            };
            LoadingOverlay.BeginAnimation( OpacityProperty, fade );
        }
        void SetWindowToOverlay( Window windowToOverlay )
        {
            // Set window position and size to match the main window FIRST
            MatchMainWindowBounds();
            
            // Set Helper AFTER bounds are set
            Helper = new OverlayWindowHelper(this, windowToOverlay);
        }

        /// <summary>
        /// Copies the overlaid window's state first, then its width, height and position.
        /// </summary>
        public void MatchMainWindowBounds()
        {
            if (_mainWindow is null)
                return;

            WindowState = _mainWindow.WindowState;
            Width  = _mainWindow.Width;
            Height = _mainWindow.Height;
            Top    = _mainWindow.Top;
            Left   = _mainWindow.Left;
        }

        private void Window_Closed( object sender, EventArgs e )
        {
            // Undoes the RegisterWindow call made in the constructor.
            ControlBox.UnregisterWindow( this );
        }

        private void window_MouseMove( object sender, MouseEventArgs e )
        {
            // Any application-wide override cursor is cleared as soon as the mouse moves over this
            // window, which restores the normal cursors.
            if( Mouse.OverrideCursor is not null )
                Mouse.OverrideCursor = null;
        }

        private void window_MouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
        }

        private void fadeCompleted( object sender, EventArgs e )
        {
        }

        private void ControlBox_Loaded( object sender, RoutedEventArgs e )
        {
        }

        private void Lighthouse_Click( object sender, RoutedEventArgs e )
        {
            ControlBox.ShowWindowSwitcherAt( btnLighthouse, -9 );

            var spin = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(0.6));
            spin.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };
            LighthouseRotation.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, spin);
        }

        private void Lighthouse_MouseEnter( object sender, MouseEventArgs e )
        {
            // Tells ControlBox that the pointer is over the lighthouse button, which sits outside
            // it; the leave handler clears the flag again.
            ControlBox.SetExternalButtonHover( true );
        }

        private void Lighthouse_MouseLeave( object sender, MouseEventArgs e )
        {
            ControlBox.SetExternalButtonHover( false );
        }

        void ControlBox_ButtonClick( string strCommand )
        {
            RunCommand( strCommand );
        }

        public event OverlayEventHandler OverlayEvent;

        public void RunCommand( string command, object param = null )
        {
            // Subscribers get the command in its original casing, before it is lower-cased for
            // matching. Commands other than btnrollup and btnclose are only forwarded.
            OverlayEvent?.Invoke( command );
            command = command.ToLower();
            switch (command) 
            {
                case "btnrollup":
                    // After the dock animation the window is hidden. Its opacity animation is then
                    // removed and opacity reset to 1, so the window is fully visible when shown
                    // again.
                    ControlBox.PlayDockAnimation( this, ( s, e ) =>
                    {
                        Hide();
                        this.BeginAnimation( OpacityProperty, null );
                        this.Opacity = 1;
                    } );
                    break;
                case "btnclose":
                    Close();
                    break;
            }
        }
        void ControlBox_DeviceClick( WpfScreen screen )
        {
            // State is set to Normal first, so the window takes the working-area bounds below
            // instead of staying maximized.
            WindowState = WindowState.Normal;
            Left    = screen.WorkingArea.Left;
            Top     = screen.WorkingArea.Top;
            Width   = screen.WorkingArea.Width;
            Height  = screen.WorkingArea.Height;
            this.Activate();
        }
        public static void SendWinZ()
        {
            // Both keys are pressed and then both released, which sends Win+Z as one chord.
            KeyboardSend.KeyDown( System.Windows.Forms.Keys.LWin );
            KeyboardSend.KeyDown( System.Windows.Forms.Keys.Z );
            KeyboardSend.KeyUp( System.Windows.Forms.Keys.LWin );
            KeyboardSend.KeyUp( System.Windows.Forms.Keys.Z );
        }
        private void Grid_MouseDown( object sender, MouseButtonEventArgs e )
        {
            if( e.ChangedButton == MouseButton.Left )
            {
                try
                {
                    // Only left presses within 34 pixels of the window top start a drag. A press
                    // at Y = 20 drags the window, and one at Y = 50 is ignored.
                    if( e.GetPosition( this ).Y > 34 )
                        return;

                    // DragMove throws if the left button is no longer down; the empty catch
                    // swallows that and any other exception.
                    this.DragMove();
                }
                catch { }
            }
        }

        private void ToggleNavTree_Click(object sender, RoutedEventArgs e)
        {
            _isNavTreeVisible = !_isNavTreeVisible;
            NavTreePanel.Visibility = _isNavTreeVisible ? Visibility.Visible : Visibility.Collapsed;
            NavToggleButtonPanel.Visibility = _isNavTreeVisible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void CloseNavTree_Click(object sender, RoutedEventArgs e)
        {
            // Hides the tree whatever the flag held before, unlike the toggle.
            _isNavTreeVisible = false;
            NavTreePanel.Visibility = Visibility.Collapsed;
            NavToggleButtonPanel.Visibility = Visibility.Visible;
        }

        private void FoldersListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, nothing is raised.
            if (FoldersListBox.SelectedItem == null)
                return;

            // Handle folder selection - raise OverlayEvent for parent to handle
            var folderVM = FoldersListBox.SelectedItem as EmailFolderViewModel;
            if (folderVM != null)
            {
                // Items that are not an EmailFolderViewModel are skipped, and no event is raised
                // for them.
                OverlayEvent?.Invoke("selectfolder", folderVM);
            }
        }

        private void OpenEmailsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OpenEmailsListBox.SelectedItem == null)
                return;

            // Handle open email selection - raise OverlayEvent for parent to handle
            OverlayEvent?.Invoke("selectemail", OpenEmailsListBox.SelectedItem);
        }

        private void OpenVeamsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OpenVeamsListBox.SelectedItem == null)
                return;

            // Handle open veam selection - raise OverlayEvent for parent to handle
            OverlayEvent?.Invoke("selectveam", OpenVeamsListBox.SelectedItem);
        }

        public void SetFolders(System.Collections.IEnumerable folders)
        {
            // The folder list is never hidden; only the emails and veams lists toggle their
            // visibility.
            FoldersListBox.ItemsSource = folders;
        }

        public void SetOpenEmails(System.Collections.IEnumerable emails)
        {
            OpenEmailsListBox.ItemsSource = emails;
            
            // Show/hide header based on whether there are items
            bool hasItems = emails != null && System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<object>(emails));
            OpenEmailsHeader.Visibility = hasItems ? Visibility.Visible : Visibility.Collapsed;
            OpenEmailsListBox.Visibility = hasItems ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetOpenVeams(System.Collections.IEnumerable veams)
        {
            OpenVeamsListBox.ItemsSource = veams;
            
            // Show/hide header based on whether there are items
            bool hasItems = veams != null && System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<object>(veams));
            OpenVeamsHeader.Visibility = hasItems ? Visibility.Visible : Visibility.Collapsed;
            OpenVeamsListBox.Visibility = hasItems ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
