namespace EllaFen.TabbedBrowser
{
    /// <summary>
    /// The window told by TabbedBrowserControl when its tabs change.
    /// </summary>
    public interface ITabHost
    {
        void OnActiveTabChanged(BrowserTab tab);
        void OnTabCreated(BrowserTab tab);
        void OnTabClosing(BrowserTab tab);
        void OnTabPinChanged(BrowserTab tab);
        void OnAllTabsClosed();
    }
}
