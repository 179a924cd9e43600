// Stand-in for the Windows Script Host COM library IWshRuntimeLibrary (not served by any registry): the members
// Shortcut.cs calls. The special folders are the user's folders of the same names; a shell link (.lnk) needs the
// Windows shell, which is not rebuilt, so saving a shortcut fails.
using System;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        string Arguments { get; set; }

        string Description { get; set; }

        string IconLocation { get; set; }

        void Save();
    }

    public class WshShortcut : IWshShortcut
    {
        internal WshShortcut(string fullName) { FullName = fullName; }

        public string FullName { get; }

        public string TargetPath { get; set; }

        public string Arguments { get; set; }

        public string Description { get; set; }

        public string IconLocation { get; set; }

        public void Save()
        {
            throw new NotSupportedException("Shell links need the Windows Script Host: " + FullName);
        }
    }

    public class IWshCollection
    {
        /// <summary>The path of a special folder by its name ("Desktop", "Startup", "StartMenu", ...); "" when unknown.</summary>
        public object Item(ref object index)
        {
            Environment.SpecialFolder folder;
            if (!Enum.TryParse(index as string, true, out folder))
                return "";
            return Environment.GetFolderPath(folder);
        }
    }

    public class WshShellClass
    {
        public IWshCollection SpecialFolders { get; } = new IWshCollection();

        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }
}
