// Stands in for the 500 dry film thickness gauge ("E-500-..."), written from the app's Gauge500Interface and
// Gauge500 (the request order: link, PC_COMMS read and cleared, LAST_RDG written, C_BUILD_TYPE, then LAST_RDG polled;
// for batches PC_COMMS set, the batch list, and per batch open, first and next entries).
//   LAST_RDG  byte array: the readings taken since it was last read, 18 bytes each: reading, scan max, scan min
//             floats (mm), measurement mode byte, stability uint16, status uint16, spare byte; empty when none.
//             Writing it (the app writes 1) cancels a measurement in progress, which leaves readings already taken.
//   Batch entries: a calibration entry first (Marker1 bit 0x02, 126 bytes: header, limits high/low/nominal floats
//   in mm and an enabled byte, reading/echo/measurement mode bytes, serial 8 bytes, calibration and verification
//   times, probe type, probe delay, calibration type byte, material index byte, point 1 and 2 thickness and time
//   int32s, velocity uint16, status uint32, next-calibration and pad bytes, transducer size, frequency and delay line
//   12 bytes each, material name 16 bytes), then reading entries (26 bytes: header and the LAST_RDG record).
// In gauges.json the values are in µm, as the app shows them: a reading is [thickness] or [thickness, min, max].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GaugeSimulation
{
    internal sealed class Mablethorpe500 : MablethorpeGauge
    {
        private const int RecordSize = 18;

        private static readonly string[] CalibrationTypes =
        {
            "ZeroSet", "ZeroSetRemote", "Velocity", "Material", "SinglePoint", "TwoPoint", "ReferenceThickness", "Factory",
        };

        public Mablethorpe500(GaugeConfig config)
            : base(config)
        {
        }

        protected override IReadOnlyList<(string Name, ushort Code)> Builds { get; } = new[]
        {
            ("Top", (ushort)34405),
            ("Basic", (ushort)34416),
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
            writer.Write(Millimetres(reading.Value(0)));
            writer.Write(Millimetres(reading.Value(2)));
            writer.Write(Millimetres(reading.Value(1)));
            writer.Write((byte)0);
            writer.Write((ushort)0);
            writer.Write((ushort)0);
            writer.Write((byte)0);
            return stream.ToArray();
        }

        private static float Millimetres(double microns)
        {
            return double.IsNaN(microns) ? NoValue : (float)(microns / 1000);
        }

        /// <summary>
        /// A limit in mm; one the gauge does not hold is NaN, which the app reads as absent.
        /// </summary>
        private static float Limit(double? microns)
        {
            return microns == null ? float.NaN : (float)(microns.Value / 1000);
        }

        private byte[] CalibrationEntry(ushort index, DateTime time, BatchConfig whole)
        {
            var limits = whole.Limits;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Header(EntryActive, EntryCalibrationBit, index, GaugeTime(time)));
            writer.Write(Limit(limits?.High));
            writer.Write(Limit(limits?.Low));
            writer.Write(Limit(limits?.Nominal));
            writer.Write((byte)(limits != null ? 1 : 0));
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write(Fixed(SerialOf(Name), 8));
            writer.Write(GaugeTime(time));
            writer.Write(GaugeTime(time));
            writer.Write((uint)0);
            writer.Write(0);
            var method = ConfigReader.Text(whole.Extra, "calibration", "Factory");
            var type = Array.FindIndex(CalibrationTypes, t => string.Equals(t, method, StringComparison.OrdinalIgnoreCase));
            writer.Write((byte)(type < 0 ? 7 : type));
            writer.Write((byte)0);
            writer.Write((int)ConfigReader.Number(whole.Extra, "point1", 0));
            writer.Write(0);
            writer.Write((int)ConfigReader.Number(whole.Extra, "point2", 0));
            writer.Write(0);
            writer.Write((ushort)ConfigReader.Number(whole.Extra, "velocity", 0));
            writer.Write((uint)0);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write(new byte[12]);
            writer.Write(new byte[12]);
            writer.Write(new byte[12]);
            writer.Write(Fixed(ConfigReader.Text(whole.Extra, "material", ""), 16));
            return stream.ToArray();
        }
    }
}
