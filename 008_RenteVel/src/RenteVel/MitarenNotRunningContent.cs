/*
 * Supplies what a 340 by 120 notification shows: a title, a prompt and two buttons. ButtonBounds
 * places the buttons from the content rectangle, so Paint, HitTest and the hover state all agree
 * on where they are. The host passes mouse moves to UpdateHover, which stores the action under the
 * pointer so that the next Paint highlights it. Clicks go through HitTest to HandleAction, where
 * Restart runs the supplied callback.
 */
using System;
using System.Drawing;

namespace RenteVel
{
    /// <summary>
    /// The pane shown when the program is not running: restart it, or dismiss the pop-up.
    /// </summary>
    class MitarenNotRunningContent : INotificationContent
    {
        public const string RestartAction = "restart";
        public const string DismissAction = "dismiss";

        private readonly Action _restart;
        private string _hover;

        public MitarenNotRunningContent(Action restart)
        {
            _restart = restart;
        }

        public Size GetFormSize()
        {
            return new Size(340, 120);
        }

        private static Rectangle ButtonBounds(string action, Rectangle bounds)
        {
            // Buttons are 96 by 30, sit 12 pixels from the right and bottom edges and have an 8
            // pixel gap between them. Example for bounds (0,0,340,120): Dismiss has right edge 328
            // and x 232, Restart has right edge 224 and x 128, and both have y 78.
            int right = action == DismissAction ? bounds.Right - 12 : bounds.Right - 12 - 96 - 8;
            return new Rectangle(right - 96, bounds.Bottom - 12 - 30, 96, 30);
        }

        public void Paint(Graphics g, Rectangle contentBounds)
        {
            g.Clear(Color.FromArgb(40, 40, 48));
            using (Font title = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold))
            using (Font text = new Font(FontFamily.GenericSansSerif, 9f))
            using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.DrawString("Mitaren is not running", title, Brushes.White, contentBounds.Left + 12, contentBounds.Top + 12);
                g.DrawString("Restart it now?", text, Brushes.Gainsboro, contentBounds.Left + 12, contentBounds.Top + 40);
                foreach (string action in new[] { RestartAction, DismissAction })
                {
                    Rectangle r = ButtonBounds(action, contentBounds);
                    using (Brush back = new SolidBrush(action == _hover ? Color.FromArgb(90, 110, 160) : Color.FromArgb(64, 64, 76)))
                        g.FillRectangle(back, r);
                    g.DrawString(action == RestartAction ? "Restart" : "Dismiss", text, Brushes.White, r, center);
                }
            }
        }

        public string HitTest(Point location, Rectangle contentBounds)
        {
            foreach (string action in new[] { RestartAction, DismissAction })
                if (ButtonBounds(action, contentBounds).Contains(location))
                    return action;
            return null;
        }

        public void UpdateHover(Point location, Rectangle contentBounds)
        {
            // A point outside both buttons, such as the (-1,-1) sent when the mouse leaves, stores
            // null, so neither button is highlighted.
            _hover = HitTest(location, contentBounds);
        }

        public bool HandleAction(string action)
        {
            if (action == RestartAction)
            {
                _restart();
                return true;
            }
            // Both known actions report themselves as handled, which lets the host close; any
            // other string, null included, returns false.
            return action == DismissAction;
        }
    }
}
