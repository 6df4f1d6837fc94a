/*
 * A fixed set of measured values with their time, with an optional position that can be added
 * later. It becomes one display item per column of a batch, showing value, value with unit and
 * limit status. It can be stored as a reading, but only in an AppearanceBatch.
 */
using TalriZa.Extensions;
using TalriZa.Model;
using TalriZa.PageModels;
using System;
using System.Collections.Generic;

namespace TalriZa.Services
{
    public class Gauge480LiveReading : ILiveReadingMessageParams
    {
        public Gauge480LiveReading(DateTime measuredTime, double[] values, bool isPreview)
        {
            MeasuredTime = measuredTime;
            IsPreview = isPreview;
            Values = values;
        }

        public bool IsPreview { get; }
        public DateTime MeasuredTime { get; }

        public string Side { get; }
        public double[] Values { get; }

        public IList<LiveReadingItem> GetReadings(SystemUnits units, Batch batch)
        {
            // The array is sized by Values, but the loop runs over the batch columns. ColumnCount
            // must not exceed Values.Length, and any extra slots stay null.
            LiveReadingItem[] readings = new LiveReadingItem[Values.Length];
            for (int i = 0; i < batch.ColumnCount; i++)
            {
                BatchColumn column = batch.GetColumn(i);
                BaseUnits unit = column.GetUnits();
                readings[i] = new LiveReadingItem(
                    i,
                    column.Name,
                    unit.ToDisplayString(Values[i]),
                    unit.ToDisplayStringWithUnit(Values[i]),
                    batch.OutsideLimitForHighlight(i, Values[i]).ToReadingStatus()
                );
            }
            return readings;
        }

        public int SaveToBatch(Batch batch, int readingNumber = -1)
        {
            // Batches of any other type are left unchanged.
            if (batch is AppearanceBatch appearanceBatch)
            {
                var reading = appearanceBatch.AddReading(
                    MeasuredTime,
                    Values,
                    BatchReadingFlags.IncludeInStats,
                    Longitude,
                    Latitude,
                    "",
                    readingNumber,
                    true
                );
                appearanceBatch.UpdateColumnsForReading(reading);
            }
            // Returns 0 in every case, whatever AddReading produced.
            return default;
        }

        public bool SupportsBatch(Batch batch)
        {
            return batch is AppearanceBatch;
        }

        /// <summary>
        /// Both stay NaN unless SetPosition is called, so readings saved without a position carry
        /// NaN coordinates.
        /// </summary>
        public double Latitude { get; private set; } = double.NaN;
        public double Longitude { get; private set; } = double.NaN;

        /// <summary>
        /// Longitude comes first in the argument order.
        /// </summary>
        public void SetPosition(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }
    }
}
