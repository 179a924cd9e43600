/*
 * User control that only loads its XAML content and adds no code behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for TwitterBirdIcon.xaml
    /// </summary>
    public partial class TwitterBirdIcon : UserControl
    {
        public TwitterBirdIcon()
        {
            InitializeComponent();
        }
    }
}
