/*
 * Tests the screensaver's start-up path: parsing /panels arguments into a case-insensitive set,
 * reading the data file from local application data, and assigning panels and data lists to
 * screens. The static constructor points XDG_DATA_HOME at a fresh temp folder before the reader
 * builds its path. Dispose deletes that folder after each test, so the next test starts with no
 * file. Private members are reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace WelveZa.Tests
{
    public class ScreensaverStartTests : IDisposable
    {
        // Under Mono, LocalApplicationData is $XDG_DATA_HOME; it is set before the reader's path is built.
        static readonly string DataHome = Path.Combine(Path.GetTempPath(), "welveza-" + Guid.NewGuid().ToString("N"));
        static readonly string DataFile = Path.Combine(DataHome, "Mitaren", "Screensaver", "data.json");
        static ScreensaverStartTests() { Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome); }

        const string TwoLists = @"{""WrittenAt"":""2026-01-01T10:00:00"",""Lists"":[
            {""Id"":""email"",""Label"":""Unread"",""TotalCount"":7,""Items"":[{""Title"":""Hello"",""Subtitle"":""from Ann""}]},
            {""Id"":""searches"",""TotalCount"":0,""Items"":[]}]}";

        static void WriteData(string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
            File.WriteAllText(DataFile, json);
        }

        public void Dispose() { if (Directory.Exists(DataHome)) Directory.Delete(DataHome, true); }

        static HashSet<string> ParsePanels(params string[] args) =>
            (HashSet<string>)typeof(ScreensaverForm).Assembly.GetType("WelveZa.Program")
                .GetMethod("ParsePanels", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { args });

        [Fact]
        public void ParsePanels_CollectsLabelsOfEveryPanelsArgument()
        {
            // Switches match regardless of case, and labels are split on commas, trimmed and
            // lowercased, with empty ones dropped. Every /panels argument adds to one set, and /s
            // contributes nothing.
            var panels = ParsePanels("/s", "/panels:Time, NEWS,,", "/PANELS:status");
            Assert.Equal(new[] { "news", "status", "time" }, new SortedSet<string>(panels));
            Assert.Contains("TIME", panels);
            Assert.Empty(ParsePanels("/s"));
        }

        [Fact]
        public void ReadDataFile_ReadsListsFromLocalApplicationData()
        {
            // With no file present, the reader returns null.
            Assert.Null(ScreensaverDataReader.ReadDataFile());

            WriteData(TwoLists);
            var payload = ScreensaverDataReader.ReadDataFile();
            Assert.Equal(2, payload.Lists.Count);
            Assert.Equal("Unread", payload.Lists[0].Label);
            Assert.Equal(7, payload.Lists[0].TotalCount);
            Assert.Equal("from Ann", payload.Lists[0].Items[0].Subtitle);

            WriteData("{ not json");
            // Unparsable JSON also gives null rather than an exception.
            Assert.Null(ScreensaverDataReader.ReadDataFile());
        }

        /// <summary>
        /// Builds a form for the given panels and reads its private per-screen lists of panel
        /// names, disposing the form once they are read.
        /// </summary>
        static List<string>[] AssignedPanels(HashSet<string> panels)
        {
            using (var form = new ScreensaverForm(panels))
                return (List<string>[])typeof(ScreensaverForm)
                    .GetField("_screenContent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void ScreensaverForm_AssignsKnownPanelsAndEveryDataList()
        {
            WriteData(TwoLists);
            // Xvfb has one screen, so every panel lands on it, in the form's order.
            var screens = AssignedPanels(ParsePanels("/s", "/panels:weather,news,clock,status,time"));
            // The unknown name "clock" is dropped. Each data list in the file appears as
            // "datalist:" plus its index, placed between status and news.
            Assert.Equal(new[] { "time", "status", "datalist:0", "datalist:1", "news", "weather" }, Assert.Single(screens));

            // Data lists come from the file whatever the panel set says.
            Assert.Equal(new[] { "datalist:0", "datalist:1" }, Assert.Single(AssignedPanels(ParsePanels("/s"))));
        }
    }
}
