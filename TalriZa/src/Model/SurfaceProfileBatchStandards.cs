using TalriZa.Extensions;
using TalriZa.Helpers;
using SQLitePCL.pretty;

namespace TalriZa.Model
{
    #region SurfaceProfileBatchStandards enum
    /// <summary>
    /// Surface Profile Batch Standards
    /// </summary>
    public enum SurfaceProfileBatchStandards
    {
        /// <summary>
        /// The none
        /// </summary>
        [Description(nameof(None))]
        None = 0,

        /// <summary>
        /// The immediate
        /// </summary>
        [Description(nameof(Immediate))]
        Immediate = 1,

        /// <summary>
        /// The custom5 highest
        /// </summary>
        [Description(nameof(Custom5Highest))]
        Custom5Highest = 2,

        /// <summary>
        /// The custom5 lowest
        /// </summary>
        [Description(nameof(Custom5Lowest))]
        Custom5Lowest = 3,

        /// <summary>
        /// The custom5 mean
        /// </summary>
        [Description(nameof(Custom5Mean))]
        Custom5Mean = 4,

        /// <summary>
        /// The custom10 highest
        /// </summary>
        [Description(nameof(Custom10Highest))]
        Custom10Highest = 5,

        /// <summary>
        /// The custom10 lowest
        /// </summary>
        [Description(nameof(Custom10Lowest))]
        Custom10Lowest = 6,

        /// <summary>
        /// The custom10 mean
        /// </summary>
        [Description(nameof(Custom10Mean))]
        Custom10Mean = 7,

        /// <summary>
        /// The astmhighest
        /// </summary>
        [Description(nameof(ASTMHighest))]
        ASTMHighest = 8,

        /// <summary>
        /// The astmmean
        /// </summary>
        [Description(nameof(ASTMMean))]
        ASTMMean = 9,

        /// <summary>
        /// The as38945
        /// </summary>
        [Description("AS3894_5")]
        AS38945 = 10,

        /// <summary>
        /// The sans5772
        /// </summary>
        [Description(nameof(SANS5772))]
        SANS5772 = 11,
    }
    #endregion
}
