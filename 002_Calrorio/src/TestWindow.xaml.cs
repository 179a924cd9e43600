using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
	/// <summary>
	/// Interaction logic for TestWindow.xaml
	/// </summary>
	public partial class TestWindow : Window
	{
		public TestWindow()
		{
			this.InitializeComponent();
		}
	}
}
