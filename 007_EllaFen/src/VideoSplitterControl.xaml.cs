using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for VideoSplitterControl.xaml
    /// </summary>
    public partial class VideoSplitterControl : UserControl
    {
    }
}
