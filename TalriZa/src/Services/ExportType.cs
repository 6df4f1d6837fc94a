using TalriZa.Extensions;

namespace TalriZa.Services
{
    /// <summary>
    /// Export Type
    /// </summary>
    public enum ExportType
    {
        /// <summary>
        /// The all data
        /// </summary>
        [Description(nameof(AllData))]
        AllData,
        /// <summary>
        /// The readings
        /// </summary>
        [Description(nameof(JustReadings))]
        JustReadings,
    }
}
