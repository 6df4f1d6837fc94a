/*
 * Binds the shared batch viewer to ConcreteMoistureBatch, adding nothing beyond the generic base.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class ConcreteMoistureBatchViewerPageModel : BatchViewerPageModel<ConcreteMoistureBatch>
    {
        /// <summary>
        /// Only forwards its dependencies to the base constructor.
        /// </summary>
        public ConcreteMoistureBatchViewerPageModel(IModelService modelService, ICachedGeoLocator geoLocator, ISettingsService settingsService) : base(modelService, geoLocator, settingsService)
        {
        }
    }
}
