using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    /// <summary>
    /// Shows the folders the video editor works in (the file's folder and its Thumbnails folder,
    /// from the VideoEditorViewModel it is bound to), each with a button that opens it.
    /// </summary>
    public class FolderSettings : UserControl
    {
        readonly StackPanel panel = new StackPanel { Margin = new Thickness(4) };

        public FolderSettings()
        {
            Content = panel;
            IsVisibleChanged += (s, e) => Fill();
            DataContextChanged += (s, e) => Fill();
        }

        void Fill()
        {
            panel.Children.Clear();
            VideoEditorViewModel model = DataContext as VideoEditorViewModel;
            if (model == null)
                return;
            foreach (string folder in new[] { model.FolderPath, model.ThumbnailsPath })
            {
                DockPanel row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                Button open = new Button { Content = "Open", Margin = new Thickness(4, 0, 0, 0) };
                open.Click += (s, e) =>
                {
                    if (Directory.Exists(folder))
                        Process.Start(folder);
                };
                DockPanel.SetDock(open, Dock.Right);
                row.Children.Add(open);
                row.Children.Add(new TextBlock { Text = folder, VerticalAlignment = VerticalAlignment.Center });
                panel.Children.Add(row);
            }
        }
    }
}
