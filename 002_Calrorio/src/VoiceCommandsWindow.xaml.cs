using System.Linq;
using System.Windows;

namespace Calrorio
{
    /// <summary>
    /// Lists the commands the program accepts by voice (the registry's public commands, by category).
    /// </summary>
    public partial class VoiceCommandsWindow : Window
    {
        public VoiceCommandsWindow()
        {
            InitializeComponent();
            CommandList.ItemsSource = CommandRegistry.All.Where(c => !c.IsInternal).OrderBy(c => c.Category).ThenBy(c => c.Name).ToList();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
