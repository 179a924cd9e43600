using System.Runtime.InteropServices;

namespace EllaFen
{
    /// <summary>
    /// The WinForms BrowserPage's object for scripting: page script calls
    /// window.external.MethodToCallFromScript(event, param), which reaches the page.
    /// </summary>
    [ComVisible(true)]
    public class JavascriptManager
    {
        private readonly BrowserPage _page;

        public JavascriptManager(BrowserPage page)
        {
            _page = page;
        }

        public void MethodToCallFromScript(string strEvent, string strParam)
        {
            _page.MethodToCallFromScript(strEvent, strParam);
        }
    }
}
