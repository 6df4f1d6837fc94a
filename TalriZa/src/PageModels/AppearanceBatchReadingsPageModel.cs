/*
 * Specialises the generic batch readings page model for appearance batches, their readings and
 * their collection type.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class AppearanceBatchReadingsPageModel :
        BatchReadingsPageModel<BatchReadingItem, AppearanceBatch, AppearanceBatchReading, AppearanceBatchReadingCollection>
    {
        /// <summary>
        /// Forwards both services to the base constructor unchanged.
        /// </summary>
        public AppearanceBatchReadingsPageModel(IModelService modelService, ISettingsService settingsService) : base(modelService, settingsService)
        {
        }
    }
}
