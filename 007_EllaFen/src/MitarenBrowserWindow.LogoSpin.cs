/*
 * Restarts the logo spin animation after a pause. When the spin completes, the handler waits one
 * second and then starts the startSpin animation again on the angle of spinLogo's render
 * transform. Because the wait is awaited, the UI thread is not blocked. The delegate type declared
 * here carries a page's data and the name of the action requested for it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Dynamic;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows.Interop;
using HtmlAgilityPack;
using System.Web;
using Microsoft.Web.WebView2.Core;
using System.Windows.Forms;
using System.Web.UI;
using System.Net.Http;
using Microsoft.Web.WebView2.Wpf;
using GridView = System.Windows.Controls.GridView;
using Page = System.Windows.Controls.Page;
using Timer = System.Windows.Threading.DispatcherTimer;
using UserControl = System.Windows.Controls.UserControl;
using MailKit.Search;
using System.Xml.Serialization;
using System.Runtime.Remoting.Contexts;
using static EllaFen.MitarenBrowserWindow;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using EllaFen;

namespace EllaFen
{
    public partial class MitarenBrowserWindow : Window, ITabManagerHost, TabbedBrowser.ITabHost
    {
		/// <summary>
		/// Signature for handlers that receive a selected page's data along with the requested
		/// action string.
		/// </summary>
		public delegate void ResultSelectedHandler(WebPageData pageData, string strActionRequested);	

		private async void restartSpin_completed(object sender, EventArgs e)
		{
			// An awaited one-second pause before the loop repeats, so the window stays responsive
			// during the gap.
			await Task.Delay(1000);
			spinLogo.RenderTransform.BeginAnimation(RotateTransform.AngleProperty, startSpin);
		}	
	}
}
