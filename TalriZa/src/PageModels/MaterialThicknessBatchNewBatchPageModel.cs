using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Creates a material thickness batch, with its grid size and batch type.
    /// </summary>
    public class MaterialThicknessBatchNewBatchPageModel : UltrasonicBatchNewBatchPageModel<MaterialThicknessBatch>
    {
        public MaterialThicknessBatchNewBatchPageModel(IModelService modelService, IIndexingService indexingService, ICollectTemplateService collectService)
            : base(modelService, indexingService, collectService)
        {
        }
    }
}
