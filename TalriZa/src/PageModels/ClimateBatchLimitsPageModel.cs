using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The limits tab of a climate batch.
    /// </summary>
    public class ClimateBatchLimitsPageModel : BatchLimitsPageModel<ClimateBatch>
    {
        public ClimateBatchLimitsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
