// Stands in for what the gauges of the Mablethorpe family share above the link layer, written from the app's
// MablethorpeRemoteComms (Gauge480Comms.cs), MablethorpeBatchComms, MablethorpeBatchProtocol, MablethorpeMessageId
// and MablethorpeGaugeInterface:
//   remote control (protocol 0x22): GetDescription 0x23 with a 16-byte name is answered with Description 0xA3, the
//     variable's type and name and its value; the name "*" gives the list of variables (type List 0x0800, then a
//     type and a 16-byte name each). SetVariable 0x24 with a name and the new value is answered with the
//     variable's Description carrying the value written (MablethorpeRemoteComms waits for any Description).
//     Variables every gauge has: PC_COMMS (integer, 1 byte) and C_BUILD_TYPE (integer, 2 bytes, or 4 when the
//     gauge's "buildBytes" is 4).
//   batches (protocol 0x21): BatchListStart 0x10 is answered with 0x90, the batch count, the count in this message
//     and that many 52-byte descriptors; BatchListNext 0x11 with 0x11 and the next descriptors. BatchOpen 0x12 and a
//     batch number with 0x92; BatchFetchFirst 0x13 with 0x93, an entry count and each entry as a length and its
//     bytes (0xD3 alone when the batch has none); BatchFetchNext 0x14 with 0x94 and the next entries (a count of 0
//     past the last). BatchFetchDataFirst/Next 0x19/0x1A give the data entries (index and time of each entry) as
//     0x99/0x9A (0xD9 when none). BatchFetchDataStats 0x1C gives 0x9C and the kind's statistics of the batch opened
//     last.
// Message ids are little-endian uint16 at the start of each payload; times are seconds since 1970-01-01 00:00 local
// time; floats beyond ±3.39e37 mean "no value".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace GaugeSimulation
{
    internal abstract class MablethorpeGauge : SimulatedGauge
    {
        public const byte ProtocolBatch = 0x21;
        public const byte ProtocolRemoteControl = 0x22;

        public const ushort FormatInteger = 0x0100;
        public const ushort FormatText = 0x0300;
        public const ushort FormatList = 0x0800;
        public const ushort FormatByteArray = 0x0900;
        public const ushort FormatFloat = 0x0A00;

        public const ushort NoBatch = 0xFFFF;

        public const byte EntryActive = 0xA5;
        public const byte EntryDeletedWithTag = 0x05;
        public const byte EntryCalibrationBit = 0x02;

        /// <summary>
        /// A float the app takes as "no value".
        /// </summary>
        public const float NoValue = -3.39e38f;

        private const int NameSize = 16;
        private const int DescriptorsPerMessage = 20;

        private readonly object _batchLock = new object();
        private List<StoredBatch> _batches;

        protected MablethorpeGauge(GaugeConfig config)
            : base(config)
        {
        }

        /// <summary>
        /// The kind's builds by name; the first is the default.
        /// </summary>
        protected abstract IReadOnlyList<(string Name, ushort Code)> Builds { get; }

        public ushort BuildCode
        {
            get
            {
                var build = Config.Build;
                if (build == null || build.Value.ValueKind == JsonValueKind.Null)
                {
                    return Builds[0].Code;
                }
                if (build.Value.ValueKind == JsonValueKind.Number)
                {
                    return (ushort)build.Value.GetInt32();
                }
                var name = build.Value.GetString();
                foreach (var known in Builds)
                {
                    if (string.Equals(known.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return known.Code;
                    }
                }
                if (name.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    return Convert.ToUInt16(name.Substring(2), 16);
                }
                throw new InvalidDataException($"gauges.json: gauge {Name} has the unknown build {name} (known: {string.Join(", ", Builds.Select(b => b.Name))})");
            }
        }

        /// <summary>
        /// The batches on the gauge, numbered in the order of the file (each part of an auto-split batch has its own
        /// number).
        /// </summary>
        public IReadOnlyList<StoredBatch> Batches
        {
            get
            {
                lock (_batchLock)
                {
                    return _batches ??= Store(Config.Batches ?? new List<BatchConfig>());
                }
            }
        }

        protected override void Serve(Connection connection)
        {
            var session = CreateSession(connection);
            var buffer = new byte[1024];
            while (true)
            {
                var count = connection.Stream.Read(buffer, 0, buffer.Length, 20);
                if (count < 0)
                {
                    return;
                }
                if (count > 0)
                {
                    session.Link.Receive(buffer, count);
                }
                Tick(session);
            }
        }

        protected virtual Session CreateSession(Connection connection)
        {
            return new Session(this, connection);
        }

        /// <summary>
        /// Runs every 20 ms or so while a connection is open (measurements that go on over time).
        /// </summary>
        protected virtual void Tick(Session session)
        {
        }

        /// <summary>
        /// The variables of the kind besides PC_COMMS and C_BUILD_TYPE.
        /// </summary>
        protected abstract IEnumerable<Variable> KindVariables(Session session);

        /// <summary>
        /// The entries of a stored batch (or of one part of an auto-split batch, whose settings are those of the
        /// whole batch): calibration or settings entries and readings, each with its 8-byte header. Created is when
        /// the batch (or part) was begun.
        /// </summary>
        protected abstract List<Entry> Entries(BatchConfig batch, BatchConfig whole, DateTime created);

        /// <summary>
        /// BatchDataType of a batch's descriptor.
        /// </summary>
        protected virtual ushort DataType(BatchConfig whole) => 0;

        /// <summary>
        /// BatchType bits (besides the fixed bit) and BatchTypeParam of a batch's descriptor.
        /// </summary>
        protected virtual (ushort Bits, ushort Param) TypeBits(BatchConfig whole) => (0, 0);

        /// <summary>
        /// The answer to BatchFetchDataStats for a batch.
        /// </summary>
        protected virtual byte[] Statistics(StoredBatch batch) => new byte[0];

        /// <summary>
        /// The time of the i-th reading of a batch when the file gives none: a minute apart from the batch's
        /// creation.
        /// </summary>
        protected static DateTime ReadingTime(DateTime created, ReadingConfig reading, int number)
        {
            return reading.Time ?? created.AddMinutes(number + 1);
        }

        protected static DateTime CreatedOf(BatchConfig batch)
        {
            return batch.Created ?? DateTime.Today.AddHours(9);
        }

        public static uint GaugeTime(DateTime time)
        {
            var seconds = (time - new DateTime(1970, 1, 1)).TotalSeconds;
            return seconds <= 0 ? 0 : (uint)Math.Min(uint.MaxValue - 1, seconds);
        }

        public static float GaugeFloat(double value)
        {
            return double.IsNaN(value) ? NoValue : (float)value;
        }

        protected static byte[] Header(byte marker0, byte marker1, ushort index, uint time)
        {
            var bytes = new byte[8];
            bytes[0] = marker0;
            bytes[1] = marker1;
            BitConverter.GetBytes(index).CopyTo(bytes, 2);
            BitConverter.GetBytes(time).CopyTo(bytes, 4);
            return bytes;
        }

        private List<StoredBatch> Store(List<BatchConfig> configs)
        {
            var stored = new List<StoredBatch>();
            foreach (var config in configs)
            {
                var parts = config.Parts != null && config.Parts.Count > 0 ? config.Parts : new List<BatchConfig> { config };
                var previous = NoBatch;
                for (var i = 0; i < parts.Count; i++)
                {
                    var part = parts[i];
                    var name = part.Name ?? (parts.Count > 1 ? $"{config.Name}_{i + 1}" : config.Name) ?? $"BATCH{stored.Count + 1}";
                    var created = part.Created ?? (part == config ? CreatedOf(config) : CreatedOf(config).AddMinutes(i * 30));
                    var entries = Entries(part, config, created);
                    var updated = part.Updated ?? config.Updated ?? (entries.Count > 0 ? entries.Max(e => e.Time) : created);
                    var bits = TypeBits(config);
                    var batch = new StoredBatch
                    {
                        Number = (ushort)stored.Count,
                        Name = name,
                        Config = part,
                        Whole = config,
                        DataType = DataType(config),
                        BatchType = (ushort)(bits.Bits | (config.FixedSize > 0 ? 0x01 : 0)),
                        BatchTypeParam = bits.Param,
                        FixedSize = (ushort)Math.Max(0, config.FixedSize),
                        Previous = previous,
                        Created = created,
                        Touched = updated,
                        Entries = entries,
                    };
                    if (stored.Count > 0 && previous != NoBatch)
                    {
                        stored[previous].Next = batch.Number;
                    }
                    stored.Add(batch);
                    previous = batch.Number;
                }
            }
            return stored;
        }

        public sealed class StoredBatch
        {
            public ushort Number;
            public string Name;
            public BatchConfig Config;
            public BatchConfig Whole;
            public ushort DataType;
            public ushort BatchType;
            public ushort BatchTypeParam;
            public ushort FixedSize;
            public ushort Previous = NoBatch;
            public ushort Next = NoBatch;
            public DateTime Created;
            public DateTime Touched;
            public List<Entry> Entries;

            /// <summary>
            /// The 52-byte descriptor of MablethorpeBatchProtocol.
            /// </summary>
            public byte[] Descriptor()
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write((ushort)0xA55A);
                writer.Write(Number);
                writer.Write(DataType);
                writer.Write(BatchType);
                writer.Write(BatchTypeParam);
                writer.Write(Previous);
                writer.Write(Next);
                writer.Write(FixedSize);
                writer.Write((ushort)0);
                var name = (Name ?? "").PadRight(13, '\0').Substring(0, 13);
                foreach (var c in name)
                {
                    writer.Write((ushort)c);
                }
                writer.Write(GaugeTime(Created));
                writer.Write(GaugeTime(Touched));
                return stream.ToArray();
            }
        }

        /// <summary>
        /// One batch entry: its bytes (header first) and its time.
        /// </summary>
        public sealed class Entry
        {
            public Entry(byte[] bytes, DateTime time)
            {
                Bytes = bytes;
                Time = time;
            }

            public byte[] Bytes { get; }

            public DateTime Time { get; }

            public ushort Index => BitConverter.ToUInt16(Bytes, 2);
        }

        /// <summary>
        /// A remote-control variable: its name and type (format and size), how its value is read and how it takes
        /// a new one.
        /// </summary>
        public sealed class Variable
        {
            public Variable(string name, ushort type, Func<byte[]> get, Action<byte[]> set = null)
            {
                Name = name;
                Type = type;
                Get = get;
                Set = set ?? (value => { });
            }

            public string Name { get; }

            public ushort Type { get; }

            public Func<byte[]> Get { get; }

            public Action<byte[]> Set { get; }

            public static Variable Integer(string name, int bytes, Func<long> get, Action<long> set = null)
            {
                return new Variable(name, (ushort)(FormatInteger | bytes),
                    () => BitConverter.GetBytes(get()).Take(bytes).ToArray(),
                    value => set?.Invoke(IntegerOf(value, bytes)));
            }

            public static Variable Bytes(string name, int size, Func<byte[]> get, Action<byte[]> set = null)
            {
                return new Variable(name, (ushort)(FormatByteArray | (size & 0xFF)), get, set);
            }

            public static Variable Text(string name, int size, Func<string> get)
            {
                return new Variable(name, (ushort)(FormatText | size), () => Encoding.ASCII.GetBytes((get() ?? "") + "\0"));
            }

            /// <summary>
            /// An integer as the app sends it: little-endian in the variable's width, or as text when it takes the
            /// variable for another format.
            /// </summary>
            private static long IntegerOf(byte[] value, int bytes)
            {
                if (value.Length == bytes)
                {
                    long result = 0;
                    for (var i = bytes - 1; i >= 0; i--)
                    {
                        result = (result << 8) | value[i];
                    }
                    return result;
                }
                var text = Encoding.ASCII.GetString(value).TrimEnd('\0');
                return long.TryParse(text, out var parsed) ? parsed : 0;
            }
        }

        /// <summary>
        /// One connection's state: the link, the variables, PC_COMMS, the batch opened last and where its entries
        /// are read up to.
        /// </summary>
        protected class Session
        {
            private readonly Dictionary<string, Variable> _variables = new Dictionary<string, Variable>();
            private readonly List<Variable> _variableList = new List<Variable>();
            private int _listSent;
            private StoredBatch _open;
            private int _entriesSent;
            private int _dataEntriesSent;

            public Session(MablethorpeGauge gauge, Connection connection)
            {
                Gauge = gauge;
                Connection = connection;
                Link = new MablethorpeLink(connection.Stream)
                {
                    Request = Answer,
                };
                Add(Variable.Integer("PC_COMMS", 1, () => PcComms, value => PcComms = (int)value));
                var buildBytes = (int)ConfigReader.Number(gauge.Config.Extra, "buildBytes", 2);
                Add(Variable.Integer("C_BUILD_TYPE", buildBytes == 4 ? 4 : 2, () => gauge.BuildCode));
                foreach (var variable in gauge.KindVariables(this))
                {
                    Add(variable);
                }
            }

            public MablethorpeGauge Gauge { get; }

            public Connection Connection { get; }

            public MablethorpeLink Link { get; }

            /// <summary>
            /// 1 while the gauge is in batch-transfer mode.
            /// </summary>
            public int PcComms { get; set; }

            private void Add(Variable variable)
            {
                _variables[variable.Name] = variable;
                _variableList.Add(variable);
            }

            private IEnumerable<byte[]> Answer(int slot, byte protocol, byte[] payload)
            {
                if (payload.Length < 2)
                {
                    return null;
                }
                var id = BitConverter.ToUInt16(payload, 0);
                switch (protocol)
                {
                    case ProtocolRemoteControl:
                        return AnswerRemote(id, payload);
                    case ProtocolBatch:
                        lock (Gauge._batchLock)
                        {
                            return AnswerBatch(id, payload);
                        }
                    default:
                        return null;
                }
            }

            private IEnumerable<byte[]> AnswerRemote(ushort id, byte[] payload)
            {
                if ((id != 0x23 && id != 0x24) || payload.Length < 20)
                {
                    return null;
                }
                var name = Encoding.ASCII.GetString(payload, 4, NameSize).Split('\0')[0];
                if (id == 0x23 && name == "*")
                {
                    var list = new List<byte>();
                    list.AddRange(BitConverter.GetBytes((ushort)0xA3));
                    list.AddRange(BitConverter.GetBytes((ushort)(FormatList | _variableList.Count)));
                    list.AddRange(NameBytes("*"));
                    foreach (var variable in _variableList)
                    {
                        list.AddRange(BitConverter.GetBytes(variable.Type));
                        list.AddRange(NameBytes(variable.Name));
                    }
                    return new[] { list.ToArray() };
                }
                if (!_variables.TryGetValue(name, out var found))
                {
                    // An unknown name: an empty description, which the app takes as no value.
                    return new[] { Description(0, name, new byte[0]) };
                }
                if (id == 0x24)
                {
                    // A write is answered with the value written: reading a variable such as LAST_RDG takes what
                    // it holds, which a write must leave.
                    var value = new byte[payload.Length - 20];
                    Array.Copy(payload, 20, value, 0, value.Length);
                    found.Set(value);
                    return new[] { Description(found.Type, found.Name, value) };
                }
                return new[] { Description(found.Type, found.Name, found.Get()) };
            }

            private static byte[] Description(ushort type, string name, byte[] value)
            {
                var bytes = new List<byte>();
                bytes.AddRange(BitConverter.GetBytes((ushort)0xA3));
                bytes.AddRange(BitConverter.GetBytes(type));
                bytes.AddRange(NameBytes(name));
                bytes.AddRange(value);
                return bytes.ToArray();
            }

            private static byte[] NameBytes(string name)
            {
                var bytes = new byte[NameSize];
                Encoding.ASCII.GetBytes(name, 0, Math.Min(name.Length, NameSize), bytes, 0);
                return bytes;
            }

            private IEnumerable<byte[]> AnswerBatch(ushort id, byte[] payload)
            {
                var batches = Gauge.Batches;
                switch (id)
                {
                    case 0x10:
                        _listSent = 0;
                        return new[] { ListPortion(0x90, batches) };
                    case 0x11:
                        return new[] { ListPortion(0x11, batches) };
                    case 0x12:
                        var number = payload.Length >= 4 ? BitConverter.ToUInt16(payload, 2) : NoBatch;
                        _open = batches.FirstOrDefault(b => b.Number == number);
                        _entriesSent = 0;
                        _dataEntriesSent = 0;
                        return new[] { BitConverter.GetBytes((ushort)0x92) };
                    case 0x13:
                        _entriesSent = 0;
                        if (_open == null || _open.Entries.Count == 0)
                        {
                            return new[] { BitConverter.GetBytes((ushort)0xD3) };
                        }
                        return new[] { EntryPortion(0x93, _open.Entries.Select(e => e.Bytes).ToList(), ref _entriesSent) };
                    case 0x14:
                        return new[] { EntryPortion(0x94, _open?.Entries.Select(e => e.Bytes).ToList() ?? new List<byte[]>(), ref _entriesSent) };
                    case 0x19:
                        _dataEntriesSent = 0;
                        if (_open == null || _open.Entries.Count == 0)
                        {
                            return new[] { BitConverter.GetBytes((ushort)0xD9) };
                        }
                        return new[] { EntryPortion(0x99, DataEntries(_open), ref _dataEntriesSent) };
                    case 0x1A:
                        return new[] { EntryPortion(0x9A, _open == null ? new List<byte[]>() : DataEntries(_open), ref _dataEntriesSent) };
                    case 0x1C:
                        var statistics = _open == null ? new byte[0] : Gauge.Statistics(_open);
                        return new[] { BitConverter.GetBytes((ushort)0x9C).Concat(statistics).ToArray() };
                    default:
                        return null;
                }
            }

            private byte[] ListPortion(ushort id, IReadOnlyList<StoredBatch> batches)
            {
                var portion = batches.Skip(_listSent).Take(DescriptorsPerMessage).ToList();
                _listSent += portion.Count;
                var bytes = new List<byte>();
                bytes.AddRange(BitConverter.GetBytes(id));
                bytes.AddRange(BitConverter.GetBytes((ushort)batches.Count));
                bytes.AddRange(BitConverter.GetBytes((ushort)portion.Count));
                foreach (var batch in portion)
                {
                    bytes.AddRange(batch.Descriptor());
                }
                return bytes.ToArray();
            }

            private static List<byte[]> DataEntries(StoredBatch batch)
            {
                return batch.Entries.Select(e => BitConverter.GetBytes(e.Index).Concat(BitConverter.GetBytes(GaugeTime(e.Time))).ToArray()).ToList();
            }

            /// <summary>
            /// As many of the entries after those sent as fit in one message.
            /// </summary>
            private static byte[] EntryPortion(ushort id, List<byte[]> entries, ref int sent)
            {
                var bytes = new List<byte>();
                bytes.AddRange(BitConverter.GetBytes(id));
                bytes.AddRange(BitConverter.GetBytes((ushort)0));
                ushort count = 0;
                while (sent < entries.Count && bytes.Count + 2 + entries[sent].Length <= MablethorpeLink.MaximumPayload)
                {
                    bytes.AddRange(BitConverter.GetBytes((ushort)entries[sent].Length));
                    bytes.AddRange(entries[sent]);
                    sent++;
                    count++;
                }
                var array = bytes.ToArray();
                BitConverter.GetBytes(count).CopyTo(array, 2);
                return array;
            }
        }
    }
}
