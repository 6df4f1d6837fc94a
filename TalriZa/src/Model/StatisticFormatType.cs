namespace TalriZa.Model
{
    /// <summary>
    /// Statistic Format Type
    /// </summary>
    public enum StatisticFormatType
    {
        /// <summary>
        /// The formatted display value
        /// </summary>
        FormattedDisplayValue,
        /// <summary>
        /// The formatted store value
        /// </summary>
        FormattedStoreValue,
        /// <summary>
        /// The raw store value
        /// </summary>
        RawStoreValue,
    }
}
