/*
 * Code-behind for a package list item template user control. The constructor loads its XAML
 * layout. The click and selection handlers share their names with those in SSManifestTree, but
 * their bodies here are empty, so they take no action in this control.
 */
#region Using directives

using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

#endregion

namespace TelmeTo.Controls
{
    /// <summary>
    /// Interaction logic for SSPackageListItemTemplate.xaml
    /// </summary>

    public partial class SSPackageListItemTemplate : UserControl
    {
        public SSPackageListItemTemplate()
        {
            this.InitializeComponent();
        }

        private void btnCancel_Click( object sender, System.Windows.RoutedEventArgs e )
        {
            
        }

        private void btnFolder_Click( object sender, System.Windows.RoutedEventArgs e )
        {
            
        }

        private void btnRetry_Click( object sender, System.Windows.RoutedEventArgs e )
        {
            
        }

        private void Button_Click( object sender, System.Windows.RoutedEventArgs e )
        {
            
        }

        private void ErrorOptionsComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {

        }

        private void btnPackageLog_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }
    }
}
