namespace TalriZa.PageModels
{
    /// <summary>
    /// Batch Types
    /// </summary>
    public enum BatchTypes
    {
        /// <summary>
        /// The sequential
        /// </summary>
        Sequential,
        /// <summary>
        /// The grid
        /// </summary>
        Grid,
    }
}
