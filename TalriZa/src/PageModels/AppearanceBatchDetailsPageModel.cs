/*
 * Binds the generic batch details page model to appearance batches, passing the model service to
 * its base.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Adds no members; everything comes from the generic base specialised for AppearanceBatch.
    /// </summary>
    public class AppearanceBatchDetailsPageModel : BatchDetailsPageModel<AppearanceBatch>
    {
        public AppearanceBatchDetailsPageModel(IModelService modelService) : base(modelService)
        {
        }
    }
}
