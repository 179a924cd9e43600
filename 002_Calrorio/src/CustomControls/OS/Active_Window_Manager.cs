using System.Linq;
using static CustomControls.OS.WindowStyles;
using static Calrorio.WindowType;

namespace CustomControls.OS
{
    /// <summary>
    /// Declared as long because WS_POPUP (0x80000000) does not fit in a positive int. A 32-bit
    /// native style argument needs an unchecked cast, which turns WS_POPUP negative. Values are
    /// meant to be combined with bitwise OR. Some members share a value: WS_MINIMIZEBOX equals
    /// WS_GROUP and WS_MAXIMIZEBOX equals WS_TABSTOP, matching the Win32 constants. Because of
    /// this, ToString or a switch on the enum cannot tell those pairs apart. Test such bits in the
    /// context of the window kind.
    /// </summary>
    [Author("Doe, Jane")]
    public enum WindowStyles : long
    {
        /// <summary>
        /// The window is an overlapped window. An overlapped window has a title bar and a border. Same as the WS_TILED style.
        /// </summary>
        WS_OVERLAPPED = 0x00000000L,

        /// <summary>
        /// The windows is a pop-up window.
        /// This style cannot be used with the WS_CHILD style.
        /// </summary>
        WS_POPUP = 0x80000000L,

        /// <summary>
        /// The window is a child window. Specifying this style is similar to setting the parent as the hWndParent parameter of method CreateWindow.
        /// A window with this style cannot have a menu bar. This style cannot be used with the WS_POPUP style.
        /// </summary>
        WS_CHILD = 0x40000000L,

        /// <summary>
        /// The window is initially minimized. Same as the WS_ICONIC style.
        /// </summary>
        WS_MINIMIZE = 0x20000000L,

        /// <summary>
        /// The window is initially visible.
        /// </summary>
        WS_VISIBLE = 0x10000000L,

        /// <summary>
        /// The window is initially disabled.
        /// </summary>
        WS_DISABLED = 0x8000000L,

        /// <summary>
        /// Clips child windows relative to each other; that is, when a particular child window receives a WM_PAINT message,
        /// the WS_CLIPSIBLINGS style clips all other overlapping child windows out of the region of the child window to be updated.
        /// If WS_CLIPSIBLINGS is not specified and child windows overlap, it is possible, when drawing within the client area of a child window,
        /// to draw within the client area of a neighboring child window.
        /// </summary>
        WS_CLIPSIBLINGS = 0x04000000L,

        /// <summary>
        /// Excludes the area occupied by child windows when drawing occurs within the parent window.
        /// This style is used when creating the parent window.
        /// </summary>
        WS_CLIPCHILDREN = 0x02000000L,

        /// <summary>
        /// The window is initially maximized.
        /// </summary>
        WS_MAXIMIZE = 0x01000000L,

        /// <summary>
        /// The window has a title bar (includes the WS_BORDER style).
        /// </summary>
        WS_CAPTION = 0x00C00000L,

        /// <summary>
        /// The window has a thin-line border.
        /// </summary>
        WS_BORDER = 0x00800000L,

        /// <summary>
        /// The window has a border of a style typically used with dialog boxes. A window with this style cannot have a title bar.
        /// </summary>
        WS_DLGFRAME = 0x00400000L,

        /// <summary>
        /// The window has a vertical scroll bar.
        /// </summary>
        WS_VSCROLL = 0x00200000L,

        /// <summary>
        /// The window has a horizontal scroll bar.
        /// </summary>
        WS_HSCROLL = 0x00100000L,

        /// <summary>
        /// The window has a window menu on its title bar. The WS_CAPTION style must also be specified.
        /// </summary>
        WS_SYSMENU = 0x00080000L,

        /// <summary>
        /// The window has a sizing border.
        /// </summary>
        WS_THICKFRAME = 0x00040000L,

        /// <summary>
        /// The window is the first control of a group of controls.
        /// The group consists of this first control and all controls defined after it, up to the next control with the WS_GROUP style.
        /// The first control in each group usually has the WS_TABSTOP style so that the user can move from group to group.
        /// The user can subsequently change the keyboard focus from one control in the group to the next control in the group by using the direction keys.
        /// You can turn this style on and off to change dialog box navigation. To change this style after a window has been created, use method SetWindowLong.
        /// </summary>
        WS_GROUP = 0x00020000L,

        /// <summary>
        /// The window is a control that can receive the keyboard focus when the user presses the TAB key.
        /// Pressing the TAB key changes the keyboard focus to the next control with the WS_TABSTOP style. You can turn this style on and off to change dialog box navigation. To change this style after a window has been created, use method SetWindowLong. For user-created windows and modeless dialogs to work with tab stops, alter the message loop to call method IsDialogMessage.
        /// </summary>
        WS_TABSTOP = 0x00010000L,

        /// <summary>
        /// The window has a minimize button.
        /// This style cannot be combined with the WS_EX_CONTEXTHELP style.
        /// </summary>
        WS_MINIMIZEBOX = 0x00020000L,

        /// <summary>
        /// The window has a maximize button. This style cannot be combined with the WS_EX_CONTEXTHELP style. The WS_SYSMENU style must also be specified.
        /// </summary>
        WS_MAXIMIZEBOX = 0x00010000L,

        // Common Window Styles

        /// <summary>
        /// The window is an overlapped window. An overlapped window has a title bar and a border. Same as the WS_OVERLAPPED style.
        /// </summary>
        WS_TILED = WS_OVERLAPPED,

        /// <summary>
        /// The window is initially minimized. Same as the WS_MINIMIZE style.
        /// </summary>
        WS_ICONIC = WS_MINIMIZE,

        /// <summary>
        /// The window has a sizing border. Same as the WS_THICKFRAME style.
        /// </summary>
        WS_SIZEBOX = WS_THICKFRAME,

        /// <summary>
        /// The window is an overlapped window.
        /// Same as the WS_TILEDWINDOW style.
        /// </summary>
        WS_OVERLAPPEDWINDOW = (WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX),

        /// <summary>
        /// The window is an overlapped window.
        /// Same as the WS_OVERLAPPEDWINDOW style.
        /// </summary>
        WS_TILEDWINDOW = (WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX),

        /// <summary>
        /// The windows is a pop-up window.
        /// This style must be used with the WS_CAPTION and WS_POPUPWINDOW styles to make the System menu visible.
        /// </summary>
        WS_POPUPWINDOW = (WS_POPUP | WS_BORDER | WS_SYSMENU),

        /// <summary>
        /// The window is a child window.
        /// Same as the WS_CHILD style.
        /// </summary>
        WS_CHILDWINDOW = (WS_CHILD)
    }

    /// <summary>
    /// These are the special hWndInsertAfter handles of SetWindowPos. Convert them to IntPtr when
    /// passing them, so that -1 and -2 keep their sign.
    /// </summary>
    [Author("Doe, Jane")]
    public enum ZOrderPos : int
    {
        /// <summary>
        /// Places the window at the top of its current band, topmost or not, without changing its
        /// topmost status.
        /// </summary>
        HWND_TOP = 0,
        /// <summary>
        /// Places the window at the bottom. A topmost window moved here loses its topmost status.
        /// </summary>
        HWND_BOTTOM = 1,
        /// <summary>
        /// Puts the window above all non-topmost windows and keeps it there, even when it is
        /// deactivated.
        /// </summary>
        HWND_TOPMOST = -1,
        /// <summary>
        /// Moves the window just above the non-topmost windows and clears its topmost status. It
        /// has no effect on a window that is not topmost.
        /// </summary>
        HWND_NOTOPMOST = -2
    }
}
