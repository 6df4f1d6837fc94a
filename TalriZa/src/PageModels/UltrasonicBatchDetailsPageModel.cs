/*
 * Specializes the generic batch details page model for ultrasonic batches.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class UltrasonicBatchDetailsPageModel : BatchDetailsPageModel<UltrasonicBatch>
    {
        public UltrasonicBatchDetailsPageModel(IModelService modelService)
            : base(modelService)
        {
        }
    }
}
