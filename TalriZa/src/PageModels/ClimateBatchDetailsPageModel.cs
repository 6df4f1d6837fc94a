namespace TalriZa.PageModels
{
    using TalriZa.Model;
    using TalriZa.Services;

    /// <summary>
    /// Climate batch details page model.
    /// </summary>
    public class ClimateBatchDetailsPageModel : BatchDetailsPageModel<ClimateBatch>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PageModels.ClimateBatchDetailsPageModel"/> class.
        /// </summary>
        /// <param name="modelService">Model service.</param>
        public ClimateBatchDetailsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
