namespace LORVIVIO.Rpf.ViewModel
{
    /// <summary>
    /// Enumerates all of the possible entry categories.
    /// </summary>
    public enum PackEntryCategory
    {
        /// <summary>
        /// First member, so zero and uninitialised values read as Unknown.
        /// </summary>
        Unknown,
        Directory,
        File,
        Resource
    }
} // LORVIVIO.Rpf.ViewModel
