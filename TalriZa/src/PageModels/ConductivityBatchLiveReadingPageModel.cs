/*
 * Specialises the generic live-reading page model for conductivity batches, forwarding the model,
 * gauge, Bluetooth and settings services unchanged to the base.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class ConductivityBatchLiveReadingPageModel : BatchLiveReadingPageModel<ConductivityBatch>
    {
        public ConductivityBatchLiveReadingPageModel(IModelService modelService, IGaugeService gaugeService, IBluetoothService bluetoothService, ISettingsService settingsService) : base(modelService, gaugeService, bluetoothService, settingsService)
        { }
    }
}
