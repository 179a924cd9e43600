/*
 * Lets the user choose social platforms to share to, using toggle buttons in PlatformsPanel, once
 * the post-after-publish button has switched sharing on. Before that, check changes are ignored.
 * Enabling sharing turns on every toggle, restores the saved selection, and registers each checked
 * platform with the ComposePackagePage passed in. After that, each check or uncheck saves the
 * selection and adds or removes that platform's share option on the compose page. Each toggle's
 * Uid names the platform, its ToolTip gives the display name, its Tag holds a share URL template,
 * and its Background supplies the colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EllaFen;

namespace Calrorio
{
    public partial class SocialMediaPage : Page
    {
        private ComposePackagePage _composePage;
        /// <summary>
        /// Set only by PostAfterPublish_Click and never cleared here. It gates
        /// Platform_CheckChanged and HasPendingShares.
        /// </summary>
        private bool _sharingEnabled;

        // Map platform names to their avatar images
        private static readonly Dictionary<string, string> PlatformAvatars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Instagram", "/Images/world.png" },
            { "YouTube", "/Images/youtube.png" },
            { "Vimeo", "/Images/world.png" },
            { "Twitter", "/Images/world.png" },
            { "Facebook", "/Images/facebook.png" },
            { "LinkedIn", "/Images/world.png" },
            { "Reddit", "/Images/world.png" }
        };

        public SocialMediaPage(ComposePackagePage composePackagePage)
        {
            InitializeComponent();
            _composePage = composePackagePage;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Platform_CheckChanged(object sender, RoutedEventArgs e)
        {
            // Changes made while sharing is off are neither saved nor sent to the compose page.
            if (!_sharingEnabled) return;

            SaveSelectedPlatforms();

            // Update the multishare controls to match
            var toggle = sender as ToggleButton;
            if (toggle != null)
            {
                // The add and remove paths both pass the lowercased Uid as the key, so they must
                // derive it the same way.
                string name = toggle.Uid.ToLowerInvariant();
                string displayName = toggle.ToolTip?.ToString() ?? toggle.Uid;

                if (toggle.IsChecked == true)
                {
                    string avatarUrl = GetAvatarForPlatform(toggle.Uid);
                    string color = GetColorFromBackground(toggle.Background);
                    _composePage.AddSocialMediaShareOption(name, displayName, avatarUrl, color);
                }
                else
                {
                    _composePage.RemoveSocialMediaShareOption(name);
                }
            }
        }

        /// <summary>
        /// Only direct children of PlatformsPanel that are checked ToggleButtons count, returned in
        /// panel order.
        /// </summary>
        private List<ToggleButton> GetSelectedPlatforms()
        {
            var selected = new List<ToggleButton>();
            foreach (var child in PlatformsPanel.Children)
            {
                if (child is ToggleButton toggle && toggle.IsChecked == true)
                    selected.Add(toggle);
            }
            return selected;
        }

        private void SaveSelectedPlatforms()
        {
            var selected = new List<string>();
            foreach (var child in PlatformsPanel.Children)
            {
                if (child is ToggleButton toggle && toggle.IsChecked == true)
                    selected.Add(toggle.Uid);
            }
            // Stored as comma-joined Uids, so toggles A and B give "A,B". An empty selection saves
            // an empty string, which RestoreSelectedPlatforms treats as nothing to restore.
            App.SaveUserSetting("SocialMedia_Selected", string.Join(",", selected));
        }

        private void RestoreSelectedPlatforms()
        {
            string saved = App.GetUserSetting("SocialMedia_Selected");
            if (string.IsNullOrEmpty(saved)) return;

            // Matching ignores case. Every toggle is assigned, so one missing from the saved list
            // ends up unchecked.
            var names = new HashSet<string>(saved.Split(','), StringComparer.OrdinalIgnoreCase);
            foreach (var child in PlatformsPanel.Children)
            {
                if (child is ToggleButton toggle)
                    toggle.IsChecked = names.Contains(toggle.Uid);
            }
        }

        /// <summary>
        /// Runs at most once per page, because the button is disabled and the flag is never reset.
        /// </summary>
        private void PostAfterPublish_Click(object sender, RoutedEventArgs e)
        {
            if (!_sharingEnabled)
            {
                _sharingEnabled = true;
                txtPostButton.Text = "SHARING ENABLED";
                btnPostAfterPublish.IsEnabled = false;

                // Enable all platform toggles
                foreach (var child in PlatformsPanel.Children)
                {
                    if (child is ToggleButton toggle)
                        toggle.IsEnabled = true;
                }

                // Restoring has to come before AddAllSelectedToSharedParties so the compose page
                // receives the restored set.
                RestoreSelectedPlatforms();

                // Add all restored toggles to multishare controls
                AddAllSelectedToSharedParties();

                // Bounce animation on the Share button
                var scaleXAnim = new DoubleAnimation(0.3, 1.0, TimeSpan.FromMilliseconds(400))
                {
                    EasingFunction = new ElasticEase { Oscillations = 1, Springiness = 5, EasingMode = EasingMode.EaseOut }
                };
                var scaleYAnim = new DoubleAnimation(0.3, 1.0, TimeSpan.FromMilliseconds(400))
                {
                    EasingFunction = new ElasticEase { Oscillations = 1, Springiness = 5, EasingMode = EasingMode.EaseOut }
                };

                // Both axes grow from 0.3 to full scale over 400 ms with one elastic overshoot.
                btnPostScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXAnim);
                btnPostScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleYAnim);
            }
        }

        private void AddAllSelectedToSharedParties()
        {
            var selected = GetSelectedPlatforms();
            foreach (var toggle in selected)
            {
                string name = toggle.Uid.ToLowerInvariant();
                string displayName = toggle.ToolTip?.ToString() ?? toggle.Uid;
                string avatarUrl = GetAvatarForPlatform(toggle.Uid);
                string color = GetColorFromBackground(toggle.Background);
                _composePage.AddSocialMediaShareOption(name, displayName, avatarUrl, color);
            }
        }

        /// <summary>
        /// The lookup ignores case, and any unknown platform falls back to the world image.
        /// </summary>
        private string GetAvatarForPlatform(string uid)
        {
            return PlatformAvatars.TryGetValue(uid, out string avatar) ? avatar : "/Images/world.png";
        }

        /// <summary>
        /// True only when sharing is on and at least one toggle is checked.
        /// </summary>
        public bool HasPendingShares => _sharingEnabled && GetSelectedPlatforms().Any();

        public List<string> GetSelectedPlatformNames()
        {
            return GetSelectedPlatforms()
                .Select(t => t.ToolTip?.ToString() ?? t.Uid)
                .ToList();
        }

        /// <summary>
        /// Builds one item per checked toggle by filling its Tag template, replacing $UBJECT$ and
        /// $LINK$ with URL-escaped text. For example, the subject "a b" becomes "a%20b", and a null
        /// subject or link becomes empty. Toggles with no Tag are skipped.
        /// </summary>
        public List<BrowserSearchPage.SearchItem> BuildShareItems(string subject, string link = null)
        {
            var items = new List<BrowserSearchPage.SearchItem>();
            string encodedSubject = Uri.EscapeDataString(subject ?? "");
            string encodedLink = Uri.EscapeDataString(link ?? "");

            foreach (var toggle in GetSelectedPlatforms())
            {
                string url = toggle.Tag?.ToString();
                if (string.IsNullOrEmpty(url)) continue;

                url = url.Replace("$UBJECT$", encodedSubject).Replace("$LINK$", encodedLink);
                string name = toggle.ToolTip?.ToString() ?? toggle.Uid;
                string color = GetColorFromBackground(toggle.Background);

                items.Add(new BrowserSearchPage.SearchItem
                {
                    Name = name,
                    Url = url,
                    Color = color
                });
            }
            return items;
        }

        /// <summary>
        /// A solid brush returns its colour and a gradient returns its first stop, both in WPF's
        /// "#AARRGGBB" form. Any other brush, or a gradient with no stops, returns grey "#888888".
        /// </summary>
        private string GetColorFromBackground(Brush background)
        {
            if (background is SolidColorBrush solid)
                return solid.Color.ToString();
            if (background is LinearGradientBrush gradient && gradient.GradientStops.Count > 0)
                return gradient.GradientStops[0].Color.ToString();
            return "#888888";
        }
    }
}
