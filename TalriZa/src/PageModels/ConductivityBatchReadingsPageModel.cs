/*
 * Fixes the generic readings page model's type arguments for conductivity batches and their
 * readings, and only forwards its two services to the base.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class ConductivityBatchReadingsPageModel : BatchReadingsPageModel<BatchReadingItem, ConductivityBatch, ConductivityBatchReading, ConductivityBatchReadingCollection>
    {
        public ConductivityBatchReadingsPageModel(IModelService modelService, ISettingsService settingsService) : base(modelService, settingsService)
        { }
    }
}
