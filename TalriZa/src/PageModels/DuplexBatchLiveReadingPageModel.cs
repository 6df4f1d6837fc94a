/*
 * Live reading page for duplex batches. It forwards the model, gauge, Bluetooth and settings
 * services to the base page. Unlike the concrete moisture page, it adds no manual log command.
 */
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using Plugin.Geolocator.Abstractions;

namespace TalriZa.PageModels
{
	public class DuplexBatchLiveReadingPageModel : BatchLiveReadingPageModel<DuplexBatch>
	{
		public DuplexBatchLiveReadingPageModel(IModelService modelService,
		                                        IGaugeService gaugeService,
		                                        IBluetoothService bluetoothService,
		                                        ISettingsService settingsService)
			: base(modelService, gaugeService, bluetoothService, settingsService)
		{}
	}
}
