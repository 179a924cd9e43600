/*
 * Exercises the playlist package: SSPlayList builds a playlist in a temporary package folder and
 * writes playlist.xml, draft.xml or veam.html there, and the tests read those files back through
 * SSPlayListReader or SSPlayList.LoadPlaylistFromFile. NewPlaylist gives each test the same
 * playlist of one recipient and one clip, and TempDir owns the folder and deletes it on dispose.
 * Other tests cover duplicate items, a thumbnail listed before its clip, converting files already
 * in the package, a wrong root element, the YouTube download status and the HTML data sheet drawn
 * in the current theme.
 */
using System;
using System.IO;
using System.Linq;
using TelmeTo.ServiceReference;
using Xunit;

namespace TelmeTo.Tests
{
    // The package code joins paths with "\\". A package folder given with a trailing "/" keeps
    // those joined names inside the folder on Linux as well, so the tests use such folders.
    public class TempDir : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each instance its own folder, so tests do not share files.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "telmeto-" + Guid.NewGuid().ToString("N")) + "/";
        public TempDir() { Directory.CreateDirectory(Path); }
        public void Dispose() { Directory.Delete(Path, true); }
    }

    public class PlaylistTests
    {
        /// <summary>
        /// The item's FilePath is built by plain concatenation, which relies on the trailing slash
        /// of the folder.
        /// </summary>
        static SSPlayList NewPlaylist(string dir)
        {
            var pl = new SSPlayList("p1", dir, "u1", null, s => { });
            pl.Subject = "Trip & photos";
            pl.Tag = "summer";
            pl.OwnerName = "Ann";
            pl.OwnerEmail = "ann@example.org";
            pl.AddRecipient(new TelmeToUser { ID = "r1", Name = "Bob", EmailAddress = "bob@example.org" });
            pl.AddItemToPlayList(new SSPlayListItem { Name = "clip.mp4", FilePath = dir + "clip.mp4", Description = "the beach" });
            return pl;
        }

        // A playlist read from its web address: item URLs resolve against the package's base URL.
        static SSPlayListReader ReadFromWeb(string file)
        {
            // The XmlReader is closed once the constructor returns, so the tests depend on the
            // reader taking everything it needs while it is being built.
            using (var reader = System.Xml.XmlReader.Create(File.OpenRead(file)))
                return new SSPlayListReader("http://files.example/u1/playlists/p1/", reader);
        }

        [Fact]
        public void SavedPlaylistReadsBackThroughReader()
        {
            using (var dir = new TempDir())
            {
                Assert.True(NewPlaylist(dir.Path).SavePlaylist());

                // SavePlaylist joins its file names with a backslash, so the path is built the
                // same way to reach the file it wrote.
                var reader = ReadFromWeb(dir.Path + "\\playlist.xml");

                Assert.Null(reader.Error);
                Assert.Equal("p1", reader.ID);
                Assert.Equal("p1", reader.ThreadID);
                Assert.Equal("Trip & photos", reader.Subject);
                Assert.Equal("Ann", reader.OwnerName);
                Assert.Equal("bob@example.org", reader.Recipients.Single().EmailAddress);
                var item = reader.PlayListItems.Single();
                // The URL is the base URL given to the reader followed by the item name.
                Assert.Equal("http://files.example/u1/playlists/p1/clip.mp4", item.URL);
                Assert.Equal(".mp4", item.FileType);
                Assert.Equal("the beach", item.Description);
                // DateCreated is expected to be a recent UTC time, within five minutes of the
                // save.
                Assert.True((DateTime.UtcNow - reader.DateCreated).TotalMinutes < 5);
            }
        }

        [Fact]
        public void SavedPlaylistLoadsBackFromFileWithThemeAndItems()
        {
            using (var dir = new TempDir())
            {
                var pl = NewPlaylist(dir.Path);
                pl.ThemeMode = "light";
                Assert.True(pl.SavePlaylist());

                var loaded = SSPlayList.LoadPlaylistFromFile(dir.Path + "\\playlist.xml");

                Assert.Null(loaded.Error);
                Assert.Equal("Trip & photos", loaded.Subject);
                Assert.Equal("light", loaded.ThemeMode);
                Assert.Equal("Bob", loaded.Recipients.Single().Name);
                Assert.Equal("clip.mp4", loaded.PlayListItems.Single().Name);
            }
        }

        [Fact]
        public void SameFileIsAddedOnceAndDraftIsWritten()
        {
            using (var dir = new TempDir())
            {
                var pl = NewPlaylist(dir.Path);

                // The FilePath already added by NewPlaylist is refused with false, the count stays
                // at one, and the earlier add has written draft.xml.
                Assert.False(pl.AddItemToPlayList(new SSPlayListItem { FilePath = dir.Path + "clip.mp4" }));
                Assert.Equal(1, pl.GetPlayListFileCount());
                Assert.True(File.Exists(dir.Path + "\\draft.xml"));
            }
        }

        [Fact]
        public void ThumbnailListedFirstDoesNotHideTheItemsAfterIt()
        {
            using (var dir = new TempDir())
            {
                var pl = NewPlaylist(dir.Path);
                // Inserting straight into PlayListItems bypasses AddItemToPlayList; the reader is
                // expected to skip the thumbnail entry and still return the clip after it.
                pl.PlayListItems.Insert(0, new SSPlayListItem { Name = "clip.mp4_thumbnail.jpg", FilePath = dir.Path + "clip.mp4_thumbnail.jpg" });
                Assert.True(pl.SavePlaylist());

                var reader = ReadFromWeb(dir.Path + "\\playlist.xml");

                Assert.Null(reader.Error);
                Assert.Equal("http://files.example/u1/playlists/p1/clip.mp4", reader.PlayListItems.Single().URL);
            }
        }

        [Fact]
        public void ConvertingKeepsItemsThatAreAlreadyInThePackage()
        {
            using (var dir = new TempDir())
            {
                // As a playlist loaded from its package folder: the item points into that folder.
                var pl = new SSPlayList("p1", dir.Path, "u1", null, s => { });
                // The file is created under PackageDirectory, so the item already sits inside the
                // package folder before conversion.
                File.WriteAllText(pl.PackageDirectory + "note.txt", "see you");
                Assert.True(pl.AddItemToPlayList(new SSPlayListItem { Name = "note.txt", FilePath = pl.PackageDirectory + "note.txt" }));

                // The error text serves as the assertion message, and the file's content must come
                // through conversion unchanged.
                Assert.True(pl.ConvertFiles(), pl.Error);

                Assert.Equal("see you", File.ReadAllText(pl.PackageDirectory + "note.txt"));
            }
        }

        [Fact]
        public void FinishedYouTubeDownloadIsReady()
        {
            // A new extractor starts in Downloading; setting Progress to 100 alone moves it to
            // Ready.
            var video = new SSYoutubeExtractor("https://www.youtube.com/watch?v=abc", null);
            Assert.Equal(SSFile.DownloadStatusCode.Downloading, video.DownloadStatus);
            video.Progress = 100;
            Assert.Equal(SSFile.DownloadStatusCode.Ready, video.DownloadStatus);
        }

        [Fact]
        public void ReaderRejectsFileWithoutPlayListItemsRoot()
        {
            using (var dir = new TempDir())
            {
                // The root element is not PlayListItems, so the reader is expected to set Error
                // and load no items.
                File.WriteAllText(dir.Path + "playlist.xml", "<DraftPlaylist><ID>x</ID></DraftPlaylist>");

                var reader = ReadFromWeb(dir.Path + "playlist.xml");

                Assert.StartsWith("Invalid playlist format", reader.Error);
                Assert.Empty(reader.PlayListItems);
            }
        }

        [Fact]
        public void DataSheetIsDrawnInCurrentTheme()
        {
            using (var dir = new TempDir())
            {
                // HtmlThemeInfo.Current is static, so it is saved here and restored in the finally
                // block to keep other tests unaffected.
                var saved = HtmlThemeInfo.Current;
                try
                {
                    HtmlThemeInfo.Current = HtmlThemeInfo.CreateFromColors(false, "#f0f1f6", "#333333", "#0000ff");
                    Assert.True(NewPlaylist(dir.Path).GenerateVeamHtml());

                    string html = File.ReadAllText(dir.Path + "\\veam.html");
                    // The background color must appear both in the theme-color meta tag and in a
                    // CSS variable, and the ampersand in the subject is escaped as &amp;.
                    Assert.Contains("<meta name=\"theme-color\" content=\"#f0f1f6\">", html);
                    Assert.Contains("--bg-primary: #f0f1f6;", html);
                    Assert.Contains("Trip &amp; photos", html);
                }
                finally
                {
                    HtmlThemeInfo.Current = saved;
                }
            }
        }
    }
}
