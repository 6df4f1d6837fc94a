/*
 * Gives surface cleanliness batches their readings tab by fixing the generic readings page model
 * to that batch's reading item, batch, reading and collection types; it adds no behaviour of its
 * own.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The readings tab of a surface cleanliness batch.
    /// </summary>
    public class SurfaceCleanlinessBatchReadingsPageModel : BatchReadingsPageModel<SurfaceCleanlinessBatchReadingItem, SurfaceCleanlinessBatch, SurfaceCleanlinessBatchReading, SurfaceCleanlinessBatchReadingCollection>
    {
        /// <summary>
        /// Both services go unchanged to the base constructor.
        /// </summary>
        public SurfaceCleanlinessBatchReadingsPageModel(IModelService modelService, ISettingsService settingsService)
            : base(modelService, settingsService)
        {
        }
    }
}
