using System.Collections.Generic;
using LORVIVIO.Editor;
using LORVIVIO.Rpf.ViewModel;

namespace LORVIVIO.Rpf.Commands
{
    /// <summary>
    /// The base of the command actions that extract the selected pack entries.
    /// </summary>
    public abstract class ExtractionAction : CommandAction<IEnumerable<PackEntryViewModel>>
    {
        #region Constructors
        protected ExtractionAction(ParameterResolverDelegate<IEnumerable<PackEntryViewModel>> resolver)
            : base(resolver)
        { }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Extracts the entry to the destination file.
        /// </summary>
        /// <returns>
        /// True if the copy from the packfile to the destination was successful; otherwise, false.
        /// </returns>
        protected bool Extract(PackEntryViewModel entry, string destination)
        {
            return entry.Extract(destination);
        }
        #endregion Methods
    }
}
