namespace TalriZa.PageModels
{
    /// <summary>
    /// Profile Correction
    /// </summary>
    public enum ProfileCorrections
    {
        /// <summary>
        /// The none
        /// </summary>
        None,
        /// <summary>
        /// The rough
        /// </summary>
        Rough,
    }
}
