/*
 * Live reading page for concrete moisture batches. It forwards four services to the base page and
 * adds a command that logs the latest preview reading into the batch by hand.
 */
using System;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using Plugin.Geolocator.Abstractions;

namespace TalriZa.PageModels
{
	public class ConcreteMoistureBatchLiveReadingPageModel : BatchLiveReadingPageModel<ConcreteMoistureBatch>
	{
		public ConcreteMoistureBatchLiveReadingPageModel(IModelService modelService,
		                                        IGaugeService gaugeService,
		                                        IBluetoothService bluetoothService,
		                                        ISettingsService settingsService)
			: base(modelService, gaugeService, bluetoothService, settingsService)
		{ }

		/// <summary>
		/// Enabled only when a preview reading exists and the gauge is connected. The body rechecks
		/// the reading but not the connection, then saves it on a background task.
		/// </summary>
		public IRelayCommand ManualLogCommand => AddAsyncCommand(async () =>
		{
			if (LastReading != null && LastReading.IsPreview)
			{
				await Task.Run(() => LastReading.SaveToBatch(Batch));
			}
		}, () => LastReading != null && LastReading.IsPreview && GaugeConnected);
	}
}
