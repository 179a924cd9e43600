/*
 * Uses the constructor's object as DataContext, set before the XAML loads so bindings see it.
 */
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    public partial class YoutubeVideoInfoPanel : UserControl
    {
        public YoutubeVideoInfoPanel(object Data)
        {
            DataContext = Data;
            InitializeComponent();
        }
    }
}
