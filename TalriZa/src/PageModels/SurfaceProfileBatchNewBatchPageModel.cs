/*
 * Gives surface profile batches their new-batch page by binding the generic new-batch page model
 * to SurfaceProfileBatch.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Creates a surface profile batch.
    /// </summary>
    public class SurfaceProfileBatchNewBatchPageModel : NewBatchPageModel<SurfaceProfileBatch>
    {
        /// <summary>
        /// The three services pass unchanged to the base constructor, and this class keeps no state
        /// of its own.
        /// </summary>
        public SurfaceProfileBatchNewBatchPageModel(IModelService modelService, IIndexingService indexingService, ICollectTemplateService collectService)
            : base(modelService, indexingService, collectService)
        {
        }
    }
}
