using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// The menu that the sliding windows belong to (MainWindow.MainMenu); each SlidingButton of it
    /// opens a SlidingFrameWindow.
    /// </summary>
    public class MainMenu : UserControl
    {
    }

    /// <summary>A button of the main menu that opens a sliding window (SlidingFrameWindow(SlidingButton)).</summary>
    public class SlidingButton : Button
    {
        public MainMenu Menu { get; set; }
    }
}
