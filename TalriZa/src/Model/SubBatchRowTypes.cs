using SQLitePCL.pretty;

namespace TalriZa.Model
{
    #region SubBatchRowTypes enum
    /// <summary>
    /// Sub Batch Row Types
    /// </summary>
    public enum SubBatchRowTypes
    {
        /// <summary>
        /// The none
        /// </summary>
        None = -1,
        /// <summary>
        /// The name
        /// </summary>
        Name,
        /// <summary>
        /// The mean
        /// </summary>
        Mean,
        /// <summary>
        /// The standard deviation
        /// </summary>
        StandardDeviation,
        /// <summary>
        /// The minimum
        /// </summary>
        Minimum,
        /// <summary>
        /// The maximum
        /// </summary>
        Maximum,
    }
    #endregion
}
