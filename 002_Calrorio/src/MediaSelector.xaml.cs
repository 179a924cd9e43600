/*
 * A user control that relays clicks from the buttons wired to Button_Click as a ButtonClick event
 * carrying the clicked button's Tag as a command string, leaving the host to decide what each
 * command does.
 */
namespace Calrorio
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Net.Http;
    using System.Security.Policy;
    using System.Net.NetworkInformation;
    using System.Windows.Markup;

/// <summary>
/// Interaction logic for MediaSelector.xaml
/// </summary>

    public partial class MediaSelector : System.Windows.Controls.UserControl
    {
        public MediaSelector()
        {
            InitializeComponent();
        }

        public delegate void ButtonClickDelegate(string strCommand);

        public event ButtonClickDelegate ButtonClick;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button ctrl = sender as Button;

            // No event is raised when nothing subscribes; otherwise the command is the button's
            // Tag, converted with ToString.
            if (ButtonClick != null)
            {
                ButtonClick(ctrl.Tag.ToString());
            }
        }
    }
}
