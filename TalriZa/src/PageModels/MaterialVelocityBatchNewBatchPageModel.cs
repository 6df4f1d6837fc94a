using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Creates a material velocity batch, with its grid size and batch type.
    /// </summary>
    public class MaterialVelocityBatchNewBatchPageModel : UltrasonicBatchNewBatchPageModel<MaterialVelocityBatch>
    {
        public MaterialVelocityBatchNewBatchPageModel(IModelService modelService, IIndexingService indexingService, ICollectTemplateService collectService)
            : base(modelService, indexingService, collectService)
        {
        }
    }
}
