/*
 * A user control whose only behavior is loading its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for PrismControl.xaml
    /// </summary>
    public partial class PrismControl : UserControl
    {
        public PrismControl()
        {
            InitializeComponent();
        }
    }
}
