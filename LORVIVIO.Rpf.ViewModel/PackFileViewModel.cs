using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor;
using LORVIVIO.Editor.View;
using LORVIVIO.ManagedRage;
using LORVIVIO.Rpf.ViewModel.Resources;

namespace LORVIVIO.Rpf.ViewModel
{
    /// <summary>
    /// Main view model for a packfile object.
    /// </summary>
    public class PackFileViewModel : NotifyPropertyChangedBase
    {
        #region Fields
        /// <summary>
        /// Names for each of the category enumeration values.
        /// </summary>
        private static Dictionary<PackEntryCategory, string> _categoryNames =
            Categories();

        /// <summary>
        /// The entries that are in this pack file.
        /// </summary>
        private List<PackEntryViewModel> _entries;

        /// <summary>
        /// The number of file objects that are included in the current filter.
        /// </summary>
        private int _filteredFileCount;

        /// <summary>
        /// The number of resource objects that are included in the current filter.
        /// </summary>
        private int _filteredResourceCount;

        /// <summary>
        /// The number of unknown objects that are included in the current filter.
        /// </summary>
        private int _filteredUnknownCount;

        /// <summary>
        /// The flag that indicates if a highlight search should be done in a case sensitive way or
        /// not.
        /// </summary>
        private bool _highlightCaseSensitive;

        /// <summary>
        /// The currently searched for text by the highlighter.
        /// </summary>
        private string _highlightText;

        /// <summary>
        /// Whether the currently loaded pack file has been successfully loaded or not.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// The managed pack file that represents the loaded pack file on disk.
        /// </summary>
        private Packfile _pack;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PackFileViewModel"/> class.
        /// </summary>
        public PackFileViewModel()
        {
            _entries = new List<PackEntryViewModel>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a static dictionary of all the category name.
        /// </summary>
        public static Dictionary<PackEntryCategory, string> CategoryNames
        {
            get { return _categoryNames; }
        }

        /// <summary>
        /// Gets the entries that are in this pack file.
        /// </summary>
        public List<PackEntryViewModel> Entries
        {
            get { return _entries; }
            private set
            {
                SetProperty(ref _entries, value, "Entries");
            }
        }

        /// <summary>
        /// Gets the number of file objects that this pack file consists of.
        /// </summary>
        public int FileCount
        {
            get
            {
                return
                    (from e in _entries where e.Category == PackEntryCategory.File select e).Count();
            }
        }

        /// <summary>
        /// Gets or sets the number of file objects that are included in the current filter.
        /// </summary>
        public int FilteredFileCount
        {
            get { return _filteredFileCount; }
            set
            {
                SetProperty(ref _filteredFileCount, value, "FilteredFileCount");
            }
        }

        /// <summary>
        /// Gets or sets the number of resource objects that are included in the current filter.
        /// </summary>
        public int FilteredResourceCount
        {
            get { return _filteredResourceCount; }
            set
            {
                SetProperty(ref _filteredResourceCount, value, "FilteredResourceCount");
            }
        }

        /// <summary>
        /// Gets or sets the number of unkown objects that are included in the current filter.
        /// </summary>
        public int FilteredUnknownCount
        {
            get { return _filteredUnknownCount; }
            set
            {
                SetProperty(ref _filteredUnknownCount, value, "FilteredUnknownCount");
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether highlight searching is case sensitive or not.
        /// </summary>
        public bool HighlightCaseSensitive
        {
            get { return _highlightCaseSensitive; }
            set
            {
                SetProperty(ref _highlightCaseSensitive, value, "HighlightCaseSensitive");
            }
        }

        /// <summary>
        /// Gets or sets the text that is currently searched for by the highlighter.
        /// </summary>
        public string HighlightText
        {
            get { return _highlightText; }
            set
            {
                SetProperty(ref _highlightText, value, "HighlightText");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the packfile has been successfully loaded.
        /// </summary>
        public bool Loaded
        {
            get { return _loaded; }
        }

        /// <summary>
        /// Gets the amount of bytes that take from the physical leaf.
        /// </summary>
        public ulong PhysicalLeafSize
        {
            get
            {
                if (_pack == null)
                {
                    return 0;
                }

                return _pack.PhysicalLeafSize;
            }
        }

        /// <summary>
        /// Gets the encryption key for this pack file.
        /// </summary>
        public ulong EncryptionKey
        {
            get
            {
                if (_pack == null)
                {
                    return 0;
                }

                return _pack.EncryptionKey;
            }
        }

        /// <summary>
        /// Gets the platform that this packfile is in.
        /// </summary>
        public Packfile.etPlatform Platform
        {
            get
            {
                if (_pack == null)
                {
                    return default(Packfile.etPlatform);
                }

                return _pack.Platform;
            }
        }

        /// <summary>
        /// Gets the bitmap that is used for displaying what platform this packfile is for.
        /// </summary>
        public BitmapSource PlatformIcon
        {
            get
            {
                if (_pack == null)
                {
                    return null;
                }

                switch (_pack.Platform)
                {
                    case Packfile.etPlatform.PLATFORM_PSN:
                        return CommonIcons.Playstation;
                    case Packfile.etPlatform.PLATFORM_PS3:
                        return CommonIcons.Playstation;
                    case Packfile.etPlatform.PLATFORM_X360:
                        return CommonIcons.XBox;
                    case Packfile.etPlatform.PLATFORM_WIN32:
                        return CommonIcons.Windows;
                    case Packfile.etPlatform.PLATFORM_WINDURANGO:
                        return CommonIcons.Windows;
                    case Packfile.etPlatform.PLATFORM_DURANGO:
                        return CommonIcons.XBox;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Gets the number of resource objects that this pack file consists of.
        /// </summary>
        public int ResourceCount
        {
            get
            {
                if (_pack == null)
                {
                    return 0;
                }

                return
                    (
                    from e in _entries
                    where e.Category == PackEntryCategory.Resource
                    select e
                    ).Count();
            }
        }

        /// <summary>
        /// Gets the total size of the pack in bytes.
        /// </summary>
        public string TotalPacked
        {
            get
            {
                ulong totalSize = 0;

                if (_entries != null && _entries.Count != 0)
                {
                    foreach (PackEntryViewModel entry in _entries)
                    {
                        if (entry.IncludedInFilter)
                        {
                            totalSize += entry.Packed;
                        }
                    }
                }

                return String.Format(
                    CultureInfo.CurrentUICulture,
                    StringTable.TotalSizeDisplayString,
                    totalSize);
            }
        }

        /// <summary>
        /// Gets the total number of physical chunks contained inside of all the entries in this
        /// pack file, only resource type entries.
        /// </summary>
        public string TotalPhysicalChunkCount
        {
            get
            {
                ulong total = 0;

                if (_entries != null && _entries.Count != 0)
                {
                    foreach (PackEntryViewModel entry in _entries)
                    {
                        if (entry.IncludedInFilter)
                        {
                            total += entry.PhysicalChunkCount;
                        }
                    }
                }

                return String.Format(
                    CultureInfo.CurrentUICulture,
                    StringTable.TotalCountDisplayString,
                    total);
            }
        }

        /// <summary>
        /// Gets the total size of all the entries in this pack file when they are in their
        /// physically unpacked state, resource type only.
        /// </summary>
        public string TotalPhysicalSize
        {
            get
            {
                ulong physicalTotal = 0;

                if (_entries != null && _entries.Count != 0)
                {
                    foreach (PackEntryViewModel entry in _entries)
                    {
                        if (entry.IncludedInFilter)
                        {
                            physicalTotal += entry.PhysicalSize;
                        }
                    }
                }

                return String.Format(
                    CultureInfo.CurrentUICulture,
                    StringTable.TotalSizeDisplayString,
                    physicalTotal);
            }
        }

        /// <summary>
        /// Gets the total unpacked size of all the entries in this pack file.
        /// </summary>
        public string TotalSize
        {
            get
            {
                ulong totalSize = 0;

                if (_entries != null && _entries.Count != 0)
                {
                    foreach (PackEntryViewModel entry in _entries)
                    {
                        if (entry.IncludedInFilter)
                        {
                            totalSize += entry.Size;
                        }
                    }
                }

                return String.Format(
                    CultureInfo.CurrentUICulture,
                    StringTable.TotalSizeDisplayString, totalSize);
            }
        }

        /// <summary>
        /// Gets the total number of virtual chunks contained inside of all the entries in this
        /// pack file, only resource type entries.
        /// </summary>
        public string TotalVirtualChunkCount
        {
            get
            {
                ulong total = 0;

                if (_entries != null && _entries.Count != 0)
                {
                    foreach (PackEntryViewModel entry in _entries)
                    {
                        if (entry.IncludedInFilter)
                        {
                            total += entry.VirtualChunkCount;
                        }
                    }
                }

                return String.Format(
                    CultureInfo.CurrentUICulture,
                    StringTable.TotalCountDisplayString,
                    total);
            }
        }

        /// <summary>
        /// Gets the total size of all the entries in this pack file when they are in their
        /// virtually unpacked state, resource type only.
        /// </summary>
        public string TotalVirtualSize
        {
            get
            {
                ulong virtualTotal = 0;

                if (_entries != null && _entries.Count != 0)
                {
                    foreach (PackEntryViewModel entry in _entries)
                    {
                        if (entry.IncludedInFilter)
                        {
                            virtualTotal += entry.VirtualSize;
                        }
                    }
                }

                return String.Format(
                    CultureInfo.CurrentUICulture,
                    StringTable.TotalSizeDisplayString,
                    virtualTotal);
            }
        }

        /// <summary>
        /// Gets the number of unknown objects that this pack file consists of.
        /// </summary>
        public int UnknownCount
        {
            get
            {
                if (_pack == null)
                {
                    return 0;
                }

                return
                    (
                    from e in _entries
                    where e.Category == PackEntryCategory.Unknown
                    select e
                    ).Count();
            }
        }

        /// <summary>
        /// Gets the amount of bytes that take from the virtual leaf.
        /// </summary>
        public ulong VirtualLeafSize
        {
            get
            {
                if (_pack == null)
                {
                    return 0;
                }

                return _pack.VirtualLeafSize;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Extracts a RPF packfile entry into a memory stream object.
        /// </summary>
        /// <param name="entry">
        /// The entry that is to be extracted.
        /// </param>
        /// <returns>
        /// A memory stream object reprsenting the extracted data.
        /// </returns>
        public MemoryStream ExtractEntry(PackEntryViewModel entry)
        {
            byte[] data = _pack.Extract(Path.Combine(entry.Path, entry.Name));
            MemoryStream stream = new MemoryStream();

            if (data != null)
            {
                stream = new MemoryStream(data);
            }

            return stream;
        }

        /// <summary>
        /// Extracts a RPF packfile entry into a byte array.
        /// </summary>
        /// <param name="entry">
        /// The entry that is to be extracted.
        /// </param>
        /// <returns>
        /// A byte array representing the extracted data.
        /// </returns>
        public byte[] ExtractEntryToByteArray(PackEntryViewModel entry)
        {
            return _pack.Extract(Path.Combine(entry.Path, entry.Name));
        }

        /// <summary>
        /// Method to call when the totals need to be recalculated.
        /// </summary>
        public void OnTotalsChanged()
        {
            NotifyPropertyChanged("TotalSize", "TotalPacked", "TotalVirtualSize",
                "TotalPhysicalSize", "TotalVirtualChunkCount", "TotalPhysicalChunkCount");
        }

        /// <summary>
        /// Loads a pack file at a path.
        /// </summary>
        /// <param name="path">
        /// The path that the pack file exists at on the local file system.
        /// </param>
        /// <returns>
        /// True if loading was successful; otherwise false.
        /// </returns>
        internal bool LoadPackFile(string path)
        {
            UnloadPackFile();

            if (!File.Exists(path))
            {
                throw new FileNotFoundException(
                    "Unable to create a packfile view model from a path that doesn't exist."
                );
            }

            _pack = new Packfile();

            try
            {
                _loaded = _pack.Load(path);
                List<PackEntryViewModel> entries = new List<PackEntryViewModel>();

                if (_loaded)
                {
                    foreach (PackEntry entry in _pack.Entries)
                    {
                        entries.Add(new PackEntryViewModel(entry, this));
                    }
                }

                Entries = entries;
                OnPackFileChanged();
                OnTotalsChanged();
                return _loaded;
            }
            catch (Exception)
            {
                UnloadPackFile();
                return false;
            }
        }

        /// <summary>
        /// Loads a pack file at a path.
        /// </summary>
        /// <param name="path">
        /// The path that the pack file exists at on the local file system.
        /// </param>
        /// <returns>
        /// True if loading was successful; otherwise false.
        /// </returns>
        internal async Task<bool> LoadPackFileAsync(string path)
        {
            UnloadPackFile();

            if (!File.Exists(path))
            {
                throw new FileNotFoundException(
                    "Unable to create a packfile view model from a path that doesn't exist."
                );
            }

            _pack = new Packfile();

            try
            {
                await Task.Factory.StartNew(() => LoadAndSetLoaded(_pack, path));

                List<PackEntryViewModel> entries = new List<PackEntryViewModel>();

                if (_loaded)
                {
                    foreach (PackEntry entry in _pack.Entries)
                    {
                        entries.Add(new PackEntryViewModel(entry, this));
                    }
                }

                Entries = entries;
                OnPackFileChanged();
                OnTotalsChanged();
                return _loaded;
            }
            catch (Exception)
            {
                UnloadPackFile();
                return false;
            }
        }

        /// <summary>
        /// Clear down any loaded pack file.
        /// </summary>
        internal void UnloadPackFile()
        {
            foreach (PackEntryViewModel entry in _entries)
            {
                entry.UnloadPackEntry();
            }

            Entries = new List<PackEntryViewModel>();
            _loaded = false;

            if (_pack != null)
            {
                using (_pack)
                {
                }

                _pack = null;
            }

            OnPackFileChanged();
            OnTotalsChanged();
        }
        #endregion

        #region Privates
        /// <summary>
        /// Generates the names for each of the category enumeration values.
        /// </summary>
        private static Dictionary<PackEntryCategory, string> Categories()
        {
            Dictionary<PackEntryCategory, string> categoryNames =
                new Dictionary<PackEntryCategory, string>();

            categoryNames[PackEntryCategory.Directory] = "Directory";
            categoryNames[PackEntryCategory.File] = "File";
            categoryNames[PackEntryCategory.Resource] = "Resource";
            categoryNames[PackEntryCategory.Unknown] = "Unknown";
            return categoryNames;
        }

        /// <summary>
        /// Loads the packfile and sets whether it loaded; LoadPackFileAsync runs this on a task.
        /// </summary>
        /// <param name="packfile">
        /// The packfile to run the load against.
        /// </param>
        /// <param name="path">
        /// The location of the packfile.
        /// </param>
        private void LoadAndSetLoaded(Packfile packfile, string path)
        {
            _loaded = packfile.Load(path);
        }

        /// <summary>
        /// Method to call when the pack file has changed.
        /// </summary>
        private void OnPackFileChanged()
        {
            NotifyPropertyChanged("Platform", "PlatformIcon", "VirtualLeafSize",
                "PhysicalLeafSize", "EncryptionKey", "Loaded", "FileCount", "ResourceCount",
                    "UnknownCount");
        }
        #endregion

    } // LORVIVIO.Rpf.ViewModel.PackFileViewModel {Class}
} // LORVIVIO.Rpf.ViewModel {Namespace}
