using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The details tab of a surface profile batch: its name.
    /// </summary>
    public class SurfaceProfileBatchDetailsPageModel : BatchDetailsPageModel<SurfaceProfileBatch>
    {
        public SurfaceProfileBatchDetailsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
