using System.Drawing;

namespace RenteVel
{
    /// <summary>
    /// Interface for pluggable content pane inside NotificationForm.
    /// </summary>
    internal interface INotificationContent
    {
        Size GetFormSize();
        void Paint(Graphics g, Rectangle contentBounds);
        /// <summary>
        /// Returns an action string that HandleAction receives; callers decide how a no-hit result
        /// is represented.
        /// </summary>
        string HitTest(Point location, Rectangle contentBounds);
        void UpdateHover(Point location, Rectangle contentBounds);
        /// <summary>
        /// The returned bool reports whether the action was handled.
        /// </summary>
        bool HandleAction(string action);
    }
}
