/*
 * Report for climate batches; all content and layout come from the multi-column base class.
 */
namespace TalriZa.Model
{
    public class ClimateBatchSummaryReport : MultiColumnBatchSummaryReport<ClimateBatch>
    {
        public ClimateBatchSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics)
            : base(config, batch, statistics)
        { }
    }
}
