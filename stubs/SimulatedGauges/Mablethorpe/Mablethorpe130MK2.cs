// Stands in for the second 130 surface cleanliness / conductivity gauge ("E-130-..."), written from the app's
// Gauge130MK2Interface and Gauge130MK2 (link, PC_COMMS read and cleared, C_BUILD_TYPE, then CURR_CAL and LAST_RDG
// polled every half second; for batches the batch list, and per batch the data entries, the statistics and the
// entries).
//   CURR_CAL  byte array, 4 bytes: measurement mode (0 surface cleanliness, 1 conductivity), cleanliness mode,
//             profile correction, reading mode (0 single, 1 quadrant, 2 scan). The app writes it to set the modes.
//   LAST_RDG  byte array: empty when no reading was taken since it was last read, else one record: reading mode
//             byte, spare byte, value count uint16 and that many floats (µS/cm): one value, or the scan map of the
//             Profiler build.
//   Batch statistics (16 bytes): measurement mode, cleanliness mode, profile correction, limits enabled (bit 0
//   high, bit 1 low) bytes; high limit, low limit and contamination offset floats.
//   Batch entries: reading entries only, 32 bytes and 4 per scan value: header, reading mode byte, spare byte,
//   value, quadrant 1-4 floats, scan value count uint16, the scan values.
// In gauges.json the values are in µS/cm. A batch's "type" is "cleanliness" (the default) or "conductivity"; a
// reading of five values is a quadrant reading (value, then the four quadrants), a reading with "scan" a scan: the
// map's values row by row (the app's map has 194), or one number for a map of that value everywhere.
// The gauge's "mode" ("SC" or "CD") is the measurement mode it starts in; "timeInDataEntries": true leaves the time
// out of the entries (the app takes it from the data entries).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GaugeSimulation
{
    internal sealed class Mablethorpe130MK2 : MablethorpeGauge
    {
        private const ushort Cleanliness = 0x0100;
        private const ushort Conductivity = 0x0200;
        private const int MapSize = 194;

        public Mablethorpe130MK2(GaugeConfig config)
            : base(config)
        {
        }

        protected override IReadOnlyList<(string Name, ushort Code)> Builds { get; } = new[]
        {
            ("Top", (ushort)0x5605),
            ("Standard", (ushort)0x5604),
            ("Profiler", (ushort)0x5606),
        };

        private bool IsProfiler => BuildCode == 0x5606;

        protected override IEnumerable<Variable> KindVariables(Session session)
        {
            var mode = string.Equals(ConfigReader.Text(Config.Extra, "mode", "SC"), "CD", StringComparison.OrdinalIgnoreCase) ? (byte)1 : (byte)0;
            var calibration = new byte[] { mode, 0, 0, (byte)(IsProfiler ? 2 : 0) };
            yield return Variable.Bytes("CURR_CAL", 4, () => calibration.ToArray(), value =>
            {
                Array.Copy(value, calibration, Math.Min(value.Length, calibration.Length));
            });
            yield return Variable.Bytes("LAST_RDG", 0xFF, () =>
            {
                var reading = session.Connection.TakeDueReadings(1).FirstOrDefault();
                if (reading == null)
                {
                    return new byte[0];
                }
                var values = ScanOf(reading) ?? (reading.Values.Length > 0 ? reading.Values : new[] { double.NaN });
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(calibration[3]);
                writer.Write((byte)0);
                writer.Write((ushort)values.Length);
                foreach (var value in values)
                {
                    writer.Write(GaugeFloat(value));
                }
                return stream.ToArray();
            });
        }

        /// <summary>
        /// The scan map of a reading: its "scan" values, or MapSize times its "scan" number; null for a reading
        /// without a scan.
        /// </summary>
        private static double[] ScanOf(ReadingConfig reading)
        {
            var number = reading.Numbers("scan") == null ? reading.Number("scan") : null;
            return number != null ? Enumerable.Repeat(number.Value, MapSize).ToArray() : reading.Numbers("scan");
        }

        protected override ushort DataType(BatchConfig whole)
        {
            return string.Equals(whole.Type, "conductivity", StringComparison.OrdinalIgnoreCase) ? Conductivity : Cleanliness;
        }

        protected override byte[] Statistics(StoredBatch batch)
        {
            var whole = batch.Whole;
            var limits = whole.Limits;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((byte)(batch.DataType == Conductivity ? 1 : 0));
            writer.Write((byte)ConfigReader.Number(whole.Extra, "cleanlinessMode", 0));
            writer.Write((byte)ConfigReader.Number(whole.Extra, "profileCorrection", 0));
            writer.Write((byte)((limits?.High != null ? 0x01 : 0) | (limits?.Low != null ? 0x02 : 0)));
            writer.Write(GaugeFloat(limits?.High ?? double.NaN));
            writer.Write(GaugeFloat(limits?.Low ?? double.NaN));
            writer.Write(GaugeFloat(ConfigReader.Number(whole.Extra, "offset", double.NaN)));
            return stream.ToArray();
        }

        protected override List<Entry> Entries(BatchConfig batch, BatchConfig whole, DateTime created)
        {
            var timeInDataEntries = ConfigReader.Flag(Config.Extra, "timeInDataEntries", false);
            var entries = new List<Entry>();
            ushort index = 0;
            for (var i = 0; i < batch.Readings.Count; i++)
            {
                var reading = batch.Readings[i];
                var time = ReadingTime(created, reading, i);
                var scan = ScanOf(reading);
                var mode = scan != null ? (byte)2 : reading.Values.Length >= 5 ? (byte)1 : (byte)0;
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(Header(reading.Deleted ? EntryDeletedWithTag : EntryActive, 0, index++, timeInDataEntries ? 0 : GaugeTime(time)));
                writer.Write(mode);
                writer.Write((byte)0);
                writer.Write(GaugeFloat(scan != null && reading.Values.Length == 0 ? (scan.Length > 0 ? scan.Average() : double.NaN) : reading.Value(0)));
                for (var q = 1; q <= 4; q++)
                {
                    writer.Write(GaugeFloat(mode == 1 ? reading.Value(q) : double.NaN));
                }
                writer.Write((ushort)(scan?.Length ?? 0));
                foreach (var value in scan ?? new double[0])
                {
                    writer.Write(GaugeFloat(value));
                }
                entries.Add(new Entry(stream.ToArray(), time));
            }
            return entries;
        }
    }
}
