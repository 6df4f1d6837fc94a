/*
 * Exports the indexed items named by paths under a root to an Excel file at the destination path.
 */
using TalriZa.Model;
using System.Threading.Tasks;

namespace TalriZa.Services
{
    public interface IExportService
    {
        Task ExportToExcel(string rootPath, System.Collections.Generic.IEnumerable<string> indexedRelativePaths, string destinationPath);
    }
}
