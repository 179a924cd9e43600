/*
 * Drives the compose screen for a package, whose model is a TelmeTo.SSPlayList held in Playlist. A
 * PackageItemsPage lists the attachments, and other pages open in AttachmentFrame through
 * NavigateToAttachmentPage. New packages get a fresh playlist from InitializeNewPackage, while the
 * draft constructor rebuilds the page from a saved playlist. While UseDefaultSubject and
 * UseDefaultTag stay true, the subject and tag are generated from the attachments. RunCommand maps
 * attachment command strings to the Attach* methods and returns a colour for each command family.
 */
using Google.Apis.Http;
using H.NotifyIcon; // H.NotifyIcon.Wpf serves the Hardcodet TaskbarIcon API under this namespace
using MimeKit;
using MimeKit.Text;
using Newtonsoft.Json;
using RecorderLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Deployment.Application;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using System.Security.AccessControl;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Calrorio.Controls;

namespace Calrorio
{
    public partial class ComposePackagePage : Page
    {
        /// <summary>
        /// Host window. The parameterless and ShareScreen constructors leave it null, so
        /// ApplySubjectStyling, Page_Loaded and NavigateToAttachmentPage check it before use.
        /// </summary>
        public SlidingFrameWindow m_SlidingFrameWindow;
        /// <summary>
        /// Every constructor path creates it, either through InitializeNewPackage or in the draft
        /// constructor. ItemCount reads its list view, and AddTextSlideToPlaylist adds rows to it.
        /// </summary>
        private PackageItemsPage ItemsPage;
        private SocialMediaPage _socialMediaPage;
        /// <summary>
        /// When set, its Subject replaces "New message" as InitialDefaultSubject.
        /// </summary>
        public MimeMessage forwardedMessage = null;

        // Guard: prevents live edits firing while we're rehydrating a draft.
        private bool _draftPopulating = false;

        // Debounces TextChanged from each attachment row's description while the
        // user is typing so the auto-DefaultSubject regeneration doesn't fire on
        // every character and slam the editor they're typing into.
        private DispatcherTimer _descriptionChangeTimer;

        /// <summary>
        /// Either a fresh playlist from App.NewPlaylist or the draft passed in. DefaultSubject,
        /// DefaultTag, PackageDirectory and SaveDraft read it directly, so it must be assigned
        /// before any of them runs.
        /// </summary>
        private TelmeTo.SSPlayList Playlist { get; set; }
        /// <summary>
        /// Persists the current compose state to the stored draft.
        /// </summary>
        public bool SaveDraft()
        {
            // Logs the current subject and then delegates to the playlist. Any exception is logged
            // and turned into a false return, so callers only need to check the result.
            try
            {
                App.LogActivity($"Compose: save draft — Subject=\"{txtSubject.Text}\"");
                return Playlist.SaveDraft();
            }
            catch (Exception ex)
            {
                App.LogException(ex, "ComposePackagePage.SaveDraft");
                return false;
            }
        }
        public int ItemCount
        {
            // Counts rows in the attachment list view, not Playlist.PlayListItems, so the two
            // counts can differ while items are being added.
            get { return ItemsPage.AttachmentListView.Items.Count; }
        }
        public void SetTagFocus()
        {
            Tagger.SetFocus();
        }
        /// <summary>
        /// Recognises generated subjects by prefix or exact text. The check is case-sensitive, so
        /// "Voice recording 3" matches and "voice recording 3" does not. A null argument throws, so
        /// callers such as the draft constructor test for empty first.
        /// </summary>
        public static bool IsDefaultSubject(string strSubject)
        {
            if (strSubject.StartsWith("[video message")) return true;
            if (strSubject.StartsWith("[voice message")) return true;
            // An exact comparison, so "New message 2" counts as a custom subject.
            if (strSubject == "New message") return true;
            if (strSubject.StartsWith("Audio recording")
                || strSubject.StartsWith("Voice recording")
                || strSubject.StartsWith("Video recording")
                || strSubject.StartsWith("Screen recording"))
                return true;
            return false;
        }

        /// <summary>
        /// Applies italic grey styling to the title when using default subject,
        /// normal black text when a custom subject is set.
        /// </summary>
        public void ApplySubjectStyling()
        {
            // Styling follows only the UseDefaultSubject flag, not the current text.
            if (UseDefaultSubject)
            {
                txtSubject.FontStyle = FontStyles.Italic;
                txtSubject.Foreground = Brushes.Silver;
            }
            else
            {
                txtSubject.FontStyle = FontStyles.Normal;
                txtSubject.Foreground = Brushes.Black;
            }
            // Sync italic style to the window title bar
            if (m_SlidingFrameWindow != null)
            {
                // Only the italic style is copied to the title bar; the silver colour stays on
                // txtSubject.
                m_SlidingFrameWindow.txtEditableTitleBar.FontStyle = UseDefaultSubject ? FontStyles.Italic : FontStyles.Normal;
            }
        }
        public MimeMessage ForwardedMessage
        {
            get { return forwardedMessage; }
            set { forwardedMessage = value; }
        }
        /// <summary>
        /// Used when there are no attachments, and by the DefaultSubject setter to tell whether
        /// txtSubject still holds its initial text.
        /// </summary>
        private string InitialDefaultSubject
        {
            get
            {
                if (ForwardedMessage != null)
                {
                    return ForwardedMessage.Subject;
                }
                else
                {
                    return "New message";
                }
            }
        }
        public string DefaultTag
        {
            get
            {
                // Builds one line per item from Description, falling back to Name (Title is not
                // consulted here). A separator line goes between items. For example, an item
                // described "Beach" followed by an undescribed "a.jpg" gives "Beach",
                // "-----------", "a.jpg", each ending in a newline.
                string strTag = string.Empty;
                int count = 0;
                foreach (TelmeTo.SSPlayListItem item in Playlist.PlayListItems)
                {
                    // The post-increment makes the test false only on the first item, so the
                    // separator comes before the second and later items, never before the first.
                    if (count++ > 0)
                    {
                        strTag += "-----------" + Environment.NewLine;
                    }
                    if (!string.IsNullOrEmpty(item.Description))
                    {
                        strTag += item.Description + Environment.NewLine;
                    }
                    else
                    {
                        strTag += item.Name + Environment.NewLine;
                    }
                }
                // Compare whitespace-normalized strings so a tag that differs from
                // DefaultSubject only in line breaks doesn't read as a user edit.
                if (NormalizeForCompare(strTag) != NormalizeForCompare(DefaultSubject))
                {
                    return strTag;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// A null or empty input gives empty. Only CR, LF and spaces are collapsed; tabs are left
        /// alone. For example, "a\r\n\r\nb " becomes "a  b " after the replacements, then "a b "
        /// after the loop, then "a b" after trimming.
        /// </summary>
        private static string NormalizeForCompare(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            // Collapse all CR/LF/space runs into single spaces, then trim.
            string n = value.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
            while (n.Contains("  ")) n = n.Replace("  ", " ");
            return n.Trim();
        }

        // Returns the item's Description, else its Title, else its bare Name.
        private static string GetItemDesc(TelmeTo.SSPlayListItem item)
        {
            // In the multi-item DefaultSubject, this runs only on items already filtered to a
            // non-empty Description, so there it returns the Description.
            if (!string.IsNullOrEmpty(item.Description)) return item.Description;
            if (!string.IsNullOrEmpty(item.Title))       return item.Title;
            return item.Name;
        }

        // Maps a file extension to a user-facing category for auto-generated summaries.
        private static string GetMediaCategory(TelmeTo.SSPlayListItem item)
        {
            // Strip any query string before pulling the extension.
            string rawPath = item.FilePath ?? item.FileName ?? item.Name ?? "";
            // The path is taken from FilePath, then FileName, then Name. These are null-coalesced,
            // so an empty FilePath is used as is rather than skipped. The query is stripped first,
            // so "clip.mp4?t=1" becomes "clip.mp4".
            int qmark = rawPath.IndexOf('?');
            string path = qmark >= 0 ? rawPath.Substring(0, qmark) : rawPath;
            // The extension runs from the last dot and is lowercased, so "IMG.JPG" gives ".jpg". A
            // name with no dot gives an empty extension and falls through to "link" or "file".
            int dot = path.LastIndexOf('.');
            string ext = dot >= 0 ? path.Substring(dot).ToLowerInvariant() : "";
            // Normalised to empty so the StartsWith checks below don't throw on a null
            // Description.
            string itemDescForAudio = item.Description ?? "";
            switch (ext)
            {
                case ".jpg": case ".png": case ".bmp": case ".gif":
                case ".tif": case ".jpeg": case ".webp": case ".tiff":
                    return "image";
                case ".mp4": case ".wmv": case ".mov": case ".mkv": case ".avi": case ".mts":
                    // A video container counts as an audio recording when it is typed
                    // "audio" or described as an audio/voice recording.
                    if (item.FileType == "audio" || itemDescForAudio.StartsWith("Audio recording") ||
                        itemDescForAudio.StartsWith("Voice recording"))
                        return "audio recording";
                    return "video";
                // Audio extensions always count as recordings, whatever their FileType or
                // Description.
                case ".ogg": case ".wav": case ".mp3": case ".aac": case ".wma": case ".flac":
                    return "audio recording";
            }
            // Items without a known media extension count as links when they carry a URL.
            if (!string.IsNullOrEmpty(item.URL)) return "link";
            // Fallback category; Pluralize also turns it into "files".
            return "file";
        }

        /// <summary>
        /// A count of exactly 1 keeps the singular, and every other count, zero included, is
        /// pluralised. Any category not listed, including "file", becomes "files".
        /// </summary>
        private static string Pluralize(string category, int count)
        {
            if (count == 1) return category;
            switch (category)
            {
                case "image":           return "images";
                case "video":           return "videos";
                case "audio recording": return "audio recordings";
                case "link":            return "links";
                default:                return "files";
            }
        }

        /// <summary>
        /// The getter writes the generated text into txtDefaultSubject.Text as a side effect and
        /// returns it, so every read refreshes that box. The result depends on the number of items:
        /// zero items, a single item, or several.
        /// </summary>
        public string DefaultSubject
        {
            get
            {
                switch (Playlist.PlayListItems.Count)
                {
                    // With no attachments, the subject is the forwarded message's subject or "New
                    // message".
                    case 0:
                        txtDefaultSubject.Text = InitialDefaultSubject;
                        break;
                    case 1:
                        // Uses Description, then Title, then Name, the same fallback order as
                        // GetItemDesc.
                        txtDefaultSubject.Text = Playlist.PlayListItems[0].Description;
                        if (String.IsNullOrEmpty(txtDefaultSubject.Text))
                        {
                            txtDefaultSubject.Text = Playlist.PlayListItems[0].Title;
                        }
                        if (String.IsNullOrEmpty(txtDefaultSubject.Text))
                        {
                            txtDefaultSubject.Text = Playlist.PlayListItems[0].Name;
                        }
                        string singleItemCategory = GetMediaCategory(Playlist.PlayListItems[0]);
                        // Recordings named with a suffix after the label collapse to the plain label.
                        if (singleItemCategory == "audio recording"
                            && (txtDefaultSubject.Text.StartsWith("Audio recording ")
                             || txtDefaultSubject.Text.StartsWith("Voice recording ")))
                        {
                            txtDefaultSubject.Text = "Audio recording";
                            break;
                        }
                        // The same collapse applies to video items, for example "Screen recording
                        // 3" becomes "Screen recording". An audio item never reaches this point
                        // with a matching audio prefix.
                        if (singleItemCategory == "video"
                            && txtDefaultSubject.Text.StartsWith("Video recording "))
                        {
                            txtDefaultSubject.Text = "Video recording";
                        }
                        else if (singleItemCategory == "video"
                            && txtDefaultSubject.Text.StartsWith("Screen recording "))
                        {
                            txtDefaultSubject.Text = "Screen recording";
                        }
                        break;
                    default:
                        // Example: three images, one described "Beach". The category set is
                        // {image}, so the label is "images". One description is listed and
                        // otherCount is 2, which gives "3 images (Beach, and 2 others)". With
                        // mixed categories the label is "attachments". With no descriptions the
                        // result is just "3 images".
                        int totalCount = Playlist.PlayListItems.Count;
                        // Tag every attachment by category (image / video / audio recording / link / file).
                        List<string> distinctCategories = Playlist.PlayListItems.Select(GetMediaCategory).Distinct().ToList();
                        string uniformTypeLabel = distinctCategories.Count == 1
                            ? Pluralize(distinctCategories[0], totalCount)
                            : "attachments";
                        // Only items with a Description are listed; the rest are counted as "others".
                        List<string> labelledDescriptions = Playlist.PlayListItems
                            .Where(i => !string.IsNullOrEmpty(i.Description))
                            .Select(GetItemDesc)
                            .ToList();
                        List<string> descriptions = labelledDescriptions;
                        int otherCount = totalCount - descriptions.Count;
                        string descriptionList = descriptions.Count > 0
                            ? String.Join(", ", descriptions) + (otherCount > 0 ? ", and " + otherCount + " other" + (otherCount > 1 ? "s" : "") : "")
                            : null;
                        string titleText;
                        if (descriptionList != null)
                        {
                            titleText = totalCount + " " + uniformTypeLabel + " (" + descriptionList + ")";
                        }
                        else
                        {
                            titleText = totalCount + " " + uniformTypeLabel;
                        }
                        // Enforce 100 char limit — truncate list with count suffix
                        if (titleText.Length > 100)
                        {
                            string prefix = totalCount + " " + uniformTypeLabel + " (";
                            // Reserve space for suffix like ", and X others)" or ")"
                            string suffix = otherCount > 0 ? ", and " + otherCount + " other" + (otherCount > 1 ? "s" : "") + ")" : ")";
                            int availableForList = 100 - prefix.Length - suffix.Length;
                            string truncatedList = "";
                            for (int i = 0; i < descriptions.Count; i++)
                            {
                                string candidateList = i == 0 ? descriptions[i] : truncatedList + ", " + descriptions[i];
                                if (candidateList.Length > availableForList)
                                {
                                    // First description itself too long — truncate it with "..."
                                    if (i == 0)
                                    {
                                        // If even the first description is over budget, it is cut
                                        // to budget minus 3 characters and "..." is added, so that
                                        // item is still shown in part.
                                        truncatedList = descriptions[0].Length > availableForList
                                            ? descriptions[0].Substring(0, availableForList - 3) + "..."
                                            : descriptions[0];
                                    }
                                    // We couldn't fit this one, all remaining count as "others"
                                    int remaining = descriptions.Count - i + otherCount;
                                    suffix = ", and " + remaining + " other" + (remaining > 1 ? "s" : "") + ")";
                                    break;
                                }
                                truncatedList = candidateList;
                            }
                            titleText = prefix + truncatedList + suffix;
                        }
                        txtDefaultSubject.Text = titleText;
                        break;
                }
                // Safety net: hard truncate to 97 chars plus "..."
                if (txtDefaultSubject.Text.Length > 100)
                    txtDefaultSubject.Text = txtDefaultSubject.Text.Substring(0, 97) + "...";
                return txtDefaultSubject.Text;
            }
            set
            {
                // The value is applied only while txtSubject is empty or still equals
                // InitialDefaultSubject. It uses the same 100-character cap: 97 characters plus
                // "..." when the value is longer.
                if (String.IsNullOrEmpty(txtSubject.Text) || txtSubject.Text == InitialDefaultSubject)
                {
                    txtDefaultSubject.Text = value.Length > 100 ? value.Substring(0, 97) + "..." : value;
                }
                // When the user has typed a custom subject, leave it alone.
            }
        }
        public string PackageDirectory
        {
            get { return Playlist.PackageDirectory; }
        }
        /// <summary>
        /// Set as the DataContext of SharedPartiesList by both InitializeNewPackage and the draft
        /// constructor.
        /// </summary>
        private ObservableCollection<Object> SharedParties = new ObservableCollection<object>();
        /// <summary>
        /// Tagger_KeyUp clears this, and so does loading a draft that has a non-empty tag.
        /// </summary>
        public bool UseDefaultTag = true;
        /// <summary>
        /// The draft constructor clears this when the saved subject is custom. It controls subject
        /// styling and whether description edits regenerate the subject.
        /// </summary>
        public bool UseDefaultSubject = true;
        private string strMyDefaultPicturesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        private string strMyDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        ValidatePackageConfirmation validationPage;
        ContactBooksPage ContactBooksPage;
        Page CurrentSendOptionsPage;
        bool PageScaling;
        System.ComponentModel.BackgroundWorker PreparePackageWorker;
        string m_strPreparePackageError;
        UserChannelListPage m_UserChannelListPage;
        string strTextHTML;
        bool ShareOptionsPanelOpen;
        bool AttachmentFrameOpen;
        string CleanSubject = "";
        string CleanTag = "";
        int CleanPlaylistCount;
        SpeechLibrary.AskPage _askPage;
        VeamPreviewPage _inlinePreviewPage;
        bool _previewOpen;
        bool _hasBeenPreviewed;
        bool _waitingForConversionsToPreview;
        bool _draftTuckedForCapture;
        int _totalConversionsNeeded;
        int _conversionsCompleted;
        int _sizeChangedLogCount;
        /// <summary>
        /// Builds its own ContactBooksPage bound to this page. It sets the window before
        /// InitializeNewPackage and makes the title bar editable.
        /// </summary>
        public ComposePackagePage(SlidingFrameWindow window, ContactBooksPage contactsbookpage)
        {

            InitializeComponent();
            ContactBooksPage = new ContactBooksPage(this);
            m_SlidingFrameWindow = window; 
            // Must follow InitializeComponent, because InitializeNewPackage hooks named controls
            // (btnPost, Tagger, txtSubject, SharedPartiesList).
            InitializeNewPackage();
            Background = window.Background;
            Foreground = window.Foreground;
            window.IsTitleBarEditable = true;
            UpdateHeaders();
        }
        /// <summary>
        /// Without a host window, this path shows CancelButton and leaves m_SlidingFrameWindow
        /// null.
        /// </summary>
        public ComposePackagePage()
        {
            InitializeComponent();
            InitializeNewPackage();
            CancelButton.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Same as the parameterless path but leaves CancelButton at its markup visibility;
        /// m_SlidingFrameWindow stays null.
        /// </summary>
        public ComposePackagePage(ShareScreen shareScreen)
        {
            InitializeComponent();
            InitializeNewPackage();
        }
        public ComposePackagePage(SlidingFrameWindow window, string description = null)
        {
            App.LogEvent($"[CPP] Constructor(SFW, desc): START — window.L={window.Left}, window.T={window.Top}, window.W={window.Width}, window.H={window.Height}, window.IsVisible={window.IsVisible}");
            InitializeComponent();
            m_SlidingFrameWindow = window;
            InitializeNewPackage();
            Background = window.Background;
            Foreground = window.Foreground;
            window.IsTitleBarEditable = true;
            UpdateHeaders();
            CancelButton.Visibility = System.Windows.Visibility.Collapsed;
            // Both check boxes start from stored user settings that default to false.
            OSKCheckbox.IsChecked = App.GetUserSettingBool("UseOSK", false);
            bool speechOnStartup = App.GetUserSettingBool("SpeechOnStartup", false);
            SpeechOnStartupCheckbox.IsChecked = speechOnStartup;
            // With speech-on-startup enabled, the tagger gets focus and starts listening straight
            // away.
            if (speechOnStartup)
            {
                Tagger.SetFocus();
                Tagger.StartListening();
            }
            // Supplied text prefills the tagger. Without it, the tagger is expanded for typing.
            if (!string.IsNullOrEmpty(description ))
            {
                Tagger.Text = description;
            }
            else 
            {
                Tagger.Expand();
            }
        }

        private bool DraftLoaded;
        /// <summary>
        /// Skips InitializeNewPackage and repeats its hookups, but uses the draft playlist and does
        /// not stamp the owner fields. Playlist must be assigned before anything reads
        /// DefaultSubject. The order around the subject and the item loop matters, as the comment
        /// below notes.
        /// </summary>
        public ComposePackagePage(SlidingFrameWindow window, TelmeTo.SSPlayList DraftPlaylist)
        {
            App.LogEvent($"[CPP] Constructor(SFW, Draft): START — window.L={window.Left}, window.T={window.Top}, window.W={window.Width}, window.H={window.Height}, Subject='{DraftPlaylist?.Subject}'");
            InitializeComponent();
            // Draft compose keeps the title bar editable, like the compose-new path.
            window.IsTitleBarEditable = true;
            Background = window.Background;
            Foreground = window.Foreground;
            Playlist = DraftPlaylist;
            btnPost.IsEnabled = false;
            Tagger.KeyUp += Tagger_KeyUp;
            Tagger.AskRequested += Tagger_AskRequested;
            m_SlidingFrameWindow = window;
            ItemsPage = new PackageItemsPage(this);
            ItemsPage.AttachmentListView.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler(ItemDescriptionTextChanged));
            ItemsPage.Attachments.CollectionChanged += Attachments_CollectionChanged;
            // Set Subject before the attachment loop — Attachments_CollectionChanged → UpdateHeaders
            // otherwise regenerates Subject from media attachments and silently wipes the saved one.
            txtSubject.Text = DraftPlaylist.Subject;
            Tagger.Text = DraftPlaylist.Tag;
            // The subject counts as custom only if it is non-empty, has no generated prefix, and
            // differs from the subject generated from the draft's own PlayListItems. Evaluating
            // DefaultSubject here also fills txtDefaultSubject.
            if (!string.IsNullOrEmpty(DraftPlaylist.Subject)
                && !IsDefaultSubject(DraftPlaylist.Subject)
                && NormalizeForCompare(DraftPlaylist.Subject) != NormalizeForCompare(DefaultSubject))
            {
                UseDefaultSubject = false;
            }
            if (!string.IsNullOrEmpty(DraftPlaylist.Tag))
            {
                UseDefaultTag = false;
            }
            // The flag is true only while saved items are re-added. ToList iterates a copy, so
            // changes to PlayListItems during AddItemToList don't break the loop.
            _draftPopulating = true;
            foreach (TelmeTo.SSPlayListItem item in DraftPlaylist.PlayListItems.ToList())
            {
                ItemsPage.AddItemToList(item);
            }
            _draftPopulating = false;
            // Recipients without an ID are wrapped in a Contact but never added.
            foreach (TelmeTo.ServiceReference.TelmeToUser user in Playlist.Recipients)
            {
                Contact contact = new Contact(user);
                if (user.ID != null)
                {
                    AddEmailRecipient(contact);
                }
            }
            foreach (string option in Playlist.ShareOptions)
            {
                ShareOption newshareoption = new ShareOption(option);
                AddShareOption(newshareoption);
            }
            SharedPartiesList.DataContext = SharedParties;
          
            UpdateHeaders();
            // A one-shot signal that Page_Loaded uses to show the item list and slide the window
            // down.
            DraftLoaded = true;
          
            CancelButton.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Disables posting, wires the tagger and attachment list events, and creates a fresh
        /// playlist. Both Playlist.Subject and txtSubject start as InitialDefaultSubject, and the
        /// owner fields come from the current App user.
        /// </summary>
        void InitializeNewPackage() {
            btnPost.IsEnabled = false;
            Tagger.KeyUp += Tagger_KeyUp;
            Tagger.AskRequested += Tagger_AskRequested;
            ItemsPage = new PackageItemsPage(this);
            ItemsPage.AttachmentListView.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler(ItemDescriptionTextChanged));
            ItemsPage.Attachments.CollectionChanged += Attachments_CollectionChanged;
            Playlist = App.NewPlaylist();
            Playlist.Subject = txtSubject.Text = InitialDefaultSubject;
            Playlist.OwnerID = App.CurrentUserID;
            Playlist.OwnerEmail = App.CurrentUserEmail;
            Playlist.OwnerName = App.CurrentUserName;
            SharedPartiesList.DataContext = SharedParties;
        }

        public string ThreadID { get; set; }
        /// <summary>
        /// Any key release in the tagger marks the tag as the user's own text and refreshes the
        /// headers.
        /// </summary>
        void Tagger_KeyUp() {
            UseDefaultTag = false;
            UpdateHeaders();
        }

        /// <summary>
        /// The handler is attached to AttachmentListView with AddHandler, so TextChanged from any
        /// text box inside the list lands here.
        /// </summary>
        private void ItemDescriptionTextChanged(object sender, RoutedEventArgs e)
        {
            // Only refresh Subject when it's still tracking the auto-generated default.
            // The user has opted into a custom subject (typed directly in txtSubject),
            // so per-item description edits shouldn't replace it.
            if (!UseDefaultSubject) return;
            // The timer is created once and reused. Stopping and restarting it on every change
            // means UpdateHeaders runs only after 500 ms without typing.
            if (_descriptionChangeTimer == null)
            {
                _descriptionChangeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                _descriptionChangeTimer.Tick += (s, args) =>
                {
                    _descriptionChangeTimer.Stop();
                    UpdateHeaders();
                };
            }
            _descriptionChangeTimer.Stop();
            _descriptionChangeTimer.Start();
        }

        private double AttachmentFrameHeight
        {
            get
            {
                // Example: page 900, recipients 120, tagger 180 gives 600. Before layout, all
                // three are 0, so the computed height is 0 and the fallback is used.
                double height = this.ActualHeight - RecipientsPanel.ActualHeight - Tagger.ActualHeight;
                // fallback when ActualHeight is 0 during constructor/initialization
                return height > 0 ? height : 600;
            }
        }
        private double AttachmentFrameWidth
        {
            get
            {
                // Before layout ActualWidth is 0, so this returns -88.
                return this.ActualWidth - 88;
            }
        }
        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            App.LogEvent($"[CPP] Page_Loaded: DraftLoaded={DraftLoaded}, ItemCount={ItemCount}, SFW={m_SlidingFrameWindow != null}");
            if (m_SlidingFrameWindow != null)
                App.LogEvent($"[CPP] Page_Loaded: SFW.L={m_SlidingFrameWindow.Left}, SFW.T={m_SlidingFrameWindow.Top}, SFW.W={m_SlidingFrameWindow.Width}, SFW.H={m_SlidingFrameWindow.Height}, SFW.ActualW={m_SlidingFrameWindow.ActualWidth}, SFW.ActualH={m_SlidingFrameWindow.ActualHeight}, SFW.IsVisible={m_SlidingFrameWindow.IsVisible}, SFW.WindowState={m_SlidingFrameWindow.WindowState}");
            if (m_SlidingFrameWindow != null)
            {
                // Disables the host frame's vertical scroll bar, leaving scrolling to this page's
                // own content.
                ScrollViewer.SetVerticalScrollBarVisibility(m_SlidingFrameWindow.PageFrame, ScrollBarVisibility.Disabled);
            }
            if (DraftLoaded)
            {
                // Reset first, so a later Loaded event (WPF raises it again when the page
                // re-enters the tree) doesn't repeat the slide-down.
                DraftLoaded = false;
                App.LogEvent($"[CPP] Page_Loaded: Draft path — calling ShowItemsList + SlideDown, ItemCount={ItemCount}");
                if (ItemCount > 0)
                {
                    ShowItemsList();
                    m_SlidingFrameWindow.SlideDown(false);
                    App.LogEvent($"[CPP] Page_Loaded: SlideDown called for draft with items");
                }
            }
        }

        public void NavigateToAudioSettingsPage()
        {
            // Launches the Windows Sound control panel applet with ",1" as its argument.
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "mmsys.cpl";
            p.StartInfo.Arguments = ",1";
            p.Start();
        }
        public Page CurrentPage;
        public void NavigateToAttachmentPage(Page Page)
        {
            CurrentPage = Page;
            // Collapses LeftPanel's width from 200 to 0 over 500 ms. Image.WidthProperty is the
            // inherited FrameworkElement.WidthProperty, so the animation applies to any element.
            DoubleAnimation slideUp = new DoubleAnimation(200, 0, new TimeSpan(0, 0, 0, 0, 500));
            LeftPanel.BeginAnimation(Image.WidthProperty, slideUp);
            // Without a host window, only CurrentPage is set and the panel animates; nothing is
            // navigated.
            if (m_SlidingFrameWindow != null)
            {
                m_SlidingFrameWindow.SlideDownCompleted += PackageWindow_SlideDownCompleted;
                m_SlidingFrameWindow.NavigatePage(this);
                App.MainAppWindow.UpdateSlidingWindow(m_SlidingFrameWindow);
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] Navigating AttachmentFrame to {Page.GetType().Name}");
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] AttachmentFrame null? {AttachmentFrame == null}");
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] AttachmentFrame.Content before Navigate: {AttachmentFrame.Content?.GetType().Name ?? "null"}");
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] Page.Parent before Navigate: {Page.Parent?.GetType().Name ?? "null"}");

                // If the AttachmentFrame already has this exact page type as content, clear it first
                if (AttachmentFrame.Content != null && AttachmentFrame.Content.GetType() == Page.GetType())
                {
                    App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] Same page type detected, clearing frame first");
                    AttachmentFrame.Content = null;
                    AttachmentFrame.NavigationService?.RemoveBackEntry();
                }

                bool navResult = AttachmentFrame.Navigate(CurrentPage);
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] Navigate returned: {navResult}");
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] AttachmentFrame.Content after Navigate: {AttachmentFrame.Content?.GetType().Name ?? "null"}");
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] Page.Parent after Navigate: {Page.Parent?.GetType().Name ?? "null"}");

                // Forces a layout pass, then logs Content and Parent again before opening the
                // frame.
                AttachmentFrame.UpdateLayout();
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] After UpdateLayout - Page.Parent: {Page.Parent?.GetType().Name ?? "null"}");
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] After UpdateLayout - AttachmentFrame.Content: {AttachmentFrame.Content?.GetType().Name ?? "null"}");
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] Navigate complete, calling OpenAttachmentFrame");
                OpenAttachmentFrame();
                App.LogEvent($"[ComposePackagePage.NavigateToAttachmentPage] OpenAttachmentFrame complete");
            }
        }
        void PackageWindow_SlideDownCompleted(SlidingFrameWindow window)
        {
            // Pending dispatcher work runs first. The attachment page is then sized to the main
            // window's panel height plus the window combo's height.
            App.DoEventsWPF();
            CurrentPage.Height = App.MainAppWindow.PanelHeight + App.MainAppWindow.OpenWindowCombo.Height;
            App.LogEvent("PackageWindow_SlideDownCompleted: CurrentPage.Height=" + CurrentPage.Height);
        }
        void MediaSelector_ButtonClick(string strCommand)
        {
            RunCommand(strCommand);
        }
        public void ShowCategory(string strCategory)
        {
            OnlineViewerPage OVP = new OnlineViewerPage(this);
            // The category is appended to the query string as given.
            string strURL = "http://videos.example/youtube?edit=false&category=" + strCategory;
            OVP.Navigate(strURL, false);
            BrowserFrame.Visibility = System.Windows.Visibility.Visible;
            BrowserFrame.Navigate(OVP);
            m_SlidingFrameWindow.ControlBox3.Visibility = System.Windows.Visibility.Visible;
        }
        public Color RunCommand(string strCommand, string strParameter = null)
        {
            // The command is lowercased for matching, and RecipientsPanel is hidden before any
            // command runs. The returned colour identifies the command family, and unknown
            // commands show a message, open the item list and return Gray.
            App.LogEntry("commands", "ComposePackagePage.RunCommand(" + strCommand + ")" + (strParameter != null ? " param=" + strParameter : ""));
            App.LogActivity("Compose: " + strCommand + (strParameter != null ? " — " + strParameter : ""));
            RecipientsPanel.Visibility = System.Windows.Visibility.Collapsed;

            switch (strCommand.ToLower())
            {
                case "weblink":
                    AttachWebLink(strParameter);
                    return Colors.Tomato;
                case "category":
                    ShowCategory(strParameter);
                    return Colors.Tomato;
                case "youtube":
                    AttachYouTube();
                    return Colors.OldLace;
                case "voice":
                case "audio":
                    AttachVoice();
                    return Colors.DarkRed;
                case "video":
                case "webcam":
                    AttachVideo();
                    return Colors.Blue;
                case "photo":
                case "photos":
                    AttachPhoto();
                    return Colors.Green;
                case "files":
                case "attach":
                case "file":
                    AttachFile();
                    return Colors.Gold;
                case "document":
                case "documents":
                    AttachDocuments();
                    return Colors.Goldenrod;
                case "favorite":
                case "clips":
                case "clip":
                case "favorites":
                    AttachClip();
                    return Colors.Purple;
                case "recordscreen":
                    RecordScreen();
                    return Colors.MediumPurple;
                case "multimedia":
                    ShowItemsList();
                    return Colors.Gray;
                case "generatespeech":
                case "speechsynthesis":
                    SpeechSynthesis();
                    return Colors.Cyan;
                case "screenshot":
                    TakeScreenShot();
                    return Colors.Magenta;
                case "textslide":
                    {
                        CreateTextSlide();
                        return Colors.DarkCyan;
                    }
                default:
                    MessageWindow.ShowMessageWindow("option not yet implemented", strCommand);
                    ShowItemsList();
                    return Colors.Gray;
            }
        }

        private void CreateTextSlide()
        {
            App.LogEvent("[ComposePackagePage.CreateTextSlide] PackageDirectory=" + Playlist.PackageDirectory);
            // Opens the text-slide editor in the attachment frame and gives it the package
            // directory.
            var page = new CreateTextSlidePage(this, Playlist.PackageDirectory);
            NavigateToAttachmentPage(page);
        }

        public void AddTextSlideToPlaylist(string infoJson, string thumbnailPath, string slideText)
        {
            var item = new TelmeTo.SSPlayListItem();
            item.Name = "TextSlide";
            // Descriptions over 60 characters are cut to 60 characters plus "...". For example, a
            // 75-character slide text becomes 63 characters.
            item.Description = slideText.Length > 60 ? slideText.Substring(0, 60) + "..." : slideText;
            item.Info = infoJson;
            item.FileType = "textslide";
            // The thumbnail is used as both FilePath and ThumbnailURL only when the file exists.
            // Otherwise the item has no file path.
            if (!string.IsNullOrEmpty(thumbnailPath) && System.IO.File.Exists(thumbnailPath))
            {
                item.FilePath = thumbnailPath;
                // Set ThumbnailURL so the UI picks it up via ItemToThumbImage.
                item.ThumbnailURL = thumbnailPath;
            }
            // The item goes into the playlist model and into the visible list. The attachment
            // frame then closes, the headers regenerate from the new item, and the list is shown.
            Playlist.AddItemToPlayList(item);
            ItemsPage.AddItemToList(item);

            CloseAttachmentFrame(false);
            UpdateHeaders();
            ShowItemsList();
        }
    }
}
