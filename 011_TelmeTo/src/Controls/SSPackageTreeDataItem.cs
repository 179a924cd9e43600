/*
 * Wraps one SSPackage as a bindable tree row. Most properties read straight through to the
 * package, while Warning, error-button visibility, border color and progress are kept locally and
 * announced through PropertyChanged. FileListItems holds one SSFileListDataItem per file name,
 * filled through AddFile. Status and FileCount raise no notification of their own, and the
 * BorderBrushBaseColor setter also raises "Status" and "Subject".
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;
using System.Windows;

namespace TelmeTo.Controls
{
    public class SSPackageTreeDataItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string ID
        {
            get { return Package.ID; }
        }

        public string Thumbnail
        {
            get { return Package.Thumbnail; }
        }

        public string Subject
        {
            get { return Package.Subject; }
        }

        public string Tag
        {
            get { return Package.Tag; }
        }

        public string OwnerName
        {
            get { return Package.OwnerName; }
        }

        private string _Warning;
        public string Warning
        {
            get
            {
                return _Warning;
            }
            set
            {
                _Warning = value;
                OnPropertyChanged( new PropertyChangedEventArgs( "Warning" ) );
            }
        }

        /// <summary>
        /// The getter maps false to Hidden, not Collapsed, and the setter treats any value other
        /// than Visible as false. Once the flag is true, later assignments only raise
        /// PropertyChanged and leave it true.
        /// </summary>
        private bool m_bErrorButtonVisible = false;
        public Visibility ErrorButtonVisibility
        {
            get { return m_bErrorButtonVisible ? Visibility.Visible : Visibility.Hidden; }
            set
            {
                if ( m_bErrorButtonVisible == true )
                {
                    OnPropertyChanged( new PropertyChangedEventArgs( "ErrorButtonVisibility" ) );
                    return;
                }
                m_bErrorButtonVisible = value == Visibility.Visible ? true : false;
                OnPropertyChanged( new PropertyChangedEventArgs( "ErrorButtonVisibility" ) );
            }
        }

        private System.Windows.Media.Color borderbrushbasecolor;
        /// <summary>
        /// Besides its own name, the setter raises names of properties derived from the color, such
        /// as SolidBorderBackground, because those have no setters to announce changes.
        /// </summary>
        public System.Windows.Media.Color BorderBrushBaseColor
        {
            get
            {
                return this.borderbrushbasecolor;
            }
            set
            {
                this.borderbrushbasecolor = value;

                OnPropertyChanged( new PropertyChangedEventArgs( "BorderBrushBaseColor" ) );
                OnPropertyChanged(new PropertyChangedEventArgs("SolidBorderBackground"));
                OnPropertyChanged(new PropertyChangedEventArgs("GradientBorderBackground"));
                OnPropertyChanged(new PropertyChangedEventArgs("Status"));
                OnPropertyChanged(new PropertyChangedEventArgs("Subject"));
            }
        }

        /// <summary>
        /// Each read builds a new brush from the current color.
        /// </summary>
        public SolidColorBrush SolidBorderBackground
        {
            get
            {
                return new SolidColorBrush( BorderBrushBaseColor );
            }
        }

        public ObservableCollection<SSFileListDataItem> FileListItems { get; set; }

        /// <summary>
        /// This is a plain auto-property. Bindings see a new value only when some other setter
        /// raises "Status", as BorderBrushBaseColor does.
        /// </summary>
        public string Status
        {
            get;
            set;         
        }

        /// <summary>
        /// The setter discards assigned values. The count always comes from Package.Files.
        /// </summary>
        public int FileCount
        {
            get { return Package.Files.Count; }
            set { }
        }

        /// <summary>
        /// For uploads this is UploadDestinationPath, and for downloads it is DownloadSourcePath.
        /// </summary>
        public string ServerPath
        {
            get
            {
                if ( Package.Upload )
                {
                    return Package.UploadDestinationPath;
                }
                else
                {
                    return Package.DownloadSourcePath;
                }
            }
        }

        /// <summary>
        /// For uploads this is UploadSourcePath, and for downloads it is DownloadDestinationPath.
        /// </summary>
        public string ClientPath
        {
            get
            {
                if ( Package.Upload )
                {
                    return Package.UploadSourcePath;
                }
                else
                {
                    return Package.DownloadDestinationPath;
                }
            }
        }

        public string PackageLogPath
        {
            // This is a plain concatenation, so StatusLogsDirectoryPath needs its trailing
            // separator. For example, "C:\logs\" gives "C:\logs\package.log".
            get { return Package.StatusLogsDirectoryPath + "package.log"; }
        }

        public SSPackage Package
        {
            get;
            set;
        }

        public bool Upload
        {
            get
            {
                return Package.Upload;
            }
        }



        public int ProgressDirectionAngle
        {
            get;
            set;
        }

        /// <summary>
        /// The setter stores the value as given and raises "Progress" on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        float fProgress;
        public float Progress 
        {
            get
            {
                return fProgress * 100;
            }
            set
            {
                fProgress = value;
                OnPropertyChanged( new PropertyChangedEventArgs( "Progress" ) );
            }
        }

        public SSPackageTreeDataItem( SSPackage package )
        {
            Package = package;
            FileListItems = new ObservableCollection<SSFileListDataItem>();
        }

        public void AddFile( SSFile file )
        {
            //remove file if it is already added (should not happen)
            foreach ( SSFileListDataItem fileInTree in FileListItems )
            {
                // Matching is by file Name, not reference. The break leaves the loop before the
                // enumerator sees the changed collection, so at most one earlier entry is removed.
                if ( file.Name == fileInTree.ssfile.Name )
                {
                    FileListItems.Remove( fileInTree );
                    break;
                }
            }

            SSFileListDataItem fileItem = new SSFileListDataItem( file );
            FileListItems.Add( fileItem );

            // The collection already raises its own change events. This extra notification is for
            // bindings on the FileListItems property itself.
            OnPropertyChanged( new PropertyChangedEventArgs( "FileListItems" ) );
        }

        protected virtual void OnPropertyChanged( PropertyChangedEventArgs e )
        {
            if ( this.PropertyChanged != null )
            {
                this.PropertyChanged( this, e );
            }
        }
    }
}
