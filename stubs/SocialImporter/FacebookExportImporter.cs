// Stand-in for SocialImporter (not shipped): reads a Facebook "Download your information" export (.zip, JSON format).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SocialImporter.Models;

namespace SocialImporter.Importers
{
    public class FacebookExportImporter : ISocialMediaImporter
    {
        public const string Posts = "Posts", Messages = "Messages", Media = "Media", Contacts = "Contacts";

        static readonly string[] MediaExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".mp4", ".mov", ".avi" };

        public bool CanHandle(string archivePath)
        {
            if (string.IsNullOrEmpty(archivePath) || !File.Exists(archivePath)) return false;
            try
            {
                using (var zip = ZipFile.OpenRead(archivePath))
                    return zip.Entries.Any(e => IsPostFile(e) || IsMessageFile(e) || IsFriendsFile(e) || IsProfileFile(e));
            }
            catch (InvalidDataException) { return false; }
        }

        public Task<ImportManifest> ScanAsync(string archivePath)
        {
            return Task.Run(() =>
            {
                using (var zip = ZipFile.OpenRead(archivePath))
                {
                    var manifest = new ImportManifest { PlatformName = "Facebook", AccountName = ReadAccountName(zip) };
                    var posts = ReadPosts(zip);
                    manifest.PostCount = posts.Count;
                    manifest.MessageThreadCount = zip.Entries.Count(IsMessageFile);
                    manifest.MediaFileCount = zip.Entries.Count(IsMediaFile);
                    manifest.ContactCount = ReadFriends(zip).Count;
                    var dates = posts.Select(p => p.Date).Where(d => d != DateTime.MinValue).ToList();
                    if (dates.Count > 0)
                    {
                        manifest.EarliestDate = dates.Min();
                        manifest.LatestDate = dates.Max();
                    }
                    if (manifest.PostCount > 0) manifest.AvailableCategories.Add(Posts);
                    if (manifest.MessageThreadCount > 0) manifest.AvailableCategories.Add(Messages);
                    if (manifest.MediaFileCount > 0) manifest.AvailableCategories.Add(Media);
                    if (manifest.ContactCount > 0) manifest.AvailableCategories.Add(Contacts);
                    return manifest;
                }
            });
        }

        public Task<ImportResult> ImportAsync(string archivePath, ImportOptions options, IProgress<ImportProgress> progress, CancellationToken token)
        {
            return Task.Run(() =>
            {
                var result = new ImportResult();
                string dest = Path.Combine(options.DestinationPath, "Facebook " + Path.GetFileNameWithoutExtension(archivePath));
                Directory.CreateDirectory(dest);
                var extracted = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                using (var zip = ZipFile.OpenRead(archivePath))
                {
                    Func<string, string> extract = uri =>
                    {
                        if (extracted.TryGetValue(uri, out string done)) return done;
                        var entry = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(uri.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase));
                        if (entry == null) return null;
                        string target = Path.Combine(dest, entry.FullName.Replace('/', Path.DirectorySeparatorChar));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                        extracted[uri] = target;
                        result.MediaFilesExtracted++;
                        return target;
                    };

                    if (options.Categories.Contains(Posts))
                    {
                        var posts = ReadPosts(zip);
                        for (int i = 0; i < posts.Count; i++)
                        {
                            token.ThrowIfCancellationRequested();
                            var post = posts[i];
                            progress?.Report(new ImportProgress { Phase = "Posts", Current = i + 1, Total = posts.Count, CurrentItem = post.Text });
                            if (string.IsNullOrEmpty(post.Text) && post.MediaUris.Count == 0)
                            {
                                result.Skipped++;
                                continue;
                            }
                            var package = new ImportedPackage { ID = "facebook_post_" + (i + 1), Subject = post.Text, Tag = "Facebook", DateCreated = post.Date };
                            var files = new List<string>();
                            if (options.ImportMedia)
                            {
                                foreach (string uri in post.MediaUris)
                                {
                                    string file = extract(uri);
                                    if (file != null) files.Add(file);
                                }
                            }
                            result.Packages.Add(package);
                            result.PackageFiles[package.ID] = files;
                            result.PostsImported++;
                        }
                    }

                    if (options.Categories.Contains(Messages))
                    {
                        var threads = zip.Entries.Where(IsMessageFile).ToList();
                        for (int i = 0; i < threads.Count; i++)
                        {
                            token.ThrowIfCancellationRequested();
                            var thread = ReadJson(threads[i]) as JObject;
                            string title = Fix((string)thread?["title"]) ?? Path.GetFileName(Path.GetDirectoryName(threads[i].FullName));
                            progress?.Report(new ImportProgress { Phase = "Messages", Current = i + 1, Total = threads.Count, CurrentItem = title });
                            var lines = new List<string>();
                            foreach (var m in (thread?["messages"] as JArray ?? new JArray()).OfType<JObject>().Reverse())
                            {
                                DateTime when = FromUnix((long?)m["timestamp_ms"] / 1000);
                                lines.Add(when.ToString("yyyy-MM-dd HH:mm") + " " + Fix((string)m["sender_name"]) + ": " + Fix((string)m["content"]));
                                result.MessagesImported++;
                            }
                            string dir = Path.Combine(dest, "Messages");
                            Directory.CreateDirectory(dir);
                            File.WriteAllLines(Path.Combine(dir, SafeName(title) + "_" + (i + 1) + ".txt"), lines);
                        }
                    }

                    if (options.Categories.Contains(Media) && options.ImportMedia)
                    {
                        var media = zip.Entries.Where(IsMediaFile).ToList();
                        for (int i = 0; i < media.Count; i++)
                        {
                            token.ThrowIfCancellationRequested();
                            progress?.Report(new ImportProgress { Phase = "Media", Current = i + 1, Total = media.Count, CurrentItem = media[i].Name });
                            extract(media[i].FullName);
                        }
                    }

                    if (options.Categories.Contains(Contacts))
                    {
                        var friends = ReadFriends(zip);
                        progress?.Report(new ImportProgress { Phase = "Contacts", Current = friends.Count, Total = friends.Count });
                        File.WriteAllLines(Path.Combine(dest, "Facebook friends.txt"), friends);
                        result.ContactsImported = friends.Count;
                    }
                }
                result.Success = result.Errors.Count == 0;
                return result;
            }, token);
        }

        class Post
        {
            public string Text;
            public DateTime Date;
            public List<string> MediaUris = new List<string>();
        }

        static bool IsJson(ZipArchiveEntry e) => e.FullName.EndsWith(".json", StringComparison.OrdinalIgnoreCase);
        static bool IsPostFile(ZipArchiveEntry e) => IsJson(e) && e.FullName.Contains("posts/") && e.Name.StartsWith("your_posts", StringComparison.OrdinalIgnoreCase);
        static bool IsMessageFile(ZipArchiveEntry e) => IsJson(e) && e.FullName.Contains("messages/inbox/") && e.Name.StartsWith("message_1", StringComparison.OrdinalIgnoreCase);
        static bool IsFriendsFile(ZipArchiveEntry e) => IsJson(e) && (e.Name == "friends.json" || e.Name == "your_friends.json");
        static bool IsProfileFile(ZipArchiveEntry e) => IsJson(e) && e.Name == "profile_information.json";
        static bool IsMediaFile(ZipArchiveEntry e) => MediaExtensions.Contains(Path.GetExtension(e.Name).ToLowerInvariant());

        static JToken ReadJson(ZipArchiveEntry entry)
        {
            using (var reader = new StreamReader(entry.Open()))
                return JToken.Parse(reader.ReadToEnd());
        }

        static string ReadAccountName(ZipArchive zip)
        {
            var entry = zip.Entries.FirstOrDefault(IsProfileFile);
            if (entry == null) return null;
            var json = ReadJson(entry);
            return Fix((string)(json.SelectToken("profile_v2.name.full_name") ?? json.SelectToken("profile.name.full_name")));
        }

        static List<string> ReadFriends(ZipArchive zip)
        {
            var names = new List<string>();
            foreach (var entry in zip.Entries.Where(IsFriendsFile))
            {
                var json = ReadJson(entry);
                var list = json as JArray ?? (json as JObject)?.Properties().Select(p => p.Value).OfType<JArray>().FirstOrDefault();
                foreach (var friend in list ?? new JArray())
                    if (friend["name"] != null) names.Add(Fix((string)friend["name"]));
            }
            return names;
        }

        static List<Post> ReadPosts(ZipArchive zip)
        {
            var posts = new List<Post>();
            foreach (var entry in zip.Entries.Where(IsPostFile))
            {
                var json = ReadJson(entry);
                var list = json as JArray ?? (json as JObject)?.Properties().Select(p => p.Value).OfType<JArray>().FirstOrDefault();
                foreach (var item in (list ?? new JArray()).OfType<JObject>())
                {
                    var post = new Post { Date = FromUnix((long?)item["timestamp"]) };
                    post.Text = Fix(item.SelectTokens("data[*].post").Select(t => (string)t).FirstOrDefault() ?? (string)item["title"]);
                    foreach (var uri in item.SelectTokens("attachments[*].data[*].media.uri"))
                        post.MediaUris.Add((string)uri);
                    posts.Add(post);
                }
            }
            return posts;
        }

        static DateTime FromUnix(long? seconds)
        {
            return seconds.HasValue && seconds.Value > 0 ? new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds.Value).ToLocalTime() : DateTime.MinValue;
        }

        /// <summary>The export writes UTF-8 bytes as one \u00XX character each; this reads them back as UTF-8.</summary>
        static string Fix(string text)
        {
            if (string.IsNullOrEmpty(text) || text.Any(c => c > 0xFF)) return text;
            return Encoding.UTF8.GetString(text.Select(c => (byte)c).ToArray());
        }

        static string SafeName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }
    }
}
