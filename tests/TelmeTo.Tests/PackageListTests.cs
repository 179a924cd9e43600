/*
 * Tests how the package list and the saved package order are read. An unreadable packagelist.xml
 * is renamed with a .bad suffix and an empty list is used in its place. SSPackageOrder saves IDs
 * and reads them back in order, and a missing or empty order reads as null. Apply sorts items
 * against a saved order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelmeTo.ServiceReference;
using Xunit;

namespace TelmeTo.Tests
{
    public class PackageListTests
    {
        [Fact]
        public void UnreadablePackageListIsDroppedForAnEmptyOne()
        {
            using (var dir = new TempDir())
            {
                string file = Path.Combine(dir.Path, "packagelist.xml");
                // The unclosed tag makes the file unreadable as XML.
                File.WriteAllText(file, "<SSPackageList");

                var read = SSPackageList.ReadPackageListFromXML(dir.Path);

                Assert.Empty(read.PackageListItems);
                Assert.False(File.Exists(file));
                // The bad file keeps its exact contents under the .bad name.
                Assert.Equal("<SSPackageList", File.ReadAllText(file + ".bad"));
            }
        }

        [Fact]
        public void SavedPackageOrderReadsBackInOrder()
        {
            using (var dir = new TempDir())
            {
                // IDs holding <, > and & survive the round trip, and the empty ID is left out.
                Assert.True(SSPackageOrder.SaveToDisk(dir.Path, new[] { "c<3>", "", "a&1", "b2" }));

                Assert.Equal(new[] { "c<3>", "a&1", "b2" }, SSPackageOrder.ReadFromDisk(dir.Path));
            }
        }

        [Fact]
        public void MissingOrEmptyOrderReadsAsNull()
        {
            using (var dir = new TempDir())
            {
                Assert.Null(SSPackageOrder.ReadFromDisk(dir.Path));
                SSPackageOrder.SaveToDisk(dir.Path, new string[0]);
                Assert.Null(SSPackageOrder.ReadFromDisk(dir.Path));
            }
        }

        [Fact]
        public void OrderPutsUnorderedNewestFirstThenOrderedByPosition()
        {
            var items = new List<Tuple<string, DateTime>>
            {
                Tuple.Create("a", new DateTime(2020, 1, 1)),
                Tuple.Create("new-old", new DateTime(2021, 1, 1)),
                Tuple.Create("b", new DateTime(2022, 1, 1)),
                Tuple.Create("new-recent", new DateTime(2023, 1, 1)),
            };

            // "new-old" and "new-recent" are not in the order, so they come first, newest date
            // first (2023 before 2021); then "b" and "a" follow by position, and the repeated "b"
            // still yields the item only once.
            var result = SSPackageOrder.Apply(items, new List<string> { "b", "a", "b" }, t => t.Item1, t => t.Item2);

            Assert.Equal(new[] { "new-recent", "new-old", "b", "a" }, result.Select(t => t.Item1));
            // A null order hands back the same list instance, not a copy.
            Assert.Same(items, SSPackageOrder.Apply(items, null, t => t.Item1, t => t.Item2));
        }
    }
}
