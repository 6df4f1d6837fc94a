/*
 * Specializes the generic new-batch page model for ConcreteMoistureBatch, with no added state or
 * behavior.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class ConcreteMoistureBatchNewBatchPageModel : NewBatchPageModel<ConcreteMoistureBatch>
    {
        /// <summary>
        /// Passes the three services straight through to the base.
        /// </summary>
        public ConcreteMoistureBatchNewBatchPageModel(IModelService modelService, IIndexingService indexingService, ICollectTemplateService collectService) : base(modelService, indexingService, collectService)
        {
        }
    }
}
