/*
 * Specialises the generic live-reading page model for surface cleanliness batches. It adds no
 * behaviour and passes its four services to the base unchanged.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class SurfaceCleanlinessBatchLiveReadingPageModel : BatchLiveReadingPageModel<SurfaceCleanlinessBatch>
    {
        public SurfaceCleanlinessBatchLiveReadingPageModel(IModelService modelService, IGaugeService gaugeService, IBluetoothService bluetoothService,
                                                           ISettingsService settingsService)
            : base(modelService, gaugeService, bluetoothService, settingsService)
        {
        }
    }
}
