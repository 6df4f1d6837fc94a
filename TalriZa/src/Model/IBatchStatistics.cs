using TalriZa.Extensions;

namespace TalriZa.Model
{
    /// <summary>
    /// IBatchStatistics
    /// </summary>
    public interface IBatchStatistics
    {
        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        Batch.StateStruct State { get; }
        /// <summary>
        /// Updates the specified force update.
        /// </summary>
        /// <param name="forceUpdate">if set to <c>true</c> [force update].</param>
        /// <returns></returns>
        bool Update(bool forceUpdate = false);
        /// <summary>
        /// Updates the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="forceUpdate">if set to <c>true</c> [force update].</param>
        /// <returns></returns>
        bool Update(int column, bool forceUpdate = false);
        /// <summary>
        /// Gets the batch column statistics.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns></returns>
        BatchColumnStatistics GetBatchColumnStatistics(int column);
    }
}
