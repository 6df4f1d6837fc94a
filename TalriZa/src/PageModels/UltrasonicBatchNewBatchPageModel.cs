/*
 * New-batch page model for ultrasonic batch types that sets their grid size limits.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class UltrasonicBatchNewBatchPageModel<T> : NewBatchPageModel<T> where T : UltrasonicBatch
    {
        public UltrasonicBatchNewBatchPageModel(IModelService modelService, IIndexingService indexingService, ICollectTemplateService collectService)
            : base(modelService, indexingService, collectService)
        {
        }

        /// <summary>
        /// Upper bounds that the base model uses for grid columns, total readings and rows.
        /// </summary>
        public override int MaxGridColumns => 999;
        public override int MaxGridReadings => 99999;
        public override int MaxGridRows => 999;
    }
}
