using TalriZa.Extensions;

namespace TalriZa.Model
{
    /// <summary>
    /// Standard Report Logo Types
    /// </summary>
    public enum StandardReportLogoTypes
    {
        /// <summary>
        /// The none
        /// </summary>
        [Description("None")]
        None,
        /// <summary>
        /// The custom
        /// </summary>
        [Description("Custom")]
        Custom,
        /// <summary>
        /// The galtadex
        /// </summary>
        [Description("Galtadex")]
        Galtadex
    }
}
