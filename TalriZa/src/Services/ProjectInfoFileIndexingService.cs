/*
 * Indexes project info files. Each entry takes its sync permission from the project that owns the
 * file, so cloud sync follows the project's CloudSynchronize setting.
 */
using TalriZa.Model;

namespace TalriZa.Services
{
    public class ProjectInfoFileIndexingService : BaseFileIndexingService<BaseIndexed>
    {
        private IModelService _modelService;

        public ProjectInfoFileIndexingService(IIndexingService indexingService, IModelService modelService) : base(indexingService)
        {
            _modelService = modelService;
        }
        /// <summary>
        /// Returning true marks changes to this file as affecting the sub-paths of its parent.
        /// </summary>
        public override bool AffectsParentSubPaths => true;

        public override BaseIndexed GetDetails(string indexedRelativePath)
        {
            var details = base.GetDetails(indexedRelativePath);
            var project = _modelService.GetProjectFromIndexedFilePath(indexedRelativePath);
            // The base details are reused as they are, and only AllowSync is replaced with the
            // owning project's setting.
            details.AllowSync = project.CloudSynchronize;

            return details;

        }
    }
}
