/*
 * Specialises the generic live-reading page model for appearance batches. It passes the model,
 * gauge, Bluetooth and settings services to its base unchanged and adds no behaviour of its own.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class AppearanceBatchLiveReadingPageModel : BatchLiveReadingPageModel<AppearanceBatch>
    {
        #region Constructor

        public AppearanceBatchLiveReadingPageModel(IModelService modelService, IGaugeService gaugeService, IBluetoothService bluetoothService,
                                                   ISettingsService settingsService)
            : base(modelService, gaugeService, bluetoothService, settingsService)
        {
        }

        #endregion Constructor
    }
}
