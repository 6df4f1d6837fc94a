namespace TalriZa.Model
{
    /// <summary>
    /// Horizontal Alignments
    /// </summary>
    public enum HorizontalAlignments
    {
        /// <summary>
        /// The wrap
        /// </summary>
        Wrap,
        /// <summary>
        /// The near
        /// </summary>
        Near,
        /// <summary>
        /// The center
        /// </summary>
        Center,
        /// <summary>
        /// The far
        /// </summary>
        Far
    }
}
