namespace TalriZa.Model
{
    /// <summary>
    /// Vertical Anchors
    /// </summary>
    public enum VerticalAnchors
    {
        /// <summary>
        /// The top
        /// </summary>
        Top,
        /// <summary>
        /// The bottom
        /// </summary>
        Bottom,
        /// <summary>
        /// The center
        /// </summary>
        Center,
        /// <summary>
        /// The stretch
        /// </summary>
        Stretch,
        /// <summary>
        /// The resize
        /// </summary>
        Resize,
        /// <summary>
        /// The spread
        /// </summary>
        Spread
    }
}
