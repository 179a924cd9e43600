/*
 * Hosts a page in a modal window laid over the main application window, with the main window as
 * owner. The window is sized to the main window's bounds, or to its screen's working area when the
 * main window is maximized. Both constructors call ShowDialog, so constructing one blocks until
 * the window closes. The EditVideoPage overload also hands the page a reference to this window,
 * for example so that it can call CloseWindow, which ignores any exception from Close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Windows.Interop;
using EllaFen;

namespace Calrorio
{
	/// <summary>
	/// Interaction logic for FadingFrameWindow.xaml
	/// </summary>
	public partial class FadingFrameWindow : Window
	{
        public void CloseWindow()
        {
            try
            {
                Close();
            }
            catch
            {

            }
        }

        public FadingFrameWindow(EditVideoPage page)
		{
			this.InitializeComponent();
            page.FrameWindow = this;
            TargetFrame.Navigate(page);
            // Manual placement is needed for the Left and Top values set below to take effect.
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Owner = App.MainAppWindow;
            this.PositionOverMainWindow();
            // Blocks until the dialog closes, so the constructor returns only after that.
            this.ShowDialog();
        }
		public FadingFrameWindow(Page page)
		{
			this.InitializeComponent();
            this.TargetFrame.Navigate(page);
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Owner = App.MainAppWindow;
            this.PositionOverMainWindow();
            this.ShowDialog();
        }   

        private void PositionOverMainWindow()
        {
            MainWindow main = App.MainAppWindow;

            if (main.WindowState == WindowState.Maximized)
            {
                var screen = WpfScreen.GetScreenFrom(main);

                this.Left = screen.WorkingArea.Left;
                this.Top = screen.WorkingArea.Top;
                this.Width = screen.WorkingArea.Width;
                this.Height = screen.WorkingArea.Height;
            }
            else
            {
                this.Left = main.Left;
                this.Top = main.Top;
                this.Width = main.Width;
                this.Height = main.Height;
            }
            // The computed position is captured and applied again once the window has loaded, so
            // the window still opens over the main window even if loading moves it.
            double targetLeft = this.Left;
            double targetTop = this.Top;
            this.Loaded += (s, e) =>
            {
                this.Left = targetLeft;
                this.Top = targetTop;
            };
        }
    }
}
