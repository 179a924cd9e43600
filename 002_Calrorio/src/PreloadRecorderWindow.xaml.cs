/*
 * Creates a window with the busy cursor set, shows it and at once hides it, then closes it ten
 * seconds later through a dispatcher timer.
 */
using System;


using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;


namespace Calrorio
{
    public partial class PreloadRecorderWindow : Window
    {
        public PreloadRecorderWindow()
        {
            InitializeComponent();

            this.Cursor = System.Windows.Input.Cursors.AppStarting;

            // Show followed by Hide leaves the window created but invisible for its whole life.
            this.Show();

            this.Hide();


            System.Windows.Threading.DispatcherTimer CloseWindowTimer = new System.Windows.Threading.DispatcherTimer();

            CloseWindowTimer.Tick += new EventHandler(CloseWindowTimer_Tick);

            // 10 sec interval
            CloseWindowTimer.Interval = new TimeSpan(0, 0, 10);
            CloseWindowTimer.Start();


        }

        private void CloseWindowTimer_Tick(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
