/*
 * Shows a borderless, topmost window that stays out of the taskbar, sized by its content and
 * placed 12 pixels in from the bottom-right corner of the primary screen's working area. Painting,
 * hover and hit-testing are all handed to the INotificationContent, with the client rectangle as
 * bounds. Every mouse move repaints the window so the hover highlight follows the pointer. A click
 * closes the form only when the content reports the action it hit as handled.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenteVel
{
    /// <summary>
    /// Borderless pop-up in the corner of the screen that hosts an INotificationContent:
    /// the content sizes, paints and hit-tests the pane; a handled action closes the form.
    /// </summary>
    class NotificationForm : Form
    {
        private readonly INotificationContent _content;

        public NotificationForm(INotificationContent content)
        {
            _content = content;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            DoubleBuffered = true;
            StartPosition = FormStartPosition.Manual;
            ClientSize = content.GetFormSize();
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // With no border, Width and Height equal the client size set above, so the window's
            // outer edge lands exactly 12 pixels from the working area's edges.
            Location = new Point(area.Right - Width - 12, area.Bottom - Height - 12);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            _content.Paint(e.Graphics, ClientRectangle);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            _content.UpdateHover(e.Location, ClientRectangle);
            Cursor = _content.HitTest(e.Location, ClientRectangle) != null ? Cursors.Hand : Cursors.Default;
            Invalidate();
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            // (-1,-1) lies outside the client area, so the content's hit test finds no button and
            // the hover highlight is cleared.
            _content.UpdateHover(new Point(-1, -1), ClientRectangle);
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            string action = _content.HitTest(e.Location, ClientRectangle);
            if (action != null && _content.HandleAction(action))
                Close();
        }
    }
}
