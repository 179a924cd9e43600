/*
 * Code-behind for a package list user control. Its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
#region Using directives

using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

#endregion

namespace TelmeTo.Controls
{
    /// <summary>
    /// Interaction logic for SSPackageList.xaml
    /// </summary>

    public partial class SSPackageList : UserControl
    {
        public SSPackageList()
        {
            this.InitializeComponent();
        }
    }
}
