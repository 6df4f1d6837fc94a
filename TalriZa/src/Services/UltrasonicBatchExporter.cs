/*
 * Writes an ultrasonic batch into a FlexCel worksheet, building on the layout helpers and running
 * state of BatchExporter. AddDetails stacks the project, label, gauge and batch sections, then a
 * calibration block, all advancing the shared Row counter. AddReadings either defers to the base
 * reading list or, when the batch has grid dimensions, draws one bordered grid per visible column.
 * Those grids are placed from PhotosColumn onward, and PhotosColumn is then moved past them.
 */
using System;
using System.Linq;
using TalriZa.Extensions;
using TalriZa.Model;
using TalriZa.Portable;
using FlexCel.Core;

namespace TalriZa.Services
{
    public class UltrasonicBatchExporter : BatchExporter
    {
        /// <summary>
        /// Re-types the batch held by the base class; the constructor hands an UltrasonicBatch to
        /// the base, which this cast relies on.
        /// </summary>
        internal UltrasonicBatch Batch
        {
            get { return (UltrasonicBatch) base.Batch; }
        }

        public UltrasonicBatchExporter(FlexCel.Core.ExcelFile xls, Project project, UltrasonicBatch batch, int sheet, bool showType,
                                       ExportType exportType)
            : base(xls, project, batch, sheet, showType, exportType)
        {
        }

        protected override void AddDetails()
        {
            // The sections appear top to bottom in this call order, and AddCalibration begins at
            // whatever Row the earlier helpers leave.
            AddDetailsProject();
            AddDetailsLabels();
            AddDetailsGauge();
            AddDetailsBatch();
            AddCalibration();
        }

        public void AddCalibration()
        {
            // Only a MaterialThicknessBatch that reports calibration info gets a block; for any
            // other batch nothing is written and Row is left unchanged.
            MaterialThicknessBatch b = Batch as MaterialThicknessBatch;
            if (b != null && b.HasCalibrationInfo)
            {
                UltrasonicBatch.CalibrationInfo ci = b.BatchCalibrationInfo;
                BaseUnits thicknessUnits = b.GetColumn(0).GetUnits();
                // Thickness units format the calibration point values, while velocity units format
                // the velocity row.
                MaterialThicknessUnits mtU = b.Units.MaterialThicknessUnits;
                MaterialVelocityUnits mvU = b.Units.MaterialVelocityUnits;

                // The block's first row is kept so the fills and borders below can span from the
                // header to the last written row.
                int firstRow = Row;

                //Calibration
                Xls.MergeCells(Row, 1, Row, MaxColumn);
                // Each row that follows puts a label merged over columns 1 to 4 and a value merged
                // over columns 5 to MaxColumn.
                Xls.SetCellValue(Row, 1, AppResources.Calibration);
                Row++;

                //Serial
                Xls.MergeCells(Row, 1, Row, 4);
                Xls.SetCellValue(Row, 1, AppResources.SerialNumber);
                Xls.MergeCells(Row, 5, Row, MaxColumn);
                Xls.SetCellValue(Row, 5, ci.TransducerSerial);
                Row++;

                //Frequency
                Xls.MergeCells(Row, 1, Row, 4);
                Xls.SetCellValue(Row, 1, AppResources.Frequency);
                Xls.MergeCells(Row, 5, Row, MaxColumn);
                Xls.SetCellValue(Row, 5, ci.TransducerFrequency);
                Row++;

                //Diameter
                Xls.MergeCells(Row, 1, Row, 4);
                Xls.SetCellValue(Row, 1, AppResources.Diameter);
                Xls.MergeCells(Row, 5, Row, MaxColumn);
                Xls.SetCellValue(Row, 5, ci.TransducerSize);
                Row++;

                //Probe Category
                Xls.MergeCells(Row, 1, Row, 4);
                Xls.SetCellValue(Row, 1, AppResources.Type);
                Xls.MergeCells(Row, 5, Row, MaxColumn);
                Xls.SetCellValue(Row, 5, ci.GetProbeCategory());
                Row++;

                // The delay-line row is added only when a description exists, so the block height
                // varies.
                if (!String.IsNullOrEmpty(ci.GetDelayLineDescription()))
                {
                    Xls.MergeCells(Row, 1, Row, 4);
                    Xls.SetCellValue(Row, 1, AppResources.DelayLine);
                    Xls.MergeCells(Row, 5, Row, MaxColumn);
                    Xls.SetCellValue(Row, 5, ci.GetDelayLineDescription());
                    Row++;
                }

                // The date row is likewise optional, and the date text goes through the helper
                // rather than plain ToString.
                if (ci.HasDate)
                {
                    //Date
                    Xls.MergeCells(Row, 1, Row, 4);
                    Xls.SetCellValue(Row, 1, AppResources.Date);
                    Xls.MergeCells(Row, 5, Row, MaxColumn);
                    Xls.SetCellValue(Row, 5, DateTimeHelper.SafeToString(ci.Date));
                    Row++;
                }

                //Method
                Xls.MergeCells(Row, 1, Row, 4);
                Xls.SetCellValue(Row, 1, AppResources.CalibrationMethod);
                Xls.MergeCells(Row, 5, Row, MaxColumn);
                Xls.SetCellValue(Row, 5, ci.UltrasonicCalibrationMethod.GetDescription());
                Row++;

                // The method decides how many extra rows follow: Velocity and Factory add one,
                // Material one, SinglePoint two, TwoPoint three and ReferenceThickness one. A
                // method not listed adds none. For example, a TwoPoint calibration with a delay
                // line and no date gives 1 header + 4 fixed + 1 delay + 1 method + 3 = 10 rows.
                switch (ci.UltrasonicCalibrationMethod)
                {
                    case UltrasonicBatchCalibrationMethods.Velocity:
                    case UltrasonicBatchCalibrationMethods.Factory:
                        //Velocity
                        Xls.MergeCells(Row, 1, Row, 4);
                        Xls.SetCellValue(Row, 1, AppResources.Velocity);
                        Xls.MergeCells(Row, 5, Row, MaxColumn);
                        Xls.SetCellValue(Row, 5, mvU.ToDisplayStringWithUnit(ci.Velocity));
                        Row++;
                        break;
                    case UltrasonicBatchCalibrationMethods.Material:
                        //Material
                        Xls.MergeCells(Row, 1, Row, 4);
                        Xls.SetCellValue(Row, 1, AppResources.Material);
                        Xls.MergeCells(Row, 5, Row, MaxColumn);
                        Xls.SetCellValue(Row, 5, ci.UltrasonicMaterial.GetDescription());
                        Row++;
                        break;
                    case UltrasonicBatchCalibrationMethods.SinglePoint:
                        //Velocity
                        Xls.MergeCells(Row, 1, Row, 4);
                        Xls.SetCellValue(Row, 1, AppResources.Velocity);
                        Xls.MergeCells(Row, 5, Row, MaxColumn);
                        Xls.SetCellValue(Row, 5, mvU.ToDisplayStringWithUnit(ci.Velocity));
                        Row++;
                        //Point 1
                        Xls.MergeCells(Row, 1, Row, 4);
                        Xls.SetCellValue(Row, 1, string.Format(AppResources.PointX, 1));
                        Xls.MergeCells(Row, 5, Row, MaxColumn);
                        Xls.SetCellValue(Row, 5, mtU.ToDisplayStringWithUnit(ci.Point1Thickness));
                        Row++;
                        break;
                    case UltrasonicBatchCalibrationMethods.TwoPoint:
                        //Velocity
                        Xls.MergeCells(Row, 1, Row, 4);
                        Xls.SetCellValue(Row, 1, AppResources.Velocity);
                        Xls.MergeCells(Row, 5, Row, MaxColumn);
                        Xls.SetCellValue(Row, 5, mvU.ToDisplayStringWithUnit(ci.Velocity));
                        Row++;
                        //Point 1
                        Xls.MergeCells(Row, 1, Row, 4);
                        Xls.SetCellValue(Row, 1, string.Format(AppResources.PointX, 1));
                        Xls.MergeCells(Row, 5, Row, MaxColumn);
                        Xls.SetCellValue(Row, 5, mtU.ToDisplayStringWithUnit(ci.Point1Thickness));
                        Row++;
                        //Point 2
                        Xls.MergeCells(Row, 1, Row, 4);
                        Xls.SetCellValue(Row, 1, string.Format(AppResources.PointX, 2));
                        Xls.MergeCells(Row, 5, Row, MaxColumn);
                        Xls.SetCellValue(Row, 5, mtU.ToDisplayStringWithUnit(ci.Point2Thickness));
                        Row++;
                        break;
                    case UltrasonicBatchCalibrationMethods.ReferenceThickness:
                        //Point 1
                        Xls.MergeCells(Row, 1, Row, 4);
                        Xls.SetCellValue(Row, 1, AppResources.Thickness);
                        Xls.MergeCells(Row, 5, Row, MaxColumn);
                        Xls.SetCellValue(Row, 5, mtU.ToDisplayStringWithUnit(ci.Point1Thickness));
                        Row++;
                        break;
                }

                // Every row write above increments Row afterwards, so Row - 1 is the last row
                // written; the value column is left-aligned across the whole block.
                Xls.SetCellFormat(firstRow, 5, Row - 1, 5, LeftAlignFormat, ApplyHAlignFormat);

                // The header row and the label columns get the fill, so the values stand out.
                Xls.SetCellFormat(firstRow, 1, firstRow, MaxColumn, FillFormat, ApplyFill);
                Xls.SetCellFormat(firstRow, 1, Row - 1, 4, FillFormat, ApplyFill);
                Xls.SetCellFormat(firstRow, 1, firstRow, MaxColumn, StyleFormat, ApplyTopFormat);
                Xls.SetCellFormat(firstRow, 1, firstRow, MaxColumn, StyleFormat, ApplyBottomFormat);
                Xls.SetCellFormat(firstRow, 1, Row - 1, 1, StyleFormat, ApplyLeftFormat);
                Xls.SetCellFormat(firstRow, MaxColumn, Row - 1, MaxColumn, StyleFormat, ApplyRightFormat);
                // A right border on column 4 draws the divider between labels and values.
                Xls.SetCellFormat(firstRow, 4, Row - 1, 4, StyleFormat, ApplyRightFormat);
                // The bottom border on the last row closes the frame drawn by the left and right
                // edges.
                Xls.SetCellFormat(Row - 1, 1, Row - 1, MaxColumn, StyleFormat, ApplyBottomFormat);

                // One blank row is left after the block.
                Row++;
            }
        }

        /// <summary>
        /// When both grid dimensions are zero the base layout is used unchanged. Otherwise each
        /// visible column gets its own table: a header row, then rows × cols cells. The tables go
        /// in columns PhotosColumn + 1 through PhotosColumn + cols.
        /// </summary>
        protected override void AddReadings()
        {
            int rows = Batch.BatchGridRows;
            int cols = Batch.BatchGridColumns;

            if (cols == 0 && rows == 0)
            {
                base.AddReadings();
                return;
            }

            // This grid row counter is local and starts at the sheet's first row, independent of
            // the shared Row used by the detail sections.
            int firstRow = 1;
            // Here c indexes the reading's values; hidden columns produce no table and consume no
            // rows.
            int[] visibleColumnIndexes = Batch.GetVisibleColumnIndexes();
            for (int c = 0; c < Batch.ColumnCount; c++)
            {
                if (visibleColumnIndexes.Contains(c))
                {

                    // Start of Columns
                    BatchColumn column = Batch.GetColumn(c);
                    BaseUnits units = column.GetUnits();

                    // One number format per column, built from the display unit's resolution, is
                    // registered once and reused for every cell of that table.
                    TFlxFormat columnFormat = Xls.GetDefaultFormat;
                    columnFormat.Format = units.DisplayUnit.StringResolution;
                    int columnFormatIndex = Xls.AddFormat(columnFormat);

                    // The column name sits in the table's top-left cell, directly above grid
                    // column 0.
                    Xls.SetCellValue(firstRow, PhotosColumn + 1, column.Name);

                    for (int r = 0; r < rows; r++)
                    {
                        for (int colIndex = 0; colIndex < cols; colIndex++)
                        {
                            // A grid position is mapped to a reading number and then to a batch
                            // row; positions with no matching row get no cell at all.
                            int readingNumber = Batch.RowColumnToReadingNumber(r, colIndex);
                            int rowIndex = Batch.RowOfReadingNumber(readingNumber);
                            if (rowIndex >= 0 && rowIndex < Batch.RowCount)
                            {
                                IBatchReading reading = Batch.GetReading(rowIndex);
                                // A reading is shown only if it counts toward statistics and has a
                                // value for this column; anything else prints "-" in the same
                                // format.
                                if ((reading.Flags & BatchReadingFlags.IncludeInStats) == BatchReadingFlags.IncludeInStats &&
                                    !double.IsNaN(reading[c]))
                                {
                                    // Data starts one row below the header. For example, with
                                    // firstRow 1 and PhotosColumn 0, grid cell r = 0, colIndex = 2
                                    // lands at row 2, column 3.
                                    Xls.SetCellValue(firstRow + r + 1, PhotosColumn + colIndex + 1,
                                                     units.ToDisplayValue(reading[c]), columnFormatIndex);
                                }
                                else
                                {
                                    Xls.SetCellValue(firstRow + r + 1, PhotosColumn + colIndex + 1, "-", columnFormatIndex);
                                }
                            }
                        }
                    }
                    //Set Borders and Fill
                    Xls.SetCellFormat(firstRow, PhotosColumn + 1, firstRow, PhotosColumn + cols, FillFormat, ApplyFill);
                    // The left and right borders run from the header down to firstRow + rows, the
                    // table's last data row.
                    Xls.SetCellFormat(firstRow, PhotosColumn + 1, firstRow + rows, PhotosColumn + 1, StyleFormat, ApplyLeftFormat);
                    Xls.SetCellFormat(firstRow, PhotosColumn + cols, firstRow + rows, PhotosColumn + cols, StyleFormat,
                                      ApplyRightFormat);
                    Xls.SetCellFormat(firstRow + rows, PhotosColumn + 1, firstRow + rows, PhotosColumn + cols, StyleFormat,
                                      ApplyBottomFormat);
                    Xls.SetCellFormat(firstRow, PhotosColumn + 1, firstRow, PhotosColumn + cols, StyleFormat, ApplyTopFormat);
                    // The second top border separates the header from the data. The next table
                    // then starts rows + 2 below, leaving one blank row; for example, with 5 grid
                    // rows, tables start at rows 1, 8, 15. After all tables, PhotosColumn advances
                    // by the grid width plus 2, so with 4 grid columns it goes from 0 to 6.
                    Xls.SetCellFormat(firstRow + 1, PhotosColumn + 1, firstRow + 1, PhotosColumn + cols, StyleFormat, ApplyTopFormat);

                    //Update Row to next available
                    firstRow += rows + 2;
                }
            }

            //Account for empty line since every column shares the same sheet
            PhotosColumn += Batch.BatchGridColumns + 2;

        }
    }
}
