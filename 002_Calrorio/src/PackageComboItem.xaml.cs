/*
 * A combo entry that shows the title bar text of the SlidingFrameWindow it wraps. Its drop-down
 * button calls SlideDown(false) on that window.
 */
using EmailLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Calrorio
{
    public partial class PackageComboItem : UserControl
    {
        public SlidingFrameWindow SlidingWindow;

        public PackageComboItem(SlidingFrameWindow window)
        {
            // The window is stored before Update runs, because Update reads its title. Later title
            // changes appear only after Update is called again.
            SlidingWindow = window;
            InitializeComponent();
            Update();
        }

        public void Update()
        {
            txtSubject.Text = SlidingWindow.TitleBarText;
        }

        private void btnDropDown_Click(object sender, RoutedEventArgs e)
        {
            SlidingWindow.SlideDown(false);
        }
    }
}
