/*
 * Drives posting and sharing for the compose page. The post button leads to a confirmation dialog,
 * and its "yes" answer calls Post. Post records the chosen recipients, channels and share options
 * on the playlist, then converts and templates the package on a BackgroundWorker. The completion
 * handler checks PreparePackageError. On success it hands the playlist to the outbound queue on a
 * pool thread and stashes pending social-share data. On failure it reports through PostStatus, a
 * message window or the sliding frame. App.PackagesPreparing is incremented before the worker
 * starts and decremented where the post fails. The rest handles subject and tag editing, recipient
 * removal, Facebook and other share options, and the animation of the social media frame.
 */
using TelmeTo.ServiceReference;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Linq;
using Calrorio.Controls;
using System.Security.Policy;
using Microsoft.Identity.Client;
using Google.Apis.Auth.OAuth2;
using Google.Apis.YouTube.v3;
using Google.Apis.Util.Store;
using System.Windows.Threading;
using Google.Apis.Gmail.v1;
using System.IO.Packaging;
using RecorderLibrary;
using TelmeTo;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ComposePackagePage.xaml
    /// </summary>
    public partial class ComposePackagePage : System.Windows.Controls.Page
    {
        // ** Methods **
        private bool ValidatePackage ()
        {
            // Shows the confirmation dialog and returns false straight away, whatever the user
            // later picks. The real outcome arrives in the ButtonClicked handler after the dialog
            // is answered.
            App.LogEvent("ValidatePackage: Starting validation - Subject='" + Playlist?.Subject + "', ID='" + Playlist?.ID + "'");
            // An empty subject is replaced by DefaultSubject on both the text box and the
            // playlist, so the dialog shows that subject instead of a blank.
            if (string.IsNullOrEmpty(Playlist.Subject))
            {
                txtSubject.Text = Playlist.Subject = DefaultSubject;
            }
            string strThumbnail = Playlist.Thumbnail;
            // Thumbnail copying is deferred to PreparePackage
            validationPage = new ValidatePackageConfirmation(Playlist);
            // Dispatches on the clicked button's Tag string. "yes" starts Post. "changesubject"
            // puts focus back in the subject box with its text selected. "changeshareoptions"
            // reopens the social media frame. Any other tag does nothing.
            validationPage.ButtonClicked += (Button s, ValidatePackageConfirmation e) =>
            {
                var strTag = s.Tag.ToString();
                App.LogEvent("ValidatePackage: User clicked '" + strTag + "' on confirmation dialog");
                if (strTag == "yes")
                {
                    // The non-modal message is hidden by Post through MessageWindow.HideMessage,
                    // but only when a sliding frame window exists.
                    MessageWindow.ShowNonModalMessage("preparing ...", "please wait");
                    Post();
                }
                else if (strTag == "changesubject")
                {
                    txtSubject.Focus();
                    this.txtSubject.SelectAll();
                }
                else if (strTag == "changeshareoptions")
                {
                    OpenSocialMediaFrame();
                }
            };
            App.LogEvent("ValidatePackage: Showing confirmation dialog");
            MessageWindow.ShowModalPackageValidationPage(validationPage, "Post this veam?");
            return false;
        }
        /// <summary>
        /// Reads straight through to Playlist, so it follows whichever playlist the page currently
        /// holds.
        /// </summary>
        public string PackageId { get { return Playlist.ID; } }
        /// <summary>
        /// Rebuilds the playlist's share data from SharedParties. ResetShareOptions is called
        /// first, then each entry is handled according to its runtime type. Returns true once any
        /// contact, user, channel or recognised share option is met. An empty list, or one holding
        /// only unhandled options, returns false, and Post then aborts. bLogonSocialNetworks only
        /// affects Facebook entries.
        /// </summary>
        private bool SaveSharedParties(bool bLogonSocialNetworks = false)
        {
            // ugly, but assume it will be save until just true is returned
            bool bSaveable = false;

            if (Playlist != null)
                Playlist.ResetShareOptions();

            // Each entry is tested against all four types in turn, not with else-if, so one object
            // can match more than one branch.
            foreach (object sender in SharedParties)
            {
                Contact contact = sender as Contact;
                if (contact != null)
                {
                    App.LogEvent("Adding Contact <" + contact.EmailAddress + "> to Playlist:" + Playlist.ID);
                    // The address book is accessed null-conditionally here, so the contact is
                    // still added as a recipient when ContactsBook is null.
                    App.ContactsBook?.AddOrUpdateAddressBookEntry(contact, true);
                    bSaveable = true;
                    contact.LastContact = System.DateTime.Now;
                    // The recipient is a new TelmeToUser built from the contact's name, address
                    // and avatar text, not the Contact object itself.
                    Playlist.AddRecipient(new TelmeToUser()
                    {
                        Name = contact.Name,
                        EmailAddress = contact.EmailAddress,
                        Avatar = contact.AvatarImage?.ToString(),
                    });
                }
                // Contact is checked before TelmeToUser; an object that is both would be recorded
                // as a recipient twice.
                TelmeToUser user = sender as TelmeToUser;
                if (user != null)
                {
                    App.LogEvent("Adding Recipient <" + user.EmailAddress + "> to Playlist:" + Playlist.ID);
                    // The address book entry is created from the user with LastContact set, so
                    // recipients reached only as TelmeToUser still appear as recent contacts.
                    Playlist.AddRecipient(sender as TelmeToUser);

                    // Now add the contact to the Contact list
                    Contact u = new Contact(user);
                    u.LastContact = System.DateTime.Now;
                    App.ContactsBook.AddOrUpdateAddressBookEntry(u, true);
                    bSaveable = true;
                }
                // Channels are stored on the playlist by name only.
                TelmeToChannel channel = sender as TelmeToChannel;
                if (channel != null)
                {
                    App.LogEvent("Adding channel: " + channel.Name);
                    Playlist.AddChannel(channel.Name);
                    bSaveable = true;
                }
                ShareOption option = sender as ShareOption;
                if (option != null)
                {
                    App.LogEvent("Adding Share option: <" + option.ServiceName + ">");
                    // Matching ignores case through ToLower. The first group of services only
                    // marks the list as saveable and adds nothing to the playlist here. Facebook
                    // builds an encoded option string. Anything else shows a message and leaves
                    // bSaveable unchanged.
                    switch (option.ServiceName.ToLower())
                    {
                        case "rating":
                        case "reddit":
                        case "instagram":
                        case "youtube":
                        case "twitter":
                        case "vimeo":
                            bSaveable = true;
                            break;
                        case "facebook":
                            // During logon, the prompt flag is cleared before
                            // InitializeFacebook(true), so the Facebook check runs again for this
                            // post.
                            if (bLogonSocialNetworks)
                            {
                                //Ensure we still check for facebook auth when logging on.
                                if (App.FacebookPage != null)
                                {
                                    App.FacebookPage.HasFacebookPrompted = false;
                                }
                                App.MainAppWindow.InitializeFacebook(true);
                            }
                            // Builds a hyphen-joined key from the original service name. Example:
                            // ServiceName "facebook", ServiceDesc "page", PageID 123 and
                            // DisplayName "My Page" give "facebook-page" and then
                            // "facebook-page-123". "My Page" becomes "My_Page" and then "MyPage",
                            // ending as "facebook-page-123-MyPage".
                            string strServiceName = option.ServiceName;

                            // experimental
                            if(!string.IsNullOrEmpty(option.ServiceDesc))
                            {
                                strServiceName += "-" + option.ServiceDesc;
                            }

                            // A group appends both its ID and its name. "wall" and any unlisted
                            // description add nothing beyond the description itself.
                            switch (option.ServiceDesc)
                            {
                                case "friend":
                                    strServiceName += "-" + option.FriendID;
                                    break;
                                case "page":
                                    strServiceName += "-" + option.PageID;
                                    break;
                                case "group":
                                    strServiceName += "-" + option.GroupID;
                                    strServiceName += "-" + option.GroupName;
                                    break;
                                case "wall":
                                    // no additional handling
                                    break;
                            }

                            if (!string.IsNullOrEmpty(option.DisplayName))
                            {
                                // strip control and zero length, truncate for sanity, replace - with underscore
                                string strDisplayName = option.DisplayName;
                                // Names over 50 characters keep their first 50 plus "...". The
                                // final letter-or-digit filter then removes the dots, underscores
                                // and everything else that is not a letter or digit. So the
                                // display part never contains the hyphen that separates the
                                // fields.
                                if (strDisplayName.Length > 50)
                                {
                                    strDisplayName = strDisplayName.Substring(0, 50) + "...";
                                }
                                strDisplayName = strDisplayName.Replace(" ", "_");
                                strDisplayName = strDisplayName.Replace("-", "_");
                                strDisplayName = new string(strDisplayName.Where(c => !Char.IsControl(c)).ToArray());
                                strDisplayName = new string(strDisplayName.ToArray().Where(c => Char.IsLetterOrDigit(c)).ToArray());
                                // If the display name filters down to nothing, a trailing hyphen
                                // is still appended.
                                strServiceName += "-" + strDisplayName;

                            }
                            Playlist.AddShareOption(strServiceName);
                            bSaveable = true;
                            break;
                        default:
                            // The option is skipped and does not make the list saveable.
                            MessageWindow.ShowMessageWindow("Unhandled share option: " + option.ServiceName);
                            break;
                    }
                }
            }
            return bSaveable;
        }

        /// <summary>
        /// Acts only when the post button is disabled. It logs the state behind that (attachment
        /// frame, file count, tag length, recipient count), beeps and flashes the validation bar.
        /// </summary>
        private void btnPost_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!btnPost.IsEnabled)
            {
                int files = Playlist?.GetPlayListFileCount() ?? 0;
                App.LogEvent($"btnPost_MouseDown: User clicked DISABLED post button! AttachmentFrameOpen={AttachmentFrameOpen}, attachments={files}, TaggerLength={Tagger.Text.Length}, recipients={SharedParties.Count}");
                App.Beep();
                FlashValidationBar();
            }
        }
        /// <summary>
        /// The checkbox only plays a sound and shows placeholder text.
        /// </summary>
        private void Checkbox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checkbox is a notification for the addressbook listing.
            App.PlaySound("ding");
            txtCheckbox.Text = "not implemented yet";
        }
        /// <summary>
        /// "processing" and "submitted" are raised only when no sliding frame window hosts the
        /// page, because that window is updated instead. "preparepackageerror" is raised whenever a
        /// handler is attached.
        /// </summary>
        public event PostStatusEventHandler PostStatus;

        /// <summary>
        /// Logs and passes control to ValidatePackage. Posting itself waits for the confirmation
        /// dialog.
        /// </summary>
        private void btnPost_Click(object sender, RoutedEventArgs e)
        {
            App.LogEvent("btnPost_Click: Post button clicked, calling ValidatePackage()");
            App.LogActivity($"Package: send — Subject=\"{txtSubject.Text}\", Recipients={SharedParties.Count}");
            ValidatePackage();
        }
        private void Post()
        {
            // Order matters here. Contacts are stamped and saved first. SaveSharedParties then
            // fills the playlist and can abort the post. Then the UI is cleared, and the
            // playlist's subject, tag, thread and owner fields are set. Only after that is the
            // worker started that reads the playlist.
            App.LogEvent($"Post: Starting post process - PlaylistID='{Playlist?.ID}', Subject='{Playlist?.Subject}', SharedParties={SharedParties.Count}");
            foreach (object contact_ in SharedParties)
            {
                Contact contact = contact_ as Contact;
                if (contact != null)
                {
                    contact.LastContact = System.DateTime.Now;
                    App.ContactsBook.AddOrUpdateAddressBookEntry(contact, true);
                }
            }
            // Sorting runs on the UI thread, and Save is queued on the thread pool afterwards, so
            // posting continues without waiting for the address book to be written.
            App.ContactsBook.Sort();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                App.ContactsBook.Save();
            });

            // Passing true re-arms the Facebook logon check for any Facebook share option.
            if (!SaveSharedParties(true))
            {
                App.LogEvent("Post: SaveSharedParties returned false - aborting post");
                return;
            }

            // With a sliding window, that window is hidden and removed from the main window. The
            // failure branch of PreparePackageWorker_RunWorkerCompleted adds it back.
            if (m_SlidingFrameWindow != null)
            {
                m_SlidingFrameWindow.StatusText = "processing...";
                m_SlidingFrameWindow.Hide();
                App.MainAppWindow.RemoveSlidingWindow(m_SlidingFrameWindow);
                MessageWindow.HideMessage();
            }
            else if (PostStatus != null)
            {
                PostStatus("processing");
            }
            // Subject and tag are copied from the controls, so edits whose LostFocus handlers have
            // not fired are still included.
            Playlist.Subject = txtSubject.Text;
            Playlist.Tag = Tagger.Text;
            Playlist.ThreadID = this.ThreadID;
            Playlist.OwnerID = App.CurrentUserID;
            Playlist.OwnerEmail = App.CurrentUserEmail;
            Playlist.OwnerName = App.CurrentUserName;

            App.MainAppWindow.ShowTopPanel(true);
            // Interlocked is used because the counter is also decremented from a pool thread in
            // the completion handler. UpdateOutgoingCount then displays the new value.
            Interlocked.Increment(ref App.PackagesPreparing);
            App.MainAppWindow.UpdateOutgoingCount();

            // post package to sendbox
            App.LogEvent("Post: Starting PreparePackageWorker background thread");
            // A new worker is created for each post. PreparePackageError is cleared before
            // RunWorkerAsync, because the completion handler treats an empty string as success.
            PreparePackageWorker = new BackgroundWorker();
            PreparePackageError = "";
            PreparePackageWorker.DoWork += PreparePackage;
            PreparePackageWorker.RunWorkerCompleted += PreparePackageWorker_RunWorkerCompleted;
            PreparePackageWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Set by PreparePackage on the worker thread and read by the completion handler after the
        /// worker finishes. An empty string means success.
        /// </summary>
        public string PreparePackageError
        {
            get { return m_strPreparePackageError; }
            set
            {
                m_strPreparePackageError = value;
            }
        }
        /// <summary>
        /// Built by concatenation with no separator added. A PackageDirectory of "C:\pkg\" gives
        /// "C:\pkg\_temp".
        /// </summary>
        public string TempDirectory { get { return Playlist.PackageDirectory + "_temp"; } }


        private void PreparePackageWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Success is judged only by PreparePackageError being empty, not by e.Error, because
            // PreparePackage catches its own exceptions and turns them into that message.
            App.LogEvent("PreparePackageWorker_RunWorkerCompleted");
            App.MainWindowStatusText = "";
            if (this.PreparePackageError == "")
            {
                // Store social share info for user's one-time action (user must click to grant pop-up permission)
                StorePendingSocialShareInfo();

                if (m_SlidingFrameWindow != null)
                {
                    m_SlidingFrameWindow.CloseCompleted();
                }
                else if (PostStatus != null)
                {
                    PostStatus("submitted");
                }

                // Capture playlist reference before the sliding window closes and clears it
                SSPlayList composedPlaylist = Playlist;
                // AddOutboundPlaylist runs on the thread pool with the captured reference. If it
                // throws, the counter incremented in Post is given back and the exception is
                // logged.
                ThreadPool.QueueUserWorkItem(_ => {
                    try
                    {
                        App.AddOutboundPlaylist(composedPlaylist);
                    }
                    catch (Exception ex)
                    {
                        if (App.PackagesPreparing > 0)
                            Interlocked.Decrement(ref App.PackagesPreparing);
                        App.LogException(ex);
                    }
                });
            }
            else
            {
                // no error to describe, failure is failure
                if (App.PackagesPreparing > 0)
                    Interlocked.Decrement(ref App.PackagesPreparing);
                // On failure the counter is released and the sliding window is re-added with the
                // error as its status. FrameNavigate is then called with this page.
                if (m_SlidingFrameWindow != null)
                {
                    m_SlidingFrameWindow.StatusText = PreparePackageError;
                    App.MainAppWindow.AddSlidingWindow(m_SlidingFrameWindow);
                }
                App.LogEvent(PreparePackageError);
                // With a PostStatus handler attached, the error goes to it. Otherwise it is shown
                // in a message window queued on the dispatcher at Background priority.
                if (PostStatus != null)
                {
                    PostStatus("preparepackageerror");
                }
                else
                {
                    // This looks A LOT like ValidatePackage, previously was only displayed when review was true
                    this.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        MessageWindow.ShowMessageWindow(PreparePackageError, "error preparing VEAM");
                    }));
                }

                App.MainAppWindow.FrameNavigate(this, true);
            }
        }
        private void PreparePackage(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on the worker thread, in order: convert media, make sure the thumbnail is
                // in the package directory, generate templates (playlist.xml), then the HTML
                // viewer. A failure in conversion or templates sets PreparePackageError and stops.
                // A failed veam.html is only logged and does not fail the post. Any exception
                // becomes the error message.
                App.LogEvent("PreparePackage called");
                Playlist.FFMpegEXEPath = EllaFen.FFMPEGUtilsWrapper.FFMpegPath;
                App.LogEvent("FFMpegEXEPath=" + Playlist.FFMpegEXEPath);
                App.LogEvent("Converting files...");
                // Progress arrives on the worker thread, so the status text is marshalled to the
                // UI with BeginInvoke. With P0 in an en-US culture, 0.42 shows as "converting
                // 42%".
                Playlist.ConvertFilesProgressEvent += (double progress) =>
                {
                    Dispatcher.BeginInvoke(
                        DispatcherPriority.Background,
                        new Action(() =>
                        {
                            App.MainWindowStatusText = "converting " + progress.ToString("P0");
                        }));
                };
                // Playlist.Error is added after a blank line so the user sees the converter's own
                // message.
                if (!Playlist.ConvertFiles())
                {
                    PreparePackageError = "Error Converting Files\r\n\r\n" + Playlist.Error;
                    App.LogEvent(PreparePackageError);
                    return;
                }
                App.LogEvent("Files converted.");

                // Verify the thumbnail image is in the package directory (after conversion)
                EnsureThumbnailInPackageDirectory();

                App.LogEvent("Generating templates...this is where playlist.xml gets created");
                if (!Playlist.GenerateTemplates()) //Assemble package layout
                {
                    PreparePackageError = "Template Generation Failed... " + Playlist.Error;
                    App.LogEvent(PreparePackageError);
                    return;
                }
                App.LogEvent("Templates generated.");

                // Generate offline-capable veam.html viewer
                if (!Playlist.GenerateVeamHtml())
                {
                    App.LogEvent("Warning: veam.html generation failed - " + Playlist.Error);
                }
                else
                {
                    App.LogEvent("veam.html generated.");
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                PreparePackageError = ex.Message;
                return;
            }
        }

        /// <summary>
        /// Ensures the thumbnail image exists in the package directory.
        /// </summary>
        private void EnsureThumbnailInPackageDirectory()
        {
            try
            {
                // Runs after conversion and before templates. Empty or http thumbnails are left
                // alone. Otherwise three sources are tried in order, and the first that exists is
                // copied into the package directory, overwriting. Only the first playlist item is
                // consulted. Every failure, including a missing source, is only logged, so
                // packaging continues.
                string thumbnail = Playlist.Thumbnail;
                if (string.IsNullOrEmpty(thumbnail) || thumbnail.StartsWith("http"))
                    return; // no local thumbnail to handle

                // Joined by plain concatenation, so PackageDirectory has to end with a separator.
                // For example, "C:\pkg\" plus "thumb.jpg" gives "C:\pkg\thumb.jpg".
                string destPath = Playlist.PackageDirectory + thumbnail;
                if (System.IO.File.Exists(destPath))
                {
                    App.LogEvent($"EnsureThumbnail: '{thumbnail}' already in package directory");
                    return;
                }

                // Determine the source path from the corresponding playlist item
                SSPlayListItem item = (Playlist.PlayListItems != null && Playlist.PlayListItems.Count > 0)
                    ? Playlist.PlayListItems[0] : null;
                if (item == null)
                    return;

                // 1. Check ThumbnailURL on the playlist item
                if (!string.IsNullOrEmpty(item.ThumbnailURL) && !item.ThumbnailURL.StartsWith("http")
                    && System.IO.Path.IsPathRooted(item.ThumbnailURL) && System.IO.File.Exists(item.ThumbnailURL))
                {
                    System.IO.File.Copy(item.ThumbnailURL, destPath, overwrite: true);
                    App.LogEvent($"EnsureThumbnail: Copied from ThumbnailURL path '{item.ThumbnailURL}'");
                    return;
                }

                // 2. Check the source directory
                if (!string.IsNullOrEmpty(item.Source))
                {
                    // The thumbnail file name is looked up beside the first item's source file.
                    string sourceDir = System.IO.Path.GetDirectoryName(item.Source);
                    if (sourceDir != null)
                    {
                        string thumbPath = System.IO.Path.Combine(sourceDir, thumbnail);
                        if (System.IO.File.Exists(thumbPath))
                        {
                            System.IO.File.Copy(thumbPath, destPath, overwrite: true);
                            App.LogEvent($"EnsureThumbnail: Copied from source dir '{thumbPath}'");
                            return;
                        }
                    }
                }

                // 3. Last resort: search app directories
                string appPath = App.GetImagePath(thumbnail);
                if (System.IO.File.Exists(appPath))
                {
                    System.IO.File.Copy(appPath, destPath, overwrite: true);
                    App.LogEvent($"EnsureThumbnail: Copied from app images '{appPath}'");
                    return;
                }

                App.LogEvent($"EnsureThumbnail: Could not find source for '{thumbnail}'");
            }
            catch (Exception ex)
            {
                App.LogEvent($"EnsureThumbnail error: {ex.Message}");
            }
        }

        
        
        // ***** Share with options events *****
        private void OpenShareFromButton()
        {
            // The contact page is created once and reused. With an empty address book it opens on
            // the "New" tab. When the saved LastShareOption setting is "Channels", the channel
            // view is opened by calling its click handler with null arguments.
            if (ContactBooksPage == null)
                ContactBooksPage = new ContactBooksPage(this);
            this.SendOptionsFrame.Navigate(ContactBooksPage);
            CurrentSendOptionsPage = ContactBooksPage;

            // Check to see if we have any contacts at all...
            if (App.ContactsBook.GetContacts().Count() == 0)
            {
                ContactBooksPage.SetTab("New");
            }

            OpenShareOptionsFrame();
            ContactBooksPage.SetMiniView();
            if (App.GetUserSetting("LastShareOption") == "Channels")
            {
                PublishChannelButton_Click(null, null);
            }
        }
        public void btnShare_Click(object sender, RoutedEventArgs e)
        {
            // open sharing options
            if (_previewOpen)
                ClosePreviewFrame();

            OpenShareFromButton();

        }
        public void btnEditCompose_Click(object sender, RoutedEventArgs e)
        {
            if (_previewOpen)
                ClosePreviewFrame();
            // Returns to the compose view. The share options close and the Share button replaces
            // the Edit button.
            CloseShareOptionsFrame();
            btnShare.Visibility = Visibility.Visible;
            btnEditCompose.Visibility = Visibility.Hidden;
        }
        public void txtSubject_KeyUp(object sender, KeyEventArgs e)
        {
            // A Tab key-up leaves UseDefaultSubject and the styling as they were.
            if (e.Key == Key.Tab)
                return;

            // Only an empty text box sets UseDefaultSubject. Any other text clears it, and the
            // styling is reapplied on every key-up.
            if (e.Source is System.Windows.Controls.TextBox && (e.Source as System.Windows.Controls.TextBox).Text.Length == 0)
            {
                UseDefaultSubject = true;
            }
            else
            {
                UseDefaultSubject = false;
            }

            ApplySubjectStyling();
            
            ResetSaveTimer();
        }

        private void ResetSaveTimer()
        {
        }


        public void txtSubject_GotFocus(object sender, RoutedEventArgs e)
        {
            // The text is cleared only while it still equals DefaultSubject, so the user types
            // over the placeholder but keeps a real subject. The style then switches to normal
            // black text.
            App.ShowOnScreenKeyboard(true);
            if (txtSubject.Text == DefaultSubject)
            {
                App.PlaySound("Beep");
                txtSubject.Text = "";
            } 
            txtSubject.FontStyle = FontStyles.Normal;
            txtSubject.Foreground = System.Windows.Media.Brushes.Black;
        }
        public void txtSubject_LostFocus(object sender, RoutedEventArgs e)
        {
            App.ShowOnScreenKeyboard(false);
            // Line breaks become spaces, runs of spaces collapse and the text is trimmed. Example:
            // "a\r\n\r\nb" becomes "a  b" and then "a b". Text without line breaks is left
            // untouched, including its outer spaces.
            var txt = txtSubject.Text;
            if (txt != null)
            {
                //Remove returns since that will explode the share screen.
                if (txt.Contains('\r') || txt.Contains('\n'))
                {
                    txt = txt.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
                    String prev = txt;
                    do
                    {
                        txt = txt.Replace("  ", " ");
                    } while (prev != (prev = txt));
                    txtSubject.Text = txt.Trim();
                }
            }


            // An empty subject falls back to DefaultSubject before being copied to the playlist.
            if (txtSubject.Text == "")
            {
                UseDefaultSubject = true;
                txtSubject.Text = DefaultSubject;
            }

            Playlist.Subject = txtSubject.Text;

            ApplySubjectStyling();
            UpdateHeaders();
        }
        private void btnDeleteContact_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // A user may sit in SharedParties as a Contact or as a plain TelmeToUser. Remove is
            // tried with the object first. If nothing is removed, the first TelmeToUser with the
            // same email address is removed instead.
            if (btn.DataContext is TelmeToUser)
            {
                Contact contact = btn.DataContext as Contact;
                // A plain TelmeToUser is wrapped as a Contact so the removal and unselect logic
                // work on one type.
                if (contact == null)
                    contact = new Contact(btn.DataContext as TelmeToUser);
                if (!SharedParties.Remove(contact))
                {
                    foreach (TelmeToUser user_ in SharedParties.OfType<TelmeToUser>())
                    {
                        if (user_.EmailAddress == contact.EmailAddress)
                        {
                            SharedParties.Remove(user_);
                            // The loop stops right after the removal, so enumeration never
                            // continues over the changed collection.
                            break;
                        }
                    }
                }
                // Unselect this guy from the contactbook
                if (ContactBooksPage != null)
                    ContactBooksPage.UnselectContact(contact.EmailAddress);
            }
            else
            {
                // Any other entry is removed as the object bound to the button.
                SharedParties.Remove(btn.DataContext);
            }
            UpdateHeaders();
        }
        private void Tagger_GotFocus(object sender, RoutedEventArgs e)
        {
            App.ShowOnScreenKeyboard(true);
        }
        private void Tagger_LostFocus(object sender, RoutedEventArgs e)
        {
            App.ShowOnScreenKeyboard(false);
            // copy the tag data to the playlist so it can get saved
            Playlist.Tag = Tagger.Text;
            // Leaves tag editing mode after the tag is saved to the playlist, then refreshes the
            // headers.
            Tagger.Editing = false;
            UpdateHeaders();
        }
        
        // ** Subject Page and Speech events **
        private void Tagger_AskRequested()
        {
            // should be set, or return because the event was raised in the single form edit window
            if (m_SlidingFrameWindow == null)
                return;

            // The ask page is created once, and its SpeechCommand handler is attached only at that
            // point, so repeated requests do not add handlers.
            if(_askPage == null)
            {
                _askPage = new SpeechLibrary.AskPage();
                _askPage.SpeechCommand += AskPage_SpeechEvent;
            }
            // A saved "Voice" user setting overrides this default voice name.
            string strDefaultVoice = "en-US-AriaNeural";
            _askPage.SelectedVoice = App.GetUserSetting("Voice", strDefaultVoice);
            m_SlidingFrameWindow.NavigatePage(_askPage);            
        }
       
        public void DropDownDescription()
        {
            Tagger.LoseFocus();
        }
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            CloseShareOptionsFrame();
        }
        public void ShowFileList()
        {
            CloseAttachmentFrame(false);
        }

        private void txtNoRecipients_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the no-recipients text opens sharing only while the attachment frame is not
            // visible.
            if (AttachmentFrame.Visibility != Visibility.Visible)   
                btnShare_Click(sender, e);
        }

        // ***** Share With options *****
        private void btnFacebook_Click(object sender, RoutedEventArgs e)
        {
            // Adds a wall share for the current user, because no contact is passed.
            AddFacebookShareOption(); // don't post on this side until the login is proven valid - means adding a facebook scope to the share
        }
        /// <summary>
        /// DisplayName and PageName both hold the page name. The page avatar is used when present,
        /// otherwise the bundled Facebook image. SaveSharedParties later encodes this as
        /// facebook-page-&lt;ID&gt;-&lt;filtered name&gt;.
        /// </summary>
        public void AddFacebookPageShareOption(PageResult page)
        {
            ShareOption share = new ShareOption();
            share.DisplayName = page.Name;
            share.ServiceName = "facebook";
            share.ServiceDesc = "page";
            share.PageID = page.ID;
            share.PageName = page.Name;
            if (string.IsNullOrEmpty(page.Avatar))
                share.Avatar = "/Images/facebook.png";
            else
                share.Avatar = page.Avatar;
            AddShareOption(share);
        }
        public void AddFacebookGroupShareOption(GroupResult group)
        {
            // A group share with the bundled Facebook image, identified by GroupID.
            ShareOption share = new ShareOption();
            share.DisplayName = group.Name;
            share.ServiceName = "facebook";
            share.ServiceDesc = "group";
            share.GroupID = group.ID;
            share.Avatar = "/Images/facebook.png";
            AddShareOption(share);
        }
        public void AddFacebookShareOption(Contact contact = null)
        {
            // With no contact, the share targets the current user's wall, using a contact built
            // from the current user's name, email and the profile avatar path. Otherwise it is a
            // friend share keyed by the contact's FacebookID.
            ShareOption share = new ShareOption();
            share.ServiceName = "facebook";
            if (contact == null) 
            {
                contact = new Contact(App.CurrentUserName, App.CurrentUserEmail, "");
                contact.Avatar = App.GetUserProfileStoragePath() + @"\Avatar.jpg";
                share.ServiceDesc = "wall";
            }
            else
            {
                if (bFirst)
                {
                    bFirst = false;
                }
                share.ServiceDesc = "friend";
            }
            share.DisplayName = contact.Name;
            share.FriendID = contact.FacebookID;
            share.Avatar = contact.Avatar;
            AddShareOption(share);
        }
        private void btnTwitter_Click(object sender, RoutedEventArgs e)
        {
            // The option is still added after the message. SaveSharedParties counts twitter and
            // youtube as saveable without adding them to the playlist.
            ShareOption share = new ShareOption();
            share.ServiceName = "twitter";
            share.ServiceDesc = "tweet";
            // add newbee-proofing
            MessageWindow.ShowMessageWindow(share.ServiceName + " not implemented yet");
            share.Avatar = "/Images/twitter.png";
            AddShareOption(share);
        }
        private void btnBlog_Click(object sender, RoutedEventArgs e)
        {
            // This option is still added, but SaveSharedParties has no case for "blog", or for the
            // "post" name used below, so it shows them as unhandled.
            ShareOption share = new ShareOption();
            share.ServiceName = "blog";
            share.ServiceDesc = "post to my blog";
            // add newbee-proofing
            MessageWindow.ShowMessageWindow(share.ServiceDesc + " not implemented yet");
            share.Avatar = "/Images/blog.png";
            AddShareOption(share);
        }
        private void btnYouTube_Click(object sender, RoutedEventArgs e)
        {
            ShareOption share = new ShareOption();
            share.ServiceName = "youtube";
            share.ServiceDesc = "upload";
            // add newbee-proofing
            MessageWindow.ShowMessageWindow(share.ServiceName + " not implemented yet");
            share.Avatar = "/Images/youtube.png";
            AddShareOption(share);
        }

        private void btnGooglePlus_Click(object sender, RoutedEventArgs e)
        {
            ShareOption share = new ShareOption();
            share.ServiceName = "post";
            share.ServiceDesc = "google+";
            // add newbee-proofing
            MessageWindow.ShowMessageWindow(share.ServiceDesc + " not implemented yet");
            share.Avatar = "/Images/googleplus.png";
            AddShareOption(share);
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the first five size changes are logged.
            if (_sizeChangedLogCount < 5)
            {
                _sizeChangedLogCount++;
                App.LogEvent($"[CPP] Page_SizeChanged #{_sizeChangedLogCount}: OldSize={e.PreviousSize}, NewSize={e.NewSize}, PanelW={App.MainAppWindow.PanelWidth}, PanelH={App.MainAppWindow.PanelHeight}");
            }
            // Scales the page to the main panel less a 100 by 75 margin; a 1200 by 800 panel
            // scales to 1100 by 725. Frames with an explicit height (not NaN) that are visible are
            // reset: items to AttachmentFrameHeight, channels to 25 less.
            PageScaling = App.ScalePage(this, App.MainAppWindow.PanelWidth - 100, App.MainAppWindow.PanelHeight - 75);
            if (!Double.IsNaN(ItemsFrame.Height) && ItemsFrame.Visibility == Visibility.Visible)
                ItemsFrame.Height = AttachmentFrameHeight;
            if (!Double.IsNaN(ChannelsFrame.Height) && ChannelsFrame.Visibility == Visibility.Visible)
                ChannelsFrame.Height = AttachmentFrameHeight - 25;
        }

        public void OpenSocialMediaFrame()
        {
            // The publish frame is closed and the open animation started before navigating. A new
            // SocialMediaPage replaces any earlier one, and StorePendingSocialShareInfo and
            // OpenSocialMediaTabs read their selections from it later.
            AnimateClosePublishFrame();
            AnimateOpenSocialMediaFrame();
            SocialMediaFrame.Visibility = Visibility.Visible;

            // Create and set up the new SocialMediaPage
            _socialMediaPage = new SocialMediaPage(this);

            // Navigate to the new SocialMediaPage
            SocialMediaFrame.Navigate(_socialMediaPage);
            m_SlidingFrameWindow?.Activate();
        }

        /// <summary>
        /// Stores the selected social media platforms and share data so the user can open pop-ups
        /// with their one mouse click. This ensures every pop-up gets user permission (one-time action).
        /// </summary>
        private void StorePendingSocialShareInfo()
        {
            try
            {
                // Called on the UI thread after a successful prepare. Nothing is stored without a
                // package ID, without a social media page holding pending shares, or when no share
                // items result. Otherwise an entry keyed by package ID replaces any earlier one in
                // App.PendingSocialShares. Errors are only logged.
                string packageId = Playlist?.ID;
                if (string.IsNullOrEmpty(packageId)) return;

                string subject = Playlist?.Subject ?? "Your package";
                List<EllaFen.BrowserSearchPage.SearchItem> shareItems = null;
                List<string> shareOptionNames = null;

                if (_socialMediaPage != null && _socialMediaPage.HasPendingShares)
                {
                    // Both owner and package IDs are URL-escaped. A null current user ID becomes
                    // an empty ownerid value.
                    string packageUrl = App.WebPagesUrl + "/veam?ownerid=" + Uri.EscapeDataString(App.CurrentUserID ?? "") + "&packageid=" + Uri.EscapeDataString(packageId);
                    shareItems = _socialMediaPage.BuildShareItems(subject, packageUrl);
                    shareOptionNames = _socialMediaPage.GetSelectedPlatformNames();
                }

                if (shareItems != null && shareItems.Count > 0)
                {
                    App.PendingSocialShares[packageId] = new PendingSocialShareInfo
                    {
                        PackageId = packageId,
                        Subject = subject,
                        ShareItems = shareItems,
                        ShareOptionNames = shareOptionNames
                    };
                    App.LogEvent($"StorePendingSocialShareInfo: Stashed {shareItems.Count} share items for package {packageId}");
                }
            }
            catch (Exception ex)
            {
                App.LogEvent("StorePendingSocialShareInfo error: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows a custom balloon notification after a successful post with the veam subject as the title.
        /// Clicking the balloon opens the Package Share Options tabs in the browser window if a social option was selected.
        /// </summary>
        private void ShowPublishBalloon()
        {
            // The subject is read on the calling thread. The balloon is built on the main window's
            // dispatcher and slides in for 8800 ms, and clicking it calls OpenSocialMediaTabs.
            string subject = Playlist?.Subject ?? "Your package";

            App.MainAppWindow.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new System.Action(() =>
                {
                    try
                    {
                        App.PlaySound("Notification");
                        var balloon = new NewMessageNotification
                        {
                            _packageListItem = null,
                            ThumbnailImage = { Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(App.GetImagePath("lighthouse-dark.png"))) },
                            FromPanel = { Visibility = Visibility.Hidden },
                            LightHouse = { Visibility = Visibility.Hidden },
                            MitarenLogo = { Visibility = Visibility.Visible },
                            txtMessage = { Text = "Package published!" },
                            txtTag = { Text = subject },
                            OnClickAction = () =>
                            {
                                OpenSocialMediaTabs();
                            },
                        };
                        App.ShowCustomBalloon(balloon, System.Windows.Controls.Primitives.PopupAnimation.Slide, 8800);
                    }
                    catch (Exception ex)
                    {
                        App.LogEvent("ShowPublishBalloon error: " + ex.Message);
                    }
                })
            );
        }

        /// <summary>
        /// Opens the Package Share Options tabs in the browser window.
        /// </summary>
        private void OpenSocialMediaTabs()
        {
            // Does nothing unless the social media page has pending shares. Without a package ID
            // the items are built with an empty URL. The browser window is initialised before the
            // command is sent, and nothing is sent when no items result.
            if (_socialMediaPage == null || !_socialMediaPage.HasPendingShares) return;

            string subject = Playlist?.Subject ?? "";
            string packageUrl = "";
            if (Playlist != null && !string.IsNullOrEmpty(Playlist.ID))
            {
                packageUrl = App.WebPagesUrl + "/veam?ownerid=" + Uri.EscapeDataString(App.CurrentUserID ?? "") + "&packageid=" + Uri.EscapeDataString(Playlist.ID);
            }

            var shareItems = _socialMediaPage.BuildShareItems(subject, packageUrl);
            if (shareItems.Count == 0) return;

            App.LogEvent($"OpenSocialMediaTabs: Opening {shareItems.Count} social media tabs");
            App.InitMitarenBrowserWindow(App.MainAppWindow);
            App.BrowserWindow.RunCommand("opensocialtabs", new Tuple<string, List<EllaFen.BrowserSearchPage.SearchItem>>(subject, shareItems));
        }

private void AnimateOpenSocialMediaFrame()
        {

            // All animations share this 888 ms duration. The social media button shrinks from 175
            // to 0 while the recipients button grows from 0 to 175. The frame eases from a tilted,
            // skewed, offset, half-size state to identity.
            Duration duration = new Duration(TimeSpan.FromMilliseconds(888));

            // Height animation for btnSocialMedia (shrink to height 0)
            DoubleAnimation btnSocialMediaHeightAnimation = new DoubleAnimation(175, 0, duration);
            btnSocialMedia.BeginAnimation(System.Windows.FrameworkElement.HeightProperty, btnSocialMediaHeightAnimation);

            // Height animation for SelectRecipientsButton (expand to height 175)
            DoubleAnimation selectRecipientsButtonHeightAnimation = new DoubleAnimation(0, 175, duration);
            SelectRecipientsButton.BeginAnimation(System.Windows.FrameworkElement.HeightProperty, selectRecipientsButtonHeightAnimation);
            SelectRecipientsButton.Visibility = Visibility.Visible;
            PublishChannelButton.Visibility = Visibility.Visible;


            // 3D Rotation, Skew, and Translation animations for SocialMediaFrame
            TransformGroup transformGroup = new TransformGroup();

            // Rotation transform (keeping rotation)
            RotateTransform rotateTransform = new RotateTransform();
            // The rotation starts at 15 degrees around a centre 500 units down, and both values
            // ease to 0.
            DoubleAnimation rotateAnimation = new DoubleAnimation(15, 0, duration);
            DoubleAnimation rotateCenterYAnimation = new DoubleAnimation(500, 0, duration);

            // Children of a TransformGroup apply in order: rotate, skew, translate, then scale.
            transformGroup.Children.Add(rotateTransform);

            // Skew transform (for adding some perspective)
            SkewTransform skewTransform = new SkewTransform(0, 0);
            // One animation object drives both AngleX and AngleY, so both tilt from -10 to 0
            // together.
            DoubleAnimation skewAngleAnimation = new DoubleAnimation(-10, 0, duration);
            transformGroup.Children.Add(skewTransform);

            // same with translation
            TranslateTransform translateTranform = new TranslateTransform(0, 0);
            // verticalOffset drives both X and Y, each from 100 to 0.
            DoubleAnimation verticalOffset = new DoubleAnimation(100, 0, duration);
            transformGroup.Children.Add(translateTranform);

            // scale transform for "coming into view"
            ScaleTransform scaleTransform = new ScaleTransform();
            DoubleAnimation scaleFactor = new DoubleAnimation(0.5, 1, duration);
            transformGroup.Children.Add(scaleTransform);

            // Applying the transformations to SocialMediaFrame
            SocialMediaFrame.RenderTransform = transformGroup;


            // Actually start the animation!
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
            rotateTransform.BeginAnimation(RotateTransform.CenterYProperty, rotateCenterYAnimation);


            skewTransform.BeginAnimation(SkewTransform.AngleYProperty, skewAngleAnimation); // tilt around the Y-axis
            skewTransform.BeginAnimation(SkewTransform.AngleXProperty, skewAngleAnimation); // tilt around the X-axis, normal settings

            // The scale centre reuses the 500-to-0 animation, so the scale origin moves toward the
            // top-left while the size grows from 0.5 to 1.
            scaleTransform.BeginAnimation(ScaleTransform.CenterXProperty, rotateCenterYAnimation);
            scaleTransform.BeginAnimation(ScaleTransform.CenterYProperty, rotateCenterYAnimation);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleFactor);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleFactor);

            translateTranform.BeginAnimation(TranslateTransform.XProperty, verticalOffset);
            translateTranform.BeginAnimation(TranslateTransform.YProperty, verticalOffset);

        }
    }
}
