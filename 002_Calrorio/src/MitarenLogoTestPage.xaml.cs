/*
 * Page that only loads its XAML layout and has no code behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for MitarenLogoTestPage.xaml
    /// </summary>
    public partial class MitarenLogoTestPage : Page
    {
        public MitarenLogoTestPage()
        {
            InitializeComponent();
        }
    }
}
