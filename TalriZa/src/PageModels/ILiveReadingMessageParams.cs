using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using SQLitePCL.pretty;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    /// <summary>
    /// ILiveReadingMessageParams
    /// </summary>
    public interface ILiveReadingMessageParams
    {
        /// <summary>
        /// Gets a value indicating whether this instance is preview.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is preview; otherwise, <c>false</c>.
        /// </value>
        bool IsPreview { get; }
        /// <summary>
        /// Gets the readings.
        /// </summary>
        /// <param name="units">The units.</param>
        /// <param name="batch">The batch.</param>
        /// <returns></returns>
        IList<LiveReadingItem> GetReadings(SystemUnits units, Batch batch);
        /// <summary>
        /// Saves to batch.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <param name="readingNumber">The reading number.</param>
        /// <returns></returns>
        int SaveToBatch(Batch batch, int readingNumber = -1);
        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="longitude">The longitude.</param>
        /// <param name="latitude">The latitude.</param>
        void SetPosition(double longitude, double latitude);
        /// <summary>
        /// Supportses the batch.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <returns></returns>
        bool SupportsBatch(Batch batch);
    }
}
