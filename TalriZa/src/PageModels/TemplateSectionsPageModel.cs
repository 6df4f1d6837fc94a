using System.Collections.Generic;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The library opened from the main menu: the documents that can be attached to projects, the
    /// report templates and the collect templates, each in its root folder. A section opens the
    /// files page on its folder, listing folders and that section's files, and importing only
    /// those files.
    /// </summary>
    public class TemplateSectionsPageModel : SectionListPageModel<TemplateSectionsPageModelParameter, TemplateSectionsPageModel.SectionItem>
    {

        public TemplateSectionsPageModel()
        {
        }

        public override IRelayCommand<SectionItem> SectionItemSelectedCommand => AddAsyncCommand<SectionItem>(async item =>
        {
            var filteredTypes = new HashSet<IndexedType>(item.FileTypes) { IndexedType.Folder };
            await CoreMethods.PushPageModel<FilesPageModel, FilesPageModelParameter>(
                new FilesPageModelParameter(
                    item.IndexedRelativePath,
                    FileAction.None,
                    false,
                    null,
                    filteredTypes,
                    item.Text,
                    item.IndexedRelativePath,
                    new HashSet<IndexedType>(item.FileTypes)),
                false,
                true);
        }, item => IsProcessingInput && item != null);

        public override void Init(TemplateSectionsPageModelParameter parameter)
        {
            base.Init(parameter);

            Sections.Add(new SectionItem
            {
                ImageSource = "librarydocument.png",
                Text = AppResources.Documentation,
                IndexedRelativePath = IndexedPaths.Documents,
                FileTypes = new[] { IndexedType.PdfFile }
            });
            Sections.Add(new SectionItem
            {
                ImageSource = IndexedType.ReportTemplateFile.GetInfo().Icon,
                Text = AppResources.ReportTemplates,
                IndexedRelativePath = IndexedPaths.ReportDesigns,
                FileTypes = new[] { IndexedType.ReportTemplateFile }
            });
            Sections.Add(new SectionItem
            {
                ImageSource = IndexedType.CollectTemplateFile.GetInfo().Icon,
                Text = AppResources.CollectTemplates,
                IndexedRelativePath = IndexedPaths.Collects,
                FileTypes = new[] { IndexedType.CollectTemplateFile, IndexedType.MultiCollectTemplateFile }
            });
        }

        public class SectionItem
        {
            /// <summary>
            /// The file types the section lists and imports.
            /// </summary>
            public IndexedType[] FileTypes { get; set; }

            public string ImageSource { get; set; }

            /// <summary>
            /// The section's root folder, relative to the indexed root.
            /// </summary>
            public string IndexedRelativePath { get; set; }

            public string Text { get; set; }
        }
    }

    /// <summary>
    /// Carries no data; the library's sections are fixed.
    /// </summary>
    public class TemplateSectionsPageModelParameter
    {
        public TemplateSectionsPageModelParameter()
        {
        }
    }
}
