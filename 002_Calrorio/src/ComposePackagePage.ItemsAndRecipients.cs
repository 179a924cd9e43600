/*
 * Turns attachment sources (web pages, YouTube links, search results, extractors and existing
 * packages) into SSPlayListItem entries, and manages the SharedParties recipient list of contacts,
 * share options and channels for the compose page. Most attach paths build an item, add it to both
 * Playlist and ItemsPage, then call UpdateHeaders. Several of them also close the attachment frame
 * and show the items list. Every recipient change also ends in UpdateHeaders. UpdateHeaders syncs
 * subject and tag into Playlist, saves a draft when IsDirty reports changes, and refreshes counts,
 * badges and status labels. It then enables Post and Preview only when an ordered chain of checks
 * passes. The attachment-frame and share-options methods swap panels and button visibility with
 * animations and rely on UpdateHeaders to redraw the state that goes with them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;
using TelmeTo;
using TelmeTo.ServiceReference;
using EllaFen;
using RecorderLibrary;
using SpeechLibrary;
using System.Security.Principal;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Security.Policy;
using System.Windows.Markup;

namespace Calrorio
{
    public partial class ComposePackagePage : Page
    {
        #region AttachmentMethods
        /// <summary>
        /// Adds no playlist item itself. It logs the URL (pageData's Url first, then parameter,
        /// else the word "null") and the full call stack, then shows an AttachWebLinkPage built
        /// from this page, the parameter and the page data in the attachment frame.
        /// </summary>
        public void AttachWebLink(string? parameter = null, WebPageData? pageData = null)
        {
            // The stack trace is only used for the log line below, to record which caller opened
            // the web link page.
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(true);
            App.LogEvent($"[ComposePackagePage.AttachWebLink] Called with URL: {pageData?.Url ?? parameter ?? "null"}");
            App.LogEvent($"[ComposePackagePage.AttachWebLink] Call stack: {stackTrace.ToString()}");

            AttachWebLinkPage attachwlp = new AttachWebLinkPage(this, parameter, pageData);
            App.LogEvent($"[ComposePackagePage.AttachWebLink] Created AttachWebLinkPage, calling NavigateToAttachmentPage");
            NavigateToAttachmentPage(attachwlp);
            App.LogEvent($"[ComposePackagePage.AttachWebLink] NavigateToAttachmentPage complete");

            // Recipients stay hidden while the web link page is up. CloseAttachmentFrame makes
            // RecipientsPanel visible again.
            RecipientsPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Adds a webpage URL directly to the playlist without opening the attachment dialog.
        /// </summary>
        public void AddWebLinkToPlaylist(string strURL, string? strTitle = null, string? strThumbnailURL = null, string? strDescription = null)
        {
            SSPlayListItem item = new SSPlayListItem();
            item.URL = strURL;
            item.Name = strTitle;
            item.Title = strTitle;
            item.Description = !string.IsNullOrEmpty(strDescription) ? strDescription : strTitle;
            item.ThumbnailURL = strThumbnailURL;
            // The item goes into Playlist (the data) and ItemsPage (the visible list) back to
            // back, which is how every attach path here keeps the two in step.
            Playlist.AddItemToPlayList(item);
            ItemsPage.AddItemToList(item);
            UpdateHeaders();
        }

        public void AttachYouTubeLink(String strYoutubeURL, String strName, String strThumbnailURL)
        {
            // The same URL serves as page and download URL, and the given name becomes both Name
            // and Description. The attachment frame is not closed here.
            SSPlayListItem item = new SSPlayListItem();

            item.URL = strYoutubeURL;
            item.DownloadURL = strYoutubeURL;

            item.Description = strName;
            item.Name = strName;
            item.ThumbnailURL = strThumbnailURL;

            Playlist.AddItemToPlayList(item);
            ItemsPage.AddItemToList(item);
            UpdateHeaders();
        }

        public bool AttachWebPage(WebPageData pageData, RatingsAndCommentsData? ratingsAndCommentsData = null)
        {
            SSPlayListItem item = new SSPlayListItem();

            // The match is a case-sensitive substring test. A URL containing "youtube" but not
            // "shorts" is rebuilt from pageData.YouTubeID through YoutubeURLParser, so the stored
            // URL is the parser's page URL rather than the URL passed in.
            if (pageData.Url.Contains("youtube") && !pageData.Url.Contains("shorts"))
            {
                YoutubeURLParser y = new YoutubeURLParser();
                y.XMLDataLink = pageData.YouTubeID;

                item.Name = YoutubeSearchResults.CleanFileName(pageData.Title);
                item.URL = y.YouTubePageURL;
            }
            else
            {
                // Non-YouTube and Shorts items get two newlines appended to the title in Name.
                // Only the YouTube branch cleans the title through CleanFileName.
                item.Name = pageData.Title + Environment.NewLine + Environment.NewLine;

                if (pageData.Url.Contains("youtube") && pageData.Url.Contains("shorts"))
                {
                    // Replace changes every "shorts" in the URL, so ".../shorts/abc" becomes
                    // ".../watch/abc".
                    item.URL = pageData.Url.Replace("shorts", "watch");
                }
                else
                {
                    item.URL = pageData.Url;
                }
            }
            item.ThumbnailURL = pageData.Thumbnail;
            // Set after the branch so DownloadURL mirrors whichever URL was chosen above.
            item.DownloadURL = item.URL;

            item.Description = pageData.Description;

            // The subject is adopted only while it still equals DefaultSubject. The chained
            // assignment also makes the page title the new DefaultSubject and window title, so
            // later comparisons against DefaultSubject use it.
            if (txtSubject.Text == DefaultSubject) txtSubject.Text = DefaultSubject = m_SlidingFrameWindow.TitleBarText = pageData.Title;

            // Make a web link url pretty
            String weblink = item.URL;
            // Only the displayed copy is shortened and item.URL keeps its full value. A
            // 200-character URL appears as its first 128 characters plus "...", 131 characters in
            // all.
            if (!string.IsNullOrEmpty(weblink) && weblink.Length > 128) weblink = weblink.Substring(0, 128) + "...";
            if (!string.IsNullOrEmpty(weblink) && weblink.Length > 128) weblink = weblink.Substring(0, 128) + "...";

            // The block is appended to Tagger, so attaching two web pages leaves two description
            // and link blocks in the message text.
            item.Tag = "\r\n----" + pageData.Description + "\r\n\r\nWeb link attached: \r\n\r\n" + weblink + "\r\n---------------------\r\n";
            Tagger.Text = Tagger.Text + item.Tag;

            Playlist.AddItemToPlayList(item);
            ItemsPage.AddItemToList(item);

            // The frame closes before UpdateHeaders so AttachmentFrameOpen is already false when
            // the Post checks run. The method always returns true.
            CloseAttachmentFrame();
            UpdateHeaders();
            ShowItemsList();
            return true;
        }

        public bool AttachYouTubeSearchResult(YoutubeSearchV3.resultEntry searchResult)
        {
            SSPlayListItem item = new SSPlayListItem();

            // The page URL is rebuilt from the search result's id, and the high-resolution
            // thumbnail is stored as its string form.
            YoutubeURLParser y = new YoutubeURLParser();
            y.XMLDataLink = searchResult.id;

            item.URL = y.YouTubePageURL;
            item.ThumbnailURL = searchResult.HiResThumbnail.ToString();
            item.DownloadURL = item.URL;

            item.Name = YoutubeSearchResults.CleanFileName(searchResult.title);

            item.Description = searchResult.title;


            // As in AttachWebPage, the title only replaces an untouched subject and becomes the
            // new DefaultSubject.
            if (txtSubject.Text == DefaultSubject) txtSubject.Text = DefaultSubject = m_SlidingFrameWindow.TitleBarText = searchResult.title;
            // The media description fills the message only when Tagger is empty. item.Tag is
            // assigned only in that case.
            if (string.IsNullOrEmpty(Tagger.Text)) Tagger.Text = item.Tag = searchResult.mediaDescription;

            Playlist.AddItemToPlayList(item);
            ItemsPage.AddItemToList(item);

            CloseAttachmentFrame();
            UpdateHeaders();
            ShowItemsList();

            return true;
        }

        public void AttachYouTubeExtractor(SSYoutubeExtractor extractor)
        {
            SSPlayListItem item = new SSPlayListItem();

            item.URL = extractor.YouTubePageURL;
            // Unlike the other YouTube paths, DownloadURL comes from the extractor and can differ
            // from the page URL.
            item.DownloadURL = extractor.DownloadUrl;
            item.Description = extractor.Name;
            // Name carries the file extension while Description does not. For example, "clip" plus
            // ".mp4" gives Name "clip.mp4" and Description "clip".
            item.Name = extractor.Name + extractor.FileExtension;
            item.ThumbnailURL = extractor.ThumbnailURL;

            Playlist.AddItemToPlayList(item);
            ItemsPage.AddItemToList(item);

            CloseAttachmentFrame();
            UpdateHeaders();
            ShowItemsList();

            // Go back to home page from watch for window capture, this stops the video playing in the background.
            m_SlidingFrameWindow.NavigatePage(this); 
        }
        
        /// <summary>
        /// Check if the passed in file type is one of ours! IT can't be cloud stored. It's generated at the client.
        /// </summary>
        /// <param name="strFileType"></param>
        /// <returns></returns>
        private static bool IsGeneratedItemType(string strFileType)
        {
            // Null or empty types are not generated. The test lowercases the type, so "TextSlide"
            // and "textslide" both match, and that is the only type that does.
            if (string.IsNullOrEmpty(strFileType)) return false;

            if (strFileType.ToLower() == "textslide") return true;

            return false;
        }

        public void AddPackageReference(SSPackageListItem packagelistitem, String strResponseType)
        {
            String _PackageID = packagelistitem.PackageID;

            // The package folder URL is the bucket root, then OwnerID, then "/playlists/", then
            // PackageID, then "/". Every copied file URL below is built under it.
            String strLink = TelmeTo.S3.S3URL.GetBucketRootURL("telmeto") + packagelistitem.OwnerID + "/playlists/" + _PackageID + "/";

            // The first time we hit the same PlayList, we have to go to the cloud.
            // Don't re-download the playlist again if we have it already, coming back from a preview.
            if (packagelistitem.Reader is null)
            {
                // The reader is loaded once and kept on packagelistitem, so a later call for the
                // same package reuses it. If loading still leaves it null, the method throws
                // before any item is added.
                packagelistitem.LoadReader(strLink + "playlist.xml");

                if (packagelistitem.Reader is null)
                {
                    throw new Exception("this veam can't be shared yet because it hasn't been cached. this will be fixed");
                }
            }

            foreach (SSPlayListItem item in packagelistitem.Reader.PlayListItems)
            {
                // Each item is rebuilt from scratch. Only FileType and Info are always copied, so
                // an item with no FileName is added with just those two fields.
                SSPlayListItem newItem = new SSPlayListItem();
                newItem.FileType = item.FileType;
                newItem.Info = item.Info;

                if (!string.IsNullOrEmpty(item.FileName))
                {
                    String strFileName = item.FileName;
                    String strFileNameClean = Path.GetFileName(strFileName);
                    // Only the file-name part of the stored path is kept. For example,
                    // "C:\clips\a.mp4" gives Name "a.mp4".
                    newItem.Name = strFileNameClean;

                    // First case, the entire item might just be a URL.
                    if (!string.IsNullOrEmpty(item.URL))
                    {
                        // URL-based items copy their three URLs but not their Description.
                        newItem.URL = item.URL;
                        newItem.DownloadURL = item.DownloadURL;
                        newItem.ThumbnailURL = item.ThumbnailURL;
                    }
                    else
                    {
                        newItem.Description = item.Description; // this is the title text on a text slide!

                        // Generated types such as text slides have no uploaded file, so they keep
                        // the thumbnail and description but get no URL.
                        if (IsGeneratedItemType(item.FileType))
                        {
                            newItem.ThumbnailURL = item.ThumbnailURL;
                        }
                        else
                        {
                            // Assume we just have a filename..
                            newItem.URL = strLink + strFileNameClean;
                            // Size and checksum are only filled when the original path exists on
                            // this machine. Otherwise they keep their defaults while the URL still
                            // points into the package folder.
                            if (File.Exists(strFileName))
                            {
                                newItem.FileSize = SSFile.GetFileSize(strFileName);
                                newItem.FileSizeString = SSFile.GetFileSizeString(newItem.FileSize);
                                newItem.CheckSum = SSFile.GetFileCheckSum(strFileName);
                            }
                            // The thumbnail is assumed to sit beside the file. For example,
                            // ".../a.mp4" gives ".../a.mp4_thumbnail.jpg".
                            newItem.ThumbnailURL = newItem.URL + "_thumbnail.jpg";
                        }
                    }
                }

                Playlist.AddItemToPlayList(newItem);
                // The source item's Thumbnail is passed to ItemsPage along with the rebuilt item.
                ItemsPage.AddItemToList(newItem, item.Thumbnail);
            }

            CloseAttachmentFrame();
            UpdateHeaders();
            ShowItemsList();

            // Go back to home page from watch for window capture, this stops the video playing in the background.
            m_SlidingFrameWindow.NavigatePage(this); 
        }

        #endregion

        #region Recipient methods

        public void RemoveEmailRecipient(Contact contact)
        {
            // Acts as a toggle. Removal needs both email and name to match, while re-adding only
            // checks email. A contact with the same email but a different name is therefore
            // neither removed nor added, and only the error sound plays.
            foreach (var v in SharedParties)
            {
                Contact existingContact = v as Contact;
                if (existingContact != null)
                {
                    if ((existingContact.EmailAddress == contact.EmailAddress) &
                        (existingContact.Name == contact.Name))
                    {
                        // Returning right after Remove means the foreach never continues over the
                        // changed collection.
                        SharedParties.Remove(existingContact);
                        UpdateHeaders();
                        return;
                    }
                }
            }

            // Never found it to remove from selection... so add it.
            AddEmailRecipient(contact);
            App.PlaySound("Error.wav");
        }

        /// <summary>
        /// Remove all social media ShareOptions from SharedParties
        /// </summary>
        public void RemoveSocialMediaShareOptions()
        {
            // The loop runs backwards so RemoveAt does not shift entries not yet visited. Only
            // ShareOptions whose ServiceName is in SocialMediaServiceNames are removed, and
            // contacts, channels and other share options stay.
            for (int i = SharedParties.Count - 1; i >= 0; i--)
            {
                ShareOption? option = SharedParties[i] as ShareOption;
                if (option != null && SocialMediaServiceNames.Contains(option.ServiceName))
                {
                    SharedParties.RemoveAt(i);
                }
            }
            UpdateHeaders();
        }

        /// <summary>
        /// Add a social media share option to the recipients list
        /// </summary>
        public void AddSocialMediaShareOption(string serviceName, string displayName, string avatar, string? color = null)
        {
            // Check if already exists
            foreach (var v in SharedParties)
            {
                var option = v as ShareOption;
                // Duplicates are matched ignoring case, so "News" and "news" count as the same
                // service. Adding does not consult SocialMediaServiceNames, while
                // RemoveSocialMediaShareOption only removes names found there.
                if (option != null && string.Equals(option.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
                {
                    return; // Already added
                }
            }

            // ServiceDesc is fixed to "share", and the colour string is used only when the caller
            // gives none.
            var socialMediaOption = new ShareOption
            {
                ServiceName = serviceName,
                DisplayName = displayName,
                ServiceDesc = "share",
                Avatar = avatar,
                Color = color ?? "#FF3B5998"
            };
            SharedParties.Add(socialMediaOption);
            UpdateHeaders();
        }

        /// <summary>
        /// Remove a social media share option by service name
        /// </summary>
        public void RemoveSocialMediaShareOption(string serviceName)
        {
            for (int i = SharedParties.Count - 1; i >= 0; i--)
            {
                var option = SharedParties[i] as ShareOption;
                // Removal needs both a case-insensitive name match and membership in
                // SocialMediaServiceNames.
                if (option != null && string.Equals(option.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase)
                    && SocialMediaServiceNames.Contains(option.ServiceName))
                {
                    SharedParties.RemoveAt(i);
                }
            }
            UpdateHeaders();
        }

        /// <summary>
        /// Rejects the option with a beep when any existing ShareOption has the same non-empty
        /// FriendID, GroupID or PageID, or when both are "wall" options, so at most one wall option
        /// is ever added. Empty IDs never count as a clash.
        /// </summary>
        public void AddShareOption(ShareOption option)
        {
            foreach (var v in SharedParties)
            {
                var existingOption = v as ShareOption;
                if (existingOption != null)
                {
                    if (!string.IsNullOrEmpty(option.FriendID) && (option.FriendID == existingOption.FriendID))
                    {
                        App.Beep();
                        return;
                    }
                    if (!string.IsNullOrEmpty(option.GroupID) && (option.GroupID == existingOption.GroupID))
                    {
                        App.Beep();
                        return;
                    }
                    if (!string.IsNullOrEmpty(option.PageID) && (option.PageID == existingOption.PageID))
                    {
                        App.Beep();
                        return;
                    }
                    if ((option.ServiceDesc == "wall") && (existingOption.ServiceDesc == "wall"))
                    {
                        App.Beep();
                        return;
                    }
                }
            }

            SharedParties.Add(option);

            UpdateHeaders();
        }


        public void AddPlaylistItem(SSPlayListItem item)
        {
            // Only ItemsPage receives the item in this method; Playlist is not touched here.
            ItemsPage.AddItemToList(item);
            ShowItemsList();
            UpdateHeaders();
        }

        /// <summary>
        /// Channels are duplicates when their Name strings are equal by ordinal, case-sensitive
        /// comparison.
        /// </summary>
        private bool CheckForDupeChannel(TelmeToChannel channel)
        {
            foreach (var v in SharedParties)
            {
                TelmeToChannel existingChannel = v as TelmeToChannel;
                if (existingChannel != null)
                {
                    if (existingChannel.Name == channel.Name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void AddUserChannelPublishTo(TelmeToChannel channel)
        {
            if (!CheckForDupeChannel(channel))
            {
                SharedParties.Add(channel);
            }
            // Headers refresh even when the channel was a duplicate and nothing was added.
            UpdateHeaders();
        }

        /// <summary>
        /// The LastContact, Page and Selected changes are applied to the passed object even when it
        /// turns out to be a duplicate and is not added. Page and Selected are set only while
        /// ContactBooksPage is null.
        /// </summary>
        public void AddEmailRecipient(Contact contact, bool bUpdateLastContactTime = true)
        {
            if(bUpdateLastContactTime)
                contact.LastContact = DateTime.Now;

            if (ContactBooksPage == null)
            {
                contact.Page = this;
                contact.Selected = true;
            }

            if (!CheckForDupeEmail(contact))
                SharedParties.Add(contact);

            UpdateHeaders();
        }

        private bool CheckForDupeEmail(Contact user)
        {
            foreach (var v in SharedParties)
            {
                Contact existingContact = v as Contact;
                if (existingContact != null)
                {
                    if (existingContact.EmailAddress == user.EmailAddress) return true;
                }
            }
            return false;
        }
        #endregion

        #region when we finalize a veam send
        /// <summary>
        /// Plain dedupe-and-add, with no LastContact or selection changes. Any one-argument call to
        /// AddEmailRecipient lands here.
        /// </summary>
        public void AddEmailRecipient(Contact contact)
        {
            if (!CheckForDupeEmail(contact))
                SharedParties.Add(contact);
            UpdateHeaders();
        }
        #endregion

        #region properties of the schedule like is the window dirty, api dirty, headers, banners, etc.
        /// <summary>
        /// Reports false whenever IsDefault is false. Otherwise a file count different from
        /// LastAttachmentCount reports dirty at once. Failing that, the state is clean only if
        /// subject, tag and file count all match the snapshot taken by the setter. For example,
        /// with a snapshot of "Hi", "" and 1 file, adding a second file makes it dirty.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (!IsDefault) return false;

                if (LastAttachmentCount != Playlist.GetPlayListFileCount()) return true;
                LastAttachmentCount = Playlist.GetPlayListFileCount();

                if (CleanSubject == txtSubject.Text &&
                    CleanTag == Tagger.Text &&
                    CleanPlaylistCount == Playlist.GetPlayListFileCount()) return false;

                return true;
            }
            set
            {
                // Setting false snapshots the current subject, tag and file count as the clean
                // baseline. Setting true blanks the baseline so the comparisons above fail and the
                // getter reports dirty.
                if (value == false)
                {
                    CleanSubject = txtSubject.Text;
                    CleanTag = Tagger.Text;
                    CleanPlaylistCount = Playlist.GetPlayListFileCount();
                    return;
                }

                CleanSubject = "";
                CleanTag = "";
                CleanPlaylistCount = 0;
            }
        }
        /// <summary>
        /// True as soon as the subject differs from DefaultSubject, the playlist has files or
        /// Tagger has text. It is false only for an untouched compose.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                if (DefaultSubject != txtSubject.Text)
                    return true;

                if (Playlist.GetPlayListFileCount() > 0)
                    return true;

                if (Tagger.Text.Length > 0) return true;

                return false;
            }
        }

        public void UpdateHeaders()
        {
            txtPostButtonExplanation.Foreground = Brushes.Silver; // just a default to surpress a warning. not used.
            SaveSharedParties(false);

            int AttachmentCount = 0;

            // With no Playlist, the subject, tag and draft work is skipped and AttachmentCount
            // stays 0, so the headers show "no attachments".
            if (Playlist != null)
            {
                // Re-confirm that playlist items are still valid get/set properties here.
                ReconcilePlaylistToAttachments();

                // UseDefaultSubject forces the subject back on every call. The default tag only
                // fills an empty Tagger.
                if (UseDefaultSubject == true) txtSubject.Text = DefaultSubject;
                m_SlidingFrameWindow.TitleBarText = txtSubject.Text;
                if (UseDefaultTag == true && Tagger.Text.Length == 0) Tagger.Text = DefaultTag;

                // Subject and tag are copied into Playlist before the dirty check, so SaveDraft
                // runs with the current text.
                Playlist.Subject = txtSubject.Text;
                ApplySubjectStyling();
                Playlist.Tag = Tagger.Text;

                AttachmentCount = Playlist.GetPlayListFileCount();

                if (IsDirty)
                {
                    // The baseline only resets when SaveDraft returns true. A failed save stays
                    // dirty, so the next UpdateHeaders tries again.
                    if (Playlist.SaveDraft()) IsDirty = false;
                }

                // Update the window title if any attachments or title have changed
                App.MainAppWindow?.RefreshOpenWindowTitle(m_SlidingFrameWindow);
            }

            txtPostButtonExplanation.Text = "cannot post";
            txtPostButtonExplanation.Foreground = Brushes.Red;

            /////////////////////////////////
            // Do recipient counts first
            /////////////////////////////////
            Int32 RecipientCount = SharedParties.Count;
            switch (RecipientCount)
            {
                // Both hint lines are shown only when there are no recipients. With one or more
                // recipients, txtNoAttachments is hidden even if nothing is attached.
                case 0: // This is the zero to none or multiple case
                    txtRecipientCount.Text = "no recipients";
                    txtRecipientCount.Foreground = Brushes.Red;
                    if (!ShareOptionsPanelOpen)
                    {
                        txtNoRecipients.Text = "press 'share' to select people and social networks to share with";
                    }
                    else
                    {
                        txtNoRecipients.Text = "select people and social networks to share with";
                    }
                    txtNoRecipients.Visibility = Visibility.Visible;
                    txtAttachmentCount.Visibility = Visibility.Visible;
                    txtNoAttachments.Visibility = Visibility.Visible;
                    break;

                case 1: // This is the "1 users" case
                    txtRecipientCount.Text = RecipientCount.ToString() + " recipient";
                    txtNoRecipients.Visibility = Visibility.Hidden;
                    txtNoAttachments.Visibility = Visibility.Hidden;
                    txtRecipientCount.Foreground = Brushes.Lime;
                    break;

                default:
                    txtRecipientCount.Text = RecipientCount.ToString() + " recipients";
                    txtNoRecipients.Visibility = Visibility.Hidden;
                    txtNoAttachments.Visibility = Visibility.Hidden;
                    txtRecipientCount.Foreground = Brushes.Lime;
                    break;
            }

        /////////////////////////////////
        // Do attachment counts
        /////////////////////////////////
        switch (AttachmentCount)
            {
                // The attachment hint text is set here even when a recipient count above hid it.
                // Its wording depends on whether the share options panel is open.
                case 0: // This is the zero or multiple case
                    txtAttachmentCount.Text = "no attachments";
                    txtAttachmentCount.Foreground = Brushes.Red;
                    if (!ShareOptionsPanelOpen)
                    {
                        txtNoAttachments.Text = "record or add items to attach using the buttons below";
                    }
                    else
                    {
                        txtNoAttachments.Text = "press 'edit playlist' to record or add items";
                    }
                    break;

                case 1: // This is the "1 users" case
                    txtAttachmentCount.Text = AttachmentCount.ToString() + " attachment";
                    txtAttachmentCount.Foreground = Brushes.Lime;
                    break;

                default:
                    txtAttachmentCount.Text = AttachmentCount.ToString() + " attachments";
                    txtAttachmentCount.Foreground = Brushes.Lime;
                    break;
            }

            // Update compose button badge
            UpdateEditButtonBadge(AttachmentCount);

            // Update left panel status displays
            UpdateLeftPanelStatus(AttachmentCount);

            // Update window status
            if (m_SlidingFrameWindow != null)
            {
                // Built from the two header strings, for example "draft: 1 recipient - 2
                // attachments". It is set before the attaching override below, so it still shows
                // counts while a dialog is open.
                m_SlidingFrameWindow.StatusText = $"draft: {txtRecipientCount.Text} - {txtAttachmentCount.Text}";
            }

            // Posting is gated by ordered checks: an open attachment frame, then missing content,
            // then missing recipients, then a non-compliant playlist, then no preview yet. The
            // first failing check disables Post, refreshes the validation bar and returns.
            if (AttachmentFrameOpen == true)
            {
                txtAttachmentCount.Text = " attaching...";
                txtPostButtonExplanation.Text = "cannot post";
                txtPostButtonExplanation.Foreground = txtAttachmentCount.Foreground = Brushes.Yellow;
                App.LogEvent("btnPost DISABLED: AttachmentFrameOpen is true (attachment dialog still open)");
                btnPost.IsEnabled = false;
                btnPreview.IsEnabled = false;
                UpdateValidationBar(AttachmentCount);
                return;
            }

            // All veams must have attachments --- EXCEPT SMS TEXT ONLY VEAMS!
            if ((AttachmentCount < 1) && (Tagger.Text.Length == 0))
            {
                // Text alone counts as content: zero attachments pass this check when Tagger has
                // text.
                App.LogEvent($"btnPost DISABLED: No content - attachments={AttachmentCount}, TaggerTextLength={Tagger.Text.Length}");
                btnPost.IsEnabled = false;
                btnPreview.IsEnabled = false;
                UpdateValidationBar(AttachmentCount);
                return;
            }

            // Preview becomes available once there is content, even before any recipient is
            // chosen.
            btnPreview.IsEnabled = true;

            // All veams must have at least one recipient selected.
            if (SharedParties.Count < 1)
            {
                App.LogEvent($"btnPost DISABLED: No recipients - SharedParties.Count={SharedParties.Count}");

                btnPost.IsEnabled = false;
                UpdateValidationBar(AttachmentCount);
                return;
            }

            // Non-compliant files in the playlist (undigested videos/images) prevent posting.
            if (AttachmentCount > 0 && IsPlaylistCompliant() == false)
            {
                // The compliance test runs only when there are attachments, so text-only sends
                // skip it.
                txtPostButtonExplanation.Text = "playlist not compliant";
                txtPostButtonExplanation.Foreground = Brushes.Yellow;
                App.LogEvent("btnPost DISABLED: Playlist has unconverted files");
                btnPost.IsEnabled = false;
                UpdateValidationBar(AttachmentCount);
                return;
            }

            // Must preview before posting at least once (but not for text-only veams)
            if (AttachmentCount > 0 && !_hasBeenPreviewed)
            {
                // Text-only sends never need a preview. With attachments, _hasBeenPreviewed must
                // be set elsewhere before Post unlocks.
                txtPostButtonExplanation.Text = "preview before posting";
                txtPostButtonExplanation.Foreground = Brushes.Yellow;
                App.LogEvent("btnPost DISABLED: Veam has not been previewed yet");
                btnPost.IsEnabled = false;
                UpdateValidationBar(AttachmentCount);
                return;
            }

            if (AttachmentCount == 0)
            {
                // For example, 0 attachments, Tagger "hello" and 1 recipient end here with Post
                // enabled.
                txtPostButtonExplanation.Text = "sending text message";
            }
            else
            {
                txtPostButtonExplanation.Text = "ready to upload";
            }
            txtPostButtonExplanation.Foreground = Brushes.Lime;
            App.LogEvent($"btnPost ENABLED: attachments={AttachmentCount}, TaggerTextLength={Tagger.Text.Length}, recipients={SharedParties.Count}, previewed={_hasBeenPreviewed}");
            btnPost.IsEnabled = true;
            UpdateValidationBar(AttachmentCount);
        }

        private void UpdateValidationBar(int nAttachmentCount)
        {
            // The bar only covers missing recipients and missing content. Compliance and preview
            // problems are reported through txtPostButtonExplanation instead.
            bool noRecipients = SharedParties.Count < 1;
            bool noContent = nAttachmentCount < 1 && Tagger.Text.Length == 0;

            if (!noRecipients && !noContent)
            {
                ValidationBar.Visibility = Visibility.Collapsed;
                return;
            }

            ValidationBar.Visibility = Visibility.Visible;

            // Line 1: recipient warning
            if (noRecipients)
            {
                txtValidationLine1.Text = "you must share with at least one recipient before posting";
                txtValidationLine1.Visibility = Visibility.Visible;
            }
            else
            {
                txtValidationLine1.Visibility = Visibility.Collapsed;
            }

            // Line 2: attachment/text warning
            if (noContent)
            {
                txtValidationLine2.Text = "you must add text or attachments before posting";
                txtValidationLine2.Visibility = Visibility.Visible;
            }
            else
            {
                txtValidationLine2.Visibility = Visibility.Collapsed;
            }
        }

        private void FlashValidationBar()
        {
            // Does nothing unless the bar is already showing.
            if (ValidationBar.Visibility != Visibility.Visible)
                return;

            // Quick red flash on the background
            var flashColor = (Color)ColorConverter.ConvertFromString("#FFFF4444");
            var originalColor = (Color)ColorConverter.ConvertFromString("#CC1A1A2E");

            var colorAnim = new ColorAnimation(flashColor, originalColor, new Duration(TimeSpan.FromMilliseconds(600)));
            // A new brush is assigned before animating so the animation never runs on a brush that
            // may be frozen or shared from resources. The colour fades from the flash colour back
            // to the base colour over 600 ms.
            ValidationBar.Background = new SolidColorBrush(originalColor);
            ((SolidColorBrush)ValidationBar.Background).BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);
        }

        /// <summary>
        /// Update the compose button badge to show attachment count via the control template TextBlock.
        /// </summary>
        private void UpdateEditButtonBadge(int nAttachmentCount)
        {
            // The badge parts are looked up by name inside btnShare's template. If the template or
            // any named part is missing, that part is silently skipped.
            if (btnShare.Template == null) return;

            var badge = btnShare.Template.FindName("AttachmentBadge", btnShare) as UIElement;
            if (badge == null) return;

            if (nAttachmentCount > 0)
            {
                badge.Visibility = Visibility.Visible;

                var badgeCount = btnShare.Template.FindName("txtBadgeCount", btnShare) as TextBlock;
                var badgeLabel = btnShare.Template.FindName("txtBadgeLabel", btnShare) as TextBlock;

                if (badgeCount != null)
                    badgeCount.Text = nAttachmentCount.ToString();

                if (badgeLabel != null)
                    badgeLabel.Text = nAttachmentCount == 1 ? "attachment" : "attachments";
            }
            else
            {
                badge.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Update the left panel status displays to show current state of SharedParties and attachments
        /// </summary>
        private void UpdateLeftPanelStatus(int nAttachmentCount)
        {
            // Count recipients by type
            int contactCount = 0;
            // Only ShareOptions named in SocialMediaServiceNames are counted. Friend, group, page
            // and wall options fall into no bucket.
            int socialMediaCount = 0;
            int channelCount = 0;

            foreach (var v in SharedParties)
            {
                if (v is Contact)
                {
                    contactCount++;
                }
                else if (v is ShareOption option)
                {
                    if (SocialMediaServiceNames.Contains(option.ServiceName))
                        socialMediaCount++;
                }
                else if (v is TelmeToChannel)
                {
                    channelCount++;
                }
            }

            // Update Share/Recipients status
            if (contactCount == 0)
            {
                // This label counts contacts only. A draft with a single social post shows "no
                // recipients" here while the header says "1 recipient".
                txtShareStatus.Text = "no recipients";
                txtShareStatus.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                txtShareStatus.Text = contactCount == 1 ? "1 recipient" : $"{contactCount} recipients";
                txtShareStatus.Foreground = new SolidColorBrush(Color.FromArgb(255, 66, 165, 245));
            }
            // Each status label copies its button's visibility. Because the frame methods change
            // buttons before calling UpdateHeaders, the labels follow them.
            txtShareStatus.Visibility = btnShare.Visibility;

            // Update Edit Compose/Attachments status
            txtEditStatus.Text = nAttachmentCount == 1 ? "1 attachment" : $"{nAttachmentCount} attachments";
            txtEditStatus.Visibility = btnEditCompose.Visibility;

            // Update Social Media status
            txtSocialStatus.Text = socialMediaCount == 1 ? "1 post" : $"{socialMediaCount} posts";
            txtSocialStatus.Visibility = btnSocialMedia.Visibility;

            // Update Channel status
            txtChannelStatus.Text = channelCount == 1 ? "1 channel" : $"{channelCount} channels";
            txtChannelStatus.Visibility = PublishChannelButton.Visibility;
        }
        #endregion

        #region these methods are here because we are in here to figure out how to create a share

        public void ShowShareOptions(string? strTab = null)
        {
            OpenShareFromButton();

            // ContactBooksPage is dereferenced directly, so OpenShareFromButton must leave it
            // non-null. A null strTab is passed through as is.
            this.ContactBooksPage.SetTab(strTab);
        }


        #endregion

        public void ShowItemsList()
        {
            RestoreDraftWindow();
            SendOptionsFrame.Visibility = Visibility.Hidden;
            // When the items page is already shown, there is nothing to navigate, so the
            // attachment frame is just closed.
            if (ItemsFrame.Content == ItemsPage)
            {
                // just theme the page if it's already here
                CloseAttachmentFrame();
                return;
            }

            NavigatedEventHandler? handler = null;
            // The handler is declared first so the lambda can unsubscribe itself. Closing waits
            // for the asynchronous navigation to finish and happens only once, not on later
            // navigations.
            handler = (object s, NavigationEventArgs e) =>
            {
                ItemsFrame.Navigated -= handler;
                CloseAttachmentFrame();
            };
            ItemsFrame.Navigated += handler;

            ItemsFrame.Navigate(ItemsPage);
        }

        private void DA_Completed(object sender, EventArgs e)
        {
            // The attachment frame gets CurrentPage before it opens, so the opened frame shows
            // that page.
            AttachmentFrame.Navigate(CurrentPage);
            OpenAttachmentFrame();
        }

        /// <summary>
        /// Size adjust window for adding an attachment
        /// </summary>
        public void OpenAttachmentFrame()
        {
            try
            {
                // With no usable height, nothing happens and AttachmentFrameOpen keeps its
                // previous value.
                if (Double.IsNaN(this.ActualHeight)) return;

                // Set before any UpdateHeaders call, so the headers take the "attaching..." branch
                // and Post and Preview stay disabled.
                AttachmentFrameOpen = true;

                // Hide recipients and tags if kiosk window is too short
                if (App.MainAppWindow.PanelHeight < 800)
                {
                    // Only a panel shorter than 800 hides these. CloseAttachmentFrame restores
                    // them without checking height.
                    RecipientsPanel.Visibility = Visibility.Hidden;
                    Tagger.Visibility = Visibility.Hidden;
                    TaggerBorder.Visibility = Visibility.Hidden;
                }

                // close online store if it is open
                CloseShareOptionsFrame();

                // CloseShareOptionsFrame can make btnShare visible again, which is why the buttons
                // are hidden after it rather than before.
                AnimateOpenAttachmentFrame();

                btnShare.Visibility = Visibility.Hidden;
                btnEditCompose.Visibility = Visibility.Hidden;
                PublishChannelButton.Visibility = Visibility.Hidden;

                AttachmentFrameHeight.ToString();
                UpdateHeaders();
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, and whatever was already set, such as
                // AttachmentFrameOpen, stays as it is.
                App.LogException(ex);
            }
        }

        /// <summary>
        /// Size adjust window for normal compose screen
        /// </summary>
        public void CloseAttachmentFrame(bool b = false)
        {
            if (Double.IsNaN(this.ActualHeight))
            {
                // Nothing is restored when the page has no usable height, and the flag stays as it
                // was.
                App.PlaySound("Error");
                return;
            }

            // Cleared before CloseShareOptionsFrame calls UpdateHeaders, so the headers show real
            // counts instead of "attaching...".
            AttachmentFrameOpen = false;

            // Show normal window controls (minimize/maximize/close), hidden when drilling down into QC flow.
            if (m_SlidingFrameWindow != null)
                m_SlidingFrameWindow.ControlBox3.Visibility = Visibility.Visible;

            // Restore recipients and tags that may have been hidden for small windows
            RecipientsPanel.Visibility = Visibility.Visible;
            Tagger.Visibility = Visibility.Visible;
            TaggerBorder.Visibility = Visibility.Visible;

            // close online store if it is open
            CloseShareOptionsFrame();

            // All four animations share 500 ms. The left panel goes to width 200, the items frame
            // grows from 0, the right panel grows from 0 to 200, and the page fades in.
            Duration duration = new Duration(TimeSpan.FromMilliseconds(500));
            DoubleAnimation leftPanelAnimation = new DoubleAnimation(200, duration);
            LeftPanel.BeginAnimation(FrameworkElement.WidthProperty, leftPanelAnimation);

            double frameHeight = AttachmentFrameHeight;
            App.LogEvent("AttachmentFrameHeight:" + frameHeight.ToString());
            DoubleAnimation itemsFrameAnimation = new DoubleAnimation(0, frameHeight - 25, duration);
            itemsFrameAnimation.Completed += (s, ea) =>
            {
                // An animated property keeps its animated value over a local one, so the animation
                // is cleared first. The frame then snaps to the full height, 25 more than the
                // animation ended at. For example, a height of 500 animates to 475, then becomes
                // 500.
                ItemsFrame.BeginAnimation(FrameworkElement.HeightProperty, null);
                double height = AttachmentFrameHeight;
                // If the window is not visible, the height adjustment won't happen correctly, so we set a default height
                if (height < 100 && m_SlidingFrameWindow != null && !m_SlidingFrameWindow.IsVisible)
                {
                    // A hidden window can report a tiny height, so anything under 100 is replaced
                    // with 600 in that case.
                    height = 600;
                }
                ItemsFrame.Height = height;
            };
            ItemsFrame.BeginAnimation(FrameworkElement.HeightProperty, itemsFrameAnimation);

            DoubleAnimation rightPanelAnimation = new DoubleAnimation(0, 200, duration);
            RightPanel.BeginAnimation(FrameworkElement.WidthProperty, rightPanelAnimation);

            DoubleAnimation fadeInAnimation = new DoubleAnimation(0, 1.0, duration);
            this.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);

            AnimateCloseAttachmentFrame();

            btnShare.Visibility = Visibility.Visible;
            btnEditCompose.Visibility = Visibility.Hidden;

            if (AttachWebcamVideoPage.TheOneVideoPage != null)
            {
                // DoEventsWPF runs pending dispatcher work, which can clear the shared video page,
                // so it is checked again before ResetVideo.
                App.DoEventsWPF();

                if (AttachWebcamVideoPage.TheOneVideoPage != null)
                {
                    // Reset video of the thing
                    AttachWebcamVideoPage.TheOneVideoPage.ResetVideo();
                }
            }
        }

        #region show new store frame/cart

        public void OpenShareOptionsFrame()
        {
            // The guard keeps repeated calls from restarting the open animations.
            if (ShareOptionsPanelOpen) return;

            ShareOptionsPanelOpen = true;
            AnimateCloseItemsFrame();
            ClosePreviewFrame(); // Close preview when share options open
            SendOptionsFrame.Width = this.Width; // Set width to match window width for animation (need it last for animation arith)
            AnimateOpenSendOptionsFrame();

            // change button visibility in grid
            ChannelButtonsPanels.Visibility = Visibility.Visible;
            btnSocialMedia.Visibility = Visibility.Visible;

            // Height 0 collapses the select-recipients button while the panel is open.
            SelectRecipientsButton.Height = 0;
            btnShare.Visibility = Visibility.Hidden;
            btnEditCompose.Visibility = Visibility.Visible;

            // Update recipient headings..
            UpdateHeaders();

            return;
        }

        public void CloseShareOptionsFrame()
        {
            // Has no open-state guard. It is also called from both attachment-frame methods, so
            // the close animations replay even when the panel was already shut.
            AnimateOpenItemsFrame(); // Always hide delete buttons
            AnimateCloseSendOptionsFrame();
            AnimateClosePublishFrame();
            AnimateCloseSocialMediaFrame();

            // change button visibility in grid
            ChannelButtonsPanels.Visibility = Visibility.Hidden;
            btnSocialMedia.Visibility = Visibility.Hidden;

            ShareOptionsPanelOpen = false;

            // Only restore share/edit buttons if preview is not open
            if (!_previewOpen)
            {
                // While a preview is open, the share and edit buttons keep their current state.
                btnShare.Visibility = Visibility.Visible;
                btnEditCompose.Visibility = Visibility.Hidden;
            }

            // Runs after ShareOptionsPanelOpen is cleared, so the empty-state hints use their
            // closed-panel wording.
            UpdateHeaders();
        }
        #endregion
    }
}
