/*
 * A page that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;


namespace EllaFen
{
    public partial class ZodiacPage : Page
    {
        public ZodiacPage()
        {
            InitializeComponent();
        }
    }
}
