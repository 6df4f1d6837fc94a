namespace TalriZa.Model
{
    /// <summary>
    /// Output Report Types
    /// </summary>
    public enum OutputReportTypes
    {
        /// <summary>
        /// The PDF
        /// </summary>
        PDF,
        /// <summary>
        /// The EDF
        /// </summary>
        EDF,
    }
}
