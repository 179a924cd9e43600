/*
 * Overlay window for a YouTube-style player that sits over another window through an
 * OverlayWindowHelper and coordinates several child controls. Host code pushes data in with
 * SetData and forwards player commands through HandleAction. HandleAction broadcasts each command
 * to the children, reacts to activity, inactivity and player state changes such as buffering or
 * ended, and logs the command to the Events panel. User input travels back out: arrow keys and the
 * previous/next buttons raise ButtonClick, and toolbar events also go out through ButtonClick.
 * Tagged buttons or links raise OverlayEvent, and playlist selection is re-raised as
 * SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Linq;
using System.Speech.Synthesis;
using System.Timers;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for YoutubePlayerOverlayWindow.xaml
    /// </summary>
    public partial class YoutubePlayerOverlayWindow : Window, IOverlayWindow
    {
        /// <summary>
        /// Assigned in SetWindowToOverlay and null until that call; no other member here reads it.
        /// </summary>
        OverlayWindowHelper Helper;

        public delegate void ButtonClickDelegate(string strCommand, object data);
        public event ButtonClickDelegate ButtonClick;

        public YoutubePlayerOverlayWindow()
        {
            InitializeComponent();
            PreviewKeyDown += BrowserPageWindow_PreviewKeyDown;
        }
        private void BrowserPageWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Left and Right are acted on, and e.Handled is never set, so the key still
            // routes on to the focused control.
            switch (e.Key)
            {
                case Key.Left:
                    {
                        // Passes the button itself as data, in line with what btnPrevious_Click
                        // sends, so subscribers see keyboard and click navigation the same way.
                        ButtonClick?.Invoke("prev", btnPrevious);
                        break;
                    }
                case Key.Right:
                    {
                        ButtonClick?.Invoke("next", btnNext);
                        break;
                    }
            }
        }
        /// <summary>
        /// Each object goes to its own DataContext, so bindings of the window, the two navigation
        /// buttons and the playlist resolve against separate sources.
        /// </summary>
        public void SetData(object data, object playlistdata, object nextdata, object prevdata)
        {
            DataContext = data;
            btnPrevious.DataContext = prevdata;
            btnNext.DataContext = nextdata;
            DraveliaPlaylist.DataContext = playlistdata;

            // The playlist shows only with two or more entries. A one-item list gives Count 1 and
            // collapses it. A null or non-enumerable playlistdata, or a list of value types that
            // fails the IEnumerable<object> cast, gives null and collapses it too.
            var l = (playlistdata as IEnumerable<object>)?.Cast<object>().ToList();
            if (l == null || l.Count < 2)
            {
                DraveliaPlaylist.Visibility = Visibility.Collapsed;
            }
            else
            {
                DraveliaPlaylist.Visibility = Visibility.Visible;
            }
        }
        public void SetWindowToOverlay(Window WindowToOverlay)
        {
            Helper = new OverlayWindowHelper(this, WindowToOverlay, true);

            // The Events panel becomes visible again only through the "log" event in
            // OnOverlayEvent.
            Events.Visibility = Visibility.Collapsed;// hide it until we need it

            TopOverlay.WindowToSetStateOn = WindowToOverlay;
        }

        public event OverlayEventHandler OverlayEvent;
        /// <summary>
        /// "log" is consumed here to reveal the Events panel and is not forwarded; every other
        /// event goes to OverlayEvent subscribers, if any.
        /// </summary>
        public void OnOverlayEvent(string strEvent, object param = null)
        {
            if (strEvent == "log")
            {
                Events.Visibility = Visibility.Visible;
            }
            else
            {
                if (OverlayEvent != null)
                    OverlayEvent(strEvent, param);
            }
        }
        /// <summary>
        /// Each action first reaches every child control, then gets window-level handling, and is
        /// finally logged to Events.
        /// </summary>
        public void HandleAction(string strAction, object param = null)
        {
            TopOverlay.HandleCommand(strAction, param);
            ToolbarOverlay.HandleCommand(strAction, param);
            btnNext.HandleCommand(strAction, param);
            btnPrevious.HandleCommand(strAction, param);
            DraveliaPlaylist.HandleCommand(strAction, param);

            switch (strAction)
            {
                case "MouseMove":
                case "MouseOver":
                    {
                        // Activity goes to all five children, including the navigation buttons and
                        // the playlist, while inactivity below reaches only the two overlays. The
                        // return skips logging, so the frequent mouse actions never reach Events.
                        TopOverlay.HandleCommand("activity");
                        ToolbarOverlay.HandleCommand("activity");
                        btnNext.HandleCommand("activity");
                        btnPrevious.HandleCommand("activity");
                        DraveliaPlaylist.HandleCommand("activity");
                        return;
                    }
                case "inactivity":
                    {
                        TopOverlay.HandleCommand("inactivity");
                        ToolbarOverlay.HandleCommand("inactivity");
                        break;
                    }
                case "onStateChange":
                    {
                        // param must be non-null here, because ToString is called on it directly
                        // and a null would throw NullReferenceException.
                        switch (param.ToString())
                        {
                            // "unstarted" leaves the buffering panel in whatever state it already
                            // had.
                            case "unstarted":
                                break;
                            // Paused wakes both overlays as activity would, but leaves the
                            // buffering panel unchanged.
                            case "paused":
                                {
                                    TopOverlay.HandleCommand("activity");
                                    ToolbarOverlay.HandleCommand("activity");
                                    break;
                                }
                            case "startup":
                                {
                                    YoutubeBufferingPanel.Visibility = Visibility.Visible;
                                    break;
                                }
                            case "buffering":
                                {
                                    TopOverlay.HandleCommand("activity");
                                    YoutubeBufferingPanel.Visibility = Visibility.Visible;
                                    break;
                                }
                            // Raising "closepreview" through OnOverlayEvent means subscribers
                            // receive it exactly as if a button tagged with that name had been
                            // clicked.
                            case "ended":
                                {
                                    TopOverlay.HandleCommand("ended");
                                    YoutubeBufferingPanel.Visibility = Visibility.Collapsed;
                                    OnOverlayEvent("closepreview");
                                    break;
                                }
                            case "playing":
                                {
                                    YoutubeBufferingPanel.Visibility = Visibility.Collapsed;
                                    break;
                                }
                            // Any state not listed shows the buffering panel, so unknown states
                            // are treated like loading.
                            default:
                                {
                                    YoutubeBufferingPanel.Visibility = Visibility.Visible;
                                    break;
                                }
                        }
                        break;
                    }
            }

            // Reached by every action except MouseMove and MouseOver, including onStateChange and
            // inactivity.
            Events.LogEvent(strAction, param);
        }

        /// <summary>
        /// The button's Tag text becomes the overlay event name; an untagged button or a non-Button
        /// sender does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b == null || b.Tag == null)
            {
                return;
            }

            string strType = b.Tag.ToString();
            OnOverlayEvent(strType);
        }
        /// <summary>
        /// Same Tag-to-event routing as Button_Click, for hyperlinks in the XAML.
        /// </summary>
        private void Link_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as System.Windows.Documents.Hyperlink;
            if (b == null || b.Tag == null)
            {
                return;
            }

            string strType = b.Tag.ToString();
            OnOverlayEvent(strType);
        }
        /// <summary>
        /// Every mouse move over the grid counts as activity, passing through HandleAction to all
        /// child controls.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            HandleAction("MouseMove");
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
                ButtonClick("prev", sender);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick("next", sender);
            }
        }

        public delegate void SelectionChangedEvent(object sender, SelectionChangedEventArgs e);
        public event SelectionChangedEvent SelectionChanged;
        /// <summary>
        /// Re-raised with the original sender and args, so subscribers see the playlist control as
        /// the source.
        /// </summary>
        private void DraveliaPlaylist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            OnOverlayEvent("play");
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left mouse button is pressed,
            // and the empty catch swallows that case.
            try
            {
                DragMove();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Toolbar events leave through ButtonClick rather than OverlayEvent, with the event name
        /// passed as both command and data.
        /// </summary>
        private void ToolbarOverlay_OverlayEvent(string strEvent)
        {
            if (ButtonClick != null)
                ButtonClick(strEvent, strEvent);
        }
    }
}
