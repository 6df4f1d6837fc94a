namespace TalriZa.Model
{
    /// <summary>
    /// LimitTypes
    /// </summary>
    public enum LimitTypes
    {
        /// <summary>
        /// The high limit
        /// </summary>
        HighLimit,
        /// <summary>
        /// The low limit
        /// </summary>
        LowLimit,
        /// <summary>
        /// The nominal limit
        /// </summary>
        NominalLimit
    }
}
