/*
 * Fills in index details for multi-collect template files. The base builds the MultiCollectIndexed
 * entry, and the collect template service then adds the layout's Guid and total reading count for
 * the same path.
 */
using TalriZa.Helpers;
using TalriZa.Model;

namespace TalriZa.Services
{
	public class MultiCollectTemplateFileIndexingService : BaseFileIndexingService<MultiCollectIndexed>
	{
		private ICollectTemplateService _collectService;

		public MultiCollectTemplateFileIndexingService(
			IIndexingService indexingService, ICollectTemplateService collectService) : base(indexingService)
		{
			_collectService = collectService;
		}

		public override BaseIndexed GetDetails(string indexedRelativePath)
		{
			var model = base.GetDetails(indexedRelativePath) as MultiCollectIndexed;
			var multicollect = _collectService.GetMultiCollectLayout(indexedRelativePath);
			// When no layout is found for the path, the base model is returned without a Guid or
			// reading count.
			if (multicollect != null)
			{
				model.Guid = multicollect.Guid;
				model.ReadingCount = multicollect.TotalReadingCount;
			}
			return model;
		}

	}
}
