/*
 * Builds the index details for a project file. It takes the base details as ProjectIndexed and
 * looks up the project from the indexed relative path. It then adds a label entry, with
 * description and value, for each enabled label returned by GetLabels(0). Finally it copies the
 * project's CloudSynchronize flag into both AllowSync and CloudSynchronise.
 */
using TalriZa.Model;

namespace TalriZa.Services;

public class ProjectIndexingService : BaseFileIndexingService<ProjectIndexed>
{
    private IModelService _modelService;

    public ProjectIndexingService(IIndexingService indexingService, IModelService modelService) : base(indexingService)
    {
        _modelService = modelService;
    }


    protected IModelService ModelService => _modelService;

    public override bool AffectsSubPaths => true;

    public override BaseIndexed GetDetails(string indexedRelativePath)
    {
        ProjectIndexed projectIndexed = base.GetDetails(indexedRelativePath) as ProjectIndexed;
        Project project = _modelService.GetProjectFromIndexedFilePath(indexedRelativePath);
        foreach (var label in project.GetLabels(0))
        {
            // Disabled labels are left out of the index.
            if (label.Value.Enabled)
            {
                projectIndexed.Labels.Add(new ProjectIndexed.Label()
                {
                    Description = label.Value.Description,
                    Value = label.Value.Value
                });
            }
        }

        projectIndexed.AllowSync = project.CloudSynchronize;
        projectIndexed.CloudSynchronise = project.CloudSynchronize;
        return projectIndexed;
    }
}
