/*
 * Writes the adhesion-specific sections of a batch export into a FlexCel worksheet by overriding
 * hooks of BatchExporter. Both methods share the inherited Row cursor. Each one starts at the
 * current Row and writes a title row merged across all columns. It then writes label/value rows,
 * with labels merged over columns 1–4 and values over 5 to MaxColumn, and advances Row once per
 * row written. Finally it draws fills and borders over the block.
 */
using System;

using TalriZa.Model;
using TalriZa.Portable;
using FlexCel.Core;

using TalriZa.Extensions;
using TalriZa.Services;

namespace TalriZa.Services
{
    public class AdhesionBatchExporter : BatchExporter
    {
        public AdhesionBatchExporter(ExcelFile xls, Project project, AdhesionBatch batch, int sheet, bool showType, ExportType exportType) : base(xls, project, batch, sheet, showType, exportType)
        {

        }

        /// <summary>
        /// Typed view of the inherited batch; the explicit cast throws InvalidCastException unless
        /// base.Batch returns an AdhesionBatch, such as the one passed to the constructor.
        /// </summary>
        internal AdhesionBatch Batch
        {
            get
            {
                return (AdhesionBatch)base.Batch;
            }
        }

        /// <summary>
        /// Writes the title plus eleven unconditional rows, so the block always spans 12 rows plus
        /// a spacer: starting at Row 10, details fill rows 11–21, formatting covers 10–21, and Row
        /// ends at 23 with row 22 empty.
        /// </summary>
        protected override void AddDetailsBatch()
        {
            int startRow = Row;
            Xls.MergeCells(Row, 1, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 1, AppResources.Batch);
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.NameInGauge);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 5, Batch.Name);
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.Location);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 5, Batch.PathInProject);
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.CreatedDate);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 5, Batch.CreatedDate, DateFormatIndex);
            Row++;

            // Units come from column 0 only and are reused for both the limit and the target rate
            // rows below.
            var units = Batch.GetColumn(0).GetUnits();

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.DollySize);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 5, Batch.DollySize.GetDescription());
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.PullTo);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            // Only the PullToMax flag decides the text: Maximum when true, otherwise the Limit
            // resource string.
            Xls.SetCellValue(Row, 5, Batch.PullToMax ? AppResources.Maximum : AppResources.Limit);
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.Limit);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            // Shows the "LowLimit" value of column 0, formatted with the column-0 units and their
            // unit label.
            Xls.SetCellValue(Row, 5, units.ToDisplayStringWithUnit(Batch.GetLimitValue(0, "LowLimit")));
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.Layers);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 5, Batch.Layers.GetDescription());
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.HoldTime);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 5, string.Format(AppResources.XSeconds, Batch.HoldTime));
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.TargetRate);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            // "/s" is appended after the unit-formatted text, so the per-second suffix follows the
            // unit label.
            Xls.SetCellValue(Row, 5, string.Format("{0}/s", units.ToDisplayStringWithUnit(Batch.TargetRate)));
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.SkirtType);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 5, AdhesionBatch.FullNameForSkirtType(Batch.SkirtType));
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.Cutter);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 5, Batch.Cutter.GetDescription());
            Row++;

            // Every range ends at Row - 1, the last written row, so this must run after all rows
            // are added. It left-aligns values, fills the title row and label columns, draws the
            // outer frame and a divider right of column 4, and underlines the last row.
            Xls.SetCellFormat(startRow, 5, Row - 1, 5, LeftAlignFormat, ApplyHAlignFormat);
            Xls.SetCellFormat(startRow, 1, startRow, MaxColumn, FillFormat, ApplyFill);
            Xls.SetCellFormat(startRow, 1, Row - 1, 4, FillFormat, ApplyFill);
            Xls.SetCellFormat(startRow, 1, startRow, MaxColumn, StyleFormat, ApplyTopFormat);
            Xls.SetCellFormat(startRow, 1, startRow, MaxColumn, StyleFormat, ApplyBottomFormat);
            Xls.SetCellFormat(startRow, 1, Row - 1, 1, StyleFormat, ApplyLeftFormat);
            Xls.SetCellFormat(startRow, MaxColumn, Row - 1, MaxColumn, StyleFormat, ApplyRightFormat);
            Xls.SetCellFormat(startRow, 4, Row - 1, 4, StyleFormat, ApplyRightFormat);
            Xls.SetCellFormat(Row - 1, 1, Row - 1, MaxColumn, StyleFormat, ApplyBottomFormat);
            // Leaves one empty row so the next section starts after a gap.
            Row++;
        }

        /// <summary>
        /// Same layout with two rows after the title: from Row 10, the title is on 10, type on 11
        /// and serial on 12, formatting covers 10–12, and Row ends at 14.
        /// </summary>
        protected override void AddDetailsGauge()
        {
            int startRow = Row;
            Xls.MergeCells(Row, 1, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 1, AppResources.Gauge);
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.Type);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 5, Batch.GaugeType);
            Row++;

            Xls.MergeCells(Row, 1, Row, 4);
            Xls.SetCellValue(Row, 1, AppResources.SerialNumber);
            Xls.MergeCells(Row, 5, Row, this.MaxColumn);
            Xls.SetCellValue(Row, 5, Batch.GaugeId);
            Row++;

            Xls.SetCellFormat(startRow, 5, Row - 1, 5, LeftAlignFormat, ApplyHAlignFormat);
            Xls.SetCellFormat(startRow, 1, startRow, MaxColumn, FillFormat, ApplyFill);
            Xls.SetCellFormat(startRow, 1, Row - 1, 4, FillFormat, ApplyFill);
            Xls.SetCellFormat(startRow, 1, startRow, MaxColumn, StyleFormat, ApplyTopFormat);
            Xls.SetCellFormat(startRow, 1, startRow, MaxColumn, StyleFormat, ApplyBottomFormat);
            Xls.SetCellFormat(startRow, 1, Row - 1, 1, StyleFormat, ApplyLeftFormat);
            Xls.SetCellFormat(startRow, MaxColumn, Row - 1, MaxColumn, StyleFormat, ApplyRightFormat);
            Xls.SetCellFormat(startRow, 4, Row - 1, 4, StyleFormat, ApplyRightFormat);
            Xls.SetCellFormat(Row - 1, 1, Row - 1, MaxColumn, StyleFormat, ApplyBottomFormat);
            Row++;
        }
    }
}
