/*
 * Specializes the generic batch details page model for concrete moisture batches. It forwards the
 * model service unchanged and adds nothing.
 */
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using Plugin.Geolocator.Abstractions;

namespace TalriZa.PageModels
{
	public class ConcreteMoistureBatchDetailsPageModel : BatchDetailsPageModel<ConcreteMoistureBatch>
	{
		public ConcreteMoistureBatchDetailsPageModel(IModelService modelService)
			: base(modelService)
		{ }
	}
}
