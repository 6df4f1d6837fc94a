using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The live reading tab of a climate batch.
    /// </summary>
    public class ClimateBatchLiveReadingPageModel : BatchLiveReadingPageModel<ClimateBatch>
    {
        public ClimateBatchLiveReadingPageModel(IModelService modelService, IGaugeService gaugeService, IBluetoothService bluetoothService, ISettingsService settingsService)
            : base(modelService, gaugeService, bluetoothService, settingsService)
        {
        }
    }
}
