using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The limits tab of a dry film thickness batch.
    /// </summary>
    public class DryFilmThicknessBatchLimitsPageModel : BatchLimitsPageModel<DryFilmThicknessBatch>
    {
        public DryFilmThicknessBatchLimitsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
