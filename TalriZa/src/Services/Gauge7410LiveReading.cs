/*
 * Carries one reading from a Galtadex 7410 gauge as a single-value preview, and describes that
 * gauge type for device discovery. Gauge7410LiveReading turns the value into display rows for a
 * batch's columns. For concrete moisture batches only, it stores the value together with any
 * position set through SetPosition. GaugeType7410 recognises the device by its advertised name or
 * manufacturer id, builds a display name from it, and opens a Gauge7410 over a Bluetooth
 * connection.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;
using TalriZa.PageModels;
using System.Linq;
using static TalriZa.Services.Gauge7410Interface;

namespace TalriZa.Services
{
    public class Gauge7410LiveReading : ILiveReadingMessageParams
    {
        public Gauge7410LiveReading(DateTime measuredTime, Galtadex7410GaugeLiveReadingItem reading)
        {
            MeasuredTime = measuredTime;
            // Only the item's Value is kept, so Values always holds exactly one element and at
            // most one display row is filled.
            Values = new double[] { reading.Value };
            IsPreview = true;
        }

        public bool IsPreview { get; }
        public DateTime MeasuredTime { get; }
        public string Side { get; }
        public double[] Values { get; }

        public IList<LiveReadingItem> GetReadings(SystemUnits units, Batch batch)
        {
            // The array is sized by Values, but only the first min(Values.Length, ColumnCount)
            // slots are set; a batch with zero columns gives one null entry.
            var items = new LiveReadingItem[Values.Length];
            for (int i = 0; i < Math.Min(Values.Length, batch.ColumnCount); i++)
            {
                var column = batch.GetColumn(i);
                var baseUnits = column.GetUnits();
                // Each value is formatted with its own column's units, once bare and once with the
                // unit, and its status comes from the batch's highlight-limit check for that
                // column index.
                items[i] = new LiveReadingItem(i, column.Name, baseUnits.ToDisplayString(Values[i]), baseUnits.ToDisplayStringWithUnit(Values[i]), batch.OutsideLimitForHighlight(i, Values[i]).ToReadingStatus());
            }
            return items;
        }

        /// <summary>
        /// Batches of any other type are left unchanged; the method returns 0 in every case and
        /// passes readingNumber on to AddReading.
        /// </summary>
        public int SaveToBatch(Batch batch, int readingNumber = -1)
        {
            if (batch is ConcreteMoistureBatch cmBatch)
            {
                // Longitude and latitude are still NaN unless SetPosition ran first; the columns
                // are updated only after the reading has been added.
                var newReading = cmBatch.AddReading(MeasuredTime, Values, BatchReadingFlags.IncludeInStats, Longitude, Latitude, "", readingNumber, true);
                cmBatch.UpdateColumnsForReading(newReading);
            }
            return 0;
        }

        public double Latitude { get; private set; } = double.NaN;
        public double Longitude { get; private set; } = double.NaN;

        /// <summary>
        /// Takes longitude first, the reverse of the order in which the two properties are
        /// declared.
        /// </summary>
        public void SetPosition(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }


        public bool SupportsBatch(Batch batch)
        {
            return batch is ConcreteMoistureBatch;
        }
    }

    public class GaugeType7410 : IGaugeType
    {
        public GaugeType7410()
        {
        }

        public string Description => "Galtadex 7410";

        public string Icon => "Gauge7410.png";

        public IList<Type> SupportedLiveBatches => new[] { typeof(ConcreteMoistureBatch) };

        public bool IsGauge(string description, uint manufacturerId)
        {
            // Either the name prefix, compared with invariant culture, or the manufacturer id
            // alone is enough; a null description throws before the id is checked.
            if (description.StartsWith("-CME5", StringComparison.InvariantCulture))
                return true;

            if (manufacturerId == 1450)
                return true;

            return false;
        }

        public string GetCustomDescription(string description)
        {
            // Keeps whatever follows the first six characters of the advertised name, for example
            // "-CME5 1234" becomes "Galtadex 7410 1234"; names of six characters or fewer give the
            // plain description.
            return description.Length > 6 ? Description + " " + description.Substring(6) : Description;
        }

        public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService)
        {
            // Opens the Bluetooth connection first, then hands it to the gauge together with the
            // device info and this type.
            return new Gauge7410(modelService, bluetoothService.Connect(device), device, this);
        }
    }
}
