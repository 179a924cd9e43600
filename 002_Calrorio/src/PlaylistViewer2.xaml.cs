/*
 * A WPF user control that, when built from a package list item, puts the item's owner and package
 * IDs into a query string and opens that address in a browser page. It then hands the page to the
 * sliding frame window for navigation. The second constructor, taking a file string, only loads
 * the XAML.
 */
using System.Dynamic;
using System.IO;
using System.Security.Policy;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Mitaren;
using static System.Net.WebRequestMethods;
using EllaFen;
using Calrorio;
using File = System.IO.File;



namespace Calrorio
{
	/// <summary>
	/// Interaction logic for PlaylistViewer2.xaml
	/// </summary>
	public partial class PlaylistViewer2 : System.Windows.Controls.UserControl
	{		
		


		/// <summary>
		/// Set only by the package constructor and left null when the file constructor is used.
		/// </summary>
		EllaFen.MitarenBrowserPage BrowserPage;

		public PlaylistViewer2(SlidingFrameWindow slidingframewindow, TelmeTo.SSPackageListItem packagelistitem)
		{

			string strPackageID = packagelistitem.PackageID;
			string strOwnerID = packagelistitem.OwnerID;

			string DeployLink = "https://player.example/view";

// For IDs A and B this yields the base address plus ?ownerid=A&packageid=B.
string strUrl = DeployLink + "?ownerid=" + strOwnerID + "&packageid=" + strPackageID;

			InitializeComponent();

			BrowserPage = new EllaFen.MitarenBrowserPage(strUrl, false);
			BrowserPage.BrowserEvent += BrowserPage_BrowserEvent;
			BrowserPage.BrowserAction += BrowserPage_BrowserAction;

			// The page is shown by the sliding frame window, not placed inside this control's own
			// content.
			slidingframewindow.NavigatePage(BrowserPage);

		}



		private void BrowserPage_BrowserAction(MitarenBrowserPage page, string strAction, object param)
		{
		}

		private void BrowserPage_BrowserEvent1(string strEvent, object param)
		{
		}

		private void BrowserPage_BrowserEvent(string strEvent, object param)
		{
		}


		public PlaylistViewer2(SlidingFrameWindow slidingframewindow, string file)
		{
			

			InitializeComponent();

		}

		public void CleanUp()
		{
		}

		public void PlaylistViewer1_KeyDown(object sender, KeyEventArgs e)
		{
			Key key = e.Key;
            
		}

		private void ControlBox_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void ControlBox_DeviceClick(EllaFen.WpfScreen screen)
		{
		}

		private void ControlBox_ButtonClick(string strCommand)
		{
			
		}
	}
}
