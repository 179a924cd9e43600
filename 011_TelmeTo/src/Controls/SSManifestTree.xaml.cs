/*
 * Shows sync packages as a tree of SSPackageTreeDataItem rows kept in PackageTreeItems, which
 * SetManifest makes the data context of PackageTree. Callers add, remove and clear packages, then
 * push state through PackageSyncUpdate, AddFile and UpdateFile, and each of these finds the row by
 * reference to the same SSPackage object. Button and combo box handlers in the row template turn
 * clicks into events: log entries, retry, play paths, and delete or ignore requests through
 * ActionRequested. ExecuteAction takes a row out of the list before it raises ActionRequested, so
 * subscribers see the package already gone from the tree.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Meziantou.Framework.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;

namespace TelmeTo.Controls
{
    /// <summary>
    /// Interaction logic for SSManifestTree.xaml
    /// </summary>
    public partial class SSManifestTree : UserControl
    {
        /// <summary>
        /// FileLogButtonClicked and PackageLogButtonClicked share this delegate, and each passes
        /// the log lines as a list of strings.
        /// </summary>
        public delegate void LogButtonClickedEventHandler( List<string> LogEntries );
        public event LogButtonClickedEventHandler FileLogButtonClicked;
        public event LogButtonClickedEventHandler PackageLogButtonClicked;
        /// <summary>
        /// btnRetry_Click invokes RetryButtonClicked without a null check, so a handler must be
        /// subscribed before the retry button is used.
        /// </summary>
        public delegate void ButtonClickedEventHandler();
        public event ButtonClickedEventHandler RetryButtonClicked;
        /// <summary>
        /// The handler receives a full file path, or an empty string when the package folder exists
        /// but holds no file to play. It is also invoked without a null check, so a handler must be
        /// subscribed.
        /// </summary>
        public delegate void PlayButtonClickedEventHandler( string strFilePath );
        public event PlayButtonClickedEventHandler PlayButtonClicked;

        /// <summary>
        /// This public list is searched linearly by package reference or package ID in the methods
        /// below.
        /// </summary>
        public ObservableCollection<SSPackageTreeDataItem> PackageTreeItems = new ObservableCollection<SSPackageTreeDataItem>();


        public SSManifestTree()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For uploads the root directory comes from UploadSourceRoot, and for downloads from
        /// DownloadDestinationRoot. Only the data context assignment changes the view.
        /// </summary>
        public void SetManifest( SSManifest Manifest )
        {
            DirectoryInfo di;
            if ( Manifest.SyncDirection == SyncDirection.Upload )
            {
                di = new DirectoryInfo( Manifest.UploadSourceRoot );
            }
            else
            {
                di = new DirectoryInfo( Manifest.DownloadDestinationRoot );
            }
            string manifestRootName = di.Name;

            PackageTree.DataContext = PackageTreeItems;
        }

        public void Clear()
        {
            PackageTreeItems.Clear();
        }

        public void AddTemporaryPackage( string strSubject, string strWhatelse )
        {
        }

        public void AddPackage( SSPackage package )
        {
            SSPackageTreeDataItem treeDataItem = new SSPackageTreeDataItem( package );
            PackageTreeItems.Add( treeDataItem );
        }

        /// <summary>
        /// Rows match by reference to the same SSPackage. The break ends the loop right after
        /// Remove, because an ObservableCollection enumerator throws on the next step once the
        /// collection has changed.
        /// </summary>
        public void RemovePackage( SSPackage package )
        {
            foreach ( SSPackageTreeDataItem treeDataItem in PackageTreeItems )
            {
                if ( treeDataItem.Package == package )
                {
                    PackageTreeItems.Remove( treeDataItem );
                    break;
                }
            }
        }

        /// <summary>
        /// Passes a file row's log entries on to FileLogButtonClicked subscribers, if there are
        /// any.
        /// </summary>
        void ItemTemplateControl_LogButtonClicked( List<string> LogEntries )
        {
            if ( FileLogButtonClicked != null )
            {
                FileLogButtonClicked( LogEntries );
            }
        }

        /// <summary>
        /// Hands the package's local folder to Process.Start. That folder is the download
        /// destination for downloads and the upload source otherwise. If the folder does not exist,
        /// it beeps instead.
        /// </summary>
        private void btnFolder_Click( object sender, RoutedEventArgs e )
        {
            SSPackageTreeDataItem treeDataItem = ( sender as Button ).DataContext as SSPackageTreeDataItem;

            string localPath;
            if ( treeDataItem.Package.Download )
            {
                localPath = treeDataItem.Package.DownloadDestinationPath;
            }
            else
            {
                localPath = treeDataItem.Package.UploadSourcePath;
            }

            if ( System.IO.Directory.Exists( localPath ) )
            {
                Process.Start( localPath );
            }
            else
            {
                SSUtils.Beep();
            }
        }

        /// <summary>
        /// A cancel is handled as a "delete" action on the row's package ID, so it removes the row
        /// and raises ActionRequested in the same way as the delete option in the error menu.
        /// </summary>
        private void btnCancel_Click( object sender, RoutedEventArgs e )
        {
            SSPackageTreeDataItem treeDataItem = ( sender as Button ).DataContext as SSPackageTreeDataItem;
            if ( treeDataItem != null)
            {
                ExecuteAction( "delete", treeDataItem.ID );
            }
        }

        /// <summary>
        /// Picks the same local root folder as btnFolder_Click, then walks the package's files in
        /// list order. The first file that exists on disk is sent to PlayButtonClicked.
        /// </summary>
        private void btnPlay_Click( object sender, RoutedEventArgs e )
        {
            SSPackageTreeDataItem treeDataItem = ( sender as Button ).DataContext as SSPackageTreeDataItem;
            List<SSFile> files = treeDataItem.Package.Files;

            string rootFilePath;
            if ( treeDataItem.Package.Download )
            {
                rootFilePath = treeDataItem.Package.DownloadDestinationPath;
            }
            else
            {
                rootFilePath = treeDataItem.Package.UploadSourcePath;
            }

            if ( System.IO.Directory.Exists( rootFilePath ) )
            {
                foreach ( SSFile file in files )
                {
                    // The extension comparison is case-sensitive, so only a lowercase ".xml" is
                    // skipped.
                    if ( System.IO.Path.GetExtension( file.Name ) == ".xml" )
                    {
                        continue; //skip xml
                    }

                    // YouTube extractor entries carry their own LocalFilePath relative to the
                    // root, while other files are looked up by Name.
                    SSYoutubeExtractor youtubeFile = file as SSYoutubeExtractor;
                    string playFilePath;
                    if ( youtubeFile == null )
                    {
                        playFilePath = System.IO.Path.Combine( rootFilePath, file.Name );
                    }
                    else
                    {
                        playFilePath = System.IO.Path.Combine( rootFilePath, youtubeFile.LocalFilePath );
                    }

                    if ( System.IO.File.Exists( playFilePath ) )
                    {
                        PlayButtonClicked( playFilePath );
                        return;
                    }
                }
                // When no candidate file exists, subscribers still get an empty path, and then a
                // beep follows.
                PlayButtonClicked( string.Empty );
                SSUtils.Beep();
            }
            else
            {
                SSUtils.Beep();
            }
        }

        /// <summary>
        /// Sets every row's error button to Collapsed before raising the event. Whether a row's
        /// button actually hides is decided by that row's ErrorButtonVisibility setter.
        /// </summary>
        private void btnRetry_Click( object sender, RoutedEventArgs e )
        {
            foreach ( SSPackageTreeDataItem treeDataItem in PackageTreeItems )
            {
                treeDataItem.ErrorButtonVisibility = Visibility.Collapsed;
            }
            RetryButtonClicked();
        }

        /// <summary>
        /// The action string reaches subscribers in the same case it was passed to ExecuteAction,
        /// not lower-cased.
        /// </summary>
        public delegate void ActionRequestedEventHandler( string strAction, string strPackageID );
        public event ActionRequestedEventHandler ActionRequested;

        /// <summary>
        /// Each error-option item keeps its confirmation prompt in Tag and the package ID in Uid.
        /// An item with null Content is ignored. The keyword ends at the first space, so the prompt
        /// must contain one. For example, a Tag of "Delete this package?" gives the keyword
        /// "Delete".
        /// </summary>
        private void ErrorOptionsComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            ComboBoxItem comboBoxItem = e.AddedItems[0] as ComboBoxItem;
            if ( comboBoxItem.Content == null )
            {
                return;
            }

            string strPrompt = comboBoxItem.Tag.ToString();
            string uid = comboBoxItem.Uid;
            string keyword = strPrompt.Substring( 0, strPrompt.IndexOf( ' ' ) );
            if ( MessageBox.Show( strPrompt, "confirm", MessageBoxButton.YesNo ) == MessageBoxResult.Yes )
            {
                ExecuteAction( keyword, uid );
            }
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower. "continue" and any unknown keyword do
        /// nothing. "ignore" and "delete" remove the first row whose package ID matches and then
        /// raise ActionRequested. If there is no subscriber, it throws after the row is already
        /// removed.
        /// </summary>
        private void ExecuteAction( string strAction, string strPackageID )
        {
            string strAction2 = strAction.ToLower();
            switch ( strAction2 )
            {
                case ( "continue" ):
                    break;
                case ( "ignore" ):
                case ( "delete" ):
                    //remove the package from the UI list
                    foreach ( SSPackageTreeDataItem packageInTree in PackageTreeItems )
                    {
                        if ( packageInTree.Package.ID == strPackageID )
                        {
                            PackageTreeItems.Remove( packageInTree );
                            break;
                        }
                    }
                    if ( ActionRequested != null )
                    {
                        ActionRequested( strAction, strPackageID );
                    }
                    else
                    {
                        throw new Exception( "ActionRequested unhandled" );
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The package log file is read only when a subscriber exists.
        /// </summary>
        private void btnPackageLog_Click( object sender, RoutedEventArgs e )
        {
            if ( PackageLogButtonClicked != null )
            {
                SSPackageTreeDataItem treeDataItem = ( sender as Button ).DataContext as SSPackageTreeDataItem;

                List<string> LogEntries = treeDataItem.Package.LogFile.GetLogEntries();
                PackageLogButtonClicked( LogEntries );
            }
        }

        /// <summary>
        /// For the row holding this package, applies the first state that fits, in this priority
        /// order: share warning, success, synchronizing (queued or active), share options not
        /// posted, error, and server not notified. Every branch but the last returns. Exceptions
        /// from any row, and from the loop itself, are swallowed, so a failed update leaves the row
        /// as it was.
        /// </summary>
        public void PackageSyncUpdate( SSPackage package )
        {
            try
            {
                foreach ( SSPackageTreeDataItem treeDataItem in PackageTreeItems )
                {
                    try
                    {
                        if ( treeDataItem.Package == package )
                        {
                            // The warning is copied before the checks, so an empty
                            // SharePostWarning clears earlier warning text unless the error branch
                            // sets it again below.
                            treeDataItem.Warning = package.SharePostWarning;
                            if ( !string.IsNullOrEmpty( treeDataItem.Warning ) )
                            {
                                treeDataItem.BorderBrushBaseColor = Colors.Yellow;
                                // Progress is stored as a fraction and shown multiplied by 100.
                                // Setting 0.975f here gives 97.5, the same scale as the
                                // PercentComplete that UpdateFile assigns to this property.
                                treeDataItem.Progress = 0.975f;
                                treeDataItem.Status = "sharing issues... will continue to try (when logged on)";
                                return;
                            }
                            else if ( package.SyncSuccessful )
                            {
                                treeDataItem.BorderBrushBaseColor = Colors.LightGreen;
                                treeDataItem.Progress = 0.975f;
                                treeDataItem.Status = "sync successful";
                                return;
                            }
                            else if ( package.Synchronizing )
                            {
                                // Queued packages show a blue "pending..." state. Active ones hide
                                // the error button and show the transfer direction.
                                if ( package.Queued )
                                {
                                    treeDataItem.BorderBrushBaseColor = Colors.Blue;
                                    treeDataItem.Status = "pending...";
                                }
                                else
                                {
                                    treeDataItem.ErrorButtonVisibility = Visibility.Collapsed;
                                    treeDataItem.BorderBrushBaseColor = Colors.Lime;
                                    if ( package.Upload )
                                    {
                                        treeDataItem.Status = "synchronizing up...";
                                    }
                                    else
                                    {
                                        treeDataItem.Status = "synchronizing down...";
                                    }
                                }
                                return;
                            }
                            else if ( !package.AllShareOptionsPosted )
                            {
                                treeDataItem.BorderBrushBaseColor = Colors.Yellow;
                                treeDataItem.ErrorButtonVisibility = Visibility.Visible;
                                // The status text changes only once the server has been notified.
                                // Otherwise the previous text stays, while the color and progress
                                // still update.
                                if ( package.ServerNotified )
                                {
                                    treeDataItem.Status = "share options not fully posted";
                                }
                                treeDataItem.Progress = 0.975f;
                                return;
                            }
                            else if ( package.ErrorState )
                            {
                                treeDataItem.BorderBrushBaseColor = Colors.Red;
                                treeDataItem.ErrorButtonVisibility = Visibility.Visible;
                                // For example, an ErrorMessage of "timeout" gives Status "error:
                                // timeout", and an empty message gives just "error".
                                treeDataItem.Status = string.IsNullOrEmpty( package.ErrorMessage ) ? "error" : "error: " + package.ErrorMessage;
                                treeDataItem.Warning = package.ErrorMessage;
                                return;
                            }
                            else if ( !package.ServerNotified )
                            {
                                // This branch does not return, so the loop goes on over the
                                // remaining rows.
                                treeDataItem.BorderBrushBaseColor = Colors.Orange;
                                treeDataItem.ErrorButtonVisibility = Visibility.Visible;
                                treeDataItem.Status = "updating ...";
                            }
                        }
                    }
                    catch 
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a file row under the row whose Package is the same object as file.Package. It
        /// returns false when no such row exists.
        /// </summary>
        public bool AddFile( SSFile file )
        {
            foreach ( SSPackageTreeDataItem packageInTree in PackageTreeItems )
            {
                if ( packageInTree.Package == file.Package )
                {
                    packageInTree.AddFile( file );
                    return true;
                }
            }
            return false; //never found package in UI
        }

        /// <summary>
        /// Files match by reference within the package's row. A hit refreshes that file row and
        /// copies the package's PercentComplete into the row's Progress. It returns false if either
        /// the package row or the file row is missing.
        /// </summary>
        public bool UpdateFile( SSFile file )
        {
            foreach ( SSPackageTreeDataItem packageInTree in PackageTreeItems )
            {
                if ( packageInTree.Package == file.Package )
                {
                    foreach ( SSFileListDataItem fileInTree in packageInTree.FileListItems )
                    {
                        if ( file == fileInTree.ssfile )
                        {
                            fileInTree.Update();
                            packageInTree.Progress = file.Package.PercentComplete;
                            return true;
                        }
                    }
                }
            }
            return false; //never found file in UI
        }

        /// <summary>
        /// Walks up the visual tree from the clicked button to the nearest TreeViewItem, so the
        /// button must sit inside one. The walk has no stop at the root. The label is set from the
        /// state before the toggle: "+" when collapsing and "-" when expanding.
        /// </summary>
        private void Button_Click( object sender, RoutedEventArgs e )
        {
            Button button = sender as Button;
            //Find the data template container.
            DependencyObject parent = button;
            do
            {
                parent = VisualTreeHelper.GetParent( parent );
            }while ( ( parent as TreeViewItem ) == null );
            TreeViewItem dataTemplateContainer = (parent as TreeViewItem);

            if ( dataTemplateContainer.IsExpanded )
            {
                button.Content = "+";
            }
            else
            {
                button.Content = "-";
            }
            dataTemplateContainer.IsExpanded = !dataTemplateContainer.IsExpanded;
        }

        /// <summary>
        /// Shows the clicked text in a message box. Each "facebook-group" is replaced with a blank
        /// line and "id:", so each group ID starts its own paragraph.
        /// </summary>
        private void TextBlock_MouseDown( object sender, MouseButtonEventArgs e )
        {
            string message = (sender as TextBlock).Text;
            message = message.Replace( "facebook-group", "\r\n\r\nid:" );
            MessageBox.Show( message, "warnings for package transfer" );
        }
    }
}
