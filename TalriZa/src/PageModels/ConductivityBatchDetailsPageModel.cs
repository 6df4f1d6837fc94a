using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The details tab of a conductivity batch: its name.
    /// </summary>
    public class ConductivityBatchDetailsPageModel : BatchDetailsPageModel<ConductivityBatch>
    {
        public ConductivityBatchDetailsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
