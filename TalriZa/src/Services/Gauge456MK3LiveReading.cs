using System;
using System.Collections.Generic;
using TalriZa.Model;
using TalriZa.PageModels;

namespace TalriZa.Services
{
    /// <summary>
    /// One live reading of the 456MK3 for batches of type T: the values in the gauge's unit, in
    /// the order of the batch's columns, and the probe side they were taken on. The values are
    /// converted to each column's store unit when shown or saved.
    /// </summary>
    public class Gauge456MK3LiveReading<T> : ILiveReadingMessageParams
        where T : Batch
    {
        public Gauge456MK3LiveReading(DateTime measuredTime, double[] values, string side, BaseUnit unit, bool isPreview)
        {
            MeasuredTime = measuredTime;
            Values = values ?? new double[0];
            Side = side ?? "";
            Unit = unit;
            IsPreview = isPreview;
        }

        public bool IsPreview { get; }

        public double Latitude { get; private set; } = double.NaN;

        public double Longitude { get; private set; } = double.NaN;

        public DateTime MeasuredTime { get; }

        public string Side { get; }

        public BaseUnit Unit { get; }

        public double[] Values { get; }

        public IList<LiveReadingItem> GetReadings(SystemUnits units, Batch batch)
        {
            var stored = StoredValues(batch);
            var readings = new LiveReadingItem[stored.Length];

            for (var i = 0; i < Math.Min(stored.Length, batch.ColumnCount); i++)
            {
                var column = batch.GetColumn(i);
                var columnUnits = column.GetUnits();
                readings[i] = new LiveReadingItem(i, column.Name, columnUnits.ToDisplayString(stored[i]), columnUnits.ToDisplayStringWithUnit(stored[i]), batch.OutsideLimitForHighlight(i, stored[i]).ToReadingStatus());
            }

            return readings;
        }

        /// <summary>
        /// Adds the reading to a T batch and returns the reading number to save the next one
        /// against; other batches are left alone.
        /// </summary>
        public virtual int SaveToBatch(Batch batch, int readingNumber = -1)
        {
            if (!SupportsBatch(batch))
            {
                return 0;
            }

            var reading = batch.AddReading(MeasuredTime, StoredValues(batch), BatchReadingFlags.IncludeInStats, Longitude, Latitude, Side, readingNumber, true);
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
            return batch is T;
        }

        private double[] StoredValues(Batch batch)
        {
            var stored = new double[Values.Length];

            for (var i = 0; i < stored.Length; i++)
            {
                var units = i < batch.ColumnCount ? batch.GetColumn(i).GetUnits() : null;
                stored[i] = GaugeUnitHelper.ToStoreValue(units, Unit, Values[i]);
            }

            return stored;
        }
    }
}
