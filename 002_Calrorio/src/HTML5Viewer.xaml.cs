/*
 * Hosts a browser control in a WPF page that shows a themed "loading..." placeholder from
 * construction until Navigate loads a real address. Navigate can append the current user's escaped
 * ID and saved password to the URL before loading it.
 */
using TelmeTo;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for HTML5Viewer.xaml
    /// </summary>
    public partial class HTML5Viewer : Page
    {
        public HTML5Viewer()
        {
            InitializeComponent();
            // Both navigation events are subscribed here, before any navigation starts.
            Browser.Navigating += Browser_Navigating;
            Browser.Navigated += Browser_Navigated;

            // Navigate to some webpage.
            HtmlThemeInfo htmlThemeInfo = HtmlThemeInfo.Current;
            // The current theme's body style is placed inline ahead of the centring rule.
            Browser.NavigateToString("<html><body style='"+htmlThemeInfo.GetBodyStyle()+"text-align:center;'><br><br><br><br><br><h1>loading...</h1></body></html>");
            Browser.Visibility = Visibility.Visible;
        }
        public void Navigate(string strURL, bool bAddCredentials = false)
        {
            // The escaped user ID is appended directly, so strURL must already end with the query
            // parameter that expects it, e.g. "...?u=".
            if (bAddCredentials)
				strURL = strURL + System.Uri.EscapeDataString(App.CurrentUserID) + "&hp=" + System.Uri.EscapeDataString(App.SavedPassword);
            this.Browser.Navigate(strURL);
        }
        private void Browser_Navigated(object sender, NavigationEventArgs e)
        {
            string url = e != null ? e.ToString() : "";

        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
        }

    }

}
