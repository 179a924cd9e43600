/*
 * Shows the help pane. Its buttons close the pane through the main window's ToggleHelp; the about,
 * settings and exit buttons then pass a command name to the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public partial class HelpPage : Page
    {
        public HelpPage()
        {
            try { InitializeComponent(); } catch (Exception ex) { App.LogException(ex); }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            String strCommand = string.Empty;
            // A button with no Tag runs the empty command, which matches no case and does nothing.
            // Lowercasing lets a Tag of Close still match.
            if (button.Tag != null)
            {
                strCommand = button.Tag.ToString().ToLower();
            }
            RunCommand(strCommand);
        }

        /// <summary>
        /// Reads and writes the text of the txtContext box directly.
        /// </summary>
        public String Context
        {
            get
            {
                return this.txtContext.Text;
            }
            set
            {
                this.txtContext.Text = value;
            }
        }

        private void RunCommand(String strTag)
        {
            // Every command is logged, including unknown ones.
            App.LogEntry("commands", "HelpPage.RunCommand(" + strTag + ")");
            switch (strTag)
            {
                case ("close"):
                    App.MainAppWindow.ToggleHelp();
                    break;

                default:
                    break;


            }
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // The help pane is toggled off before the command runs.
            App.MainAppWindow.ToggleHelp();
            App.MainAppWindow.RunCommand("about", null);
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.ToggleHelp();
            App.MainAppWindow.RunCommand("settings", null);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.ToggleHelp();
            App.MainAppWindow.RunCommand("exit", null);
        }
    }
}
