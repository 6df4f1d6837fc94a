using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The limits tab of a surface profile batch.
    /// </summary>
    public class SurfaceProfileBatchLimitsPageModel : BatchLimitsPageModel<SurfaceProfileBatch>
    {
        public SurfaceProfileBatchLimitsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
