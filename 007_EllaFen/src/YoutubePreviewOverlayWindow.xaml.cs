/*
 * Overlays a preview window with panels and converts events in both directions. Clicks on tagged
 * buttons and hyperlinks, and a close request from the top overlay, become named events in
 * OnOverlayEvent. It shows or hides panels for some names and then forwards every name except
 * "log" through OverlayEvent. Player actions enter HandleAction, which passes each one to the next
 * and previous buttons and to both overlays, maps mouse and player-state actions to activity,
 * inactivity and buffering-panel changes, and logs the action. Next and previous clicks hand their
 * bound search result to the owning results window.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Web;
using System.Windows.Navigation;
using System.Runtime;
using System.Speech.Synthesis;

namespace EllaFen
{
    /// <summary>
    /// Interaction logic for YoutubePreviewOverlayWindow.xaml
    /// </summary>
    public partial class YoutubePreviewOverlayWindow : Window, IOverlayWindow
    {
        private OverlayWindowHelper Helper;

 		/// <summary>
 		/// The top overlay is tied to the given window and its StateChange is hooked before
 		/// SetWindowToOverlay runs, so the helper already exists once construction finishes.
 		/// </summary>
 		public YoutubePreviewOverlayWindow(Window window)
        {
            InitializeComponent();
            TopOverlay.WindowToSetStateOn = window;
            TopOverlay.StateChange += TopOverlay_StateChange;
            SetWindowToOverlay(window);
        }

       public void SetWindowToOverlay(Window WindowToOverlay)
        {
            Helper = new OverlayWindowHelper(this, WindowToOverlay, true);
        }

        public Page PackagePage = null;

        /// <summary>
        /// Collapses both the options and share panels, unlike the MouseButtonEventArgs overload
        /// below, which collapses only the Border that was clicked.
        /// </summary>
        private void Panel_MouseDown(object sender, RoutedEventArgs e)
        {
            OptionsPanel.Visibility = Visibility.Collapsed;
            SharePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Keeps the unwrapped page in PackagePage, wraps it in an OverlayFramePage, and shows that
        /// wrapper with the navigation UI hidden. It returns the wrapper, not the page that was
        /// passed in.
        /// </summary>
        public Page SetSharePage(Page packagePage)
        {
            PackagePage = packagePage;
            Page framePage = new OverlayFramePage(PackagePage);
            SharePanel.Visibility = Visibility.Visible;
            SharePanelFrame.NavigationUIVisibility = NavigationUIVisibility.Hidden;

            SharePanelFrame.Navigate(framePage);
            return framePage;
        }

        public void ClearSharePage()
        {
            // Navigating to a fresh plain object replaces the previous share content before the
            // panel is hidden.
            object blankContent = new object();
            SharePanelFrame.Navigate(blankContent);
            SharePanel.Visibility = Visibility.Collapsed;
        }

        public void OnOverlayEvent(string strEvent, object param = null)
        {
            // Built from the window's current DataContext on each call, so the options and info
            // panels show data as it is at that moment.
            var videoInfoPanel = new YoutubeVideoInfoPanel(this.DataContext);

            // Matching ignores case, so "Share" and "share" take the same branch, but the original
            // string is the one forwarded to subscribers.
            switch (strEvent.ToLower())
            {
                case ("log"):
                    {
                        Events.Visibility = Visibility.Visible;
                        return;

                    }
                // Sharing and caching both end next/previous navigation and hide the buffering
                // panel before the event is forwarded.
                case ("sharefrompreview"):
                case ("share"):
                    {
                        // no more next/prev
                        NextPrevButtonsPanel.Visibility = Visibility.Collapsed;

                        YoutubeBufferingPanel.Visibility = Visibility.Collapsed;

                        break;
                    }
                    case ("cache"):
                    {
                        // no more next/prev
                        NextPrevButtonsPanel.Visibility = Visibility.Collapsed;

                        YoutubeBufferingPanel.Visibility = Visibility.Collapsed;

                        break;
                    }
                // Each "options" or "info" event wraps the info panel in a new OverlayFramePage,
                // replacing whatever that frame showed before.
                case ("options"):
                    {
                        OptionsPanel.Visibility = Visibility.Visible;
                        OptionsPanelFrame.NavigationUIVisibility = NavigationUIVisibility.Hidden;

                        OverlayFramePage framePage = new OverlayFramePage(videoInfoPanel);

                        OptionsPanelFrame.Navigate(framePage);
                        break;
                    }
                case ("info"):
                    {
                        InfoPanel.Visibility = Visibility.Visible;
                        InfoPanelFrame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
                        OverlayFramePage framePage = new OverlayFramePage(videoInfoPanel);
                        InfoPanelFrame.Navigate(framePage);
                        break;
                    }
            }

            // Names with no case here, such as "closepreview" and "previewended", are still passed
            // on to subscribers.
            if (OverlayEvent != null)
            {
                OverlayEvent(strEvent, param);
            }
        }

        public event OverlayEventHandler OverlayEvent;
        /// <summary>
        /// Matching in this method is case-sensitive, unlike OnOverlayEvent.
        /// </summary>
        public void HandleAction(string strAction, object param = null)
        {
            // Each action reaches all four child controls first, before the specific handling
            // below.
            btnNext.HandleCommand(strAction, param);
            btnPrevious.HandleCommand(strAction, param);
            TopOverlay.HandleCommand(strAction, param);
            ToolbarOverlay.HandleCommand(strAction, param);

            switch (strAction)
            {
                case ("MouseMove"):
                case ("MouseOver"):
                    {
                        TopOverlay.HandleCommand("activity", null);
                        ToolbarOverlay.HandleCommand("activity", null);
                        break;
                    }
                    case ("MouseLeave"):
                    {
                        TopOverlay.HandleCommand("inactivity", null);
                        ToolbarOverlay.HandleCommand("inactivity", null);
                        break;
                    }
                // The player state arrives in param, which must not be null here. "unstarted"
                // changes nothing, and any state string not listed shows the buffering panel.
                case ("onStateChange"):
                    switch (param.ToString())
                    {
                        case ("unstarted"):
                            {
                                break;
                            }
                            case ("paused"):
                            {
                                TopOverlay.HandleCommand("activity", null);
                                ToolbarOverlay.HandleCommand("activity", null);
                                break;
                            }
                            case ("startup"):
                            {
                                YoutubeBufferingPanel.Visibility = Visibility.Visible;
                                break;
                            }
                            case ("buffering"):
                            {
                                TopOverlay.HandleCommand("activity", null);
                                ToolbarOverlay.HandleCommand("activity", null);
                                YoutubeBufferingPanel.Visibility = Visibility.Visible;
                                break;
                            }
                            // The top overlay gets "ended" but the toolbar gets "activity". Then
                            // "previewended" goes through OnOverlayEvent, where it matches no case
                            // and is forwarded to subscribers.
                            case ("ended"):
                            {
                                TopOverlay.HandleCommand("ended", null);
                                ToolbarOverlay.HandleCommand("activity", null);
                                YoutubeBufferingPanel.Visibility = Visibility.Collapsed;
                                OnOverlayEvent("previewended", null);
                                break;
                            }
                            // Playback hides the buffering panel and tells both overlays there is
                            // inactivity.
                            case ("playing"):
                            {
                                YoutubeBufferingPanel.Visibility = Visibility.Collapsed;
                                TopOverlay.HandleCommand("inactivity", null);
                                ToolbarOverlay.HandleCommand("inactivity", null);
                                break;
                            }
                            default:
                            {
                                YoutubeBufferingPanel.Visibility = Visibility.Visible;
                                break;
                            }
                    }

                    break;
            }

            // Every action is logged, and the last-entry text in the top overlay reads, for
            // example, "MouseMove: " when param is null.
            Events.LogEvent(strAction, param);
            var txtLastLogEntry = TopOverlay.GetElementByUid("txtLastLogEntry") as TextBlock;
            txtLastLogEntry.Text = strAction + ": " + (param == null ? null : param.ToString());
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;

            if (link == null || link.Tag == null)
            {
                throw new NotImplementedException();
            }

            var strButtonTag = link.Tag.ToString();

            OnOverlayEvent(strButtonTag);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Button;

            if (link == null || link.Tag == null)
            {
                throw new NotImplementedException();
            }

            var strButtonTag = link.Tag.ToString();

            OnOverlayEvent(strButtonTag);
        }

        /// <summary>
        /// Collapses only the clicked Border, so the sender is expected to be a Border.
        /// </summary>
        private void Panel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Border).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A close request hides all three panels, raises "closepreview", and reports back through
        /// bCancel that the state change is cancelled.
        /// </summary>
        void TopOverlay_StateChange(string strState, ref bool bCancel)
        {
            if (strState == "close")
            {
                OptionsPanel.Visibility = SharePanel.Visibility = InfoPanel.Visibility = Visibility.Collapsed;
                OnOverlayEvent("closepreview");
                bCancel = true;
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse movement over the grid becomes a "MouseMove" action, which marks activity on
            // both overlays and is also logged.
            HandleAction("MouseMove");
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            PreviewElement(element);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            PreviewElement(element);
        }

        /// <summary>
        /// The number of beeps shows which step failed: one for no element, two when its
        /// DataContext is not a resultEntry, and three when the owner is not a
        /// YoutubeSearchResultsWindow.
        /// </summary>
        private void PreviewElement(FrameworkElement element)
        {
            if (element == null)
            {
                Console.Beep();
                return;
            }

            var presult = element.DataContext as YoutubeSearchV3.resultEntry;

            if (presult == null)
            {
                Console.Beep(); Console.Beep();
                return;
            }

            // The owning results window performs the actual preview, given the result entry bound
            // to the clicked button.
            var parent = this.Owner as YoutubeSearchResultsWindow;

            if (parent == null)
            {
                Console.Beep(); Console.Beep(); Console.Beep();
                return;
            }

            parent.PreviewYoutubeVideo(presult);

        }

    }
}
