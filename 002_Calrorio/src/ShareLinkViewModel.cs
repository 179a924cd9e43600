/*
 * Backs a share-link editor: the user picks UTM source, medium, campaign and content for a base
 * address, and GeneratedUrl rebuilds the tagged link from them on every read. Each setter that
 * affects the link also raises a change for GeneratedUrl, so bound views refresh it. Committed
 * values go into the shared UtmHistory, and the matching dropdown is rebuilt from that history,
 * most recently used first, followed by the built-in defaults. SetBaseUrl splits a pasted link
 * into a base and selections, and CreateSavedLink captures the current state as a SavedShareLink.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;

namespace Calrorio
{
    public class ShareLinkViewModel : INotifyPropertyChanged
    {
        private UtmHistory _history; // utm history store
        private string _baseUrl;
        private string _selectedSource;
        private string _selectedMedium;
        private string _selectedCampaign;
        private string _selectedContent;
        private bool _isExpanded;
        private bool _showUrlInput;
        private string _destinationUrl;
        private string _selectedPlatform;

        public ObservableCollection<UtmDropdownItem> SourceItems { get; } = new ObservableCollection<UtmDropdownItem>();
        public ObservableCollection<UtmDropdownItem> MediumItems { get; } = new ObservableCollection<UtmDropdownItem>();
        public ObservableCollection<UtmDropdownItem> CampaignItems { get; } = new ObservableCollection<UtmDropdownItem>();
        public ObservableCollection<UtmDropdownItem> ContentItems { get; } = new ObservableCollection<UtmDropdownItem>();
        public ObservableCollection<UtmDropdownItem> DestinationItems { get; } = new ObservableCollection<UtmDropdownItem>();

        /// <summary>
        /// BaseUrl and the four Selected setters also announce GeneratedUrl because it is computed
        /// from them; IsExpanded, ShowUrlInput, DestinationUrl and SelectedPlatform do not affect
        /// the link.
        /// </summary>
        public string BaseUrl
        {
            get { return _baseUrl; }
            set
            {
                _baseUrl = value;
                OnPropertyChanged("BaseUrl");
                OnPropertyChanged("GeneratedUrl");
            }
        }

        public string SelectedSource
        {
            get { return _selectedSource; }
            set
            {
                _selectedSource = value;
                OnPropertyChanged("SelectedSource");
                OnPropertyChanged("GeneratedUrl");
            }
        }

        public string SelectedMedium
        {
            get { return _selectedMedium; }
            set
            {
                _selectedMedium = value;
                OnPropertyChanged("SelectedMedium");
                OnPropertyChanged("GeneratedUrl");
            }
        }

        public string SelectedCampaign
        {
            get { return _selectedCampaign; }
            set
            {
                _selectedCampaign = value;
                OnPropertyChanged("SelectedCampaign");
                OnPropertyChanged("GeneratedUrl");
            }
        }

        public string SelectedContent
        {
            get { return _selectedContent; }
            set
            {
                _selectedContent = value;
                OnPropertyChanged("SelectedContent");
                OnPropertyChanged("GeneratedUrl");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool ShowUrlInput
        {
            get { return _showUrlInput; }
            set { _showUrlInput = value; OnPropertyChanged("ShowUrlInput"); }
        }

        public string DestinationUrl
        {
            get { return _destinationUrl; }
            set { _destinationUrl = value; OnPropertyChanged("DestinationUrl"); }
        }

        public string SelectedPlatform
        {
            get { return _selectedPlatform; }
            set { _selectedPlatform = value; OnPropertyChanged("SelectedPlatform"); }
        }

        // Base url with the normalized utm parameters appended
        public string GeneratedUrl
        {
            get
            {
                // With no base there is no link, even if selections are set.
                if (string.IsNullOrEmpty(_baseUrl))
                    return string.Empty;

                string url = _baseUrl;
                // The first parameter added is joined with "?" unless the base already has a
                // query, and each later one with "&". Example: base "page?ref=1" with only source
                // "Reddit" set gives "page?ref=1&utm_source=reddit".
                string sep = url.Contains("?") ? "&" : "?";

                // Selections are held as raw text and turned into slugs only here; a value that
                // normalizes to empty is left out of the link.
                string source = UtmHistory.NormalizeSlug(_selectedSource);
                string medium = UtmHistory.NormalizeSlug(_selectedMedium);
                string campaign = UtmHistory.NormalizeSlug(_selectedCampaign);
                string content = UtmHistory.NormalizeSlug(_selectedContent);

                if (!string.IsNullOrEmpty(source))
                {
                    url += sep + "utm_source=" + Uri.EscapeDataString(source);
                    sep = "&";
                }
                if (!string.IsNullOrEmpty(medium))
                {
                    url += sep + "utm_medium=" + Uri.EscapeDataString(medium);
                    sep = "&";
                }
                if (!string.IsNullOrEmpty(campaign))
                {
                    url += sep + "utm_campaign=" + Uri.EscapeDataString(campaign);
                    sep = "&";
                }
                if (!string.IsNullOrEmpty(content))
                {
                    url += sep + "utm_content=" + Uri.EscapeDataString(content);
                }

                return url;
            }
        }

        /// <summary>
        /// Built-in dropdown values, shown after the user's history entries.
        /// </summary>
        public static readonly string[] DefaultSources =
            { "reddit", "facebook", "discord", "letterboxd", "email", "twitter", "direct" };
        public static readonly string[] DefaultMediums =
            { "social", "forum", "email", "dm", "referral" };
        /// <summary>
        /// Not readonly: the constructor replaces it when given a slug, and because it is static,
        /// the last slug given stays the campaign default for every later view model.
        /// </summary>
        public static string[] DefaultCampaigns = new string[0];
        public static readonly string[] DefaultContents = Array.Empty<string>();

        public ShareLinkViewModel(UtmHistory history, string baseUrl, string channelSlug = null)
        {
            // Fields are set directly, so no change events fire before the dropdowns are filled.
            _history = history;
            _baseUrl = baseUrl;
            _isExpanded = false; // default to hidden
            if (!string.IsNullOrEmpty(channelSlug))
                DefaultCampaigns = new[] { UtmHistory.NormalizeSlug(channelSlug) };
            RebuildAllDropdowns();
        }

        // strips utm parameters from the url into the selections and keeps the rest as the base url
        public void SetBaseUrl(string url)
        {
            // Blank input clears the base and leaves the selections as they were.
            if (string.IsNullOrWhiteSpace(url))
            {
                BaseUrl = string.Empty;
                return;
            }

            url = url.Trim();

            Uri parsed;
            // Text that is not an absolute URI, such as a bare path, becomes the whole base, with
            // no UTM parsing.
            if (!Uri.TryCreate(url, UriKind.Absolute, out parsed))
            {
                // if not writes to base url
                BaseUrl = url;
                return;
            }

            var query = HttpUtility.ParseQueryString(parsed.Query);
            string existingSource = query["utm_source"];
            string existingMedium = query["utm_medium"];
            string existingCampaign = query["utm_campaign"];
            string existingContent = query["utm_content"];

            var baseParts = new List<string>();
            // Every key starting with utm_, in any case, is dropped, including keys other than the
            // four read above; parameters without a name come back under a null key and are left
            // out. The remaining pairs are re-encoded, so a space becomes "+".
            foreach (string key in query.AllKeys)
            {
                if (key != null && !key.StartsWith("utm_", StringComparison.OrdinalIgnoreCase))
                    foreach (string value in query.GetValues(key))
                        baseParts.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(value));
            }

            // Keeps scheme, host and path; the old query and any fragment are replaced by the
            // rebuilt query.
            string newBase = parsed.GetLeftPart(UriPartial.Path);
            if (baseParts.Count > 0)
                newBase += "?" + string.Join("&", baseParts);

            BaseUrl = newBase;

            // Only values found in the link overwrite selections, so missing ones keep earlier
            // picks. Values are stored raw, and GeneratedUrl normalizes them.
            if (!string.IsNullOrEmpty(existingSource)) SelectedSource = existingSource;
            if (!string.IsNullOrEmpty(existingMedium)) SelectedMedium = existingMedium;
            if (!string.IsNullOrEmpty(existingCampaign)) SelectedCampaign = existingCampaign;
            if (!string.IsNullOrEmpty(existingContent)) SelectedContent = existingContent;
        }

        /// <summary>
        /// The UTM fields are stored normalized, matching what GeneratedUrl put into FullUrl;
        /// CopiedAt is local time, and PostedAt stays null until the store marks the link posted.
        /// </summary>
        public SavedShareLink CreateSavedLink()
        {
            return new SavedShareLink
            {
                BaseUrl = _baseUrl,
                Source = UtmHistory.NormalizeSlug(_selectedSource),
                Medium = UtmHistory.NormalizeSlug(_selectedMedium),
                Campaign = UtmHistory.NormalizeSlug(_selectedCampaign),
                Content = UtmHistory.NormalizeSlug(_selectedContent),
                FullUrl = GeneratedUrl,
                DestinationUrl = _destinationUrl,
                UserEmail = App.CurrentUserEmail,
                UserDisplayName = App.CurrentUserName,
                MachineName = Environment.MachineName,
                CopiedAt = DateTime.Now,
                PostedAt = null,
            };
        }

        public void CommitField(UtmField field, string value)
        {
            // A value that is empty after normalizing is ignored, so nothing blank reaches the
            // history; the history then moves or inserts the value at the front and saves.
            string normalized = UtmHistory.NormalizeSlug(value);
            if (string.IsNullOrEmpty(normalized))
                return;
            _history.AddOrUpdate(field, normalized);
            RebuildDropdown(field);
        }

        /// <summary>
        /// Destinations skip slug normalization because they are full URLs; the history only trims
        /// them.
        /// </summary>
        public void CommitDestination(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;
            _history.AddOrUpdateRaw(UtmField.Destination, url);
            RebuildDropdown(UtmField.Destination);
        }

        /// <summary>
        /// The entry must be the instance from the history collection, as held by
        /// UtmDropdownItem.HistoryEntry, because removal matches by reference.
        /// </summary>
        public void RemoveUserEntry(UtmField field, UtmHistoryEntry entry)
        {
            _history.RemoveEntry(field, entry);
            RebuildDropdown(field);
        }

        // drop down menu rebuilder
        private void RebuildAllDropdowns()
        {
            RebuildDropdown(UtmField.Source);
            RebuildDropdown(UtmField.Medium);
            RebuildDropdown(UtmField.Campaign);
            RebuildDropdown(UtmField.Content);
            RebuildDropdown(UtmField.Destination);
        }

        /// <summary>
        /// Clears and refills the bound collection in place, so bindings keep the same instance.
        /// History entries come first, newest LastUsed first, then a separator when both history
        /// and defaults exist, then the defaults not already in history by exact value.
        /// </summary>
        private void RebuildDropdown(UtmField field)
        {
            var collection = GetItemsCollection(field);
            var userEntries = _history.GetEntries(field);
            var defaults = GetDefaults(field);

            collection.Clear();

            foreach (var entry in userEntries.OrderByDescending(e => e.LastUsed))
            {
                collection.Add(new UtmDropdownItem
                {
                    Value = entry.Value,
                    IsUserEntry = true,
                    HistoryEntry = entry,
                    Field = field
                });
            }

            if (userEntries.Count > 0 && defaults.Length > 0)
                collection.Add(new UtmDropdownItem { IsSeparator = true });

            foreach (var def in defaults)
            {
                if (!userEntries.Any(e => e.Value == def))
                {
                    collection.Add(new UtmDropdownItem { Value = def, IsUserEntry = false, Field = field });
                }
            }
        }

        private ObservableCollection<UtmDropdownItem> GetItemsCollection(UtmField field)
        {
            switch (field)
            {
                case UtmField.Source: return SourceItems;
                case UtmField.Medium: return MediumItems;
                case UtmField.Campaign: return CampaignItems;
                case UtmField.Content: return ContentItems;
                case UtmField.Destination: return DestinationItems;
                // An unknown field falls back to the source list.
                default: return SourceItems;
            }
        }

        private string[] GetDefaults(UtmField field)
        {
            switch (field)
            {
                case UtmField.Source: return DefaultSources;
                case UtmField.Medium: return DefaultMediums;
                case UtmField.Campaign: return DefaultCampaigns;
                case UtmField.Content: return DefaultContents;
                // Destinations have no built-in values, so their dropdown shows history only.
                case UtmField.Destination: return new string[0];
                default: return new string[0];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// One dropdown row: a history entry (with HistoryEntry set so it can be removed), a default
    /// value, or a separator with no value.
    /// </summary>
    public class UtmDropdownItem
    {
        public string Value { get; set; }
        public bool IsUserEntry { get; set; }
        public bool IsSeparator { get; set; }
        public UtmHistoryEntry HistoryEntry { get; set; }
        public UtmField Field { get; set; }

        /// <summary>
        /// Separators have no Value, so they display as empty text.
        /// </summary>
        public override string ToString() => Value ?? string.Empty;
    }
}
