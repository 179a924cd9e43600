/*
 * Hosts the user control whose layout comes from its paired XAML; both constructors only build
 * that layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
	/// <summary>
	/// Interaction logic for PlaylistViewer.xaml
	/// </summary>
	public partial class PlaylistViewer : UserControl
	{
		public PlaylistViewer()
		{
			InitializeComponent();
		}

		public PlaylistViewer(Window slidingframewindow, object packagelistitem)
		{
			InitializeComponent();
		}

		public void Resize()
		{
		}

	}
}
