using System.Windows.Controls;

namespace Calrorio.Tutorials
{
    /// <summary>What a channel is and where to create one (text only).</summary>
    public partial class CreateChannelSetupPage : Page
    {
        public CreateChannelSetupPage()
        {
            InitializeComponent();
        }
    }
}
