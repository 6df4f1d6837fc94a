/*
 * Combinable report-section flags; each nonzero member is a distinct power of two.
 */
using System;

namespace TalriZa.Model
{
    /// <summary>
    /// Report Outputs
    /// </summary>
    [Flags]
    public enum ReportOutputs
    {
        /// <summary>
        /// None is the empty set.
        /// </summary>
        None = 0,
        Summary = 1,
        Photos = 2,
        Readings = 4,
        Documents = 8,
        Collects = 16,
        Product = 32,
        Map = 64
    }
}
