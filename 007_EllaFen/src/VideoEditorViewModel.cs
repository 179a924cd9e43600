/*
 * Holds the state for one media file: its path with a FileInfo and DirectoryInfo derived from it,
 * size figures, transcription state, and thumbnail paths and images. Thumbnail paths are built by
 * appending suffixes to the full media path, while the constructor creates a Thumbnails folder
 * beside the file. Images are read from disk on every getter call into frozen bitmaps, with load
 * failures reported through ErrorString and a null result. PropertyChanged is raised by the
 * setters that change state, including FilePath, which also announces each derived value.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

using FFMpegUtils;


namespace EllaFen
{
    public class VideoEditorViewModel : INotifyPropertyChanged
    {
        string strFilePath;

        FileInfo fileInfo = null;
        DirectoryInfo directoryInfo = null;

        public string DefaultDescription { get; set; }
        string _transcription = "";
        public string Transcription
        {
            get
            {
                return _transcription;
            }
            set
            {
                // Raises a notification only on a real change; setting the same text again stays
                // silent.
                if (_transcription != value)
                {
                    _transcription = value;
                    OnPropertyChanged("Transcription");
                }
            }
        }

        bool _isTranscribing;
        public bool IsTranscribing
        {
            get
            {
                return _isTranscribing;
            }
            set
            {
                if (_isTranscribing != value)
                {
                    _isTranscribing = value;
                    OnPropertyChanged("IsTranscribing");
                }
            }
        }

        /// <summary>
        /// CanTranscribe depends on this, but assigning it raises no notification; only a change to
        /// TranscriptionStarted announces CanTranscribe again.
        /// </summary>
        public Func<Task<string>> TranscriptionFactory { get; set; }

        bool _transcriptionStarted = false;
        public bool TranscriptionStarted
        {
            get
            {
                return _transcriptionStarted;
            }
            set
            {
                if (_transcriptionStarted != value)
                {
                    _transcriptionStarted = value;
                    OnPropertyChanged("TranscriptionStarted");
                    // CanTranscribe is derived from this flag, so its notification is raised here
                    // as well.
                    OnPropertyChanged("CanTranscribe");
                }
            }
        }

        public bool CanTranscribe
        {
            get
            {
                return TranscriptionFactory != null && !TranscriptionStarted;
            }
        }
        /// <summary>
        /// An alias for the SelectedThumbnail field with no notification; SetThumbnail is the path
        /// that tells bindings to reload.
        /// </summary>
        public string DefaultThumbnail
        {
            get
            {
                return SelectedThumbnail;
            }
            set
            {
                SelectedThumbnail = value;
            }

        }


        BitmapImage BitmapImageFromThumbnail;
        public string ErrorString;

        /// <summary>
        /// The file and folder information come from the given path, and a Thumbnails folder is
        /// created in the file's folder when missing. For example, a file inside "videos" gets
        /// "videos/Thumbnails".
        /// </summary>
        public VideoEditorViewModel(string s)
        {
            this.strFilePath = s;
            fileInfo = new System.IO.FileInfo(strFilePath);
            directoryInfo = fileInfo.Directory;
            ThumbnailsPath = Path.Combine(directoryInfo.FullName, "Thumbnails");
            if (!Directory.Exists(this.ThumbnailsPath))
            {
                Directory.CreateDirectory(this.ThumbnailsPath);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region public properties of a video
        public string FileName
        {
            get
            {
                return fileInfo.Name;
            }
        }
        public string FolderPath
        {
            get
            {
               return directoryInfo.FullName;
            }
        }
        public string FilePath
        {
            get
            {
                return strFilePath;
            }
            // fileInfo and directoryInfo are rebuilt from the new path, so FileName, FolderPath
            // and FileSize report the new file's values when the notifications fire.
            set
            {
                strFilePath = value;
                fileInfo = new System.IO.FileInfo(strFilePath);
                directoryInfo = fileInfo.Directory;
                OnPropertyChanged("FileName");
                OnPropertyChanged("FilePath");
                OnPropertyChanged("FolderPath");
                OnPropertyChanged("FileSize");
                OnPropertyChanged("FileSizeString");
            }
        }
        public string SelectedThumbnail;
        public string ThumbnailsPath = string.Empty;
        public long Duration
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Reports 0 when no FileInfo exists or the file is absent, so FileSizeString then reads "0
        /// bytes".
        /// </summary>
        public long FileSize
        {
            get
            {
                if (fileInfo != null && fileInfo.Exists)
                {
                    return fileInfo.Length;
                }
                return 0;
            }
        }
        public string FileSizeString
        {
            get
            {
                return GetFileSizeString(FileSize);
            }
        }

        #endregion

        public string GetThumbnailPath(string s)
        {
            string strThumbnailPath = Path.Combine(this.ThumbnailsPath, s);
            if (!Directory.Exists(this.ThumbnailsPath))
            {
                Directory.CreateDirectory(strThumbnailPath);
            }
            return strThumbnailPath;
        }

        /// <summary>
        /// Each read builds a new bitmap from disk. OnLoad reads the whole image before the stream
        /// closes, and Freeze makes the bitmap read-only and usable from other threads. A missing
        /// file returns null; any exception is stored in ErrorString and also returns null.
        /// </summary>
        public BitmapImage SelectedThumbnailImage
        {
            get
            {
                try
                {
                    this.BitmapImageFromThumbnail = new BitmapImage();
                    if (!File.Exists(SelectedThumbnail))
                    {
                        return null;
                    }
                    using (var memory = new FileStream(SelectedThumbnail, FileMode.Open, FileAccess.Read))
                    {
                        this.BitmapImageFromThumbnail.BeginInit();
                        this.BitmapImageFromThumbnail.CacheOption = BitmapCacheOption.OnLoad;
                        this.BitmapImageFromThumbnail.StreamSource = memory;
                        this.BitmapImageFromThumbnail.EndInit();
                        this.BitmapImageFromThumbnail.Freeze();
                    }
                    return this.BitmapImageFromThumbnail;
                }
                catch (Exception e)
                {
                    this.ErrorString = e.ToString();
                    return null;
                }
            }
        }
        /// <summary>
        /// Checks that Thumbnail exists but decodes DisplayThumbnail. Reading that property first
        /// copies Thumbnail to a separate file, so the bitmap comes from the copy.
        /// </summary>
        public BitmapImage ThumbnailImage
        {
            get
            {
                try
                {
                    BitmapImageFromThumbnail = new BitmapImage();
                    if (!File.Exists(Thumbnail))
                    {
                        return null;
                    }
                    using (var memory = new FileStream(DisplayThumbnail, FileMode.Open, FileAccess.Read))
                    {
                        this.BitmapImageFromThumbnail.BeginInit();
                        this.BitmapImageFromThumbnail.CacheOption = BitmapCacheOption.OnLoad;
                        this.BitmapImageFromThumbnail.StreamSource = memory;
                        this.BitmapImageFromThumbnail.EndInit();
                        this.BitmapImageFromThumbnail.Freeze();
                    }
                    return this.BitmapImageFromThumbnail;
                }
                catch(Exception e)
                {
                    this.ErrorString = e.ToString();
                    return null;
                }
            }
        }
        /// <summary>
        /// Has a side effect: each read overwrites the copy with the current Thumbnail, and
        /// File.Copy throws when Thumbnail is absent. For "a.mp4" the copy is
        /// "a.mp4_displayThumbnail.jpg".
        /// </summary>
        public string DisplayThumbnail
        {
            get
            {
                string strDisplayFile = this.FilePath + "_displayThumbnail.jpg";

                File.Copy(Thumbnail, strDisplayFile, true);
                return strDisplayFile;
            }
        }
        /// <summary>
        /// Sits beside the media file rather than in ThumbnailsPath. For "a.mp4" this gives
        /// "a.mp4_thumbnail.jpg".
        /// </summary>
        public string Thumbnail // default thumbnail
        {
            get
            {
                return this.FilePath + "_thumbnail.jpg";
            }
        }

        #region static
        /// <summary>
        /// Picks a unit by thresholds. For example, 1536 is at least 1024, so 1.5 is formatted with
        /// "00" as "02kb". 5242880 gives 5 under "##.#", so the result is "5mb". Zero or negative
        /// counts keep "0 bytes", and 500 gives "500 bytes".
        /// </summary>
        public static string GetFileSizeString(double byteCount)
        {
            string size = "0 bytes";
            if (byteCount >= 1073741824.0)
                size = String.Format("{0:##.#}", byteCount / 1073741824.0) + "gb";
            else if (byteCount >= 11048576)
                size = String.Format("{0:##.#}", byteCount / 1048576.0) + "mb";
            else if (byteCount >= 1048576)
                size = String.Format("{0:##.#}", byteCount / 1048576.0) + "mb";
            else if (byteCount >= 1024)
                size = String.Format("{0:00}", byteCount / 1024.0) + "kb";
            else if (byteCount > 0 && byteCount < 1024)
                size = String.Format("{0:00}", byteCount) + " bytes";
            return size;
        }
        #endregion
        #region LogEvent
        public delegate void LogEventHandler(string strEvent);
        public event LogEventHandler FireLogEvent;
        /// <summary>
        /// Raised only when there are subscribers; without them the message is dropped.
        /// </summary>
        void LogEvent(string strEvent)
        {
            if (FireLogEvent != null)
            {
                FireLogEvent(strEvent);
            }
        }
        #endregion

        /// <summary>
        /// Stores the path, then announces SelectedThumbnailImage so bound images call its getter
        /// again and reread the file from disk.
        /// </summary>
        internal void SetThumbnail(string filePath)
        {
            this.SelectedThumbnail = filePath;
            this.OnPropertyChanged("SelectedThumbnailImage");
            this.OnPropertyChanged("SelectedThumbnail");
        }
    }
}
