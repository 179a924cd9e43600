namespace EllaFen
{
    /// <summary>
    /// Raised by a docked-out browser window when its page should go back into the main window.
    /// </summary>
    public delegate void DockBackRequestedHandler(DockedBrowserWindow dockedWindow, WebPageData pageData, MitarenBrowserPage browserPage);

    /// <summary>
    /// Where ShowSidePanel docks its panel: at the side of the page, or across it.
    /// </summary>
    public enum BrowserPanelDock
    {
        Side,
        Left
    }
}
