using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EllaFen
{
    /// <summary>
    /// The Windows Forms WebBrowser with the browser events it does not raise itself: navigation
    /// errors, the popup requests (NewWindow2/NewWindow3) and NavigateComplete2.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
        public delegate void NavigateErrorHandler(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel);
        public delegate void NewWindow2Handler(ref object ppDisp, ref bool Cancel);
        public delegate void NewWindow3Handler(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl);
        public delegate void NavigateComplete2Handler(object pDisp, ref object URL);

        public event NavigateErrorHandler NavigateError;
        public event NewWindow2Handler NewWindow2;
        public event NewWindow3Handler NewWindow3;
        public event NavigateComplete2Handler NavigateComplete2;

        AxHost.ConnectionPointCookie cookie;

        protected override void CreateSink()
        {
            base.CreateSink();
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new EventSink(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            cookie?.Disconnect();
            cookie = null;
            base.DetachSink();
        }

        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface DWebBrowserEvents2
        {
            [DispId(251)] void NewWindow2([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool Cancel);
            [DispId(252)] void NavigateComplete2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL);
            [DispId(271)] void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object Frame, [In] ref object StatusCode, [In, Out] ref bool Cancel);
            [DispId(273)] void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool Cancel, uint dwFlags, [MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [MarshalAs(UnmanagedType.BStr)] string bstrUrl);
        }

        [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
        public class EventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            readonly ExtendedWebBrowser browser;
            public EventSink(ExtendedWebBrowser browser) { this.browser = browser; }

            public void NewWindow2(ref object ppDisp, ref bool Cancel) { browser.NewWindow2?.Invoke(ref ppDisp, ref Cancel); }
            public void NavigateComplete2(object pDisp, ref object URL) { browser.NavigateComplete2?.Invoke(pDisp, ref URL); }
            public void NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel) { browser.NavigateError?.Invoke(pDisp, ref URL, ref Frame, ref StatusCode, ref Cancel); }
            public void NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl) { browser.NewWindow3?.Invoke(ref ppDisp, ref Cancel, dwFlags, bstrUrlContext, bstrUrl); }
        }
    }
}
