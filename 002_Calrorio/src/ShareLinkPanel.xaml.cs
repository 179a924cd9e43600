/*
 * Lets the user turn a URL into a UTM-tagged share link, copy it, and record when it was posted.
 * Initialize binds a ShareLinkViewModel and an optional local store. Most handlers do nothing
 * until it has run. Typed combo text is committed to the view model on Enter, on lost focus and
 * before copying. View-model selection changes are pushed back into the combo text through one
 * deferred dispatcher call. Copy saves a pending link locally and to the server, and Mark as
 * Posted records the posting in both places and raises PostedClicked.
 */
using Microsoft.Web.WebView2.Wpf;
using TelmeTo;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using UserControl = System.Windows.Controls.UserControl;

namespace Calrorio
{
    public partial class ShareLinkPanel : UserControl
    {
        /// <summary>
        /// Alpha 51 of 255 gives a translucent white background behind white text in each combo's
        /// edit box.
        /// </summary>
        private static readonly System.Windows.Media.Brush _comboBg = new SolidColorBrush(System.Windows.Media.Color.FromArgb(51, 255, 255, 255));
        private static readonly System.Windows.Media.Brush _comboFg = System.Windows.Media.Brushes.White;

        private ShareLinkViewModel _vm;
        private ShareLinkStore _store;
        /// <summary>
        /// Link added to the store by the last copy and waiting for Mark as Posted; cleared once it
        /// is marked.
        /// </summary>
        private SavedShareLink _pendingLink;
        /// <summary>
        /// Id returned by the server save and used by MarkPosted_Click; it stays set after marking.
        /// </summary>
        private string _serverLinkId;
        /// <summary>
        /// Set while a sync is queued, so a burst of property changes produces one combo refresh.
        /// </summary>
        private bool _syncPending;

        // Context for server-side save
        private string _packageId;
        private string _ownerId;
        private string _channel;
        private string _subject;

        /// <summary>
        /// Write-only, so a host can replace the subject passed to Initialize before the link is
        /// copied.
        /// </summary>
        public string PackageSubject
        {
            set { _subject = value; }
        }

        public event Action LinkCopied;
        public event Action PostedClicked;

        public ShareLinkPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call adds another PropertyChanged handler. Without a store, copying still works and
        /// still saves to the server, but the Mark as Posted button never appears.
        /// </summary>
        public void Initialize(ShareLinkViewModel vm, ShareLinkStore store = null,
            string packageId = null, string ownerId = null, string channel = null, string subject = null)
        {
            _vm = vm;
            _store = store;
            _packageId = packageId;
            _ownerId = ownerId;
            _channel = channel;
            _subject = subject;
            DataContext = _vm;

            _vm.PropertyChanged += VM_PropertyChanged;

            // Show URL input and hide UTM fields until a URL is entered
            if (_vm.ShowUrlInput)
            {
                // When ShowUrlInput is false, both panels keep the visibility set in XAML.
                UrlInputPanel.Visibility = Visibility.Visible;
                UtmFieldsPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only the four UTM selections trigger a sync; all other property changes are
                // ignored.
                case "SelectedSource":
                case "SelectedMedium":
                case "SelectedCampaign":
                case "SelectedContent":
                    SyncComboBoxes();
                    break;
            }
        }

        public void SyncComboBoxes()
        {
            // If four selections change in a row, the first change queues the sync, the next three
            // return here, and a single refresh runs afterwards.
            if (_syncPending) return;
            _syncPending = true;

            // ContextIdle runs after pending input and layout work. The flag is cleared first so
            // that changes made during the refresh can queue another one.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() =>
            {
                _syncPending = false;
                if (_vm == null) return;
                SetComboText(cmbSource, _vm.SelectedSource);
                SetComboText(cmbMedium, _vm.SelectedMedium);
                SetComboText(cmbCampaign, _vm.SelectedCampaign);
                SetComboText(cmbContent, _vm.SelectedContent);
            }));
        }

        private void SetComboText(ComboBox cmb, string value)
        {
            // Applying the template makes sure PART_EditableTextBox exists before FindName looks
            // for it. A null value restyles the box but keeps its current text.
            cmb.ApplyTemplate();
            var editableTextBox = cmb.Template.FindName("PART_EditableTextBox", cmb) as System.Windows.Controls.TextBox;
            if (editableTextBox != null)
            {
                editableTextBox.Foreground = _comboFg;
                editableTextBox.Background = _comboBg;
                editableTextBox.CaretBrush = _comboFg;
                if (value != null) editableTextBox.Text = value;
            }
            else if (value != null)
            {
                // Without an editable text box, the value goes through ComboBox.Text instead.
                cmb.Text = value;
            }
        }

        #region URL Input Events

        private void txtUrlInput_LostFocus(object sender, RoutedEventArgs e)
        {
            ApplyUrlInput();
        }

        private void txtUrlInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ApplyUrlInput();
                // Move focus to the first UTM combo box
                cmbSource.Focus();
            }
        }

        private void ApplyUrlInput()
        {
            if (_vm == null) return;
            string url = txtUrlInput.Text;
            // Blank input is ignored and the UTM fields stay hidden; any other text becomes the
            // base URL.
            if (string.IsNullOrWhiteSpace(url)) return;

            _vm.SetBaseUrl(url);
            // Show UTM fields now that we have a URL
            UtmFieldsPanel.Visibility = Visibility.Visible;
        }

        #endregion

        #region ComboBox Events

        private void UtmComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox cmb) CommitComboBox(cmb);
        }

        private void UtmComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (sender is ComboBox cmb)
                {
                    CommitComboBox(cmb);
                    cmb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        private void CommitComboBox(ComboBox cmb)
        {
            if (_vm == null) return;
            UtmField field;
            string text = cmb.Text;

            // The field is chosen by which combo instance raised the event, and any other combo is
            // ignored.
            if (cmb == cmbSource) field = UtmField.Source;
            else if (cmb == cmbMedium) field = UtmField.Medium;
            else if (cmb == cmbCampaign) field = UtmField.Campaign;
            else if (cmb == cmbContent) field = UtmField.Content;
            else return;

            // Blank text is not committed, so clearing a box does not clear the value the view
            // model already holds.
            if (!string.IsNullOrWhiteSpace(text))
                _vm.CommitField(field, text);
        }

        /// <summary>
        /// Reads all four boxes directly so that text typed but not yet committed by Enter or lost
        /// focus is included in the generated link.
        /// </summary>
        private void CommitAllFields()
        {
            if (_vm == null) return;
            if (!string.IsNullOrWhiteSpace(cmbSource.Text)) _vm.CommitField(UtmField.Source, cmbSource.Text);
            if (!string.IsNullOrWhiteSpace(cmbMedium.Text)) _vm.CommitField(UtmField.Medium, cmbMedium.Text);
            if (!string.IsNullOrWhiteSpace(cmbCampaign.Text)) _vm.CommitField(UtmField.Campaign, cmbCampaign.Text);
            if (!string.IsNullOrWhiteSpace(cmbContent.Text)) _vm.CommitField(UtmField.Content, cmbContent.Text);
        }

        private void DeleteUtmEntry_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's Tag carries the dropdown item. Entries without a history entry
            // are left alone.
            var item = (sender as System.Windows.Controls.Button)?.Tag as UtmDropdownItem;
            if (item?.HistoryEntry != null)
            {
                _vm.RemoveUserEntry(item.Field, item.HistoryEntry);
            }
            // Marking the click handled keeps it from bubbling up to the combo item that contains
            // the button.
            e.Handled = true;
        }

        #endregion

        private async void CopyShareLink_Click(object sender, RoutedEventArgs e)
        {
            // Fields are committed first so GeneratedUrl reflects what is on screen. An empty
            // result returns before anything is copied or saved.
            CommitAllFields();

            string shareLink = _vm?.GeneratedUrl;
            if (string.IsNullOrEmpty(shareLink)) return;

            System.Windows.Clipboard.SetText(shareLink);
            txtStatus.Text = "Share link copied — paste it, then click Mark as Posted";
            LinkCopied?.Invoke();

            if (_store != null)
            {
                // The local save and the Mark as Posted button happen before the server call is
                // awaited, so they do not wait on the network.
                _pendingLink = _vm.CreateSavedLink();
                _store.Add(_pendingLink);
                btnMarkPosted.Visibility = Visibility.Visible;
            }

            // Save to server for cross-device visibility
            _serverLinkId = await ShareLinkApiClient.SaveShareLinkAsync(
                _packageId, _ownerId, _channel, _subject,
                _vm.BaseUrl, shareLink,
                _vm.DestinationUrl, _vm.SelectedSource, _vm.SelectedMedium,
                _vm.SelectedCampaign, _vm.SelectedContent);
        }

        private async void MarkPosted_Click(object sender, RoutedEventArgs e)
        {
            // Local marking needs a pending link from the last copy. The status shows PostedAt in
            // short "g" format and the user's display name, falling back to the email.
            if (_pendingLink != null && _store != null)
            {
                _store.MarkPosted(_pendingLink);
                txtStatus.Text = "Posted at " + _pendingLink.PostedAt?.ToString("g")
                    + " by " + (_pendingLink.UserDisplayName ?? _pendingLink.UserEmail);
                btnMarkPosted.Visibility = Visibility.Collapsed;
                _pendingLink = null;
            }

            // Also mark on server
            if (!string.IsNullOrEmpty(_serverLinkId))
            {
                await ShareLinkApiClient.MarkPostedAsync(_serverLinkId);
            }

            PostedClicked?.Invoke();
        }
    }
}
