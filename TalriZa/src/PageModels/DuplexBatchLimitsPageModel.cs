/*
 * Specializes the generic batch limits page model for duplex batches and forwards the model
 * service. It has no members.
 */
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
	public class DuplexBatchLimitsPageModel : BatchLimitsPageModel<DuplexBatch>
	{
		public DuplexBatchLimitsPageModel(IModelService modelService)
			: base(modelService)
		{ }
	}
}
