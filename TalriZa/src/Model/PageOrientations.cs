namespace TalriZa.Model
{
    /// <summary>
    /// Page Orientations
    /// </summary>
    public enum PageOrientations
    {
        /// <summary>
        /// The portrait
        /// </summary>
        Portrait,
        /// <summary>
        /// The landscape
        /// </summary>
        Landscape,
    }
}
