namespace TalriZa.Model
{
    /// <summary>
    /// Project Batch Label Type
    /// </summary>
    public enum ProjectBatchLabelType
    {
        /// <summary>
        /// The text only
        /// </summary>
        TextOnly,
        /// <summary>
        /// The drop down
        /// </summary>
        DropDown,
        /// <summary>
        /// The combined
        /// </summary>
        Combined,
    }
}
