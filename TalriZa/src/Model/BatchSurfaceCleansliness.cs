using TalriZa.Extensions;
using TalriZa.Helpers;
using SQLitePCL.pretty;

namespace TalriZa.Model
{
    #region SurfaceCleanlinessBatchMode enum
    /// <summary>
    /// Surface Cleanliness Batch Mode
    /// </summary>
    public enum SurfaceCleanlinessBatchMode :
        byte
    {
        #region values
        /// <summary>
        /// The normal
        /// </summary>
        [Description("Galtadex130")]
        Normal = 0,

        /// <summary>
        /// The bresle
        /// </summary>
        [Description(nameof(Bresle))]
        Bresle = 1,
        #endregion
    }
    #endregion
    #region SurfaceCleanlinessBatchProfileCorrection enum
    /// <summary>
    /// Surface Cleanliness Batch Profile Correction
    /// </summary>
    public enum SurfaceCleanlinessBatchProfileCorrection :
        byte
    {
        #region values
        /// <summary>
        /// The none
        /// </summary>
        [Description(nameof(None))]
        None = 0,

        /// <summary>
        /// The rough
        /// </summary>
        [Description(nameof(Rough))]
        Rough = 1,
        #endregion
    }
    #endregion
}
