/*
 * Readings list for concrete moisture batches. It wires the item, batch, reading and collection
 * types into the generic list page model and forwards both services. It does not override
 * ReadingInfoCommand, so the base behaviour applies.
 */
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Services;
using Plugin.Geolocator.Abstractions;

namespace TalriZa.PageModels
{
	public class ConcreteMoistureBatchReadingsPageModel : BatchReadingsPageModel<
														BatchReadingItem,
														ConcreteMoistureBatch,
														ConcreteMoistureBatchReading,
														ConcreteMoistureBatchReadingCollection>
	{ 
        public ConcreteMoistureBatchReadingsPageModel(IModelService modelService, ISettingsService settingsService) 
			: base(modelService, settingsService)
		{}
	}
}
