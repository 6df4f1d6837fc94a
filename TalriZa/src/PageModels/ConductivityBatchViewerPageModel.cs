using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The viewer of a conductivity batch, holding its tabs.
    /// </summary>
    public class ConductivityBatchViewerPageModel : BatchViewerPageModel<ConductivityBatch>
    {
        public ConductivityBatchViewerPageModel(IModelService modelService, ICachedGeoLocator geoLocator, ISettingsService settingsService)
            : base(modelService, geoLocator, settingsService)
        {
        }
    }
}
