/*
 * Specializes the generic batch viewer page model for AdhesionBatch records.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class AdhesionBatchViewerPageModel : BatchViewerPageModel<AdhesionBatch>
    {
        /// <summary>
        /// Forwards every injected service unchanged to the base constructor.
        /// </summary>
        public AdhesionBatchViewerPageModel(IModelService modelService, ICachedGeoLocator geoLocator, ISettingsService settingsService) : base(modelService, geoLocator, settingsService)
        {
        }
    }
}
