using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The details tab of a dry film thickness batch: its name.
    /// </summary>
    public class DryFilmThicknessBatchDetailsPageModel : BatchDetailsPageModel<DryFilmThicknessBatch>
    {
        public DryFilmThicknessBatchDetailsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
