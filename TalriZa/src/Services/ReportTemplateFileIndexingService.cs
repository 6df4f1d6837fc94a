using TalriZa.Model;
using System;

namespace TalriZa.Services
{
    public class ReportTemplateFileIndexingService : BaseFileIndexingService<ReportTemplateIndexed>
    {
        IReportTemplateService _reportTemplateService;

        public ReportTemplateFileIndexingService(IIndexingService indexingService, IReportTemplateService reportTemplateService) : base(indexingService)
        {
            _reportTemplateService = reportTemplateService;
        }

        /// <summary>
        /// Adds description and minimum version from the template's "info" entry; both are left
        /// unchanged when that entry is absent.
        /// </summary>
        public override BaseIndexed GetDetails(String indexedRelativePath)
        {
            // The cast yields null for a non-template entry, which would then fail in the settings
            // lookup.
            var indexed = base.GetDetails(indexedRelativePath) as ReportTemplateIndexed;
            CustomReportSettings reportSettings = _reportTemplateService.GetReportSettings(indexed);

            if (reportSettings != null)
            {
                indexed.Description = reportSettings.Description;
                indexed.MinimumTalriZa = reportSettings.MinimumTalriZa;
            }

            return indexed;
        }
    }
}
