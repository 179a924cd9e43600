using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace Calrorio
{
    public partial class ViewLogPage : Page
    {
        public ViewLogPage(List<string> Log)
        {
            this.InitializeComponent();

            // Work on a copy, so the caller's list does not get the placeholder
            // added and is not reversed.
            Log = new List<string>(Log);
            if (Log.Count == 0)
                Log.Add("There are no log entries for this packagelistitem at this time.");

            // Reverse the list so that most recent items appear at top of list
            Log.Reverse();

            LogList.DataContext = Log;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.MainAppWindow.FrameNavigateBack();
        }
    }
}
