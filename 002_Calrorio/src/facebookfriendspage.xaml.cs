/*
 * Code-behind for a page that only initializes its XAML-defined components.
 */
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for FacebookFriendsPage.xaml
    /// </summary>
    public partial class FacebookFriendsPage : Page
    {
 

        public FacebookFriendsPage()
        {
            InitializeComponent();

        }

    }
}
