using TalriZa.Extensions;

namespace TalriZa.Model
{
    /// <summary>
    /// Batch Rule Checks
    /// </summary>
    public enum RuleBatchRuleChecks
    {
        /// <summary>
        /// The none
        /// </summary>
        [Description("None")]
        None,
        /// <summary>
        /// The pspc
        /// </summary>
        [Description("PSPC")]
        PSPC,
        /// <summary>
        /// The user defined
        /// </summary>
        [Description("UserDefined")]
        UserDefined,
        /// <summary>
        /// The adft
        /// </summary>
        [Description("ADFT")]
        ADFT,
        /// <summary>
        /// The adft90
        /// </summary>
        [Description("ADFT90")]
        ADFT90
    }
}
