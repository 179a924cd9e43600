/*
 * A user control whose code-behind only loads the content and behaviour defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for FolderOptionsPopupButton.xaml
    /// </summary>
    public partial class FolderOptionsPopupButton : UserControl
    {
        public FolderOptionsPopupButton()
        {
            InitializeComponent();
        }
    }
}
