using System;
using System.Collections.Generic;
using TalriZa.Model;
using TalriZa.PageModels;

namespace TalriZa.Services
{
    /// <summary>
    /// One live reading of the Bristol 456: coating (and for a duplex probe zinc) thickness with
    /// their scan minimum and maximum. The gauge sends tenths of a micron; a scan sample is a
    /// preview, shown but not saved.
    /// </summary>
    public class GaugeBristolLiveReading : ILiveReadingMessageParams
    {
        public GaugeBristolLiveReading(DateTime measuredTime, GaugeBristolInterface.GaltadexBristolGaugeLiveReadingItem reading)
        {
            MeasuredTime = measuredTime;

            var data = reading?.Reading ?? new GaugeBristolInterface.GaltadexBristolGaugeReadingItemData();

            CoatingValues = new[] { Tenths(data.CTMean), Tenths(data.CTMinimum), Tenths(data.CTMaximum) };

            // In the order of DuplexBatch's data columns: coating, zinc, coating min/max, zinc
            // min/max.
            DuplexValues = new[]
            {
                Tenths(data.CTMean),
                Tenths(data.ZNMean),
                Tenths(data.CTMinimum),
                Tenths(data.CTMaximum),
                Tenths(data.ZNMinimum),
                Tenths(data.ZNMaximum)
            };

            IsPreview = reading != null && reading.Type == GaugeBristolInterface.GaltadexBristolGaugeLiveReadingType.Scan;
        }

        /// <summary>
        /// Thickness, minimum and maximum of the coating, in microns, in the order of
        /// DryFilmThicknessBatch's data columns.
        /// </summary>
        public double[] CoatingValues { get; }

        public double[] DuplexValues { get; }

        public bool IsPreview { get; }

        public double Latitude { get; private set; } = double.NaN;

        public double Longitude { get; private set; } = double.NaN;

        public DateTime MeasuredTime { get; }

        public IList<LiveReadingItem> GetReadings(SystemUnits units, Batch batch)
        {
            var values = ValuesFor(batch);
            var readings = new LiveReadingItem[values.Length];

            for (var i = 0; i < Math.Min(values.Length, batch.ColumnCount); i++)
            {
                var column = batch.GetColumn(i);
                var columnUnits = column.GetUnits();
                readings[i] = new LiveReadingItem(i, column.Name, columnUnits.ToDisplayString(values[i]), columnUnits.ToDisplayStringWithUnit(values[i]), batch.OutsideLimitForHighlight(i, values[i]).ToReadingStatus());
            }

            return readings;
        }

        /// <summary>
        /// Returns the reading number to save the next reading against.
        /// </summary>
        public int SaveToBatch(Batch batch, int readingNumber = -1)
        {
            if (!SupportsBatch(batch))
            {
                return 0;
            }

            var reading = batch.AddReading(MeasuredTime, ValuesFor(batch), BatchReadingFlags.IncludeInStats, Longitude, Latitude, "", readingNumber, true);
            batch.UpdateColumnsForReading(reading);

            return batch.NextReadingNumber(readingNumber);
        }

        public void SetPosition(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public bool SupportsBatch(Batch batch)
        {
            return batch is DryFilmThicknessBatch || batch is DuplexBatch;
        }

        private static double Tenths(double? value)
        {
            return value.HasValue ? value.Value / 10.0 : double.NaN;
        }

        private double[] ValuesFor(Batch batch)
        {
            return batch is DuplexBatch ? DuplexValues : CoatingValues;
        }
    }
}
