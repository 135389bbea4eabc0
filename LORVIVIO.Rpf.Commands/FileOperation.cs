namespace LORVIVIO.Rpf.Commands
{
    /// <summary>
    /// Specifies what file action to carry out.
    /// </summary>
    public enum FileOperation
    {
        /// <summary>
        /// Open.
        /// </summary>
        Open,

        /// <summary>
        /// Close.
        /// </summary>
        Close
    }
}
