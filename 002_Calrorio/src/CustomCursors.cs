/*
 * Builds a 48-pixel arrow cursor on first access of LargeArrow and reuses it afterwards. A
 * seven-point polygon is scaled and drawn with GDI+ into a color bitmap and a matching mask
 * bitmap, which CreateIconIndirect combines into a native cursor that is then wrapped for WPF. The
 * GDI bitmap handles are deleted once the cursor exists, while SafeIconHandle owns and later
 * destroys the cursor handle. When CreateIconIndirect returns no handle, the stock arrow is used
 * instead.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Microsoft.Win32.SafeHandles;

namespace Calrorio
{
    /// <summary>
    /// Provides custom mouse cursors that are larger than the default Windows cursors.
    /// Cursors are created programmatically from GDI+ drawings.
    /// </summary>
    public static class CustomCursors
    {
        /// <summary>
        /// Field order and types follow the native ICONINFO layout; with fIcon false,
        /// CreateIconIndirect makes a cursor and uses the hotspot fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ICONINFO
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        [DllImport("user32.dll", EntryPoint = "CreateIconIndirect")]
        private static extern IntPtr CreateIconIndirect(ref ICONINFO iconInfo);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObject(IntPtr hObject);

        private static Cursor _largeArrow;

        /// <summary>
        /// A larger standard arrow cursor (48x48).
        /// </summary>
        public static Cursor LargeArrow
        {
            get
            {
                // The result is cached whatever it is, including the Cursors.Arrow fallback, so a
                // failed creation is not attempted again.
                if (_largeArrow == null)
                {
                    _largeArrow = CreateArrowCursor(48);
                }
                return _largeArrow;
            }
        }

        private class SafeIconHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
            private static extern bool DestroyIcon(IntPtr hIcon);

            /// <summary>
            /// Passing true marks the handle as owned, so ReleaseHandle destroys the cursor when
            /// this wrapper is disposed or finalized.
            /// </summary>
            public SafeIconHandle(IntPtr handle) : base(true)
            {
                SetHandle(handle);
            }

            protected override bool ReleaseHandle()
            {
                return DestroyIcon(handle);
            }
        }

        private static Cursor CreateArrowCursor(int size)
        {
            // Points are laid out on a 32-unit grid; for size 48 the scale is 1.5, so the tip
            // (1,1) becomes (1.5,1.5) and point (11,27) becomes (16.5,40.5).
            float scale = size / 32f;
            
            PointF[] arrowPoints = new PointF[]
            {
                new PointF(1 * scale, 1 * scale),
                new PointF(1 * scale, 23 * scale),
                new PointF(7 * scale, 18 * scale),
                new PointF(11 * scale, 27 * scale),
                new PointF(15 * scale, 25 * scale),
                new PointF(11 * scale, 16 * scale),
                new PointF(18 * scale, 16 * scale)
            };

            IntPtr colorHandle = IntPtr.Zero;
            IntPtr maskHandle = IntPtr.Zero;

            try
            {
                using (Bitmap colorBitmap = new Bitmap(size, size))
                using (Bitmap maskBitmap = new Bitmap(size, size))
                {

                using (Graphics g = Graphics.FromImage(colorBitmap))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    using (var brush = new SolidBrush(Color.White))
                    using (var pen = new Pen(Color.Black, 1.5f * scale))
                    {
                        g.FillPolygon(brush, arrowPoints);
                        g.DrawPolygon(pen, arrowPoints);
                    }
                }

                using (Graphics g = Graphics.FromImage(maskBitmap))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // In the mask, white pixels keep what is on screen and black pixels show the
                    // color bitmap, so the filled and outlined arrow is black and everything else
                    // is white.
                    g.Clear(Color.White);
                    using (var brush = new SolidBrush(Color.Black))
                    using (var pen = new Pen(Color.Black, 1.5f * scale))
                    {
                        g.FillPolygon(brush, arrowPoints);
                        g.DrawPolygon(pen, arrowPoints);
                    }
                }

                // The background color is applied to pixels that are not opaque, so outside the
                // arrow the color bitmap is zero and the screen shows through where the mask is
                // white.
                colorHandle = colorBitmap.GetHbitmap(Color.FromArgb(0, 0, 0, 0));
                maskHandle = maskBitmap.GetHbitmap();

                ICONINFO iconInfo = new ICONINFO
                {
                    fIcon = false,
                    xHotspot = (int)(1 * scale),
                    yHotspot = (int)(1 * scale),
                    hbmMask = maskHandle,
                    hbmColor = colorHandle
                };

                // CreateIconIndirect copies the bitmaps, so the finally block can delete them even
                // after a cursor has been created.
                IntPtr cursorHandle = CreateIconIndirect(ref iconInfo);
                if (cursorHandle != IntPtr.Zero)
                {
                    return System.Windows.Interop.CursorInteropHelper.Create(new SafeIconHandle(cursorHandle));
                }
                }
            }
            finally
            {
                // Runs on both success and failure; a handle is still zero if an exception was
                // thrown before GetHbitmap assigned it.
                if (maskHandle != IntPtr.Zero) DeleteObject(maskHandle);
                if (colorHandle != IntPtr.Zero) DeleteObject(colorHandle);
            }

            // Reached only when CreateIconIndirect returns a zero handle, because exceptions leave
            // the method before this line.
            return Cursors.Arrow;
        }
    }
}
