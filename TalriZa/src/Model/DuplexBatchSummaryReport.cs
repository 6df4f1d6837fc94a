/*
 * Fills the right column of a duplex batch summary by calling its sections in a fixed order:
 * project and batch labels, gauge, probe, batch details, calibration, then multi-column statistics
 * and limits. Each section is placed at DetailsY and advances it by its height plus a 4-unit gap,
 * so call order sets vertical order. Calibration takes one of two forms. Without a calibration
 * history it is a label/value table of the two stored side calibrations. With a history it is a
 * grid holding one row per history entry per side.
 */
using System;
using TalriZa.Portable;
namespace TalriZa.Model
{
    public class DuplexBatchSummaryReport<T> : BatchSummaryReport<T> where T : DuplexBatch
    {
        public DuplexBatchSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics) : base(config, batch, statistics)
        {
        }

        protected override void AddRightColumn()
        {
            AddProjectLabels();
            AddBatchLabels();
            AddGaugeDetails();
            AddProbeDetails();
            AddBatchDetails();
            // A null or empty history falls back to the single two-side calibration table.
            if (Batch.CalibrationHistory == null || Batch.CalibrationHistory.Length == 0) {
                AddCalibration();
            } else {
                AddCalibrations();
            }
            AddMultiColumnStatistics();
            AddMultiColumnLimits();
        }

        private void AddProbeDetails()
        {
            // The probe table appears only when a probe type is set. Within it, the serial row
            // appears only when a probe id is also set.
            if (!string.IsNullOrEmpty(Batch.ProbeType)) {
                ReportItemResultTable probeTable = new ReportItemResultTable(CurrentPage);
                probeTable.HorizontalAnchor = TalriZa.Model.HorizontalAnchors.Right;
                probeTable.X = DetailsColumnX;
                probeTable.Y = DetailsY;
                probeTable.Width = DetailsColumnWidth;
                probeTable.Initialise(1, 0.5f, AppResources.Probe);
                probeTable.AddRow(AppResources.Type, Batch.ProbeType);
                if (!string.IsNullOrEmpty(Batch.ProbeId)) {
                    probeTable.AddRow(AppResources.SerialNumber, Batch.ProbeId);
                }
                DetailsY += probeTable.Height + 4.0f;
            }
        }

        private void AddCalibrations()
        {
            ReportItemTable calibrations = new ReportItemTable(CurrentPage);
            calibrations.HorizontalAnchor = HorizontalAnchors.Right;
            calibrations.X = DetailsColumnX;
            calibrations.Y = DetailsY;
            calibrations.Width = DetailsColumnWidth;

            ThicknessBatch.CalibrationHistoryInfo[] history = Batch.CalibrationHistory;
            // Units from column 0 format every foil value in the grid.
            BaseUnits units = Batch.GetColumn(0).GetUnits();

            calibrations.Painter.Columns = 4;
            // Existing widths, heights and cells are cleared so the painter holds only the entries
            // set below.
            calibrations.Painter.ColumnWidths.Clear();
            calibrations.Painter.RowHeights.Clear();

            // The four column fractions add up to 1.0 (0.35 + 0.15 + 0.25 + 0.25).
            calibrations.Painter.ColumnWidths[0] = new Column(true, 0.35f);
            calibrations.Painter.ColumnWidths[1] = new Column(true, 0.15f);
            calibrations.Painter.ColumnWidths[2] = new Column(true, 0.25f);
            calibrations.Painter.ColumnWidths[3] = new Column(true, 0.25f);
            calibrations.Painter.RowHeights[0] = new Row(false, 3.0f);

            calibrations.Painter.Cells.Clear();
            FontInfo font = new FontInfo();
            font.FontStyle = FontStyle.Bold;
            calibrations.Painter.Cells.Add(new CellLocation(0, 0), new CellDetails(AppResources.Calibration, StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, font));
            calibrations.Painter.Cells.Add(new CellLocation(0, 1), new CellDetails(AppResources.Type, StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, font));
            calibrations.Painter.Cells.Add(new CellLocation(0, 2), new CellDetails(AppResources.ThinFoil, StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, font));
            calibrations.Painter.Cells.Add(new CellLocation(0, 3), new CellDetails(AppResources.ThickFoil, StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, font));

            // Row 0 holds the bold headers, so data starts at row 1. For example, two history
            // entries with two sides each fill rows 1 to 4 and leave row at 5.
            int row = 1;
            for (int i = 0; i < history.Length; i++) {
                for (int side = 0; side < history[i].SideInfo.Length; side++) {
                    // The first cell joins the side's calibration date with the range of readings
                    // that calibration covers.
                    calibrations.Painter.Cells.Add(new CellLocation(row, 0), new CellDetails($"{history[i].SideInfo[side].DateAsString()} ({history[i].ReadingFrom} - {history[i].ReadingTo})", StringAlignment.Center, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));
                    calibrations.Painter.Cells.Add(new CellLocation(row, 1), new CellDetails($"{Batch.GetSideType(side)}", StringAlignment.Center, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));
                    calibrations.Painter.Cells.Add(new CellLocation(row, 2), new CellDetails($"{units.ToDisplayString(history[i].SideInfo[side].ThinFoil)}", StringAlignment.Center, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));
                    calibrations.Painter.Cells.Add(new CellLocation(row, 3), new CellDetails($"{units.ToDisplayString(history[i].SideInfo[side].ThickFoil)}", StringAlignment.Center, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));
                    calibrations.Painter.RowHeights[row] = new Row(false, 3.0f);
                    row++;
                }
            }
            calibrations.Painter.Rows = row;
            // Every row is 3 units high, so height is rows times 3. For example, 5 rows give 15.
            calibrations.Height = calibrations.Painter.Rows * 3.0f;
            
            DetailsY += calibrations.Height + 4.0f;
        }

        private void AddCalibration()
        {
            ReportItemResultTable calibration = new ReportItemResultTable(CurrentPage);
            calibration.HorizontalAnchor = TalriZa.Model.HorizontalAnchors.Right;
            calibration.X = DetailsColumnX;
            calibration.Y = DetailsY;
            calibration.Width = DetailsColumnWidth;
            calibration.Initialise(1, 0.5f, AppResources.Calibration);
            BaseUnits units = Batch.GetColumn(0).GetUnits();

            DuplexBatch.CalibrationInfo[] cal = new DuplexBatch.CalibrationInfo[] {
                Batch.CalibrationInfoSide0,
                Batch.CalibrationInfoSide1
            };
            // Side 0 is labelled Ferrous and side 1 Zinc. A side that is not enabled adds no rows.
            for (int i = 0; i < 2; i++) {
                if (cal[i].Enabled) {
                    calibration.AddRow(AppResources.Type, i == 0 ? AppResources.Ferrous : AppResources.Zinc);
                    calibration.AddRow(AppResources.CalibratedDate, cal[i].DateAsString(false));
                    calibration.AddRow(AppResources.ThickFoil, units.ToDisplayStringWithUnit(cal[i].ThickFoil));
                    calibration.AddRow(AppResources.ThinFoil, units.ToDisplayStringWithUnit(cal[i].ThinFoil));
                    if (Batch.HasOffset) {
                        // Each enabled side adds its own offset row.
                        calibration.AddRow(AppResources.Offset, Batch.GetAltOffsetValue(i).ToString());
                    }
                }
            }
            // The table is placed and DetailsY advances even when neither side is enabled, leaving
            // only the title.
            DetailsY += calibration.Height + 4.0f;
        }
    }
}
