using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// A DirectorySelector beside the chosen folder's subfolders and files. Clicking a file raises
    /// FileListBoxSelected, opening a subfolder DirectoryListBoxSelected; "Attach" hands the selected
    /// files to FilesSelected, "Build playlist" (playlist mode) to PlaylistBuildRequested. The
    /// "launchfolder" and "done" buttons are passed on through ButtonClicked.
    /// </summary>
    public class DirectoryAndFileSelector : UserControl
    {
        public delegate void FileSelectedHandler(FileInfo SelectedFileInfo);
        public delegate void DirectorySelectedHandler(DirectoryInfo SelectedSubdirInfo);
        public delegate void FilesSelectedHandler(List<FileInfo> selectedFiles);
        public delegate void ButtonEventHandler(object sender, RoutedEventArgs e);

        public event FileSelectedHandler FileListBoxSelected;
        public event DirectorySelectedHandler DirectoryListBoxSelected;
        public event FilesSelectedHandler FilesSelected;
        public event FilesSelectedHandler PlaylistBuildRequested;
        public event ButtonEventHandler ButtonClicked;

        public Func<string, string, string> LoadSetting { get; set; }
        public Action<string, object> SaveSetting { get; set; }

        readonly DirectorySelector directorySelector = new DirectorySelector();
        readonly ListBox subdirList = new ListBox { DisplayMemberPath = "Name", MaxHeight = 200 };
        readonly ListBox fileList = new ListBox { DisplayMemberPath = "Name", SelectionMode = SelectionMode.Extended };
        readonly Button playlistButton = new Button { Content = "Build playlist", Margin = new Thickness(2), Visibility = Visibility.Collapsed };
        string directory;
        bool filling;

        public DirectoryAndFileSelector()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            ScrollViewer left = new ScrollViewer { Content = directorySelector };
            grid.Children.Add(left);

            DockPanel right = new DockPanel();
            Grid.SetColumn(right, 1);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(buttons, Dock.Bottom);
            Button attach = new Button { Content = "Attach", Margin = new Thickness(2) };
            attach.Click += (s, e) => FilesSelected?.Invoke(SelectedFiles());
            playlistButton.Click += (s, e) => PlaylistBuildRequested?.Invoke(SelectedFiles());
            buttons.Children.Add(attach);
            buttons.Children.Add(playlistButton);
            foreach (string tag in new[] { "launchfolder", "done" })
            {
                Button button = new Button { Tag = tag, Content = tag == "launchfolder" ? "Browse for folder..." : "Done", Margin = new Thickness(2) };
                button.Click += (s, e) => ButtonClicked?.Invoke(s, e);
                buttons.Children.Add(button);
            }
            right.Children.Add(buttons);
            DockPanel.SetDock(subdirList, Dock.Top);
            right.Children.Add(subdirList);
            right.Children.Add(fileList);
            grid.Children.Add(right);
            Content = grid;

            directorySelector.SelectedFolderChanged += path => Fill(path);
            subdirList.MouseDoubleClick += (s, e) =>
            {
                DirectoryInfo dir = subdirList.SelectedItem as DirectoryInfo;
                if (dir == null) return;
                Directory = dir.FullName;
                DirectoryListBoxSelected?.Invoke(dir);
            };
            fileList.SelectionChanged += (s, e) =>
            {
                FileInfo file = e.AddedItems.Count > 0 ? e.AddedItems[0] as FileInfo : null;
                if (!filling && file != null)
                    FileListBoxSelected?.Invoke(file);
            };
        }

        public BrowseMode BrowseMode
        {
            get { return directorySelector.BrowseMode; }
            set { directorySelector.BrowseMode = value; }
        }

        public bool IsPlaylistMode
        {
            get { return playlistButton.Visibility == Visibility.Visible; }
            set { playlistButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Hands LoadSetting and SaveSetting on to the folder tree; call before setting BrowseMode.
        /// </summary>
        public void WireSettingsDelegates()
        {
            directorySelector.LoadSetting = LoadSetting;
            directorySelector.SaveSetting = SaveSetting;
        }

        public string Directory
        {
            get { return directory; }
            set
            {
                directorySelector.SetDirectory(value);
                Fill(value);
            }
        }

        /// <summary>
        /// A folder opens that folder; a file opens its folder with the file selected.
        /// </summary>
        public string FilePath
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;
                if (System.IO.Directory.Exists(value))
                {
                    Directory = value;
                    return;
                }
                Directory = Path.GetDirectoryName(value);
                filling = true;
                fileList.SelectedItem = fileList.Items.Cast<FileInfo>().FirstOrDefault(f => string.Equals(f.FullName, value, StringComparison.OrdinalIgnoreCase));
                filling = false;
            }
        }

        List<FileInfo> SelectedFiles()
        {
            return fileList.SelectedItems.Cast<FileInfo>().ToList();
        }

        void Fill(string path)
        {
            if (string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path))
                return;
            directory = path;
            filling = true;
            try
            {
                DirectoryInfo info = new DirectoryInfo(path);
                subdirList.ItemsSource = info.GetDirectories().Where(d => (d.Attributes & FileAttributes.Hidden) == 0).OrderBy(d => d.Name).ToList();
                fileList.ItemsSource = info.GetFiles().Where(f => (f.Attributes & FileAttributes.Hidden) == 0).OrderBy(f => f.Name).ToList();
            }
            catch (Exception ex)
            {
                MitarenBrowserLog.LogEntry("DirectoryAndFileSelector: " + ex.Message);
            }
            filling = false;
        }
    }
}
