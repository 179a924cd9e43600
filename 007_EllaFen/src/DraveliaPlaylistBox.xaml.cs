/*
 * Wraps a playlist list box and adds show/hide commands, pass-through count and index properties,
 * and previous/next stepping that wraps at both ends. HandleCommand shows PlayListBorder on
 * "activity" and collapses it on "inactivity". Selection changes that reach
 * PlayListBox_SelectionChanged are re-raised through this control's own SelectionChanged event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using static System.Net.Mime.MediaTypeNames;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for DraveliaPlaylistBox.xaml
    /// </summary>
    public partial class DraveliaPlaylistBox : UserControl
    {

        /////////////////////////////////////////////////////////////////
        // CONSTRUCTOR
        public DraveliaPlaylistBox()
        {
            InitializeComponent();


        } // constructor


        /////////////////////////////////////////////////////////////////
        // HANDLE COMMAND
        public bool HandleCommand(string strCommand, object param = null)
        {
            // Any other command string falls through and changes nothing.
            switch (strCommand)
            {
                case "activity":
                    this.PlayListBorder.Visibility = System.Windows.Visibility.Visible;
                    break;

                case "inactivity":
                    this.PlayListBorder.Visibility = System.Windows.Visibility.Collapsed;
                    break;

            } // end switch

            // Returns false for every command, even the two it acts on, so callers can't use the
            // result to tell whether a command was recognised.
            return false;

        } //



        /////////////////////////////////////////////////////////////////
        // ITEM COUNT
        public int ItemCount
        {

            get => this.PlayListBox.Items.Count;

        } // 

        /////////////////////////////////////////////////////////////////
        // SELECTED INDEX
        public int SelectedIndex
        {

            get
            {
                return this.PlayListBox.SelectedIndex;
            }
            set
            {
                this.PlayListBox.SelectedIndex = value;
            }

        } // 


        /////////////////////////////////////////////////////////////////
        // DECREMENT PLAYLIST
        void DecrementPlaylist(object sender, RoutedEventArgs e)
        {


            // Index 0 or no selection (-1) wraps to the last item, so with 3 items, 0 becomes 2.
            // On an empty list this sets -1 and leaves nothing selected.
            if (this.PlayListBox.SelectedIndex <= 0)
            {
                this.PlayListBox.SelectedIndex = this.PlayListBox.Items.Count - 1;
            }
            else
            {
                this.PlayListBox.SelectedIndex--;
            }

        } // decrement playlist




        /////////////////////////////////////////////////////////////////
        // INCREMENT PLAYLIST
        public delegate void SelectionChangedEvent(object sender, SelectionChangedEventArgs e);
        /// <summary>
        /// Null until someone subscribes, and fed only by PlayListBox_SelectionChanged.
        /// </summary>
        public event SelectionChangedEvent SelectionChanged;

        void IncrementPlaylist(object sender, RoutedEventArgs e)
        {


            // Moves on while a next item exists. With 3 items, index 2 fails 3 > 3 and wraps to 0,
            // and no selection (-1) passes 3 > 0 and moves to 0.
            if (this.PlayListBox.Items.Count > (this.PlayListBox.SelectedIndex + 1))
            {
                this.PlayListBox.SelectedIndex++;
            }
            else
            {
                this.PlayListBox.SelectedIndex = 0;
            }



        } // increment playlist

        /////////////////////////////////////////////////////////////////
        // PLAYLIST SELECTION CHANGED
        void PlayListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // If there are no subscribers, nothing is raised. The original sender is passed on, so
            // handlers see the inner list box rather than this control.
            SelectionChanged?.Invoke(sender, e);


        } // playlist box selection chaged


    }//end usercontrol
}
