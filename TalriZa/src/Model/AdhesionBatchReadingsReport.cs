/*
 * Builds a one-page report of adhesion batch readings. GenerateReport opens a page, adds the
 * header, places a readings grid sized to that page, then calls ExpandReport. The grid's column
 * count and optional column selection are fixed in the constructor. Subclasses can override
 * GetRowsPerPage to change the row count, or AddReadings to change the grid.
 */
using TalriZa.Model;

namespace TalriZa.Model
{
    public class AdhesionBatchReadingsReport : BatchReport<AdhesionBatch>
    {
        protected const int DefaultRowsPerPage = 75;
        private readonly int _reportColumns;
        private readonly int[] _visibleColumns;

        public AdhesionBatchReadingsReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics, int reportColumns, int[] visibleColumns = null) : base(config, batch, statistics)
        {
            // CurrentPage starts unset. AddReadings reads CurrentPage.Size, so NewPage has to run
            // before it, which is the order GenerateReport uses.
            CurrentPage = null;
            _reportColumns = reportColumns;
            _visibleColumns = visibleColumns;
        }

        /// <summary>
        /// Reads the statistics stored with the first entry of Batches rather than keeping its own
        /// copy of the constructor argument.
        /// </summary>
        public IBatchStatistics Statistics => Batches[0].Statistics;

        public override void GenerateReport()
        {
            NewPage();
            AddHeader();
            AddReadings(GetRowsPerPage());
            ExpandReport();
        }

        protected virtual void AddReadings(int rows)
        {
            ReportItemAdhesionReadings readings = new ReportItemAdhesionReadings(CurrentPage);
            readings.LineColor = XmlColor.FromRgb(224, 224, 224);
            readings.BatchIndex = 0;
            readings.HorizontalAnchor = HorizontalAnchors.Stretch;
            readings.X = 10.0f;
            readings.Y = 30.0f;
            // Leaves a 10-unit margin on each side. For example, a page width of 210 gives a grid
            // width of 190. Starting at Y 30 with height minus 60 also leaves 30 units below the
            // grid.
            readings.Width = CurrentPage.Size.Width - 20.0f;
            readings.Height = CurrentPage.Size.Height - 60.0f;
            readings.Rows = rows;
            readings.Columns = _reportColumns;
            readings.VerticalHeader = true;
            readings.ShowDateTime = true;
            // A null column list means every visible column is shown; otherwise only the given
            // column indexes are selected.
            if (_visibleColumns == null)
                readings.SelectAllVisibleColumns();
            else
                readings.SelectColumns(_visibleColumns);
        }

        protected virtual int GetRowsPerPage()
        {
            return AdhesionBatchReadingsReport.DefaultRowsPerPage;
        }
    }
}
