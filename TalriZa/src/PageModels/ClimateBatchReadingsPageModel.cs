namespace TalriZa.PageModels
{
    using TalriZa.Model;
    using TalriZa.Services;

    /// <summary>
    /// Climate batch readings page model.
    /// </summary>
    public class ClimateBatchReadingsPageModel : BatchReadingsPageModel<BatchReadingItem, ClimateBatch, ClimateBatchReading, ClimateBatchReadingCollection>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PageModels.ClimateBatchReadingsPageModel"/> class.
        /// </summary>
        /// <param name="modelService">Model service.</param>
        /// <param name="settingsService">Settings service.</param>
        public ClimateBatchReadingsPageModel(IModelService modelService, ISettingsService settingsService)
            : base(modelService, settingsService)
        {
        }
    }
}
