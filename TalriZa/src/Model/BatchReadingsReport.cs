/*
 * Lays out a batch's readings as a grid on one report page. GenerateReport opens the page, adds
 * the header, places a single readings item sized from the page, then calls ExpandReport. The
 * layout options given to the constructor stay in fields until AddReadings reads them.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
    public class BatchReadingsReport<T> : BatchReport<T> where T : Batch
    {
        /// <summary>
        /// Rows per page unless a subclass overrides GetRowsPerPage.
        /// </summary>
        protected const int DefaultRowsPerPage = 75;

        private int _reportColumns;

        private bool _showType;

        private bool _verticalHeader;

        /// <summary>
        /// Null means every visible column is selected; otherwise only these column indexes are
        /// shown.
        /// </summary>
        private int[] _visibleColumns;

        public BatchReadingsReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics, int reportColumns, bool verticalHeader = false, int[] visibleColumns = null, bool showType = false)
           : base(config, batch, statistics)
        {
            // CurrentPage starts null, so NewPage must run before anything reads CurrentPage.Size.
            CurrentPage = null;
            _reportColumns = reportColumns;
            _verticalHeader = verticalHeader;
            _visibleColumns = visibleColumns;
            _showType = showType;
        }

        public IBatchStatistics Statistics
        {
            get { return Batches[0].Statistics; }
        }

        public override void GenerateReport()
        {
            NewPage();

            AddHeader();

            AddReadings(GetRowsPerPage());

            ExpandReport();
        }

        protected virtual void AddReadings(int rows)
        {
            // The item keeps 10-unit margins at the sides and 30 at the top and bottom: on a 595 x
            // 842 page it spans X 10 to 585 and Y 30 to 812.
            var readings = new ReportItemReadings(CurrentPage)
            {
                LineColor = XmlColor.FromRgb(224, 224, 224),
                BatchIndex = 0,
                HorizontalAnchor = HorizontalAnchors.Stretch,
                X = 10,
                Y = 30,
                Width = CurrentPage.Size.Width - 20,
                Height = CurrentPage.Size.Height - 60,
                Rows = rows,
                Columns = _reportColumns,
                VerticalHeader = _verticalHeader,
                ShowType = _showType,
                ShowDateTime = true,
                ShowLongLat = true
            };

            if (_visibleColumns == null)
            {
                readings.SelectAllVisibleColumns();
            }
            else
            {
                readings.SelectColumns(_visibleColumns);
            }
        }

        protected virtual int GetRowsPerPage()
        {
            return DefaultRowsPerPage;
        }
    }
}
