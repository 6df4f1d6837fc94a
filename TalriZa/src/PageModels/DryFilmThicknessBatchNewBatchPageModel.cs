/*
 * Fixes the generic new-batch page model to DryFilmThicknessBatch and adds no members of its own,
 * so all its behaviour is inherited.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Creates a dry film thickness batch.
    /// </summary>
    public class DryFilmThicknessBatchNewBatchPageModel : NewBatchPageModel<DryFilmThicknessBatch>
    {
        /// <summary>
        /// Hands all three services to the base unchanged, in the same order.
        /// </summary>
        public DryFilmThicknessBatchNewBatchPageModel(IModelService modelService, IIndexingService indexingService, ICollectTemplateService collectService)
            : base(modelService, indexingService, collectService)
        {
        }
    }
}
