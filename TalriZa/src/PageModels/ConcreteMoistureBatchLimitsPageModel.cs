/*
 * Specializes the generic batch limits page model for concrete moisture batches and forwards the
 * model service. It adds no members.
 */
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
	public class ConcreteMoistureBatchLimitsPageModel : BatchLimitsPageModel<ConcreteMoistureBatch>
	{
		public ConcreteMoistureBatchLimitsPageModel(IModelService modelService)
			: base(modelService)
		{ }
	}
}
