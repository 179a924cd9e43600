/*
 * Hosts a tab strip and one Frame that shows whichever tab the collection marks active. Strip
 * actions and keyboard shortcuts go to the BrowserTabCollection. Its ActiveTabChanged event drives
 * ShowTab, which loads the tab's page into the frame, then notifies the optional ITabHost and
 * outside subscribers. Browser events from the active tab are passed on, and new-window requests
 * become new tabs. The tabs are disposed through the collection when the hosting window closes or
 * Cleanup is called.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace EllaFen.TabbedBrowser
{
    /// <summary>
    /// Embeddable tabbed browser control with keyboard shortcuts and multi-tab support.
    /// </summary>
    public partial class TabbedBrowserControl : UserControl, IComponentConnector
    {
        /// <summary>
        /// Shared with TabStrip so both act on the same tabs. Replacing it through TabCollection
        /// moves the ActiveTabChanged subscription and the strip's collection together.
        /// </summary>
        private BrowserTabCollection _tabCollection;

        public TabbedBrowserControl()
        {
            InitializeComponent();

            _tabCollection = new BrowserTabCollection();
            TabStrip.TabCollection = _tabCollection;

            _tabCollection.ActiveTabChanged += OnActiveTabChanged;

            SetupKeyBindings();

            // The control must be focusable for its key bindings to receive keyboard input.
            this.Focusable = true;

            // Cleanup runs when the hosting window closes, disposing all tabs through the collection.
            this.Loaded += (s, e) =>
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    // Removing before adding keeps a single Closed handler even if Loaded fires
                    // again, for example after the control is placed elsewhere in the tree.
                    window.Closed -= OnHostWindowClosed;
                    window.Closed += OnHostWindowClosed;
                }
            };
        }

        #region Properties

        public ITabHost TabHost { get; set; }

        public BrowserTabCollection TabCollection
        {
            get => _tabCollection;
            set
            {
                // The old collection is unhooked first so it can no longer drive ShowTab after
                // being replaced.
                if (_tabCollection != null)
                    _tabCollection.ActiveTabChanged -= OnActiveTabChanged;

                _tabCollection = value;
                TabStrip.TabCollection = _tabCollection;

                if (_tabCollection != null)
                    _tabCollection.ActiveTabChanged += OnActiveTabChanged;
            }
        }

        /// <summary>
        /// Used only when a new-tab request from the strip is left unhandled; the Ctrl+T shortcut
        /// opens "about:blank" directly.
        /// </summary>
        public string NewTabUrl { get; set; } = "about:blank";

        /// <summary>
        /// Null when there is no collection or no active tab.
        /// </summary>
        public BrowserTab ActiveTab => _tabCollection?.ActiveTab;

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a new tab.
        /// </summary>
        public BrowserTab AddTab(string url, bool activate = true, bool isIncognito = false)
        {
            // The host is told only after the collection has created the tab and, if requested,
            // activated it.
            var tab = _tabCollection.AddTab(url, activate, isIncognito);
            TabHost?.OnTabCreated(tab);
            return tab;
        }

        /// <summary>
        /// Closes the active tab.
        /// </summary>
        public void CloseActiveTab()
        {
            if (_tabCollection?.ActiveTab != null)
                _tabCollection.CloseTab(_tabCollection.ActiveTab);
        }

        /// <summary>
        /// Navigates the active tab to a URL.
        /// </summary>
        public void Navigate(string url)
        {
            if (_tabCollection?.ActiveTab != null)
                _tabCollection.ActiveTab.Navigate(url);
        }

        /// <summary>
        /// Goes back in the active tab's history.
        /// </summary>
        public bool GoBack()
        {
            // Comparing with true turns a missing tab or page into false.
            return ActiveTab?.BrowserPage?.GoBack() == true;
        }

        /// <summary>
        /// Refreshes the active tab.
        /// </summary>
        public void Refresh()
        {
            ActiveTab?.BrowserPage?.Refresh();
        }

        /// <summary>
        /// Sleeps all tabs.
        /// </summary>
        public void SleepAll()
        {
            _tabCollection?.SleepAll();
        }

        /// <summary>
        /// Wakes all sleeping tabs.
        /// </summary>
        public void WakeAll()
        {
            _tabCollection?.WakeAll();
        }

        /// <summary>
        /// Cleanup resources.
        /// </summary>
        public void Cleanup()
        {
            _tabCollection?.DisposeAll();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when a browser event occurs in the active tab.
        /// </summary>
        public event Action<BrowserTab, string, object> BrowserEvent;

        /// <summary>
        /// Raised when the active tab changes.
        /// </summary>
        public event EventHandler<BrowserTab> ActiveTabChanged;

        /// <summary>
        /// Raised when a new tab is requested.
        /// </summary>
        public event EventHandler<NewTabEventArgs> NewTabRequested;

        #endregion

        #region Event Handlers

        private void TabStrip_TabSelected(object sender, BrowserTab tab)
        {
            // Reselecting the tab that is already active leaves ActiveTab untouched.
            if (tab != null && tab != _tabCollection.ActiveTab)
            {
                _tabCollection.ActiveTab = tab;
            }
        }

        private void TabStrip_TabCloseRequested(object sender, BrowserTab tab)
        {
            // The host hears about the close before the collection removes the tab; Ctrl+W and
            // CloseActiveTab skip this notification.
            TabHost?.OnTabClosing(tab);
            _tabCollection.CloseTab(tab);
        }

        private void TabStrip_NewTabRequested(object sender, EventArgs e)
        {
            var args = new NewTabEventArgs();
            // Subscribers can set Handled to supply their own new tab; otherwise a tab opens at
            // NewTabUrl.
            NewTabRequested?.Invoke(this, args);

            if (!args.Handled)
            {
                AddTab(NewTabUrl);
            }
        }

        private void OnHostWindowClosed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= OnHostWindowClosed;
            // Unsubscribing first drops the window's reference to this control; Cleanup then
            // disposes every tab through the collection.
            Cleanup();
        }

        private void TabStrip_TabPinToggled(object sender, BrowserTab tab)
        {
            TabHost?.OnTabPinChanged(tab);
        }

        private void OnActiveTabChanged(object sender, BrowserTab tab)
        {
            ShowTab(tab);
            TabHost?.OnActiveTabChanged(tab);
            ActiveTabChanged?.Invoke(this, tab);
        }

        private void ShowTab(BrowserTab tab)
        {
            // A null active tab means nothing is left to show, so the frame is emptied and the
            // host is told all tabs are closed.
            if (tab == null)
            {
                BrowserFrame.Content = null;
                TabHost?.OnAllTabsClosed();
                return;
            }

            // Returns early when the tab has neither a browser page nor a content page, leaving
            // the frame on its current page.
            if (tab.EnsureBrowserPage() == null && tab.ContentPage == null)
                return;

            // Removing before adding keeps one handler per tab however often it is shown. Events
            // from tabs that later move to the background are filtered in OnTabBrowserEvent.
            tab.BrowserEvent -= OnTabBrowserEvent;
            tab.BrowserEvent += OnTabBrowserEvent;

            var pageToShow = tab.DisplayPage;
            // Skipping navigation when the page is already displayed avoids an extra frame
            // navigation.
            if (pageToShow != null && BrowserFrame.Content != pageToShow)
                BrowserFrame.Navigate(pageToShow);
        }

        private void OnTabBrowserEvent(BrowserTab tab, string eventType, object param)
        {
            // Only the active tab's events go out. A "newwindow" event with a URL string opens a
            // new active tab and is not forwarded. Any other parameter falls through and is
            // forwarded unchanged.
            if (tab == _tabCollection?.ActiveTab)
            {
                if (eventType == "newwindow")
                {
                    var url = param as string;
                    if (url != null)
                    {
                        AddTab(url);
                        return;
                    }
                }
                BrowserEvent?.Invoke(tab, eventType, param);
            }
        }

        /// <summary>
        /// Each tab keeps its own history through its browser page, so the frame's journal is
        /// emptied after every navigation and holds no entries for pages shown earlier.
        /// </summary>
        private void BrowserFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Clear the frame's back stack
            while (BrowserFrame.CanGoBack)
                BrowserFrame.RemoveBackEntry();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The bindings sit on this control, so they fire only while keyboard focus is inside it.
        /// Which tab counts as next or previous is decided by the collection.
        /// </summary>
        private void SetupKeyBindings()
        {
            // New Tab: Ctrl+T
            this.InputBindings.Add(new KeyBinding(new RelayCommand(_ => AddTab("about:blank")), Key.T, ModifierKeys.Control));

            // Close Tab: Ctrl+W
            this.InputBindings.Add(new KeyBinding(new RelayCommand(_ => CloseActiveTab()), Key.W, ModifierKeys.Control));

            // Next Tab: Ctrl+Tab
            this.InputBindings.Add(new KeyBinding(new RelayCommand(_ => _tabCollection.ActivateNextTab()), Key.Tab, ModifierKeys.Control));

            // Previous Tab: Ctrl+Shift+Tab
            this.InputBindings.Add(new KeyBinding(new RelayCommand(_ => _tabCollection.ActivatePreviousTab()), Key.Tab, ModifierKeys.Control | ModifierKeys.Shift));
        }

        #endregion
    }

    /// <summary>
    /// Simple ICommand implementation.
    /// </summary>
    public class RelayCommand : System.Windows.Input.ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            // A null canExecute means the command can always run.
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// CanExecute is never re-queried, so this event is never raised and subscriptions are
        /// discarded.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }

    /// <summary>
    /// Event args for new tab requests.
    /// </summary>
    public class NewTabEventArgs : EventArgs
    {
        /// <summary>
        /// A NewTabRequested subscriber sets this to stop the default tab from being opened.
        /// </summary>
        public bool Handled { get; set; }
    }
}
