/*
 * Checks RpfViewerDataContext and its view models against a small archive that TestArchive writes
 * to a temp file. xUnit builds a new instance for each test, so every test gets its own archive
 * file, a fresh context and an empty list that collects each LoadedFile event; Dispose unloads the
 * context and then deletes the file. The tests load synchronously or with LoadAsync, then check
 * the listing, per-entry sizes and strings, summary totals with and without a filtered-out entry,
 * extraction of stored and deflated data, and the guard on ViewFileAction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LORVIVIO.ManagedRage;
using LORVIVIO.Rpf.Commands;
using LORVIVIO.Rpf.ViewModel;
using Xunit;

namespace LORVIVIO.Rpf.Tests
{
    public class RpfViewerTests : IDisposable
    {
        private readonly string _path = TestArchive.Write();
        private readonly RpfViewerDataContext _context = new RpfViewerDataContext();
        private readonly List<RpfLoadedEventArgs> _loaded = new List<RpfLoadedEventArgs>();

        public RpfViewerTests()
        {
            // The expected strings below, such as "131,072", use invariant comma grouping; the UI
            // culture is set to match before any test loads.
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            _context.LoadedFile += (sender, e) => _loaded.Add(e);
        }

        public void Dispose()
        {
            // Unloading comes before deleting, so the context has let go of the archive when the
            // file is removed.
            _context.Unload();
            File.Delete(_path);
        }

        private PackEntryViewModel Entry(string name)
        {
            // Single throws if a name matches no entry or more than one; the names in the test
            // archive are unique.
            return _context.AllEntries.Single(e => e.Name == name);
        }

        private void AssertListed()
        {
            Assert.Equal(_path, _loaded.Single().Path);
            Assert.True(_loaded.Single().Successful);
            Assert.True(_context.Loaded);
            // The table holds five entries, but the root directory at index 0 is not listed, which
            // leaves 4, counting the dir directory itself.
            Assert.Equal(4, _context.EntryCount);
            // Root children come first in table order, then dir's child. Root entries have an
            // empty Path, hence the leading slash in this joined form.
            Assert.Equal(
                new[] { "/a.txt File", "/dir Directory", "/x.ydr Resource", "dir/b.txt File" },
                _context.AllEntries.Select(e => e.Path + "/" + e.Name + " " + e.CategoryName));
        }

        [Fact]
        public void Load_ListsEntriesWithPathsAndCategories()
        {
            _context.Load(_path);

            AssertListed();
        }

        [Fact]
        public async Task LoadAsync_GivesTheSameResult()
        {
            await _context.LoadAsync(_path);

            AssertListed();
        }

        [Fact]
        public void Load_MissingPath_Throws()
        {
            // A missing file throws instead of raising LoadedFile with Successful false, unlike
            // the bad content in the next test.
            Assert.Throws<FileNotFoundException>(() => _context.Load(_path + ".missing"));
        }

        [Fact]
        public void Load_NotAPlainArchive_ReportsFailureWithNoEntries()
        {
            // Overwrites the valid archive with text, so Load finds no archive but still returns
            // normally.
            File.WriteAllText(_path, "not an archive");

            _context.Load(_path);

            Assert.False(_loaded.Single().Successful);
            Assert.False(_context.Loaded);
            Assert.Empty(_context.AllEntries);
        }

        [Fact]
        public void Unload_RemovesEntriesAndRaisesUnloadedFile()
        {
            int unloaded = 0;
            _context.UnloadedFile += (sender, e) => unloaded++;
            _context.Load(_path);

            _context.Unload();

            Assert.Equal(1, unloaded);
            Assert.False(_context.Loaded);
            Assert.Equal(0, _context.EntryCount);
        }

        [Fact]
        public void EntryDetails_GiveSizesRatioAndResourceOnlyStrings()
        {
            _context.Load(_path);

            PackEntryViewModel stored = Entry("a.txt");
            Assert.Equal((uint)TestArchive.Stored.Length, stored.Size);
            Assert.Equal(stored.Size, stored.Packed);
            // Ratio is Packed over Size as a percentage, so an entry stored as is gives 100.
            Assert.Equal(100f, stored.Ratio);
            Assert.Null(stored.VersionString);
            Assert.Null(stored.VirtualSizeString);

            PackEntryViewModel deflated = Entry("b.txt");
            Assert.Equal(2000u, deflated.Size);
            // 2000 repeated bytes deflate to well under 100 bytes. The ratio is then Packed / 2000
            // * 100, which is Packed / 20, checked to 3 decimal places.
            Assert.True(deflated.Packed < 100);
            Assert.Equal(deflated.Packed / 20f, deflated.Ratio, 3);

            PackEntryViewModel resource = Entry("x.ydr");
            Assert.Equal(64u, resource.Packed);
            // Packed is the 64-byte disk size, while Size adds the virtual and physical sizes:
            // 512-byte chunks times 256 for the one virtual page give 131,072, and 1,024-byte
            // chunks times 3 pages of 128 give 393,216.
            Assert.Equal(131072u + 393216u, resource.Size);
            // 37 is the virtual version 2 times 16 plus the physical version 5. The chunk counts
            // shown are page counts, 1 and 3, not chunk totals.
            Assert.Equal(37, resource.Version);
            Assert.Equal(
                new[] { "37", "131,072", "512", "1", "393,216", "1,024", "3" },
                new[]
                {
                    resource.VersionString, resource.VirtualSizeString, resource.VirtualChunkSizeString,
                    resource.VirtualChunkCountString, resource.PhysicalSizeString,
                    resource.PhysicalChunkSizeString, resource.PhysicalChunkCountString
                });
        }

        [Fact]
        public void Summary_CountsAndTotalsTheEntriesInTheFilter()
        {
            _context.Load(_path);
            PackFileViewModel pack = _context.PackFileViewModel;
            uint packed = Entry("b.txt").Packed;

            Assert.Equal(2, pack.FileCount);
            Assert.Equal(1, pack.ResourceCount);
            Assert.Equal(0, pack.UnknownCount);
            Assert.Equal(Packfile.etPlatform.PLATFORM_WIN32, pack.Platform);
            Assert.Equal(0x4E45504FUL, pack.EncryptionKey);
            Assert.Equal(512UL, pack.VirtualLeafSize);
            Assert.Equal(1024UL, pack.PhysicalLeafSize);
            // 526,306 is 18 + 2,000 for the two files plus 524,288 for the resource, and the
            // directories add nothing. The packed total is 18 + 64 = 82 plus the deflated length
            // of b.txt.
            Assert.Equal("Total: 526,306 bytes", pack.TotalSize);
            Assert.Equal("Total: " + (82 + packed) + " bytes", pack.TotalPacked);
            Assert.Equal("Total: 131,072 bytes", pack.TotalVirtualSize);
            Assert.Equal("Total: 393,216 bytes", pack.TotalPhysicalSize);
            Assert.Equal("Total: 1", pack.TotalVirtualChunkCount);
            Assert.Equal("Total: 3", pack.TotalPhysicalChunkCount);

            // Clearing the flag is enough on its own: the totals read right after it already leave
            // out the resource, giving 18 + 2,000 = 2,018 bytes.
            Entry("x.ydr").IncludedInFilter = false;

            Assert.Equal("Total: 2,018 bytes", pack.TotalSize);
            Assert.Equal("Total: " + (18 + packed) + " bytes", pack.TotalPacked);
            Assert.Equal("Total: 0 bytes", pack.TotalVirtualSize);
            Assert.Equal("Total: 0", pack.TotalPhysicalChunkCount);
        }

        [Fact]
        public void Extract_GivesBackTheStoredAndTheDeflatedBytes()
        {
            _context.Load(_path);
            PackFileViewModel pack = _context.PackFileViewModel;

            Assert.Equal(TestArchive.Stored, pack.ExtractEntryToByteArray(Entry("a.txt")));
            Assert.Equal(TestArchive.Deflated, pack.ExtractEntryToByteArray(Entry("b.txt")));
            // ExtractEntry gives the same bytes as a stream, compared here through ToArray.
            Assert.Equal(TestArchive.Deflated, pack.ExtractEntry(Entry("b.txt")).ToArray());
        }

        [Fact]
        public void ViewFileAction_CanExecuteOnlyForExactlyOneEntry()
        {
            _context.Load(_path);
            ViewFileAction action = new ViewFileAction(parameter => (IEnumerable<PackEntryViewModel>)parameter);

            // Take(1) passes one entry, which CanExecute accepts; two entries or none are refused.
            Assert.True(action.CanExecute(_context.AllEntries.Take(1)));
            Assert.False(action.CanExecute(_context.AllEntries.Take(2)));
            Assert.False(action.CanExecute(Enumerable.Empty<PackEntryViewModel>()));
        }
    }
}
