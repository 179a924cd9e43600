using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;


namespace Calrorio.Controls
{
    #region ImagePathConverter
    public class ImagePathConverter : System.Windows.Data.IValueConverter
    {
        private string imageDirectory = Directory.GetCurrentDirectory();

        public string ImageDirectory
        {
            get { return imageDirectory; }
            set { imageDirectory = value; }
        }
        public object Convert(object value, System.Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return new BitmapImage(new Uri(App.GetImagePath("Avatar.jpg")));
            }
            // A lobby item is unwrapped to its contact, so the contact checks below handle both.
            if (value is LobbyListItem item) value = item.Contact;

            if (value is Contact c && !string.IsNullOrEmpty(c.Avatar))
            {
                return c.AvatarImage;
            }
            // Reached only when the contact has no Avatar. The return is a file path string rather
            // than an image.
            if (value is Contact c3 && !string.IsNullOrEmpty(c3.ContactDirectory()))
            {
                string filePath = c3.ContactDirectory() + "\\Avatar.jpg";
                if (File.Exists(filePath))
                {
                    return filePath;
                }
                string backupPath = filePath + ".backup";
                if (File.Exists(backupPath))
                {
                    // Restores the avatar from its backup before returning the path. Copy cannot
                    // collide, because this branch runs only when Avatar.jpg is absent.
                    File.Copy(backupPath, filePath);
                    return filePath;
                }
            }
            if (value is TelmeTo.ServiceReference.TelmeToUser ssu && !string.IsNullOrEmpty(ssu.Avatar))
            {
                return ssu.Avatar;
            }
            // Bypassing the cache makes the default avatar load from disk rather than from a
            // cached copy.
            return new BitmapImage(new Uri(App.GetImagePath("Avatar.png")), new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache));
        }

        public object ConvertBack(object value, System.Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException("The method or operation is not implemented.");
        }
    }

    #endregion
    #region ExposureTimeConverter
    /// <summary>
    /// Shows exposure time with fraction if applicable
    /// </summary>
    public class ExposureTimeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Unboxing a null value throws NullReferenceException, which the catch turns into
                // a null result. Example: 0.004 gives 1/0.004 = 250, shown as "1/250".
                decimal v1 = (decimal)value;
                v1 = decimal.Round(1m / v1);
                return String.Format("1/{0}", v1.ToString());
            }
            catch (System.NullReferenceException)
            {
                return null;
            }
        }

        public object ConvertBack(object value, System.Type targetTypes,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            // Drops the leading "1/", the inverse of Convert: "1/250" gives 250, then 1/250 =
            // 0.004.
            string s = ((string)value).Substring(2);

            return 1m / decimal.Parse(s);
        }
    }

    #endregion
    #region Photo classes

    /// <summary>
    /// Class for containing the data of a single photo
    /// </summary>
    /// <remarks>Loads the metadata on constructor - high memory usage.</remarks>
    public class Photo : System.ComponentModel.INotifyPropertyChanged
    {
        private string _path;
        private Uri _source;
        private string _filename;
        private BitmapFrame _image;
        private ExifMetadata _metadata;
        private bool _selected;
        /// <summary>
        /// Raised when a property is changed
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Creates a new instance from the specified path
        /// </summary>
        /// <param name="path">Path to photo to load</param>
        /// <remarks>Loads the metadata</remarks>
        public Photo(string path)
        {
            _path = path;
            FileInfo info = new FileInfo(path);
            _filename = info.Name;
            // Outside the try, so a bad path still throws. Update always passes absolute paths,
            // which Uri needs.
            _source = new Uri(path);
            _selected = false;
            // Decode or metadata failures are swallowed. Image and Metadata stay null, or only
            // Metadata does if the frame loaded.
            try
            {
                _image = BitmapFrame.Create(_source);
                _metadata = new ExifMetadata(_source);
            }
            catch { }
        }
        /// <summary>
        /// Gets a string representing the photo.
        /// </summary>
        /// <returns>A string that represents the photo</returns>
        public override string ToString()
        {
            return _source.ToString();
        }
        /// <summary>
        /// Gets the path for the photo
        /// </summary>
        public string Source
        {
            get { return _path; }
        }
        /// <summary>
        /// Gets the filename for the photo
        /// </summary>
        public string FileName
        {
            get { return _filename; }
        }
        /// <summary>
        /// Gets the fill photograph
        /// </summary>
        public BitmapFrame Image
        {
            get { return _image; }
            set { _image = value; }
        }
        /// <summary>
        /// Gets the thumbnail from the photograph
        /// </summary>
        public BitmapSource Thumbnail
        {
            get
            {
                // Null when the photo failed to decode. Otherwise it uses the embedded thumbnail,
                // or the placeholder file's own embedded thumbnail.
                if (Image == null) return null;
                if (Image.Thumbnail != null)
                    return Image.Thumbnail;
                else
                    return BitmapFrame.Create(new Uri(App.GetImagePath("nothumbnail.jpg"))).Thumbnail;
            }
        }
        /// <summary>
        /// Gets the metadata for the photo
        /// </summary>
        /// <remarks>May be null</remarks>
        public ExifMetadata Metadata
        {
            get { return _metadata; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the current photo is selected or not
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                // Raised on every set, even when the value is unchanged.
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Selected"));
            }
        }
    }
    /// <summary>
    /// A collection of photos
    /// </summary>
    public class PhotoCollection : System.Collections.ObjectModel.ObservableCollection<Photo>
    {
        /// <summary>
        /// The selected photo
        /// </summary>
        public Photo SelectedPhoto = null;
        private DirectoryInfo _directory;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PhotoCollection() : base() { }
        /// <summary>
        /// Raised when the collection is updated (after photos loaded into the collection)
        /// </summary>
        public event UpdateCompleteEventHandler UpdateComplete;
        /// <summary>
        /// Creates a new collection from the specified path
        /// </summary>
        /// <param name="path">Directory to load photos from</param>
        public PhotoCollection(string path)
            : this(new DirectoryInfo(path))
        {
        }
        /// <summary>
        /// Gets the next photo from the collection
        /// </summary>
        public Photo NextPhoto
        {
            get
            {
                // Requires at least one photo: Items[0] on an empty collection throws. The first
                // call selects the first photo rather than advancing.
                if (SelectedPhoto == null)
                {
                    SelectedPhoto = base.Items[0];
                    return base.Items[0];
                }
                Photo current = SelectedPhoto;
                // If SelectedPhoto is no longer in the collection (for example after Update
                // cleared it), IndexOf gives -1, so index becomes 0 and the first photo is
                // returned.
                int index = base.Items.IndexOf(current);
                index++;
                if (index > base.Items.Count - 1)
                    index = 0;
                SelectedPhoto = base.Items[index];
                return base.Items[index];
            }
        }
        /// <summary>
        /// Gets the previous photo from the collection
        /// </summary>
        public Photo PreviousPhoto
        {
            get
            {
                if (SelectedPhoto == null)
                {
                    SelectedPhoto = base.Items[0];
                    return base.Items[0];
                }
                Photo current = SelectedPhoto;
                // If SelectedPhoto is no longer in the collection, IndexOf gives -1, so index
                // becomes -2 and the wrap below returns the last photo.
                int index = base.Items.IndexOf(current);
                index--;
                if (index < 0)
                    index = base.Items.Count - 1;
                SelectedPhoto = base.Items[index];
                return base.Items[index];
            }
        }
        /// <summary>
        /// Creates a new collection from the specified directory
        /// </summary>
        /// <param name="directory">Directory to load photos from</param>
        public PhotoCollection(DirectoryInfo directory)
        {
            _directory = directory;
            Update();
        }
        /// <summary>
        /// Gets or sets the path to the directory to load photos from.
        /// </summary>
        public string Path
        {
            get
            {
                if (_directory == null) return null;
                return _directory.FullName;
            }
            set
            {
                // Every set reloads the whole collection. A null value throws in DirectoryInfo.
                _directory = new DirectoryInfo(value);
                Update();
            }
        }
        /// <summary>
        /// Gets the name of the collection
        /// </summary>
        public string DirectoryName
        {
            // Throws while no directory is set, as after the default constructor.
            get { return _directory.Name; }
        }
        /// <summary>
        /// Gets or sets the directory to load photos from.
        /// </summary>
        public DirectoryInfo Directory
        {
            get { return _directory; }
            set { _directory = value; Update(); }
        }
        private void Update()
        {
            // Clear comes first so a reload replaces the photos instead of appending.
            // SelectedPhoto is not reset here.
            Clear();
            try
            {
                // Loads every photo synchronously, and each constructor decodes its file. Only
                // DirectoryNotFoundException is handled; other errors propagate after
                // UpdateComplete fires.
                foreach (FileInfo file in _directory.GetFiles("*.jpg"))
                {
                    this.Add(new Photo(file.FullName));
                }
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show("No Such LocalStoragePath");
            }
            finally
            {
                // Raised in finally, so it also fires when the directory is missing. Not raised
                // during the constructor's load, since no handler can be attached yet.
                if (UpdateComplete != null)
                    UpdateComplete();
            }
        }
        /// <summary>
        /// Gets the count of selected items in the collection
        /// </summary>
        public int SelectedCount
        {
            get
            {
                int count = 0;
                // Counts the Selected flags only, independently of SelectedPhoto.
                foreach (Photo photo in base.Items)
                {
                    if (photo.Selected) count++;
                }
                return count;
            }
        }
        /// <summary>
        /// Delegate to hook to the UpdateComplete event
        /// </summary>
        public delegate void UpdateCompleteEventHandler();
    }
    #endregion
}
