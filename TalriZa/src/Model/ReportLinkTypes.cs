namespace TalriZa.Model
{
    /// <summary>
    /// Report Link Types
    /// </summary>
    public enum ReportLinkTypes
    {
        /// <summary>
        /// The batch statistic
        /// </summary>
        BatchStatistic,
        /// <summary>
        /// The batch limit
        /// </summary>
        BatchLimit,
        /// <summary>
        /// The batch reading
        /// </summary>
        BatchReading,
        /// <summary>
        /// The batch detail
        /// </summary>
        BatchDetail,
        /// <summary>
        /// The batch calculation
        /// </summary>
        BatchCalculation,
        /// <summary>
        /// The field
        /// </summary>
        Field,
    }
}
