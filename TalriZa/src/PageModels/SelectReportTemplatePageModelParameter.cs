/*
 * Holds the project and its relative folder, which SelectReportTemplatePageModel.Init stores and
 * passes on to the report editor's parameter.
 */
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class SelectReportTemplatePageModelParameter
    {
        public SelectReportTemplatePageModelParameter(Project project, string projectRelativePath)
        {
            Project = project;
            ProjectRelativePath = projectRelativePath;
        }

        public Project Project { get; }

        public string ProjectRelativePath { get; }
    }
}
