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
    /// The sections of the legacy layout, kept from before projects existed: the batches in the
    /// root "Batches" folder and the reports in the root "Saved Reports" folder. The batches open
    /// in the batches page as the "Batches" dummy project; the saved reports open in the files
    /// page. The file action, type filter and expand-all setting are carried on; in a copy, move or
    /// save the bar's "here" buttons act on the "Batches" folder.
    /// </summary>
    public class LegacySectionsPageModel : SectionsPageModel<LegacySectionsPageModelParameter>
    {
        public LegacySectionsPageModel(IIndexingService indexingService, IFileOperationService fileOperationService)
            : base(indexingService, fileOperationService)
        {
        }

        public override void Init(LegacySectionsPageModelParameter parameter)
        {
            base.Init(parameter);

            CarryOn(parameter.Action, parameter.FilteredTypes, parameter.ExpandAll);

            Sections.Add(new SectionItem
            {
                Section = ProjectSections.Measurements,
                ImageSource = "analysis.png",
                Text = AppResources.Batches
            });
            Sections.Add(new SectionItem
            {
                Section = ProjectSections.Reports,
                ImageSource = "reports.png",
                Text = AppResources.Report
            });
        }

        /// <summary>
        /// "Here" on this page is the "Batches" folder.
        /// </summary>
        protected override string HerePath => IndexedPaths.Batches;

        protected override Task OpenSection(ProjectSections section, FileAction action, HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            return OpenSection(CoreMethods, IndexingService.IndexedRoot, section, action, filteredTypes, expandAll);
        }

        /// <summary>
        /// Whether the legacy layout has anything in the given sections; it has no documents.
        /// </summary>
        internal static bool HasSections(ProjectSections sections)
        {
            return (sections & (ProjectSections.Measurements | ProjectSections.Reports)) != 0;
        }

        /// <summary>
        /// Pushes the page of one legacy section: the batches page on the "Batches" dummy project,
        /// or the files page on "Saved Reports", where PDF and editable reports may be imported.
        /// The projects page uses this too when only one section is offered.
        /// </summary>
        internal static Task OpenSection(IPageModelCoreMethods coreMethods, string indexedRoot, ProjectSections section,
            FileAction action, HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            if (section == ProjectSections.Reports)
            {
                return coreMethods.PushPageModel<FilesPageModel, FilesPageModelParameter>(
                    new FilesPageModelParameter(
                        IndexedPaths.SavedReports,
                        action,
                        false,
                        null,
                        filteredTypes,
                        AppResources.Report,
                        IndexedPaths.SavedReports,
                        new HashSet<IndexedType> { IndexedType.PdfFile, IndexedType.EdfFile }));
            }

            var legacyProject = new Project(indexedRoot, IndexedPaths.Batches, true);
            return coreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(
                new BatchesPageModelParameter(legacyProject, "", action, false, null, filteredTypes, expandAll, ProjectSections.All));
        }
    }

    public class LegacySectionsPageModelParameter
    {
        /// <summary>
        /// The file action the section pages carry on and, passed on to them, the types to list
        /// (null for all) and whether to expand every group.
        /// </summary>
        public LegacySectionsPageModelParameter(FileAction action, HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            Action = action;
            FilteredTypes = filteredTypes;
            ExpandAll = expandAll;
        }

        public FileAction Action { get; }

        public bool ExpandAll { get; }

        public HashSet<IndexedType> FilteredTypes { get; }
    }
}
