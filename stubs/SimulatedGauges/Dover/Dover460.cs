// Stands in for the 460 gloss meter ("E-460-..."), a gauge of the Dover JSON protocol, written from the app's
// DoverGauge, Gauge460Interface and Gauge460 (identify, then live readings polled; for batches identify, enter
// batching, the batch list and each batch, then leave batching).
//   Frames: a request is 0xAA 0x55, command, sequence, payload length uint32, payload, CRC uint16; the response is
//   0xAA 0x55, the command and sequence echoed, a status byte (0 done, 1 unknown command, 2 bad parameter, 3 no such
//   batch or collect, 4 not allowed now, 5 bad CRC), payload length, payload, CRC. Little-endian; the CRC is
//   CRC-16/CCITT-FALSE over the command byte to the end of the payload.
//   Commands: 0x01 identify (JSON identity: Model, Serial, PCBSerial, FirmwareVersion, PrefixForBatch,
//   UnicodeForBatch), 0x02 enter and 0x03 leave batching, 0x10 batch list ({"Batches":[{Id, Name, FixedSize,
//   NumberOfReadings}]}), 0x11 batch (id uint32; the batch with Timestamp, Calibration, Deg20Limit, Deg60Limit,
//   HazeLimit and Readings [{Index, Data}]), 0x12 delete batch, 0x20 collect list ({"Collects":[]}), 0x30 live
//   readings ({"Readings":[{Type 0 scan sample or 1 held reading, Reading}]}, those taken since the last request).
//   Reading data: Deg20Mean/Minimum/Maximum, Deg60..., Haze..., Ref20..., Ref60... (integers, the value x 1000; left
//   out when not measured), Tag (false for a reading deleted on the gauge), Timestamp "yyyy/MM/dd HH:mm:ss".
// In gauges.json a reading is [60° gloss], [20°, 60°, haze] or an object whose "values" name the data members
// ("Deg60Mean": 92.4, ...) in gloss units; "scan": true makes a live reading a scan sample. The gauge's "model" is
// "J460T" (the batch-keeping one) unless given. A batch gives limits (60° gloss), "limits20", "limitsHaze",
// "references" [20°, 60°], "errors" and "standard".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GaugeSimulation
{
    internal sealed class Dover460 : SimulatedGauge
    {
        private const byte Sync0 = 0xAA;
        private const byte Sync1 = 0x55;

        private static readonly string[] ArrayOrder = { "Deg20Mean", "Deg60Mean", "HazeMean" };

        private readonly HashSet<int> _deleted = new HashSet<int>();

        public Dover460(GaugeConfig config)
            : base(config)
        {
        }

        protected override void Serve(Connection connection)
        {
            var received = new List<byte>();
            var buffer = new byte[1024];
            var batching = false;
            while (true)
            {
                var count = connection.Stream.Read(buffer, 0, buffer.Length, 50);
                if (count < 0)
                {
                    return;
                }
                for (var i = 0; i < count; i++)
                {
                    received.Add(buffer[i]);
                }
                while (TakeFrame(received, out var command, out var sequence, out var payload, out var crcGood))
                {
                    byte status;
                    byte[] answer;
                    if (!crcGood)
                    {
                        status = 0x05;
                        answer = new byte[0];
                    }
                    else
                    {
                        (status, answer) = Answer(connection, command, payload, ref batching);
                    }
                    var frame = Frame(command, sequence, status, answer);
                    connection.Stream.Write(frame, 0, frame.Length);
                }
            }
        }

        private (byte Status, byte[] Payload) Answer(Connection connection, byte command, byte[] payload, ref bool batching)
        {
            switch (command)
            {
                case 0x01:
                    return (0, Json(Identity()));
                case 0x02:
                    batching = true;
                    return (0, new byte[0]);
                case 0x03:
                    batching = false;
                    return (0, new byte[0]);
                case 0x10:
                    var list = new JsonArray();
                    foreach (var (batch, id) in Batches())
                    {
                        list.Add(new JsonObject
                        {
                            ["Id"] = id,
                            ["Name"] = batch.Name ?? $"BATCH{id}",
                            ["FixedSize"] = batch.FixedSize,
                            ["NumberOfReadings"] = batch.Readings.Count,
                        });
                    }
                    return (0, Json(new JsonObject { ["Batches"] = list }));
                case 0x11:
                case 0x12:
                    if (payload.Length < 4)
                    {
                        return (0x02, new byte[0]);
                    }
                    var wanted = (int)BitConverter.ToUInt32(payload, 0);
                    var found = Batches().FirstOrDefault(b => b.Id == wanted);
                    if (found.Batch == null)
                    {
                        return (0x03, new byte[0]);
                    }
                    if (command == 0x12)
                    {
                        lock (_deleted)
                        {
                            _deleted.Add(wanted);
                        }
                        return (0, new byte[0]);
                    }
                    return (0, Json(BatchDocument(found.Batch, found.Id)));
                case 0x20:
                    return (0, Json(new JsonObject { ["Collects"] = new JsonArray() }));
                case 0x30:
                    var readings = new JsonArray();
                    if (!batching)
                    {
                        foreach (var reading in connection.TakeDueReadings())
                        {
                            var scan = reading.Extra.TryGetValue("scan", out var flag) && flag.ValueKind == JsonValueKind.True;
                            readings.Add(new JsonObject { ["Type"] = scan ? 0 : 1, ["Reading"] = ReadingData(reading, DateTime.Now) });
                        }
                    }
                    return (0, Json(new JsonObject { ["Readings"] = readings }));
                default:
                    return (0x01, new byte[0]);
            }
        }

        private IEnumerable<(BatchConfig Batch, int Id)> Batches()
        {
            var batches = Config.Batches ?? new List<BatchConfig>();
            lock (_deleted)
            {
                return batches.Select((b, i) => (b, i + 1)).Where(b => !_deleted.Contains(b.Item2)).ToList();
            }
        }

        private JsonObject Identity()
        {
            return new JsonObject
            {
                ["Model"] = ConfigReader.Text(Config.Extra, "model", "J460T"),
                ["Serial"] = SerialOf(Name),
                ["PCBSerial"] = "PCB" + SerialOf(Name),
                ["FirmwareVersion"] = "1.0",
                ["PrefixForBatch"] = "",
                ["UnicodeForBatch"] = "",
            };
        }

        private JsonObject BatchDocument(BatchConfig batch, int id)
        {
            var created = batch.Created ?? DateTime.Today.AddHours(9);
            var references = Numbers(batch, "references");
            var errors = Numbers(batch, "errors");
            var readings = new JsonArray();
            for (var i = 0; i < batch.Readings.Count; i++)
            {
                var reading = batch.Readings[i];
                readings.Add(new JsonObject { ["Index"] = i, ["Data"] = ReadingData(reading, reading.Time ?? created.AddMinutes(i + 1)) });
            }
            var document = new JsonObject
            {
                ["Id"] = id,
                ["Name"] = batch.Name ?? $"BATCH{id}",
                ["Timestamp"] = Timestamp(created),
                ["FixedSize"] = batch.FixedSize,
                ["NumberOfReadings"] = batch.Readings.Count,
                ["Calibration"] = new JsonObject
                {
                    ["Timestamp"] = Timestamp(created),
                    ["Serial"] = SerialOf(Name),
                    ["Reference20"] = Thousandths(At(references, 0)),
                    ["Reference60"] = Thousandths(At(references, 1)),
                    ["Error20"] = Thousandths(At(errors, 0)),
                    ["Error60"] = Thousandths(At(errors, 1)),
                    ["StandardName"] = ConfigReader.Text(batch.Extra, "standard", ""),
                },
                ["Readings"] = readings,
            };
            AddLimits(document, "Deg20Limit", Limits(batch, "limits20"));
            AddLimits(document, "Deg60Limit", batch.Limits ?? Limits(batch, "limits60"));
            AddLimits(document, "HazeLimit", Limits(batch, "limitsHaze"));
            return document;
        }

        private static void AddLimits(JsonObject document, string name, LimitsConfig limits)
        {
            if (limits == null)
            {
                return;
            }
            document[name] = new JsonObject
            {
                ["Low"] = new JsonObject { ["Enabled"] = limits.Low != null, ["Value"] = Thousandths(limits.Low ?? 0) },
                ["High"] = new JsonObject { ["Enabled"] = limits.High != null, ["Value"] = Thousandths(limits.High ?? 0) },
            };
        }

        private static JsonObject ReadingData(ReadingConfig reading, DateTime time)
        {
            var data = new JsonObject();
            var names = reading.Values.Length == 1 ? new[] { "Deg60Mean" } : ArrayOrder;
            for (var i = 0; i < reading.Values.Length && i < names.Length; i++)
            {
                var value = Thousandths(reading.Values[i]);
                if (value != null)
                {
                    data[names[i]] = value;
                }
            }
            foreach (var named in reading.Named)
            {
                data[named.Key] = Thousandths(named.Value);
            }
            data["Tag"] = !reading.Deleted;
            data["Timestamp"] = Timestamp(time);
            return data;
        }

        private static JsonNode Thousandths(double value)
        {
            return double.IsNaN(value) ? null : JsonValue.Create((long)Math.Round(value * 1000));
        }

        private static string Timestamp(DateTime time)
        {
            return time.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static double At(double[] values, int index)
        {
            return index < values.Length ? values[index] : double.NaN;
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

        private static byte[] Json(JsonNode node)
        {
            return Encoding.UTF8.GetBytes(node.ToJsonString());
        }

        /// <summary>
        /// Takes the first whole request frame off the bytes received (dropping anything before its sync bytes).
        /// </summary>
        private static bool TakeFrame(List<byte> received, out byte command, out byte sequence, out byte[] payload, out bool crcGood)
        {
            command = 0;
            sequence = 0;
            payload = null;
            crcGood = false;
            var start = -1;
            for (var i = 0; i + 1 < received.Count; i++)
            {
                if (received[i] == Sync0 && received[i + 1] == Sync1)
                {
                    start = i;
                    break;
                }
            }
            if (start < 0)
            {
                if (received.Count > 1)
                {
                    received.RemoveRange(0, received.Count - 1);
                }
                return false;
            }
            received.RemoveRange(0, start);
            if (received.Count < 8)
            {
                return false;
            }
            var length = (int)BitConverter.ToUInt32(received.GetRange(4, 4).ToArray(), 0);
            if (received.Count < 8 + length + 2)
            {
                return false;
            }
            var frame = received.GetRange(0, 8 + length + 2).ToArray();
            received.RemoveRange(0, frame.Length);
            command = frame[2];
            sequence = frame[3];
            payload = new byte[length];
            Array.Copy(frame, 8, payload, 0, length);
            crcGood = Crc16(frame, 2, 6 + length) == BitConverter.ToUInt16(frame, 8 + length);
            return true;
        }

        private static byte[] Frame(byte command, byte sequence, byte status, byte[] payload)
        {
            var frame = new byte[2 + 3 + 4 + payload.Length + 2];
            frame[0] = Sync0;
            frame[1] = Sync1;
            frame[2] = command;
            frame[3] = sequence;
            frame[4] = status;
            BitConverter.GetBytes((uint)payload.Length).CopyTo(frame, 5);
            payload.CopyTo(frame, 9);
            var crc = Crc16(frame, 2, 7 + payload.Length);
            frame[frame.Length - 2] = (byte)(crc & 0xFF);
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE: polynomial 0x1021, initial value 0xFFFF, no reflection, no final XOR.
        /// </summary>
        private static ushort Crc16(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
