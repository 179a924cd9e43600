/*
 * A WPF page whose visible content comes entirely from its XAML markup, with no state or behaviour
 * of its own beyond loading that markup.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Web;
using System.Windows.Threading;
// Disambiguate WPF vs WinForms names.
using Application = System.Windows.Application;
using Border = System.Windows.Controls.Border;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using ColumnDefinition = System.Windows.Controls.ColumnDefinition;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using Image = System.Windows.Controls.Image;
using ListView = System.Windows.Controls.ListView;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using RepeatButton = System.Windows.Controls.Primitives.RepeatButton;
using RichTextBox = System.Windows.Controls.RichTextBox;
using RowDefinition = System.Windows.Controls.RowDefinition;

namespace EllaFen
{
    public partial class BrowserOffersPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// The page takes no arguments and keeps no references to other pages or windows, unlike
        /// the sibling pages that receive an overlay or callback.
        /// </summary>
        public BrowserOffersPage()
        {
            // Loads the XAML-defined controls; nothing else runs on construction.
            InitializeComponent();
        }
    }
}
