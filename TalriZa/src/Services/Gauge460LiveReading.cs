/*
 * Turns one live reading from the 460 gauge into a fixed-order array of scaled values. GetReadings
 * pairs that array with a batch's columns for display. SaveToBatch appends it to a batch, and
 * SupportsBatch gates which batches qualify. The position comes from SetPosition and is stored
 * with each saved reading. The reading's Scan type marks it as a preview.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;
using TalriZa.PageModels;

namespace TalriZa.Services
{
    public class Gauge460LiveReading : ILiveReadingMessageParams
    {
        public Gauge460LiveReading(DateTime measuredTime, Gauge460Interface.Galtadex460GaugeLiveReadingItem reading)
        {
            MeasuredTime = measuredTime;
            // Slot order is fixed because index i is later matched to batch column i. Each present
            // value is divided by 1000, so a Deg20Mean of 1234 becomes 1.234 in slot 0. Missing
            // readings and unused slots stay NaN. There are 25 slots, and haze min/max sit at 22
            // and 23.
            Values = new double[]
            {
                reading.Reading.Deg20Mean.HasValue ? reading.Reading.Deg20Mean.Value / 1000.0 : Double.NaN,
                reading.Reading.Deg60Mean.HasValue ? reading.Reading.Deg60Mean.Value / 1000.0 : Double.NaN,
                Double.NaN,
                Double.NaN,
                Double.NaN,
                reading.Reading.HazeMean.HasValue ? reading.Reading.HazeMean.Value / 1000.0 : Double.NaN,
                Double.NaN,
                reading.Reading.Ref20Mean.HasValue ? reading.Reading.Ref20Mean.Value / 1000.0 : Double.NaN,
                reading.Reading.Ref60Mean.HasValue ? reading.Reading.Ref60Mean.Value / 1000.0 : Double.NaN,
                Double.NaN,
                reading.Reading.Deg20Minimum.HasValue ? reading.Reading.Deg20Minimum.Value / 1000.0 : Double.NaN,
                reading.Reading.Deg20Maximum.HasValue ? reading.Reading.Deg20Maximum.Value / 1000.0 : Double.NaN,
                reading.Reading.Deg60Minimum.HasValue ? reading.Reading.Deg60Minimum.Value / 1000.0 : Double.NaN,
                reading.Reading.Deg60Maximum.HasValue ? reading.Reading.Deg60Maximum.Value / 1000.0 : Double.NaN,
                Double.NaN,
                Double.NaN,
                reading.Reading.Ref20Minimum.HasValue ? reading.Reading.Ref20Minimum.Value / 1000.0 : Double.NaN,
                reading.Reading.Ref20Maximum.HasValue ? reading.Reading.Ref20Maximum.Value / 1000.0 : Double.NaN,
                reading.Reading.Ref60Minimum.HasValue ? reading.Reading.Ref60Minimum.Value / 1000.0 : Double.NaN,
                reading.Reading.Ref60Maximum.HasValue ? reading.Reading.Ref60Maximum.Value / 1000.0 : Double.NaN,
                Double.NaN,
                Double.NaN,
                reading.Reading.HazeMinimum.HasValue ? reading.Reading.HazeMinimum.Value / 1000.0 : Double.NaN,
                reading.Reading.HazeMaximum.HasValue ? reading.Reading.HazeMaximum.Value / 1000.0 : Double.NaN,
                Double.NaN
            };
            // Only a Scan-type reading counts as a preview.
            IsPreview = reading.Type == Gauge460Interface.Galtadex460GaugeLiveReadingType.Scan;
        }


        public bool IsPreview { get; }

        public DateTime MeasuredTime { get; }
        
        public double[] Values { get; }

        /// <summary>
        /// Stays NaN until SetPosition supplies a position. That NaN is what SaveToBatch stores if
        /// no position was set.
        /// </summary>
        public double Latitude { get; private set; } = double.NaN;
        public double Longitude { get; private set; } = double.NaN;
        public string Side { get; }

        /// <summary>
        /// Each item carries the column index, the batch column's name, the value formatted with
        /// and without that column's units, and a status from the batch's highlight limits. For a
        /// batch with 10 columns, only the first 10 of the 25 values are returned.
        /// </summary>
        public IList<LiveReadingItem> GetReadings(SystemUnits units, Batch batch)
        {
            // Only columns present in both the batch and Values are returned.
            var count = Math.Min(Values.Length, batch.ColumnCount);
            var readings = new LiveReadingItem[count];
            for (var column = 0; column < count; column++)
            {
                var batchColumn = batch.GetColumn(column);
                var columnUnits = batchColumn.GetUnits();
                readings[column] = new LiveReadingItem(column, batchColumn.Name, columnUnits.ToDisplayString(Values[column]), columnUnits.ToDisplayStringWithUnit(Values[column]), batch.OutsideLimitForHighlight(column, Values[column]).ToReadingStatus());
            }

            return readings;
        }

        /// <summary>
        /// Only an AppearanceBatch receives the reading; other batch types are left untouched. The
        /// method returns 0 in every case. The readingNumber is passed through unchanged, and
        /// IncludeInStats is always set.
        /// </summary>
        public int SaveToBatch(Batch batch, int readingNumber = -1)
        {
            if (batch is AppearanceBatch appearanceBatch)
            {
                var newReading = appearanceBatch.AddReading(MeasuredTime, Values, BatchReadingFlags.IncludeInStats, Longitude, Latitude, "", readingNumber, true);
                // Runs after AddReading, using the reading it returned, so the columns are updated
                // for that newly added entry.
                appearanceBatch.UpdateColumnsForReading(newReading);
            }

            return 0;
        }

        public void SetPosition(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        /// <summary>
        /// Accepts exactly the batch type that SaveToBatch writes to.
        /// </summary>
        public bool SupportsBatch(Batch batch)
        {
            if (batch is AppearanceBatch)
                return true;
            return false;
        }
    }
}
