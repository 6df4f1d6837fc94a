using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The limits tab of a surface cleanliness batch.
    /// </summary>
    public class SurfaceCleanlinessBatchLimitsPageModel : BatchLimitsPageModel<SurfaceCleanlinessBatch>
    {
        public SurfaceCleanlinessBatchLimitsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
