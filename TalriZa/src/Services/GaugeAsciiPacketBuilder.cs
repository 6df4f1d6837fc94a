using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Assembles the replies of the packet gauges (456MK3 and the STM456 family) from the bytes
    /// the gauge sends, one byte at a time, and keeps the fields of a record that a packet boundary
    /// split until the next packet completes it.
    ///
    /// Replies (control codes are the Gauge456MK3PacketResponse constants):
    ///   ACK 0x06, NAK 0x15 or NA 0x07 alone: accepted / refused / nothing to report.
    ///   SOH 0x01, payload, EOP 0x17 or EOT 0x14, then two ASCII hex digits (upper or lower
    ///   case): a Data packet (more follow) or the Complete (last) packet of a reply. The digits
    ///   are the XOR of all payload bytes. In the payload, items are separated by MDLM 0x1C, and
    ///   ESC 0x16 makes the next byte literal (checksummed as that byte). A SOH inside a payload
    ///   starts the packet again. Bytes outside a packet other than ACK, NAK and NA are ignored.
    /// </summary>
    public abstract class GaugeAsciiPacketBuilder
    {
        private State _state = State.Idle;
        private byte _checksum;
        private int _receivedChecksum;

        protected GaugeAsciiPacketBuilder()
        {
        }

        private enum State
        {
            Idle,
            Payload,
            Escape,
            Checksum1,
            Checksum2
        }

        /// <summary>
        /// True when the last completed packet's checksum matched; always true for single-byte
        /// replies.
        /// </summary>
        public bool ChecksumValid { get; private set; }

        /// <summary>
        /// Fields of a record begun in an earlier packet and not yet complete.
        /// </summary>
        public List<string> PendingFields { get; } = new List<string>();

        /// <summary>
        /// The last completed reply; its Type says which kind it is.
        /// </summary>
        public Gauge456MK3PacketResponse Response { get; private set; } = new Gauge456MK3PacketResponse();

        /// <summary>
        /// Feeds one received byte; true when it completed a reply, which is then in Response.
        /// </summary>
        public bool Add(byte value)
        {
            switch (_state)
            {
                case State.Idle:
                    switch (value)
                    {
                        case Gauge456MK3PacketResponse.SOH:
                            StartPacket();
                            return false;
                        case Gauge456MK3PacketResponse.ACK:
                            return Single(Gauge456MK3PacketType.Ack);
                        case Gauge456MK3PacketResponse.NAK:
                            return Single(Gauge456MK3PacketType.Nak);
                        case Gauge456MK3PacketResponse.NA:
                            return Single(Gauge456MK3PacketType.Na);
                        default:
                            return false;
                    }

                case State.Payload:
                    switch (value)
                    {
                        case Gauge456MK3PacketResponse.SOH:
                            StartPacket();
                            break;
                        case Gauge456MK3PacketResponse.ESC:
                            _state = State.Escape;
                            break;
                        case Gauge456MK3PacketResponse.EOP:
                            Response.Type = Gauge456MK3PacketType.Data;
                            _state = State.Checksum1;
                            break;
                        case Gauge456MK3PacketResponse.EOT:
                            Response.Type = Gauge456MK3PacketType.Complete;
                            _state = State.Checksum1;
                            break;
                        default:
                            AddPayload(value);
                            break;
                    }

                    return false;

                case State.Escape:
                    AddPayload(value);
                    _state = State.Payload;
                    return false;

                case State.Checksum1:
                    _receivedChecksum = HexValue(value) << 4;
                    _state = State.Checksum2;
                    return false;

                default:
                    _receivedChecksum |= HexValue(value);
                    ChecksumValid = _receivedChecksum == _checksum;
                    _state = State.Idle;
                    return true;
            }
        }

        /// <summary>
        /// Drops a half-received packet; pending record fields are kept.
        /// </summary>
        public void Reset()
        {
            _state = State.Idle;
        }

        /// <summary>
        /// The items of the last packet; an empty payload has none.
        /// </summary>
        public List<string> GetItems()
        {
            return Response.Data.Count == 0 ? new List<string>() : Response.GetItemStrings();
        }

        /// <summary>
        /// A response holding the given fields as items, so the Gauge456MK3PacketResponse decoders
        /// can read a record that spanned packets.
        /// </summary>
        public static Gauge456MK3PacketResponse Record(IList<string> fields)
        {
            var record = new Gauge456MK3PacketResponse { Type = Gauge456MK3PacketType.Complete };

            for (var i = 0; i < fields.Count; i++)
            {
                if (i > 0)
                {
                    record.Data.Add(Gauge456MK3PacketResponse.MDLM);
                }

                record.Data.AddRange(Encoding.ASCII.GetBytes(fields[i]));
            }

            return record;
        }

        private static int HexValue(byte value)
        {
            if (value >= '0' && value <= '9')
            {
                return value - '0';
            }

            if (value >= 'A' && value <= 'F')
            {
                return value - 'A' + 10;
            }

            if (value >= 'a' && value <= 'f')
            {
                return value - 'a' + 10;
            }

            // Not a hex digit: the checksum cannot match.
            return 0x100;
        }

        private void AddPayload(byte value)
        {
            Response.Data.Add(value);
            _checksum ^= value;
        }

        private bool Single(Gauge456MK3PacketType type)
        {
            Response = new Gauge456MK3PacketResponse { Type = type };
            ChecksumValid = true;
            return true;
        }

        private void StartPacket()
        {
            Response = new Gauge456MK3PacketResponse();
            _checksum = 0;
            ChecksumValid = false;
            _state = State.Payload;
        }
    }

    /// <summary>
    /// Commands and replies of the packet gauges on a byte-stream session.
    ///
    /// Command: ASCII mnemonic, then for each parameter MDLM 0x1C and the ASCII parameter, then
    /// EOC 0x1B. Every Data or Complete packet of a reply is answered by the app with ACK 0x06
    /// (accepted; the gauge then sends the next packet) or NAK 0x15 (bad checksum; the gauge sends
    /// the same packet again). A packet still bad after three tries, or a reply that does not start
    /// within the timeout, fails the exchange.
    /// </summary>
    internal class GaugeAsciiPacketLink
    {
        public const int Tries = 3;

        private readonly IBluetoothSession _session;
        private readonly int _timeout;

        public GaugeAsciiPacketLink(IBluetoothSession session, int timeout)
        {
            _session = session;
            _timeout = timeout;
        }

        /// <summary>
        /// A float item: 8 hex digits, the IEEE single's 4 bytes least significant first, as
        /// Gauge456MK3PacketResponse.GetFloat reads them.
        /// </summary>
        public static double ParseFloat(Gauge456MK3PacketResponse response, int index)
        {
            var text = response.GetItemString(index);

            if (text.Length < 8 || !uint.TryParse(text.Substring(0, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
            {
                return double.NaN;
            }

            var value = response.GetFloat(index);

            return double.IsInfinity(value) ? double.NaN : value;
        }

        public static int ParseInt(Gauge456MK3PacketResponse response, int index, int defaultValue = 0)
        {
            return int.TryParse(response.GetItemString(index), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// A time item: seconds since 1970-01-01 00:00 local time as a uint32 in 8 hex digits,
        /// least significant byte first; 0 or a missing item means no time.
        /// </summary>
        public static DateTime? ParseTime(Gauge456MK3PacketResponse response, int index)
        {
            if (response.GetItemString(index).Length < 8)
            {
                return null;
            }

            var seconds = response.GetItemUInt32FromHex(index);

            if (seconds == 0 || seconds == 0xFFFFFFFF)
            {
                return null;
            }

            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local).AddSeconds(seconds);
        }

        /// <summary>
        /// A text item: the UTF-16 code units, high byte first, as 4 hex digits each.
        /// </summary>
        public static string ParseUnicode(Gauge456MK3PacketResponse response, int index)
        {
            var text = response.GetItemString(index);

            if (text.Length < 4 || text.Length % 4 != 0)
            {
                return "";
            }

            return response.GetUnicodeString(index).TrimEnd('\0');
        }

        /// <summary>
        /// The items a batch header (BH) of both packet protocols begins with: name, created time,
        /// unit code, then the low limit, high limit and nominal (each enabled 0/1 and a float in
        /// the batch's unit) and the calibration method. Sets them on the batch and returns the
        /// batch's unit, in which its readings come.
        /// </summary>
        public static BaseUnit ReadHeader(Gauge456MK3PacketResponse reply, ThicknessBatch batch)
        {
            var created = ParseTime(reply, 1);

            if (created.HasValue)
            {
                batch.CreatedDate = created.Value;
            }

            var batchUnit = GaugeUnitHelper.ThicknessUnitFromCode(ParseInt(reply, 2, -1)) ?? new MicronUnit();

            var units = batch.GetColumn(0).GetUnits();
            SetLimit(batch, "LowLimit", reply, 3, units, batchUnit);
            SetLimit(batch, "HighLimit", reply, 5, units, batchUnit);
            SetLimit(batch, "Nominal", reply, 7, units, batchUnit);

            var method = ParseInt(reply, 9, -1);

            if (Enum.IsDefined(typeof(ThicknessBatchCalibrationMethods), method))
            {
                batch.CalibrationMethod = (ThicknessBatchCalibrationMethods)method;
            }

            return batchUnit;
        }

        /// <summary>
        /// Sends a command and waits for a single-byte ACK, sending it again after a timeout.
        /// </summary>
        public void Command(string command, params string[] parameters)
        {
            Exception failure = null;

            for (var attempt = 0; attempt < Tries; attempt++)
            {
                Send(command, parameters);

                try
                {
                    var reply = ReadReply(new ReplyBuilder());

                    switch (reply.Type)
                    {
                        case Gauge456MK3PacketType.Ack:
                            return;
                        case Gauge456MK3PacketType.Nak:
                        case Gauge456MK3PacketType.Na:
                            throw new InvalidOperationException($"Gauge refused {command}");
                        default:
                            throw new InvalidDataException($"Unexpected reply to {command}");
                    }
                }
                catch (TimeoutException e)
                {
                    failure = e;
                }
            }

            throw failure;
        }

        /// <summary>
        /// Sends a command and returns its first reply.
        /// </summary>
        public Gauge456MK3PacketResponse Request(GaugeAsciiPacketBuilder builder, string command, params string[] parameters)
        {
            Send(command, parameters);

            return ReadReply(builder);
        }

        /// <summary>
        /// Reads the next reply: a single byte, or a packet that is acknowledged once its checksum
        /// matches.
        /// </summary>
        public Gauge456MK3PacketResponse ReadReply(GaugeAsciiPacketBuilder builder)
        {
            for (var attempt = 0; attempt < Tries; attempt++)
            {
                builder.Reset();

                while (!builder.Add(BluetoothSessionReader.ReadByte(_session, _timeout)))
                {
                }

                var reply = builder.Response;

                if (reply.Type != Gauge456MK3PacketType.Data && reply.Type != Gauge456MK3PacketType.Complete)
                {
                    return reply;
                }

                if (builder.ChecksumValid)
                {
                    _session.WriteByte(Gauge456MK3PacketResponse.ACK);
                    return reply;
                }

                _session.WriteByte(Gauge456MK3PacketResponse.NAK);
            }

            throw new InvalidDataException("Packet checksum does not match");
        }

        /// <summary>
        /// Sends a command; bytes still waiting from an earlier exchange are dropped first.
        /// </summary>
        public void Send(string command, params string[] parameters)
        {
            var bytes = new List<byte>(Encoding.ASCII.GetBytes(command));

            foreach (var parameter in parameters)
            {
                bytes.Add(Gauge456MK3PacketResponse.MDLM);
                bytes.AddRange(Encoding.ASCII.GetBytes(parameter ?? ""));
            }

            bytes.Add(Gauge456MK3PacketResponse.EOC);

            _session.FlushReadBuffer();
            _session.WriteData(bytes.ToArray());
        }

        private static void SetLimit(ThicknessBatch batch, string limit, Gauge456MK3PacketResponse reply, int index, BaseUnits units, BaseUnit batchUnit)
        {
            var value = GaugeUnitHelper.ToStoreValue(units, batchUnit, ParseFloat(reply, index + 1));

            batch.SetLimitEnabled(0, limit, ParseInt(reply, index) != 0 && !double.IsNaN(value));

            if (!double.IsNaN(value))
            {
                batch.SetLimitValue(0, limit, value);
            }
        }

        private class ReplyBuilder : GaugeAsciiPacketBuilder
        {
        }
    }
}
