/*
 * A user control that exposes one bindable bool, HasBeam, to its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for LightHouse.xaml
    /// </summary>
    public partial class LightHouse : UserControl
    {
        /// <summary>
        /// It is registered without metadata, so HasBeam defaults to false and changes trigger no
        /// callback.
        /// </summary>
        public static readonly DependencyProperty HasBeamProperty =
                DependencyProperty.Register("HasBeam", typeof(bool), typeof(LightHouse));

        public LightHouse()
        {
            InitializeComponent();
        }

        public bool HasBeam
        {
            get { return (bool)GetValue(HasBeamProperty); }
            set { SetValue(HasBeamProperty, value); }
        }
    }
}
