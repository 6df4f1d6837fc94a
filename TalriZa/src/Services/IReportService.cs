/*
 * Builds reports: custom reports to a file path, a stream or an open PDF document; standard
 * reports from included and excluded indexed paths; the outputs such a selection allows; and
 * saving, loading and settings of custom reports.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TalriZa.Model;
using PdfSharp.Pdf;

namespace TalriZa.Services
{
    public interface IReportService
    {
        Task GenerateCustomReport(CustomReport report, string destinationPath);
        Task GenerateCustomReport(CustomReport report, Stream destination);
        void GenerateCustomReport(CustomReport report, PdfDocument document);
        /// <summary>
        /// The exclude list is optional, and the result is a string delivered through the Task.
        /// </summary>
        Task<string> GenerateReport(IEnumerable<string> includeIndexedRelativePaths, string destinationPath, IEnumerable<string> excludeIndexedRelativePaths = null);
        Task<ReportOutputs> GetPossibleReportOutputs(IEnumerable<string> includeIndexedRelativePaths, IEnumerable<string> excludeIndexedRelativePaths = null);
        Task SaveCustomReport(CustomReport report, string destinationPath);
        CustomReport LoadCustomReport(string path);
        CustomReportSettings GetReportSettings(EdfIndexed report);
    }
}
