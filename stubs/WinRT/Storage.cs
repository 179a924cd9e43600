// Stand-in for the WinRT Windows.Storage types (no WinRT projection for net48 is served): a folder and
// the files created in it, over the plain file system.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        OpenIfExists
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path) { Path = path; }

        public string Path { get; }
    }

    public sealed partial class StorageFolder
    {
        private StorageFolder(string path) { Path = path; }

        public string Path { get; }

        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            if (!Directory.Exists(path))
                throw new FileNotFoundException("Folder not found", path);
            return Task.FromResult(new StorageFolder(path));
        }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string path = global::System.IO.Path.Combine(Path, desiredName);
            // GenerateUniqueName: "name (2).ext", "name (3).ext" ... while the name is taken.
            string name = global::System.IO.Path.GetFileNameWithoutExtension(desiredName);
            string ext = global::System.IO.Path.GetExtension(desiredName);
            for (int i = 2; File.Exists(path); i++)
                path = global::System.IO.Path.Combine(Path, name + " (" + i + ")" + ext);
            File.Create(path).Dispose();
            return Task.FromResult(new StorageFile(path));
        }
    }
}
