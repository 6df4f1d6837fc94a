/*
 * Builds a report for a single batch: the constructor hands one batch to the base report, and
 * Batch and Statistics read it back as entry 0. GenerateReport starts a page, adds the header,
 * places a map sized to that page and then expands the report. NewPage has to run first, because
 * AddMap reads CurrentPage and the constructor sets it to null.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
    public class BatchMapReport<T> : BatchReport<T> where T : Batch
    {
        #region Constructors

        public BatchMapReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics) : base(config, batch, statistics)
        {
            CurrentPage = null;
        }

        #endregion Constructors

        #region Public Properties
        public Batch Batch => Batches[0].Batch;
        public IBatchStatistics Statistics => Batches[0].Statistics;

        #endregion Public Properties

        #region Public Methods

        public override void GenerateReport()
        {
            NewPage();

            AddHeader();

            AddMap();

            ExpandReport();
        }
        #endregion Public Methods

        #region Private Methods
        private void AddMap()
        {
            // The map fills the page inside a 10-unit margin on each side, starts 30 down and is
            // 69 shorter than the page. For example, an 800 by 600 page gives a 780 by 531 map,
            // and both anchors resize it with the page.
            var map = new ReportItemMap(CurrentPage);

            map.BatchIndex = 0;
            map.GoogleApiKey = Config.GoogleApiKey;
            map.HorizontalAnchor = HorizontalAnchors.Resize;
            map.VerticalAnchor = VerticalAnchors.Resize;
            map.X = 10;
            map.Y = 30;
            map.Width = CurrentPage.Size.Width - 20;
            map.Height = CurrentPage.Size.Height - 69;
        }
        #endregion Private Methods
    }
}
