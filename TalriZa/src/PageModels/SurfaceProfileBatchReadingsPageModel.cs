/*
 * Fixes the generic readings page model's type arguments for surface profile batches and their
 * readings, and only forwards its two services to the base.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class SurfaceProfileBatchReadingsPageModel : BatchReadingsPageModel<BatchReadingItem, SurfaceProfileBatch, SurfaceProfileBatchReading, SurfaceProfileBatchReadingCollection>
    {
        public SurfaceProfileBatchReadingsPageModel(IModelService modelService, ISettingsService settingsService) : base(modelService, settingsService)
        { }
    }
}
