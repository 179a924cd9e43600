/*
 * Hosts a tabbed insights page whose four tabs are text blocks picked by name. Page_Loaded, tab
 * clicks and outside callers all go through SelectTab, which swaps the selected and unselected
 * styles and then passes the tab name to LoadTabContent. The page also raises LighthouseClicked
 * and CloseRequested for its host, and spins the lighthouse icon on each click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Net.Http;
using Newtonsoft.Json;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio
{
    public partial class AIInsightsPage : Page
    {
        public event EventHandler LighthouseClicked;
        private TextBlock _selectedTab;
        /// <summary>
        /// Read once in Page_Loaded; when it is null, the Web tab opens first.
        /// </summary>
        private string _initialTab;

        public AIInsightsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent runs before the tab name
        /// is stored.
        /// </summary>
        public AIInsightsPage(string initialTab) : this()
        {
            _initialTab = initialTab;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Select initial tab
            string tabToSelect = _initialTab ?? "web";
            SelectTab(tabToSelect);
        }

        private void Tab_Click(object sender, MouseButtonEventArgs e)
        {
            var clickedTab = sender as TextBlock;
            if (clickedTab == null) return;
            // The clicked block's visible text is used as the tab name, so it must match one of
            // the names in SelectTab, ignoring case.
            SelectTab(clickedTab.Text);
        }

        public void SelectTab(string tabName)
        {
            TextBlock tabToSelect = null;
            // Matching ignores case, and any unknown name falls back to the Web tab; a null name
            // throws here.
            switch (tabName.ToLower())
            {
                case "web": tabToSelect = txtWeb; break;
                case "email": tabToSelect = txtEmail; break;
                case "chat": tabToSelect = txtChat; break;
                case "images": tabToSelect = txtImages; break;
                default: tabToSelect = txtWeb; break;
            }

            // Selecting the tab that is already current returns early, so its content is not
            // loaded again.
            if (_selectedTab == tabToSelect) return;

            // Update styles
            if (_selectedTab != null)
                _selectedTab.Style = (Style)FindResource("UnselectedTab");

            _selectedTab = tabToSelect;
            _selectedTab.Style = (Style)FindResource("SelectedTab");

            // Load page
            LoadTabContent(tabName.ToLower());
        }

        private void LoadTabContent(string tabName)
        {
        }

        // Lighthouse button animation
        private void Lighthouse_Click(object sender, RoutedEventArgs e)
        {
            ControlBox.ShowWindowSwitcherAt(btnLighthouse);
            LighthouseClicked?.Invoke(this, EventArgs.Empty);

            // Each click restarts the spin from 0 to 360 degrees over 0.6 seconds, even if the
            // previous spin has not finished.
            var spinAnim = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(0.6))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };
            LighthouseRotation.BeginAnimation(RotateTransform.AngleProperty, spinAnim);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CloseRequested;
    }
}
