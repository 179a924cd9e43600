/*
 * Checks the browser search history and credential stores. Each test writes through one instance
 * and reads back through a new one on the same temp folder, which Dispose removes. It also checks
 * that a failed WebView2 environment creation is not kept for later calls.
 */
using System;
using System.IO;
using Xunit;

namespace EllaFen.Tests
{
    // Search history and saved credentials: written, read back by a new store, de-duplicated.
    // (BrowserHistory, BrowserFavorites, BrowserPages and WebPageData hold WPF-typed fields, which
    // Mono cannot load, so they are not run here.)
    public class StoresTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "ellafen-" + Guid.NewGuid().ToString("N"));

        public void Dispose() { if (Directory.Exists(dir)) Directory.Delete(dir, true); }

        [Fact]
        public void SearchHistory_NewTermGoesFirstRepeatIsNotAddedAndReloads()
        {
            var history = new SearchHistory(dir);
            history.AddOrUpdateEntry("cats");
            history.AddOrUpdateEntry("dogs");
            // Adding an existing term returns the stored entry instead of a new one. New terms go
            // first, so after cats then dogs, cats sits at index 1.
            Assert.Same(history.History[1], history.AddOrUpdateEntry("cats"));
            history.Save();

            var reloaded = new SearchHistory(dir);
            // The repeated cats did not move, so the saved order is dogs, cats.
            Assert.Equal(new[] { "dogs", "cats" }, new[] { reloaded.History[0].SearchText, reloaded.History[1].SearchText });
        }

        [Fact]
        public void SearchHistory_UnreadableFileIsDeleted()
        {
            // The first store creates the Browser/History folders, so the bad file can be written
            // where the store reads it.
            new SearchHistory(dir);
            File.WriteAllText(Path.Combine(dir, "Browser", "History", "searchhistory.xml"), "not xml");
            var history = new SearchHistory(dir);
            Assert.Empty(history.History);
            // The unreadable file is deleted on load, leaving an empty history.
            Assert.False(File.Exists(history.XMLFilePath));
        }

        [Fact]
        public void Credentials_SameDomainAndUserUpdatesAndReloads()
        {
            var manager = new BrowserCredentialManager(dir);
            // Domain plus username identifies a credential. The second add updates ann's password,
            // so after one update ann's UseCount is 1. Bob is a new entry.
            manager.AddOrUpdateCredential(new SavedCredential { Domain = "example.org", Username = "ann", Password = "one" });
            manager.AddOrUpdateCredential(new SavedCredential { Domain = "example.org", Username = "ann", Password = "two" });
            manager.AddOrUpdateCredential(new SavedCredential { Domain = "example.org", Username = "bob", Password = "three" });

            var reloaded = new BrowserCredentialManager(dir);
            Assert.Equal(2, reloaded.Credentials.Count);
            var ann = reloaded.Credentials[0];
            Assert.Equal("two", ann.Password);
            Assert.Equal(1, ann.UseCount);

            // Deleting by Id is persisted, as a third store sees one credential.
            reloaded.DeleteCredential(ann.Id);
            Assert.Single(new BrowserCredentialManager(dir).Credentials);
        }

        [Fact]
        public void Credentials_UnreadableFileIsKeptWhenTheNextSaveWrites()
        {
            var manager = new BrowserCredentialManager(dir);
            manager.AddOrUpdateCredential(new SavedCredential { Domain = "example.org", Username = "ann", Password = "one" });
            string stored = File.ReadAllText(manager.XMLFilePath);
            // Cutting the saved XML in half makes it unreadable.
            string partial = stored.Substring(0, stored.Length / 2);
            File.WriteAllText(manager.XMLFilePath, partial);

            var reloaded = new BrowserCredentialManager(dir);
            // This save must not silently replace the unreadable file. A copy of it is kept as one
            // credentials.xml.*.bak file with its text unchanged.
            reloaded.AddOrUpdateCredential(new SavedCredential { Domain = "example.net", Username = "bob", Password = "two" });

            var kept = Directory.GetFiles(Path.GetDirectoryName(manager.XMLFilePath), "credentials.xml.*.bak");
            Assert.Single(kept);
            Assert.Equal(partial, File.ReadAllText(kept[0]));
        }

        [Fact]
        public void Credentials_DomainLookupTriesWithAndWithoutWww()
        {
            var manager = new BrowserCredentialManager(dir);
            manager.AddOrUpdateCredential(new SavedCredential { Domain = "www.example.org", Username = "ann" });
            manager.AddOrUpdateCredential(new SavedCredential { Domain = "example.net", Username = "bob" });

            Assert.Equal("ann", manager.GetCredentialForDomain("example.org").Username);
            Assert.Equal("bob", manager.GetCredentialForDomain("www.example.net").Username);
            Assert.Null(manager.GetCredentialForDomain("example.com"));
            Assert.Null(manager.GetCredentialForDomain(""));
        }

        [Fact]
        public void SharedWebViewEnvironment_FailedCreationIsRetriedOnTheNextCall()
        {
            // No WebView2 runtime here, so creation fails before its first real await.
            var first = WebView2EnvironmentHelper.GetSharedEnvironmentAsync();
            // The first task is already faulted when returned. A second call starts a new attempt
            // instead of handing back the faulted task.
            Assert.True(first.IsFaulted);
            Assert.NotSame(first, WebView2EnvironmentHelper.GetSharedEnvironmentAsync());
        }
    }
}
