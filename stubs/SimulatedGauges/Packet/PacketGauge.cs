// Stands in for the packet gauges: the STM456 family of coating and surface profile gauges ("E-456/4-...", "E-224/2-...",
// "E-311-...", "E-324-...", "E-415-...", kind "STM456") and the 456MK3 ("Galtadex 456B ...", kind "456MK3"), written from
// the app's GaugeSTM456Interface and Gauge456MK3Interface and their drivers (Gauge456C, Gauge224C, Gauge324C,
// Gauge456MK3): MR puts the gauge in reading mode, MB in batch mode, LR gives the reading taken since the last LR,
// BL the batch list, BH a batch's header and BR its readings. Items: decimal numbers; floats as the IEEE single's
// bytes, least significant first, in 8 hex digits (empty: no value); times as seconds since 1970-01-01 00:00 local
// time, a uint32 in 8 hex digits least significant byte first; names as UTF-16 code units, 4 hex digits each; unit
// codes 0 µm, 1 mm, 2 mils, 3 inches.
//   STM456: MB gives a Complete packet (build, serial, firmware version); LR a Complete packet (reading type: 0
//   normal, 1 live scan, 2 scan maximum, 3 scan mean, 4 scan minimum, 5 probe; unit; side; the values) or NA; BL a
//   Data packet per batch (slot, name, reading count, fixed size, previous slot of an automatic split or 65535, flags
//   bit 0 fixed) then an empty Complete packet, or NA; BH slot a Complete packet (name, created, unit, low limit on
//   and value, high limit on and value, nominal on and value, calibration method, side 0 and 1 types, their
//   calibration times, probe serial, probe type, profile standard) or NAK; BR slot the readings, six items each
//   (time, side, flags bit 0 deleted, value, minimum, maximum) in Data packets ending with a Complete packet, or NA.
//   456MK3: MB gives ACK; LR a Complete packet (value, side, unit) or NA; BL a Data packet per batch (slot, name,
//   reading count) then an empty Complete packet; BH slot (name, created, unit, the limits as above, calibration
//   method, probe serial, probe type); BR slot four items a reading (value, time, side, flags).
// In gauges.json the values are in the gauge's "unit" ("um", the default, "mm", "mils" or "inches"). A reading is
// [value] or [value, min, max] (for the 324 [estimated thickness, replica tape thickness]); it may give "side" ("0"
// or "1" for a two-sided probe) and, on the STM456, "type" ("Normal", "LiveScan", "ScanMaximum", "ScanMean",
// "ScanMinimum", "Probe"); a held reading is "Normal", or "Probe" on the 324, whose driver takes no normal
// readings. A batch gives limits, "calibrationMethod" (a number), "side0", "side1", "probeSerial", "probeType" and
// "standard" (the profile standard's number). The STM456 build defaults from the name (224, 311, 324, 415, else
// Top456).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GaugeSimulation
{
    internal sealed class PacketGauge : SimulatedGauge
    {
        private const int ItemsPerPacket = 16;

        private static readonly string[] BuildNames =
        {
            "Unknown", "Eco456", "Basic456", "Standard456", "Top456", "Basic224", "Standard224", "Top224", "IPC456",
            "Basic311", "Top311", "Basic415", "Top415", "TopIPC456", "Top324",
        };

        private static readonly string[] ReadingTypes = { "Normal", "LiveScan", "ScanMaximum", "ScanMean", "ScanMinimum", "Probe" };

        private readonly bool _stm456;
        private readonly object _lock = new object();
        private List<StoredBatch> _batches;

        public PacketGauge(GaugeConfig config, bool stm456)
            : base(config)
        {
            _stm456 = stm456;
        }

        public int Build
        {
            get
            {
                var build = Config.Build;
                if (build != null && build.Value.ValueKind == System.Text.Json.JsonValueKind.Number)
                {
                    return build.Value.GetInt32();
                }
                var name = build != null && build.Value.ValueKind == System.Text.Json.JsonValueKind.String
                    ? build.Value.GetString()
                    : Name.Contains("224") ? "Top224" : Name.Contains("311") ? "Top311" : Name.Contains("324") ? "Top324" : Name.Contains("415") ? "Top415" : "Top456";
                var found = Array.FindIndex(BuildNames, b => string.Equals(b, name, StringComparison.OrdinalIgnoreCase));
                if (found < 0)
                {
                    throw new System.IO.InvalidDataException($"gauges.json: gauge {Name} has the unknown build {name} (known: {string.Join(", ", BuildNames)})");
                }
                return found;
            }
        }

        private int UnitCode
        {
            get
            {
                switch (ConfigReader.Text(Config.Extra, "unit", "um").ToLowerInvariant())
                {
                    case "mm":
                        return 1;
                    case "mils":
                    case "mil":
                    case "thou":
                        return 2;
                    case "in":
                    case "inch":
                    case "inches":
                        return 3;
                    default:
                        return 0;
                }
            }
        }

        private List<StoredBatch> Batches
        {
            get
            {
                lock (_lock)
                {
                    return _batches ??= Store();
                }
            }
        }

        protected override void Serve(Connection connection)
        {
            var batchMode = false;
            var link = new PacketLink(connection.Stream);
            link.Command = (command, parameters) =>
            {
                switch (command)
                {
                    case "MR":
                        batchMode = false;
                        return PacketLink.Reply.Single(PacketLink.Ack);
                    case "MB":
                        batchMode = true;
                        return _stm456
                            ? PacketLink.Reply.Complete(new[] { PacketLink.Number(Build), SerialOf(Name), "1.0" })
                            : PacketLink.Reply.Single(PacketLink.Ack);
                    case "LR":
                        var reading = batchMode ? null : connection.TakeDueReadings(1).FirstOrDefault();
                        return reading == null ? PacketLink.Reply.Single(PacketLink.NotAvailable) : PacketLink.Reply.Complete(LiveItems(reading));
                    case "BL":
                        return Batches.Count == 0
                            ? PacketLink.Reply.Single(PacketLink.NotAvailable)
                            : PacketLink.Reply.DataThenComplete(Batches.Select(ListItems));
                    case "BH":
                        var headed = Find(parameters);
                        return headed == null ? PacketLink.Reply.Single(PacketLink.Nak) : PacketLink.Reply.Complete(HeaderItems(headed));
                    case "BR":
                        var read = Find(parameters);
                        if (read == null)
                        {
                            return PacketLink.Reply.Single(PacketLink.Nak);
                        }
                        return read.Readings.Count == 0
                            ? PacketLink.Reply.Single(PacketLink.NotAvailable)
                            : PacketLink.Reply.Split(read.Readings.SelectMany(r => ReadingItems(r.Reading, r.Time)).ToList(), ItemsPerPacket);
                    default:
                        return PacketLink.Reply.Single(PacketLink.Nak);
                }
            };
            var buffer = new byte[1024];
            while (true)
            {
                var count = connection.Stream.Read(buffer, 0, buffer.Length, 50);
                if (count < 0)
                {
                    return;
                }
                link.Receive(buffer, count);
            }
        }

        private StoredBatch Find(string[] parameters)
        {
            if (parameters.Length == 0 || !int.TryParse(parameters[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var slot))
            {
                return null;
            }
            return Batches.FirstOrDefault(b => b.Slot == slot);
        }

        private IEnumerable<string> LiveItems(ReadingConfig reading)
        {
            var side = reading.Text("side") ?? "";
            if (!_stm456)
            {
                return new[] { PacketLink.Float(reading.Value(0)), side, PacketLink.Number(UnitCode) };
            }
            // The 324 reports a held reading as a probe reading; the coating gauges as a normal one.
            var held = Build == Array.IndexOf(BuildNames, "Top324") ? "Probe" : "Normal";
            var type = Array.FindIndex(ReadingTypes, t => string.Equals(t, reading.Text("type") ?? held, StringComparison.OrdinalIgnoreCase));
            var values = reading.Values.Length > 0 ? reading.Values : new[] { double.NaN };
            return new[] { PacketLink.Number(Math.Max(0, type)), PacketLink.Number(UnitCode), side }.Concat(values.Select(PacketLink.Float));
        }

        private IEnumerable<string> ListItems(StoredBatch batch)
        {
            var items = new List<string> { PacketLink.Number(batch.Slot), PacketLink.Unicode(batch.Name), PacketLink.Number(batch.Readings.Count) };
            if (_stm456)
            {
                items.Add(PacketLink.Number(batch.Whole.FixedSize));
                items.Add(PacketLink.Number(batch.Previous));
                items.Add(PacketLink.Number(batch.Whole.FixedSize > 0 ? 1 : 0));
            }
            return items;
        }

        private IEnumerable<string> HeaderItems(StoredBatch batch)
        {
            var whole = batch.Whole;
            var limits = whole.Limits;
            var items = new List<string>
            {
                PacketLink.Unicode(batch.Name),
                PacketLink.Time(batch.Created),
                PacketLink.Number(UnitCode),
                limits?.Low != null ? "1" : "0",
                PacketLink.Float(limits?.Low ?? double.NaN),
                limits?.High != null ? "1" : "0",
                PacketLink.Float(limits?.High ?? double.NaN),
                limits?.Nominal != null ? "1" : "0",
                PacketLink.Float(limits?.Nominal ?? double.NaN),
                PacketLink.Number((long)ConfigReader.Number(whole.Extra, "calibrationMethod", 1)),
            };
            if (_stm456)
            {
                var side1 = ConfigReader.Text(whole.Extra, "side1", "");
                items.Add(ConfigReader.Text(whole.Extra, "side0", "F"));
                items.Add(side1);
                items.Add(PacketLink.Time(batch.Created));
                items.Add(side1.Length > 0 ? PacketLink.Time(batch.Created) : "");
            }
            items.Add(ConfigReader.Text(whole.Extra, "probeSerial", "P" + SerialOf(Name)));
            items.Add(ConfigReader.Text(whole.Extra, "probeType", "F"));
            if (_stm456)
            {
                items.Add(PacketLink.Number((long)ConfigReader.Number(whole.Extra, "standard", 0)));
            }
            return items;
        }

        private IEnumerable<string> ReadingItems(ReadingConfig reading, DateTime time)
        {
            var side = reading.Text("side") ?? "";
            var flags = reading.Deleted ? "1" : "0";
            if (!_stm456)
            {
                return new[] { PacketLink.Float(reading.Value(0)), PacketLink.Time(time), side, flags };
            }
            return new[] { PacketLink.Time(time), side, flags, PacketLink.Float(reading.Value(0)), PacketLink.Float(reading.Value(1)), PacketLink.Float(reading.Value(2)) };
        }

        private List<StoredBatch> Store()
        {
            var stored = new List<StoredBatch>();
            foreach (var config in Config.Batches ?? new List<BatchConfig>())
            {
                var parts = config.Parts != null && config.Parts.Count > 0 ? config.Parts : new List<BatchConfig> { config };
                var previous = 65535;
                for (var i = 0; i < parts.Count; i++)
                {
                    var part = parts[i];
                    var created = part.Created ?? (part == config ? config.Created ?? DateTime.Today.AddHours(9) : (config.Created ?? DateTime.Today.AddHours(9)).AddMinutes(i * 30));
                    var batch = new StoredBatch
                    {
                        Slot = stored.Count,
                        Name = part.Name ?? (parts.Count > 1 ? $"{config.Name}_{i + 1}" : config.Name) ?? $"BATCH{stored.Count + 1}",
                        Whole = config,
                        Created = created,
                        // The 456MK3 keeps no chains: each part is a batch of its own.
                        Previous = _stm456 ? previous : 65535,
                        Readings = part.Readings.Select((r, n) => (r, r.Time ?? created.AddMinutes(n + 1))).ToList(),
                    };
                    stored.Add(batch);
                    previous = batch.Slot;
                }
            }
            return stored;
        }

        private sealed class StoredBatch
        {
            public int Slot;
            public string Name;
            public BatchConfig Whole;
            public DateTime Created;
            public int Previous;
            public List<(ReadingConfig Reading, DateTime Time)> Readings;
        }
    }
}
