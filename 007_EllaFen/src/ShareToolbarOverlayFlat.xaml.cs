/*
 * Code-behind for a toolbar overlay control whose reply, cache and dropdown elements are looked up
 * through ToolbarOverlay by Uid. The constructor sets ShareMode to "cache", so only the cache
 * button starts visible, and "reply" swaps the two. Clicks turn a button's Tag into a command
 * name, show the dropdown only for "options", and raise OverlayEvent with that name.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    public partial class ShareToolbarOverlayFlat : UserControl
    {
        public ShareToolbarOverlayFlat()
        {
            InitializeComponent();
            ShareMode = "cache";
        }

        /// <summary>
        /// The property is write-only. Hidden keeps each button's layout space, so toggling does
        /// not shift its neighbours, and any other value leaves both visibilities as they were and
        /// shows a message box.
        /// </summary>
        public string ShareMode { set
            {
                UIElement reply = ToolbarOverlay.GetElementByUid("ReplyButton");
                UIElement cache = ToolbarOverlay.GetElementByUid("CacheButton");

                switch (value)
                {
                    case "reply":
                        reply.Visibility = Visibility.Visible;
                        cache.Visibility = Visibility.Hidden;
                        break;
                    case "cache":
                        cache.Visibility = Visibility.Visible;
                        reply.Visibility = Visibility.Hidden;
                        break;
                    default : 
                        MessageBox.Show("invalid share mode");
                        break;
                }
            }
        }

        public void HandleCommand(string strCommand, object parameter = null)
        {
            // The parameter argument is not passed on, so ToolbarOverlay always receives null.
            ToolbarOverlay.HandleCommand(strCommand, null);

            switch (strCommand)
            {
                case "activity":
                    break;
                case "inactivity":
                case "ended": break;
                case "paused": break;
            }
        }

        public event OverlayEventHandler OverlayEvent;

        public void OnOverlayEvent(string strEvent)
        {
            if (OverlayEvent != null)
                OverlayEvent(strEvent, null);
        }

        /// <summary>
        /// Buttons without a Tag are ignored. For example, Tag "options" shows the dropdown and
        /// raises OverlayEvent("options"), while any other Tag hides it before raising.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            if (button == null || button.Tag == null)
            {
                return;
            }

            string strUid = button.Tag.ToString();
            UIElement DropDown = ToolbarOverlay.GetElementByUid("DropDown");

            if (strUid == "options")
            {
                DropDown.Visibility = Visibility.Visible;
            }
            else
            {
                DropDown.Visibility = Visibility.Hidden;
            }

            OnOverlayEvent(strUid);
        }
    }
}
