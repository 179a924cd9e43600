/*
 * Captures command-line arguments twice: Main stores its args before creating and running the
 * application, and the startup handler stores the startup event's arguments.
 */
using System;
using System.Linq;
using System.Windows;

namespace WpfCmdLineParameters
{
    public partial class App : Application
    {
        public static string[] ArgsStartup;
        public static string[] ArgsMainTethod;

        public App()
            : base()
        {
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // With no arguments ArgsStartup stays null rather than empty.
            if (e.Args.Count() > 0) ArgsStartup = e.Args;
        }

        [STAThread()]
        public static void Main(string[] args)
        {
            ArgsMainTethod = args;
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
