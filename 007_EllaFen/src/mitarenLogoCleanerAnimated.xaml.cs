/*
 * Only loads its markup layout through InitializeComponent and adds no behaviour in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Media;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for mitarenLogoCleanerAnimated.xaml
    /// </summary>
    public partial class mitarenLogoCleanerAnimated : UserControl
    {
        public mitarenLogoCleanerAnimated()
        {
            InitializeComponent();
        }


    }


}
