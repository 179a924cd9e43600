/*
 * A window hosting RatingsAndCommentsControl, with its DataContext set to the
 * RatingsAndCommentsData the control reads. Commands from the control, tagged buttons and
 * hyperlinks all arrive at OnOverlayEvent. It closes the window on "post" or "cancel", shows the
 * event log on "log", and forwards everything else, including "post", to OverlayEvent subscribers.
 * HandleAction records incoming actions in the event log and the last-entry text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for RatingsAndCommentsWindow.xaml
    /// </summary>
    public partial class RatingsAndCommentsWindow : Window, IOverlayWindow
    {
        RatingsAndCommentsData _RatingsAndComments = null;
        private OverlayWindowHelper Helper;

        public RatingsAndCommentsWindow(WebPageData CurrentPageData, string action = "rate")
        {
            InitializeComponent();

            // The field and DataContext share one new data object built from the page and action.
            this.DataContext = _RatingsAndComments = new RatingsAndCommentsData(CurrentPageData, action);

        }

        public RatingsAndCommentsWindow(RatingsAndCommentsData ratingsAndCommentsData)
        {
            InitializeComponent();

            this.DataContext = _RatingsAndComments = ratingsAndCommentsData;
            // "update" has no case in the control, so it only refreshes the control's panels from
            // the data passed in.
            this.RatingsAndCommentsControl.RunCommand("update");
        }

        public void SetWindowToOverlay(Window WindowToOverlay)
        {
            Helper = new OverlayWindowHelper(this, WindowToOverlay, true);
            // The event log is hidden when overlaying and can be shown again by a "log" event.
            Events.Visibility = Visibility.Collapsed;
        }

        public void OnOverlayEvent(string strEvent, object param = null)
        {
            switch (strEvent)
            {
                // "post" closes the window and then still reaches OverlayEvent with its data.
                // "cancel" and "log" return before it.
                case "post":
                    Close();
                    break;

                case "cancel":
                    Close();
                    return;

                case "log":
                    Events.Visibility = Visibility.Visible;
                    return;
            }

            OverlayEvent?.Invoke(strEvent, param);
        }

        public event OverlayEventHandler OverlayEvent;

        public void HandleAction(string strAction, object param = null)
        {
            Events.LogEvent(strAction, param);
            txtLastLogEntry.Text = strAction + ": " + (param != null ? param.ToString() : null);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Buttons without a Tag are ignored, and the Tag text is the event name.
            if (button == null || button.Tag == null)
                return;
            string str = button.Tag.ToString();
            OnOverlayEvent(str);
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link == null || link.Tag == null)
                return;
            string str = link.Tag.ToString();
            OnOverlayEvent(str);
        }

        private void RatingsAndCommentsControl_CommandEvent(string strCommand, object param)
        {
            OnOverlayEvent(strCommand, param);
        }

        private void ControlBox_DeviceClick(WpfScreen screen)
        {
        }

        private void ControlBox_ButtonClick(string strCommand)
        {
            // Matching is case-insensitive. Every command, matched or not, is forwarded afterwards
            // with a null parameter.
            switch (strCommand.ToLower())
            {
                case "max":
                case "btnmax":
                    ControlBox.SetState(WindowState.Normal);
                    break;

                case "close":
                case "btnclose":
                    Close();
                    break;
            }

            OverlayEvent?.Invoke(strCommand, null);
        }
    }

}
