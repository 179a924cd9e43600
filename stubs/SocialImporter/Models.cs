// Stand-in for SocialImporter (not shipped): the interface and models the import pages call.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SocialImporter.Models;

namespace SocialImporter
{
    public interface ISocialMediaImporter
    {
        /// <summary>True when the file is an export of this importer's platform.</summary>
        bool CanHandle(string archivePath);
        Task<ImportManifest> ScanAsync(string archivePath);
        Task<ImportResult> ImportAsync(string archivePath, ImportOptions options, IProgress<ImportProgress> progress, CancellationToken token);
    }
}

namespace SocialImporter.Models
{
    /// <summary>What a scan found in an export.</summary>
    public class ImportManifest
    {
        public string PlatformName { get; set; }
        public string AccountName { get; set; }
        public int PostCount { get; set; }
        public int MessageThreadCount { get; set; }
        public int MediaFileCount { get; set; }
        public int ContactCount { get; set; }
        public DateTime? EarliestDate { get; set; }
        public DateTime? LatestDate { get; set; }
        public List<string> AvailableCategories { get; set; } = new List<string>();
    }

    public class ImportOptions
    {
        public List<string> Categories { get; set; } = new List<string>();
        public string DestinationPath { get; set; }
        public bool ImportMedia { get; set; }
        public string TargetChannelName { get; set; }
    }

    public class ImportProgress
    {
        public string Phase { get; set; }
        public int Current { get; set; }
        public int Total { get; set; }
        public string CurrentItem { get; set; }
    }

    /// <summary>One imported post, ready to become a package.</summary>
    public class ImportedPackage
    {
        public string ID { get; set; }
        public string Subject { get; set; }
        public string Tag { get; set; }
        public DateTime DateCreated { get; set; }
    }

    public class ImportResult
    {
        public bool Success { get; set; }
        public int PostsImported { get; set; }
        public int MessagesImported { get; set; }
        public int MediaFilesExtracted { get; set; }
        public int ContactsImported { get; set; }
        public int Skipped { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public List<ImportedPackage> Packages { get; set; } = new List<ImportedPackage>();
        /// <summary>Extracted media files of each package, by package ID.</summary>
        public Dictionary<string, List<string>> PackageFiles { get; set; } = new Dictionary<string, List<string>>();
    }
}
