/*
 * Lists report templates and gives the settings and custom report for a chosen template.
 */
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
    public interface IReportTemplateService
    {
        CustomReportSettings GetReportSettings(ReportTemplateIndexed reportTemplate);
        CustomReport GetReportTemplate(ReportTemplateIndexed reportTemplate);
        List<ReportTemplateIndexed> GetReportTemplates();
    }
}
