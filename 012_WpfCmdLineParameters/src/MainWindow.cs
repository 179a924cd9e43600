/*
 * On load, shows the three argument sources side by side in lists and appends each startup
 * argument, space-prefixed, to a text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfCmdLineParameters
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Unlike the other two arrays, this one starts with the program's file name.
            string[] args = System.Environment.GetCommandLineArgs();

            listStartup.ItemsSource = App.ArgsStartup;
            listMainMthd.ItemsSource = App.ArgsMainTethod;
            listSysEnv.ItemsSource = args;

            if (App.ArgsStartup != null)
                foreach (string s in App.ArgsStartup)
                    txtCommandLine.Text += " " + s;
        }
    }
}
