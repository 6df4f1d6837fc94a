namespace TalriZa.Model
{
    /// <summary>
    /// Page Types
    /// </summary>
    public enum PageTypes
    {
        /// <summary>
        /// The default
        /// </summary>
        Default,
        /// <summary>
        /// The custom
        /// </summary>
        Custom,
        /// <summary>
        /// The a5
        /// </summary>
        A5,
        /// <summary>
        /// The a4
        /// </summary>
        A4,
        /// <summary>
        /// The a3
        /// </summary>
        A3,
        /// <summary>
        /// The a2
        /// </summary>
        A2,
        /// <summary>
        /// The executive
        /// </summary>
        Executive,
        /// <summary>
        /// The legal
        /// </summary>
        Legal,
        /// <summary>
        /// The letter
        /// </summary>
        Letter,
        /// <summary>
        /// The tabloid
        /// </summary>
        Tabloid,
    }
}
