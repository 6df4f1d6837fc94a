using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The limits tab of a conductivity batch.
    /// </summary>
    public class ConductivityBatchLimitsPageModel : BatchLimitsPageModel<ConductivityBatch>
    {
        public ConductivityBatchLimitsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
