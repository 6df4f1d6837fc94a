/*
 * Writes the appearance-specific sections of a batch export into a FlexCel worksheet by extending
 * the BatchExporter hooks. Every method reads and advances the inherited Row cursor, so each
 * section lands directly below whatever was written before it. AddDetails runs the base details
 * first and then appends a calibration section. That section's rows depend on which calibration
 * data the batch carries, and it can be empty. Each section has a full-width title row, labels
 * merged over columns 1–4 and values over 5 to MaxColumn, then fills, borders and one blank spacer
 * row.
 */
using System;

using TalriZa.Model;
using TalriZa.Portable;

using FlexCel.Core;

using TalriZa.Extensions;
using TalriZa.Services;

namespace TalriZa.Services
{
    public class AppearanceBatchExporter : BatchExporter
    {
        public AppearanceBatchExporter(ExcelFile xls, Project project, AppearanceBatch batch, int sheet, bool showType, ExportType exportType) : base(xls, project, batch, sheet, showType, exportType)
        {            
        }

        /// <summary>
        /// Typed view of the inherited batch; the explicit cast throws InvalidCastException unless
        /// base.Batch returns an AppearanceBatch, such as the one passed to the constructor.
        /// </summary>
        internal AppearanceBatch Batch
        {
            get 
            {
                return (AppearanceBatch)base.Batch;
            }
        }

        /// <summary>
        /// The calibration block goes after base.AddDetails returns, so it sits below everything
        /// the base writes; swapping the calls would move it above.
        /// </summary>
        protected override void AddDetails()
        {
            base.AddDetails();

            this.AddDetailsCalibration();
        }

        /// <summary>
        /// Writes a title, three fixed rows and one optional row. Starting at Row 10, the block
        /// ends on row 13 without a standard name or on row 14 with one, and Row finishes two rows
        /// past that end.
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

            // Null and empty standard names both skip the row; the formatting below still fits
            // because its ranges are bound to Row - 1.
            if (!String.IsNullOrEmpty(Batch.StandardName))
            {
                Xls.MergeCells(Row, 1, Row, 4);
                Xls.SetCellValue(Row, 1, AppResources.GlossStandard);
                Xls.MergeCells(Row, 5, Row, this.MaxColumn);
                Xls.SetCellValue(Row, 5, Batch.StandardName);
                Row++;
            }

            // Left-aligns the value column, fills the title row and label columns, and draws the
            // outer frame, a divider right of column 4 and a line under the last row.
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

        /// <summary>
        /// Picks one of two calibration sources. If Has408407CalibrationInfo and Downloaded are
        /// both true, only the calibrated and certified dates are written. Otherwise
        /// BatchCalibrationInfo is used, but only when its Enabled flag is set. If neither applies,
        /// no rows are written.
        /// </summary>
        protected void AddDetailsCalibration()
        {
            int startRow = Row;
            // Both flags must hold; a batch that has the info but is not Downloaded falls through
            // to the BatchCalibrationInfo branch.
            if (Batch.Has408407CalibrationInfo && Batch.Downloaded)
            {
                Xls.MergeCells(Row, 1, Row, MaxColumn);
                Xls.SetCellValue(Row, 1, AppResources.Calibration);
                Row++;

                Xls.MergeCells(Row, 1, Row, 4);
                Xls.SetCellValue(Row, 1, AppResources.CalibratedDate);
                Xls.MergeCells(Row, 5, Row, MaxColumn);
                Xls.SetCellValue(Row, 5, Batch.CalibratedDate, DateFormatIndex);
                Row++;

                Xls.MergeCells(Row, 1, Row, 4);
                Xls.SetCellValue(Row, 1, AppResources.CertifiedDate);
                Xls.MergeCells(Row, 5, Row, MaxColumn);
                Xls.SetCellValue(Row, 5, Batch.CertifiedDate, DateFormatIndex);
                Row++;
            }
            else
            {
                // This branch writes serial, date and three reference readings, and its Enabled
                // flag alone decides whether anything is written.
                var info = Batch.BatchCalibrationInfo;
                if (info.Enabled)
                {
                    Xls.MergeCells(Row, 1, Row, MaxColumn);
                    Xls.SetCellValue(Row, 1, AppResources.Calibration);
                    Row++;
                    
                    Xls.MergeCells(Row, 1, Row, 4);
                    Xls.SetCellValue(Row, 1, AppResources.SerialNumber);
                    Xls.MergeCells(Row, 5, Row, MaxColumn);
                    Xls.SetCellValue(Row, 5, info.Serial);
                    Row++;

                    Xls.MergeCells(Row, 1, Row, 4);
                    Xls.SetCellValue(Row, 1, AppResources.CalibratedDate);
                    Xls.MergeCells(Row, 5, Row, MaxColumn);
                    Xls.SetCellValue(Row, 5, info.Date, DateFormatIndex);
                    Row++;

                    Xls.MergeCells(Row, 1, Row, 4);
                    // The angle number fills the XAngle label format. The matching reading uses
                    // the "0.0" pattern, so 12.34 shows as "12.3", with the decimal separator of
                    // the current culture.
                    Xls.SetCellValue(Row, 1, String.Format(AppResources.XAngle, 20));
                    Xls.MergeCells(Row, 5, Row, MaxColumn);
                    Xls.SetCellValue(Row, 5, info.Reference20.ToString("0.0"));
                    Row++;

                    Xls.MergeCells(Row, 1, Row, 4);
                    Xls.SetCellValue(Row, 1, String.Format(AppResources.XAngle, 60));
                    Xls.MergeCells(Row, 5, Row, MaxColumn);
                    Xls.SetCellValue(Row, 5, info.Reference60.ToString("0.0"));
                    Row++;

                    Xls.MergeCells(Row, 1, Row, 4);
                    Xls.SetCellValue(Row, 1, String.Format(AppResources.XAngle, 85));
                    Xls.MergeCells(Row, 5, Row, MaxColumn);
                    Xls.SetCellValue(Row, 5, info.Reference85.ToString("0.0"));
                    Row++;
                }            
            }

            // When nothing was written, startRow equals Row. Formatting and the spacer row are
            // then skipped; without this check the ranges would end at startRow - 1, above the
            // block.
            if (startRow != Row)
            {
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

        /// <summary>
        /// Writes a title, type and serial: from Row 10 the rows are 10–12, formatting covers
        /// 10–12, and Row ends at 14 after the spacer.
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
