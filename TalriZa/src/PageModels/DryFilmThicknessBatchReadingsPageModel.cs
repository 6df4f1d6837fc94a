/*
 * Fixes the generic readings page model's type arguments for dry film thickness batches and their
 * readings, and only forwards its two services to the base.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class DryFilmThicknessBatchReadingsPageModel : BatchReadingsPageModel<BatchReadingItem, DryFilmThicknessBatch, DryFilmThicknessBatchReading, DryFilmThicknessBatchReadingCollection>
    {
        public DryFilmThicknessBatchReadingsPageModel(IModelService modelService, ISettingsService settingsService) : base(modelService, settingsService)
        { }
    }
}
