using TalriZa.Extensions;
using TalriZa.Helpers;

using SQLitePCL.pretty;

namespace TalriZa.Services
{
    /// <summary>
    /// Gauge130MK1Builds
    /// </summary>
    public enum Gauge130MK1Builds
    {
        /// <summary>
        /// The unknown
        /// </summary>
        Unknown = 0xFFFF,
        /// <summary>
        /// The standard
        /// </summary>
        Standard = 0x5604,
        /// <summary>
        /// The top
        /// </summary>
        Top = 0x5605,
        /// <summary>
        /// The profile
        /// </summary>
        Profile = 0x5606,
    }
}
