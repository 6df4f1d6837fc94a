/*
 * Fixes the generic new-batch page model to ConductivityBatch and adds no members of its own, so
 * all its behaviour is inherited.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Creates a conductivity batch.
    /// </summary>
    public class ConductivityBatchNewBatchPageModel : NewBatchPageModel<ConductivityBatch>
    {
        /// <summary>
        /// Hands all three services to the base unchanged.
        /// </summary>
        public ConductivityBatchNewBatchPageModel(IModelService modelService, IIndexingService indexingService, ICollectTemplateService collectService)
            : base(modelService, indexingService, collectService)
        {
        }
    }
}
