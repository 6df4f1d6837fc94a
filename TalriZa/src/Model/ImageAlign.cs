namespace TalriZa.Model
{
    /// <summary>
    /// Image Align
    /// </summary>
    public enum ImageAlign
    {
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
        Far,
        /// <summary>
        /// The resize
        /// </summary>
        Resize,
    }
}
