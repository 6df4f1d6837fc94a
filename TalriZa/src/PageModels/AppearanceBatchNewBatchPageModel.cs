/*
 * Closes the generic new-batch page model over AppearanceBatch, adding only a constructor that
 * passes its services to the base class.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class AppearanceBatchNewBatchPageModel : NewBatchPageModel<AppearanceBatch>
    {
        #region Constructors

        /// <summary>
        /// All three services go to the base constructor unchanged and in the same order, so any
        /// behavior comes from NewBatchPageModel.
        /// </summary>
        public AppearanceBatchNewBatchPageModel(IModelService modelService, IIndexingService indexingService,
                                                ICollectTemplateService collectService) : base(modelService,
                                                                                               indexingService,
                                                                                               collectService)
        {
        }

        #endregion
    }
}
