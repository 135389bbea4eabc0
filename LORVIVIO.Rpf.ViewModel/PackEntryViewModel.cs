using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor;
using LORVIVIO.Editor.View;
using LORVIVIO.ManagedRage;
using LORVIVIO.Rpf.ViewModel.Resources;

namespace LORVIVIO.Rpf.ViewModel
{
    /// <summary>
    /// View model that represents a single pack entry instance in a packfile. Allows for the
    /// addition of some view model specific features like searching.
    /// </summary>
    public class PackEntryViewModel : NotifyPropertyChangedBase
    {
        #region Fields
        /// <summary>
        /// The category that this entry belongs to.
        /// </summary>
        private PackEntryCategory _category;

        /// <summary>
        /// The managed pack entry that represents the data
        /// </summary>
        private PackEntry _entry;

        /// <summary>
        /// Determines whether this entry matches the search filter.
        /// </summary>
        private bool _includedInFilter;

        /// <summary>
        /// The parent view model object.
        /// </summary>
        private PackFileViewModel _parent;

        /// <summary>
        /// The current index of the highlighter word.
        /// </summary>
        private int _searchHighlightIndex;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PackEntryViewModel"/> class.
        /// </summary>
        /// <param name="entry">
        /// The managed pack entry that this view model represents.
        /// </param>
        /// <param name="parent">
        /// The parent view model for this instance.
        /// </param>
        public PackEntryViewModel(PackEntry entry, PackFileViewModel parent)
        {
            if (entry == null)
            {
                throw new SmartArgumentNullException(() => entry);
            }

            _entry = entry;
            _parent = parent;
            _includedInFilter = true;
            _searchHighlightIndex = -1;

            if (_entry.IsResource)
            {
                _category = PackEntryCategory.Resource;
            }
            else if (_entry.IsFile)
            {
                _category = PackEntryCategory.File;
            }
            else if (_entry.IsDirectory)
            {
                _category = PackEntryCategory.Directory;
            }
            else
            {
                _category = PackEntryCategory.Unknown;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the category that this entry belongs to.
        /// </summary>
        public PackEntryCategory Category
        {
            get { return _category; }
        }

        /// <summary>
        /// Gets the name of the category that this entry belongs to.
        /// </summary>
        public string CategoryName
        {
            get { return PackFileViewModel.CategoryNames[_category]; }
        }

        /// <summary>
        /// Gets the icon that represents this pack entry.
        /// </summary>
        public BitmapSource IconBitmap
        {
            get
            {
                if (_entry == null)
                {
                    return CommonIcons.UnknownFile;
                }
                else if (_entry.IsResource)
                {
                    return CommonIcons.Resource;
                }
                else if (_entry.IsFile)
                {
                    return CommonIcons.BlankFile;
                }
                else if (_entry.IsDirectory)
                {
                    return CommonIcons.ClosedFolder;
                }
                else
                {
                    return CommonIcons.UnknownFile;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this entry is included by the current search
        /// filter or not.
        /// </summary>
        public bool IncludedInFilter
        {
            get { return _includedInFilter; }
            set { _includedInFilter = value; }
        }

        /// <summary>
        /// Gets the index of this entry in the packfile.
        /// </summary>
        public uint Index
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.Index;
            }
        }

        /// <summary>
        /// Gets the name of this entry in the packfile.
        /// </summary>
        public string Name
        {
            get
            {
                if (_entry == null)
                {
                    return null;
                }

                return _entry.Name;
            }
        }

        /// <summary>
        /// Gets the offset in the packfile at which this entry begins.
        /// </summary>
        public virtual uint Offset
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.FileOffset;
            }
        }

        /// <summary>
        /// Gets the amount of bytes that this entry takes up inside the packfile (compressed).
        /// </summary>
        public uint Packed
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.ConsumedSize;
            }
        }

        /// <summary>
        /// Gets the parent view model object.
        /// </summary>
        public PackFileViewModel Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Gets the virtual directory in the packfile that this entry resides in.
        /// </summary>
        public string Path
        {
            get
            {
                if (_entry == null)
                {
                    return null;
                }

                return _entry.Path;
            }
        }

        /// <summary>
        /// Gets the number of physical chunks that this entry is consists of.
        /// </summary>
        public ulong PhysicalChunkCount
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.PhysicalChunkCount;
            }
        }

        /// <summary>
        /// Gets the string representation of the number of physical chunks that this entry is
        /// consists of. Resource entries only.
        /// </summary>
        public string PhysicalChunkCountString
        {
            get
            {
                if (_entry == null)
                {
                    return null;
                }

                if (!_entry.IsResource)
                {
                    return null;
                }

                return _entry.PhysicalChunkCount.ToString("N0", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Gets the size of the physical chunks in this entry.
        /// </summary>
        public ulong PhysicalChunkSize
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.PhysicalChunkSize;
            }
        }

        /// <summary>
        /// Gets the string representation of the size of the physical chunks in this entry.
        /// Resource entries only.
        /// </summary>
        public string PhysicalChunkSizeString
        {
            get
            {
                if (_entry == null)
                {
                    return null;
                }

                if (!_entry.IsResource)
                {
                    return null;
                }

                return _entry.PhysicalChunkSize.ToString("N0", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Gets the amount of bytes that this entry takes up physically in RAM.
        /// </summary>
        public ulong PhysicalSize
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.PhysicalSize;
            }
        }

        /// <summary>
        /// Gets the string representation of the amount of bytes that this entry takes up
        /// physically in RAM. Resource entries only.
        /// </summary>
        public string PhysicalSizeString
        {
            get
            {
                if (_entry == null)
                {
                    return null;
                }

                if (!_entry.IsResource)
                {
                    return null;
                }

                return _entry.PhysicalSize.ToString("N0", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Gets the ratio that represents the compression level this pack entry has.
        /// </summary>
        public virtual float Ratio
        {
            get
            {
                float size = this.Size;
                float packed = this.Packed;

                if (size == 0 || packed == 0)
                {
                    return 0f;
                }

                return (packed / size) * 100f;
            }
        }

        /// <summary>
        /// Gets or sets the current index of the highlighter word.
        /// </summary>
        public int SearchHighlightIndex
        {
            get { return _searchHighlightIndex; }
            set
            {
                SetProperty(ref _searchHighlightIndex, value, "SearchHighlightIndex");
            }
        }

        /// <summary>
        /// Gets the uncompressed size of this entry in bytes.
        /// </summary>
        public uint Size
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.UncompressedSize;
            }
        }

        /// <summary>
        /// Gets the version of this entry in the packfile.
        /// </summary>
        public int Version
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.Version;
            }
        }

        /// <summary>
        /// Gets the string representation for the version for this entry, only if it's a resource
        /// type.
        /// </summary>
        public string VersionString
        {
            get
            {
                if (_entry == null)
                {
                    return null;
                }

                if (!_entry.IsResource)
                {
                    return null;
                }

                return _entry.Version.ToString("N0", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Gets the number of virtual chunks that this entry consists of.
        /// </summary>
        public ulong VirtualChunkCount
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.VirtualChunkCount;
            }
        }

        /// <summary>
        /// Gets the string representation of the number of virtual chunks that this entry consists
        /// of, only valid for resources.
        /// </summary>
        public string VirtualChunkCountString
        {
            get
            {
                if (_entry == null)
                {
                    return null;
                }

                if (!_entry.IsResource)
                {
                    return null;
                }

                return _entry.VirtualChunkCount.ToString("N0", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Gets the size of a virtual chunk in bytes.
        /// </summary>
        public ulong VirtualChunkSize
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.VirtualChunkSize;
            }
        }

        /// <summary>
        /// Gets the string representing the size of a virtual chunk in bytes, only valid for
        /// resource type entries.
        /// </summary>
        public string VirtualChunkSizeString
        {
            get
            {
                if (_entry == null)
                {
                    return null;
                }

                if (!_entry.IsResource)
                {
                    return null;
                }

                return _entry.VirtualChunkSize.ToString("N0", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Gets the amount of bytes that this entry takes up virtually in RAM.
        /// </summary>
        public ulong VirtualSize
        {
            get
            {
                if (_entry == null)
                {
                    return 0;
                }

                return _entry.VirtualSize;
            }
        }

        /// <summary>
        /// Gets the string representation of the amount of bytes that this entry takes up
        /// virtually in RAM. Resource entries only.
        /// </summary>
        public string VirtualSizeString
        {
            get
            {
                if (_entry == null)
                {
                    return null;
                }

                if (!_entry.IsResource)
                {
                    return null;
                }

                return _entry.VirtualSize.ToString("N0", CultureInfo.CurrentUICulture);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Extracts this entry to a destination location.
        /// </summary>
        /// <param name="destination">
        /// The file to extract this file to.
        /// </param>
        /// <returns>
        /// True if the copy from the packfile to the destination was successful; otherwise, false.
        /// </returns>
        internal bool Extract(string destination)
        {
            using (MemoryStream stream = _parent.ExtractEntry(this))
            {
                if (stream != null && stream.Length != 0)
                {
                    using (FileStream outputStream = File.Create(destination))
                    {
                        stream.WriteTo(outputStream);
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unloads the underlying pack entry again.
        /// </summary>
        internal void UnloadPackEntry()
        {
            if (_entry == null)
            {
                return;
            }

            using (_entry)
            {
            }

            _entry = null;
        }

        /// <summary>
        /// Action that is called when a packfile entry is to be opened in a suitable program for
        /// showing the data or playing the data.
        /// </summary>
        /// <returns>
        /// True if the extraction was successful; otherwise false.
        /// </returns>
        internal bool View()
        {
            string extractTarget = ExtractToTempLocation();

            if (extractTarget == null)
            {
                return false;
            }

            if (!File.Exists(extractTarget))
            {
                return false;
            }

            Process.Start(extractTarget);
            return true;
        }

        /// <summary>
        /// Extracts this entry to the systems temp folder location and returns the location where
        /// this entry has been extracted to.
        /// </summary>
        /// <returns>
        /// The location where this entry has been extracted to; if the extraction fails null is
        /// returned.
        /// </returns>
        private string ExtractToTempLocation()
        {
            string tempFolderLocation = System.IO.Path.GetFullPath(System.IO.Path.GetTempPath());
            string entryFileName = System.IO.Path.GetFileName(Name);
            if (String.IsNullOrEmpty(entryFileName))
            {
                return null;
            }

            string filename = System.IO.Path.GetFullPath(
                System.IO.Path.Combine(tempFolderLocation, "tmp_" + entryFileName));
            if (!String.Equals(
                System.IO.Path.GetDirectoryName(filename),
                tempFolderLocation.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            using (MemoryStream stream = _parent.ExtractEntry(this))
            {
                if (stream != null && stream.Length != 0)
                {
                    using (FileStream outputStream = File.Create(filename))
                    {
                        stream.WriteTo(outputStream);
                        return filename;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion
    } // LORVIVIO.Rpf.ViewModel.PackEntryViewModel {Class}
} // LORVIVIO.Rpf.ViewModel {Namespace}
