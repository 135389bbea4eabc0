using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LORVIVIO.Editor;

namespace LORVIVIO.Rpf.ViewModel
{
    /// <summary>
    /// The data context used for loading a rpf file and viewing it's contents.
    /// </summary>
    public class RpfViewerDataContext : NotifyPropertyChangedBase
    {
        #region Fields
        private PackFileViewModel _packFileViewModel;
        #endregion // Fields

        #region Constructors
        public RpfViewerDataContext()
        {
            _packFileViewModel = new PackFileViewModel();
        }
        #endregion // Constructors

        #region Events
        public event EventHandler<RpfLoadedEventArgs> LoadedFile;

        public event EventHandler UnloadedFile;
        #endregion // Events

        #region Properties
        /// <summary>
        /// All of the entries in the pack file that has been loaded.
        /// </summary>
        public IEnumerable<PackEntryViewModel> AllEntries
        {
            get
            {
                // The constructor always sets a view model, but the null check keeps bindings
                // returning an empty list rather than failing.
                if (PackFileViewModel == null)
                    return Enumerable.Empty<PackEntryViewModel>();

                return PackFileViewModel.Entries;
            }
        }

        /// <summary>
        /// The total number of entries that have been loaded.
        /// </summary>
        public int EntryCount
        {
            get
            {
                // An empty or missing entry list counts as zero, never as an error.
                if (PackFileViewModel == null || PackFileViewModel.Entries == null)
                    return 0;

                return PackFileViewModel.Entries.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a pack file has been loaded and the internal
        /// structure has been populated.
        /// </summary>
        public bool Loaded
        {
            get
            {
                if (PackFileViewModel == null)
                    return false;

                return PackFileViewModel.Loaded;
            }
        }

        /// <summary>
        /// Gets or sets the active pack file view model.
        /// </summary>
        public PackFileViewModel PackFileViewModel
        {
            get { return _packFileViewModel; }
            private set
            {
                // Raises a change notification only for this property; AllEntries, EntryCount and
                // Loaded are not re-announced here.
                SetProperty(ref _packFileViewModel, value, "PackFileViewModel");
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Loads the specified rpf file. Unloading any loaded pack file.
        /// </summary>
        public void Load(string path)
        {
            // The event fires whether or not loading succeeded; listeners read the result from the
            // event args rather than from Loaded.
            bool result = _packFileViewModel.LoadPackFile(path);

            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null reference.
            EventHandler<RpfLoadedEventArgs> handler = LoadedFile;
            if (handler != null)
            {
                handler(this, new RpfLoadedEventArgs(path, result));
            }
        }

        /// <summary>
        /// Asynchronously loads the specified rpf file. Unloading any loaded pack file.
        /// </summary>
        public async Task LoadAsync(string path)
        {
            // Awaiting resumes on the caller's context when one exists, so LoadedFile handlers run
            // there, not on the loading thread.
            bool result = await _packFileViewModel.LoadPackFileAsync(path);

            EventHandler<RpfLoadedEventArgs> handler = LoadedFile;
            if (handler != null)
            {
                handler(this, new RpfLoadedEventArgs(path, result));
            }
        }

        /// <summary>
        /// Unloads the loaded pack file.
        /// </summary>
        public void Unload()
        {
            // UnloadedFile is raised after this call returns, whether or not anything was loaded.
            _packFileViewModel.UnloadPackFile();

            EventHandler handler = UnloadedFile;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion // Methods
    } // RpfViewerDataContext
} // LORVIVIO.Rpf.ViewModel
