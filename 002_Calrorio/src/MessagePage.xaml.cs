/*
 * Shows a message page with an OK button and reports the click to subscribers, passing both the
 * button and the page so a listener can tell which page to close or navigate from.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for MessagePage.xaml
    /// </summary>
    public partial class MessagePage : Page
    {
        public delegate void ButtonClickedEventHandler(Button b, MessagePage p);
        public event ButtonClickedEventHandler ButtonClicked;

        public MessagePage(string strMessage)
        {
            InitializeComponent();
            txtMessage.Text = strMessage;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClickedEvent(btnOK, this);
        }

        void FireButtonClickedEvent(Button button, MessagePage page)
        {
            // With no subscribers the click is ignored.
            ButtonClicked?.Invoke(button, page);
        }
    }
}
