namespace TalriZa.Model
{
    /// <summary>
    /// Reading Link Header Options
    /// </summary>
    public enum ReadingLinkHeaderOptions
    {
        /// <summary>
        /// The reading number with batch
        /// </summary>
        ReadingNumberWithBatch,
        /// <summary>
        /// The reading number only
        /// </summary>
        ReadingNumberOnly,
        /// <summary>
        /// The date time with batch
        /// </summary>
        DateTimeWithBatch,
        /// <summary>
        /// The date time only
        /// </summary>
        DateTimeOnly,
        /// <summary>
        /// The relative time with batch
        /// </summary>
        RelativeTimeWithBatch,
        /// <summary>
        /// The relative time only
        /// </summary>
        RelativeTimeOnly,
    }
}
