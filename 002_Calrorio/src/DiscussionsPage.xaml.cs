/*
 * A WPF page whose discussion button calls App.Beep and whose CurrentTopic property reads and
 * writes the txtTopic text box directly, keeping no copy of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for DiscussionsPage.xaml
    /// </summary>
    public partial class DiscussionsPage : Page
    {
        public DiscussionsPage()
        {
            this.InitializeComponent();
        }

        private void DiscussionButton_Click(object sender, RoutedEventArgs e)
        {
            App.Beep();
        }

        public string CurrentTopic
        {
            get { return this.txtTopic.Text; }
            set { this.txtTopic.Text = value; }
        }

    }
}
