using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using TelmeTo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Automation;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;


namespace EllaFen
{
    /// <summary>
    /// Interaction logic for BrowserToolBarOverlay.xaml
    /// </summary>
    ///
    public partial class BrowserToolBarOverlay : UserControl
    {
        /// <summary>
        /// Held as a string so the tabs badge binds to it directly; defaults to "0".
        /// </summary>
        public static readonly DependencyProperty TabCountProperty =
            DependencyProperty.Register(nameof(TabCount), typeof(string), typeof(BrowserToolBarOverlay), new PropertyMetadata("0"));

        public string TabCount
        {
            get => (string)GetValue(TabCountProperty);
            set => SetValue(TabCountProperty, value);
        }

        public enum Modes
        {
            FirstNavigate,
            Navigate,
            Share,
            Browse
        }
        private Modes _Mode;
        private bool _Visible = false;
        private bool justClearedUrl = false; // Flag to prevent repopulation after clear button click
        private bool isSelectingFromSuggestions = false;
        private bool suppressTextChanged = false;
        private System.Windows.Threading.DispatcherTimer suggestionDebounceTimer;
        private string pendingSuggestionSearch;

        public BrowserToolBarOverlay()
        {
            InitializeComponent();
            Mode = BrowserToolBarOverlay.Modes.FirstNavigate;
            MitarenBrowserLog.LogEntry("BrowserToolBarOverlay initialized");
            MitarenBrowserLog.LogEntry($"NavigationPanel null check: {NavigationPanel == null}");
            MitarenBrowserLog.LogEntry($"UrlTextBox null check: {UrlTextBox == null}");

            // Monitor Opacity changes to Toolbar
            var opacityDescriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(
        UIElement.OpacityProperty, typeof(BrowserToolBarOverlay));
            opacityDescriptor?.AddValueChanged(this, OnOpacityChanged);
        }

        private void OnOpacityChanged(object sender, EventArgs e)
        {
            MitarenBrowserLog.LogEntry($"Toolbar opacity changed to {this.Opacity} - NavigationPanel stays visible");
        } //endof OnOpacityChanged

        public Modes Mode
        {
            get
            {
                return _Mode;
            }
            set
            {
                MitarenBrowserLog.LogEntry($"BrowserToolBarOverlay.Mode being set to: {value} (was: {_Mode})");
                _Mode = value;
                txtMode.Text = value.ToString();
                // Visibility is set before ShowNavigationPanelAnimated so the panel is laid out
                // when its animation starts; only Share shows XPanel and only FirstNavigate shows
                // the close button.
                switch (value)
                {
                    case Modes.FirstNavigate:
                        BrowserToolbarOverlay.Visibility = Visibility.Hidden;
                        SlidePanel.Visibility = Visibility.Hidden;
                        XPanel.Visibility = Visibility.Hidden;
                        CloseNavigateButton.Visibility = Visibility.Visible;
                        break;
                    case Modes.Navigate:
                        BrowserToolbarOverlay.Visibility = Visibility.Visible;
                        SlidePanel.Visibility = Visibility.Visible;
                        XPanel.Visibility = Visibility.Hidden;
                        CloseNavigateButton.Visibility = Visibility.Hidden;
                        ShowNavigationPanelAnimated();
                        break;
                    case Modes.Share:
                        BrowserToolbarOverlay.Visibility = Visibility.Visible;
                        SlidePanel.Visibility = Visibility.Visible;
                        XPanel.Visibility = Visibility.Visible;
                        CloseNavigateButton.Visibility = Visibility.Hidden;
                        ShowNavigationPanelAnimated();
                        break;
                    case Modes.Browse:
                        BrowserToolbarOverlay.Visibility = Visibility.Visible;
                        SlidePanel.Visibility = Visibility.Visible;
                        XPanel.Visibility = Visibility.Hidden;
                        CloseNavigateButton.Visibility = Visibility.Hidden;
                        ShowNavigationPanelAnimated();  // Browse button also shows the URL/search panel
                        break;
                }

            }
        } //endof Modes

        public bool Visible
        {
            set
            {
                // Repeated values are ignored so an unchanged state does not restart the
                // animation; height runs between 0 and 69 over 340 ms.
                if (_Visible == value) return;
                Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, 340));
                DoubleAnimation animation;
                if (value)
                {
                    animation = new DoubleAnimation(0, 69, duration);
                }
                else
                {
                    animation = new DoubleAnimation(69, 0, duration);
                }
                this.ToolBar.BeginAnimation(HeightProperty, animation);
                _Visible = value;
            }
        } //endof Visible

        public void ShowMitarenMenu(bool show = true)
        {
            if (!show)
            {
                MitarenMenu.Visibility = Visibility.Hidden;
                return;
            }
            MitarenMenu.Visibility = Visibility.Visible;
        } //endof ShowMitarenMenu

        public void ToggleMitarenMenu()
        {
            ShowMitarenMenu(MitarenMenu.Visibility != Visibility.Visible);
        } //endof ToggleMitarenMenu

        public void OnOverlayEvent(string strEvent, object param)
        {
            try
            {
                // Menu and share are handled locally before the event is forwarded, so listeners
                // see the new state; a listener that throws shows a message box rather than
                // propagating.
                switch (strEvent.ToLower())
                {
                    case "menu":
                        ToggleMitarenMenu();
                        break;
                    case "share":
                        Mode = Modes.Share;
                        break;
                }
                if (OverlayEvent != null) OverlayEvent(strEvent, param);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "error");
            }
        } //endof OnOverlayEvent

        public event OverlayEventHandler OverlayEvent;

        private void Lighthouse_Click(object sender, RoutedEventArgs e)
        {
            OnOverlayEvent("lighthouse", null);
        }

        /// <summary>Spins the lighthouse icon 360 degrees to show the tape has been saved.</summary>
        public void SpinLighthouse()
        {
            var spin = new DoubleAnimation(0, 360, (Duration)TimeSpan.FromSeconds(0.6))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };
            LighthouseRotation.BeginAnimation(RotateTransform.AngleProperty, spin);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            MitarenBrowserLog.LogEntry($"Button_Click: sender={sender?.GetType().Name}, Uid={btn?.Uid}");

            // If overlay is hidden, show it first instead of triggering button action
            if (this.Opacity <= 0.18)
            {
                this.Opacity = 1.0;
                return;
            }

            string uid = btn.Uid;
            MitarenBrowserLog.LogEntry($"Button_Click: Processing Uid={uid}");

            // Set active button indicator on the toolbar button
            if (uid != null && ModeButtons.Any(mb => mb != null && string.Equals(mb.Uid, uid, StringComparison.OrdinalIgnoreCase)))
            {
                SetActiveButton(uid);
            }

            // "history" is compared ignoring case; the other Uids below match only exactly as
            // written.
            if (uid != null && uid.ToLower() == "history")
            {
                MitarenBrowserLog.LogEntry("Toggling Navigation Panel");
                ToggleNavigationPanel();
            }
            else if (uid == "closeurlpanel")
            {
                MitarenBrowserLog.LogEntry("Closing overlay, showing tabs");
                OnOverlayEvent("closeoverlay", null);
            }
            else if (uid == "navigateto")
            {
                MitarenBrowserLog.LogEntry("Navigating to URL from textbox");
                OnOverlayEvent("go", UrlTextBox.Text);
            }
            else if (uid == "fullhistory")
            {
                MitarenBrowserLog.LogEntry("Opening full history");
                OnOverlayEvent("history", btn);
            }
            else if (uid == "favorites")
            {
                MitarenBrowserLog.LogEntry("Opening favorites");
                OnOverlayEvent("favorites", btn);
            }
            else if (uid == "togglecompacttabs")
            {
                MitarenBrowserLog.LogEntry("Toggling compact tabs");
                OnOverlayEvent("togglecompacttabs", btn);
            }
            else
            {
                MitarenBrowserLog.LogEntry($"Calling OnOverlayEvent for {uid}");
                // Any other Uid, including back, forward, tabs and share, is forwarded unchanged
                // to the host.
                OnOverlayEvent(uid, btn);
            }
        } //endof Button_Click

        /// <summary>
        /// Toggle the URL/search bar (NavigationPanel) — URL textbox focus follows.
        /// </summary>
        public void ToggleNavigationPanel()
        {
            MitarenBrowserLog.LogEntry($"ToggleNavigationPanel called");

            // Null checks
            if (NavigationPanel == null || UrlTextBox == null)
            {
                MitarenBrowserLog.LogEntry($"ERROR: NavigationPanel or UrlTextBox is null!");
                return;
            }

            // Toggle URL textbox focus
            if (UrlTextBox.IsFocused)
            {
                // Already focused, remove focus
                MitarenBrowserLog.LogEntry($"ToggleNavigationPanel: Removing focus from URL textbox");
                Keyboard.ClearFocus();
            }
            else
            {
                // Not focused, focus it and select all text
                MitarenBrowserLog.LogEntry($"ToggleNavigationPanel: Focusing URL textbox");
                UrlTextBox.Focus();
                // Position caret at start; select all only if there's content
                if (!string.IsNullOrEmpty(UrlTextBox.Text))
                    UrlTextBox.SelectAll();
                else
                    UrlTextBox.CaretIndex = 0;
            }
        } //endof ToggleNavigationPanel

        /// <summary>
        /// Quick show animation for navigation panel (0.3 seconds)
        /// </summary>
        private void ShowNavigationPanelAnimated()
        {
            MitarenBrowserLog.LogEntry($"ShowNavigationPanelAnimated called");

            // The shape expected is a Border holding a TransformGroup whose first child is a
            // ScaleTransform; any other shape skips the animation silently.
            if (!(NavigationPanel.Children[0] is Border navBorder))
            {
                return;
            }
            if (!(navBorder.RenderTransform is TransformGroup transformGroup) || transformGroup.Children.Count == 0)
            {
                return;
            }
            if (!(transformGroup.Children[0] is ScaleTransform scaleTransform))
            {
                return;
            }

            // Clear any running scale/opacity animations
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            navBorder.BeginAnimation(Border.OpacityProperty, null);

            // Clear running opacity animations on the child grids
            if (navBorder.Child is DockPanel dockPanel)
            {
                foreach (var child in dockPanel.Children)
                {
                    if (child is Grid grid)
                    {
                        grid.BeginAnimation(Grid.OpacityProperty, null);
                    }
                }
            }

            // Make visible
            NavigationPanel.Visibility = Visibility.Visible;
            MitarenBrowserLog.LogEntry($"NavigationPanel.Visibility set to Visible");

            // Animate scale from 0 to 1 and opacity from 0 to 1
            var scaleAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            var opacityAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };


            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimation);
            navBorder.BeginAnimation(Border.OpacityProperty, opacityAnimation);

            // Animate child controls' opacity
            if (navBorder.Child is DockPanel contentPanel && contentPanel.Children.Count > 0)
            {
                foreach (var child in contentPanel.Children)
                {
                    if (child is Grid navGrid)
                    {
                        MitarenBrowserLog.LogEntry($"Animating URL Grid opacity");
                        // The same animation object is shared by the border and each child grid,
                        // so they fade together over 300 ms.
                        navGrid.BeginAnimation(Grid.OpacityProperty, opacityAnimation);
                    }
                }
            }
        } //endof ShowNavigationPanelAnimated

        /// <summary>
        /// No-op: the URL bar always stays visible.
        /// </summary>
        private void HideNavigationPanelAnimated()
        {
            MitarenBrowserLog.LogEntry($"HideNavigationPanelAnimated called — no-op (URL bar always visible)");
        } //endof HideNavigationPanelAnimated

        /// <summary>
        /// Returns true if the URL TextBox currently has keyboard focus.
        /// Used by ToolbarGlowManager to avoid stealing focus when the user
        /// is already typing in the URL/search bar.
        /// </summary>
        public bool IsUrlTextBoxFocused => UrlTextBox != null && UrlTextBox.IsFocused;

        /// <summary>
        /// Get current URL text from the URL textbox
        /// </summary>
        /// <returns>Current URL text, or empty string if not available</returns>
        public string GetUrlText()
        {
            return UrlTextBox?.Text ?? string.Empty;
        }

        /// <summary>
        /// Check if the More Options popup overlay is currently visible (sticky)
        /// </summary>
        public bool IsMoreOptionsOpen => MoreOptionsPopup != null && MoreOptionsPopup.IsOpen;

        public void SetToolbarPinned(bool pinned)
        {
        } //endof SetToolbarPinned

        /// <summary>
        /// Called when URL textbox gets focus - position caret at beginning and select all text
        /// </summary>
        private void UrlTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // CRITICAL: Don't repopulate URL if Clear button was just clicked
            if (justClearedUrl)
            {
                MitarenBrowserLog.LogEntry($"UrlTextBox_GotFocus: Skipping repopulation - URL was just cleared");
                justClearedUrl = false;
                // Just position caret, don't select anything since the text is already cleared
                UrlTextBox.CaretIndex = 0;
                return;
            }

            // Always refresh URL from DataContext each time focus is gained
            // This ensures new pages show up when gaining focus after opening new tab
            if (this.DataContext != null)
            {
                // The page URL is read by reflection from any DataContext that has a string
                // property named Url; other contexts leave the text as it is.
                var urlProp = this.DataContext.GetType().GetProperty("Url");
                if (urlProp != null)
                {
                    string currentPageUrl = urlProp.GetValue(this.DataContext) as string;
                    // A blank page empties the box so the placeholder shows; any other non-empty
                    // URL replaces differing text.
                    if (!string.IsNullOrEmpty(currentPageUrl) && currentPageUrl != "about:blank")
                    {
                        // Update text to current page URL
                        if (UrlTextBox.Text != currentPageUrl)
                        {
                            UrlTextBox.Text = currentPageUrl;
                            UrlTextBox.CaretIndex = 0;
                            UrlTextBox.ScrollToHome();
                            UrlTextBox.SelectAll();
                        }
                    }
                    else if (currentPageUrl == "about:blank")
                    {
                        // New tab - clear the text so placeholder shows
                        UrlTextBox.Text = string.Empty;
                        UrlTextBox.CaretIndex = 0;
                    }
                }
            }

            // Position caret at beginning and select all text for easy replacement
            if (!string.IsNullOrEmpty(UrlTextBox.Text))
            {
                UrlTextBox.CaretIndex = 0;
                UrlTextBox.ScrollToHome();
                UrlTextBox.SelectAll();
            }
            else
            {
                // Empty - just position caret at beginning
                UrlTextBox.CaretIndex = 0;
            }
        } //endof UrlTextBox_GotFocus

        private void UrlTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter navigates to the raw text even when it is empty or not a URL; the host decides
            // what to do with it.
            if (e.Key == Key.Return)
            {
                OnOverlayEvent("go", UrlTextBox.Text);
                Keyboard.ClearFocus(); // Close URL popover after search
            }
            else if (e.Key == Key.Escape)
            {
                Keyboard.ClearFocus(); // Close URL popover on escape
            }
        } //endof UrlTextBox_KeyDown

        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {
        } //endof OptionsButton_Click

        private void MoreOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            // If overlay is hidden, show it first
            if (this.Opacity <= 0.18)
            {
                this.Opacity = 1.0;
            }
            // The popup toggles on each click and closes on an outside click because StaysOpen is
            // false.
            MoreOptionsPopup.IsOpen = !MoreOptionsPopup.IsOpen;
        } //endof MoreOptionsButton_Click

        private void MoreOptionsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn)) return;
            MoreOptionsPopup.IsOpen = false;
            OnOverlayEvent(btn.Uid, btn);
        } //endof MoreOptionsMenuItem_Click

        /// <summary>
        /// URL dropdown menu items (copy / clear / paste)
        /// </summary>
        private void UrlMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn)) return;

            // The options popup closes before the action so paste and clear focus the text box
            // with no popup over it.
            MoreOptionsPopup.IsOpen = false;

            switch (btn.Uid)
            {
                case "copyurl":
                    if (UrlTextBox != null && !string.IsNullOrEmpty(UrlTextBox.Text))
                    {
                        System.Windows.Clipboard.SetText(UrlTextBox.Text);
                    }
                    break;
                case "clearurl":
                    ClearUrlButton_Click(sender, e);
                    break;
                case "pasteurl":
                    if (UrlTextBox != null && System.Windows.Clipboard.ContainsText())
                    {
                        // Uses the clear flag so the GotFocus handler does not overwrite the
                        // pasted text with the current page URL.
                        justClearedUrl = true;
                        // This path pastes the trimmed clipboard text as is, unlike the paste
                        // button, which extracts a URL first.
                        UrlTextBox.Text = System.Windows.Clipboard.GetText().Trim();
                        UrlTextBox.CaretIndex = UrlTextBox.Text.Length;
                        UrlTextBox.Focus();
                    }
                    break;
            }
        } //endof UrlMenuItemClick

        /// <summary>
        /// Zoom menu items (zoom in / out / fit) — bubble up to WebBrowserWindow as overlay events
        /// </summary>
        private void ZoomMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn)) return;
            OnOverlayEvent(btn.Uid, btn);
        } //endof ZoomMenuItem_Click

        /// <summary>
        /// Update the zoom level text displayed between the zoom buttons
        /// </summary>
        public void UpdateZoomLevel(int zoomPercent)
        {
            if (ZoomLevelText != null)
            {
                ZoomLevelText.Text = zoomPercent.ToString() + "%";
            }
        } //endof UpdateZoomLevel

        /// <summary>
        /// Update unviewed packages count displayed in the overlay
        /// </summary>
        public void UpdateFolderCounts(int nNew, int nFlagged, int nQueued)
        {
            // Only the new count is shown; the flagged and queued counts are accepted but not
            // displayed.
            txtUnviewedPackages.Text = nNew.ToString();
        } //endof UpdateFolderCounts

        /// <summary>
        /// Set URL in the toolbar's URL text box
        /// </summary>
        public void SetUrl(string url)
        {
            if (UrlTextBox == null) return;
            // Suppression stops programmatic URL updates from opening the suggestion popup;
            // finally restores it even if a write throws.
            suppressTextChanged = true;
            try
            {
                // Special handling for mitaren:// URLs
                if (!string.IsNullOrEmpty(url) && url.StartsWith("mitaren://", StringComparison.OrdinalIgnoreCase))
                {
                    UrlTextBox.Text = url;
                    UrlTextBox.CaretIndex = 0;
                    UrlTextBox.ScrollToHome();
                }
                // If URL is empty or about:blank or mitaren:home, clear the text box so placeholder shows
                else if (string.IsNullOrEmpty(url) || url == "about:blank" || url == "mitaren:home" || url == "mitaren:home" || url == "home")
                {
                    UrlTextBox.Text = string.Empty;
                }
                else
                {
                    UrlTextBox.Text = url;
                    UrlTextBox.CaretIndex = 0;
                    UrlTextBox.ScrollToHome();
                }
            }
            finally
            {
                suppressTextChanged = false;
            }
        } //endof SetUrl

        // Navigate/Explore are mode toggles; only treat those as buttons with an
        // indicator. Other toolbar buttons manage their own visual states.
        private Button[] ModeButtons => new[] {
            NavigateButton,
            SearchButton
        };

        /// <summary>
        /// Set the active mode button indicator.
        /// </summary>
        public void SetActiveButton(string uid)
        {
            // The active mode button gets a translucent white background; the other
            // mode buttons clear back to the default background. The Navigate button
            // label reads NAVIGATE when its mode is selected, EXPLORE otherwise.
            foreach (var btn in ModeButtons)
            {
                if (btn == null) continue;
                bool isActive = string.Equals(btn.Uid, uid, StringComparison.OrdinalIgnoreCase);
                // The active button gets a fixed translucent white; others fall back to the theme
                // brush or transparent if the resource is missing.
                btn.Background = isActive
                    ? new SolidColorBrush(Color.FromArgb(0x28, 0xFF, 0xFF, 0xFF))
                    : (TryFindResource("BrowserToolbarButtonBackground") as Brush ?? Brushes.Transparent);
            }

            // Only the Navigate Uid sets the NAVIGATE label; any other value, including Search,
            // shows EXPLORE.
            bool isNavigate = string.Equals(uid, "Navigate", StringComparison.OrdinalIgnoreCase);
            NavigateButtonLabel.Text = isNavigate ? "NAVIGATE" : "EXPLORE";
        } //endof SetActiveButton

        /// <summary>
        /// Clear the active mode button indicator (no mode selected).
        /// </summary>
        public void ClearActiveButton()
        {
            var defaultBg = TryFindResource("BrowserToolbarButtonBackground") as Brush ?? Brushes.Transparent;
            foreach (var btn in ModeButtons)
            {
                if (btn != null) btn.Background = defaultBg;
            }
            NavigateButtonLabel.Text = "EXPLORE";
        } //endof ClearActiveButton

        /// <summary>
        /// No-op; the search button no longer glows.
        /// </summary>
        public void SetSearchButtonGlow(bool glow)
        {
        } //endof SetSearchButtonGlow

        /// <summary>
        /// Hide the tabs button while the tab overview is open and show it otherwise.
        /// </summary>
        public void SetTabsToggleState(bool tabsOpen)
        {
            if (TabsIcon == null || TabsCloseIcon == null) return;

            // The count badge on the tabs button is meaningless while the tab
            // overview is open (you can see the tabs directly), so hide the
            // button entirely instead of swapping to an X icon.
            TabsToggleButton.Visibility = tabsOpen ? Visibility.Hidden : Visibility.Visible;
            TabsCloseIcon.Visibility = Visibility.Hidden;
            TabsToggleButton.ToolTip = tabsOpen ? "Close Tabs" : "Show Tabs";
        } //endof SetTabsToggleState

        /// <summary>
        /// Shows or hides the new-search (magnifier) button.
        /// Called when a New Search tab is created or destroyed.
        /// </summary>
        public void SetNewSearchButtonVisible(bool visible)
        {
            if (NewSearchButton != null)
                NewSearchButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        } //endof SetNewSearchButtonVisible

        /// <summary>
        /// Enable web-viewing-specific toolbar buttons (refresh, favorite, share, review, report, rate, info)
        /// Called when user is viewing web content (not browse, not search)
        /// </summary>
        public void ShowWebViewButtons()
        {
            if (RefreshButton != null) RefreshButton.IsEnabled = true;
            if (FavoriteButton != null) FavoriteButton.IsEnabled = true;
            if (ShareButton != null) ShareButton.IsEnabled = true;
            if (ReviewButton != null) ReviewButton.IsEnabled = true;
            if (ReportButton != null) ReportButton.IsEnabled = true;
            if (RateButton != null) RateButton.IsEnabled = true;
            if (InfoButton != null) InfoButton.IsEnabled = true;
            // Clear active mode button when viewing webpage
            ClearActiveButton();
        }

        /// <summary>
        /// Disable web-viewing-specific toolbar buttons - used when transitioning to browse/search mode
        /// </summary>
        public void HideWebViewButtons()
        {
            if (RefreshButton != null) RefreshButton.IsEnabled = false;
            if (FavoriteButton != null) FavoriteButton.IsEnabled = false;
            if (ShareButton != null) ShareButton.IsEnabled = false;
            if (ReviewButton != null) ReviewButton.IsEnabled = false;
            if (ReportButton != null) ReportButton.IsEnabled = false;
            if (RateButton != null) RateButton.IsEnabled = false;
            if (InfoButton != null) InfoButton.IsEnabled = false;
        }

        /// <summary>
        /// Update BackButton and ForwardButton enabled state based on WebView2 navigation history
        /// </summary>
        public void UpdateButtonStates(bool canGoBack, bool canGoForward)
        {
            if (BackButton != null) BackButton.IsEnabled = canGoBack;
            if (ForwardButton != null) ForwardButton.IsEnabled = canGoForward;
        } //endof UpdateButtonStates

        private void UrlTextBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Minimal handling - WPF TextBox should handle drag naturally
        } //endof UrlTextBox_PreviewMouseMove

        private void MicButton_Click(object sender, RoutedEventArgs e)
        {
            OnOverlayEvent("mic", null);
        } //endof MicButton_Click

        /// <summary>
        /// Set URL text in the address bar and optionally navigate.
        /// Used by auto-URL-paste to populate the address bar.
        /// </summary>
        public void SetUrlText(string text, bool navigate = false)
        {
            if (UrlTextBox == null) return;
            // text must not be null, since its length sets the caret; the "go" event is raised
            // only after suppression ends.
            suppressTextChanged = true;
            try
            {
                UrlTextBox.Text = text;
                UrlTextBox.CaretIndex = text.Length;
            }
            finally
            {
                suppressTextChanged = false;
            }
            if (navigate) OnOverlayEvent("go", text);
        } //endof SetUrlText

        private void ClearUrlButton_Click(object sender, RoutedEventArgs e)
        {
            MitarenBrowserLog.LogEntry($"ClearUrlButton_Click - HANDLER CALLED!");
            try
            {
                if (UrlTextBox != null)
                {
                    MitarenBrowserLog.LogEntry($"UrlTextBox.Text before clear: '{UrlTextBox.Text}'");
                    MitarenBrowserLog.LogEntry($"UrlTextBox.IsReadOnly: {UrlTextBox.IsReadOnly}");
                    MitarenBrowserLog.LogEntry($"UrlTextBox.IsEnabled: {UrlTextBox.IsEnabled}");
                    // Set flag FIRST so GotFocus won't repopulate
                    justClearedUrl = true;
                    UrlTextBox.Clear();
                    UrlTextBox.Text = ""; // Also set directly
                    MitarenBrowserLog.LogEntry($"UrlTextBox.Text after clear: '{UrlTextBox.Text}'");
                    UrlTextBox.Focus();
                    // Position cursor at start
                    UrlTextBox.Select(0, 0);
                    UrlTextBox.CaretIndex = 0;
                }
                else
                {
                    MitarenBrowserLog.LogEntry($"UrlTextBox is NULL!");
                }
            }
            catch (Exception ex)
            {
                MitarenBrowserLog.LogEntry($"Error clearing URL: {ex.Message}");
            }
        } //endof ClearUrlButton_Click

        /// <summary>
        /// Handle double-click on URL textbox - select all text
        /// </summary>
        private void UrlTextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            UrlTextBox.SelectAll();
            e.Handled = true;
        } //endof UrlTextBox_MouseDoubleClick

        /// <summary>
        /// Handle click on URL textbox - focus on first click
        /// </summary>
        private void UrlTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The first click only focuses the box and is consumed, so GotFocus can select the
            // whole URL without the click moving the caret.
            if (UrlTextBox != null && !UrlTextBox.IsKeyboardFocusWithin)
            {
                UrlTextBox.Focus();
                e.Handled = true;
            }
        } //endof UrlTextBox_PreviewMouseLeftButtonDown
        private void PasteUrlButton_Click(object sender, RoutedEventArgs e)
        {
            // Paste a URL from the clipboard into the address bar
            try
            {
                // No text on the clipboard, no URL found or any clipboard error all end in a beep
                // and leave the box unchanged.
                if (!System.Windows.Clipboard.ContainsText())
                {
                    System.Media.SystemSounds.Beep.Play();
                    return;
                }
                string clipboardText = System.Windows.Clipboard.GetText().Trim();
                // Try to extract a URL from the clipboard text
                string url = ExtractUrlFromText(clipboardText);
                if (url != null)
                {
                    // Suppression keeps this write from opening suggestions; unlike SetUrl it has
                    // no finally, so an exception here would leave the flag set.
                    suppressTextChanged = true;
                    UrlTextBox.Text = url;
                    suppressTextChanged = false;
                    UrlTextBox.CaretIndex = url.Length;
                    UrlTextBox.Focus();
                }
                else
                {
                    System.Media.SystemSounds.Beep.Play();
                }
            }
            catch
            {
                System.Media.SystemSounds.Beep.Play();
            }
        } //endof PasteUrlButton_Click

        private void CancelNavigationButton_Click(object sender, RoutedEventArgs e)
        {
            // Refresh the current page to stop loading
            OnOverlayEvent("refresh", null);
            HideUrlBarLoadingIndicators();
        } //endof CancelNavigationButton_Click

        /// <summary>
        /// No-op; the URL bar shows no loading indicators.
        /// </summary>
        public void ShowUrlBarLoadingIndicators()
        {
        } //endof ShowUrlBarLoadingIndicators

        /// <summary>
        /// No-op; the URL bar shows no loading indicators.
        /// </summary>
        public void HideUrlBarLoadingIndicators()
        {
        } //endof HideUrlBarLoadingIndicators

        /// <summary>
        /// Extract a URL from text that may contain a URL embedded in other content.
        /// Returns null if no valid HTTP/HTTPS/FTP URL is found.
        /// </summary>
        private string ExtractUrlFromText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            // Quick check: if the text itself is a valid absolute URL, use it directly
            if (Uri.TryCreate(text, UriKind.Absolute, out var directUri))
            {
                // Only http, https and ftp count; an absolute URI with another scheme falls
                // through to the token search.
                if (directUri.Scheme == "http" || directUri.Scheme == "https" || directUri.Scheme == "ftp")
                    return text;
            }

            // Split on whitespace and common delimiters and test each candidate
            var candidates = text.Split(new[] { ' ', '\t', '\r', '\n', '"', '<', '>', '\'', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var candidate in candidates)
            {
                // Strip trailing punctuation that's unlikely to be part of a URL
                var cleaned = candidate.TrimEnd(',', '.', ';', '!', '?');
                if (Uri.TryCreate(cleaned, UriKind.Absolute, out var uri))
                {
                    if (uri.Scheme == "http" || uri.Scheme == "https" || uri.Scheme == "ftp")
                        return cleaned;
                }
            }

            // Fallback: try treating the text as a domain/URL without scheme
            if (text.Contains('.') && !text.Contains(' '))
            {
                var withScheme = "https://" + text;
                if (Uri.TryCreate(withScheme, UriKind.Absolute, out _))
                    return withScheme;
            }

            return null;
        } //endof ExtractUrlFromText

        /// <summary>
        /// The clear button and Go are driven by non-blank text, so whitespace alone hides clear
        /// and disables Go.
        /// </summary>
        private void UrlTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Show/hide clear and go buttons based on whether text exists
            bool hasText = !string.IsNullOrWhiteSpace(UrlTextBox.Text);
            if (ClearUrlButton != null)
                ClearUrlButton.Visibility = hasText ? Visibility.Visible : Visibility.Collapsed;
            if (GoButton != null)
                GoButton.IsEnabled = hasText;

            // The button visibility update above runs even for programmatic text changes; only the
            // suggestion lookup is skipped while SetUrl, SetUrlText, PasteUrlButton_Click or
            // SelectSuggestion write the text.
            if (suppressTextChanged) return;
            string text = UrlTextBox.Text;
            // Fewer than two non-blank characters closes the popup and cancels any pending lookup,
            // so a single keystroke never searches history.
            if (string.IsNullOrWhiteSpace(text) || text.Length < 2 || isSelectingFromSuggestions)
            {
                suggestionDebounceTimer?.Stop();
                UrlAutocompletePopup.IsOpen = false;
                return;
            }

            // Only the latest text is kept; each keystroke restarts the 150 ms timer, so typing
            // "goo" quickly runs one lookup for "goo" instead of three.
            pendingSuggestionSearch = text;
            if (suggestionDebounceTimer == null)
            {
                // The timer is created lazily on first use with Input priority and reused
                // afterwards, so its Tick handler is attached exactly once.
                suggestionDebounceTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Input)
                {
                    Interval = TimeSpan.FromMilliseconds(150)
                };
                suggestionDebounceTimer.Tick += SuggestionDebounceTimer_Tick;
            }
            suggestionDebounceTimer.Stop();
            suggestionDebounceTimer.Start();
        } //endof UrlTextBox_TextChanged

        private void SuggestionDebounceTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so each debounce window fires once; the checks are
            // repeated because a suggestion may have been picked while the timer was pending.
            suggestionDebounceTimer.Stop();
            var text = pendingSuggestionSearch;
            if (string.IsNullOrWhiteSpace(text) || text.Length < 2 || isSelectingFromSuggestions) { UrlAutocompletePopup.IsOpen = false; return; }
            var suggestions = GetUrlSuggestions(text);
            if (suggestions.Count > 0)
            {
                UrlSuggestionsListBox.ItemsSource = suggestions;
                UrlAutocompletePopup.IsOpen = true;
            }
            else
            {
                UrlAutocompletePopup.IsOpen = false;
            }
        } //endof SuggestionDebounceTimer_Tick

        private static bool ContainsIgnoreCase(string haystack, string needle)
        {
            return haystack != null && haystack.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private List<WebPageData> GetUrlSuggestions(string searchText)
        {
            var results = new List<WebPageData>();
            // Case-insensitive set of URLs already added, so a cached site that also appears in
            // history is listed once.
            var seenUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var allHistory = MitarenBrowserWindow.BrowserHistory?.History;
            if (allHistory != null)
            {
                // History entries match on URL or title, most visited first and most recent among
                // ties, capped at eight.
                var historyUrlMatches = allHistory
                    .Where(h => h.Url != null && h.Url != "about:blank" &&
                                (ContainsIgnoreCase(h.Url, searchText) || ContainsIgnoreCase(h.Title, searchText)))
                    .OrderByDescending(h => h.VisitCount)
                    .ThenByDescending(h => h.LastVisit)
                    .Take(8);
                foreach (var item in historyUrlMatches)
                {
                    results.Add(item);
                    seenUrls.Add(item.Url);
                }
            }

            // Cached sites only fill the slots left after history; with five history hits, at most
            // three cached entries are added.
            if (results.Count < 8)
            {
                var bookmarkMatches = MitarenBrowserWindow.DnsCache
                    .Where(kv => kv.Value && ContainsIgnoreCase(kv.Key, searchText))
                    .Select(kv => "https://" + kv.Key)
                    .Where(url => !seenUrls.Contains(url))
                    .Take(8 - results.Count);
                foreach (var url in bookmarkMatches)
                {
                    // The title of a cached-site suggestion is the host of the built URL, since no
                    // page title is stored for it.
                    results.Add(new WebPageData { Url = url, Title = new Uri(url).Host });
                    seenUrls.Add(url);
                }
            }

            return results;
        } //endof GetUrlSuggestions

        private void UrlTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Arrow, Enter, Escape and Tab are taken over only while the suggestions are shown;
            // otherwise they reach the text box and UrlTextBox_KeyDown.
            if (!UrlAutocompletePopup.IsOpen)
                return;

            var listBox = UrlSuggestionsListBox;

            switch (e.Key)
            {
                case Key.Down:
                    // Down from no selection goes to the first item; Down on the last item stays
                    // there.
                    if (listBox.SelectedIndex < listBox.Items.Count - 1)
                        listBox.SelectedIndex++;
                    else if (listBox.SelectedIndex == -1 && listBox.Items.Count > 0)
                        listBox.SelectedIndex = 0;
                    listBox.ScrollIntoView(listBox.SelectedItem);
                    e.Handled = true;
                    break;

                case Key.Up:
                    if (listBox.SelectedIndex > 0)
                        listBox.SelectedIndex--;
                    else if (listBox.SelectedIndex == 0)
                        listBox.SelectedIndex = -1;
                    if (listBox.SelectedItem != null)
                        listBox.ScrollIntoView(listBox.SelectedItem);
                    e.Handled = true;
                    break;

                case Key.Return:
                    // Enter with no highlighted suggestion is left unhandled, so
                    // UrlTextBox_KeyDown navigates to the typed text instead.
                    if (listBox.SelectedItem is WebPageData selectedItem)
                    {
                        SelectSuggestion(selectedItem);
                        e.Handled = true;
                    }
                    break;

                case Key.Escape:
                    UrlAutocompletePopup.IsOpen = false;
                    e.Handled = true;
                    break;

                case Key.Tab:
                    if (listBox.SelectedItem is WebPageData tabItem)
                    {
                        SelectSuggestion(tabItem);
                        e.Handled = true;
                    }
                    break;
            }
        } //endof UrlTextBox_PreviewKeyDown

        private void UrlTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            suggestionDebounceTimer?.Stop();
            // Closing is deferred at Background priority so a click that moved focus into the
            // suggestions list is seen first; the popup stays open while the mouse is over the
            // list or focus has come back.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!UrlSuggestionsListBox.IsMouseOver && !UrlTextBox.IsFocused)
                {
                    UrlAutocompletePopup.IsOpen = false;
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        } //endof UrlTextBox_LostFocus

        private void UrlDropdownButton_Click(object sender, RoutedEventArgs e)
        {
            // A second click on the dropdown button closes the popup rather than refilling it.
            if (UrlAutocompletePopup.IsOpen)
            {
                UrlAutocompletePopup.IsOpen = false;
                return;
            }
            // Show recent history as dropdown suggestions
            var history = MitarenBrowserWindow.BrowserHistory?.History;
            if (history != null)
            {
                // The dropdown shows the fifteen most recent pages regardless of what is typed;
                // blank-page entries are skipped.
                var recentItems = history
                    .Where(h => h.Url != null && h.Url != "about:blank")
                    .OrderByDescending(h => h.LastVisit)
                    .Take(15)
                    .ToList();
                if (recentItems.Count > 0)
                {
                    UrlSuggestionsListBox.ItemsSource = recentItems;
                    UrlAutocompletePopup.IsOpen = true;
                }
            }
        } //endof UrlDropdownButton_Click

        /// <summary>
        /// Handle single click on history URL - navigate and collapse panel
        /// </summary>
        private void UrlSuggestionsListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Find the ListBoxItem that was clicked
            var originalSource = e.OriginalSource as FrameworkElement;
            // Walks up from the clicked element, logical parent first and visual parent otherwise,
            // until a ListBoxItem is found or the tree runs out.
            while (originalSource != null && !(originalSource is ListBoxItem))
                originalSource = originalSource.Parent as FrameworkElement ?? VisualTreeHelper.GetParent(originalSource) as FrameworkElement;
            var item = originalSource as ListBoxItem;

            if (item != null)
            {
                var pageData = item.Content as WebPageData;
                if (pageData != null)
                {
                    // Single click - navigate immediately
                    SelectSuggestion(pageData);
                    // Marking the click handled stops the ListBox from also selecting the item
                    // after the popup has closed.
                    e.Handled = true;
                }
            }
        } //endof UrlSuggestionsListBox_PreviewMouseLeftButtonDown

        /// <summary>
        /// Selection change in URL suggestions - intentionally does nothing
        /// </summary>
        private void UrlSuggestionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Do NOT navigate here - SelectionChanged fires on every arrow-key press.
            // Navigation is handled by Enter key (KeyDown) and mouse click (PreviewMouseLeftButtonDown).
        } //endof UrlSuggestionsListBox_SelectionChanged

        /// <summary>
        /// Handle key down on suggestions list
        /// </summary>
        private void UrlSuggestionsListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var selectedItem = UrlSuggestionsListBox.SelectedItem as WebPageData;
                if (selectedItem != null)
                {
                    SelectSuggestion(selectedItem);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Escape)
            {
                UrlAutocompletePopup.IsOpen = false;
                UrlTextBox.Focus();
                e.Handled = true;
            }
        } //endof UrlSuggestionsListBox_KeyDown

        /// <summary>
        /// Select a suggestion and navigate
        /// </summary>
        private void SelectSuggestion(WebPageData page)
        {
            if (page == null || string.IsNullOrEmpty(page.Url)) return;

            // Both flags stay set while the text is written and the "go" event is raised, so
            // neither the write nor any handler reacting to the event reopens the suggestions;
            // finally clears them even if the handler throws.
            isSelectingFromSuggestions = true;
            suppressTextChanged = true;
            try
            {
                UrlTextBox.Text = page.Url;
                UrlTextBox.CaretIndex = UrlTextBox.Text.Length;
                UrlAutocompletePopup.IsOpen = false;
                OnOverlayEvent("go", page.Url);
                HideNavigationPanelAnimated();
            }
            finally
            {
                isSelectingFromSuggestions = false;
                suppressTextChanged = false;
            }
        } //endof SelectSuggestion

    } //endof BrowserToolBarOverlay
} //endof EllaFen
