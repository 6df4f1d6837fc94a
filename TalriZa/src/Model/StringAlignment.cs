namespace TalriZa.Model
{
    /// <summary>
    /// String Alignment
    /// </summary>
    public enum StringAlignment
    {
        /// <summary>
        /// The center
        /// </summary>
        Center,
        /// <summary>
        /// The far
        /// </summary>
        Far,
        /// <summary>
        /// The near
        /// </summary>
        Near,
    }
}
