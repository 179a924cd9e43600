/*
 * Adapts a WPF visual to the Windows Forms IWin32Window interface by wrapping the native window
 * handle of the HwndSource that hosts it, so Windows Forms dialogs can take a WPF window as their
 * owner.
 */
using System.Windows.Forms;

namespace Calrorio
{
    public static class MyWpfExtensions
    {
        public static IWin32Window GetIWin32Window(this System.Windows.Media.Visual visual)
        {
            // The visual must already be shown in a window-backed HwndSource; otherwise source is
            // null and reading Handle throws.
            var source = System.Windows.PresentationSource.FromVisual(visual) as System.Windows.Interop.HwndSource;
            return new OldWindow(source.Handle);
        }

        private class OldWindow : System.Windows.Forms.IWin32Window
        {
            private readonly System.IntPtr _handle;
            public OldWindow(System.IntPtr handle)
            {
                _handle = handle;
            }

            #region IWin32Window Members
            System.IntPtr System.Windows.Forms.IWin32Window.Handle
            {
                get { return _handle; }
            }
            #endregion
        }

    }
}
