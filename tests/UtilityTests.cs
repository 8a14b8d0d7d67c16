/*
 * Tests list helpers, an XML key-value list, native registry access, CRC-32 checksums and assembly
 * discovery. Each class stands alone. WinRegistryTests creates a uniquely named key under the
 * current user before each test and deletes its whole tree afterwards. AssembliesTests changes
 * static settings and resets private cached fields through reflection, so the order of its steps
 * matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Ionic.Utils.Zip;
using Microsoft.Win32;
using Tortador.Library.Utility;
using Tortador.Taldeto.OutlookDesktop;
using Xunit;

namespace Tests
{
    public class ListExTests
    {
        static readonly Comparison<int> Cmp = (a, b) => a.CompareTo(b);

        [Fact]
        public void DistinctKeepsTheFirstOfEachInOrderAndNullGivesANewList()
        {
            // First occurrences keep their order, so 3,1,3,2,1 becomes 3,1,2; a null input gives
            // an empty list, and a case-insensitive comparison merges a and A.
            Assert.Equal(new[] { 3, 1, 2 }, ListEx.Distinct(new List<int> { 3, 1, 3, 2, 1 }));
            Assert.Empty(ListEx.Distinct<int>(null));
            Assert.Equal(new[] { "a", "b" }, ListEx.Distinct(new List<string> { "a", "A", "b" }, StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void AddRangeDistinctDropsKeysInTheListTheRangeAndAPassedMap()
        {
            var list = new List<string> { "ab" };
            // The key function lowercases, so AB clashes with ab already in the list and CD with
            // cd; the returned key map carries these keys into the next call.
            var map = ListEx.AddRangeDistinct(list, new[] { "AB", "cd", "CD" }, s => s.ToLower(), null);
            // With the map passed in, CD is dropped again and only ef is added.
            ListEx.AddRangeDistinct(list, new[] { "CD", "ef" }, s => s.ToLower(), map);
            Assert.Equal(new[] { "ab", "cd", "ef" }, list);
            // DistinctHash keeps the first item for each key, so the later A is dropped.
            Assert.Equal(new[] { "a", "b" }, ListEx.DistinctHash(new List<string> { "a", "b", "A" }, s => s.ToLower()));
        }

        [Fact]
        public void SubtractIntersectAndUnion()
        {
            // Subtract removes items found in the second list and keeps duplicates of the rest.
            Assert.Equal(new[] { 1, 2, 2 }, ListEx.Subtract(new List<int> { 1, 2, 2, 3 }, new List<int> { 3 }));
            Assert.Equal(new[] { 2, 3 }, ListEx.Intersect(new List<int> { 1, 2, 3 }, new List<int> { 2, 3, 4 }, Cmp));
            var list2 = new List<int> { 2, 3 };
            // Union adds the first list's missing items to the second and returns that same list,
            // so 2,3 becomes 2,3,1.
            Assert.Same(list2, ListEx.Union(new List<int> { 1, 2 }, list2));
            Assert.Equal(new[] { 2, 3, 1 }, list2);
        }

        [Fact]
        public void SplitsLeaveAShortLastChunkAndRejectSizeZero()
        {
            var ten = Enumerable.Range(1, 10).ToList();
            // Ten items in chunks of 4 give sizes 4,4,2; eight items divide exactly into two
            // chunks with no empty third.
            Assert.Equal(new[] { 4, 4, 2 }, ListEx.SplitIntoRangeLists(ten, 4).Select(l => l.Count));
            Assert.Equal(new[] { 4, 4, 2 }, ListEx.SplitIntoRanges(ten, 4).Select(a => a.Length));
            Assert.Equal(2, ListEx.SplitIntoRanges(ten.Take(8).ToList(), 4).Length);
            Assert.Throws<ArgumentOutOfRangeException>(() => ListEx.SplitIntoRangeLists(ten, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => ListEx.SplitIntoRanges(ten, 0));
        }

        [Fact]
        public void ToStringQuotesItemsWritesNullAndKeepsTheDelimiterAfterALeadingEmptyItem()
        {
            var items = new List<string> { "", "b", null };
            // A leading empty string still gets its delimiter and null prints as null; with a
            // quote string every item, null included, is wrapped.
            Assert.Equal(",b,null", ListEx.ToString(items, ","));
            Assert.Equal("'','b','null'", ListEx.ToString(items, ",", "'"));
            Assert.Equal("", ListEx.ToString(new List<string>(), ","));
        }

        [Fact]
        public void ConvertIfAndConvertDistinct()
        {
            // Only items passing the predicate are converted, in their original order.
            Assert.Equal(new[] { "2", "4" }, ListEx.ConvertIf(new[] { 1, 2, 3, 4 }, i => i.ToString(), i => i % 2 == 0));
            Assert.Empty(ListEx.ConvertIf<int, string>(null, i => "", i => true));
            // Converted values are deduplicated: parities 1,0,1,0 leave 1,0.
            Assert.Equal(new[] { 1, 0 }, ListEx.ConvertDistinct(new List<int> { 1, 2, 3, 4 }, i => i % 2));
        }

        [Fact]
        public void MinMaxAndEmptyGivesNull()
        {
            // Key holds the smallest item by the selector and Value the largest.
            var p = ListEx.MinMax(new List<string> { "b", "c", "a" }, s => s);
            Assert.Equal("a c", p.Key + " " + p.Value);
            Assert.Null(ListEx.MinMax(new List<string>(), s => s));
        }

        [Fact]
        public void RemoveIfRemovesEveryMatchAndTellsWhetherAnyWasRemoved()
        {
            var list = new List<int> { 1, 2, 2, 3 };
            // Every match is removed and the result reports whether any was, so a second call
            // returns false.
            Assert.True(ListEx.RemoveIf(list, i => i == 2));
            Assert.Equal(new[] { 1, 3 }, list);
            Assert.False(ListEx.RemoveIf(list, i => i == 2));
        }

        [Fact]
        public void AreEqualComparesInOrder()
        {
            Assert.True(ListEx.AreEqual(new List<int> { 1, 2 }, new List<int> { 1, 2 }, Cmp));
            Assert.False(ListEx.AreEqual(new List<int> { 1, 2 }, new List<int> { 2, 1 }, Cmp));
            // Lists of different length are unequal even when the shorter one is a prefix of the
            // longer.
            Assert.False(ListEx.AreEqual(new List<int> { 1 }, new List<int> { 1, 1 }, Cmp));
        }
    }

    public class StringPairListTests
    {
        [Fact]
        public void XmlRoundTripKeepsOrderDuplicateKeysAndMarkup()
        {
            // Duplicate keys, an ampersand and angle brackets must survive XML escaping and come
            // back in the same order.
            var list = new StringPairList { { "email", "a&b@x.example" }, { "email", "<c>" }, { "size", "10" } };
            var stream = new MemoryStream();
            list.Serialize(stream);
            // Each value is written as element text, with its key held in a key attribute.
            Assert.Contains(" key=\"size\">10</", Encoding.UTF8.GetString(stream.ToArray()));
            // Rewinding is needed because Serialize leaves the position at the end of the stream.
            stream.Position = 0;
            var back = StringPairList.Deserialize(stream);
            Assert.Equal(list.Select(p => p.Key + "=" + p.Value), back.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class WinRegistryTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID suffix keeps separate runs from sharing a key.
        /// </summary>
        readonly string key = @"Software\WelvaTraTests" + Guid.NewGuid().ToString("N");
        readonly uint hkcu = WinRegistry.HKEY_CURRENT_USER;

        public WinRegistryTests() => Registry.CurrentUser.CreateSubKey(key + @"\Child").Close();

        /// <summary>
        /// Passing false keeps cleanup from throwing if the key is already gone.
        /// </summary>
        public void Dispose() => Registry.CurrentUser.DeleteSubKeyTree(key, false);

        [Fact]
        public void WriteReadAndDeleteAStringValue()
        {
            // Writes and reads both use the 32-bit registry view, so they address the same key.
            WinRegistry.writeString(hkcu, key, "BaseUrl", "https://crm.example/", WinRegistry.KEY_WOW64_32KEY);
            Assert.Equal("https://crm.example/", WinRegistry.readString(hkcu, key, "BaseUrl", WinRegistry.KEY_WOW64_32KEY));
            WinRegistry.deleteValue(hkcu, key, "BaseUrl");
            // Once deleted, the value reads as null, but reading from a key that does not exist
            // gives an empty string.
            Assert.Null(WinRegistry.readString(hkcu, key, "BaseUrl", WinRegistry.KEY_WOW64_32KEY));
            Assert.Equal("", WinRegistry.readString(hkcu, key + @"\Missing", "BaseUrl", WinRegistry.KEY_WOW64_32KEY));
        }

        [Fact]
        public void DeleteKeyRemovesTheChildAndWritingToAMissingKeyThrows()
        {
            WinRegistry.deleteKey(hkcu, key, "Child");
            Assert.Null(Registry.CurrentUser.OpenSubKey(key + @"\Child"));
            // With Child gone, writing to it is asserted to throw NullReferenceException rather
            // than create the key.
            Assert.Throws<NullReferenceException>(() => WinRegistry.writeString(hkcu, key + @"\Child", "a", "b", 0));
        }

        [Fact]
        public void OtherRootsAreRejected() =>
            Assert.Throws<ArgumentException>(() => WinRegistry.readString(0x80000003, key, "a", 0));
    }

    public class CRC32Tests
    {
        [Fact]
        public void CheckValueOf123456789()
        {
            // The ASCII digits 1 to 9 give the standard CRC-32 check value, and an empty stream
            // gives 0.
            Assert.Equal(0xCBF43926u, new CRC32().GetCrc32(new MemoryStream(Encoding.ASCII.GetBytes("123456789"))));
            Assert.Equal(0u, new CRC32().GetCrc32(new MemoryStream()));
        }

        [Fact]
        public void CopiesAndCountsAStreamLongerThanOneBuffer()
        {
            // 20000 bytes in a repeating pattern below 251, more than one read buffer long.
            var data = Enumerable.Range(0, 20000).Select(i => (byte)((i * 7 + 3) % 251)).ToArray();
            var crc = new CRC32();
            var copy = new MemoryStream();
            // The copy must match the input byte for byte, and TotalBytesRead must equal the full
            // length.
            Assert.Equal(0xAB846D26u, crc.GetCrc32AndCopy(new MemoryStream(data), copy));
            Assert.Equal(data, copy.ToArray());
            Assert.Equal(20000, crc.TotalBytesRead);
        }
    }

    public class AssembliesTests
    {
        [Fact]
        public void AdditionalModulesAreMatchedByFileNameUnknownOnesSkippedAndTheBaseModuleRegisteredOnce()
        {
            // Every optional loading switch is turned off so that only the additional modules
            // decide the result.
            Assemblies.LoadConnections = Assemblies.LoadCrmConnections = Assemblies.LoadTaldetoUi = Assemblies.LoadEcontrol = false;
            Assemblies.LoadAllPolicies = false;
            // WELVATRA.dll is expected to resolve to the assembly that holds TaldetoGlobal, while
            // the unknown module is skipped without error.
            Assemblies.AdditionalModules = new List<string> { "WELVATRA.dll", "No.Such.Module.dll" };
            var found = Assemblies.GetRegisteredAssemblies();
            Assert.Equal(new[] { typeof(TaldetoGlobal).Assembly }, found);
            Assemblies.AdditionalModules = null;
            // The result is cached, so clearing AdditionalModules still returns the same list
            // instance.
            Assert.Same(found, Assemblies.GetRegisteredAssemblies());

            // The base module beside the tests, listed by both the policy branch and e-control loading.
            var module = Path.Combine(Path.GetDirectoryName(typeof(AssembliesTests).Assembly.Location), "Tortador.Taldeto.Modules.dll");
            // Overwriting is allowed so that a copy left behind by an earlier run does not stop
            // the test.
            File.Copy(typeof(Assemblies).Assembly.Location, module, true);
            // Both private fields must be reset, or the next call would return the list cached
            // above.
            typeof(Assemblies).GetField("defaultsLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(Assemblies).GetField("registeredAssemblies", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assemblies.LoadEcontrol = true;
            // Registration must deduplicate and leave exactly one assembly; the finally block
            // removes the copy even if the assertion fails.
            try { Assert.Single(Assemblies.GetRegisteredAssemblies()); }
            finally { File.Delete(module); }
        }
    }
}
