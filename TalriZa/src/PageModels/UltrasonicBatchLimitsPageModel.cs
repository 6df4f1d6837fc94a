using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The limits tab of a material thickness and velocity batch.
    /// </summary>
    public class UltrasonicBatchLimitsPageModel : BatchLimitsPageModel<UltrasonicBatch>
    {
        public UltrasonicBatchLimitsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
