using System.Collections.Generic;

namespace TalriZa.Model
{
    /// <summary>
    /// IGenerateReport
    /// </summary>
    public interface IGenerateReport
    {
        /// <summary>
        /// Creates a new report.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <returns></returns>
        List<IBatchReport> NewReport(BatchReportConfig config);
    }
}
