/*
 * Hosts an insights page inside the browser overlay, keeping the overlay page it is given so that,
 * once loaded, it can ask that overlay to hide its loading indicator.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Xml.Serialization;


using System.Speech;
using System.Speech.Synthesis;
using System.Speech.Recognition;

using System.IO.Pipes;

using System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace EllaFen
{
    public partial class BrowserAIInsightsPage : Page
    {
        private MitarenBrowserOverlayPage OverlayPage;

        public BrowserAIInsightsPage(MitarenBrowserOverlayPage overlayPage)
        {
            OverlayPage = overlayPage;
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The null-conditional call skips the hide when the page was built with a null
            // overlay.
            OverlayPage?.HideLoader();
        }
    }
}
