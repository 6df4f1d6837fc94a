namespace TalriZa.Model
{
    /// <summary>
    /// Horizontal Anchors
    /// </summary>
    public enum HorizontalAnchors
    {
        /// <summary>
        /// The left
        /// </summary>
        Left,
        /// <summary>
        /// The right
        /// </summary>
        Right,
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
