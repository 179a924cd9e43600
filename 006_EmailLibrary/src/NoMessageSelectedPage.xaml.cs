/*
 * Placeholder page for when no message is selected; its close button asks the owning home page to
 * run the "full" command, but only if the page was built with a parent.
 */
using System.Windows;
using System.Windows.Controls;

namespace EmailLibrary
{
    /// <summary>
    /// Interaction logic for NoMessageSelectedPage.xaml
    /// </summary>
    public partial class NoMessageSelectedPage : Page
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, which makes the close button do
        /// nothing.
        /// </summary>
        private EmailAccountHomePage parentPage;

        public NoMessageSelectedPage()
        {
            InitializeComponent();
        }

        public NoMessageSelectedPage(EmailAccountHomePage parent)
        {
            InitializeComponent();
            parentPage = parent;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (parentPage != null)
            {
                parentPage.RunCommand("full");
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
