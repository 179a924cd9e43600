/*
 * A user control that exposes an Action event carrying a string action name, which owners can
 * subscribe to and react to.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    public partial class DonePlayingPanel : UserControl
    {
        /// <summary>
        /// The handler takes the action name first and EventArgs second, not the usual sender-first
        /// signature.
        /// </summary>
        public delegate void ActionHandler(string strAction, EventArgs e);
        public event ActionHandler Action;

        public DonePlayingPanel()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void NoRating_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
