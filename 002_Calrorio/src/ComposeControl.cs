/*
 * Declares an empty WPF user control with no content or behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public class ComposeControl : System.Windows.Controls.UserControl
    {
        public ComposeControl()
        {
        }
    } // class



} // namespace
