/*
 * Code-behind for a user control that only loads its XAML. The handlers for the email text box and
 * for the add, cancel and keyboard buttons have empty bodies, so those events change nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for NewContactTab.xaml
    /// </summary>
    public partial class NewContactTab : UserControl
    {
        public NewContactTab()
        {
            InitializeComponent();
        }

        private void txtEmail_TextChanged( object sender, TextChangedEventArgs e )
        {

        }

        private void btnAddEmail_Click( object sender, RoutedEventArgs e )
        {

        }

        private void btnCancelAddEmail_Click( object sender, RoutedEventArgs e )
        {

        }

        private void btnKeyboard_Click( object sender, RoutedEventArgs e )
        {

        }
    }

}
