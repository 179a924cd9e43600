using Microsoft.Web.WebView2.Wpf;
using System;
using System.ComponentModel;

namespace EllaFen
{
    public static class WebView2Extensions
    {
        /// <summary>
        /// True only when the control exists, still answers property reads, has a created
        /// CoreWebView2 and is not running in the designer.
        /// </summary>
        public static bool IsUsable(this WebView2 webView)
        {
            if (webView == null)
                return false;

            // Any exception while probing means the control cannot be used, so every failure maps
            // to false instead of propagating.
            try
            {
                // This will throw if the object is being finalized or disposed
                var test = webView.Visibility; // or any safe property
                // CoreWebView2 stays null until initialization has finished, so a control that is
                // still loading counts as unusable.
                if (webView.CoreWebView2 == null)
                    return false;

                // Impossible to create a browser window in VS designer mode
                if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return false;
                return true;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
                return false;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
