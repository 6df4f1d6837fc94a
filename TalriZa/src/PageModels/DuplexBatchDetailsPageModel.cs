/*
 * Specializes the generic batch details page model for duplex batches. It forwards the model
 * service and adds nothing.
 */
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using Plugin.Geolocator.Abstractions;

namespace TalriZa.PageModels
{
	public class DuplexBatchDetailsPageModel : BatchDetailsPageModel<DuplexBatch>
	{
		public DuplexBatchDetailsPageModel(IModelService modelService)
			: base(modelService)
		{ }
	}
}
