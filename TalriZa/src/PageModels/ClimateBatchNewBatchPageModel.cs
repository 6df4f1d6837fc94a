/*
 * Binds the generic new-batch page model to ClimateBatch without adding behavior of its own.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class ClimateBatchNewBatchPageModel : NewBatchPageModel<ClimateBatch>
    {
        /// <summary>
        /// Forwards the three services unchanged and in order to the base constructor.
        /// </summary>
        public ClimateBatchNewBatchPageModel(IModelService modelService, IIndexingService indexingService, ICollectTemplateService collectService)
            : base(modelService, indexingService, collectService)
        {
        }
    }
}
