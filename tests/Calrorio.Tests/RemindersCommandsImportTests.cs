/*
 * Tests reminder scheduling and storage, the command registry's lookup and help text, and the
 * Facebook export importer, which reads a small zip built in a temp folder. The reminder store
 * test uses the real reminder file. It saves that file's text first and restores or deletes it
 * afterwards. xUnit makes a new SocialImportTests instance for each test, so each import test gets
 * its own folder, and Dispose removes it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitaren.Reminders;
using SocialImporter.Importers;
using SocialImporter.Models;
using Xunit;

namespace Calrorio.Tests
{
    // Reminder rules (ReminderStore, Reminder, ReminderItem), CommandRegistry, and the Facebook export
    // importer the social import pages run. AppCredentials stores through App (a WPF Application),
    // which does not load under Mono, so its round trip is not tested here.
    public class RemindersTests
    {
        [Fact]
        public void RecurringReminderSkipsMissedRepeatsAndOneShotDoesNotMove()
        {
            // A fixed UTC instant keeps the arithmetic exact: both reminders fell due two hours
            // earlier, at 09:00.
            var now = new DateTime(2026, 3, 2, 11, 0, 0, DateTimeKind.Utc);
            var hourly = new Reminder { DueUtc = now.AddHours(-2), Unit = RecurrenceUnit.Hours, Interval = 1 };
            var oneShot = new Reminder { DueUtc = now.AddHours(-2), Unit = RecurrenceUnit.Days, Interval = 0 };

            // The hourly reminder steps 09:00 → 10:00 → 11:00 → 12:00. A due time equal to now is
            // not kept, so it lands at now + 1 hour, and true reports that it moved.
            Assert.True(hourly.AdvancePast(now));
            Assert.Equal(now.AddHours(1), hourly.DueUtc);
            // Interval 0 makes the reminder one-shot even with a Days unit: AdvancePast returns
            // false and DueUtc stays two hours in the past.
            Assert.False(oneShot.AdvancePast(now));
            Assert.Equal(now.AddHours(-2), oneShot.DueUtc);
            // StepFor multiplies the unit by the interval, so 2 weeks gives 14 days. The None unit
            // gives zero whatever the interval.
            Assert.Equal(TimeSpan.FromDays(14), ReminderStore.StepFor(RecurrenceUnit.Weeks, 2));
            Assert.Equal(TimeSpan.Zero, ReminderStore.StepFor(RecurrenceUnit.None, 3));
        }

        [Fact]
        public void FiredOneShotIsLockedWhilePausedRecurringCanToggle()
        {
            // A disabled reminder with no recurrence counts as fired and can't be switched back
            // on. A disabled recurring one is only paused and stays toggleable.
            var fired = ReminderItem.FromModel(new Reminder { Id = "a", DueUtc = DateTime.UtcNow, Enabled = false });
            var paused = ReminderItem.FromModel(new Reminder { Id = "b", DueUtc = DateTime.UtcNow, Unit = RecurrenceUnit.Days, Interval = 2, Enabled = false });

            Assert.True(fired.Fired);
            Assert.False(fired.CanToggle);
            Assert.StartsWith("Fired at", fired.StatusText);
            Assert.True(paused.CanToggle);
            Assert.Equal("Paused", paused.StatusText);
            Assert.Equal("Every 2 days", paused.ScheduleText);
        }

        [Fact]
        public void StoreSavesLoadsRemovesAndReadsLegacyLines()
        {
            // ReminderStore works on a fixed file, so its current text is kept for the finally
            // block. Null means no file existed.
            string backup = File.Exists(ReminderStore.FilePath) ? File.ReadAllText(ReminderStore.FilePath) : null;
            try
            {
                var due = new DateTime(2026, 5, 1, 8, 30, 0, DateTimeKind.Utc);
                // The first message holds a tab and a newline, the separators of the stored line
                // format. The second reminder has an empty Id.
                ReminderStore.Save(new[]
                {
                    new Reminder { Id = "r1", DueUtc = due, Message = "water\tthe\nplants", Unit = RecurrenceUnit.Weeks, Interval = 1, Enabled = false },
                    new Reminder { Id = "", DueUtc = due, Message = "no id" }
                });
                // Appends two lines in the legacy layout, which has no recurrence or enabled
                // fields. The first has an id, ticks and a message that itself holds a tab. The
                // second has ticks that don't parse.
                File.AppendAllText(ReminderStore.FilePath, "old\t" + due.Ticks + "\tcall\tmum\n" + "bad\tnot-ticks\tx\n");

                var loaded = ReminderStore.Load();
                // Only r1 and old come back: the reminder with an empty Id and the line with
                // unreadable ticks are not returned.
                Assert.Equal(new[] { "r1", "old" }, loaded.Select(r => r.Id));
                var r1 = loaded[0];
                Assert.Equal(due, r1.DueUtc);
                // The tab and newline in the message are read back as spaces, so the message can't
                // break the line format.
                Assert.Equal("water the plants", r1.Message);
                Assert.Equal(RecurrenceUnit.Weeks, r1.Unit);
                Assert.False(r1.Enabled);
                var legacy = loaded[1];
                // In a legacy line everything after the ticks is message text, so its tab
                // survives. Legacy reminders load as one-shot and enabled.
                Assert.Equal("call\tmum", legacy.Message);
                Assert.False(legacy.IsRecurring);
                Assert.True(legacy.Enabled);

                // Remove works by id and is persisted, so a fresh Load sees only the legacy
                // reminder.
                ReminderStore.Remove(new[] { "r1" });
                Assert.Equal(new[] { "old" }, ReminderStore.Load().Select(r => r.Id));
            }
            finally
            {
                if (backup != null) File.WriteAllText(ReminderStore.FilePath, backup);
                else File.Delete(ReminderStore.FilePath);
            }
        }
    }

    /// <summary>
    /// CommandRegistry is used statically, so these tests read its fixed table of commands.
    /// </summary>
    public class CommandRegistryTests
    {
        [Fact]
        public void LookupFindsNamesAndAliasesInAnyCase()
        {
            var home = CommandRegistry.Lookup("home");
            // An alias resolves to the same command object as its name, with case ignored. Unknown
            // and null names give null instead of throwing.
            Assert.Same(home, CommandRegistry.Lookup("WELCOME"));
            Assert.Null(CommandRegistry.Lookup("nosuchcommand"));
            Assert.Null(CommandRegistry.Lookup(null));
            Assert.False(CommandRegistry.IsKnown(null));
        }

        [Fact]
        public void HelpTextListsPublicCommandsByCategoryAndOneCommandOnRequest()
        {
            // Full help groups commands under "--- Category ---" headings in a fixed order, shows
            // aliases in "(also: …)", and leaves out internal commands such as processcmdline.
            string full = CommandRegistry.GetHelpText();
            Assert.Contains("(also: welcome)", full);
            Assert.DoesNotContain("processcmdline", full);
            Assert.True(full.IndexOf("--- Navigation ---") < full.IndexOf("--- Email ---"));
            Assert.True(full.IndexOf("--- Email ---") < full.IndexOf("--- Browser ---"));

            // Help for one command shows its description and its category. An unknown name gives
            // text starting "Unknown command:", and an empty name falls back to the full help.
            string one = CommandRegistry.GetHelpText("createxek");
            Assert.Contains("compose", one);
            Assert.Contains("(category)", one);
            Assert.StartsWith("Unknown command: bogus", CommandRegistry.GetHelpText("bogus"));
            Assert.Equal(full, CommandRegistry.GetHelpText(""));
        }
    }

    public class SocialImportTests : IDisposable
    {
        /// <summary>
        /// A per-instance folder keeps each test's export and output files apart.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "calrorio-social-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Builds an export with a profile, three posts, the attachment file, one message thread
        /// with two messages, and a friends list with two names. Of the three posts, one has an
        /// attachment and one has neither text nor attachments.
        /// </summary>
        string MakeExport()
        {
            Directory.CreateDirectory(_dir);
            string zipPath = Path.Combine(_dir, "facebook-export.zip");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // The name is stored with escaped characters that the scan must turn into "José
                // Test".
                Add(zip, "profile_information/profile_information.json", "{\"profile_v2\":{\"name\":{\"full_name\":\"Jos\\u00c3\\u00a9 Test\"}}}");
                // The media uri is a path inside the zip; the later a.jpg entry is the file it
                // points to.
                Add(zip, "your_activity_across_facebook/posts/your_posts__check_ins__photos_and_videos_1.json",
                    "[{\"timestamp\":1600000000,\"data\":[{\"post\":\"Hello world\"}],\"attachments\":[{\"data\":[{\"media\":{\"uri\":\"your_activity_across_facebook/posts/media/a.jpg\"}}]}]}," +
                    "{\"timestamp\":1500000000,\"data\":[{\"post\":\"Older post\"}]}," +
                    "{\"timestamp\":1550000000}]");
                Add(zip, "your_activity_across_facebook/posts/media/a.jpg", "jpeg bytes");
                Add(zip, "your_activity_across_facebook/messages/inbox/ann_1/message_1.json",
                    "{\"title\":\"Ann\",\"messages\":[{\"sender_name\":\"Ann\",\"timestamp_ms\":1600000000000,\"content\":\"hi\"},{\"sender_name\":\"Me\",\"timestamp_ms\":1599999999000,\"content\":\"hey\"}]}");
                Add(zip, "connections/friends/your_friends.json", "{\"friends_v2\":[{\"name\":\"Ann\"},{\"name\":\"Bob\"}]}");
            }
            return zipPath;
        }

        static void Add(ZipArchive zip, string name, string text)
        {
            using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(text);
        }

        [Fact]
        public async Task ScanCountsWhatTheExportHolds()
        {
            string zip = MakeExport();
            var importer = new FacebookExportImporter();
            // CanHandle accepts the zip by its content before any scan.
            Assert.True(importer.CanHandle(zip));

            var manifest = await importer.ScanAsync(zip);
            Assert.Equal("José Test", manifest.AccountName);
            // All three posts are counted, including the one with no data.
            Assert.Equal(3, manifest.PostCount);
            Assert.Equal(1, manifest.MessageThreadCount);
            Assert.Equal(1, manifest.MediaFileCount);
            Assert.Equal(2, manifest.ContactCount);
            // The earliest date comes from the oldest post: 1500000000 seconds is 14 July 2017
            // UTC. Comparing the UTC date keeps the check independent of the machine's time zone.
            Assert.Equal(new DateTime(2017, 7, 14), manifest.EarliestDate.Value.ToUniversalTime().Date);
            // Categories are listed only for what the export holds, in this fixed order.
            Assert.Equal(new[] { "Posts", "Messages", "Media", "Contacts" }, manifest.AvailableCategories);
        }

        [Fact]
        public async Task ImportMakesPackagesWithTheirMediaAndSkipsEmptyPosts()
        {
            string zip = MakeExport();
            // Media is not among Categories, but ImportMedia is set, so attachments still come
            // across with their posts.
            var options = new ImportOptions { Categories = { "Posts", "Messages", "Contacts" }, DestinationPath = Path.Combine(_dir, "out"), ImportMedia = true };

            var result = await new FacebookExportImporter().ImportAsync(zip, options, null, CancellationToken.None);

            Assert.True(result.Success);
            // The post with no data counts as skipped, leaving two imported posts. Both messages
            // in the thread and both friends are imported.
            Assert.Equal(2, result.PostsImported);
            Assert.Equal(1, result.Skipped);
            Assert.Equal(2, result.MessagesImported);
            Assert.Equal(2, result.ContactsImported);
            Assert.Equal(1, result.MediaFilesExtracted);
            // PackageFiles maps a package ID to the files extracted for it. The attached post gets
            // the copied a.jpg, and the older post gets an empty list.
            var first = result.Packages.Single(p => p.Subject == "Hello world");
            string media = result.PackageFiles[first.ID].Single();
            Assert.Equal("jpeg bytes", File.ReadAllText(media));
            Assert.Empty(result.PackageFiles[result.Packages.Single(p => p.Subject == "Older post").ID]);
        }

        [Fact]
        public async Task OtherFilesAreNotTakenAndCancelStopsTheImport()
        {
            Directory.CreateDirectory(_dir);
            string notZip = Path.Combine(_dir, "notes.zip");
            File.WriteAllText(notZip, "not a zip");
            // CanHandle returns false, rather than throwing, for a file that isn't a zip and for a
            // path that doesn't exist.
            Assert.False(new FacebookExportImporter().CanHandle(notZip));
            Assert.False(new FacebookExportImporter().CanHandle(Path.Combine(_dir, "missing.zip")));

            string zip = MakeExport();
            var cts = new CancellationTokenSource();
            // The token is already cancelled before the call, so ImportAsync must throw.
            // ThrowsAnyAsync also accepts derived types such as TaskCanceledException.
            cts.Cancel();
            var options = new ImportOptions { Categories = { "Posts" }, DestinationPath = Path.Combine(_dir, "out") };
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new FacebookExportImporter().ImportAsync(zip, options, null, cts.Token));
        }
    }
}
