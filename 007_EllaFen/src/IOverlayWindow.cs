namespace EllaFen
{
    /// <summary>
    /// Event raised by the overlay windows and toolbars: a command name and its argument.
    /// </summary>
    public delegate void OverlayEventHandler(string strEvent, object param = null);

    /// <summary>
    /// Windows laid over the browser window; OverlayWindowHelper tells them of user activity.
    /// </summary>
    public interface IOverlayWindow
    {
        event OverlayEventHandler OverlayEvent;
        void SetWindowToOverlay(System.Windows.Window WindowToOverlay);
        void HandleAction(string strAction, object param = null);
    }
}
