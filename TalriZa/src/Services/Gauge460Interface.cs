/*
 * Talks to the 460 gloss meter through a DoverGauge link built from the Bluetooth session. Each
 * request method sends one command, deserialises the JSON reply with invariant culture into the
 * nested classes at the end, and turns the gauge's thousandths into doubles. GetBatch fills a
 * caller's AppearanceBatch in a fixed order: creation date, gloss and haze limits, calibration
 * info, then the readings. Each reading is placed by column id through ToColumnValues and
 * ColumnIds, which must stay in step one to one. After Dispose the link reference is null, so the
 * request methods can no longer reach the gauge.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using TalriZa.Extensions;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Protocol of the 460 gloss meter: JSON documents over the DoverGauge link (see DoverGauge
    /// for framing and commands), as for the Bristol 456.
    ///
    /// Every gloss, reflectance and haze value is an integer, the value x 1000 (45230 is 45.23);
    /// a missing value is null or left out. Timestamps are "yyyy/MM/dd HH:mm:ss".
    ///
    ///   identify:   {"Model":"J460T","Serial":..,"PCBSerial":..,"FirmwareVersion":..,
    ///               "PrefixForBatch":..,"UnicodeForBatch":"hex UTF-16 code units",..}
    ///               Only the J460T keeps batches.
    ///   batch list: {"Batches":[{"Id":n,"Name":"..","FixedSize":n,"NumberOfReadings":n},..]}
    ///   batch:      {"Id":n,"Name":..,"Timestamp":..,"FixedSize":n,"NumberOfReadings":n,
    ///               "Calibration":{"Timestamp":..,"Serial":..,"Reference20":n,"Reference60":n,
    ///               "Error20":n,"Error60":n,"StandardName":..},
    ///               "Deg20Limit"/"Deg60Limit"/"HazeLimit":{"Low":{"Enabled":b,"Value":n},
    ///               "High":{..}},
    ///               "Readings":[{"Index":n,"Data":{reading data}},..]}
    ///   reading data: {"Deg20Mean","Deg20Minimum","Deg20Maximum","Deg60Mean",..,"HazeMean",..,
    ///               "Ref20Mean",..,"Ref60Maximum": n,"Tag":b,"Timestamp":..}; Tag is false for a
    ///               reading deleted on the gauge, which is kept as gauge-excluded.
    ///   live readings: {"Readings":[{"Type":0 scan sample | 1 held reading,"Reading":{reading
    ///               data}},..]}, the readings since the last request.
    /// </summary>
    public class Gauge460Interface : IDisposable
    {
        /// <summary>
        /// The only route to the gauge for every request; Dispose clears it.
        /// </summary>
        private DoverGauge _comms;
        /// <summary>
        /// Makes the release in Dispose(bool) run at most once, whether it is reached from Dispose
        /// or from the finalizer.
        /// </summary>
        private bool _disposed;

        public Gauge460Interface(IBluetoothSession session)
        {
            _comms = new DoverGauge(session);
        }

        /// <summary>
        /// Only drops the link reference, the same as an explicit Dispose.
        /// </summary>
        ~Gauge460Interface()
        {
            Dispose(false);
        }

        /// <summary>
        /// Matches the numeric "Type" of a live reading entry: 0 is a scan sample and 1 is a held
        /// reading. Json.NET maps the integer straight onto these values.
        /// </summary>
        public enum Galtadex460GaugeLiveReadingType
        {
            Scan = 0,
            Batch = 1
        }

        public void Dispose()
        {
            Dispose(true);
            // The release has already run, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        public void EnterBatching()
        {
            _comms.EnterBatching();
        }

        /// <summary>
        /// Fills the given batch from the gauge's batch with this id. A reply that deserialises to
        /// null throws FormatException, and malformed JSON throws from Json.NET before any field of
        /// the batch is touched.
        /// </summary>
        public void GetBatch(uint id, AppearanceBatch batch)
        {
            var gaugeBatch = Deserialise<Galtadex460GaugeBatchItem>(_comms.GetBatch(id));

            if (gaugeBatch == null)
            {
                throw new FormatException("Gauge sent no batch");
            }

            // Taken once, so the creation date and every reading without a readable timestamp
            // share the same fallback time.
            var now = DateTime.Now;

            batch.CreatedDate = StringToDateTime(gaugeBatch.Timestamp, now);

            // Each column the batch lacks, or each limits object left out of the reply, is skipped
            // inside SetLimits.
            SetLimits(batch, "20GLOSS", gaugeBatch.Deg20Limit);
            SetLimits(batch, "60GLOSS", gaugeBatch.Deg60Limit);
            SetLimits(batch, "HAZE", gaugeBatch.HazeLimit);

            if (gaugeBatch.Calibration != null)
            {
                var calibration = gaugeBatch.Calibration;
                // Falls back to default(DateTime) rather than now, so an unreadable calibration
                // time leaves CalibratedDate as it was (checked below).
                var date = StringToDateTime(calibration.Timestamp, default(DateTime));

                // The 460 has no 85° geometry, so its 85° reference and error are NaN; the
                // calibration counts as enabled whenever the reply holds one.
                batch.BatchCalibrationInfo = new AppearanceBatch.CalibrationInfo
                {
                    Date = date,
                    Serial = calibration.Serial ?? "",
                    Enabled = true,
                    Reference20 = Thousandths(calibration.Reference20),
                    Reference60 = Thousandths(calibration.Reference60),
                    Reference85 = double.NaN,
                    Error20 = Thousandths(calibration.Error20),
                    Error60 = Thousandths(calibration.Error60),
                    Error85 = double.NaN
                };

                if (date != default(DateTime))
                {
                    batch.CalibratedDate = date;
                }

                batch.StandardName = calibration.StandardName ?? "";
            }

            // Starts with no visible columns; each added reading is followed by
            // UpdateColumnsForReading.
            batch.VisibleColumns = new string[0];

            // A null list adds no readings, and null entries or entries without Data are skipped,
            // so the reading count can be lower than the gauge's NumberOfReadings.
            foreach (var item in gaugeBatch.Readings ?? new List<Galtadex460GaugeReadingItem>())
            {
                if (item?.Data == null)
                {
                    continue;
                }

                var values = ToColumnValues(item.Data);
                // Sized to the batch's columns and prefilled with NaN, so columns the 460 does not
                // report stay empty. A ColumnIds entry the batch lacks gives -1 and is dropped.
                // For example "HAZE" at index 5 lands wherever the batch keeps its haze column.
                var row = new double[batch.ColumnCount];

                for (var i = 0; i < row.Length; i++)
                {
                    row[i] = double.NaN;
                }

                for (var i = 0; i < ColumnIds.Length; i++)
                {
                    var column = batch.IndexOfDataColumn(ColumnIds[i]);

                    if (column >= 0 && column < row.Length)
                    {
                        row[column] = values[i];
                    }
                }

                // A reading with Tag false, meaning deleted on the gauge, is kept but marked
                // GaugeExcluded. Tag defaults to true, so a reading without it counts in the
                // stats.
                var reading = batch.AddReading(StringToDateTime(item.Data.Timestamp, now), row, item.Data.Tag ? BatchReadingFlags.IncludeInStats : BatchReadingFlags.GaugeExcluded);
                batch.UpdateColumnsForReading(reading);
            }
        }

        public List<Galtadex460GaugeBatchItem> GetBatchList()
        {
            // A null reply or a missing "Batches" gives an empty list, not null.
            var transfer = _comms.GetBatchList<Galtadex460GaugeBatchTransfer>();

            return transfer?.Batches ?? new List<Galtadex460GaugeBatchItem>();
        }

        public Galtadex460GaugeIdentify GetGaugeInfo()
        {
            // Unlike a live poll, a missing identity is an error.
            var info = Deserialise<Galtadex460GaugeIdentify>(_comms.GetGaugeInfo());

            if (info == null)
            {
                throw new FormatException("Gauge sent no identity");
            }

            return info;
        }

        public Galtadex460GaugeLiveReadingResult GetLiveReading()
        {
            // A null reply becomes an empty result, so callers never see a null result or a null
            // Readings array.
            var result = Deserialise<Galtadex460GaugeLiveReadingResult>(_comms.GetLiveReadings()) ?? new Galtadex460GaugeLiveReadingResult();

            // Entries without data are dropped so that every reading handed on has values.
            result.Readings = (result.Readings ?? new Galtadex460GaugeLiveReadingItem[0]).Where(x => x?.Reading != null).ToArray();

            return result;
        }

        public void LeaveBatching()
        {
            _comms.LeaveBatching();
        }

        /// <summary>
        /// The AppearanceBatch column of each value of ToColumnValues, in order; the 460 fills the
        /// 20° and 60° gloss, reflectance and haze columns.
        /// </summary>
        public static readonly string[] ColumnIds =
        {
            "20GLOSS", "60GLOSS", "85GLOSS",
            "DOI", "LOGHAZE", "HAZE",
            "RSPEC",
            "20REF", "60REF", "85REF",
            "20GLOSSMIN", "20GLOSSMAX",
            "60GLOSSMIN", "60GLOSSMAX",
            "85GLOSSMIN", "85GLOSSMAX",
            "20REFMIN", "20REFMAX",
            "60REFMIN", "60REFMAX",
            "85REFMIN", "85REFMAX",
            "HAZEMIN", "HAZEMAX",
            "RIQ"
        };

        /// <summary>
        /// The values of one reading in the order of ColumnIds, NaN where the 460 measures nothing.
        /// </summary>
        public static double[] ToColumnValues(Galtadex460GaugeReadingItemData data)
        {
            // The order must match ColumnIds entry for entry, 25 values each. For example a
            // Deg20Mean of 45230 becomes 45.23 at index 0 ("20GLOSS"). DOI, log haze, RSPEC, RIQ
            // and every 85° slot are NaN.
            return new[]
            {
                Thousandths(data.Deg20Mean),
                Thousandths(data.Deg60Mean),
                double.NaN,
                double.NaN,
                double.NaN,
                Thousandths(data.HazeMean),
                double.NaN,
                Thousandths(data.Ref20Mean),
                Thousandths(data.Ref60Mean),
                double.NaN,
                Thousandths(data.Deg20Minimum),
                Thousandths(data.Deg20Maximum),
                Thousandths(data.Deg60Minimum),
                Thousandths(data.Deg60Maximum),
                double.NaN,
                double.NaN,
                Thousandths(data.Ref20Minimum),
                Thousandths(data.Ref20Maximum),
                Thousandths(data.Ref60Minimum),
                Thousandths(data.Ref60Maximum),
                double.NaN,
                double.NaN,
                Thousandths(data.HazeMinimum),
                Thousandths(data.HazeMaximum),
                double.NaN
            };
        }

        private static T Deserialise<T>(string json)
        {
            // Invariant culture keeps number and date parsing independent of the device's locale.
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });
        }

        private static void SetLimits(AppearanceBatch batch, string columnId, Galtadex460GaugeLimitsItem limits)
        {
            // A missing column or a null limits object changes nothing. Low and High default to
            // new items, so a limits object without them writes both as disabled at 0.
            var column = batch.IndexOfDataColumn(columnId);

            if (column < 0 || limits == null)
            {
                return;
            }

            batch.SetLimitEnabled(column, "LowLimit", limits.Low.Enabled);
            // Limit values are also thousandths, so 80000 becomes 80.0. The value is written even
            // when that limit is disabled.
            batch.SetLimitValue(column, "LowLimit", limits.Low.Value / 1000.0);
            batch.SetLimitEnabled(column, "HighLimit", limits.High.Enabled);
            batch.SetLimitValue(column, "HighLimit", limits.High.Value / 1000.0);
        }

        private static DateTime StringToDateTime(string timestamp, DateTime defaultValue)
        {
            // Only this exact format parses. Null, empty or any other layout returns the given
            // default.
            if (DateTime.TryParseExact(timestamp, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
            {
                return value;
            }

            return defaultValue;
        }

        private static double Thousandths(double? value)
        {
            // A value left out becomes NaN rather than 0, so it cannot be mistaken for a measured
            // zero.
            return value.HasValue ? value.Value / 1000.0 : double.NaN;
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only the reference is dropped; the method does nothing to the session itself.
                _comms = null;
                _disposed = true;
            }
        }

        #region Gauge JSON -> c#

        public class Galtadex460CalibrationItem
        {
            public double? Error20 { get; set; }
            public double? Error60 { get; set; }
            public double? Reference20 { get; set; }
            public double? Reference60 { get; set; }
            public string Serial { get; set; }
            public string StandardName { get; set; }
            public string Timestamp { get; set; }
        }

        public class Galtadex460GaugeBatchItem
        {
            public Galtadex460CalibrationItem Calibration { get; set; }
            public Galtadex460GaugeLimitsItem Deg20Limit { get; set; }
            public Galtadex460GaugeLimitsItem Deg60Limit { get; set; }
            public int FixedSize { get; set; }
            public Galtadex460GaugeLimitsItem HazeLimit { get; set; }
            public uint Id { get; set; }
            /// <summary>
            /// Defaults to empty, so a batch list entry without a name gives "" rather than null.
            /// </summary>
            public string Name { get; set; } = "";
            public int NumberOfReadings { get; set; }
            public List<Galtadex460GaugeReadingItem> Readings { get; set; }
            public string Timestamp { get; set; }
        }

        public class Galtadex460GaugeBatchTransfer
        {
            public List<Galtadex460GaugeBatchItem> Batches { get; set; }
        }

        public class Galtadex460GaugeIdentify
        {
            public string DecodedUnicodeForBatch
            {
                // Decoded afresh on each read from the raw hex in UnicodeForBatch.
                get { return DecodeHexString(UnicodeForBatch); }
            }

            public string FirmwareVersion { get; set; }
            public string Model { get; set; }
            public string PCBSerial { get; set; }
            public string PrefixForBatch { get; set; }
            public string Serial { get; set; }
            public string UnicodeForBatch { get; set; }

            /// <summary>
            /// Every 4 hex digits are one UTF-16 code unit, so "0041" gives "A"; null gives "".
            /// </summary>
            private static string DecodeHexString(string value)
            {
                var text = "";

                if (value != null)
                {
                    // Stops at the last whole group of four, so trailing digits are ignored:
                    // "004100" gives "A". A group that is not hex makes Convert.ToInt32 throw
                    // FormatException.
                    for (var i = 0; i + 4 <= value.Length; i += 4)
                    {
                        text += ((char)Convert.ToInt32(value.SafeSubstring(i, 4), 16)).ToString();
                    }
                }

                return text;
            }
        }

        public class Galtadex460GaugeLimitItem
        {
            public bool Enabled { get; set; }

            public double Value { get; set; }
        }

        public class Galtadex460GaugeLimitsItem
        {
            /// <summary>
            /// Both limits start as new, disabled items at 0, so SetLimits can read Low and High
            /// when the reply leaves them out.
            /// </summary>
            public Galtadex460GaugeLimitItem High { get; set; } = new Galtadex460GaugeLimitItem();

            public Galtadex460GaugeLimitItem Low { get; set; } = new Galtadex460GaugeLimitItem();
        }

        public class Galtadex460GaugeLiveReadingItem
        {
            public Galtadex460GaugeReadingItemData Reading { get; set; }

            public Galtadex460GaugeLiveReadingType Type { get; set; }
        }

        public class Galtadex460GaugeLiveReadingResult
        {
            /// <summary>
            /// Starts as an empty array, so a reply without "Readings" still yields an array.
            /// </summary>
            public Galtadex460GaugeLiveReadingItem[] Readings { get; set; } = new Galtadex460GaugeLiveReadingItem[0];
        }

        public class Galtadex460GaugeReadingItem
        {
            public Galtadex460GaugeReadingItemData Data { get; set; }

            public int Index { get; set; }
        }

        public class Galtadex460GaugeReadingItemData
        {
            public double? Deg20Maximum { get; set; }
            public double? Deg20Mean { get; set; }
            public double? Deg20Minimum { get; set; }
            public double? Deg60Maximum { get; set; }
            public double? Deg60Mean { get; set; }
            public double? Deg60Minimum { get; set; }
            public double? HazeMaximum { get; set; }
            public double? HazeMean { get; set; }
            public double? HazeMinimum { get; set; }
            public double? Ref20Maximum { get; set; }
            public double? Ref20Mean { get; set; }
            public double? Ref20Minimum { get; set; }
            public double? Ref60Maximum { get; set; }
            public double? Ref60Mean { get; set; }
            public double? Ref60Minimum { get; set; }
            /// <summary>
            /// True unless the gauge sends false, so only an explicit false marks a reading as
            /// deleted on the gauge.
            /// </summary>
            public bool Tag { get; set; } = true;
            public string Timestamp { get; set; }
        }

        #endregion Gauge JSON -> c#
    }
}
