using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// A browser tab's own page (home, settings, history and the like) shown in place of a web page;
    /// WebPageData.ContentPage holds it.
    /// </summary>
    public class MitarenContentPage : Page
    {
    }
}
