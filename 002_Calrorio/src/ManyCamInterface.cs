/*
 * Finds another application's top-level window by a fixed window class and caption through Win32
 * calls. IsManyCamRunning reports whether that window exists. BringToFront switches to the window,
 * raises it without moving or resizing it, then starts the executable of the process that owns it.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System;
using System.Windows;

namespace Calrorio
{
    public class ManyCamInterface
    {
        private const int WM_ACTIVATEAPP = 0x001C;
        private const int WM_SHOWWINDOW = 0x00000018;
        private const Int16 SWP_NOMOVE = 0X2;
        private const Int16 SWP_NOSIZE = 1;
        private const Int16 SWP_NOZORDER = 0X4;
        private const Int32 SWP_SHOWWINDOW = 0x0040;

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        [DllImport("User32.dll")]
        public static extern int SetForegroundWindow(int hWnd);


        [DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        [DllImport("user32")]
        public static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);


        /// <summary>
        /// Both strings must match for FindWindow to return a handle; a change in either makes the
        /// window look absent.
        /// </summary>
        static string ClassName = "Qt5QWindowIcon";
        static string CaptionName = "ManyCam";


        public bool IsManyCamInstalled
        {
            get
            {
                return (true);
            }
        }

        public bool IsManyCamRunning
        {
            get
            {

                // A zero handle from FindWindow means no window with that class and caption was
                // found.
                if (FindWindow(ClassName, CaptionName) == IntPtr.Zero)
                {
                    return (false);
                }
                else
                {
                    return (true);

                }
            }
        }




        public bool BringManyCamToTop()
        {
            BringToFront(ClassName, CaptionName);
            return (false);
        }


        private bool BringToFront(String className, String CaptionName)
        {
            try
            {
                var manycam = FindWindow(className, CaptionName);
                if (manycam == IntPtr.Zero)
                {
                    return (false); //manycam not running
                }




                SwitchToThisWindow(manycam, true);
                // An insert-after handle of 0 is HWND_TOP, so the window is raised to the top. The
                // zero coordinates are ignored because of SWP_NOMOVE and SWP_NOSIZE.
                SetWindowPos(manycam, 0, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);

                uint processId = 0;
                // The owning process is looked up so its first module's path can be passed to
                // Process.Start.
                GetWindowThreadProcessId(manycam, out processId);
                Process.Start(Process.GetProcessById((int)processId).Modules[0].FileName);

                return (true);
            }
            catch (Exception ex)
            {
                // Any failure, such as the process exiting between calls, is shown in a message
                // box and reported as false.
                MessageBox.Show(ex.Message);
                return (false);
            }
        }
    }
}
