/*
 * Specializes the live reading page model for ultrasonic batches, passing all four services
 * straight to the base.
 */
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class UltrasonicBatchLiveReadingPageModel : BatchLiveReadingPageModel<UltrasonicBatch>
    {
        public UltrasonicBatchLiveReadingPageModel(IModelService modelService, IGaugeService gaugeService, IBluetoothService bluetoothService, ISettingsService settingsService)
            : base(modelService, gaugeService, bluetoothService, settingsService)
        {
        }
    }
}
