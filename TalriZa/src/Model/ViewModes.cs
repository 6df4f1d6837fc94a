namespace TalriZa.Model
{
    /// <summary>
    /// View Modes
    /// </summary>
    public enum ViewModes
    {
        /// <summary>
        /// The printing
        /// </summary>
        Printing,
        /// <summary>
        /// The designing
        /// </summary>
        Designing,
        /// <summary>
        /// The viewing
        /// </summary>
        Viewing,
    }
}
