// Stands in for the 480 appearance (gloss) gauge ("E-480-..."), written from the app's Gauge480Interface and Gauge480
// (link, PC_COMMS read and cleared, C_BUILD_TYPE, then LAST_RDG polled; for batches the batch list, and per batch open,
// first and next entries).
//   LAST_RDG  byte array: the readings taken since it was last read, 102 bytes each: 25 floats (20, 60, 85 gloss;
//             DOI; log haze; haze; RSPEC; 20, 60, 85 reflectance; min/max of 20, 60, 85 gloss; min/max of 20, 60,
//             85 reflectance; haze min/max; RIQ) and a status uint16; empty when none.
//   Batch entries: a calibration entry (Marker1 bit 0x02, 88 bytes: header, calibration time, serial 8 bytes,
//   reference and error of 20/60/85 floats, standard name 16 bytes, limits enabled byte (bit 0 20°, bit 1 60°,
//   bit 2 85°), low/high limit pairs of 20, 60 and 85 gloss, 3 spare bytes), then reading entries (110 bytes: header
//   and the LAST_RDG record).
// In gauges.json a reading is a list of values in the order above, or an object whose "values" name them by those
// column ids ("20GLOSS", "60GLOSS", "85GLOSS", "DOI", "LOGHAZE", "HAZE", "RSPEC", "20REF", ... "RIQ"). A batch's
// "limits" are those of 60° gloss; "limits20" and "limits85" give the others; "references" and "errors" the three
// standard values and "standard" its name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GaugeSimulation
{
    internal sealed class Mablethorpe480 : MablethorpeGauge
    {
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
            "RIQ",
        };

        private const int RecordSize = 102;

        public Mablethorpe480(GaugeConfig config)
            : base(config)
        {
        }

        protected override IReadOnlyList<(string Name, ushort Code)> Builds { get; } = new[]
        {
            ("Top268", (ushort)0x7605),
            ("Basic6", (ushort)0x7604),
            ("Top26", (ushort)0x7606),
            ("Top6", (ushort)0x7607),
        };

        protected override IEnumerable<Variable> KindVariables(Session session)
        {
            yield return Variable.Bytes("LAST_RDG", 0xFF, () =>
            {
                var bytes = new List<byte>();
                foreach (var reading in session.Connection.TakeDueReadings((MablethorpeLink.MaximumPayload - 20) / RecordSize))
                {
                    bytes.AddRange(Record(reading));
                }
                return bytes.ToArray();
            });
        }

        protected override List<Entry> Entries(BatchConfig batch, BatchConfig whole, DateTime created)
        {
            var entries = new List<Entry>();
            ushort index = 0;
            entries.Add(new Entry(CalibrationEntry(index++, created, whole), created));
            for (var i = 0; i < batch.Readings.Count; i++)
            {
                var reading = batch.Readings[i];
                var time = ReadingTime(created, reading, i);
                var bytes = Header(reading.Deleted ? EntryDeletedWithTag : EntryActive, 0, index++, GaugeTime(time)).Concat(Record(reading)).ToArray();
                entries.Add(new Entry(bytes, time));
            }
            return entries;
        }

        private static byte[] Record(ReadingConfig reading)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            for (var i = 0; i < ColumnIds.Length; i++)
            {
                var value = reading.Named.TryGetValue(ColumnIds[i], out var named) ? named : reading.Value(i);
                writer.Write(GaugeFloat(value));
            }
            writer.Write((ushort)(reading.Number("status") ?? 0));
            return stream.ToArray();
        }

        private byte[] CalibrationEntry(ushort index, DateTime time, BatchConfig whole)
        {
            var references = Numbers(whole, "references");
            var errors = Numbers(whole, "errors");
            var limits20 = Limits(whole, "limits20");
            var limits60 = whole.Limits ?? Limits(whole, "limits60");
            var limits85 = Limits(whole, "limits85");
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Header(EntryActive, EntryCalibrationBit, index, GaugeTime(time)));
            writer.Write(GaugeTime(time));
            writer.Write(Fixed(SerialOf(Name), 8));
            for (var i = 0; i < 3; i++)
            {
                writer.Write(GaugeFloat(i < references.Length ? references[i] : double.NaN));
            }
            for (var i = 0; i < 3; i++)
            {
                writer.Write(GaugeFloat(i < errors.Length ? errors[i] : double.NaN));
            }
            writer.Write(Fixed(ConfigReader.Text(whole.Extra, "standard", ""), 16));
            writer.Write((byte)((limits20 != null ? 0x01 : 0) | (limits60 != null ? 0x02 : 0) | (limits85 != null ? 0x04 : 0)));
            foreach (var limits in new[] { limits20, limits60, limits85 })
            {
                writer.Write(GaugeFloat(limits?.Low ?? double.NaN));
                writer.Write(GaugeFloat(limits?.High ?? double.NaN));
            }
            writer.Write(new byte[3]);
            return stream.ToArray();
        }

        private static double[] Numbers(BatchConfig batch, string name)
        {
            return ConfigReader.Find(batch.Extra, name) is JsonElement value && value.ValueKind == JsonValueKind.Array
                ? value.EnumerateArray().Select(ConfigReader.ToDouble).ToArray()
                : new double[0];
        }

        private static LimitsConfig Limits(BatchConfig batch, string name)
        {
            return ConfigReader.Find(batch.Extra, name) is JsonElement value && value.ValueKind == JsonValueKind.Object
                ? value.Deserialize<LimitsConfig>(GaugesFile.Options)
                : null;
        }
    }
}
