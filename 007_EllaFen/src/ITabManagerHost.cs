using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// What TabManager asks of the window that shows its tabs (MitarenBrowserWindow).
    /// </summary>
    public interface ITabManagerHost
    {
        Frame BrowserFrame { get; }
        void RefreshTabsList();
        void SetToolbarUrl(string url);
        void ShowToolbarWebViewButtons();
        void ShowLoadingOverlay(string title, string url);
        void HideLoadingOverlay();
        void ShrinkPanels();
        void ShowHomePage();
        void ShowSearchOverlay();
        void UpdateTabSetUI();
        void SyncUrlBar();
        void ShowBackgroundBorder(bool show);
        void UpdateCompactTabButtonVisibility();
        void ShowTab(WebPageData pageData);
    }
}
