using System;
using TalriZa.Extensions;
using TalriZa.Helpers;
using SQLitePCL.pretty;

namespace TalriZa.Services
{
    /// <summary>
    /// Gauge130MK2Builds
    /// </summary>
    public enum Gauge130MK2Builds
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
        /// The profiler
        /// </summary>
        Profiler = 0x5606,
    }

    ///<Summary>
    ///Meaning of the SC_CD byte in 130MK2 packets
    ///</Summary>
    public enum Gauge130MK2MeasurementMode : byte
    {
        /// <summary>
        /// The sc
        /// </summary>
        SC = 0,
        /// <summary>
        /// The cd
        /// </summary>
        CD = 1
    };

    ///<Summary>
    ///Meaning of the BYTE_SINGLE_QUADRANT_SCAN byte in 130MK2 packets
    ///</Summary>
    public enum Gauge130MK2ReadingMode : byte
    {
        /// <summary>
        /// The single
        /// </summary>
        Single = 0,
        /// <summary>
        /// The quadrant
        /// </summary>
        Quadrant = 1,
        /// <summary>
        /// The scan
        /// </summary>
        Scan = 2
    };

}
