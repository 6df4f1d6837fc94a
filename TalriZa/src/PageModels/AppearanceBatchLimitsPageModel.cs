/*
 * Binds the generic batch limits page model to appearance batches and forwards the model service.
 * It adds no behaviour of its own.
 */
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class AppearanceBatchLimitsPageModel : BatchLimitsPageModel<AppearanceBatch> 
	{
		public AppearanceBatchLimitsPageModel(IModelService modelService)
			: base(modelService)
		{ }
	}
}
