/*
 * Specialises the generic live-reading page model for dry film thickness batches, forwarding the
 * model, gauge, Bluetooth and settings services unchanged to the base.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class DryFilmThicknessBatchLiveReadingPageModel : BatchLiveReadingPageModel<DryFilmThicknessBatch>
    {
        public DryFilmThicknessBatchLiveReadingPageModel(IModelService modelService, IGaugeService gaugeService, IBluetoothService bluetoothService, ISettingsService settingsService) : base(modelService, gaugeService, bluetoothService, settingsService)
        { }
    }
}
