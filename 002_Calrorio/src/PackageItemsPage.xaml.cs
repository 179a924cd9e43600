/*
 * Keeps the list of attachments for a package being composed and handles the commands raised from
 * each list entry: delete, edit, convert, rotate, copy, reorder, play, and saving or renaming
 * clips. The page binds its own AttachmentList to AttachmentListView and holds the owning
 * ComposePackagePage; removals are applied to both, while new or replacement files are handed to
 * the owning page's AttachFile rather than added here. Most command handlers find their target
 * item through the DataContext of the button that raised the command. Files dropped on the page go
 * to the owning page one path at a time. A template selector picks each entry's look from its URL,
 * type or extension, and two value converters supply a summed height and a thumbnail for bindings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Shell;
using TelmeTo;
using EllaFen;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for PackageItemsPage.xaml
    /// </summary>
    public partial class PackageItemsPage : Page
    {
        #region Private Members

        /// <summary>
        /// Owning compose page, set by the constructor; it receives removals, new attachments,
        /// reorders and text-slide edits.
        /// </summary>
        public ComposePackagePage PackagePage = null;
        /// <summary>
        /// The collection shown by AttachmentListView; the Attachments property exposes this same
        /// instance to callers.
        /// </summary>
        private AttachmentList AttachmentList = new AttachmentList();
        /// <summary>
        /// Set to true when a file drag enters the page and cleared again on drag leave or drop.
        /// </summary>
        private bool isDraggingOver = false;

        #endregion Private Members

        #region Public Members

        /// <summary>
        /// Stores the owning page before InitializeComponent, binds the list view to the attachment
        /// collection and sets the options panel to its taller height, which AddItemToList lowers
        /// once items exist.
        /// </summary>
        public PackageItemsPage(ComposePackagePage Page)
        {
            PackagePage = Page;

            InitializeComponent();

            AttachmentListView.DataContext = AttachmentList;
            AttachmentOptions.PanelHeight = 500;


            // Set in code so that every entry gets a template chosen per item by
            // PackageItemTemplateSelector.
            AttachmentListView.ItemTemplateSelector = new PackageItemTemplateSelector();
        }
#endregion

        /// <summary>
        /// Matches only the file-name part of itemSource, so "...\a\clip.mp4" removes the first
        /// item whose FileName is "clip.mp4", whatever its folder; returns false when nothing
        /// matches.
        /// </summary>
        public bool RemoveItemFromList(string itemSource)
        {

            foreach (var item in AttachmentList)
            {
                if (Path.GetFileName(itemSource) == item.FileName)
                {
                    AttachmentList.Remove(item);
                    // Returning right after Remove means the loop never advances over the
                    // collection it has just changed.
                    return true;
                }
            }
            return false;
        }

        public AttachmentList Attachments { get { return AttachmentList; } }



        /// <summary>
        /// Wraps the playlist item for display and shrinks the options panel to 300 now that the
        /// list has content.
        /// </summary>
        public void AddItemToList(SSPlayListItem item)
        {
            var listitem = new AttachmentListItem(item);
            AttachmentList.Add(listitem);
            AttachmentOptions.PanelHeight = 300;

        }

        /// <summary>
        /// Same as the single-argument overload, but sets LinkThumbnail before the item is added,
        /// so the bound entry already has its thumbnail path.
        /// </summary>
        public void AddItemToList(SSPlayListItem item, string strLocalThumbnail)
        {
            var listitem = new AttachmentListItem(item);
            listitem.LinkThumbnail = strLocalThumbnail;
            AttachmentList.Add(listitem);
            AttachmentOptions.PanelHeight = 300;

        }


        #region Commands

        /// <summary>
        /// Also reached from the Delete command with a null event argument, so it relies only on
        /// sender being the Button whose DataContext is the item.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {

            var item = (sender as Button).DataContext as AttachmentListItem;
            var strMessage = $"remove this attachment?";
            var strMessage2 = $"action can not be undone";

            // Any answer other than Yes leaves both lists untouched.
            if (MessageWindow.ShowMessageWindow(strMessage, strMessage2, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            // A conversion still running is cancelled through the item's token and through the
            // conversion service, keyed by file path, before the item is removed.
            if (item.IsConverting) {
                item.ConversionCts?.Cancel();
                VideoConversionService.CancelConversion(item.FilePath);
            }

            // The item is removed from this page's list and from the owning page, so both stay in
            // step.
            AttachmentList.RemoveItem(item);
            PackagePage.RemoveAttachment(item);
        }

        /// <summary>
        /// Starting and at once pausing the media makes the element open its source while remaining
        /// paused.
        /// </summary>
        private void MediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            var MediaElement = sender as MediaElement;
            MediaElement.Play();
            MediaElement.Pause();
        }

        /// <summary>
        /// Enables the bound command and stops the CanExecute query from routing further up the
        /// element tree.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Disables the bound command; ContinueRouting false keeps ancestors from enabling it.
        /// </summary>
        private void CommandBinding_CanNotExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.ContinueRouting = false;
        }


        private void NotImplementedYet(object sender, EventArgs e)
        {
            MessageBox.Show("Not implemented");
        }
        /// <summary>
        /// Forwards to the button handler with the command's source as sender, so that source must
        /// be the Save Clip button whose Tag holds the clip panel.
        /// </summary>
        private void SaveClip(object sender, ExecutedRoutedEventArgs e)
        {
            btnSaveClip_Click(e.OriginalSource, null);
        }

        /// <summary>
        /// Opens the video editor in convert mode for the item's file and then reads the editor
        /// page's result paths.
        /// </summary>
        private void Convert(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (e.OriginalSource as Button).DataContext as AttachmentListItem;

            var Editor = new VideoEditorViewModel(item.FilePath);
            var viewer = new EditVideoPage(this, Editor , VideoEditorControl.Modes.ConvertMode);
            var frame = new FadingFrameWindow(viewer as Page);
            // A first result file replaces the original: the item leaves both lists and the new
            // file is attached through the owning page.
            if (!String.IsNullOrEmpty(viewer.FirstFileToAttach))
            {
                PackagePage.RemoveAttachment(item);
                this.AttachmentList.RemoveItem(item);
                PackagePage.AttachFile(viewer.FirstFileToAttach);
            }
            // A second result file, when present, is attached as an extra item and does not
            // replace anything.
            if (!String.IsNullOrEmpty(viewer.SecondFileToAttach))
            {
                PackagePage.AttachFile(viewer.SecondFileToAttach);
            }
        }

        /// <summary>
        /// Dispatches by kind: text slides that still have a source item go to the owning page's
        /// text-slide editor, image files go to the photo editor, and anything else opens the video
        /// editor in split mode.
        /// </summary>
        private void Edit(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (e.OriginalSource as Button).DataContext as AttachmentListItem;
            if (item.FileType == "textslide" && item.SourceItem != null)
            {
                PackagePage.EditTextSlide(item.SourceItem);
                return;
            }
            if (IsImageFile(item.FilePath))
            {
                EditPhoto(item);
                return;
            }
            var Editor = new VideoEditorViewModel(item.FilePath);
            var viewer = new EditVideoPage(this, Editor, VideoEditorControl.Modes.SplitMode);
            var frame = new FadingFrameWindow(viewer as Page);
        // A split can produce two files; the first takes the original item's place and the second
        // is added after it.
        if (!String.IsNullOrEmpty(viewer.FirstFileToAttach))
        {
            PackagePage.RemoveAttachment(item);
            this.AttachmentList.RemoveItem(item);
            PackagePage.AttachFile(viewer.FirstFileToAttach);
        }
        if (!String.IsNullOrEmpty(viewer.SecondFileToAttach))
        {
            PackagePage.AttachFile(viewer.SecondFileToAttach);
        }
        }

        /// <summary>
        /// Replaces the item only when the photo editor reports a saved path; an empty path leaves
        /// the attachment as it was.
        /// </summary>
        private void EditPhoto(AttachmentListItem Item)
        {
            var editPage = new EditPhotoPage(Item.FilePath);
            var frame = new FadingFrameWindow(editPage);
            if (!String.IsNullOrEmpty(editPage.SavedFilePath))
            {
                PackagePage.RemoveAttachment(Item);
                this.AttachmentList.RemoveItem(Item);
                PackagePage.AttachFile(editPage.SavedFilePath);
            }
        }

        /// <summary>
        /// Silently ignores non-image items, rotates the image file on disk by 90 degrees and then
        /// calls Update so the entry shows the changed file.
        /// </summary>
        private void Rotate(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (e.OriginalSource as Button).DataContext as AttachmentListItem;
            if (!IsImageFile(item.FilePath)) {
                return;
            }
            try {
                RotateImageFile(item.FilePath, 90);
                item.Update();
            }
            catch (Exception EX) {
                MessageWindow.ShowMessageWindow("Could not rotate: " + EX.Message);
            }
        }

        /// <summary>
        /// Puts both the decoded image and a one-entry file drop list on the clipboard, so a paste
        /// target can take either pixels or the file itself.
        /// </summary>
        private void CopyImage(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (e.OriginalSource as Button)?.DataContext as AttachmentListItem;
            if (item == null || String.IsNullOrEmpty(item.FilePath) || !File.Exists(item.FilePath)) {
                MessageWindow.ShowMessageWindow("Photo file not found.");
                return;
            }
            try {
                var Data = new DataObject();
                var bitmap = new BitmapImage();

         
                // FileShare.Read lets other readers keep the file open while it is decoded here.
                using (var fs = new FileStream(item.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    bitmap.BeginInit();
                    // OnLoad decodes the whole image during EndInit, so the bitmap stays usable
                    // after the using block closes the stream; Freeze makes it immutable.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = fs;
                    bitmap.EndInit();
                    bitmap.Freeze();
                }

         
                Data.SetImage(bitmap);

         
                var filePaths = new System.Collections.Specialized.StringCollection { item.FilePath };
                Data.SetFileDropList(filePaths);

                // The true argument asks for the data to remain on the clipboard after the
                // application exits.
                Clipboard.SetDataObject(Data, true);
            }
            catch (Exception EX) {
                MessageWindow.ShowMessageWindow("Could not copy photo: " + EX.Message);
            }
        }

        /// <summary>
        /// Copies the item's path as plain text; the path is not checked for existence, unlike
        /// CopyImage.
        /// </summary>
        private void CopyPath(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (e.OriginalSource as Button)?.DataContext as AttachmentListItem;
            if (item == null || String.IsNullOrEmpty(item.FilePath)) {
                MessageWindow.ShowMessageWindow("No file path available.");
                return;
            }
            try {
                Clipboard.SetText(item.FilePath);
            }
            catch (Exception EX) {
                MessageWindow.ShowMessageWindow("Could not copy path: " + EX.Message);
            }
        }

        /// <summary>
        /// Case-insensitive check against six extensions, so "Photo.JPG" counts as an image; null
        /// or empty paths return false.
        /// </summary>
        private static bool IsImageFile(string filePath)
        {
            if (String.IsNullOrEmpty(filePath)) {
                return false;
            }
            var Ext = Path.GetExtension(filePath).ToLower();
            return Ext == ".jpg" || Ext == ".jpeg" || Ext == ".png" || Ext == ".bmp" || Ext == ".gif" || Ext == ".webp";
        }

        /// <summary>
        /// Loads the image fully into memory and closes the read stream before the same path is
        /// reopened with FileMode.Create, which truncates and rewrites the file in place.
        /// </summary>
        private static void RotateImageFile(string filePath, int degrees)
        {
            var bitmap = new BitmapImage();
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = fs;
                bitmap.EndInit();
                bitmap.Freeze();
            }

            // A positive angle in WPF turns the image clockwise, so 90 gives a quarter turn to the
            // right and swaps width and height.
            var transform = new System.Windows.Media.RotateTransform(degrees);
            var transformed = new TransformedBitmap(bitmap, transform);

            var ext = Path.GetExtension(filePath).ToLower();
            BitmapEncoder encoder;
            // PNG, BMP and GIF keep their own encoders; the default branch, which covers .jpg,
            // .jpeg and also .webp, writes JPEG data at quality 95.
            switch (ext) {
                case ".png":
                    encoder = new PngBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                default:
                    encoder = new JpegBitmapEncoder { QualityLevel = 95 };
                    break;
            }

            encoder.Frames.Add(BitmapFrame.Create(transformed));
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write)) {
                encoder.Save(fs);
            }
        }

        /// <summary>
        /// Shows either the editor frame or the attachment list, never both.
        /// </summary>
        public void ShowEditor(bool bShow)
        {
            EditorFrame.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            AttachmentListView.Visibility = bShow ? Visibility.Collapsed : Visibility.Visible;
        }
        private void Delete(object sender, ExecutedRoutedEventArgs e)
        {
            btnDelete_Click(e.OriginalSource, null);
        }
        /// <summary>
        /// Moves the item one place toward the top, so index 2 becomes 1; the first item stays put,
        /// and the owning page re-sorts its playlist from this list order even when nothing moved.
        /// </summary>
        private void MoveUp(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (e.OriginalSource as Button).DataContext as AttachmentListItem;
            int currentIndex = AttachmentList.IndexOf(item);
            if (currentIndex > 0)
            {
                AttachmentList.Move(currentIndex, currentIndex - 1);
            }
            PackagePage.SortPlayList(this.AttachmentList);
        }

        /// <summary>
        /// Mirror of MoveUp: index 1 becomes 2, the last item stays put, and the playlist is
        /// re-sorted either way.
        /// </summary>
        private void MoveDown(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (e.OriginalSource as Button).DataContext as AttachmentListItem;
            int currentIndex = AttachmentList.IndexOf(item);
            if (currentIndex < AttachmentList.Count - 1)
            {
                AttachmentList.Move(currentIndex, currentIndex + 1);
            }
            PackagePage.SortPlayList(this.AttachmentList);
        }

        /// <summary>
        /// Expects the button's DataContext to be the MediaElement itself, not the attachment item.
        /// </summary>
        private void Pause(object sender, ExecutedRoutedEventArgs e)
        {
            ((e.OriginalSource as Button).DataContext as MediaElement).Pause();
        }

        private void Stop(object sender, ExecutedRoutedEventArgs e)
        {
            ((e.OriginalSource as Button).DataContext as MediaElement).Stop();
        }

        private void Play(object sender, ExecutedRoutedEventArgs e)
        {
            btnPlay_Click(e.OriginalSource, null);
        }

        #endregion Commands

        #region Control events

        /// <summary>
        /// The button's DataContext must be the MediaElement; when it is not, the click beeps and
        /// hides the button.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var MediaElement = btn.DataContext as MediaElement;
            if (MediaElement == null) {
                App.Beep();
                btn.Visibility = Visibility.Collapsed;
                return;
            }
            // Any source not ending in ".mp3" is treated as video and widened to 400 for playback;
            // m_MediaEnded later restores the width to 150.
            if (!(MediaElement.Source.ToString().ToLower().EndsWith(".mp3")))
            {
                MediaElement.Width = 400;

            }

            MediaElement.MediaEnded += m_MediaEnded;
            MediaElement.Pause();
            // Playback restarts one second into the media each time the button is clicked.
            MediaElement.Position = new TimeSpan(0, 0, 1);
            MediaElement.Play();
        }

        /// <summary>
        /// When playback ends, the element returns to its narrow 150 width, rewinds to zero and
        /// runs the same play-then-pause step used on load.
        /// </summary>
        private void m_MediaEnded(object sender, RoutedEventArgs e)
        {

            (sender as MediaElement).Width = 150;
            (sender as MediaElement).Position = new TimeSpan(0, 0, 0);
            var MediaElement = sender as MediaElement;
            MediaElement.Play();
            MediaElement.Pause();
        }

        /// <summary>
        /// The button's Tag holds the panel whose named children are looked up with FindName; the
        /// panel switches to the "saved" state with only Rename showing.
        /// </summary>
        private void btnSaveClip_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            var item = btn.DataContext as AttachmentListItem;
            String strPath = App.GetSavedClipsPath();

            var panel = btn.Tag as Panel;
            var txtSaveClipStatus = panel.FindName("txtSaveClipStatus") as TextBlock;
            var panelSaveClipStatus = panel.FindName("SaveClipStatusPanel") as Panel;
            var txtSaveClipName = panel.FindName("txtSaveClipName") as TextBox;
            var txtFileExtension = panel.FindName("txtSaveClipExtension") as TextBlock;
            var btnRename = panel.FindName("btnRename") as Button;
            var btnSave = panel.FindName("btnSave") as Button;
            btnSave.Visibility = Visibility.Collapsed;
            btnRename.Visibility = Visibility.Visible;
            btn.Visibility = Visibility.Collapsed;
            txtSaveClipName.Visibility = Visibility.Collapsed;
            txtFileExtension.Visibility = Visibility.Collapsed;
           
            // Builds the target as clips folder + DefaultClipName + FileExtension, e.g. folder
            // "<clips>", name "clip1" and ".mp4" give "<clips>\clip1.mp4"; File.Copy overwrites
            // any file already there.
            item.SaveClipPath = $@"{strPath}\{item.DefaultClipName}{item.FileExtension}";
            File.Copy($@"{item.FilePath}", $@"{item.SaveClipPath}", true);
            txtSaveClipName.Text = item.DefaultClipName;
            txtFileExtension.Text = item.FileExtension;

            txtSaveClipStatus.Text = $"Clip saved as :{item.SaveClipPath}";
            panelSaveClipStatus.Visibility = Visibility.Visible;

        }
        private void RenameClip(object sender, ExecutedRoutedEventArgs e)
        {
            btnRename_Click(e.OriginalSource, null);
        }

        /// <summary>
        /// One handler serves three buttons and picks its action from the button's Content text, so
        /// the XAML labels must stay "Save", "Rename" and "Manage".
        /// </summary>
        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            var item = btn.DataContext as AttachmentListItem;
            String strPath = App.GetSavedClipsPath();

            var panel = btn.Tag as Panel;
            var txtSaveClipStatus = panel.FindName("txtSaveClipStatus") as TextBlock;
            var panelSaveClipStatus = panel.FindName("SaveClipStatusPanel") as Panel;
            var txtSaveClipName = panel.FindName("txtSaveClipName") as TextBox;
            var txtFileExtension = panel.FindName("txtSaveClipExtension") as TextBlock;
            var btnRename = panel.FindName("btnRename") as Button;
            var btnSave = panel.FindName("btnSave") as Button;

            switch (btn.Content.ToString())
            {

                case "Save":
                    try
                    {
                        // The new path is rebuilt from the text box with the item's original
                        // extension, so the user can change only the base name.
                        string strNewPath = $@"{strPath}\{txtSaveClipName.Text}{item.FileExtension}";
                        // An unchanged name skips the move but still closes the rename editor
                        // below.
                        if (item.SaveClipPath != strNewPath)
                        {

                            // An existing target leaves the editor open and SaveClipPath
                            // unchanged.
                            if (File.Exists(strNewPath))
                            {
                                MessageWindow.ShowMessageWindow(txtSaveClipName.Text + " exists.", "can not rename. file already exists");
                                return;
                            }

                            File.Move($@"{item.SaveClipPath}", $@"{ strNewPath}");

                            // SaveClipPath is updated only after File.Move succeeds, so a failed
                            // move keeps the old path.
                            item.SaveClipPath = strNewPath;
                        }

                        txtSaveClipName.Visibility = Visibility.Collapsed;
                        txtFileExtension.Visibility = Visibility.Collapsed;
                        txtSaveClipName.Visibility = Visibility.Collapsed;
                        txtFileExtension.Visibility = Visibility.Collapsed;
                        txtSaveClipStatus.Text = $"clip saved as :{item.SaveClipPath}";
                        btnSave.Visibility = Visibility.Collapsed;
                        btnRename.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex) {

                        MessageWindow.ShowMessageWindow(ex.Message);
                    }

                    break;


                // Opens the name editor with the current text selected and swaps Rename for Save.
                case "Rename":
                    txtSaveClipName.Visibility = Visibility.Visible;
                    txtSaveClipName.SelectAll();
                    txtSaveClipName.Focus();
                    txtFileExtension.Visibility = Visibility.Visible;
                    txtSaveClipStatus.Text = $"clip will be saved as :{strPath}\\";
                    btnSave.Visibility = Visibility.Visible;
                    btnRename.Visibility = Visibility.Collapsed;
                    break;

                case "Manage":
                OpenSavedClipsDirectory();
                    break;
                default:
                    MessageWindow.ShowMessageWindow("Unrecognized button");
                    break;
                    
            }

            
        }
        /// <summary>
        /// Starts a process on the saved-clips folder path to show that folder.
        /// </summary>
        private void OpenSavedClipsDirectory()
        {
            Process foldProcess = new Process();
            foldProcess.StartInfo = new ProcessStartInfo( App.GetSavedClipsPath() );
            foldProcess.Start();
        }

        private void AttachmentOptions_TileSelected(string strButtonTag)
        {
            MessageBox.Show(strButtonTag);
        }


        /// <summary>
        /// Opens the folder containing the item's file; with no item or no path it only beeps.
        /// </summary>
        private void Folder(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (e.OriginalSource as Button).DataContext as AttachmentListItem;
            if (item == null || item.FilePath == null)
            {
                App.Beep();
                return;
            }

            System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(item.FilePath));
        }


        #endregion Control events
        /// <summary>
        /// Refreshes every item, then reassigns the same list as DataContext.
        /// </summary>
        internal void Update()
        {
            foreach (var item in AttachmentList)
            {
                item.Update();
            }

            AttachmentListView.DataContext = AttachmentList;
        }

        #region Drag and Drop

        /// <summary>
        /// Only file drops get the Copy effect; any other data is shown as not droppable, and the
        /// event is marked handled either way.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                isDraggingOver = true;
             
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            
            e.Handled = true;
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            isDraggingOver = false;
          
            e.Handled = true;
        }

        /// <summary>
        /// Each dropped path that File.Exists accepts is attached through the owning page; folders
        /// and missing paths fail that check and are skipped.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            isDraggingOver = false;

          

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (filePaths != null && filePaths.Length > 0)
                {
                    foreach (var filePath in filePaths)
                    {
                        if (System.IO.File.Exists(filePath))
                        {
                            PackagePage.AttachFile(filePath);
                        }
                    }
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Repeats the DragEnter decision on every DragOver, because WPF asks for the effect again
        /// as the pointer moves.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
              
            }
            else
            {
                e.Effects = DragDropEffects.None;
               
            }
            
            e.Handled = true;
        }

        #endregion
    }
  
    /// <summary>
    /// Chooses the XAML template for each attachment entry; anything that is not an
    /// AttachmentListItem gets null, which leaves the default template in place.
    /// </summary>
    class PackageItemTemplateSelector : DataTemplateSelector
    {
        #region Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {


                if (item != null && item is AttachmentListItem)
                {
                    var attachmentitem = item as AttachmentListItem;
                    FrameworkElement element = container as FrameworkElement;
                    // Local files are matched by type first, then by extension; items with a URL
                    // never reach the extension check.
                    if (String.IsNullOrEmpty(attachmentitem.URL))
                    {

                        if (attachmentitem.FileType == "audio")
                        {
                            return element.FindResource("VoiceItemTemplate") as DataTemplate;
                        }

                        // A null FilePath becomes "", whose extension is empty and falls through
                        // to the generic template.
                        var strExtension = Path.GetExtension(attachmentitem.FilePath??"");
                        return GetDataTemplateFromExtension(element, strExtension);
                    }
                    
                    // Any URL containing "youtube" gets the YouTube template; every other URL is
                    // treated as a web page.
                    if (attachmentitem.URL.Contains("youtube"))
                    {
                        return element.FindResource("YouTubeItemTemplate") as DataTemplate;

                    }
                    
                    return element.FindResource("WebPageItemTemplate") as DataTemplate;
                }
               
                return null;
            }
            catch (Exception EX) {
                MessageWindow.ShowMessageWindow(EX.Message);
                return null;
            }
        }

        /// <summary>
        /// Lower-cases the extension first, so ".MP4" maps to the video template; unlisted
        /// extensions get the generic template.
        /// </summary>
        private DataTemplate GetDataTemplateFromExtension(FrameworkElement  element, string strExtension)
        {

            switch (( strExtension ?? "").ToLower())
            {
                case ".jpeg":
                case ".webp":
                case ".jpg":
                case ".gif":
                case ".bmp":
                case ".png":
                    return element.FindResource("PhotoItemTemplate") as DataTemplate;
                case ".webm":
                case ".mp4":
                case ".wmv":
                case ".avi":
                case ".mov":
                case ".mts":
                case ".mkv":
				case ".flv":
				    return element.FindResource("VideoItemTemplate") as DataTemplate;
                case ".mp3":
                case ".wav":
                    return element.FindResource("VoiceItemTemplate") as DataTemplate;
                case ".eml":
                    return element.FindResource("EmailItemTemplate") as DataTemplate;
                default:
                    return (element.FindResource("GenericItemTemplate") as DataTemplate);
            }
        }
        #endregion
    }
    /// <summary>
    /// Adds the converter parameter to the bound value, e.g. a value of 200 with parameter "-40"
    /// gives 160; it returns null unless the target type is double.
    /// </summary>
    public class HeightConverter : IValueConverter
    {
        #region IValueConverter members

        public object Convert(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            if (targetType != typeof(double))
                return null;

            // Both numbers are parsed with the thread's current culture, not the culture argument,
            // and a null value or parameter throws here.
            double height = double.Parse(value.ToString());
            double op = double.Parse(parameter.ToString());
            return height + op;
        }

        /// <summary>
        /// One-way converter; converting back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }

    /// <summary>
    /// Produces an image for a file path: a sidecar "&lt;path&gt;_thumbnail.jpg" is preferred when
    /// it exists, otherwise the shell's extra-large thumbnail is used.
    /// </summary>
    public class FileSystemThumbnailConverter : IValueConverter
    {
        #region IValueConverter members

        public object Convert(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            // Returns null for any target other than ImageSource and for a null value.
            if (targetType != typeof(ImageSource))
                return null;

            if (value == null)
                return null;

            try
            {
            
                string path = value.ToString();

                // For "video.mp4" the sidecar is "video.mp4_thumbnail.jpg"; it is copied to
                // "video.mp4_thumbnail2.jpg", and that copy is the file that gets decoded.
                var strlinkthumbnail = path + "_thumbnail.jpg";
                if (System.IO.File.Exists(strlinkthumbnail))
                {
                    var strlinkthumbnail2 = path + "_thumbnail2.jpg";
                    System.IO.File.Copy(strlinkthumbnail, strlinkthumbnail2, true);
                    var bitmap = new BitmapImage();
                    using (var fs = new System.IO.FileStream(strlinkthumbnail2, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        bitmap.BeginInit();
                        // OnLoad reads the whole copy into memory, so the file is closed when the
                        // using block ends; Freeze makes the bitmap immutable.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = fs;
                        bitmap.EndInit();
                        bitmap.Freeze();
                    }
                    return bitmap;
                }

                //generate thumbnail
               return  ShellFile.FromFilePath(path).Thumbnail.ExtraLargeBitmapSource;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the action on a new thread while pushing a nested dispatcher frame, so the calling
        /// thread keeps processing messages until the worker sets Continue to false and the call
        /// returns.
        /// </summary>
        private void DoAsync(Action action)
        {
            var frame = new System.Windows.Threading.DispatcherFrame();
            new Thread(() =>
            {
                action.Invoke();
                frame.Continue = false;
            })
              .Start();
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// One-way converter; converting back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
