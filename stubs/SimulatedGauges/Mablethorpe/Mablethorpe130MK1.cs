// Stands in for the first 130 surface cleanliness gauge ("GALTADEX-130B-..."), written from the app's
// Gauge130MK1Interface and Gauge130MK1 (link, PC_COMMS read and cleared, C_BUILD_TYPE, then LIVE_READING and
// CURR_UNITS polled every half second; for batches the batch list, and per batch open, first and next entries).
//   LIVE_READING  text: the last reading taken, as the gauge shows it ("12.5"), given once; empty while no new
//                 reading has been taken.
//   CURR_UNITS    integer, 1 byte: the unit of LIVE_READING (0 µg/cm², 1 mg/m², 2 µS/cm, 3 mS/cm, 4 ppm,
//                 5 salinity); this gauge shows µS/cm.
//   Batch entries: a calibration entry (Marker1 bit 0x02, 58 bytes: header, gradient and offset floats for quarter,
//   half and full paper, high and low limit floats and an enabled uint16 (bit 0 high, bit 1 low), contamination
//   offset float, temperature coefficient, reference temperature, temperature correction and peak ADC uint16s,
//   calibration time), then reading entries (14 bytes: header, ADC reading, temperature in tenths of a degree and
//   paper size uint16s). The app turns an ADC reading into conductance through a 33 kΩ divider against the peak ADC
//   and the calibration's gradient and offset: this gauge calibrates with gradient 1e-6 and offset 0, so that
//   conductance comes out in µS, and picks the ADC reading that gives each value (to about 1 part in 10000).
// In gauges.json the values are in µS/cm.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GaugeSimulation
{
    internal sealed class Mablethorpe130MK1 : MablethorpeGauge
    {
        private const ushort PeakAdc = 65535;
        private const double SenseResistance = 33000;
        private const float Gradient = 1e-6f;

        public Mablethorpe130MK1(GaugeConfig config)
            : base(config)
        {
        }

        protected override IReadOnlyList<(string Name, ushort Code)> Builds { get; } = new[]
        {
            ("Top", (ushort)0x5605),
            ("Standard", (ushort)0x5604),
            ("Profile", (ushort)0x5606),
        };

        protected override IEnumerable<Variable> KindVariables(Session session)
        {
            yield return Variable.Text("LIVE_READING", 16, () =>
            {
                var reading = session.Connection.TakeDueReadings(1).FirstOrDefault();
                return reading == null ? "" : reading.Value(0).ToString("0.##", CultureInfo.InvariantCulture);
            });
            yield return Variable.Integer("CURR_UNITS", 1, () => 2);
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
                writer.Write(AdcFor(reading.Value(0, 0)));
                writer.Write((ushort)Math.Round((reading.Number("temperature") ?? 20) * 10));
                // Full paper: the third gradient and offset.
                writer.Write((ushort)3);
                entries.Add(new Entry(stream.ToArray(), time));
            }
            return entries;
        }

        /// <summary>
        /// The ADC reading whose conductance, 1 / (33 kΩ × adc / (peak − adc)), is the value in µS.
        /// </summary>
        private static ushort AdcFor(double microsiemens)
        {
            if (double.IsNaN(microsiemens) || microsiemens <= 0)
            {
                return PeakAdc;
            }
            var adc = PeakAdc / (1 + SenseResistance * microsiemens * Gradient);
            return (ushort)Math.Max(1, Math.Round(adc));
        }

        private static byte[] CalibrationEntry(ushort index, DateTime time, BatchConfig whole)
        {
            var limits = whole.Limits;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Header(EntryActive, EntryCalibrationBit, index, GaugeTime(time)));
            for (var i = 0; i < 3; i++)
            {
                writer.Write(Gradient);
            }
            for (var i = 0; i < 3; i++)
            {
                writer.Write(0f);
            }
            writer.Write(GaugeFloat(limits?.High ?? double.NaN));
            writer.Write(GaugeFloat(limits?.Low ?? double.NaN));
            writer.Write((ushort)((limits?.High != null ? 0x01 : 0) | (limits?.Low != null ? 0x02 : 0)));
            writer.Write((float)ConfigReader.Number(whole.Extra, "offset", 0));
            writer.Write((ushort)0);
            writer.Write((ushort)200);
            writer.Write((ushort)0);
            writer.Write(PeakAdc);
            writer.Write(GaugeTime(time));
            return stream.ToArray();
        }
    }
}
