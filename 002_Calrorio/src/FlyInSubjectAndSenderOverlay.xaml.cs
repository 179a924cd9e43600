/*
 * A user control that exposes OverlayBackgroundColor as a dependency property, so XAML can bind or
 * style its background colour. Unlike the player overlay, it raises no separate PropertyChanged
 * event; changes are reported only through the dependency property system.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for FlyInSubjectAndSenderOverlay.xaml
    /// </summary>
    public partial class FlyInSubjectAndSenderOverlay : UserControl
    {
        public static readonly DependencyProperty OverlayBackgroundColorProperty =
            DependencyProperty.Register("OverlayBackgroundColor", typeof(Color), typeof(FlyInSubjectAndSenderOverlay),
            new FrameworkPropertyMetadata(null));

        public Color OverlayBackgroundColor
        {
            get { return (Color)GetValue(OverlayBackgroundColorProperty); }
            set
            {
                // Sets the value every time, with no equality check.
                SetValue(OverlayBackgroundColorProperty, value);
            }
        }

        public FlyInSubjectAndSenderOverlay()
        {
            InitializeComponent();
        }
    }
}
