/*
 * Attribute for batch file types. It passes an empty required parent folder, which IsMatch treats
 * as no folder requirement, and marks the type archivable and reportable. It adds collect support
 * and a report id.
 */
namespace TalriZa.Model
{
    public class IndexedBatchFileAttribute : IndexedFileAttribute
    {
        public IndexedBatchFileAttribute(int order, string group, string resource, string icon, string extension,
            bool isFolder, bool supportsCollect, string talriZaReportId) : base(order, group, resource, icon,
            extension, isFolder, "", true, true)
        {
            SupportsCollect = supportsCollect;
            TalriZaReportId = talriZaReportId;
        }

        public bool SupportsCollect { get; }
        public string TalriZaReportId { get; }
    }
}
