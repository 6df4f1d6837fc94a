using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The sections of one project (measurements, documents, reports), limited to those the page
    /// was opened with. Each section opens the project's batches page at that section's folder,
    /// carrying on the file action, type filter and expand-all setting. In a copy, move or save the
    /// bar's "here" buttons act on the project's own folder.
    /// </summary>
    public class ProjectSectionsPageModel : SectionsPageModel<ProjectSectionsPageModelParameter>
    {
        private Project _project;
        private ProjectSections _projectSections;

        public ProjectSectionsPageModel(IIndexingService indexingService, IFileOperationService fileOperationService)
            : base(indexingService, fileOperationService)
        {
        }

        public string Title => _project?.Name ?? "";

        public override void Init(ProjectSectionsPageModelParameter parameter)
        {
            base.Init(parameter);

            _project = parameter.Project;
            _projectSections = parameter.Sections;
            CarryOn(parameter.Action, parameter.FilteredTypes, parameter.ExpandAll);

            foreach (ProjectSections section in new[] { ProjectSections.Measurements, ProjectSections.Documents, ProjectSections.Reports })
            {
                if (_projectSections.HasFlag(section))
                {
                    Sections.Add(new SectionItem
                    {
                        Section = section,
                        ImageSource = SectionImage(section),
                        Text = SectionText(section)
                    });
                }
            }
        }

        /// <summary>
        /// "Here" on this page is the project's own folder, where the measurements are.
        /// </summary>
        protected override string HerePath => _project.GetIndexedRelativePath(IndexingService.IndexedRoot);

        protected override Task OpenSection(ProjectSections section, FileAction action, HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            return OpenSection(CoreMethods, _project, section, action, _projectSections, filteredTypes, expandAll);
        }

        /// <summary>
        /// Pushes the batches page of one section of a project. The projects page uses this too
        /// when only one section is offered, so no sections page is shown.
        /// </summary>
        internal static Task OpenSection(IPageModelCoreMethods coreMethods, Project project, ProjectSections section,
            FileAction action, ProjectSections sections, HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            return coreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(
                new BatchesPageModelParameter(project, SectionPath(section), action, false, null, filteredTypes, expandAll, sections));
        }

        /// <summary>
        /// The file actions that make a browsing page part of a picker; the same set
        /// BatchesPageModel.HasFileAction uses.
        /// </summary>
        internal static bool HasAction(FileAction action)
        {
            return action == FileAction.Copy || action == FileAction.Move || action == FileAction.Save ||
                   action == FileAction.Download || action == FileAction.Create || action == FileAction.SelectFile;
        }

        /// <summary>
        /// A save name is valid when it is not blank after trimming and holds no character a file
        /// name may not hold.
        /// </summary>
        internal static bool IsSaveToFilenameValid(string saveToFilename)
        {
            var filename = saveToFilename?.Trim();
            return !string.IsNullOrEmpty(filename) && PathHelper.MakeValidFileName(filename) == filename;
        }

        private static string SectionImage(ProjectSections section)
        {
            switch (section)
            {
                case ProjectSections.Documents:
                    return "librarydocument.png";
                case ProjectSections.Reports:
                    return "reports.png";
                default:
                    return "analysis.png";
            }
        }

        /// <summary>
        /// The section's folder relative to the project: the measurements are in the project's own
        /// folder, documents and reports in the folders of those names inside it.
        /// </summary>
        private static string SectionPath(ProjectSections section)
        {
            switch (section)
            {
                case ProjectSections.Documents:
                    return IndexedPaths.Documents;
                case ProjectSections.Reports:
                    return IndexedPaths.Reports;
                default:
                    return "";
            }
        }

        private static string SectionText(ProjectSections section)
        {
            switch (section)
            {
                case ProjectSections.Documents:
                    return AppResources.Documentation;
                case ProjectSections.Reports:
                    return AppResources.Report;
                default:
                    return AppResources.Measurements;
            }
        }
    }

    public class ProjectSectionsPageModelParameter
    {
        /// <summary>
        /// The project, the file action its pages carry on, the sections to offer and, passed on to
        /// the batches pages, the types to list (null for all) and whether to expand every group.
        /// </summary>
        public ProjectSectionsPageModelParameter(Project project, FileAction action, ProjectSections sections,
            HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            Project = project;
            Action = action;
            Sections = sections;
            FilteredTypes = filteredTypes;
            ExpandAll = expandAll;
        }

        public FileAction Action { get; }

        public bool ExpandAll { get; }

        public HashSet<IndexedType> FilteredTypes { get; }

        public Project Project { get; }

        public ProjectSections Sections { get; }
    }
}
