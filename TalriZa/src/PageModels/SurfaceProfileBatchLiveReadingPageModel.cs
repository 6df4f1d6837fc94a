/*
 * Specialises the generic live-reading page model for surface profile batches, forwarding the
 * model, gauge, Bluetooth and settings services unchanged to the base.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class SurfaceProfileBatchLiveReadingPageModel : BatchLiveReadingPageModel<SurfaceProfileBatch>
    {
        public SurfaceProfileBatchLiveReadingPageModel(IModelService modelService, IGaugeService gaugeService, IBluetoothService bluetoothService, ISettingsService settingsService) : base(modelService, gaugeService, bluetoothService, settingsService)
        { }
    }
}
