/*
 * Attaches content to a package draft and keeps the draft's playlist, its attachment list and
 * background video conversions in step. The entry points open attachment pages for text, voice,
 * screen capture, webcam video, YouTube and file browsing. AttachFile copies a chosen file into a
 * per-package temp folder, builds a playlist item with a description, thumbnail and transcription
 * hook, then either opens the video editor or adds the item to the list. Items that need
 * converting start converting at once and run concurrently; the fields
 * _waitingForConversionsToPreview, _totalConversionsNeeded and _conversionsCompleted tie each
 * finishing conversion to the overlay, which opens the preview once none remain. Webcam attach is
 * split in two: AttachVideo creates the shared AttachWebcamVideoPage.TheOneVideoPage first, and
 * the animation's Completed handler navigates to it later.
 */
using TelmeTo;
using Google.Apis.Gmail.v1;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using EllaFen;
using static Calrorio.EditVideoPage;
using static Calrorio.PackageItemsPage;
using static EllaFen.VideoEditorControl;
using Microsoft.WindowsAPICodePack.Shell;
using SpeechLibrary;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ComposePackagePage.xaml
    /// </summary>
    public partial class ComposePackagePage : Page
    {
        /// <summary>
        /// Applies an edited text slide back onto its existing playlist item, then refreshes the
        /// list, closes the attachment frame and returns to the items view.
        /// </summary>
        public void UpdateTextSlideInPlaylist(TelmeTo.SSPlayListItem item, string infoJson, string thumbnailPath, string slideText)
        {
            item.Info = infoJson;
            // Keeps list descriptions short: a 75-character slide text becomes its first 60
            // characters plus "...", while 60 characters or fewer stay as they are.
            item.Description = slideText.Length > 60 ? slideText.Substring(0, 60) + "..." : slideText;
            // The thumbnail only replaces FilePath and ThumbnailURL when the file really exists,
            // so a failed render leaves the previous image in place.
            if (!string.IsNullOrEmpty(thumbnailPath) && System.IO.File.Exists(thumbnailPath))
            {
                item.FilePath = thumbnailPath;
                item.ThumbnailURL = thumbnailPath;
            }
            ItemsPage.Update();
            CloseAttachmentFrame(false);
            UpdateHeaders();
            ShowItemsList();
        }

        
        /// <summary>
        /// Opens the text slide editor on an existing item, giving it the package directory so that
        /// slide assets can be resolved there.
        /// </summary>
        public void EditTextSlide(TelmeTo.SSPlayListItem item)
        {
            App.LogEvent("[ComposePackagePage.EditTextSlide] Editing textslide: " + item.Description);
            var page = new CreateTextSlidePage(this, Playlist.PackageDirectory, item);
            NavigateToAttachmentPage(page);
        }
        
        
        
        
        /// <summary>
        /// Minimizes the main window and rolls up the draft window before opening the capture page,
        /// so neither shows up in the capture. RecordScreen does the same, with false in place of
        /// true as the page's second argument.
        /// </summary>
        private void TakeScreenShot()
        {
            var app = App.MainAppWindow;
            if (app != null)
                app.Min(false);
            MinimizeDraftWindow();
            var page = new AttachScreenRecordingPage(this,true);
            NavigateToAttachmentPage(page);
        }

        /// <summary>
        /// A null or empty name means nothing was saved, so it is ignored; otherwise the file goes
        /// through AttachFile with its defaults (description from the file name, editor opened for
        /// video).
        /// </summary>
        private void Window_FileSaved(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                AttachFile(fileName);
            }
        }

        private void SpeechSynthesis()
        {
            var sEditorPath = App.GetSpeechPath("synthesis.html");
            App.NavigateURL("file://" + sEditorPath,"",false);
        }

        private void AttachText()
        {
            var page = new AttachTextPage(this);
            NavigateToAttachmentPage(page);
        }

        private void AttachVoice()
        {
            var page = new AttachVoicePage(this);
            NavigateToAttachmentPage(page);
        }

        private void RecordScreen()
        {
            var app = App.MainAppWindow;
            if (app != null)
                app.Min(false);
            MinimizeDraftWindow();
            var page = new AttachScreenRecordingPage(this, false);
            NavigateToAttachmentPage(page);
        }

        // Roll the draft window up for a desktop capture; RestoreDraftWindow brings it back afterwards.
        private void MinimizeDraftWindow()
        {
            try
            {
                var fw = m_SlidingFrameWindow;
                if (fw == null || !fw.IsVisible) return;
                // The flag is set only when a visible window is really rolled up, so
                // RestoreDraftWindow does not slide down a window that was hidden before the
                // capture began.
                _draftTuckedForCapture = true;
                fw.RollupForCapture();
            }
            catch (Exception ex) { App.LogEvent("MinimizeDraftWindow: " + ex.Message); }
        }

        /// <summary>
        /// Reverses MinimizeDraftWindow once: the flag is cleared before anything else, so repeated
        /// calls do nothing. A window that has become visible again is left alone, and exceptions
        /// are logged, not rethrown.
        /// </summary>
        public void RestoreDraftWindow()
        {
            try
            {
                if (!_draftTuckedForCapture) return;
                _draftTuckedForCapture = false;
                var fw = m_SlidingFrameWindow;
                if (fw == null || fw.IsVisible) return;
                fw.SlideDown(false);
            }
            catch (Exception ex) { App.LogEvent("RestoreDraftWindow: " + ex.Message); }
        }

        /// <summary>
        /// Points the sliding window back at this page, optionally hands a search link to the new
        /// YouTube page before showing it, and hides BrowserFrame. The page is returned so the
        /// caller can keep driving it.
        /// </summary>
        public AttachYouTubePage AttachYouTube(string strLink = null)
        {
            if (m_SlidingFrameWindow != null)
                m_SlidingFrameWindow.NavigatePage(this);
            var attachyoutubepage = new AttachYouTubePage(this);
           if (strLink != null)
                attachyoutubepage.HandleYouTubeSearchRequest(strLink);
            NavigateToAttachmentPage(attachyoutubepage);
            BrowserFrame.Visibility = Visibility.Collapsed;
            return attachyoutubepage;
        }

        /// <summary>
        /// Only creates the shared webcam page and starts the zoom-in animation; navigation to the
        /// page happens later in Da_Completed. Failures are logged and rethrown to the caller.
        /// </summary>
        private void AttachVideo()
        {
            App.LogVideoRecorderEvent("AttachVideo - creating new AttachWebcamVideoPage", false);
            try
            {
                AttachWebcamVideoPage.TheOneVideoPage = new AttachWebcamVideoPage(this);
                App.LogVideoRecorderEvent("AttachVideo - AttachWebcamVideoPage created successfully", false);
                if (PageScaling)
                {
                    // With page scaling on, the recording toolbar is narrowed to 150 so it fits
                    // the smaller layout.
                    AttachWebcamVideoPage.TheOneVideoPage.RecordingToolBarPanel.Width = 150;
                    App.LogVideoRecorderEvent("AttachVideo - applied page scaling", false);
                }
                App.LogVideoRecorderEvent("AttachVideo - starting zoom in animation", false);
                StartZoomInAnimation();
            }
            catch (Exception ex)
            {
                App.LogVideoRecorderEvent("AttachVideo - failed with exception: " + ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Runs three animations together. WaitingFrame fades in from 0 to 1 after a 0.34 s delay
        /// over 0.88 s, and its Completed event fires Da_Completed. MidPanel grows from 0 to the
        /// page's ActualHeight in 880 ms. ItemsFrame eases in through a transform group.
        /// </summary>
        private void StartZoomInAnimation()
        {
            AnimateCloseItemsFrame();
            WaitingFrame.Visibility = Visibility.Visible;
            var animation = new DoubleAnimation();
            animation.To = 1;
            animation.From = 0;
            animation.BeginTime = TimeSpan.FromSeconds(.34);
            animation.Duration = TimeSpan.FromSeconds(.88);
            animation.Completed += new EventHandler(Da_Completed);
            WaitingFrame.BeginAnimation(UIElement.OpacityProperty, animation);
            Duration DaDuration = new Duration(TimeSpan.FromMilliseconds(880));
            Duration TransilleraDuration = new Duration(TimeSpan.FromMilliseconds(218));
            var HeightAnimation = new DoubleAnimation(0, this.ActualHeight, DaDuration);
            HeightAnimation.Completed += (object s, EventArgs ea) =>
            {
                // Removing the animation once it finishes releases the animated value, so
                // MidPanel's Height goes back to its own base value and layout can change it
                // again.
                MidPanel.BeginAnimation(Grid.HeightProperty, null);
            };
            MidPanel.BeginAnimation(Grid.HeightProperty, HeightAnimation);

            //Transform group
            TransformGroup _group = new TransformGroup();

            //Rotate
            var _rotate = new RotateTransform();
            // The rotate transform is never animated, so it stays at 0 degrees and is only a
            // placeholder in the group.
            _group.Children.Add(_rotate);

            //Skew
            var _skew = new SkewTransform(0, 0);
            // Skew and translate run over the short 218 ms duration, so ItemsFrame straightens and
            // slides in from 100 px to the right well before the 880 ms vertical scale from 0 to 1
            // ends.
            var _skewAnimation = new DoubleAnimation(-10, 0, TransilleraDuration);
            _group.Children.Add(_skew);

            //Translate
            var _translate = new TranslateTransform(0, 0);
            var _translateXAnimation = new DoubleAnimation(100, 0, TransilleraDuration);
            _group.Children.Add(_translate);


            //Scale
            var _scale = new ScaleTransform();
            var _scaleAnimation = new DoubleAnimation(0, 1, DaDuration);
            _group.Children.Add(_scale);


            ItemsFrame.RenderTransform = _group;


            _skew.BeginAnimation(SkewTransform.AngleXProperty, _skewAnimation);
            _scale.BeginAnimation(ScaleTransform.ScaleYProperty, _scaleAnimation);
            // The X offset is driven by the translate animation (100→0).
            _translate.BeginAnimation(TranslateTransform.XProperty, _translateXAnimation);
        }

        /// <summary>
        /// Fires when the WaitingFrame fade completes and moves to the webcam page built in
        /// AttachVideo. A null page is logged and left alone, and so is a failed navigation, in
        /// which case WaitingFrame also stays visible.
        /// </summary>
        private void Da_Completed(object sender, EventArgs e)
        {
            App.LogVideoRecorderEvent("Da_Completed - animation completed, navigating to video page", false);
            try
            {
                if (AttachWebcamVideoPage.TheOneVideoPage == null)
                {
                    App.LogVideoRecorderEvent("Da_Completed - TheOneVideoPage is null!", true);
                    return;
                }
                NavigateToAttachmentPage(AttachWebcamVideoPage.TheOneVideoPage);
                App.LogVideoRecorderEvent("Da_Completed - navigation completed successfully", false);
                WaitingFrame.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                App.LogVideoRecorderEvent("Da_Completed - navigation failed: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Starts the photo browser in the last saved photos folder, or in the default pictures
        /// folder when no setting exists.
        /// </summary>
        private void AttachPhoto()
        {
            var strInitialPath = App.GetUserSetting("LastPhotosPath", strMyDefaultPicturesDirectory);
            SelectAndAttachFilesWithMode(strInitialPath, BrowseMode.Photos);
        }

        /// <summary>
        /// Shows the open-file dialog on the saved clips folder at once, with no attachment page;
        /// the folder the dialog returns is not used here.
        /// </summary>
        private void AttachClip()
        {
            OpenFileDialogAndAttachSelections(App.GetSavedClipsPath() );
        }
        
        /// <summary>
        /// Copies the clicked button's colour resources onto the message page so it matches the
        /// button, and wires its button so that any click closes the attachment frame.
        /// </summary>
        private void btnLink_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var page = new MessagePage("Not implemented yet");
            page.ButtonClicked += new MessagePage.ButtonClickedEventHandler(Page_ButtonClicked);
            page.Resources["BaseBackgroundColor"] = button.Resources["BaseBackgroundColor"];
            page.Resources["BaseForegroundColor"] = button.Resources["BaseForegroundColor"];
            NavigateToAttachmentPage(page);
        }
        private void Page_ButtonClicked(Button b, Page p)
        {
            CloseAttachmentFrame(false);
        }
        private void AttachFile()
        {
            var strInitialPath = App.GetUserSetting("LastAttachmentsPath", strMyDocumentsDirectory);
            SelectAndAttachFilesWithMode(strInitialPath, BrowseMode.AllFiles);
        }

        private void AttachDocuments()
        {
            var strInitialPath = App.GetUserSetting("LastDocumentsPath", strMyDocumentsDirectory);
            SelectAndAttachFilesWithMode(strInitialPath, BrowseMode.Documents);
        }

        /// <summary>
        /// Hides the recipients panel while the file browser page is shown. SelectAndAttachFiles
        /// below does the same without a browse mode.
        /// </summary>
        private void SelectAndAttachFilesWithMode(string strInitialDirectory, BrowseMode mode)
        {
            var attachFilePage = new AttachFilePage(this, mode);
            attachFilePage.InitialDirectory = strInitialDirectory;
            NavigateToAttachmentPage(attachFilePage);
            RecipientsPanel.Visibility = Visibility.Collapsed;
        }
        private void SelectAndAttachFiles(string strInitialDirectory)
        {
            var attachFilePage = new AttachFilePage(this);
            attachFilePage.InitialDirectory = strInitialDirectory;
            NavigateToAttachmentPage(attachFilePage);
            RecipientsPanel.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Attaches every file chosen in the dialog and returns the folder of the last one. It
        /// returns "" when the dialog is cancelled or an exception occurs; the exception message is
        /// shown in a box, and files attached before it stay attached.
        /// </summary>
        public string OpenFileDialogAndAttachSelections(string strInitialDirectory)
        {
            try
            {
                var dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
                dlgOpenFile.Multiselect = true;
                dlgOpenFile.InitialDirectory = strInitialDirectory;
                dlgOpenFile.FilterIndex = 2;
                // RestoreDirectory makes the dialog restore the process's current directory on
                // close, so browsing does not change later relative paths.
                dlgOpenFile.RestoreDirectory = true;
                if (dlgOpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string lastDirPath = "";
                    foreach (var strFile in dlgOpenFile.FileNames)
                    {
                        FileInfo fileInfo = new FileInfo(strFile);
                        string strDesc = Path.GetFileNameWithoutExtension(fileInfo.Name);
                        // The editor opens only when exactly one file was picked: choosing three
                        // files adds all three straight to the list, each without opening the
                        // editor.
                        bool openEditor = (dlgOpenFile.FileNames.Length == 1);
                        AttachFile(strFile, strDesc, openEditor);
                        lastDirPath = fileInfo.Directory.FullName;
                        ShowItemsList();
                    }
                    return lastDirPath;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Any change to the attachments collection means the last preview is out of date, so the
        /// preview flag is reset and the headers recomputed.
        /// </summary>
        private void Attachments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _hasBeenPreviewed = false;
            UpdateHeaders();
        }

        /// <summary>
        /// Cancels a running conversion of the file before its playlist entry is removed.
        /// </summary>
        public void RemoveAttachment(string strAttachmentFile)
        {
            CancelConversionForFile(strAttachmentFile);
            Playlist.RemoveFileFromPlayList(strAttachmentFile);
            UpdateHeaders();
        }

        public void RemoveAttachment(AttachmentListItem item)
        {
            if (item == null) return;
            CancelConversionForFile(item.FilePath);
            // Remove by specific source item reference (not by FilePath) to avoid
            // removing a shared item which would break positional alignment between
            // AttachmentListItem and PlayListItems
            bool removed = false;
            if (item.SourceItem != null)
            {
                removed = Playlist.PlayListItems.Remove(item.SourceItem);
            }
            // Runs when the item has no SourceItem or its SourceItem is no longer in
            // PlayListItems.
            if (!removed)
            {
                // Fallback to FilePath removal for robustness
                Playlist.RemoveFileFromPlayList(item.FilePath);
            }
            UpdateHeaders();
        }

        // Sync the playlist's PlayListItems to match the ItemsPage's attachments (in current display
        // order, distinct source items).
        private void ReconcilePlaylistToAttachments()
        {
            // Skipped while the draft is still being populated, because the attachment list is
            // then only partly filled and would shrink the playlist.
            if (_draftPopulating) return;
            var playlist = Playlist;
            var items = ItemsPage;
            if (playlist == null || items == null) return;
            var uiItems = new List<TelmeTo.SSPlayListItem>();
            foreach (var attachment in items.Attachments)
            {
                var si = attachment.SourceItem;
                // Several attachments can share one source item; only the first occurrence counts,
                // so attachments A, B, A yield the playlist [A, B].
                if (si != null && !uiItems.Contains(si)) uiItems.Add(si);
            }
            // Only rewrite if order or membership differs
            bool needsUpdate = uiItems.Count != playlist.PlayListItems.Count;
            if (!needsUpdate)
            {
                for (int i = 0; i < uiItems.Count; i++)
                {
                    // Compared by reference, not by value, so two items with the same content but
                    // different instances count as a change.
                    if (!ReferenceEquals(uiItems[i], playlist.PlayListItems[i]))
                    {
                        needsUpdate = true;
                        break;
                    }
                }
            }
            if (!needsUpdate) return;
            playlist.PlayListItems.Clear();
            foreach (var item in uiItems)
                playlist.PlayListItems.Add(item);
            // IsDirty is set only when the playlist was really rewritten, not when it already
            // matched.
            IsDirty = true;
        }

        /// <summary>
        /// Stops the conversion of the first converting attachment with this path and resets its
        /// progress fields. Unlike btnCancelAllConversions_Click, it clears the status text to null
        /// instead of showing "Cancelled".
        /// </summary>
        private void CancelConversionForFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return;
            // Find active attachment list item for this file
            foreach (var item in ItemsPage.Attachments)
            {
                if (item.FilePath == filePath && item.IsConverting)
                {
                    // Cancelling the token makes StartConversionForItem discard any result that
                    // still arrives; the service is also told to stop the running conversion.
                    item.ConversionCts?.Cancel();
                    item.IsConverting = false;
                    item.ConversionProgress = 0;
                    item.ConversionStatusText = null;
                    VideoConversionService.CancelConversion(filePath);
                    // Delete partial output file
                    string outputPath = VideoConversionService.GetConvertedFilePath(filePath);
                    // Any partial output is deleted, and a failure to delete it is ignored.
                    try { if (File.Exists(outputPath)) File.Delete(outputPath); } catch { }
                    break;
                }
            }
            // Check if overlay should dismiss after cancellation
            if (_waitingForConversionsToPreview && !HasPendingConversions())
            {
                // If the user was waiting to preview and this was the last pending conversion, the
                // overlay closes; unlike CheckConversionsCompleteForPreview, this path does not
                // open the preview.
                _waitingForConversionsToPreview = false;
                HideConversionOverlay();
            }
        }
        public bool HasPendingConversions()
        {
            foreach (var item in ItemsPage.Attachments)
            {
                if (item.IsConverting)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false while any conversion runs, or when an item needs conversion but has no
        /// converted file on disk yet; a ConvertedFilePath whose file was deleted counts as not
        /// converted.
        /// </summary>
        private bool IsPlaylistCompliant()
        {
            foreach (var item in ItemsPage.Attachments)
            {
                if (item.IsConverting)
                    return false;
                // Check if file still needs conversion but hasn't started
                if (string.IsNullOrEmpty(item.ConvertedFilePath) || !File.Exists(item.ConvertedFilePath))
                {
                    if (VideoConversionService.NeedsConversion(item.FilePath))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts a conversion for each item that needs one, skipping items already converting or
        /// with an existing converted file. Since StartConversionForItem is async void, each call
        /// returns at its first await and all conversions run at the same time.
        /// </summary>
        private void StartVideoConversions()
        {
            foreach (var item in ItemsPage.Attachments)
            {
                if (item.IsConverting) continue;
                if (!string.IsNullOrEmpty(item.ConvertedFilePath) && File.Exists(item.ConvertedFilePath)) continue;
                if (VideoConversionService.NeedsConversion(item.FilePath))
                    StartConversionForItem(item);
            }
        }

        /// <summary>
        /// Runs one conversion and records progress on the attachment item. It is async void, so
        /// every exception must be caught here. The finally block always clears IsConverting and
        /// then drives the preview-wait logic, which is why each completion, failure or
        /// cancellation moves the overlay on.
        /// </summary>
        private async void StartConversionForItem(AttachmentListItem item)
        {
            var cts = new CancellationTokenSource();
            item.ConversionCts = cts;
            item.IsConverting = true;
            item.ConversionProgress = 0;
            item.ConversionStatusText = "Starting conversion...";
            App.LogEvent($"StartConversionForItem: {item.FilePath}");
            try
            {
                var convertedPath = await VideoConversionService.ConvertAsync(item.FilePath, (percent, status) =>
                {
                    // Progress reports are queued onto the page's dispatcher so the bound item is
                    // changed on the UI thread; a report of 41.6 with status "Encoding" shows
                    // "Encoding (41.6 → 42%)" as "Encoding (42%)".
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        item.ConversionProgress = percent;
                        item.ConversionStatusText = $"{status} ({percent:F0}%)";
                    }));
                }, cts.Token);
                // A result that arrives after cancellation, or a null result, is ignored:
                // ConvertedFilePath stays unset and the status keeps its last progress text.
                if (!cts.Token.IsCancellationRequested && convertedPath != null)
                {
                    item.ConvertedFilePath = convertedPath;
                    item.ConversionStatusText = "Converted";
                    item.ConversionProgress = 100;
                    // Point the source item at the converted file so downstream draft/package
                    // items use the converted file
                    if (item.SourceItem != null)
                    {
                        item.SourceItem.FilePath = convertedPath;
                    }
                    App.LogEvent($"Conversion complete: {convertedPath}");
                }
            }
            catch (Exception ex)
            {
                App.LogEvent($"Conversion error: {ex.Message}");
                item.ConversionStatusText = "Failed";
            }
            finally
            {
                // IsConverting is cleared before the checks below, because they count active
                // conversions and would otherwise still see this one.
                item.IsConverting = false;
                // Auto-scroll to next active conversion during preview wait
                if (_waitingForConversionsToPreview)
                    ScrollToActiveConversion();
                // Check if we should proceed to preview
                CheckConversionsCompleteForPreview();
                UpdateHeaders();
            }
        }

        /// <summary>
        /// Does nothing outside preview-wait mode. Completed is total minus still-active
        /// conversions: with 3 needed and 1 active it is 2. Once none are pending, it leaves wait
        /// mode, hides the overlay and opens the preview at the first item, or at -1 when the
        /// playlist is empty.
        /// </summary>
        private void CheckConversionsCompleteForPreview()
        {
            if (!_waitingForConversionsToPreview)
                return;
            _conversionsCompleted = _totalConversionsNeeded - CountActiveConversions();
            UpdateConversionOverlayStatus();
            if (HasPendingConversions())
                return;
            // All conversions done — exit wait mode and open the preview.
            _waitingForConversionsToPreview = false;
            HideConversionOverlay();
            App.LogEvent("CheckConversionsCompleteForPreview: all done, opening preview");
            int indexToSelect = (Playlist.PlayListItems != null && Playlist.PlayListItems.Count > 0) ? 0 : -1;
            OpenPreviewAtIndex(indexToSelect);
        }

        /// <summary>
        /// Starts converting a newly attached item, found by reference to its source item. Only an
        /// item with no ConvertedFilePath at all qualifies, and only the first match is started.
        /// </summary>
        private void StartConversionForAttachedItem(TelmeTo.SSPlayListItem sourceItem)
        {
            // Find the AttachmentListItem that references this source item
            foreach (var item in ItemsPage.Attachments)
            {
                if (item.SourceItem == sourceItem && VideoConversionService.NeedsConversion(item.FilePath) && !item.IsConverting && string.IsNullOrEmpty(item.ConvertedFilePath))
                {
                    StartConversionForItem(item);
                    break;
                }
            }
        }

        private int CountActiveConversions()
        {
            int count = 0;
            foreach (var item in ItemsPage.Attachments)
            {
                if (item.IsConverting) count++;
            }
            return count;
        }

        private void ShowConversionOverlay()
        {
            ConversionOverlay.Visibility = Visibility.Visible;
            UpdateConversionOverlayStatus();
        }

        private void HideConversionOverlay()
        {
            ConversionOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the 1-based number of the conversion now running: with 2 of 3 completed it reads
        /// "Converting 3 of 3...". Nothing changes while the total is 0 or less.
        /// </summary>
        private void UpdateConversionOverlayStatus()
        {
            if (_totalConversionsNeeded <= 0)
                return;
            ConversionOverlayStatus.Text = $"Converting {_conversionsCompleted + 1} of {_totalConversionsNeeded}...";
        }



        /// <summary>
        /// Stops every running conversion, marks each one "Cancelled" and deletes its partial
        /// output. Wait mode ends without opening the preview, unlike a normal finish.
        /// </summary>
        private void btnCancelAllConversions_Click(object sender, RoutedEventArgs e)
        {
            App.LogEvent("btnCancelAllConversions_Click: cancelling all active conversions");
            foreach (var item in ItemsPage.Attachments)
            {
                if (item.IsConverting)
                {
                    item.ConversionCts?.Cancel();
                    item.IsConverting = false;
                    item.ConversionProgress = 0;
                    item.ConversionStatusText = "Cancelled";
                    VideoConversionService.CancelConversion(item.FilePath);
                    // Delete partial output file
                    var outputPath = VideoConversionService.GetConvertedFilePath(item.FilePath);
                    try { if (File.Exists(outputPath)) File.Delete(outputPath); } catch { }
                }
            }
            _waitingForConversionsToPreview = false;
            HideConversionOverlay();
        }

        /// <summary>
        /// Scrolls only to the first converting item; if no container exists for it, for example
        /// because the list has not generated one, nothing scrolls. Any exception is swallowed,
        /// since scrolling is cosmetic.
        /// </summary>
        private void ScrollToActiveConversion()
        {
            try
            {
                // Find the first actively converting item and scroll to it
                foreach (var item in ItemsPage.Attachments)
                {
                    if (item.IsConverting)
                    {
                        var container = FindVisualContainerForItem(item);
                        if (container == null) return;
                        container.BringIntoView();
                        break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Works only when ItemsFrame currently shows a PackageItemsPage, and returns null
        /// otherwise. A ListBox is looked for first; since a ListBox is also an ItemsControl, the
        /// fallback only matters when the page has no ListBox.
        /// </summary>
        private FrameworkElement FindVisualContainerForItem(AttachmentListItem item)
        {
            var packagePage = ItemsFrame.Content as PackageItemsPage;
            if (packagePage != null)
            {
                // Try to find the ListBox (TrackListBox) within the page
                var listBox = FindVisualChild<ListBox>(packagePage);
                if (listBox != null)
                {
                    return listBox.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                }
                // Fallback: ItemsControl
                var itemsControl = FindVisualChild<ItemsControl>(packagePage);
                if (itemsControl != null)
                {
                    return itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of the visual tree below parent, returning the first descendant of
        /// type T in child order, or null. The parent itself is never tested.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typed)
                    return typed;
                var result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }
        /// <summary>
        /// Stores the message HTML; nothing is rendered or saved here.
        /// </summary>
        public void UpdateText(string strHTML)
        {
            strTextHTML = strHTML;
        }

        /// <summary>
        /// Rebuilds the playlist in the order of the given attachment list and saves the draft.
        /// Each entry uses its SourceItem, or a lookup by path or URL when it has none. Any
        /// exception is logged, and the user sees a generic message.
        /// </summary>
        public void SortPlayList(AttachmentList AttachmentList)
        {
            try
            {
                var items = new List<SSPlayListItem>();
                foreach (AttachmentListItem attachmentListItem in AttachmentList)
                {
                    SSPlayListItem item = attachmentListItem.SourceItem ?? GetPlayListItem(attachmentListItem);
                    items.Add(item);
                }
                Playlist.ReplacePlayListItemsWithSortedOnes(items);
                Playlist.SaveDraft();
            }
            catch(Exception ex)
            {
                App.LogException(ex);
                MessageWindow.ShowMessageWindow("an error occurred, check the logs");
            }
        }

       

        /// <summary>
        /// Checks items in playlist order and returns the first that matches by non-empty file path
        /// or by non-empty URL, so an earlier URL match wins over a later path match. Returns null
        /// when nothing matches.
        /// </summary>
        private TelmeTo.SSPlayListItem GetPlayListItem(AttachmentListItem listitem)
        {
            foreach (SSPlayListItem item in Playlist.PlayListItems)
            {
                if(!string.IsNullOrEmpty(item.FilePath) && item.FilePath  ==  listitem.FilePath)
                {
                    return item;
                }
                if(!string.IsNullOrEmpty(item.URL) && item.URL == listitem.URL)
                {
                    return item;
                }
            }
            return null;

        }


        /// <summary>
        /// Hashes the name string passed in, not the file's contents; Encoding.ASCII turns each
        /// non-ASCII character into '?' first. The result is 32 uppercase hex characters.
        /// </summary>
        public static string GetMD5Hash(string filename)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] input = Encoding.ASCII.GetBytes(filename);
                byte[] hash = md5.ComputeHash(input);

                var sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2")); // "x2" for lowercase
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Attaches one file. It copies the file into a per-package temp folder named after a
        /// shortened form of its name, builds a playlist item with description, thumbnail and
        /// transcription hook, and then either opens the video editor (videos with bOpenEditor) or
        /// adds the item straight to the list. A conversion is started in both cases when the file
        /// needs one.
        /// </summary>
        public void AttachFile(string strAttachmentFile, string strDescription = null, bool bOpenEditor = true, string strTag = null, Func<Task<string>> transcriptionFactory = null, string fileType = null)
        {
            TelmeTo.SSPlayListItem item = new SSPlayListItem();
            item.Source = strAttachmentFile;
            if (!string.IsNullOrEmpty(strTag))
            {
               item.Tag = strTag;
            }
            if (!string.IsNullOrEmpty(fileType))
            {
                item.FileType = fileType;
            }
            string fileName = Path.GetFileName(strAttachmentFile);
            string fileExtension = Path.GetExtension(strAttachmentFile);
            string fileDetails = Path.GetFileNameWithoutExtension (fileName);
            if (string.IsNullOrEmpty(strDescription))
            {
                strDescription = fileDetails;
            }
            string fileNameShort = fileDetails;
            // Long names are shortened to the first 24 characters, "...", and the last 6: a
            // 40-character name becomes 33 characters.
            if (fileDetails.Length> 36)
            {
                fileNameShort = fileDetails.Substring(0, 24) + "..." + fileDetails.Substring ( fileDetails.Length - 6, 6);
            }
            // The folder is keyed by the shortened name. A folder that already holds another
            // attachment's copy is not reused: the copy takes the next free numbered name, e.g.
            // "clip_2", so it also keeps its own name when the package folder is built.
            string numberedName = fileNameShort;
            string dirName = App.GetPackageTempPath(PackageId, fileNameShort);
            // The folder is kept when the source file already lies under it (re-attaching a copy
            // made here) or when it holds no files; otherwise the suffix climbs from _2 upward.
            for (int n = 2; !strAttachmentFile.Contains(dirName) && Directory.GetFiles(dirName).Length > 0; n++)
            {
                numberedName = fileNameShort + "_" + n;
                dirName = App.GetPackageTempPath(PackageId, numberedName);
            }
            fileNameShort = numberedName;
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            fileName = fileNameShort + fileExtension;

            var filePath = Path.Combine(dirName, fileName);
            bool webpConverted = false;

            // A .webp image is converted to a .png in the folder. If conversion fails, the .webp
            // is copied as it is and handled as an ordinary file.
            if (fileExtension.Equals(".webp", StringComparison.OrdinalIgnoreCase))
            {
                var pngPath = Path.Combine(dirName, fileNameShort + ".png");
                if (FFMPEGUtilsWrapper.ConvertWebPToPng(strAttachmentFile, pngPath))
                {
                    fileExtension = ".png";
                    fileName = fileNameShort + fileExtension;
                    filePath = pngPath;
                    webpConverted = true;
                }
            }

            if (!webpConverted && !strAttachmentFile.Contains(dirName))
            {
                try
                {
                    // Reading with ReadWrite and Delete sharing lets the copy succeed while
                    // another process still has the file open for writing.
                    using (var sourceStream = new FileStream(strAttachmentFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var destStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        sourceStream.CopyTo(destStream);
                    }
                }
                catch (IOException)
                {
                    // Fallback for files locked by other processes that don't allow FileShare.Read
                    File.Copy(strAttachmentFile, filePath, true);
                }
                item.FilePath = filePath;
            }
            else
            {
                // A file that already lives in the folder is used in place, without copying.
                item.FilePath = webpConverted ? filePath : strAttachmentFile;
            }
            // The view model is built from the final path, so FileSize and the editor work on the
            // copy or converted image, not on the original.
            VideoEditorViewModel videoEditorPageModel = new VideoEditorViewModel(item.FilePath );
            string thumbPath = Path.Combine(dirName, "Thumbnails");
            bool runThumbs = false;
            bool addThumb = false;
            // Matching is case-sensitive, so ".MP4" goes to the default branch. Since an empty
            // description was already filled from the file name above, the date-based defaults
            // apply only when that name is empty, e.g. a file named just ".mp3".
            switch (fileExtension)
            {
                case ".mp3":
                    if (string.IsNullOrEmpty(strDescription))
                    {
                        strDescription = "Audio recording " + DateTime.Now.ToString("g");
                    }
                    break;
                case ".mp4":
                    // mp4 with audio-only type = voicemail audio file
                    if (fileType == "audio")
                    {
                        if (string.IsNullOrEmpty(strDescription))
                        {
                            strDescription = "Audio recording " + DateTime.Now.ToString("g");
                        }
                        break;
                    }
                    if (string.IsNullOrEmpty(strDescription))
                    {
                        strDescription = "Video recording " + DateTime.Now.ToString("g");
                    }
                    if (bOpenEditor)
                    {
                        // addThumb hands thumbnail generation to the editor's deferred frame
                        // extraction and skips the shell thumbnail below.
                        addThumb = true;
                    }
                    break;
                default:
                    // Any non-MP4 video format that needs conversion to MP4
                    if (VideoConversionService.NeedsConversion(strAttachmentFile))
                    {
                        if (string.IsNullOrEmpty(strDescription))
                        {
                            strDescription = "Video recording " + DateTime.Now.ToString("g");
                        }
                        if (bOpenEditor)
                        {
                            addThumb = true;
                        }
                    }
                    // other types need no changes here
                    break;
            }

            // check to see if we already have a thumbnail
            string _strVideoFirstFrameJpgPath = item.FilePath + "_thumbnail.jpg";
            if (!File.Exists(_strVideoFirstFrameJpgPath))
            {
                if (runThumbs)
                {
                    try
                    {
                        var _strThumb = Path.Combine(thumbPath, "thumbnail1.jpg");
                        if (File.Exists(_strThumb))
                        {
                            File.Copy(_strThumb, _strVideoFirstFrameJpgPath);
                        }
                    }
                    catch { }
                }
                // Without deferred editor thumbnails, the shell thumbnail of the original source
                // file is saved instead; any failure leaves the item with no thumbnail file.
                if (!addThumb)
                {
                    if (!File.Exists(_strVideoFirstFrameJpgPath))
                    {
                        try
                        {
                            var _thumbSource = ShellFile.FromFilePath(strAttachmentFile).Thumbnail.ExtraLargeBitmapSource;
                            if (_thumbSource != null)
                            {
                                PngBitmapEncoder encoder = new PngBitmapEncoder();
                                encoder.Frames.Add(BitmapFrame.Create(_thumbSource));
                                using (FileStream stream = new FileStream(_strVideoFirstFrameJpgPath, FileMode.Create))
                                {
                                    encoder.Save(stream);
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            // The default thumbnail path is set even when no file was created there.
            videoEditorPageModel.DefaultThumbnail = _strVideoFirstFrameJpgPath;
            if (string.IsNullOrEmpty(strDescription))
            {
                strDescription = Path.GetFileNameWithoutExtension(filePath);
            }
            item.Description = strDescription;
            item.Title = strDescription;
            videoEditorPageModel.DefaultDescription = ""; // Editor description default = empty
            // A given tag wins as the transcription. A file picked in the dialog has a description
            // equal to its own name, so it gets no pre-filled transcription.
            if (!string.IsNullOrEmpty(strTag))
            {
                // pre-fill transcription with the existing transcript so user can edit
                videoEditorPageModel.Transcription = strTag;
            }
            else if (!string.IsNullOrEmpty(strDescription) && strDescription != fileDetails)
            {
                // pre-fill transcription with description
                videoEditorPageModel.Transcription = strDescription;
                videoEditorPageModel.TranscriptionStarted = true; // so Save Changes can recognize as existing transcription
            }

            // Wire transcription for any media file when no pre-existing transcription was provided
            if (transcriptionFactory == null)
            {
                var _filePath = item.FilePath;
                var _ext = fileExtension.ToLowerInvariant();
                if (_ext == ".mp4" || _ext == ".mp3" || _ext == ".wav" || _ext == ".avi" || _ext == ".wmv" || _ext == ".mov" || _ext == ".mts")
                {
                    transcriptionFactory = () => Task.Run(() =>
                    {
                        var listener = new SpeechLibrary.Listener();
                        return listener.TranscribeFile(_filePath);
                    });
                }
            }
            if (transcriptionFactory != null)
            {
                videoEditorPageModel.TranscriptionFactory = transcriptionFactory;
            }

            // Listen for transcription completion to update description and title
            videoEditorPageModel.PropertyChanged += (s, args) =>
            {
                if (args.PropertyName == nameof(videoEditorPageModel.Transcription)
                    && !string.IsNullOrEmpty(videoEditorPageModel.Transcription))
                {
                    item.Description = videoEditorPageModel.Transcription;
                    item.Title = videoEditorPageModel.Transcription;
                    // Refresh UI with updated description
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        UpdateHeaders();
                    }));
                }
            };

            // The size is read from the view model of the attached copy.
            item.FileSize = videoEditorPageModel.FileSize;

            // Editor only for MP4, WMV, AVI, MOV, MTS video
            switch (Path.GetExtension(filePath))
            {
                case ".mp4":
                case ".wmv":
                case ".avi":
                case ".mov":
                case ".mts":
                    if (fileType != "audio" || Path.GetExtension(filePath) != ".mp4") // audio-only mp4 goes to else path below
                    {
                        if (bOpenEditor)
                        {
                            bool _blAdded = Playlist.AddItemToPlayList(item);
                            if (_blAdded)
                            {
                                ItemsPage.AddItemToList(item);
                            }
                            EditVideoPage editVideoPage = new EditVideoPage(ItemsPage, videoEditorPageModel, Modes.SplitMode);
                            if (addThumb)
                            {
                                editVideoPage.BeginDeferredThumbnails(item.FilePath, thumbPath, FFMPEGUtilsWrapper.FFMpegPath, _strVideoFirstFrameJpgPath);
                            }
                            var fadingWindow = new FadingFrameWindow(editVideoPage);
                            StartConversionForAttachedItem(item);
                            CloseAttachmentFrame(false);
                            UpdateHeaders();
                            return;
                        }
                    }
                    break;
            }
            // Not opening the editor, just add the item to the list
            if (Playlist.AddItemToPlayList(item))
            {
                ItemsPage.AddItemToList(item);
            }
            else
            {
                ItemsPage.Update();
            }
            StartConversionForAttachedItem(item);
            // Playlist errors raised while adding are shown to the user after the conversion has
            // been started.
            if (!string.IsNullOrEmpty(Playlist.Error))
            {
                MessageWindow.ShowMessageWindow(Playlist.Error);
            }
            CloseAttachmentFrame(false);
            UpdateHeaders();
            ScrollToTop();
        }

        /// <summary>
        /// Brings the items list back to its top so the newly attached item can be seen.
        /// </summary>
        private void ScrollToTop()
        {
            ItemsScoller.ScrollToTop();
        }
    }

}
