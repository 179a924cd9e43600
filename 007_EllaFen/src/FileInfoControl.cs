using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Shows a file's name, folder, size and dates.
    /// </summary>
    public class FileInfoControl : UserControl
    {
        readonly TextBlock text = new TextBlock { Margin = new Thickness(4), TextWrapping = TextWrapping.Wrap };

        public FileInfoControl()
        {
            Content = text;
        }

        string filePath;
        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                // A null, empty or missing path clears the text but is still stored, so the getter
                // returns whatever was set.
                if (string.IsNullOrEmpty(value) || !File.Exists(value))
                {
                    text.Text = string.Empty;
                    return;
                }
                // The size is formatted by VideoEditorViewModel.GetFileSizeString. The dates are
                // local times in the current culture's default format.
                FileInfo info = new FileInfo(value);
                text.Text = "Name: " + info.Name
                    + "\nFolder: " + info.DirectoryName
                    + "\nSize: " + VideoEditorViewModel.GetFileSizeString(info.Length)
                    + "\nCreated: " + info.CreationTime
                    + "\nModified: " + info.LastWriteTime;
            }
        }
    }
}
