/*
 * Builds a one-page report showing a batch's collect data. GenerateReport opens a page, adds the
 * header, places one collect item across the page below the header area, and expands the report.
 * The class is generic over the batch type, but it reads only the first entry of Batches.
 */
namespace TalriZa.Model
{
    public class BatchCollectReport<T> : BatchReport<T> where T : Batch
    {
        private const int PhotoColumns = 1;
        private const int PhotoRows = 2;

        public BatchCollectReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics) : base(config, batch, statistics)
        {
            // CurrentPage stays unset until GenerateReport calls NewPage. AddCollect reads its
            // size, so it cannot run earlier.
            CurrentPage = null;
        }

        public Batch Batch => Batches[0].Batch;

        public IBatchStatistics Statistics => Batches[0].Statistics;

        private void AddCollect()
        {
            ReportItemCollect collect = new ReportItemCollect(CurrentPage);
            collect.BatchIndex = 0;
            collect.CollectIndex = -1;
            collect.CollectType = ReportCollectTypes.Batch;
            collect.ShowHeader = true;
            collect.HorizontalAnchor = TalriZa.Model.HorizontalAnchors.Stretch;
            collect.X = 10.0f;
            collect.Y = 40.0f;
            collect.Width = CurrentPage.Size.Width - 20.0f;
            // The collect item starts at Y 40 and its height is the page height minus 110, leaving
            // 70 units below it. It is 10 units in from each side.
            collect.Height = CurrentPage.Size.Height - 110.0f;
        }

        public override void GenerateReport()
        {
            NewPage();
            AddHeader();
            AddCollect();
            ExpandReport();
        }
    }
}
