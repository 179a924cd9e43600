using System.Windows.Controls;

namespace Calrorio.Tutorials
{
    /// <summary>How sending a veam works (text only).</summary>
    public partial class SendVeamSetupPage : Page
    {
        public SendVeamSetupPage()
        {
            InitializeComponent();
        }
    }
}
