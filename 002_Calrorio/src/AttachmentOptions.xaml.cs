/*
 * Presents attachment tiles and turns a tile click into a command named by the tile's Tag. The
 * target depends on the window that hosts the control. In the startup wizard the Tag is raised
 * through TileSelected. In the YouTube preview overlay it runs on the overlay's own package page.
 * Anywhere else it runs on the package page that the main window returns for the owning window.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Calrorio
{
	public partial class AttachmentOptions : UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		public delegate void TileSelectedHandler(string strButtonTag);
		public event TileSelectedHandler TileSelected;

		/// <summary>
		/// Registered as dependency properties so the panel size can be bound or styled; the
		/// defaults are the values in the metadata.
		/// </summary>
		public static readonly DependencyProperty PanelHeightProperty =
			DependencyProperty.Register("PanelHeight", typeof(double), typeof(AttachmentOptions), new UIPropertyMetadata(450.001));

		public static readonly DependencyProperty PanelWidthProperty =
			DependencyProperty.Register("PanelWidth", typeof(double), typeof(AttachmentOptions), new UIPropertyMetadata(800.001));

		public double PanelHeight
		{
			get { return (double)GetValue(PanelHeightProperty); }
			set { SetValue(PanelHeightProperty, value); }
		}

		public double PanelWidth
		{
			get { return (double)GetValue(PanelWidthProperty); }
			set { SetValue(PanelWidthProperty, value); }
		}

		public AttachmentOptions()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The Tag string is passed on unchanged, both as the event argument and as the command
		/// name.
		/// </summary>
		private void Tile_Selected(object sender, RoutedEventArgs e)
		{
			string strButtonTag = (sender as Button).Tag.ToString();
			Window ownerWindow = Window.GetWindow(this);
			// During the startup wizard, route through TileSelected so MainWindow handles it directly
			if (ownerWindow is StartupWizardWindow)
			{
				App.LogEvent("Tile selected during startup wizard: command=" + strButtonTag);
				TileSelected(strButtonTag);
				return;
			}
			// From the YouTube preview overlay, use its embedded page directly
			EllaFen.YoutubePreviewOverlayWindow overlay = ownerWindow as EllaFen.YoutubePreviewOverlayWindow;
			// The overlay check must come before the main-window lookup so the overlay's embedded
			// page is used rather than one resolved from the window.
			ComposePackagePage page;
			if (overlay != null)
				page = overlay.PackagePage as ComposePackagePage;
			else
				page = App.MainAppWindow.OpenExistingPackageFromWindow(ownerWindow);

			page.RunCommand(strButtonTag);
		}
	}
}
