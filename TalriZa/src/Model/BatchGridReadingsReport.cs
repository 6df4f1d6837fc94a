/*
 * Builds a readings-grid report for a batch. Each visible column index gets its own page with a
 * header and a grid-readings item for that index. The report is expanded once all pages are built.
 */
using System.Drawing;
using TalriZa.Extensions;
using TalriZa.Helpers;

namespace TalriZa.Model
{
    public class BatchGridReadingsReport<T> : BatchReport<T> where T : Batch
    {
        protected const int DefaultColumnsPerPage = 15;
        protected const int DefaultRowsPerPage = 40;

        private int _layer;

        public BatchGridReadingsReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics) : base(config, batch, statistics)
        {
            CurrentPage = null;
        }

        public IBatchStatistics Statistics => Batches[0].Statistics;

        public override void GenerateReport()
        {
            // Each visible column index becomes one page. _layer carries the index into
            // AddReadings, so it must be set before that call.
            foreach (var layer in Batch.GetVisibleColumnIndexes())
            {
                _layer = layer;
                NewPage();
                AddHeader();
                AddReadings();
            }
            ExpandReport();
        }

        #region add readings

        protected virtual void AddReadings()
        {
            // The item is given the current page as its parent and reads batch 0 of the report. It
            // sits 10 units in from each side (width minus 20) and 30 from the top and bottom
            // (height minus 60).
            var readings = new ReportItemGridReadings(CurrentPage);
            readings.LineColor = XmlColor.FromRgb(224, 224, 224);
            readings.BatchIndex = 0;
            readings.HorizontalAnchor = HorizontalAnchors.Stretch;
            readings.X = 10;
            readings.Y = 30;
            readings.Width = CurrentPage.Size.Width - 20;
            readings.Height = CurrentPage.Size.Height - 60;
            readings.Rows = DefaultRowsPerPage;
            readings.Columns = DefaultColumnsPerPage;
            readings.Layer = _layer;
            readings.ShowLimitColors = true;
        }
        #endregion

        #region CalculateRowsPerPage
        /// <summary>
        /// Returns the fixed 40. AddReadings takes Rows from the constant directly, not through
        /// this method.
        /// </summary>
        protected virtual int GetRowsPerPage()
        {
            return DefaultRowsPerPage;
        }
        #endregion
    }
}
