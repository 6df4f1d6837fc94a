/*
 * Lays out an appearance batch summary on the multi-column summary layout. AddCharts stacks a
 * titled individuals chart in the chart column for each visible column among the first three.
 * AddRightColumn lets the base fill the details column, then appends a calibration table. The
 * calibration table uses the 408407 calibration dates when the batch has them and has been
 * downloaded. Otherwise it uses the batch's own calibration info, and only when that info is
 * enabled. The table is placed at DetailsY and advances it, so anything added later stacks below.
 */
using System.Linq;
using TalriZa.Portable;
using TalriZa.Model;

namespace TalriZa.Model
{
    public class AppearanceBatchSummaryReport : MultiColumnBatchSummaryReport<AppearanceBatch>
    {
        public AppearanceBatchSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics) : base(config, batch, statistics)
        {
            BottomY = 165.0f;
        }

        protected override void AddCharts()
        {
            float y = 30.0f;
            int[] visibleColumns = Batch.GetVisibleColumnIndexes();
            // Only columns 0 to 2 are considered. A hidden column leaves no gap, because y moves
            // on only when a chart is drawn.
            for (int i = 0; i < 3; i++) {
                if (visibleColumns.Contains(i)) {
                    ReportItemIndividualsChart chart = new ReportItemIndividualsChart(CurrentPage);
                    chart.Border = Borders.None;
                    chart.Title = "";
                    chart.BatchIndex = 0;
                    chart.HorizontalAnchor = TalriZa.Model.HorizontalAnchors.Stretch;
                    // The chart is inset 3 units inside the bordered title frame. The frame is 40
                    // high, and the chart spans y+3 to y+37, leaving 3 units at the bottom.
                    chart.X = ChartColumnX + 3.0f;
                    chart.Y = y +3.0f;
                    chart.Width = ChartColumnWidth - 6.0f;
                    chart.Height = 34.0f;
                    chart.Column = i;

                    // A two-row, one-column table forms the frame. Row 0 holds the bold column
                    // name, and row 1 is an empty cell that the chart overlays.
                    ReportItemTable title = new ReportItemTable(CurrentPage);
                    title.HorizontalAnchor = TalriZa.Model.HorizontalAnchors.Stretch;
                    title.X = ChartColumnX;
                    title.Y = y;
                    title.Width = ChartColumnWidth;
                    title.Height = 40;
                    title.Columns = 1;
                    title.Rows = 2;
                    title.RowHeights[0] = new Row(false, 3.0f);
                    title.RowHeights[1] = new Row(true, 1.0f);
                    title.ColumnWidths[0] = new Column(true, 1.0f);
                    FontInfo font = new FontInfo();
                    font.FontStyle = FontStyle.Bold;
                    title.Cells.Add(new CellLocation(0, 0), new CellDetails(Batch.GetColumn(i).Name, StringAlignment.Center, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, font));
                    title.Cells.Add(new CellLocation(1, 0), new CellDetails("", StringAlignment.Near, StringAlignment.Near, 1, 1));

                    // Each chart block takes 45 units: a 40-unit frame plus a 5-unit gap. For
                    // example, with columns 0 and 2 visible, the frames sit at y 30 and 75.
                    y += 45.0f;
                }
            }
        }

        private void AddCalibration()
        {
            // The 408407 dates take priority. Their table holds only the calibrated and certified
            // dates.
            if (Batch.Has408407CalibrationInfo && Batch.Downloaded)
            {
                ReportItemResultTable calibration = new ReportItemResultTable(CurrentPage);
                calibration.HorizontalAnchor = TalriZa.Model.HorizontalAnchors.Right;
                calibration.X = DetailsColumnX;
                calibration.Y = DetailsY;
                calibration.Width = DetailsColumnWidth;
                calibration.Initialise(1, 0.5f, AppResources.Calibration);                
                calibration.AddRow(AppResources.CalibratedDate, Batch.CalibratedDate.SafeToString());
                calibration.AddRow(AppResources.CertifiedDate, Batch.CertifiedDate.SafeToString());
                // Moves DetailsY past this table plus a 4-unit gap, so the next right-column item
                // starts below it.
                DetailsY += calibration.Height + 4.0f;
            }
            else
            {
                AppearanceBatch.CalibrationInfo calibrationInfo = Batch.BatchCalibrationInfo;
                if (calibrationInfo.Enabled) {
                    ReportItemResultTable calibration = new ReportItemResultTable(CurrentPage);
                    calibration.HorizontalAnchor = TalriZa.Model.HorizontalAnchors.Right;
                    calibration.X = DetailsColumnX;
                    calibration.Y = DetailsY;
                    calibration.Width = DetailsColumnWidth;
                    calibration.Initialise(1, 0.5f, AppResources.Calibration);
                    calibration.AddRow(AppResources.SerialNumber, calibrationInfo.Serial);
                    calibration.AddRow(AppResources.CalibratedDate, calibrationInfo.Date.SafeToString());
                    // Reference values that are NaN get no row. The rest are shown to one decimal
                    // place, labelled with their angle of 20, 60 or 85.
                    if (!double.IsNaN(calibrationInfo.Reference20)) {
                        calibration.AddRow(string.Format(AppResources.XAngle, 20), calibrationInfo.Reference20.ToString("0.0"));
                    }
                    if (!double.IsNaN(calibrationInfo.Reference60)) {
                        calibration.AddRow(string.Format(AppResources.XAngle, 60), calibrationInfo.Reference60.ToString("0.0"));
                    }
                    if (!double.IsNaN(calibrationInfo.Reference85)) {
                        calibration.AddRow(string.Format(AppResources.XAngle, 85), calibrationInfo.Reference85.ToString("0.0"));
                    }
                    DetailsY += calibration.Height + 4.0f;
                }
            }
        }

        protected override void AddRightColumn()
        {
            // The base content is placed first, so the calibration table lands below it at the
            // updated DetailsY.
            base.AddRightColumn();
            AddCalibration();
        }
    }
}
