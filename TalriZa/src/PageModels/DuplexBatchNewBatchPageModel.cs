/*
 * Specializes the generic new-batch page model for DuplexBatch without adding members.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class DuplexBatchNewBatchPageModel : NewBatchPageModel<DuplexBatch>
    {
        /// <summary>
        /// Hands the model, indexing and template services to the base unchanged.
        /// </summary>
        public DuplexBatchNewBatchPageModel(IModelService modelService, IIndexingService indexingService, ICollectTemplateService collectService) : base(modelService, indexingService, collectService)
        {
        }
    }
}
