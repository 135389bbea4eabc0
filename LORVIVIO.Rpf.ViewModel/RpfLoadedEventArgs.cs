using System;

namespace LORVIVIO.Rpf.ViewModel
{
    /// <summary>
    /// Describes the RPF that has just been loaded.
    /// </summary>
    public class RpfLoadedEventArgs : EventArgs
    {
        #region Fields
        /// <summary>
        /// The relative path to the RPF that has been loaded
        /// </summary>
        private string _path;

        /// <summary>
        /// A bool indicating whether the RPF was successfully loaded.
        /// </summary>
        private bool _successful;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RpfLoadedEventArgs"/> class using the
        /// specified information.
        /// </summary>
        /// <param name="path">
        /// The relative path to the RPF that has been loaded.
        /// </param>
        /// <param name="successful">
        /// A bool indicating whether the RPF was successfully loaded.
        /// </param>
        public RpfLoadedEventArgs(string path, bool successful)
        {
            // The path is stored exactly as passed, with no null check, so handlers must allow for
            // a null path.
            _path = path;
            // Both fields are set only in this constructor, so the arguments stay the same while
            // the event passes from handler to handler.
            _successful = successful;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the relative path to the RPF that has been loaded.
        /// </summary>
        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Gets a bool indicating whether the RPF was successfully loaded.
        /// </summary>
        public bool Successful
        {
            // A false value still comes with the path, so a handler can report which RPF failed to
            // load.
            get { return _successful; }
        }
        #endregion Properties
    } // LORVIVIO.Rpf.ViewModel.RpfLoadedEventArgs {Class}
} // LORVIVIO.Rpf.ViewModel {Namespace}
