// Stand-in for Microsoft.Identity.Client.Desktop (not served by any registry): WithWindowsEmbeddedBrowserSupport only.
// The real one swaps MSAL's embedded sign-in window for WebView2; here MSAL keeps its own embedded browser on net48.
namespace Microsoft.Identity.Client.Desktop
{
    public static class DesktopExtensions
    {
        public static PublicClientApplicationBuilder WithWindowsEmbeddedBrowserSupport(this PublicClientApplicationBuilder builder)
        {
            return builder;
        }
    }
}
