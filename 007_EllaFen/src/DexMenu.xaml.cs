/*
 * Code-behind for a user control that only builds its XAML-declared elements, plus a small class
 * that pairs a directory with a display name.
 */
using Microsoft.Web.WebView2.Core;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static System.Net.WebRequestMethods;


namespace EllaFen
{
    /// <summary>
    /// Interaction logic for DexMenu.xaml
    /// </summary>
    public partial class DexMenu : UserControl
    {
        public DexMenu()
        {
            // Creates the named elements declared in the XAML; nothing else here configures them.
            InitializeComponent();
        }
        private void OptionsMenu_LostFocus(object sender, RoutedEventArgs e) { }
    }

    public class SubdirEntry
    {
        public DirectoryInfo DirInfo { get; set; }
        public string Name { get; set; }
    }

}
