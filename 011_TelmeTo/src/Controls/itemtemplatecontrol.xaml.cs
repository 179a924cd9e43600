/*
 * A row template control whose log button passes the log lines of the bound SSFileListDataItem to
 * any LogButtonClicked subscriber.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TelmeTo.Controls
{
    /// <summary>
    /// Interaction logic for itemtemplatecontrol.xaml
    /// </summary>
    public partial class ItemTemplateControl : UserControl
    {
        public delegate void LogButtonClickedEventHandler(List<string> LogEntries);
        public event LogButtonClickedEventHandler LogButtonClicked;
        public ItemTemplateControl()
        {
            InitializeComponent();
        }

        private void btnLog_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext must be an SSFileListDataItem, and the entries are read
            // before checking for subscribers.
            List<string> LogEntries = ((sender as Button).DataContext as SSFileListDataItem).GetLogEntries();
            if(LogButtonClicked != null)
            {
                LogButtonClicked(LogEntries);
            }
        }
    }
}
