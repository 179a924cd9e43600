/*
 * Runs a tabbed wizard page that creates a new user channel or edits an existing one, gathering
 * name, description, logo, banners, moderators, share options and import choices into one channel
 * object. Saving goes through the shared App.ChannelManager. The constructor subscribes to its
 * created, deleted, updated and renamed events. A button then fires a register, rename or update
 * request, and the matching handler finishes the flow or reports the failure. A static reference
 * to the newest instance lets each new page unsubscribe the previous page's handlers.
 * Unsaved-change detection compares the text boxes with a snapshot plus a dirty flag set by image,
 * moderator and share edits, and both outgoing navigation and the cancel path use it. Picked
 * images are resized into a temp folder, moved into the channel's local storage folder, and
 * uploaded on save under the name captured when the save starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using TelmeTo;
using TelmeTo.ServiceReference;

namespace Calrorio
{
    public partial class EditUserChannelPage : Page
    {
        /// <summary>
        /// The channel model the wizard writes into. EditChannel sets it, and
        /// WizardTabs_SelectionChanged creates an empty one when it is null. The review tab copies
        /// the text boxes into it, and the update, rename and register calls send this object to
        /// the server.
        /// </summary>
        private TelmeToChannel m_ChannelBeingEdited { get; set; }
        /// <summary>
        /// Set only when the page is opened from the compose page. When set, creation, cancel and
        /// list updates return to the compose page's new-channel flow instead of the channel list.
        /// </summary>
        ComposePackagePage m_ComposePage = null;
        /// <summary>
        /// The list page to refresh and show again after a create, delete or cancel when there is
        /// no compose page; when both are null, the main window's "userchannels" command is used
        /// instead.
        /// </summary>
        UserChannelListPage m_UserChannelListPage = null;

        // Snapshot of channel fields at load, for dirty-check warnings
        private string m_OriginalName = string.Empty;
        private string m_OriginalDescription = string.Empty;
        private string m_OriginalBannerURL = string.Empty;
        private string m_OriginalPublisherID = string.Empty;
        /// <summary>
        /// Until this is true, HasUnsavedChanges reports only m_bDirty and ignores the text boxes.
        /// CheckName and SaveButton_Click also treat the name as changed only while it is set.
        /// EditChannel clears it, a deferred TakeSnapshot sets it, and the successful create and
        /// update handlers clear it again.
        /// </summary>
        private bool m_bSnapshotTaken = false;
        /// <summary>
        /// Records edits the text snapshot cannot see: picked or cleared images, moderators,
        /// Facebook share options and an imported description. TakeSnapshot and the successful
        /// create and update handlers reset it.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Holds the most recently constructed page. The constructor calls CleanUp on the previous
        /// holder before replacing it, so only the newest instance keeps its ChannelManager
        /// handlers attached.
        /// </summary>
        public static EditUserChannelPage TheOneEditUserChannelPage = null;
        /// <summary>
        /// Becomes true once an outgoing navigation is allowed, after which
        /// NavigationService_Navigating returns at once without prompting. Nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool m_bNavigatingAway = false;

        /// <summary>
        /// Detaches the four ChannelManager handlers. A freshly built delegate removes the
        /// subscribed one because delegate equality compares the target instance and the method.
        /// The Loaded, Unloaded and Navigating hooks are not touched here.
        /// </summary>
        public void CleanUp()
        {
            App.ChannelManager.UserChannelCreatedComplete -= new SSChannelManager.UserChannelCreatedHandler(SSChannelManager_UserChannelCreatedComplete);
            App.ChannelManager.UserChannelDeletedComplete -= new SSChannelManager.UserChannelDeletedHandler(SSChannelManager_UserChannelDeletedComplete);
            App.ChannelManager.UserChannelUpdated -= new SSChannelManager.UserChannelUpdatedHandler(SSChannelManager_UserChannelUpdated);
            App.ChannelManager.ChannelRenamed -= new System.Action<TelmeToDBResult, string, string>(SSChannelManager_ChannelRenamed);

        }
        /// <summary>
        /// The name captured when a save or create starts. The upload helpers pass it as the
        /// channel folder on the server, so graphics go under the name being saved to even while
        /// m_ChannelBeingEdited.Name is still the old one during a rename.
        /// </summary>
        string m_strName = null;
        /// <summary>
        /// Set by SaveButton_Click just before the server rename is requested, and cleared by
        /// SSChannelManager_ChannelRenamed whatever the result.
        /// </summary>
        bool m_bRenameInProgress = false;
        /// <summary>
        /// Local path of the resized logo inside the channel storage folder, as returned by
        /// MoveTemporaryAvatar. Null or empty means UploadLogo skips the logo. ChangeAvatar_Click
        /// empties it before opening its dialog, so cancelling that dialog also drops an earlier
        /// pick from the next upload.
        /// </summary>
        string m_strChannelAvatarPath = null;
        /// <summary>
        /// Local path of the resized horizontal banner. It is set only when a banner file is picked
        /// and moved, and UploadHorizontalBanner skips the upload while it is null or empty.
        /// </summary>
        string m_strHorizontalBannerPath = null;
        /// <summary>
        /// Local path of the resized vertical banner, set the same way as the horizontal one and
        /// read by UploadVerticalBanner.
        /// </summary>
        string m_strVerticalBannerPath = null;
        /// <summary>
        /// Start folder for the image pickers when the user setting "LastAttachmentsPath" has no
        /// value.
        /// </summary>
        string strMyPicturesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="userChannelListPage"></param>
        /// <param name="composePage"></param>
        public EditUserChannelPage(UserChannelListPage userChannelListPage = null, ComposePackagePage composePage = null)
        {
            // Detaching the previous instance first keeps an earlier page from reacting to server
            // results meant for this one.
            if (TheOneEditUserChannelPage != null)
                TheOneEditUserChannelPage.CleanUp();
            TheOneEditUserChannelPage = this;
            m_ComposePage = composePage;
            m_UserChannelListPage = userChannelListPage;
            InitializeComponent();
            // The page starts in create mode, with Save hidden, New Channel shown and the name
            // panel visible. EditChannel switches these for an existing channel.
            SaveButton.Visibility = Visibility.Collapsed;
            NewChannelButton.Visibility = Visibility.Visible;
            CreateNamePanel.Visibility = Visibility.Visible;

            // Removing before adding leaves this instance subscribed exactly once, even if the
            // same handler was already attached. The same pattern is repeated for the deleted,
            // updated and renamed events.
            App.ChannelManager.UserChannelCreatedComplete -= new SSChannelManager.UserChannelCreatedHandler(SSChannelManager_UserChannelCreatedComplete);
            App.ChannelManager.UserChannelCreatedComplete += new SSChannelManager.UserChannelCreatedHandler(SSChannelManager_UserChannelCreatedComplete);

            App.ChannelManager.UserChannelDeletedComplete -= new SSChannelManager.UserChannelDeletedHandler(SSChannelManager_UserChannelDeletedComplete);
            App.ChannelManager.UserChannelDeletedComplete += new SSChannelManager.UserChannelDeletedHandler(SSChannelManager_UserChannelDeletedComplete);

            App.ChannelManager.UserChannelUpdated -= new SSChannelManager.UserChannelUpdatedHandler(SSChannelManager_UserChannelUpdated);
            App.ChannelManager.UserChannelUpdated += new SSChannelManager.UserChannelUpdatedHandler(SSChannelManager_UserChannelUpdated);

            App.ChannelManager.ChannelRenamed -= new System.Action<TelmeToDBResult, string, string>(SSChannelManager_ChannelRenamed);
            App.ChannelManager.ChannelRenamed += new System.Action<TelmeToDBResult, string, string>(SSChannelManager_ChannelRenamed);

            // Start a global Facebook Page sync so results are ready when the user reaches the Facebook tab
            if (App.FacebookPage.LoggedOn)
                StartFacebookPageImport();

            ShowLogonFacebookPanel(App.FacebookPage.LoggedOn);
            // If navigating away with unsaved changes, warn the user.
            this.Loaded += EditUserChannelPage_Loaded;
            // The Navigating hook is attached on Loaded and removed on Unloaded. NavigationService
            // can be null until the page is hosted in a navigation container, and pairing the two
            // calls keeps a reloaded page from subscribing twice.
            this.Unloaded += EditUserChannelPage_Unloaded;

            // Take initial snapshot of channel fields for dirty-check
            TakeSnapshot();
        }

        private void EditUserChannelPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService != null)
                this.NavigationService.Navigating += NavigationService_Navigating;
        }

        private void EditUserChannelPage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService != null)
                this.NavigationService.Navigating -= NavigationService_Navigating;
        }

        /// <summary>
        /// Prompts on an outgoing navigation when HasUnsavedChanges is true. Answering No cancels
        /// the navigation and leaves m_bNavigatingAway false, so a later attempt prompts again.
        /// Back navigation, and any navigation after one has already been allowed, passes without a
        /// prompt.
        /// </summary>
        private void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (m_bNavigatingAway) return;
            // Don't prompt for Back-button navigation
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back) return;
            if (HasUnsavedChanges())
            {
                var result = MessageWindow.ShowMessageWindow("You have unsaved channel changes. Leave without saving?", "Unsaved Changes", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Reached when there were no changes or the user chose to leave without saving; later
            // Navigating events then skip the check.
            m_bNavigatingAway = true;
        }

        private void ShowLogonFacebookPanel(bool bUserIsLoggedOn)
        {
        }

        /// <summary>
        /// Start importing the user's Facebook Pages so the results are
        /// already populated when the Facebook tab is reached.
        /// </summary>
        private void StartFacebookPageImport()
        {
            // A separate ContactBooksPage instance performs the import. It is held in no field,
            // and this page only listens for its list's DataContext change as the signal that page
            // results have arrived.
            ContactBooksPage contactBooksPage = new ContactBooksPage();
            contactBooksPage.FacebookPagesList.DataContextChanged += FacebookPagesList_DataContextChanged;
            contactBooksPage.StartFacebookImport();
        }

        /// <summary>
        /// Runs each time the import page's list receives a new data context, and then reads the
        /// channel's stored share option again.
        /// </summary>
        private void FacebookPagesList_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ParseFacebookPageIDAndSetSelectedPage();
        }

        /// <summary>
        /// Set this channel as the one being edited
        /// </summary>
        /// <param name="channel"></param>
        public void EditChannel(TelmeToChannel channel)
        {
            // Clears the snapshot flag first, so HasUnsavedChanges does not compare the refilled
            // text boxes with the previous channel's values until the deferred TakeSnapshot runs.
            m_bSnapshotTaken = false;
            try
            {
                SaveButton.Visibility = Visibility.Visible;
                NewChannelButton.Visibility = Visibility.Collapsed;

                // Chooses between the locally saved XML copy and the object passed in. If the XML
                // copy has a later LastUpdate, its fields fill the form. A missing file, or an
                // equal or earlier time, keeps the passed object.
                TelmeToChannel xmlChannel = UserChannelListPage.ReadUserChannelXML(channel.Name);
                if (xmlChannel != null && xmlChannel.LastUpdate > channel.LastUpdate)
                {
                    m_ChannelBeingEdited = xmlChannel;
                }
                else
                    m_ChannelBeingEdited = channel;

                // The DataContext feeds the XAML bindings from the chosen object, while the three
                // text boxes are filled explicitly from the same object.
                this.DataContext = m_ChannelBeingEdited;
                txtName.Text = m_ChannelBeingEdited.Name;
                txtDescription.Text = m_ChannelBeingEdited.Description;
                txtPublisherID.Text = m_ChannelBeingEdited.AdsensePublisherID;

                // Banner images and BannerURL come from the passed channel, not from the chosen
                // copy. Appending the current tick count as a query gives each load a distinct
                // URI, so WPF does not reuse a banner it cached earlier.
                if (!string.IsNullOrEmpty(channel.VerticalBanner))
                {
                    VerticalBannerImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(channel.VerticalBanner.Trim() + "?t=" + System.DateTime.Now.Ticks.ToString()));
                }

                if (!string.IsNullOrEmpty(channel.HorizontalBanner))
                {
                    HorizontalBannerImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(channel.HorizontalBanner.Trim() + "?t=" + System.DateTime.Now.Ticks.ToString()));
                }

                txtBannerURL.Text = channel.BannerURL;

                CreateNamePanel.Visibility = Visibility.Collapsed;
                LighthouseImage.Visibility = Visibility.Collapsed;
                // Jumping straight to the logo tab raises WizardTabs_SelectionChanged, which runs
                // CheckName on the name set above. Because the snapshot flag is still false, the
                // server availability check runs only if that name is empty.
                WizardTabs.SelectedItem = LogoPanel;
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the form can be left partly filled. The finally
                // block still schedules the snapshot.
                App.LogException(ex);
            }
            finally
            {
                // Defer snapshot until the tab switch has been processed
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(TakeSnapshot));
            }
        }

        /// <summary>
        /// Capture text values for dirty-check comparison
        /// </summary>
        private void TakeSnapshot()
        {
            // Only the four text boxes are captured. Everything else relies on m_bDirty, which is
            // reset here. The constructor calls this with empty boxes, and EditChannel calls it
            // after the form is filled.
            m_OriginalName = txtName.Text;
            m_OriginalDescription = txtDescription.Text;
            m_OriginalBannerURL = txtBannerURL.Text;
            m_OriginalPublisherID = txtPublisherID.Text;
            m_bDirty = false;
            m_bSnapshotTaken = true;
        }

        /// <summary>
        /// Returns true if the user has made changes which haven't been saved
        /// </summary>
        public bool HasUnsavedChanges()
        {
            // The checks run in order. A dirty flag wins even before any snapshot. Without a
            // snapshot the text is not compared. The text comparison is exact and untrimmed, so
            // adding a single trailing space counts as a change. Any exception while inspecting
            // the YouTube page is swallowed and the result is false.
            if (m_bDirty) return true;
            if (!m_bSnapshotTaken) return false;
            if (txtName.Text != m_OriginalName ||
                txtDescription.Text != m_OriginalDescription ||
                txtBannerURL.Text != m_OriginalBannerURL ||
                txtPublisherID.Text != m_OriginalPublisherID)
                return true;
            try
            {
                // A loaded YouTube import page with at least one entry in VideoList counts as
                // unsaved work, whether or not any entry is Selected.
                ImportYoutubePage youtubeImportPage = ImportYoutubeFrame.Content as ImportYoutubePage;
                if (youtubeImportPage != null && youtubeImportPage.VideoList != null &&
                    youtubeImportPage.VideoList.Count() > 0)
                    return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Bring the Facebook tab into view
        /// </summary>
        public void SetFacebookTab()
        {
            // Changing SelectedItem raises WizardTabs_SelectionChanged, which runs CheckName and
            // can send the wizard back to tab 0.
            WizardTabs.SelectedItem = FacebookPanel;
        }

        /// <summary>
        /// Save button 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            // The clicked button stays disabled. Only the update and rename failure handlers
            // re-enable SaveButton. The untrimmed name is captured before any rename starts, so
            // the uploads that follow target the name being saved to.
            m_strName = txtName.Text;
            // If the user changed the name via the Name tab, rename the server-side
            // channel first, then let the rename-completed handler save the rest.
            if (m_bSnapshotTaken && txtName.Text.Trim() != m_OriginalName.Trim())
            {
                // When a snapshot exists and the trimmed name differs, for example "Cats" saved
                // and "Cats TV" typed, the save is split. This request renames the channel on the
                // server and returns, and SSChannelManager_ChannelRenamed calls SaveChannelFields
                // only after a successful rename.
                ShowStatusMesssage("renaming channel '" + m_OriginalName + "' to '" + txtName.Text.Trim() + "'...");
                m_bRenameInProgress = true;
                App.ChannelManager.RenameChannelOnServer(m_OriginalName, txtName.Text.Trim(), App.CurrentUser.ID);
                return;
            }
            SaveChannelFields();
        }

        private void SaveChannelFields()
        {
            // Uploads and imports run synchronously on the UI thread before the update request is
            // sent. The server result arrives in SSChannelManager_UserChannelUpdated.
            ShowStatusMesssage("saving channel '" + txtName.Text + "'...");
            UploadGraphicsAndPublishImports();
            ShowStatusMesssage("updating channel '" + txtName.Text + "'...");
            // The object sent holds the fields the review tab last copied in and, after a rename,
            // the new Name and LCName.
            App.ChannelManager.UpdateUserChannelOnServer(App.CurrentUser, m_ChannelBeingEdited);
        }

        private void DiscoverButton_Click(object sender, RoutedEventArgs e)
        {
            MessageWindow.ShowMessageWindow("test?", "test", MessageBoxButton.YesNo);
        }

        private void UploadGraphicsAndPublishImports()
        {
            // Graphics are uploaded before imported videos are published. Both finish before the
            // caller asks the server to update or register the channel.
            UpdateGraphics();
            PublishImports();
        }

        private void PublishImports()
        {
            // Publishes each Selected entry from the embedded YouTube page, one at a time, into
            // the channel named in the text box. A failure on one video beeps and shows its
            // message, and then the loop moves on to the next. With no page or a null list,
            // nothing is published.
            ImportYoutubePage youtubeImportPage = ImportYoutubeFrame.Content as ImportYoutubePage;

            if (youtubeImportPage != null && youtubeImportPage.VideoList != null)
            {
                foreach (ImportYoutubePage.YoutubeVideoEntry video in youtubeImportPage.VideoList)
                {
                    if (video.Selected)
                    {
                        try
                        {
                            ShowStatusMesssage("adding ' " + video.Title + " to "
                                            + txtName.Text + "'...");
                            StatusImage.Source = video.ThumbnailImage;
                            ImportYoutubePage.PublishYoutubePackage(video, txtName.Text);
                            // This loop blocks the UI thread, so pumping the dispatcher and
                            // updating the layout let the status text and thumbnail repaint
                            // between videos. The 340 ms pause spaces out the publish calls, so
                            // ten selected videos add at least 3.4 seconds.
                            App.DoEventsWPF();
                            this.UpdateLayout();
                            System.Threading.Thread.Sleep(340);
                        }
                        catch (Exception ex)
                        {
                            App.Beep();
                            ShowStatusMesssage(ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads logo, horizontal banner and vertical banner in that order. Each step is followed
        /// by a dispatcher pump and a one-second sleep whether or not a file was uploaded, so every
        /// save waits at least three seconds here. An exception skips the remaining uploads and
        /// shows the error, but the caller still continues with its server request.
        /// </summary>
        private void UpdateGraphics()
        {
            try
            {
                ShowStatusMesssage("updating logo for '" + txtName.Text + "'...");
                UploadLogo();

                App.DoEventsWPF();
                System.Threading.Thread.Sleep(1000);

                ShowStatusMesssage("updating horizontal banner for '" + txtName.Text + "'...");
                UploadHorizontalBanner();
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(1000);

                ShowStatusMesssage("updating vertical banner for '" + txtName.Text + "'...");
                UploadVerticalBanner();
                App.DoEventsWPF();
                System.Threading.Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                ShowStatusMesssage("error uploading graphics for '" + txtName.Text + " :" + ex.Message);
            }
        }

        /// <summary>
        /// Skipped when no logo was picked. Otherwise the file is uploaded under the current user's
        /// ID and the captured m_strName, with progress logged through App.LogEvent.
        /// </summary>
        private void UploadLogo()
        {
            if (!string.IsNullOrEmpty(m_strChannelAvatarPath))
            {
                SSFile.UploadUserChannelFile(m_strChannelAvatarPath,
                                 App.CurrentUser.ID,
                                 m_strName,
                                 new SSManifest.LogEventHandler(App.LogEvent));
            }
        }

        /// <summary>
        /// Same pattern as UploadLogo, applied to the horizontal banner path.
        /// </summary>
        private void UploadHorizontalBanner()
        {
            if (!string.IsNullOrEmpty(m_strHorizontalBannerPath))
            {
                SSFile.UploadUserChannelFile(m_strHorizontalBannerPath,
                                 App.CurrentUser.ID,
                                 m_strName, // don't use m_ChannelBeingEdited.Name as user might be renaming
                                 new SSManifest.LogEventHandler(App.LogEvent));
            }
        }

        /// <summary>
        /// Same pattern as UploadLogo, applied to the vertical banner path.
        /// </summary>
        private void UploadVerticalBanner()
        {
            if (!string.IsNullOrEmpty(m_strVerticalBannerPath))
            {
                SSFile.UploadUserChannelFile(m_strVerticalBannerPath,
                                 App.CurrentUser.ID,
                                 m_strName, // don't use m_ChannelBeingEdited.Name as user might be renaming
                                 new SSManifest.LogEventHandler(App.LogEvent));
            }
        }

        /// <summary>
        /// Create flow. After confirmation it captures the name, uploads graphics, publishes
        /// imports and then registers the channel, and the result arrives in
        /// SSChannelManager_UserChannelCreatedComplete. The name comes from
        /// m_ChannelBeingEdited.Name, which holds whatever the review tab last copied from the text
        /// box.
        /// </summary>
        private void NewChannelButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageWindow.ShowMessageWindow("are you sure?", "you are about to create a channel named '" + m_ChannelBeingEdited.Name + "'.", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            m_strName = m_ChannelBeingEdited.Name;

            UploadGraphicsAndPublishImports();
            ShowStatusMesssage("registering channel: " + m_ChannelBeingEdited.Name);
            App.ChannelManager.RegisterNewUserChannel(m_ChannelBeingEdited);
        }

        /// <summary>
        /// Rename button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the name tab again and selects the whole name, so typing replaces it. The new
            // name is only acted on at save time, by comparing it with the snapshot.
            CreateNamePanel.Visibility = Visibility.Visible;
            WizardTabs.SelectedItem = NamePanel;
            txtName.Focus();
            txtName.SelectAll();
        }

        /// <summary>
        /// show status message (basic) and optional ok button
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="bShowOK"></param>
        private void ShowStatusMesssage(string strMessage, bool bShowOK = false)
        {
            // A single status panel is shared by every step, and each call overwrites the previous
            // text. The OK button appears only when asked for, as in the server failure handlers,
            // and OKButton_Click hides the panel.
            StatusPanel.Visibility = Visibility.Visible;
            txtStatus.Text = strMessage;
            if (bShowOK)
            {
                OKButton.Visibility = Visibility.Visible;
            }
            else
            {
                OKButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hide status message panel
        /// </summary>
        private void HideStatusMessage()
        {
            StatusPanel.Visibility = Visibility.Collapsed;
            txtStatus.Text = string.Empty;
        }

        /// <summary>
        /// On success, the change tracking is cleared before the page switches to the user channels
        /// list, so the navigation prompt does not fire for a completed save. On failure, the
        /// server message is shown with an OK button and Save is re-enabled for a retry.
        /// </summary>
        private void SSChannelManager_UserChannelUpdated(TelmeToChannel channel)
        {
            if (channel.Result.Results == TelmeToDBResults.TelmeToSuccess)
            {
                m_bSnapshotTaken = false; // Reset snapshot
                m_bDirty = false;
                HideStatusMessage();
                // Return to the Channels page (user page)
                App.FoldersPage.ChannelListPage.Pivot.SetCommand("my channels");
                App.MainAppWindow.RunCommand("userchannels");
            }
            else
            {
                ShowStatusMesssage(channel.Result.Message, true);
                SaveButton.IsEnabled = true;
                App.Beep();
            }
        }

        /// <summary>
        /// Second half of a renaming save. On success the local object takes the new Name and a
        /// lowercased LCName, so "My Cats" gives "my cats", and then the normal field save runs. On
        /// failure nothing else is saved and Save is re-enabled.
        /// </summary>
        private void SSChannelManager_ChannelRenamed(TelmeToDBResult result, string oldName, string newName)
        {
            if (result.Results == TelmeToDBResults.TelmeToSuccess)
            {
                m_bRenameInProgress = false;
                m_ChannelBeingEdited.Name = newName;
                m_ChannelBeingEdited.LCName = newName.ToLower();
                SaveChannelFields();
            }
            else
            {
                m_bRenameInProgress = false;
                ShowStatusMesssage("Rename failed: " + result.Message, true);
                SaveButton.IsEnabled = true;
                App.Beep();
            }
        }

        /// <summary>
        /// Called after a channel is fetched or deleted. It refreshes the list page if there is
        /// one, then returns to the compose page's recipients and publish frame, or else to the
        /// list page with "my channels" selected, or else to the main window's "userchannels"
        /// command.
        /// </summary>
        private void UpdateLists()
        {   // These calls are common to both created/deleted
            if (m_UserChannelListPage != null)
                m_UserChannelListPage.RefreshChannelList();
            if (m_ComposePage != null)
            {
                m_ComposePage.RecipientsPanel.Visibility = Visibility.Visible;
                m_ComposePage.OpenPublishFrame();
            }
            else if (m_UserChannelListPage != null)
            {
                m_UserChannelListPage.m_ChannelListPage.Pivot.SetCommand("my channels");
                m_UserChannelListPage.m_ChannelListPage.ShowPageFrame(m_UserChannelListPage);
            }
            else
                App.MainAppWindow.RunCommand("userchannels");
        }

        /// <summary>
        /// Moves the staged temp logo into the storage folder for the currently typed name,
        /// replacing any file already there, and returns the new path. It returns null when no
        /// staged file exists or when an error occurs, and shows errors in a message window. The
        /// existing file is deleted first because File.Move refuses to overwrite a destination.
        /// </summary>
        private string MoveTemporaryAvatar()
        {
            try
            {
                // The file name is appended directly to the paths returned by App.GetTempPath and
                // App.GetChannelStoragePath, with no separator added here.
                string strFileName = App.GetTempPath("ChannelTemp") + "ChannelLogo.jpg";
                BackgroundImage.Source = null;
                // The folder for the typed name must exist before the move, so it is created
                // first.
                UserChannelListPage.AddChannelFolder(txtName.Text);
                string newName = App.GetChannelStoragePath(txtName.Text) + "ChannelLogo.jpg";
                if (File.Exists(strFileName))
                {
                    if (File.Exists(newName))
                        File.Delete(newName);
                    File.Move(strFileName, newName);
                    return newName;
                }
            }
            catch (Exception exc)
            {
                MessageWindow.ShowMessageWindow(exc.Message, "error moving avatar");
            }

            return null;
        }

        /// <summary>
        /// Same move-and-replace pattern as MoveTemporaryAvatar, applied to the horizontal banner.
        /// It returns null when nothing is staged or an error occurs.
        /// </summary>
        private string MoveTemporaryHorizontalBanner()
        {
            try
            {
                string strFileName = App.GetTempPath("ChannelTemp") + "HorizontalBanner.jpg";
                UserChannelListPage.AddChannelFolder(txtName.Text);
                // Here a backslash is placed between the storage path and the file name.
                string newName = App.GetChannelStoragePath(txtName.Text) + @"\HorizontalBanner.jpg";
                if (File.Exists(strFileName))
                {
                    if (File.Exists(newName))
                        File.Delete(newName);
                    File.Move(strFileName, newName);
                    return newName;
                }
            }
            catch (Exception exc)
            {
                MessageWindow.ShowMessageWindow(exc.Message, "error moving h banner");
            }

            return null;
        }

        /// <summary>
        /// Same move-and-replace pattern as MoveTemporaryAvatar, applied to the vertical banner.
        /// </summary>
        private string MoveTemporaryVerticalBanner()
        {
            try
            {
                string strFileName = App.GetTempPath("ChannelTemp") + "VerticalBanner.jpg";
                UserChannelListPage.AddChannelFolder(txtName.Text);
                string newName = App.GetChannelStoragePath(txtName.Text) + @"\VerticalBanner.jpg";
                if (File.Exists(strFileName))
                {
                    if (File.Exists(newName))
                        File.Delete(newName);
                    File.Move(strFileName, newName);
                    return newName;
                }
            }
            catch (Exception exc)
            {
                MessageWindow.ShowMessageWindow(exc.Message, "error moving v banner");
            }

            return null;
        }

        /// <summary>
        /// Removes only the staged logo from the temp folder; banner temp files are left alone. A
        /// successful pick has already moved this file, so this mainly clears a staged logo that a
        /// failed move left behind.
        /// </summary>
        private void DeleteTemporaryAvatar()
        {
            string strFileName = App.GetTempPath("ChannelTemp") + @"\ChannelLogo.jpg";
            if (File.Exists(strFileName))
                File.Delete(strFileName);
        }

        /// <summary>
        /// On a failed result it shows the message, beeps and returns false. On success it writes
        /// the local folder and XML, syncs the user's channel list, and requests a fresh server
        /// copy whose completion runs UpdateLists.
        /// </summary>
        private bool UpdateChannel(TelmeToChannel Channel)
        {
            if (Channel.Result.Results != TelmeTo.ServiceReference.TelmeToDBResults.TelmeToSuccess)
            {
                ShowStatusMesssage(Channel.Result.Message);
                App.Beep();
                return false;
            }


            UserChannelListPage.AddChannelFolder(Channel.Name);
            UserChannelListPage.WriteOutUserChannelXML(Channel);
            ShowStatusMesssage("syncing channel: " + Channel.Name);
            App.FoldersPage.ChannelListPage.SyncCurrentUserChannels(Channel.Name, true);
            App.ChannelManager.UpdateLocalChannelFromServer(new SSChannel(Channel.Name), SSChannelManager_GetChannelCompleted);
            return true;
        }

        /// <summary>
        /// The event arguments are ignored. Completion only triggers the list refresh and
        /// navigation in UpdateLists.
        /// </summary>
        void SSChannelManager_GetChannelCompleted(object sender, TelmeTo.ServiceReference.GetChannelCompletedEventArgs e)
        {
            UpdateLists();
        }

        /// <summary>
        /// On failure it shows the server message with OK, beeps and returns to the name tab. On
        /// success the returned channel object replaces the local one, change tracking is cleared,
        /// the local folder and XML are written, the list is synced and shown, and any compose
        /// page's new-channel panel is closed.
        /// </summary>
        private void SSChannelManager_UserChannelCreatedComplete(TelmeToChannel channel)
        {
            if (channel.Result.Results != TelmeToDBResults.TelmeToSuccess)
            {
                ShowStatusMesssage(channel.Result.Message, true);
                App.Beep();
                WizardTabs.SelectedItem = NamePanel;

            }
            else
            {
                m_ChannelBeingEdited = channel;
                m_bSnapshotTaken = false;
                m_bDirty = false;
                UserChannelListPage.AddChannelFolder(channel.Name);
                UserChannelListPage.WriteOutUserChannelXML(channel);
                ShowStatusMesssage("channel created: " + channel.Name);
                App.FoldersPage.ChannelListPage.SyncCurrentUserChannels(channel.Name, true);
                // Show the channels page so the new channel shows up
                App.FoldersPage.ChannelListPage.RunCommand("userchannels");
                if (m_ComposePage != null)
                    m_ComposePage.CloseNewUserChannel();
            }
        }

        /// <summary>
        /// Selecting the review tab raises WizardTabs_SelectionChanged, which validates the name
        /// and copies the text boxes into the channel object.
        /// </summary>
        private void GotoReviewAndSave(object sender, RoutedEventArgs e)
        {
            WizardTabs.SelectedItem = ReviewPanel;
        }

        /// <summary>
        /// Cancel button handler
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The branches run in order. With no channel object, nothing happens. With a compose
            // page, it closes without a prompt. With an empty channel name, it goes to the user
            // channels list without a prompt, even if a description was typed. Only a named
            // channel opened without a compose page reaches the unsaved-changes prompt and the
            // staged-logo cleanup below.
            if (m_ChannelBeingEdited != null)
            {
                if (m_ComposePage != null)
                {
                    m_ComposePage.CloseNewUserChannel();
                    return;
                }
                else if (string.IsNullOrEmpty(m_ChannelBeingEdited.Name))
                {
                    App.MainAppWindow.RunCommand("userchannels");
                    return;
                }
            }
            else
            {
                return;
            }

            if (HasUnsavedChanges())
            {
                // OK discards the changes and continues; Cancel keeps the user on the page.
                var result = MessageWindow.ShowMessageWindow("abort?", "any changes will be lost", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                    return;
            }

            DeleteTemporaryAvatar();
            if (m_ComposePage != null)
            {
                m_ComposePage.CloseNewUserChannel();
            }
            else if (m_UserChannelListPage != null)
            {
                m_UserChannelListPage.m_ChannelListPage.Pivot.SetCommand("my channels");
                m_UserChannelListPage.m_ChannelListPage.ShowPageFrame(m_UserChannelListPage);
            }
            else
                App.MainAppWindow.RunCommand("userchannels");
        }

        /// <summary>
        /// Select and show a horizontal banner image for use on web site
        /// </summary>
        public void SetHorizontalBanner(string strBannerPath)
        {
            // Only an existing file longer than zero bytes is shown; anything else returns and
            // leaves the image unchanged. OnLoad reads the whole file up front, and
            // IgnoreImageCache forces a fresh read even when the same path was shown before.
            // Exceptions are swallowed.
            try
            {
                string strFilename = null;
                if (!string.IsNullOrEmpty(strBannerPath))
                {
                    FileInfo fileInfo = new FileInfo(strBannerPath);
                    if (fileInfo.Exists && fileInfo.Length > 0)
                    {
                        strFilename = strBannerPath;
                    }
                }

                if (string.IsNullOrEmpty(strFilename))
                    return;

                var logo = new System.Windows.Media.Imaging.BitmapImage();
                logo.BeginInit();
                logo.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                logo.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                logo.UriSource = new Uri(strFilename);
                logo.EndInit();

                // As an example of the URL built below, a name typed as " My Cats " is trimmed and
                // escaped to "My%20Cats" in the banner URL path.
                HorizontalBannerImage.Source = logo;
                // The published URL is built from the channel name at the time of selection, with
                // the name URL-escaped.
                m_ChannelBeingEdited.HorizontalBanner = "https://storage.example/" + App.CurrentUser.ID + "/channels/" + Uri.EscapeDataString(txtName.Text.Trim()) + "/HorizontalBanner.jpg";
            }
            catch
            {
            }
        }

        /// <summary>
        /// Select and show a vertical banner image for use on web site
        /// </summary>
        public void SetVerticalBanner(string strBannerPath)
        {
            // Same checks and loading as SetHorizontalBanner, applied to the vertical banner image
            // and URL.
            try
            {
                string strFilename = null;
                if (!string.IsNullOrEmpty(strBannerPath))
                {
                    FileInfo fileInfo = new FileInfo(strBannerPath);
                    if (fileInfo.Exists && fileInfo.Length > 0)
                    {
                        strFilename = strBannerPath;
                    }
                }

                if (String.IsNullOrEmpty(strFilename))
                    return;

                var logo = new System.Windows.Media.Imaging.BitmapImage();
                logo.BeginInit();
                logo.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                logo.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                logo.UriSource = new Uri(strFilename);
                logo.EndInit();

                VerticalBannerImage.Source = logo;
                // The published URL is built from the channel name at the time of selection, with
                // the name URL-escaped.
                m_ChannelBeingEdited.VerticalBanner = "https://storage.example/" + App.CurrentUser.ID + "/channels/" + Uri.EscapeDataString(txtName.Text.Trim()) + "/VerticalBanner.jpg";
            }
            catch
            {
            }
        }

        /// <summary>
        /// Select and show an image from arbitrary location
        /// </summary>
        /// <param name="strAvatarPath"></param>
        public void SetAvatar(string strAvatarPath)
        {
            // A valid file is shown and also saved as the "AvatarImage" user setting. Otherwise
            // the bundled Television.png is shown, so a null path from a failed move shows the
            // default picture. The same bitmap goes to both BackgroundImage and LogoImage, and
            // exceptions are swallowed.
            try
            {
                string strImagePath = null;

                if (!string.IsNullOrEmpty(strAvatarPath))
                {
                    FileInfo fileInfo = new FileInfo(strAvatarPath);
                    if (fileInfo.Exists && fileInfo.Length > 0)
                    {
                        strImagePath = strAvatarPath;
                        App.SaveUserSetting("AvatarImage", strAvatarPath);
                    }
                }

                if (string.IsNullOrEmpty(strImagePath))
                {
                    strImagePath = App.GetImagePath("Television.png");
                }

                var image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                image.UriSource = new Uri(strImagePath);
                image.EndInit();
                LighthouseImage.Visibility = Visibility.Collapsed; // Hide LighthouseImage so it doesn't scale in
                BackgroundImage.Source = LogoImage.Source = image;
            }
            catch
            {
            }
        }

        /// <summary>
        /// On failure it shows the message without an OK button and stops. On success it hides the
        /// status, opens the user channels page, deletes the local channel folder, syncs the list
        /// with false, and then lets UpdateLists choose where to go.
        /// </summary>
        private void SSChannelManager_UserChannelDeletedComplete(TelmeToChannel channel)
        {
            if (channel.Result.Results != TelmeToDBResults.TelmeToSuccess)
            {
                ShowStatusMesssage(channel.Result.Message);
                App.Beep();
                return;
            }

            HideStatusMessage();
            App.ShowUserChannelsPage();

            UserChannelListPage.DeleteChannelFolder(channel.Name);
            App.FoldersPage.ChannelListPage.SyncCurrentUserChannels(channel.Name, false);

            UpdateLists();
        }

        /// <summary>
        /// Handle all of the wizard buttons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void WizardButton_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are dispatched by Tag. "manageads", "back", "finish" and "cancel" are
            // handled directly. Any other tag, and a missing tag (mapped to "no tag"), acts as
            // Next.
            Button btnSelected = sender as Button;
            string strTag = null;
            if (btnSelected != null && btnSelected.Tag != null)
                strTag = btnSelected.Tag.ToString();
            else
                strTag = "no tag";

            int iSelIndex = WizardTabs.SelectedIndex;
            switch (strTag)
            {
                case "manageads":
                    // The ads portal needs a server ID, so a channel that has not been created yet
                    // stops here with a message.
                    if (string.IsNullOrEmpty(m_ChannelBeingEdited.ID))
                    {
                        MessageWindow.ShowMessageWindow("channel must be created first");
                        return;
                    }
                    string strToken = App.Token;
                    string strURL = @"https://broadcaster-portal.example/portal?channel=" + m_ChannelBeingEdited.Name + @"&action=moderate&AppToken=" + strToken + "&appEmail=" + App.CurrentUser.EmailAddress + "&appInstallation=" + App.InstallationID;
                    App.NavigateURL(strURL);
                    return;

                case "back":
                    // Back steps one tab toward index 0 and beeps when already at the first tab.
                    if (iSelIndex > 0)
                        WizardTabs.SelectedIndex = --iSelIndex;
                    else
                        App.Beep();
                    return;

                case "finish":
                    GotoReviewAndSave(null, null);
                    return;

                case "cancel":
                    Cancel_Click(null, null);
                    return;

            }
            // Next on tab 0 must pass CheckName before advancing. Leaving the other tabs is
            // validated through WizardTabs_SelectionChanged instead.
            if (iSelIndex == 0 && !CheckName())
                return;

            // Advancing the index raises WizardTabs_SelectionChanged for the new tab.
            if (iSelIndex < WizardTabs.Items.Count)
                WizardTabs.SelectedIndex = ++iSelIndex;
        }

        private void btnKeyboard_Click(object sender, RoutedEventArgs e)
        {
            App.ShowOnScreenKeyboard(true);
        }

        /// <summary>
        /// Validate the channel name
        /// </summary>
        /// <returns></returns>
        private bool CheckName()
        {
            // Rules are checked in order: the YouTube tab is exempt; the trimmed name is written
            // back; it needs at least 4 characters, so "abc" fails while " abcd " becomes "abcd"
            // and passes; then no invalid file-name characters, no single quote, no '#', and
            // finally server availability. Each failure writes its reason to txtInstructions,
            // beeps and returns false, and an exception is handled the same way.
            try
            {
                if (WizardTabs.SelectedItem as System.Windows.Controls.TabItem == YoutubePanel)
                    return true; // Don't support nav to other tabs without a channel name

                // Writing the trimmed value back changes the text box itself, and that change
                // feeds the snapshot comparison.
                txtName.Text = txtName.Text.Trim();
                if (txtName.Text.Length < 4)
                {
                    txtInstructions.Text = "name must be at least 4 characters";
                    App.Beep();
                    return false;
                }

                // The name also becomes a local folder name, so characters that
                // Path.GetInvalidFileNameChars returns are rejected. On Windows this set includes
                // the double quote. For "Cat/Dog:TV" the message lists "/:".
                char[] invalidFileChars = Path.GetInvalidFileNameChars();
                var strValidName = new string(txtName.Text.Where(x => !invalidFileChars.Contains(x)).ToArray());
                var strInValidChars = new string(txtName.Text.Where(x => invalidFileChars.Contains(x)).ToArray()); // Get invalid chars for user feedback so they know what changed
                if (txtName.Text != strValidName)
                {
                    txtInstructions.Text = "name can not contain the following characters: " + strInValidChars;
                    App.Beep();
                    return false;
                }


                strValidName = strValidName.Replace("'", ""); // remove single quotes
                if (txtName.Text != strValidName)
                {
                    txtInstructions.Text = "name can not contain quotes (single or double):";
                    App.Beep();
                    return false;
                }

                strValidName = strValidName.Replace("#", ""); // remove pound (IIS server doesn't like this)
                if (txtName.Text != strValidName)
                {
                    txtInstructions.Text = "name can not contain pound symbol (#):";
                    App.Beep();
                    return false;
                }

                // And confirm the name's still available
                // when it is a NEW CHANNEL or when the user has CHANGED THE NAME
                if (String.IsNullOrEmpty(m_ChannelBeingEdited.Name) || (m_bSnapshotTaken && txtName.Text.Trim() != m_OriginalName.Trim()))
                {
                    // IsChannelNameAvailable is called on the UI thread each time this check runs
                    // for a new or changed name, so it can repeat as the user moves between tabs.
                    if (!App.ChannelManager.IsChannelNameAvailable(txtName.Text))
                    {
                        txtInstructions.Text = "name is in use already. please pick another name";
                        App.Beep();
                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                txtInstructions.Text = "error... try again :" + exc.Message;
                App.Beep();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handler for sharing a post to a page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PostToFacebookPageButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked item's DataContext is a PageResult. All share options are replaced by
            // one entry built from its ID and Name, so ID "123" and name "Cats" give
            // "facebook-page-123-Cats".
            PageResult result = (sender as FrameworkElement).DataContext as PageResult;

            string strID = result.ID;
            m_ChannelBeingEdited.ShareOptions = new string[1];
            m_ChannelBeingEdited.ShareOptions[0] = "facebook-page-" + strID + "-" + result.Name;
            m_bDirty = true;

            SetSelectedFacebookPage(result);
        }

        private void SetSelectedFacebookPage(PageResult result)
        {
        }

        /// <summary>
        /// Allow user to choose another facebook page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeFacebookPageAssociation_Click(object sender, RoutedEventArgs e)
        {
            // Keeps every share option that does not contain "facebook", which removes all
            // Facebook associations at once. ShareOptions must be non-null here.
            List<string> remainingShareOptions = new List<string>();
            foreach (string strOption in m_ChannelBeingEdited.ShareOptions)
            {
                if (!strOption.Contains("facebook"))
                {
                    remainingShareOptions.Add(strOption);
                }
            }

            m_ChannelBeingEdited.ShareOptions = remainingShareOptions.ToArray();
            m_bDirty = true;
        }

        /// <summary>
        /// Open the YouTube import as a floating panel so the user isn't stuck
        /// in the wizard's narrow tab area.
        /// </summary>
        private void OpenYoutubeBrowseWindow_Click(object sender, RoutedEventArgs e)
        {
            // Hosts a new import page in its own sliding window. Three callbacks connect it to
            // this page: the name supplier reads txtName at the moment it is called, imported info
            // goes to ApplyImportedChannelInfo, and the close callback slides the window away
            // while ignoring errors. A failure to open is logged and shown.
            try
            {
                ImportYoutubePage page = new ImportYoutubePage();
                // Open it as a detached floating panel.
                SlidingFrameWindow window = new SlidingFrameWindow();

                page.StartBrowseInWindow(
                    // Channel name typed while creating the channel.
                    () => txtName.Text,
                    // Apply the imported identity to this channel.
                    info => ApplyImportedChannelInfo(info),
                    // Close when done.
                    () =>
                    {
                        try { window.SlideUpAndClose(true); } catch { }
                        return;
                    });

                window.NavigatePage(page);
                window.SlideDown(false);
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                MessageWindow.ShowMessageWindow("Couldn't open the YouTube importer: " + ex.Message,
                                                "Import from YouTube");
            }
        }

        /// <summary>
        /// Populate channel fields with imported profile values (YouTube, etc.).
        /// </summary>
        public void ApplyImportedChannelInfo(ImportYoutubePage.ImportedChannelInfo info)
        {
            // Null input is ignored. A name fills the box only when it is empty, and it is caught
            // later by the text snapshot comparison. A description overwrites the box and sets
            // m_bDirty. An avatar asks before replacing an existing local logo, and otherwise
            // downloads straight away. Errors are logged.
            if (info == null)
                return;
            try
            {
                if (!string.IsNullOrWhiteSpace(info.Name) && string.IsNullOrWhiteSpace(txtName.Text))
                    txtName.Text = info.Name.Trim();
                if (!string.IsNullOrWhiteSpace(info.Description))
                {
                    txtDescription.Text = info.Description.Trim();
                    m_bDirty = true;
                }
                if (!string.IsNullOrWhiteSpace(info.Avatar))
                {
                    bool bHasExistingLogo = false;
                    try
                    {
                        // Looks for a logo file in the storage folder of the typed name. Any error
                        // during the check counts as having no logo.
                        bHasExistingLogo = !string.IsNullOrWhiteSpace(txtName.Text) &&
                            System.IO.File.Exists(App.GetChannelStoragePath(txtName.Text) + "ChannelLogo.jpg");
                    }
                    catch { }
                    if (bHasExistingLogo)
                    {
                        // This prompt uses the standard WPF MessageBox rather than MessageWindow.
                        if (System.Windows.MessageBox.Show("This channel already has a logo. Replace it with the YouTube channel's avatar?",
                                                           "Replace channel logo", System.Windows.MessageBoxButton.YesNo,
                                                           System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                            DownloadAndSetChannelLogo(info.Avatar);
                    }
                    else
                        DownloadAndSetChannelLogo(info.Avatar);
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex);
            }
        }

        // Download an imported avatar, resize it to the same 300x200 max used by
        // ChangeAvatar_Click, and stage it for the channel save via the channel temp folder.
        private void DownloadAndSetChannelLogo(string url)
        {
            // The download runs synchronously on the UI thread into a temp file. Any earlier
            // staged ChannelLogo.jpg is deleted first because the resize writes to that path.
            // After the move, the path is recorded for upload on save and shown. The source file
            // is removed on a best-effort basis, and failures are only logged, with no message to
            // the user.
            try
            {
                string tmp = App.GetTempPath("ChannelTemp") + "yt_avatar_src.img";
                using (var wc = new System.Net.WebClient()) { wc.DownloadFile(url, tmp); }
                string resized = App.GetTempPath("ChannelTemp") + "ChannelLogo.jpg";
                if (File.Exists(resized)) File.Delete(resized);
                TelmeTo.SSPlayList.ResizePhoto(tmp, resized, 300, 200);
                m_strChannelAvatarPath = MoveTemporaryAvatar();
                SetAvatar(m_strChannelAvatarPath);
                m_bDirty = true;
                try { File.Delete(tmp); } catch { }
            }
            catch (Exception ex)
            {
                App.LogEvent("channel logo import failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Reveal the embedded YouTube import panel and wire it to this
        /// channel's name box so it reads the value live.
        /// </summary>
        private void ShowYoutubeImport_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the placeholder for the embedded frame, then connects the name supplier.
            YoutubeImportPlaceholder.Visibility = Visibility.Collapsed;
            ImportYoutubeFrame.Visibility = Visibility.Visible;

            WireYoutubeChannelName();
        }

        // Wire the YouTube import page's channel-name delegate to this page's
        // txtName, now if the page already exists, otherwise once it has loaded.
        private void WireYoutubeChannelName()
        {
            var page = ImportYoutubeFrame.Content as ImportYoutubePage;
            if (page != null)
            {
                page.GetChannelName = () => this.txtName.Text;
            }
            else
            {
                System.Windows.Navigation.LoadCompletedEventHandler h = null;
                // The handler removes itself on the first LoadCompleted, so the wiring runs once.
                // The delegate reads txtName whenever the import page asks, not when it is
                // assigned.
                h = (s, e) =>
                {
                    ImportYoutubeFrame.LoadCompleted -= h;
                    var p = ImportYoutubeFrame.Content as ImportYoutubePage;
                    if (p != null)
                        p.GetChannelName = () => this.txtName.Text;
                };
                ImportYoutubeFrame.LoadCompleted += h;
            }
        }

        /// <summary>
        /// Open the social media import for the platform named in the button's
        /// Tag, so each imported package is associated to this channel.
        /// </summary>
        private void ImportSocialMedia_Click(object sender, RoutedEventArgs e)
        {
            // The button Tag names the platform, with "Social Media" as the default. The ??
            // operator falls back to the text box only when the channel object or its Name is
            // null, so an empty Name of "" is passed as it is.
            string platform = (sender as System.Windows.Controls.Button)?.Tag?.ToString();
            if (platform == null) platform = "Social Media";
            string channel = m_ChannelBeingEdited?.Name ?? this.txtName.Text;
            var page = new ImportSocialMediaPage(platform, channel, null);
            SlidingFrameWindow window = new SlidingFrameWindow();
            window.NavigatePage(page);
            window.SlideDown(false);
        }

        /// <summary>
        /// Browse to a locally-downloaded social media export (ZIP) and
        /// import it as content tagged to this channel.
        /// </summary>
        private void BrowseSocialMediaExport_Click(object sender, RoutedEventArgs e)
        {
            // The platform defaults to "Facebook". The picker starts in the Downloads folder under
            // the user profile, and cancelling it opens nothing. The chosen ZIP path goes to the
            // import page.
            string platform = (sender as System.Windows.Controls.Button)?.Tag?.ToString() ?? "Facebook";
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select " + platform + " export file",
                Filter = "ZIP files (*.zip)|*.zip",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\Downloads"
            };
            if (!dlg.ShowDialog().GetValueOrDefault())
                return;
            string channel = m_ChannelBeingEdited?.Name ?? this.txtName.Text;
            var page = new ImportSocialMediaPage(platform, channel, dlg.FileName);
            SlidingFrameWindow window = new SlidingFrameWindow();
            window.NavigatePage(page);
            window.SlideDown(false);
        }

        // --- Moderators ---------------------------------------------------

        private void LoadModerators()
        {
            // Moderators is an object array; each non-null entry is shown through ToString.
            // m_ChannelBeingEdited must be non-null here.
            var mods = new List<string>();
            if (m_ChannelBeingEdited.Moderators != null)
                foreach (var m in m_ChannelBeingEdited.Moderators)
                    if (m != null) mods.Add(m.ToString());
            ModeratorsListBox.ItemsSource = null;
            ModeratorsListBox.ItemsSource = mods;
        }

        private void AddModerator_Click(object sender, RoutedEventArgs e)
        {
            string email = txtModeratorEmail.Text.Trim();
            if (string.IsNullOrEmpty(email) || !email.Contains("@"))
            {
                txtInstructions.Text = "enter a valid email address";
                App.Beep();
                return;
            }
            var mods = (m_ChannelBeingEdited.Moderators != null)
                ? m_ChannelBeingEdited.Moderators.ToList()
                : new System.Collections.Generic.List<object>();
            if (mods.Any(m => m != null && m.ToString().Equals(email, StringComparison.OrdinalIgnoreCase)))
            {
                txtInstructions.Text = "this person is already a moderator";
                App.Beep();
                return;
            }
            mods.Add(email);
            m_ChannelBeingEdited.Moderators = mods.ToArray();
            m_bDirty = true;
            txtModeratorEmail.Text = string.Empty;
            LoadModerators();
            txtInstructions.Text = email + " added as moderator";
        }

        private void RemoveModerator_Click(object sender, RoutedEventArgs e)
        {
            // The address comes from the button's Tag. Matching uses exact, case-sensitive string
            // equality and removes only the first match, and an unknown address changes nothing.
            Button btn = sender as Button;
            if (btn == null || btn.Tag == null) return;
            string email = btn.Tag.ToString();
            var mods = (m_ChannelBeingEdited.Moderators != null)
                ? m_ChannelBeingEdited.Moderators.ToList()
                : new System.Collections.Generic.List<object>();
            var match = mods.FirstOrDefault(m => m != null && m.ToString() == email);
            if (match != null)
            {
                mods.Remove(match);
                m_ChannelBeingEdited.Moderators = mods.ToArray();
                m_bDirty = true;
                LoadModerators();
                txtInstructions.Text = email + " removed";
            }
        }

        /// <summary>
        /// Holds the per-tab logic for every tab change. It creates an empty channel object when
        /// none exists so later handlers have a target. The name tab hides Back and Finish. Any
        /// other tab must pass CheckName, or the wizard jumps back to index 0.
        /// </summary>
        private void WizardTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_ChannelBeingEdited == null)
                m_ChannelBeingEdited = new TelmeToChannel();

            if (WizardTabs.SelectedItem == NamePanel)
            {
                BackButton.Visibility = Visibility.Collapsed;
                FinishButton.Visibility = Visibility.Collapsed;
                txtInstructions.Text = "channel rename not yet tested.  data loss is possible";
                txtNameTop.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (!CheckName())
                {
                    // Setting index 0 raises this handler again, now for the name tab. Index 0 is
                    // treated as the name tab both here and in WizardButton_Click.
                    WizardTabs.SelectedIndex = 0;
                    return;
                }
                txtNameTop.Visibility = Visibility.Visible;
                FinishButton.Visibility = Visibility.Visible;
                BackButton.Visibility = Visibility.Visible;
                BackButton.IsEnabled = true;

            }


            if (WizardTabs.SelectedItem == DescPanel)
                txtInstructions.Text = "tell us why we should subscribe to your channel";
            if (WizardTabs.SelectedItem == LogoPanel)
            {
                // Back is disabled on the logo tab, which is the tab EditChannel opens on.
                BackButton.IsEnabled = false;
                txtInstructions.Text = "select and upload a photo as your channel logo";
            }
            if (WizardTabs.SelectedItem == FacebookPanel) { txtInstructions.Text = "import content from your Facebook page"; }
            if (WizardTabs.SelectedItem == TwitterPanel) { txtInstructions.Text = "import content from X"; }
            if (WizardTabs.SelectedItem == YoutubePanel) { txtInstructions.Text = "import your YouTube videos to your channel"; }
            if (WizardTabs.SelectedItem == BannerPanel)
                txtInstructions.Text = "make money with mitaren";

            if (WizardTabs.SelectedItem == ModeratorsPanel)
            {
                txtInstructions.Text = "add or remove moderators for your channel";
                LoadModerators();
            }

            if (WizardTabs.SelectedItem == ReviewPanel)
            {
                if (m_ChannelBeingEdited.ShareOptions == null || m_ChannelBeingEdited.ShareOptions.Count() == 0)
                {
                    FacebookReviewPanel.Visibility = Visibility.Collapsed;

                }
                ImportYoutubePage youtubeImportPage = this.ImportYoutubeFrame.Content as ImportYoutubePage;
                if (youtubeImportPage != null && youtubeImportPage.VideoList != null && youtubeImportPage.VideoList.Count() > 0)
                {
                    // The count covers every entry in VideoList, while PublishImports later
                    // publishes only the Selected ones.
                    txtYoutubeCount.Text = youtubeImportPage.VideoList.Count().ToString() + " youtube videos will be imported";
                }
                txtInstructions.Text = "review the info and save";

                // This is where the text boxes reach the channel object. The save and register
                // calls send the object as it was last filled here.
                m_ChannelBeingEdited.Name = this.txtName.Text.Trim();
                m_ChannelBeingEdited.Description = this.txtDescription.Text.Trim();
                m_ChannelBeingEdited.OwnerAvatar = App.CurrentUser.Avatar;
                m_ChannelBeingEdited.OwnerID = App.CurrentUser.ID;
                m_ChannelBeingEdited.AdsensePublisherID = this.txtPublisherID.Text;
                m_ChannelBeingEdited.BannerURL = this.txtBannerURL.Text;
                this.ReviewPanel.DataContext = null;
                this.ReviewPanel.DataContext = m_ChannelBeingEdited;
                // On the review tab the wizard bar is hidden and the review buttons are shown;
                // every other tab reverses this.
                this.WizardButtonBar.Visibility = Visibility.Hidden;
                this.ReviewPanelButtons.Visibility = Visibility.Visible;
            }
            else
            {
                this.WizardButtonBar.Visibility = Visibility.Visible;
                this.ReviewPanelButtons.Visibility = Visibility.Collapsed;
            }

            if (WizardTabs.SelectedItem == ReviewPanel || WizardTabs.SelectedItem == NamePanel)
                this.SavePanel.Visibility = Visibility.Hidden;
            else
                this.SavePanel.Visibility = Visibility.Visible;
        }

        private void ParseFacebookPageIDAndSetSelectedPage()
        {
            // A null channel object is logged and beeps. Otherwise the first share option is split
            // on '-' following the layout in the comment below.
            if (m_ChannelBeingEdited == null)
            {
                App.LogEvent("ParseFacebookPageIDAndSetSelectedPage m_ChannelBeingEdited == null");
                App.Beep();
                return;
            }
            if (m_ChannelBeingEdited.ShareOptions != null && m_ChannelBeingEdited.ShareOptions.Count() > 0)
            {
                string strShareOption = m_ChannelBeingEdited.ShareOptions[0];
                if (!string.IsNullOrEmpty(strShareOption) && strShareOption != "none")
                {
                    var items = strShareOption.Split('-').ToList();
                    string strID = items[2]; // Share options look like this: facebook-page-<page id>-<page name>
                }
            }
        }

        private void LogonFacebook_Click(object sender, RoutedEventArgs e)
        {
            // Cancel stops here; OK starts the same Facebook page import used by the constructor
            // and the sync button.
            if (MessageWindow.ShowMessageWindow("this will only work if you logon facebook with the email associated with this mitaren account:" + App.CurrentUserEmail, "you will be logged off if you use a different email adddress", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return;

            StartFacebookPageImport();
        }

        /// <summary>
        /// NOT IN USE
        /// </summary>
        /// <param name="strChannelName"></param>
        /// <returns></returns>
        private bool ValidateChannelName(string strChannelName)
        {
            if (String.IsNullOrEmpty(strChannelName))
                return false;

            return true;
        }

        #region facebook
        /// <summary>
        /// NOT IN USE 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FacebookPageSync_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// universal handler for hyperlink clicks,using associated uid as url. keeps xaml from being too bulky and potentially reusable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UidLinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Uid holds the link and its Content supplies the title; an empty Uid
            // opens nothing.
            var senderButton = sender as Button;
            if (senderButton == null)
                return;

            string strLink = senderButton.Uid;
            if (!string.IsNullOrEmpty(strLink))
                App.LaunchURLInProcess(strLink, senderButton.Content.ToString());
        }
        private void ViewFacebookPage_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// OK button 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            StatusPanel.Visibility = Visibility.Collapsed;
        }

        #endregion

        private void ViewPage_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext must be a PageResult, whose Link and Name are
            // passed on.
            PageResult pageResult = (sender as Button).DataContext as PageResult;
            App.LaunchURLInProcess(pageResult.Link, pageResult.Name);
        }

        #region ignore - future functionality
        private void Null_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MakeMoney_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://broadcaster-portal.example/broadcasters");
        }

        private void MoreAdsenseInfo_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.shoutmeloud.com/adsense-guide");
        }

        private void txtPublisherID_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        #endregion


        /// <summary>
        /// Add a channel photo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeAvatar_Click(object sender, RoutedEventArgs e)
        {
            // Uses a WinForms dialog that starts in the last attachments path or My Pictures. The
            // pick is resized with 300 and 200 into the temp ChannelLogo.jpg, replacing any
            // earlier one, then moved to the storage folder for the typed name, shown, and marked
            // dirty. A wait cursor covers the work, and a vanished file beeps.
            m_strChannelAvatarPath = string.Empty;
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            string strLastAttachmentsPath = App.GetUserSetting("LastAttachmentsPath", strMyPicturesDirectory);
            dlg.Filter = "Image Files(*.bmp;*.jpg;*.gif;*.png)|*.bmp;*.jpg;*.gif;*.png";
            dlg.InitialDirectory = strLastAttachmentsPath;
            string strChannelAvatarFileName = App.GetTempPath("ChannelTemp") + @"\ChannelLogo.jpg";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileInfo fileInfo = new FileInfo(dlg.FileName);
                if (fileInfo.Exists)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    if (File.Exists(strChannelAvatarFileName))
                        File.Delete(strChannelAvatarFileName);
                    SSPlayList.ResizePhoto(fileInfo.FullName, strChannelAvatarFileName, 300, 200);
                    m_strChannelAvatarPath = MoveTemporaryAvatar();
                    SetAvatar(m_strChannelAvatarPath);
                    m_bDirty = true;
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                    App.Beep();
            }
        }

        private void ChangeHorizontalBanner(object sender, RoutedEventArgs e)
        {
            // Same flow as ChangeAvatar_Click, but it resizes with 728 and 90 into
            // HorizontalBanner.jpg. It does not clear m_strHorizontalBannerPath before the dialog
            // opens.
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            string strLastAttachmentsPath = App.GetUserSetting("LastAttachmentsPath", strMyPicturesDirectory);
            dlg.Filter = "Image Files(*.bmp;*.jpg;*.gif;*.png)|*.bmp;*.jpg;*.gif;*.png";
            dlg.InitialDirectory = strLastAttachmentsPath;
            string strHBannerFileName = App.GetTempPath("ChannelTemp") + @"\HorizontalBanner.jpg";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileInfo fileInfo = new FileInfo(dlg.FileName);
                if (fileInfo.Exists)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    if (File.Exists(strHBannerFileName))
                        File.Delete(strHBannerFileName);
                    SSPlayList.ResizePhoto(fileInfo.FullName, strHBannerFileName, 728, 90);
                    m_strHorizontalBannerPath = MoveTemporaryHorizontalBanner();
                    SetHorizontalBanner(m_strHorizontalBannerPath);
                    m_bDirty = true;
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                    App.Beep();
            }
        }

        /// <summary>
        /// Clears the banner URL on the channel object and the displayed image, and sets m_bDirty.
        /// m_strHorizontalBannerPath and the local file are left as they were.
        /// </summary>
        private void ClearHorizontalBanner(object sender, RoutedEventArgs e)
        {
            m_ChannelBeingEdited.HorizontalBanner = null;
            HorizontalBannerImage.Source = null;
            m_bDirty = true;
        }

        /// <summary>
        /// Clears the vertical banner URL and image and sets m_bDirty. m_strVerticalBannerPath is
        /// left as it was.
        /// </summary>
        private void ClearVerticalBanner(object sender, RoutedEventArgs e)
        {
            m_ChannelBeingEdited.VerticalBanner = null;
            VerticalBannerImage.Source = null;
            m_bDirty = true;
        }

        private void ChangeVerticalBanner(object sender, RoutedEventArgs e)
        {
            // Same flow as ChangeHorizontalBanner, but it resizes with 120 and 600 into
            // VerticalBanner.jpg.
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            string strLastAttachmentsPath = App.GetUserSetting("LastAttachmentsPath", strMyPicturesDirectory);
            dlg.Filter = "Image Files(*.bmp;*.jpg;*.gif;*.png)|*.bmp;*.jpg;*.gif;*.png";
            dlg.InitialDirectory = strLastAttachmentsPath;
            string strVBannerFileName = App.GetTempPath("ChannelTemp") + @"\VerticalBanner.jpg";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileInfo fileInfo = new FileInfo(dlg.FileName);
                if (fileInfo.Exists)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    if (File.Exists(strVBannerFileName))
                        File.Delete(strVBannerFileName);
                    SSPlayList.ResizePhoto(fileInfo.FullName, strVBannerFileName, 120, 600);
                    m_strVerticalBannerPath = MoveTemporaryVerticalBanner();
                    SetVerticalBanner(m_strVerticalBannerPath);
                    m_bDirty = true;
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                    App.Beep();
            }
        }

        /// <summary>
        /// Starts a new import through StartFacebookPageImport, which again creates its own
        /// ContactBooksPage.
        /// </summary>
        private void SyncFacebookPagesButton_Click(object sender, RoutedEventArgs e)
        {
            StartFacebookPageImport();
        }

    }
}
