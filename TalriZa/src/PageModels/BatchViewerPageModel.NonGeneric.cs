/*
 * Fixes the generic batch viewer page model to Batch, passing the model, geolocator and settings
 * services straight to its base.
 */
using TalriZa.Model;
using TalriZa.Services;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
	public class BatchViewerPageModel : BatchViewerPageModel<Batch>
	{
        public BatchViewerPageModel(IModelService modelService, ICachedGeoLocator geoLocator, ISettingsService settingsService) : base(modelService, geoLocator, settingsService)
        {
        }
    }
}
