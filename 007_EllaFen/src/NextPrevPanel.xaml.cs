/*
 * Code-behind for a previous/next overlay control that shows a header, raises Click when its grid
 * is pressed and shows or hides itself in response to string commands. The header text and the
 * Prev and Next grids live in ExpandedPanel and are found by Uid. Each command is passed to
 * ExpandedPanel before this control reacts to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for NextPrevPanel.xaml
    /// </summary>
    public partial class NextPrevPanel : UserControl
    {
        public delegate void ClickHandler( object sender, RoutedEventArgs e );
        public event ClickHandler Click;

        public NextPrevPanel()
        {
            this.DataContextChanged += NextPrevPanel_DataContextChanged;
            InitializeComponent();
        }

        private void NextPrevPanel_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
        }

        private void Avatar_ImageFailed( object sender, ExceptionRoutedEventArgs e )
        {
        }

        public string Header
        {
            get
            {
                return ( ExpandedPanel.GetElementByUid( "txtHeader" ) as TextBlock ).Text;
            }
            set
            {
                // A value of next, in any case, shows only the Next grid; every other value shows
                // only Prev. The text is then stored as given, and a null value throws at ToLower.
                Grid showprev = ExpandedPanel.GetElementByUid( "Prev" ) as Grid;
                Grid shownext = ExpandedPanel.GetElementByUid( "Next" ) as Grid;
                if( value.ToLower()=="next" )
                {
                    showprev.Visibility = Visibility.Collapsed;
                    shownext.Visibility = Visibility.Visible;
                }
                else
                {
                    showprev.Visibility = Visibility.Visible;
                    shownext.Visibility = Visibility.Collapsed;
                }
                ( ExpandedPanel.GetElementByUid( "txtHeader" ) as TextBlock ).Text = value;
            }
        }

        public bool HandleCommand( string strCommand, object param=null )
        {
            // ExpandedPanel always gets null instead of param, and it sees every command,
            // including ones this switch ignores.
            ExpandedPanel.HandleCommand( strCommand, null );
            switch( strCommand )
            {
                // The activity, ended, paused and deactivateinactivity cases all restore the
                // default cursor and show the panel; deactivateinactivity also clears
                // ExpandedPanel's InactivityAnimation.
                case "activity":
                    this.Cursor = null;
                    this.Visibility = Visibility.Visible;
                    break;
                case "inactivity":
                    // Hides the cursor on inactivity. The cases that show the panel restore it.
                    this.Cursor = Cursors.None;
                    this.Visibility = Visibility.Collapsed;
                    break;
                case "ended":
                    this.Cursor = null;
                    this.Visibility = Visibility.Visible;
                    break;
                case "paused":
                    this.Cursor = null;
                    this.Visibility = Visibility.Visible;
                    break;
                case "deactivateinactivity":
                    ExpandedPanel.InactivityAnimation = null;
                    this.Cursor = null;
                    this.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
            return true;
        }

        private void Grid_MouseDown( object sender, MouseButtonEventArgs e )
        {
            // Passes the mouse event on unchanged, so Click subscribers receive
            // MouseButtonEventArgs typed as RoutedEventArgs.
            if ( Click != null)
                Click( sender, e );
        }
    }
}
