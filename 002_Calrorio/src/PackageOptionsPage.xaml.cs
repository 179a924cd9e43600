/*
 * Builds the share page for a package or a channel, turning a base link into a tracked share link
 * and handing it to a chosen platform or a typed destination. Both constructors fill the identity
 * fields first, then build the base link and wire a shared UTM history, a view model and the
 * share-link control in InitShareLink. A platform tile or a custom destination URL sets source,
 * medium, campaign and content on the view model, and the view model's generated URL is what gets
 * copied, mailed, encoded into a QR image or passed to a platform's share URL. Owner pages learn
 * about finished actions only through the ButtonClicked event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Calrorio
{
    public partial class PackageOptionsPage : Page
    {
        string _strPackageID;
        string _strOwnerID;
        string _strChannel;
        /// <summary>
        /// Set by the first constructor or by the async package load; the channel constructor
        /// leaves it null, which is what later code checks to tell a channel page from a package
        /// page.
        /// </summary>
        TelmeTo.SSPackageListItem _packagelistitem;
        ShareLinkViewModel _shareLinkVM;
        /// <summary>
        /// Static, so every instance of this page shares one history, created lazily by the first
        /// InitShareLink call.
        /// </summary>
        static UtmHistory _utmHistory;
        /// <summary>
        /// Set only by ApplyCustomDestinationUrl; GoPostIt falls back to it when no platform share
        /// URL is set.
        /// </summary>
        string _destinationUrl;
        /// <summary>
        /// Outbound target for the Post, Email and Go Post It buttons; SelectPlatform and
        /// ApplyCustomDestinationUrl overwrite it, and it stays null for the QR code and unknown
        /// platforms.
        /// </summary>
        string _platformShareUrl;
        /// <summary>
        /// Holds the chosen tile's tag, "custom" after a typed destination, or null after
        /// ChangePlatform_Click.
        /// </summary>
        string _selectedPlatform;

        /// <summary>
        /// Share URL templates keyed case-insensitively by tile tag; SelectPlatform replaces {LINK}
        /// and {RAWLINK} with the escaped generated link and {SUBJECT} with the escaped subject.
        /// </summary>
        static readonly Dictionary<string, string> PlatformShareUrls = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "facebook",  "https://www.facebook.com/dialog/feed?app_id=YOUR_FACEBOOK_APP_ID&display=popup&link={LINK}" },
            { "reddit",    "https://www.reddit.com/submit?url={LINK}&title={SUBJECT}" },
            { "twitter",   "https://twitter.com/intent/tweet?text={SUBJECT}&url={LINK}" },
            { "linkedin",  "https://www.linkedin.com/sharing/share-offsite/?url={LINK}" },
            { "bluesky",   "https://bsky.app/intent/compose?text={SUBJECT}+{RAWLINK}" },
            { "whatsapp",  "https://wa.me/?text={SUBJECT}+{RAWLINK}" },
            { "pinterest", "https://pinterest.com/pin/create/button/?url={LINK}&description={SUBJECT}" },
        };

        /// <summary>
        /// Source, medium and campaign values that SelectPlatform writes and commits for a tile;
        /// "email", "qrcode" and "letterboxd" have UTM values here but no share template.
        /// </summary>
        static readonly Dictionary<string, (string Source, string Medium, string Campaign)> PlatformUtm =
            new Dictionary<string, (string, string, string)>(StringComparer.OrdinalIgnoreCase)
            {
                { "reddit",    ("reddit", "social", "share") },
                { "facebook",  ("facebook", "social", "share") },
                { "twitter",   ("twitter", "social", "share") },
                { "linkedin",  ("linkedin", "social", "share") },
                { "email",     ("email", "email", "share") },
                { "qrcode",    ("qrcode", "offline", "share") },
                { "letterboxd",("letterboxd", "social", "share") },
                { "bluesky",   ("bluesky", "social", "share") },
                { "whatsapp",  ("whatsapp", "social", "share") },
                { "pinterest", ("pinterest", "social", "share") },
            };

        /// <summary>
        /// Button label names for "Post on ..."; a platform missing here is shown by its raw tag.
        /// </summary>
        static readonly Dictionary<string, string> PlatformDisplayNames =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "reddit", "Reddit" }, { "facebook", "Facebook" }, { "twitter", "X" },
                { "linkedin", "LinkedIn" }, { "bluesky", "Bluesky" },
                { "letterboxd", "Letterboxd" }, { "whatsapp", "WhatsApp" }, { "pinterest", "Pinterest" },
            };

        /// <summary>
        /// Checked in order and the first match wins, matching the exact host or any subdomain of
        /// it; "x.com" and "twitter.com" both map to source "twitter".
        /// </summary>
        static readonly (string Domain, string Source, string Medium)[] DomainMappings = new[]
        {
            ("reddit.com",       "reddit",      "social"),
            ("facebook.com",     "facebook",    "social"),
            ("twitter.com",      "twitter",     "social"),
            ("x.com",            "twitter",     "social"),
            ("discord.com",      "discord",     "social"),
            ("discord.gg",       "discord",     "social"),
            ("letterboxd.com",   "letterboxd",  "social"),
            ("linkedin.com",     "linkedin",    "social"),
            ("instagram.com",    "instagram",   "social"),
            ("tiktok.com",       "tiktok",      "social"),
            ("youtube.com",      "youtube",     "social"),
            ("tumblr.com",       "tumblr",      "social"),
            ("pinterest.com",    "pinterest",   "social"),
            ("mastodon.social",  "mastodon",    "social"),
            ("threads.net",      "threads",     "social"),
            ("bsky.app",         "bluesky",     "social"),
        };

        public PackageOptionsPage(string strPackageID, string strOwnerID, string strChannel, TelmeTo.SSPackageListItem packagelistitem)
        {
            InitializeComponent();
            // Fields must be set before GetURL and InitShareLink run, because both read them.
            txtPackageID.Text = _strPackageID = strPackageID;
            txtOwnerID.Text = _strOwnerID = strOwnerID;
            txtChannel.Text = _strChannel = strChannel;
            txtURL.Text = GetURL();
            // Must run before the item branch below, which writes to the view model it creates.
            InitShareLink();

            if (packagelistitem != null)
            {
                _packagelistitem = packagelistitem;
                RawDataPanel.Visibility = Visibility.Collapsed;
                txtSubject.Text = packagelistitem.Subject;
                txtSender.Text = packagelistitem.OwnerName;
                txtTag.Text = packagelistitem.Tag;
                btnCacheVeam.Visibility = Visibility.Visible;
                // The avatar is fetched by owner ID from a fixed path pattern rather than taken
                // from the item.
                string avatar = "https://files.example/" + packagelistitem.OwnerID + "/userprofile/Avatar.jpg";
                SenderAvatarImage.Source = new BitmapImage(new Uri(avatar));
                ThumbnailImage.Source = packagelistitem.Thumbnail;
                PopulatedDataPanel.Visibility = Visibility.Visible;

                if (!string.IsNullOrEmpty(packagelistitem.Subject))
                {
                    // Prefills the content field with the subject's slug so the link has content
                    // even before a platform is picked.
                    _shareLinkVM.SelectedContent = UtmHistory.NormalizeSlug(packagelistitem.Subject);
                    ShareLinkControl.PackageSubject = packagelistitem.Subject;
                }
            }
            else
            {
                // When no list item is passed, the details are loaded asynchronously. This page
                // subscribes to the shared client event and unsubscribes when the result arrives.
                App.ServiceClient.GetPackageCompleted += new EventHandler<TelmeTo.ServiceReference.GetPackageCompletedEventArgs>(ServiceClient_GetPackageCompleted);
                // The result arrives in ServiceClient_GetPackageCompleted, which fills the same
                // panels the branch above fills directly.
                App.ServiceClient.GetPackageAsync(strPackageID);
            }
        }

        public PackageOptionsPage(TelmeTo.SSChannel channel)
        {
            InitializeComponent();
            // An empty package ID makes GetURL build the channel-only form of the link.
            _strPackageID = string.Empty;
            _strOwnerID = channel.OwnerID ?? string.Empty;
            _strChannel = channel.Name;
            txtPackageID.Text = _strPackageID;
            txtOwnerID.Text = _strOwnerID;
            txtChannel.Text = _strChannel;
            txtURL.Text = GetURL();
            InitShareLink();

            RawDataPanel.Visibility = Visibility.Collapsed;
            PopulatedDataPanel.Visibility = Visibility.Visible;
            txtSubject.Text = channel.Name;
            txtSender.Text = channel.OwnerName ?? string.Empty;
            txtTag.Text = "channel";
            // There is no package item to forward on a channel page, so the attach tile is hidden;
            // ChangePlatform_Click hides it again for the same reason.
            AttachVeamTile.Visibility = Visibility.Collapsed;

            // channel logo: try local cache first, then remote
            try
            {
                string chStoragePath = App.GetChannelStoragePath(channel.Name);
                string localLogo = chStoragePath + "ChannelLogo.jpg";
                // Order of preference is cached local logo, then the channel's Avatar URL, then a
                // URL built from owner ID and URL-encoded channel name; with none of them the
                // avatar stays empty.
                if (System.IO.File.Exists(localLogo))
                {
                    SenderAvatarImage.Source = App.LoadCachedBitmap(localLogo);
                }
                else if (!string.IsNullOrEmpty(channel.Avatar))
                {
                    SenderAvatarImage.Source = new BitmapImage(new Uri(channel.Avatar));
                }
                else if (!string.IsNullOrEmpty(channel.OwnerID))
                {
                    string logoUrl = "https://files.example/" + channel.OwnerID
                                   + "/channels/" + HttpUtility.UrlEncode(channel.Name) + "/ChannelLogo.jpg";
                    SenderAvatarImage.Source = new BitmapImage(new Uri(logoUrl));
                }
            }
            catch { }
            // The thumbnail reuses whatever the avatar ended up as, so it is empty too when no
            // logo was found or loading threw.
            ThumbnailImage.Source = SenderAvatarImage.Source;

            _shareLinkVM.SelectedContent = UtmHistory.NormalizeSlug(channel.Name);
            ShareLinkControl.PackageSubject = channel.Name;
        }

        void InitShareLink()
        {
            // Prefers the user's root storage folder and falls back to the app data path when that
            // is empty; ShareLinkStore below uses the same fallback.
            if (_utmHistory == null)
            {
                string rootPath = App.GetUserRootStoragePath();
                if (!string.IsNullOrEmpty(rootPath))
                    _utmHistory = new UtmHistory(rootPath);
                else
                    _utmHistory = new UtmHistory(App.GetDataPath());
            }
            // The view model starts from GetURL's base link and the channel name; its GeneratedUrl
            // is what every copy and share action uses.
            _shareLinkVM = new ShareLinkViewModel(_utmHistory, GetURL(), _strChannel);
            _shareLinkVM.PropertyChanged += ShareLinkVM_PropertyChanged;
            ShareLinkToggle.DataContext = _shareLinkVM;
            txtShareUrl.DataContext = _shareLinkVM;
            cmbDestinationUrl.DataContext = _shareLinkVM;

            // Default campaign before any platform is picked; SelectPlatform and
            // ApplyCustomDestinationUrl set it again and also commit it.
            _shareLinkVM.SelectedCampaign = "share";

            string storePath = App.GetUserRootStoragePath();
            if (string.IsNullOrEmpty(storePath)) storePath = App.GetDataPath();
            var st = new ShareLinkStore(storePath);
            // The control gets the same view model plus the IDs, so combo box edits there and tile
            // picks here change one shared state.
            ShareLinkControl.Initialize(_shareLinkVM, st, _strPackageID, _strOwnerID, _strChannel);
            ShareLinkControl.LinkCopied += OnShareLinkCopied;
        }

        void ShareLinkVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsExpanded drives this page's layout; every other property change is left to
            // the bound controls.
            if (e.PropertyName == nameof(_shareLinkVM.IsExpanded))
            {
                ShareLinkBorder.Visibility = _shareLinkVM.IsExpanded
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // ========= Platform tile click =========

        void Platform_Click(object sender, RoutedEventArgs e)
        {
            // The tile's Tag string is the platform key used by all the lookup tables and by
            // ShowSelectedTileOnly.
            var tag = (sender as Button)?.Tag?.ToString();
            if (!string.IsNullOrEmpty(tag))
                SelectPlatform(tag);
        }

        void CopyLinkTile_Click(object sender, RoutedEventArgs e)
        {
            CopyShareLink();
        }

        void AttachToVeam_Click(object sender, RoutedEventArgs e)
        {
            // Forwarding needs a package item, but the ButtonClicked event fires either way so the
            // host can respond to the click.
            if (_packagelistitem != null)
            {
                try { App.FoldersPage.InFolderPage.RunCommand("forward", _packagelistitem); }
                catch (Exception ex) { App.LogException(ex, "PackageOptionsPage.AttachToVeam_Click"); }
            }
            FireButtonClickedEvent(sender as Button, this);
        }

        // ---- Platform selection: show share UI on tile-grid page, don't navigate ----

        void SelectPlatform(string platform)
        {
            // Works as a fixed sequence: narrow the tiles, commit UTM fields, expand and sync the
            // share control, then build the platform-specific target from the refreshed
            // GeneratedUrl.
            _selectedPlatform = platform;
            _shareLinkVM.SelectedPlatform = platform;
            ShowSelectedTileOnly(platform);

            // Each value is set for display and committed to history; a tag without UTM values
            // leaves the previous source, medium and campaign in place.
            if (PlatformUtm.TryGetValue(platform, out var utm))
            {
                _shareLinkVM.SelectedSource = utm.Source;
                _shareLinkVM.SelectedMedium = utm.Medium;
                _shareLinkVM.SelectedCampaign = utm.Campaign;
                _shareLinkVM.CommitField(UtmField.Source, utm.Source);
                _shareLinkVM.CommitField(UtmField.Medium, utm.Medium);
                _shareLinkVM.CommitField(UtmField.Campaign, utm.Campaign);
            }

            // A package item whose Subject is null falls back to the channel name, then to an
            // empty string.
            string subject = _packagelistitem?.Subject ?? _strChannel ?? "";
            string slug = UtmHistory.NormalizeSlug(subject);
            // An empty slug leaves the earlier content value untouched instead of clearing it.
            if (!string.IsNullOrEmpty(slug))
            {
                _shareLinkVM.SelectedContent = slug;
                _shareLinkVM.CommitField(UtmField.Content, slug);
            }

            _shareLinkVM.IsExpanded = true;
            // Syncing happens before reading GeneratedUrl so the control's combo boxes show the
            // values just committed.
            ShareLinkControl.SyncComboBoxes();

            string link = _shareLinkVM.GeneratedUrl;
            string encodedLink    = Uri.EscapeDataString(link);
            string encodedSubject = Uri.EscapeDataString(subject);

            ResultPanel.Visibility = Visibility.Visible;

            // All action buttons are hidden first so only the one chosen by the branches below is
            // left visible.
            btnOpenPlatform.Visibility = Visibility.Collapsed;
            btnComposeEmail.Visibility = Visibility.Collapsed;
            btnGoPostIt.Visibility     = Visibility.Collapsed;
            imgQrCode.Visibility       = Visibility.Collapsed;

            // These string comparisons are case-sensitive, unlike the dictionary lookups, so a tag
            // must match "email", "qrcode" or "letterboxd" exactly to take these branches.
            if (platform == "email")
            {
                // Email has no share URL — use mailto instead
                string body = subject + "\n\n" + link;
                // Example: subject "A B" and link L give body "A B", a blank line, then L, and the
                // whole body is escaped again as one value.
                _platformShareUrl = "mailto:?subject=" + encodedSubject
                                  + "&body=" + Uri.EscapeDataString(body);
                btnComposeEmail.Visibility = Visibility.Visible;
            }
            else if (platform == "qrcode")
            {
                // No outbound URL for QR codes; GoPostIt would then fall back to any earlier
                // custom destination.
                _platformShareUrl = null;
                // The escaped generated link is placed into the query string of a public QR image
                // service, so showing the code needs network access.
                string qrUrl = "https://api.qrserver.com/v1/create-qr-code/?data="
                             + encodedLink + "&size=200x200&bgcolor=1A1A2E&color=CCDDFF";
                try
                {
                    var bmp = new System.Windows.Media.Imaging.BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource   = new Uri(qrUrl);
                    // OnLoad makes the image decode fully when it loads instead of on first use; a
                    // failure leaves the QR image hidden.
                    bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                    imgQrCode.Source     = bmp;
                    imgQrCode.Visibility = Visibility.Visible;
                }
                catch { }
            }
            else if (platform == "letterboxd")
            {
                _platformShareUrl = "https://letterboxd.com";
                btnGoPostIt.Content = "Open Letterboxd";
                btnGoPostIt.Visibility = Visibility.Visible;
            }
            else if (PlatformShareUrls.TryGetValue(platform, out string template))
            {
                // Both link placeholders get the same escaped value, so every template receives an
                // encoded link.
                _platformShareUrl = template
                    .Replace("{LINK}",    encodedLink)
                    .Replace("{RAWLINK}", encodedLink)
                    .Replace("{SUBJECT}", encodedSubject);
                string displayName = PlatformDisplayNames.TryGetValue(platform, out var dn) ? dn : platform;
                btnOpenPlatform.Content = "Post on " + displayName;
                btnOpenPlatform.Visibility = Visibility.Visible;
            }
            else
            {
                // A tag with no template and no special case still shows Go Post It, with the
                // target taken from _destinationUrl.
                _platformShareUrl = null;
                btnGoPostIt.Content = "Go Post It";
                btnGoPostIt.Visibility = Visibility.Visible;
            }

            txtStatus.Text = "";
        }

        void ShowSelectedTileOnly(string platform)
        {
            foreach (var child in PlatformTilesPanel.Children)
            {
                if (child is Button btn)
                {
                    var btnTag = btn.Tag?.ToString();
                    // Exact, case-sensitive Tag match; the chosen tile stays visible and every
                    // other button in the panel is collapsed.
                    btn.Visibility = btnTag == platform ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            btnChangePlatform.Visibility = Visibility.Visible;
            CustomUrlPanel.Visibility = Visibility.Collapsed;
        }

        void ChangePlatform_Click(object sender, RoutedEventArgs e)
        {
            // Restores every tile, including the attach tile, which is hidden again below when
            // there is no package item.
            foreach (var child in PlatformTilesPanel.Children)
            {
                if (child is Button btn)
                    btn.Visibility = Visibility.Visible;
            }
            if (_packagelistitem == null)
                AttachVeamTile.Visibility = Visibility.Collapsed;

            btnChangePlatform.Visibility = Visibility.Collapsed;
            CustomUrlPanel.Visibility = Visibility.Visible;
            ResultPanel.Visibility = Visibility.Collapsed;
            // Only the selection is cleared; _platformShareUrl keeps its last value until the next
            // selection.
            _selectedPlatform = null;
        }

        // ========= Custom destination URL =========

        void PasteDestination_Click(object sender, RoutedEventArgs e)
        {
            // Only fills the combo box; nothing is applied until Go or Return.
            if (Clipboard.ContainsText())
                cmbDestinationUrl.Text = Clipboard.GetText().Trim();
        }

        void GoCustomUrl_Click(object sender, RoutedEventArgs e)
        {
            ApplyCustomDestinationUrl();
        }

        void DestinationUrl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ApplyCustomDestinationUrl();
        }

        void ApplyCustomDestinationUrl()
        {
            // Empty or whitespace-only input does nothing, keeping the current destination and UTM
            // fields.
            string url = cmbDestinationUrl.Text?.Trim();
            if (string.IsNullOrEmpty(url)) return;

            _destinationUrl = url;
            _shareLinkVM.DestinationUrl = url;
            _shareLinkVM.CommitDestination(url);

            // Parse domain from URL to auto-set source/medium
            string domain = null;
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                domain = uri.Host.ToLowerInvariant();
            else if (Uri.TryCreate("https://" + url, UriKind.Absolute, out uri))
                domain = uri.Host.ToLowerInvariant();

            if (domain != null)
            {
                if (domain.StartsWith("www."))
                    domain = domain.Substring(4);

                string src = null, med = null;
                foreach (var mapping in DomainMappings)
                {
                    // The leading dot stops false suffix hits: "box.com" does not match "x.com",
                    // but "old.reddit.com" matches "reddit.com".
                    if (domain == mapping.Domain || domain.EndsWith("." + mapping.Domain))
                    {
                        src = mapping.Source;
                        med = mapping.Medium;
                        break;
                    }
                }
                // For unmapped hosts the label before the last dot becomes the source and the
                // medium is "referral": "shop.example.org" gives "example", "example.org" gives
                // "example", and a dotless host such as "localhost" is used whole.
                if (src == null)
                {
                    int dot = domain.LastIndexOf('.');
                    if (dot > 0)
                    {
                        int prevDot = domain.LastIndexOf('.', dot - 1);
                        src = prevDot >= 0 ? domain.Substring(prevDot + 1, dot - prevDot - 1) : domain.Substring(0, dot);
                    }
                    else src = domain;
                    med = "referral";
                }
                _shareLinkVM.SelectedSource = src;
                _shareLinkVM.SelectedMedium = med;
                _shareLinkVM.CommitField(UtmField.Source, src);
                _shareLinkVM.CommitField(UtmField.Medium, med);
            }

            _shareLinkVM.SelectedCampaign = "share";
            _shareLinkVM.CommitField(UtmField.Campaign, "share");

            // Same subject fallback and slug rule as in SelectPlatform, so a custom destination
            // gets the same content value.
            string subject = _packagelistitem?.Subject ?? _strChannel ?? "";
            string slug = UtmHistory.NormalizeSlug(subject);
            if (!string.IsNullOrEmpty(slug))
            {
                _shareLinkVM.SelectedContent = slug;
                _shareLinkVM.CommitField(UtmField.Content, slug);
            }

            _shareLinkVM.IsExpanded = true;
            ShareLinkControl.SyncComboBoxes();

            _selectedPlatform = "custom";

            // Show results directly
            ResultPanel.Visibility = Visibility.Visible;
            btnOpenPlatform.Visibility = Visibility.Collapsed;
            btnComposeEmail.Visibility = Visibility.Collapsed;
            imgQrCode.Visibility = Visibility.Collapsed;
            btnGoPostIt.Content = "Go Post It";
            btnGoPostIt.Visibility = Visibility.Visible;

            _platformShareUrl = url;

            txtStatus.Text = "";
        }

        // ========= Delete a user-entered destination from the dropdown =========

        void DeleteDestEntry_Click(object sender, RoutedEventArgs e)
        {
            var dropdownItem = (sender as Button)?.Tag as UtmDropdownItem;
            if (dropdownItem?.HistoryEntry != null)
                _shareLinkVM.RemoveUserEntry(UtmField.Destination, dropdownItem.HistoryEntry);
            // Marks the routed click handled so it does not bubble up to the dropdown item that
            // holds this button.
            e.Handled = true;
        }

        // ========= Share link actions =========

        void ShareUrl_Click(object sender, MouseButtonEventArgs e)
        {
            CopyShareLink();
        }

        void CopyShareLink()
        {
            // The null check covers a click before the view model exists; an empty generated link
            // copies nothing and leaves the status alone.
            string link = _shareLinkVM?.GeneratedUrl;
            if (!string.IsNullOrEmpty(link))
            {
                Clipboard.SetText(link);
                txtStatus.Text = "Share link copied";
            }
        }

        void CopyShareLink_Click(object sender, RoutedEventArgs e)
        {
            CopyShareLink();
        }

        void OpenPlatform_Click(object sender, RoutedEventArgs e)
        {
            // Copy the share link to clipboard first, then navigate
            CopyShareLink();
            // The link is copied even when there is no target, so the user can still paste it by
            // hand.
            if (!string.IsNullOrEmpty(_platformShareUrl))
            {
                try { App.NavigateURL(_platformShareUrl); }
                catch (Exception ex) { App.LogException(ex, "PackageOptionsPage.OpenPlatform_Click"); }
            }
        }

        void ComposeEmail_Click(object sender, RoutedEventArgs e)
        {
            CopyShareLink();
            if (!string.IsNullOrEmpty(_platformShareUrl))
            {
                try
                {
                    // Shell execution hands the mailto: URI to the system's default mail handler.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_platformShareUrl) { UseShellExecute = true });
                }
                catch (Exception ex) { App.LogException(ex, "PackageOptionsPage.ComposeEmail_Click"); }
            }
        }

        void GoPostIt_Click(object sender, RoutedEventArgs e)
        {
            CopyShareLink();
            // Prefers the platform target and falls back to the typed destination; with neither,
            // only the copy and the event happen.
            string target = _platformShareUrl ?? _destinationUrl;
            if (!string.IsNullOrEmpty(target))
            {
                // Adds a scheme to bare hosts such as "example.org/page"; mailto: and anything
                // starting with "http" pass through unchanged.
                if (!target.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                    && !target.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                {
                    target = "https://" + target;
                }
                try { App.NavigateURL(target); }
                catch (Exception ex) { App.LogException(ex, "PackageOptionsPage.GoPostIt_Click"); }
            }
            // Passes no button, unlike the other handlers, so the host only learns that the page
            // finished.
            FireButtonClickedEvent(null, this);
        }

        void OnShareLinkCopied()
        {
            txtStatus.Text = "Share link copied";
        }

        void ServiceClient_GetPackageCompleted(object sender, TelmeTo.ServiceReference.GetPackageCompletedEventArgs e)
        {
            // The client is shared app-wide, so the handler detaches before anything else;
            // otherwise later GetPackage results for other pages would also reach this page.
            App.ServiceClient.GetPackageCompleted -= ServiceClient_GetPackageCompleted;
            // Three failure cases each put a message in txtStatus and stop: a transport error, a
            // null package or result, and a non-success database result.
            if (e.Error != null)
            {
                txtStatus.Text = "error: " + e.Error.Message;
                return;
            }

            TelmeTo.ServiceReference.TelmeToPackage result = e.Result;
            if (result == null || result.Result == null)
            {
                txtStatus.Text = "error: null return";
                return;
            }

            if (result.Result.Results != TelmeTo.ServiceReference.TelmeToDBResults.Success)
            {
                txtStatus.Text = "error: " + result.Result.Message;
                return;
            }

            RawDataPanel.Visibility = Visibility.Collapsed;
            txtSubject.Text = result.Subject;
            txtSender.Text = result.OwnerName;
            btnCacheVeam.Visibility = Visibility.Visible;

            string avatarUrl = "https://files.example/" + result.OwnerID + "/userprofile/Avatar.jpg";
            SenderAvatarImage.Source = new BitmapImage(new Uri(avatarUrl));
            // The thumbnail is shown only when ThumbnailURL is an absolute URI.
            if (Uri.TryCreate(result.ThumbnailURL, UriKind.Absolute, out var thumbUri))
                ThumbnailImage.Source = new BitmapImage(thumbUri);
            PopulatedDataPanel.Visibility = Visibility.Visible;
            // Builds the item that attach and cache commands use; until this runs those commands
            // have no package item on a page opened by ID.
            _packagelistitem = new TelmeTo.SSPackageListItem(result, App.IncomingManifest.PackageList);

            if (!string.IsNullOrEmpty(result.Subject))
            {
                // Same content prefill as the first constructor, done late because the subject was
                // not known then.
                _shareLinkVM.SelectedContent = UtmHistory.NormalizeSlug(result.Subject);
                ShareLinkControl.PackageSubject = result.Subject;
            }
        }

        // ========= Custom event so that PageNavigationPage can fire a navigated event properly =========

        public delegate void ButtonClickedEventHandler(Button b, PackageOptionsPage p);
        public event ButtonClickedEventHandler ButtonClicked;
        void OK_Click(object sender, RoutedEventArgs e)
        {
            // we need to turn the event sender back into a button
            FireButtonClickedEvent(sender as Button, this);
        }

        private string GetURL()
        {
            // a package is required for a good link
            if (string.IsNullOrEmpty(_strPackageID) && !string.IsNullOrEmpty(_strChannel))
            {
                // With no package ID only the channel is encoded; UrlEncode turns spaces into "+",
                // so "My Films" becomes "My+Films".
                return ("https://share.example/veam?channel=" + HttpUtility.UrlEncode(_strChannel));
            }
            else
            {
                // Owner and package IDs are appended as they are, while the channel is
                // URL-encoded.
                return ("https://share.example/veam?ownerid=" + _strOwnerID
                    + "&packageid=" + _strPackageID
                    + "&channel=" + HttpUtility.UrlEncode(_strChannel)
                    );
            }
        }

        void ViewOnline(object sender, RoutedEventArgs e)
        {
            // Opens the base link from GetURL, which carries no UTM fields.
            System.Diagnostics.Process.Start(GetURL());
            FireButtonClickedEvent(sender as Button, this);
        }


        void FireButtonClickedEvent(Button button, PackageOptionsPage page)
        {
            // The null check covers a page with no subscribers; the event then does nothing.
            if (ButtonClicked != null)
                ButtonClicked(button, page);
        }

        void btnCacheVeam_Click(object sender, RoutedEventArgs e)
        {
            // The cache button is made visible only where a package item is set, in the first
            // constructor and after a successful load.
            App.FoldersPage.InFolderPage.RunCommand("queue", _packagelistitem);
            FireButtonClickedEvent(sender as Button, this);
        }
    }
}
