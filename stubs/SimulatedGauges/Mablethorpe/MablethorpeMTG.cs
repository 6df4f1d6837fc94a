// Stands in for the ultrasonic material thickness gauges of the Mablethorpe family ("E-MTG-...", "E-PTG-...",
// "E-304-...", "E-307-..."), written from the app's GaugeMTGInterface and GaugeMTG (link, PC_COMMS read and cleared,
// C_BUILD_TYPE, PROBE_INFO, then LAST_RDG polled; for batches the batch list, and per batch open, first and next
// entries).
//   PROBE_INFO  byte array, 48 bytes: transducer serial 8 bytes, frequency 12, size 12, delay line code 12 (ASCII,
//               NUL padded), velocity uint16 (m/s), probe type uint16.
//   LAST_RDG    byte array: the readings taken since it was last read, 8 bytes each: value float (mm, or m/s in
//               velocity mode), measurement mode byte (0 PE, 1 EE, 2 velocity, 3 IE, 4 plastic), flags byte (bit 0:
//               a scan preview), 2 spare bytes.
//   Batch descriptor: BatchDataType 0x0300 for thickness, 0x0400 for velocity; a grid batch has BatchType bit 0x10
//   and its rows and columns in the high and low byte of BatchTypeParam.
//   Batch entries: a calibration entry (Marker1 bit 0x02, 82 bytes: header, calibration time, method byte, material
//   byte, velocity uint16, point 1 and 2 thickness floats, PROBE_INFO, measurement mode byte, limits enabled byte
//   (bit 0 low, bit 1 high), low and high limit floats), then reading entries (16 bytes: header, value float,
//   measurement mode byte, 3 spare bytes).
// In gauges.json thicknesses are in mm and velocities in m/s. A reading may give "mode" ("PE", "EE", "IE", "PLAS",
// "velocity") and "preview": true; a batch's "type" is "thickness" (the default) or "velocity", and "grid":
// {"rows": r, "columns": c} makes it a grid batch. The gauge's "probe" settings: "probeSerial", "probeFrequency",
// "probeSize", "probeDelayLine", "velocity" (m/s), "probeType". The build defaults from the name (PTG, 304, 307,
// else MTG8).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GaugeSimulation
{
    internal sealed class MablethorpeMTG : MablethorpeGauge
    {
        private const ushort Thickness = 0x0300;
        private const ushort Velocity = 0x0400;
        private const byte ModeVelocity = 2;

        private static readonly string[] Modes = { "PE", "EE", "VELOCITY", "IE", "PLAS" };

        public MablethorpeMTG(GaugeConfig config)
            : base(config)
        {
            var builds = new List<(string Name, ushort Code)>
            {
                ("MTG8", 0x8605), ("MTG6", 0x8604), ("MTG4", 0x8603), ("MTG2", 0x8602),
                ("PTG8", 0x8625), ("PTG6", 0x8624),
                ("E204", 0x8635), ("E304", 0x8645), ("E307", 0x8655),
            };
            var first = Name.Contains("PTG") ? "PTG8" : Name.Contains("304") ? "E304" : Name.Contains("307") ? "E307" : "MTG8";
            Builds = builds.OrderBy(b => b.Name == first ? 0 : 1).ToList();
        }

        protected override IReadOnlyList<(string Name, ushort Code)> Builds { get; }

        protected override IEnumerable<Variable> KindVariables(Session session)
        {
            yield return Variable.Bytes("PROBE_INFO", 48, ProbeInfo);
            yield return Variable.Bytes("LAST_RDG", 0xFF, () =>
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                foreach (var reading in session.Connection.TakeDueReadings((MablethorpeLink.MaximumPayload - 20) / 8))
                {
                    writer.Write(GaugeFloat(reading.Value(0)));
                    writer.Write(ModeOf(reading, null));
                    writer.Write((byte)(reading.Extra.TryGetValue("preview", out var preview) && preview.ValueKind == JsonValueKind.True ? 1 : 0));
                    writer.Write((ushort)0);
                }
                return stream.ToArray();
            });
        }

        protected override ushort DataType(BatchConfig whole)
        {
            return IsVelocity(whole) ? Velocity : Thickness;
        }

        protected override (ushort Bits, ushort Param) TypeBits(BatchConfig whole)
        {
            if (ConfigReader.Find(whole.Extra, "grid") is JsonElement grid && grid.ValueKind == JsonValueKind.Object)
            {
                var rows = grid.TryGetProperty("rows", out var r) ? r.GetInt32() : 0;
                var columns = grid.TryGetProperty("columns", out var c) ? c.GetInt32() : 0;
                return (0x10, (ushort)(((rows & 0xFF) << 8) | (columns & 0xFF)));
            }
            return (0, 0);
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
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(Header(reading.Deleted ? EntryDeletedWithTag : EntryActive, 0, index++, GaugeTime(time)));
                writer.Write(GaugeFloat(reading.Value(0)));
                writer.Write(ModeOf(reading, whole));
                writer.Write(new byte[3]);
                entries.Add(new Entry(stream.ToArray(), time));
            }
            return entries;
        }

        private static bool IsVelocity(BatchConfig batch)
        {
            return string.Equals(batch.Type, "velocity", StringComparison.OrdinalIgnoreCase);
        }

        private byte ModeOf(ReadingConfig reading, BatchConfig batch)
        {
            if (batch != null && IsVelocity(batch))
            {
                return ModeVelocity;
            }
            var mode = reading.Text("mode") ?? (batch == null ? null : ConfigReader.Text(batch.Extra, "mode")) ?? ConfigReader.Text(Config.Extra, "mode", "PE");
            var found = Array.IndexOf(Modes, mode.ToUpperInvariant());
            if (batch != null && found == ModeVelocity)
            {
                // A thickness batch holds no velocity readings.
                return 0;
            }
            return (byte)Math.Max(0, found);
        }

        private byte[] ProbeInfo()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Fixed(ConfigReader.Text(Config.Extra, "probeSerial", "P" + SerialOf(Name)), 8));
            writer.Write(Fixed(ConfigReader.Text(Config.Extra, "probeFrequency", "5MHz"), 12));
            writer.Write(Fixed(ConfigReader.Text(Config.Extra, "probeSize", "10mm"), 12));
            writer.Write(Fixed(ConfigReader.Text(Config.Extra, "probeDelayLine", ""), 12));
            writer.Write((ushort)ConfigReader.Number(Config.Extra, "velocity", 5920));
            writer.Write((ushort)ConfigReader.Number(Config.Extra, "probeType", 0));
            return stream.ToArray();
        }

        private byte[] CalibrationEntry(ushort index, DateTime time, BatchConfig whole)
        {
            var limits = whole.Limits;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Header(EntryActive, EntryCalibrationBit, index, GaugeTime(time)));
            writer.Write(GaugeTime(time));
            writer.Write((byte)ConfigReader.Number(whole.Extra, "calibrationMethod", 0));
            writer.Write((byte)ConfigReader.Number(whole.Extra, "material", 0));
            writer.Write((ushort)ConfigReader.Number(whole.Extra, "velocity", ConfigReader.Number(Config.Extra, "velocity", 5920)));
            writer.Write(GaugeFloat(ConfigReader.Number(whole.Extra, "point1", double.NaN)));
            writer.Write(GaugeFloat(ConfigReader.Number(whole.Extra, "point2", double.NaN)));
            writer.Write(ProbeInfo());
            writer.Write(IsVelocity(whole) ? ModeVelocity : (byte)0);
            writer.Write((byte)((limits?.Low != null ? 0x01 : 0) | (limits?.High != null ? 0x02 : 0)));
            writer.Write(GaugeFloat(limits?.Low ?? double.NaN));
            writer.Write(GaugeFloat(limits?.High ?? double.NaN));
            return stream.ToArray();
        }
    }
}
