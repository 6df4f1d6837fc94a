using TalriZa.Extensions;
using SQLitePCL.pretty;

namespace TalriZa.Services
{
    /// <summary>
    /// Gauge130MK2BatchBatchTypes
    /// </summary>
    public enum Gauge130MK2BatchBatchTypes
    {
        /// <summary>
        /// The cleanliness
        /// </summary>
        Cleanliness,
        /// <summary>
        /// The conductivity
        /// </summary>
        Conductivity,
    }
}
