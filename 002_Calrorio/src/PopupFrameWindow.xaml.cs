/*
 * A modal window that shows a page over the main window. Popup gives it the main window's bounds,
 * or the screen's working area when that window is maximized. It fades in while its frame grows
 * from zero height, then blurs the main window, its strip menu and each open sliding window.
 * ShowDialog blocks until the popup closes, after which those effects are cleared.
 * ShowFramePopupWindow creates a new window for each call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Calrorio;
using System.Windows.Media.Effects;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for PopupFrameWindow.xaml
    /// </summary>
    public partial class PopupFrameWindow : Window
    {
        /// <summary>
        /// The page most recently passed to NavigateToPage.
        /// </summary>
        public Page FramePage = null;
        public PopupFrameWindow()
        {
            InitializeComponent();
        }
        public void NavigateToPage(Page page)
        {
            this.FramePage = page;
            TargetFrame.Navigate(page);
        }

        public static void ShowFramePopupWindow(Page framepage)
        {
            PopupFrameWindow pfw = new PopupFrameWindow();
            pfw.Popup(framepage);
        }
        public void Popup(Page framepage)
        {
            this.WindowStartupLocation = WindowStartupLocation.Manual;

            this.Owner = App.MainAppWindow;
            MainWindow mw = App.MainAppWindow;
            if (mw.WindowState == WindowState.Maximized)
            {
                EllaFen.WpfScreen myScreen;
                myScreen = EllaFen.WpfScreen.GetScreenFrom(mw);
                this.Top = myScreen.WorkingArea.Top;
                this.Left = myScreen.WorkingArea.Left;
                this.Width = myScreen.WorkingArea.Width;
                this.Height = myScreen.WorkingArea.Height;
            }
            else
            {
                this.Top = mw.Top;
                this.Left = mw.Left;
                this.Width = mw.Width;
                this.Height = mw.Height;
            }
            double targetLeft = this.Left;
            double targetTop = this.Top;
            // Reapplies the computed position once loaded so the window ends up exactly over its
            // target area.
            this.Loaded += (s, e) =>
            {
                this.Left = targetLeft;
                this.Top = targetTop;
            };

            Duration ts = new Duration(new TimeSpan(0, 0, 0, 0, 500));
            this.Opacity = 0;
            var da = new DoubleAnimation(0, 1, ts);
            this.BeginAnimation(UIElement.OpacityProperty, da);
            // The frame grows from zero to the window height in the same 500 ms as the fade.
            var dab = new DoubleAnimation(0, this.Height, ts);
            TargetFrame.BeginAnimation(FrameworkElement.HeightProperty, dab);

            // One BlurEffect instance is shared by every blurred element and is removed from each
            // after the dialog closes.
            Effect effect = new BlurEffect();
            App.MainAppWindow.Effect = effect;
            App.MainAppWindow.StripMenu.Effect = effect;
            foreach (OpenWindow ow in App.MainAppWindow.OpenWindowCombo.Items)
            {
                ow.SlidingWindow.Effect = effect;
            }
            this.NavigateToPage(framepage);
            // Blocks here until the popup closes; the lines after it run only then.
            this.ShowDialog();
            effect = null;
            App.MainAppWindow.Effect = effect;
            App.MainAppWindow.StripMenu.Effect = effect;
            foreach (OpenWindow ow in App.MainAppWindow.OpenWindowCombo.Items)
            {
                ow.SlidingWindow.Effect = effect;
            }
        }
    }
}
