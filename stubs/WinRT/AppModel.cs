// Stand-in for the WinRT Windows.ApplicationModel.Package, Windows.System.Launcher, Windows.Storage.ApplicationData,
// Windows.Storage.Pickers, Windows.Data.Xml.Dom and Windows.UI.Notifications types (no WinRT projection for net48
// is served). A desktop program has no package identity: Package.Current and ApplicationData.Current throw as
// they do on Windows, and callers take their desktop paths. The launcher hands a URI to the system's handler, the
// folder picker is the Windows Forms folder dialog, and toasts go to the Windows action center, which is not
// rebuilt: showing a toast does nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        public PackageVersion Version { get; internal set; }
    }

    public sealed class Package
    {
        public PackageId Id { get; internal set; }

        public static Package Current
        {
            get { throw new InvalidOperationException("The process has no package identity."); }
        }
    }
}

namespace Windows.System
{
    public static class Launcher
    {
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            try
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                // No handler is registered for the scheme.
                return Task.FromResult(false);
            }
        }
    }
}

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        private ApplicationData() { }

        public static ApplicationData Current
        {
            get { throw new InvalidOperationException("The process has no package identity."); }
        }

        public StorageFolder LocalCacheFolder { get; private set; }
    }

    public sealed partial class StorageFolder
    {
        /// <summary>The sub-folder <paramref name="desiredName"/>, made when it does not exist (OpenIfExists).</summary>
        public async Task<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            string path = global::System.IO.Path.Combine(Path, desiredName);
            global::System.IO.Directory.CreateDirectory(path);
            return await GetFolderFromPathAsync(path);
        }
    }
}

namespace Windows.Storage.Pickers
{
    public enum PickerLocationId
    {
        DocumentsLibrary,
        ComputerFolder,
        Desktop,
        Downloads,
        MusicLibrary,
        PicturesLibrary,
        VideosLibrary
    }

    public enum PickerViewMode
    {
        List,
        Thumbnail
    }

    public sealed class FolderPicker
    {
        public PickerLocationId SuggestedStartLocation { get; set; }

        public PickerViewMode ViewMode { get; set; }

        public IList<string> FileTypeFilter { get; } = new List<string>();

        /// <summary>The folder the user picks in the folder dialog, or null when the dialog is cancelled.</summary>
        public async Task<StorageFolder> PickSingleFolderAsync()
        {
            string path = null;
            using (var dialog = new global::System.Windows.Forms.FolderBrowserDialog())
            {
                if (SuggestedStartLocation == PickerLocationId.DocumentsLibrary)
                    dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (dialog.ShowDialog() == global::System.Windows.Forms.DialogResult.OK)
                    path = dialog.SelectedPath;
            }
            return path == null ? null : await StorageFolder.GetFolderFromPathAsync(path);
        }
    }
}

namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument
    {
        internal readonly global::System.Xml.XmlDocument Document = new global::System.Xml.XmlDocument();

        public void LoadXml(string xml) { Document.LoadXml(xml); }

        public string GetXml() { return Document.OuterXml; }
    }
}

namespace Windows.UI.Notifications
{
    public sealed class ToastNotification
    {
        public ToastNotification(Windows.Data.Xml.Dom.XmlDocument content) { Content = content; }

        public Windows.Data.Xml.Dom.XmlDocument Content { get; }
    }

    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification) { }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier() { return new ToastNotifier(); }
    }
}
