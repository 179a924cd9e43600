/*
 * Turns mouse presses on the tab strip into tab-level events for a host to act on. Preview
 * handlers attached in the constructor start at the element under the pointer and walk up to the
 * nearest element whose DataContext is a BrowserTab. A left press selects that tab, a middle press
 * closes it, and a right press builds a context menu on the spot. The strip's DataContext follows
 * the TabCollection property. The menu's close-others and close-to-right commands call that
 * collection directly instead of raising events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace EllaFen.TabbedBrowser
{
    /// <summary>
    /// Tab strip UI for the browser.
    /// </summary>
    public partial class TabStripControl : UserControl, IComponentConnector
    {
        public TabStripControl()
        {
            InitializeComponent();

            // Tunneling Preview handlers run before child controls see the press, so selection and
            // closing still work when the press lands on a child that handles the bubbling event.
            PreviewMouseLeftButtonDown += OnTabStripMouseDown;
            PreviewMouseDown += OnTabStripMiddleClick;
            PreviewMouseRightButtonDown += OnTabStripRightClick;
        }

        #region Dependency Properties

        public static readonly DependencyProperty TabCollectionProperty =
            DependencyProperty.Register(nameof(TabCollection), typeof(BrowserTabCollection), typeof(TabStripControl),
                new PropertyMetadata(null, OnTabCollectionChanged));

        public BrowserTabCollection TabCollection
        {
            get => (BrowserTabCollection)GetValue(TabCollectionProperty);
            set => SetValue(TabCollectionProperty, value);
        }

        private static void OnTabCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TabStripControl)d;
            // Making the collection the DataContext lets bindings inside the control follow
            // whichever collection is assigned; assigning null clears it.
            control.DataContext = e.NewValue;
        }

        #endregion

        #region Events

        public event EventHandler NewTabRequested;
        public event EventHandler<BrowserTab> TabSelected;
        public event EventHandler<BrowserTab> TabCloseRequested;
        public event EventHandler<BrowserTab> TabPinToggled;

        #endregion

        #region Event Handlers

        private void NewTab_Click(object sender, RoutedEventArgs e)
        {
            NewTabRequested?.Invoke(this, EventArgs.Empty);
        }

        private void CloseTab_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the tab it closes, and presses from any other sender are
            // ignored. Marking the event handled stops the click from bubbling further.
            if (sender is Button button && button.Tag is BrowserTab tab)
            {
                TabCloseRequested?.Invoke(this, tab);
                e.Handled = true;
            }
        }

        private void OnTabStripMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press inside the close button must not also select the tab, so it is left to
            // CloseTab_Click.
            var source = e.OriginalSource as FrameworkElement;
            if (source != null && IsCloseButton(source))
                return;

            BrowserTab tab = FindTabFromElement(e.OriginalSource as FrameworkElement);
            if (tab != null)
            {
                TabSelected?.Invoke(this, tab);
            }
        }

        private void OnTabStripMiddleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Middle)
                return;

            var tab = FindTabFromElement(e.OriginalSource as FrameworkElement);
            // Overlay tabs cannot be closed with the middle button; for them the press passes on
            // unhandled.
            if (tab != null && !tab.IsOverlayTab)
            {
                TabCloseRequested?.Invoke(this, tab);
                e.Handled = true;
            }
        }

        private void OnTabStripRightClick(object sender, MouseButtonEventArgs e)
        {
            var tab = FindTabFromElement(e.OriginalSource as FrameworkElement);
            if (tab == null)
                return;

            // Overlay tabs get no context menu, but the press is still marked handled.
            if (tab.IsOverlayTab)
            {
                e.Handled = true;
                return;
            }

            var contextMenu = new ContextMenu();
            StyleContextMenu(contextMenu);

            // Labels reflect the tab's state at the moment of the press; the menu is rebuilt on
            // every right press, so they stay current.
            var pinItem = new MenuItem { Header = tab.IsPinned ? "Unpin Tab" : "Pin Tab" };
            pinItem.Click += (s, args) =>
            {
                tab.TogglePin();
                TabPinToggled?.Invoke(this, tab);
            };
            contextMenu.Items.Add(pinItem);

            // The mute entry appears only when there is audio to mute or a mute to undo.
            if (tab.IsPlayingAudio || tab.IsMuted)
            {
                var muteItem = new MenuItem { Header = tab.IsMuted ? "Unmute Tab" : "Mute Tab" };
                muteItem.Click += (s, args) => tab.ToggleMute();
                contextMenu.Items.Add(muteItem);
            }

            contextMenu.Items.Add(new Separator());

            var closeItem = new MenuItem { Header = "Close Tab" };
            closeItem.Click += (s, args) => TabCloseRequested?.Invoke(this, tab);
            contextMenu.Items.Add(closeItem);

            var closeOthersItem = new MenuItem { Header = "Close Other Tabs" };
            closeOthersItem.Click += (s, args) => TabCollection?.CloseOtherTabs(tab, false);
            contextMenu.Items.Add(closeOthersItem);

            if (TabCollection != null)
            {
                // The entry is offered only when the tab is not the last one. For example, with 5
                // tabs and the tab at index 1, it targets indexes 4, 3 and 2.
                int tabIndex = TabCollection.Tabs.IndexOf(tab);
                if (tabIndex < TabCollection.Tabs.Count - 1)
                {
                    var closeToRightItem = new MenuItem { Header = "Close Tabs to the Right" };
                    closeToRightItem.Click += (s, args) =>
                    {
                        // Targets are gathered first, from the end down to just after tabIndex, so
                        // closing tabs cannot shift the indexes mid-loop. Pinned tabs are kept.
                        // tabIndex is the position captured when the menu opened.
                        var toClose = new System.Collections.Generic.List<BrowserTab>();
                        for (int i = TabCollection.Tabs.Count - 1; i > tabIndex; i--)
                        {
                            if (!TabCollection.Tabs[i].IsPinned)
                                toClose.Add(TabCollection.Tabs[i]);
                        }
                        foreach (var t in toClose)
                            TabCollection.CloseTab(t);
                    };
                    contextMenu.Items.Add(closeToRightItem);
                }
            }

            contextMenu.IsOpen = true;
            e.Handled = true;
        }

        private static void StyleContextMenu(ContextMenu menu)
        {
            menu.Background = new SolidColorBrush(Color.FromRgb(0xFA, 0xFA, 0xFA));
            menu.Foreground = new SolidColorBrush(Color.FromRgb(0x1E, 0x1E, 0x1E));
        }

        #endregion

        #region Helpers

        private BrowserTab FindTabFromElement(FrameworkElement element)
        {
            // Climbs logical parents first and falls back to visual parents, so elements inside
            // templates, which may have no logical Parent, still reach the tab container. Returns
            // null once the root is passed.
            while (element != null && !(element.DataContext is BrowserTab))
            {
                element = element.Parent as FrameworkElement ?? VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return element?.DataContext as BrowserTab;
        }

        private static bool IsCloseButton(FrameworkElement fe)
        {
            // Walks visual parents only, matching a Button named "CloseButton" at any depth above
            // the pressed element.
            while (fe != null)
            {
                if (fe is Button btn && btn.Name == "CloseButton")
                    return true;
                fe = VisualTreeHelper.GetParent(fe) as FrameworkElement;
            }
            return false;
        }

        #endregion
    }
}
