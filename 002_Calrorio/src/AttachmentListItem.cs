using System.ComponentModel;
using System.IO;
using System.Threading;
using TelmeTo;

namespace Calrorio
{
    /// <summary>
    /// One attachment of the package being composed: the playlist item it stands for and the
    /// state the item templates bind to. The file path is copied when the item is made, so it
    /// keeps the original file when a conversion repoints the playlist item.
    /// </summary>
    public class AttachmentListItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public AttachmentListItem(SSPlayListItem item)
        {
            SourceItem = item;
            FilePath = item.FilePath;
            URL = item.URL;
            FileType = item.FileType;
            FileName = item.FileName ?? Path.GetFileName(item.FilePath ?? "");
            LinkThumbnail = item.ThumbnailURL;
            ConversionParameters = item.ConversionParameters;
        }

        public SSPlayListItem SourceItem { get; }
        public string FilePath { get; set; }
        public string URL { get; set; }
        public string FileType { get; set; }
        public string FileName { get; set; }
        public string HtmlFilePath { get { return SourceItem.HtmlFilePath; } }
        public string PdfFilePath { get { return SourceItem.PdfFilePath; } }
        public string SaveClipPath { get; set; }
        public string DefaultClipName { get { return Path.GetFileNameWithoutExtension(FilePath ?? ""); } }
        public string FileExtension { get { return Path.GetExtension(FilePath ?? ""); } }
        public string ConvertedFilePath { get; set; }
        public CancellationTokenSource ConversionCts { get; set; }

        string linkThumbnail;
        public string LinkThumbnail
        {
            get { return linkThumbnail; }
            set { linkThumbnail = value; OnPropertyChanged(nameof(LinkThumbnail)); }
        }

        string conversionParameters;
        public string ConversionParameters
        {
            get { return conversionParameters; }
            set { conversionParameters = value; OnPropertyChanged(nameof(ConversionParameters)); }
        }

        bool isConverting;
        public bool IsConverting
        {
            get { return isConverting; }
            set { isConverting = value; OnPropertyChanged(nameof(IsConverting)); }
        }

        double conversionProgress;
        public double ConversionProgress
        {
            get { return conversionProgress; }
            set { conversionProgress = value; OnPropertyChanged(nameof(ConversionProgress)); }
        }

        string conversionStatusText;
        public string ConversionStatusText
        {
            get { return conversionStatusText; }
            set { conversionStatusText = value; OnPropertyChanged(nameof(ConversionStatusText)); }
        }

        /// <summary>Tells the templates to read every value again (after the file changed on disk).</summary>
        public void Update()
        {
            OnPropertyChanged(null);
        }

        void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
