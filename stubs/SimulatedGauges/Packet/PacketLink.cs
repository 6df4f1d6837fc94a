// Stands in for the serial framing of the packet gauges (the 456MK3 and the STM456 family), the far end of the app's
// GaugeAsciiPacketLink and GaugeAsciiPacketBuilder, written from those classes: a command is its ASCII mnemonic and
// parameters, each after MDLM 0x1C, ended by EOC 0x1B. A reply is ACK 0x06, NAK 0x15 or NA 0x07 alone, or packets:
// SOH 0x01, the payload (items separated by MDLM; ESC 0x16 before a payload byte that is a control code), EOP 0x17
// (more packets follow) or EOT 0x14 (the last), and the XOR of the payload bytes as two hex digits. The app answers
// each packet with ACK (the next packet follows) or NAK (the same packet again).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GaugeSimulation
{
    internal sealed class PacketLink
    {
        public const byte Soh = 0x01;
        public const byte Ack = 0x06;
        public const byte NotAvailable = 0x07;
        public const byte EndOfTransmission = 0x14;
        public const byte Nak = 0x15;
        public const byte Escape = 0x16;
        public const byte EndOfPacket = 0x17;
        public const byte EndOfCommand = 0x1B;
        public const byte Delimiter = 0x1C;

        private readonly RadioLink.End _stream;
        private readonly List<byte> _command = new List<byte>();
        private readonly Queue<byte[]> _packets = new Queue<byte[]>();
        private byte[] _sent;

        public PacketLink(RadioLink.End stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// A command (mnemonic, parameters); gives the reply.
        /// </summary>
        public Func<string, string[], Reply> Command { get; set; }

        public void Receive(byte[] buffer, int count)
        {
            for (var i = 0; i < count; i++)
            {
                var value = buffer[i];
                switch (value)
                {
                    case Ack:
                        _sent = null;
                        SendNext();
                        break;
                    case Nak:
                        if (_sent != null)
                        {
                            Write(_sent);
                        }
                        break;
                    case EndOfCommand:
                        var parts = Encoding.ASCII.GetString(_command.ToArray()).Split((char)Delimiter);
                        _command.Clear();
                        // A new command ends whatever was still to send of the last reply.
                        _packets.Clear();
                        _sent = null;
                        var reply = Command?.Invoke(parts[0], parts.Skip(1).ToArray()) ?? Reply.Single(Nak);
                        if (reply.Code != 0)
                        {
                            Write(new[] { reply.Code });
                        }
                        else
                        {
                            foreach (var packet in reply.Packets)
                            {
                                _packets.Enqueue(packet);
                            }
                            SendNext();
                        }
                        break;
                    default:
                        _command.Add(value);
                        break;
                }
            }
        }

        private void SendNext()
        {
            if (_packets.Count > 0)
            {
                _sent = _packets.Dequeue();
                Write(_sent);
            }
        }

        private void Write(byte[] bytes)
        {
            _stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// A packet of items; last says whether it ends the reply (EOT) or more follow (EOP).
        /// </summary>
        public static byte[] Packet(IEnumerable<string> items, bool last)
        {
            var payload = Encoding.ASCII.GetBytes(string.Join(((char)Delimiter).ToString(), items));
            var bytes = new List<byte> { Soh };
            byte checksum = 0;
            foreach (var value in payload)
            {
                if (value < 0x20 && value != Delimiter)
                {
                    bytes.Add(Escape);
                }
                bytes.Add(value);
                checksum ^= value;
            }
            bytes.Add(last ? EndOfTransmission : EndOfPacket);
            bytes.AddRange(Encoding.ASCII.GetBytes(checksum.ToString("X2")));
            return bytes.ToArray();
        }

        /// <summary>
        /// A float item: the IEEE single's 4 bytes, least significant first, as 8 hex digits; empty for no value.
        /// </summary>
        public static string Float(double value)
        {
            return double.IsNaN(value) ? "" : Hex(BitConverter.GetBytes((float)value));
        }

        /// <summary>
        /// A time item: seconds since 1970-01-01 00:00 local time as a uint32, least significant byte first, as 8
        /// hex digits.
        /// </summary>
        public static string Time(DateTime? time)
        {
            return time == null ? "" : Hex(BitConverter.GetBytes(MablethorpeGauge.GaugeTime(time.Value)));
        }

        /// <summary>
        /// A name item: its UTF-16 code units, high byte first, 4 hex digits each.
        /// </summary>
        public static string Unicode(string text)
        {
            return string.Concat((text ?? "").Select(c => ((int)c).ToString("X4")));
        }

        public static string Number(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// A reply: one byte (Code), or packets.
        /// </summary>
        public sealed class Reply
        {
            public byte Code { get; private set; }

            public List<byte[]> Packets { get; } = new List<byte[]>();

            public static Reply Single(byte code) => new Reply { Code = code };

            /// <summary>
            /// One Complete packet of items.
            /// </summary>
            public static Reply Complete(IEnumerable<string> items)
            {
                var reply = new Reply();
                reply.Packets.Add(Packet(items, true));
                return reply;
            }

            /// <summary>
            /// Items in packets of at most perPacket items: Data packets, the last a Complete packet. A packet is
            /// never made of one empty item, which the app could not tell from an empty packet.
            /// </summary>
            public static Reply Split(IList<string> items, int perPacket)
            {
                var reply = new Reply();
                var chunks = new List<List<string>>();
                for (var start = 0; start < items.Count; start += perPacket)
                {
                    chunks.Add(items.Skip(start).Take(perPacket).ToList());
                }
                if (chunks.Count > 1 && chunks[chunks.Count - 1].Count == 1 && chunks[chunks.Count - 1][0].Length == 0)
                {
                    var previous = chunks[chunks.Count - 2];
                    chunks[chunks.Count - 1].Insert(0, previous[previous.Count - 1]);
                    previous.RemoveAt(previous.Count - 1);
                }
                for (var i = 0; i < chunks.Count; i++)
                {
                    reply.Packets.Add(Packet(chunks[i], i == chunks.Count - 1));
                }
                return reply;
            }

            /// <summary>
            /// Data packets, one per list of items, then an empty Complete packet.
            /// </summary>
            public static Reply DataThenComplete(IEnumerable<IEnumerable<string>> packets)
            {
                var reply = new Reply();
                foreach (var items in packets)
                {
                    reply.Packets.Add(Packet(items, false));
                }
                reply.Packets.Add(Packet(new string[0], true));
                return reply;
            }
        }
    }
}
