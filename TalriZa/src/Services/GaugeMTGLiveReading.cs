/*
 * Wraps one set of measured values from an MTG gauge and turns them into display rows or stored
 * batch readings. GetReadings formats each value with the units of the matching batch column and
 * marks values that fall outside the batch limits. SaveToBatch first checks SupportsBatch. For
 * ultrasonic batches it then tags the reading with a mode reference and stores it with the
 * position from SetPosition. On the batch's first row it also records calibration details from the
 * gauge info. Longitude and Latitude stay NaN unless SetPosition is called before saving.
 */
using System;
using System.Collections.Generic;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;

namespace TalriZa.Services
{
    public class GaugeMTGLiveReading : ILiveReadingMessageParams
    {
        public GaugeMTGLiveReading(GaugeMTGMeasurementMode measurementMode, DateTime measuredTime, double[] values, bool isPreview, GaugeMTGInfo gaugeInfo)
        {
            MeasurementMode = measurementMode;
            MeasuredTime = measuredTime;
            IsPreview = isPreview;
            Values = values;
            GaugeInfo = gaugeInfo;
        }

        public GaugeMTGInfo GaugeInfo { get; }
        public bool IsPreview { get; }
        public DateTime MeasuredTime { get; }
        public GaugeMTGMeasurementMode MeasurementMode { get; }
        public double[] Values { get; }
        /// <summary>
        /// Holds NaN until SetPosition runs; SaveToBatch passes whatever is held here straight to
        /// AddReading.
        /// </summary>
        public double Longitude { get; private set; } = double.NaN;
        public double Latitude { get; private set; } = double.NaN;

        public IList<LiveReadingItem> GetReadings(SystemUnits units, Batch batch)
        {
            LiveReadingItem[] readings = new LiveReadingItem[Values.Length];

            // Index i ties column i to Values[i], so the batch is expected to have one column per
            // measured value.
            for (int i = 0; i < batch.ColumnCount; i++)
            {
                var column = batch.GetColumn(i);
                var unit = column.GetUnits();
                readings[i] = new LiveReadingItem(i, column.Name, unit.ToDisplayString(Values[i]),
                    unit.ToDisplayStringWithUnit(Values[i]), batch.OutsideLimitForHighlight(i, Values[i]).ToReadingStatus());
            }

            return readings;
        }

        public int SaveToBatch(Batch batch, int readingNumber = -1)
        {
            if (SupportsBatch(batch))
            {
                if (batch is UltrasonicBatch ultrasonicBatch)
                {
                    string reference = "";
                    // Modes not listed here, such as ModeVelocity, keep the empty reference.
                    switch (MeasurementMode)
                    {
                        case GaugeMTGMeasurementMode.ModeEE:
                            reference = "EE";
                            break;
                        case GaugeMTGMeasurementMode.ModePE:
                            reference = "PE";
                            break;
                        case GaugeMTGMeasurementMode.ModeIE:
                            reference = "IE";
                            break;
                        case GaugeMTGMeasurementMode.ModePlas:
                            reference = "PLAS";
                            break;
                    }

                    var reading = ultrasonicBatch.AddReading(MeasuredTime, Values, BatchReadingFlags.IncludeInStats, Longitude, Latitude, reference, readingNumber, true);
                    ultrasonicBatch.UpdateColumnsForReading(reading);

                    // A RowCount of 1 means the reading just added is the first, so calibration
                    // details are captured only once per batch, from the gauge info of that first
                    // reading.
                    if (ultrasonicBatch.RowCount == 1)
                    {
                        // First reading of the batch so update the calibration info
                        UltrasonicBatch.CalibrationInfo info = new UltrasonicBatch.CalibrationInfo();
                        info.Date = new DateTime();
                        info.TransducerSerial = GaugeInfo.TransducerSerial;
                        info.TransducerFrequency = GaugeInfo.TransducerFrequency;
                        info.TransducerDelayLineCode = GaugeInfo.TransducerDelayLineCode;
                        info.TransducerSize = GaugeInfo.TransducerSize;
                        info.Velocity = GaugeInfo.Velocity;
                        info.UltrasonicCalibrationMethod = UltrasonicBatchCalibrationMethods.Velocity;
                        // ProbeType packs five fields: bits 0-1 accessory, 2-4 element, 5-6
                        // damping, 7 resolution and 8 temperature. For example, 0x1A5 yields 1 for
                        // each field: 0x1A5 & 3 = 1, (0x1A5 >> 2) & 7 = 105 & 7 = 1, (>> 5) & 3 =
                        // 13 & 3 = 1, (>> 7) & 1 = 1 and (>> 8) & 1 = 1.
                        info.TransducerTypeAccessory = (UltrasonicBatchTransducerTypeAccessory)(GaugeInfo.ProbeType & 0x03);
                        info.TransducerTypeElement =
                            (UltrasonicBatchTransducerTypeElement)((GaugeInfo.ProbeType >> 2) & 0x07);
                        info.TransducerTypeDamping = (UltrasonicBatchTransducerTypeDamping)((GaugeInfo.ProbeType >> 5) & 0x03);
                        info.TransducerTypeResolution = (UltrasonicBatchTransducerTypeResolution)((GaugeInfo.ProbeType >> 7) & 0x01);
                        info.TransducerTypeTemperature = (UltrasonicBatchTransducerTypeTemperature)((GaugeInfo.ProbeType >> 8) & 0x01);
                        ultrasonicBatch.BatchCalibrationInfo = info;
                    }
                }
                // This is reached for any supported batch, including one that is not an
                // UltrasonicBatch, in which case nothing was stored but a next number is still
                // returned.
                return batch.NextReadingNumber(readingNumber);
            }
            // Unsupported batches get no reading, and the caller receives 0.
            return 0;
        }

        public void SetPosition(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public bool SupportsBatch(Batch batch)
        {
            // Velocity mode only fits velocity batches; every other mode is treated as a thickness
            // reading.
            return MeasurementMode == GaugeMTGMeasurementMode.ModeVelocity
                ? batch is MaterialVelocityBatch
                : batch is MaterialThicknessBatch;
        }
    }
}
