/*
 * Hosts XAML-defined content; the constructor only loads that markup.
 */
using System.Windows.Controls;

namespace Calrorio
{
	public partial class VEAMLighthouseIcon : UserControl
	{
		public VEAMLighthouseIcon()
		{
			this.InitializeComponent();
		}
	}
}
