/*
 * Builds the right-hand details column of an ultrasonic batch summary report by stacking tables of
 * project, batch, gauge, transducer or calibration, batch details, statistics and limits. The
 * tables built here are anchored right at DetailsColumnX and drawn at the shared DetailsY, which
 * each one then advances, so the call order in AddRightColumn fixes the vertical order on the
 * page. A batch with calibration info gets a calibration table in place of the plain transducer
 * table.
 */
using System;
using TalriZa.Extensions;
using TalriZa.Portable;

namespace TalriZa.Model
{
    public class UltrasonicBatchSummaryReport : BatchSummaryReport<UltrasonicBatch>
    {
        public UltrasonicBatchSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics)
            : base(config, batch, statistics)
        {
        }
        
        /// <summary>
        /// Each Add call reads and moves DetailsY, so reordering these calls reorders the column.
        /// </summary>
        protected override void AddRightColumn()
        {
            AddProjectLabels();
            AddBatchLabels();
            AddGaugeDetails();

            // Exactly one of the two transducer tables is shown; the calibration table already
            // carries the transducer serial, so the probe table would repeat it.
            if (Batch.HasCalibrationInfo)
            {
                AddMaterialThicknsesCalibrationDetails();
            }
            else
            {
                AddProbeDetails();
            }

            AddBatchDetails();
            AddStatistics();
            AddLimits();
        }

        private void AddProbeDetails()
        {
            var table = new ReportItemResultTable(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Right,
                X = DetailsColumnX,
                Y = DetailsY,
                Width = DetailsColumnWidth
            };

            table.Initialise(1, 0.5f, AppResources.Transducer);
            table.AddRow(AppResources.Type, new[] {Batch.ProbeType});
            table.AddRow(AppResources.SerialNumber, new[] {Batch.ProbeId});

            // Leaves a 4-unit gap below the table; for example a 60-high table at DetailsY 100
            // moves the next table to 164.
            DetailsY += table.Height + 4;
        }

        private void AddMaterialThicknsesCalibrationDetails()
        {
            var table = new ReportItemResultTable(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Right,
                X = DetailsColumnX,
                Y = DetailsY,
                Width = DetailsColumnWidth
            };

            table.Initialise(1, 0.5f, AppResources.Calibration);

            // Velocity and thickness values below are formatted with the batch's own units, so the
            // report matches the units the batch was recorded in.
            var velocityUnits = Batch.Units.MaterialVelocityUnits;
            var thicknessUnits = Batch.Units.MaterialThicknessUnits;
            var data = Batch.BatchCalibrationInfo;

            table.AddRow(AppResources.Transducer, new[] {data.TransducerSerial});
            table.AddRow(AppResources.Frequency, new[] {data.TransducerFrequency});
            table.AddRow(AppResources.Diameter, new[] {data.TransducerSize});
            table.AddRow(AppResources.Type, new[] {data.GetProbeCategory()});
            // The delay-line row is added only when the description is non-empty.
            if (!string.IsNullOrEmpty(data.GetDelayLineDescription()))
            {
                table.AddRow(AppResources.DelayLine, new[] { data.GetDelayLineDescription() });
            }

            // The calibrated date row is left out when the calibration info carries no date.
            if (data.HasDate)
            {
                table.AddRow(AppResources.CalibratedDate, new[] { DateTimeHelper.SafeToString(data.Date) });
            }

            table.AddRow(AppResources.CalibrationMethod, new[] {data.UltrasonicCalibrationMethod.GetDescription()});

            // The method decides the rows that follow. Velocity and Factory show only velocity,
            // Material shows the material name instead, SinglePoint and TwoPoint add one or two
            // point thicknesses after velocity, and ReferenceThickness shows point 1 without
            // velocity. Any other method adds no extra row.
            switch (data.UltrasonicCalibrationMethod)
            {
                case UltrasonicBatchCalibrationMethods.Velocity:
                case UltrasonicBatchCalibrationMethods.Factory:
                    table.AddRow(AppResources.Velocity, new[] {velocityUnits.ToDisplayStringWithUnit(data.Velocity)});
                    break;
                case UltrasonicBatchCalibrationMethods.Material:
                    table.AddRow(AppResources.Material, new[] {data.UltrasonicMaterial.GetDescription()});
                    break;
                case UltrasonicBatchCalibrationMethods.SinglePoint:
                    table.AddRow(AppResources.Velocity, new[] {velocityUnits.ToDisplayStringWithUnit(data.Velocity)});
                    table.AddRow(string.Format(AppResources.PointX, 1),
                        new[] {thicknessUnits.ToDisplayStringWithUnit(data.Point1Thickness)});
                    break;
                case UltrasonicBatchCalibrationMethods.TwoPoint:
                    table.AddRow(AppResources.Velocity, new[] {velocityUnits.ToDisplayStringWithUnit(data.Velocity)});
                    table.AddRow(string.Format(AppResources.PointX, 1),
                        new[] {thicknessUnits.ToDisplayStringWithUnit(data.Point1Thickness)});
                    table.AddRow(string.Format(AppResources.PointX, 2),
                        new[] {thicknessUnits.ToDisplayStringWithUnit(data.Point2Thickness)});
                    break;
                case UltrasonicBatchCalibrationMethods.ReferenceThickness:
                    table.AddRow(string.Format(AppResources.PointX, 1),
                        new[] {thicknessUnits.ToDisplayStringWithUnit(data.Point1Thickness)});
                    break;
            }

            DetailsY += table.Height + 4;
        }
    }
}
