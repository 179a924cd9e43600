/*
 * Page for attaching text to a package. On Done, if Dirty is set, it writes the HTML string to
 * text.html in the package directory and passes the same string to the owning ComposePackagePage.
 * Whether or not it saved, it then closes the attachment frame.
 */
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for AttachTextPage.xaml
    /// </summary>
    public partial class AttachTextPage : Page
    {
        ComposePackagePage PackagePage;
        bool Dirty;

        public AttachTextPage(ComposePackagePage Page)
        {
            PackagePage = Page;
            InitializeComponent();
            LoadTextHTML();
        }

        void LoadTextHTML()
        {
        }

        string TextFilePath
        {
            get
            {
                // No separator is inserted, so PackageDirectory must already end with one. For
                // example, "C:\pkg\" gives "C:\pkg\text.html", but "C:\pkg" gives
                // "C:\pkgtext.html".
                return (PackagePage.PackageDirectory + "text.html" );
            }
        }
        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            string strHTMLSource = "";
            if (Dirty)
            {
                // The writer creates text.html or overwrites it. It must be closed before the
                // package page is updated, so the content is flushed to disk first.
                StreamWriter sw = new StreamWriter(TextFilePath);
                sw.WriteLine(strHTMLSource);
                sw.Close();
                PackagePage.UpdateText(strHTMLSource);
                PackagePage.ShowItemsList();
            }
            // This runs on both paths, so Done always leaves the page even when nothing was saved.
            PackagePage.CloseAttachmentFrame(false);
        }

       

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
         
        }

        private void HtmlEditor_HtmlChanged(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
