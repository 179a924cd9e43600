/*
 * Page that loads its XAML layout in the constructor and wires click handlers for its btnNewXek,
 * btnEdit and btnDelete buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;

namespace Calrorio
{
	/// <summary>
	/// Interaction logic for TestPage.xaml
	/// </summary>
	public partial class TestPage : Page
	{
		public TestPage()
		{
			InitializeComponent();
		}
		private void btnNewXek_Click(object sender, RoutedEventArgs e)
		{

		}

		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{

		}

		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{

		}
	}
}
