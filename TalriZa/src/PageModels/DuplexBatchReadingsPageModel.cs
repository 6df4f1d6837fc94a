/*
 * Readings list for duplex batches. It wires the item, batch, reading and collection types into
 * the generic list page model and forwards both services. It keeps the base ReadingInfoCommand
 * because none is overridden.
 */
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Services;
using Plugin.Geolocator.Abstractions;

namespace TalriZa.PageModels
{
	public class DuplexBatchReadingsPageModel : BatchReadingsPageModel<
                                                    BatchReadingItem,
                                                    DuplexBatch,
                                                    DuplexBatchReading,
                                                    DuplexBatchReadingCollection>
	{ 
        public DuplexBatchReadingsPageModel(IModelService modelService, ISettingsService settingsService) 
            : base(modelService, settingsService)
		{}
	}
}
