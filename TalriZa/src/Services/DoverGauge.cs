using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace TalriZa.Services
{
    /// <summary>
    /// The framed request/response link of the gauges that talk JSON (the Bristol 456 and the 460).
    ///
    /// Request:  0xAA 0x55, command byte, sequence byte, payload length uint32, payload,
    ///           CRC uint16.
    /// Response: 0xAA 0x55, command byte (echoed), sequence byte (echoed), status byte, payload
    ///           length uint32, payload, CRC uint16.
    /// Multi-byte values are little-endian. The CRC is CRC-16/CCITT-FALSE (polynomial 0x1021,
    /// initial value 0xFFFF, no reflection, no final XOR) over every byte from the command byte to
    /// the end of the payload. The sequence number goes up by one with every request.
    ///
    /// Status: 0x00 done, 0x01 unknown command, 0x02 bad parameter, 0x03 no such batch or collect,
    /// 0x04 not allowed in the gauge's current mode, 0x05 request arrived with a bad CRC (the app
    /// sends it again).
    ///
    /// Commands (payload of the request -> payload of the response):
    ///   0x01 identify              none -> JSON gauge identity
    ///   0x02 enter batching        none -> none
    ///   0x03 leave batching        none -> none
    ///   0x10 batch list            none -> JSON {"Batches":[...]}
    ///   0x11 batch                 batch id uint32 -> JSON batch
    ///   0x12 delete batch          batch id uint32 -> none
    ///   0x20 collect list          none -> JSON {"Collects":[{"Id":n,"Name":"..."}]}
    ///   0x21 collect               collect id uint32 -> binary collect
    ///   0x22 add collect           binary collect -> none
    ///   0x23 delete collect        collect id uint32 -> none
    ///   0x30 live readings         none -> JSON {"Readings":[...]}, the readings taken since the
    ///                              last request
    /// JSON is UTF-8. A response with a bad CRC is asked for again by resending the request (3
    /// tries); a response to an older request (other sequence) is skipped.
    /// </summary>
    public class DoverGauge
    {
        public const byte CommandIdentify = 0x01;
        public const byte CommandEnterBatching = 0x02;
        public const byte CommandLeaveBatching = 0x03;
        public const byte CommandBatchList = 0x10;
        public const byte CommandBatch = 0x11;
        public const byte CommandDeleteBatch = 0x12;
        public const byte CommandCollectList = 0x20;
        public const byte CommandCollect = 0x21;
        public const byte CommandAddCollect = 0x22;
        public const byte CommandDeleteCollect = 0x23;
        public const byte CommandLiveReadings = 0x30;

        public const byte StatusOk = 0x00;
        public const byte StatusUnknownCommand = 0x01;
        public const byte StatusBadParameter = 0x02;
        public const byte StatusNotFound = 0x03;
        public const byte StatusWrongMode = 0x04;
        public const byte StatusBadChecksum = 0x05;

        private const byte Sync0 = 0xAA;
        private const byte Sync1 = 0x55;
        private const int MaximumPayload = 16 * 1024 * 1024;
        private const int ReplyTimeout = 5000;
        private const int Tries = 3;

        private readonly object _lock = new object();
        private readonly IBluetoothSession _session;
        private byte _sequence;

        public DoverGauge(IBluetoothSession session)
        {
            _session = session;
        }

        public void AddCollect(byte[] data)
        {
            Request(CommandAddCollect, data ?? new byte[0]);
        }

        public void DeleteBatch(uint id)
        {
            Request(CommandDeleteBatch, BitConverter.GetBytes(id));
        }

        public void DeleteCollect(uint id)
        {
            Request(CommandDeleteCollect, BitConverter.GetBytes(id));
        }

        public void EnterBatching()
        {
            Request(CommandEnterBatching, null);
        }

        public string GetBatch(uint id)
        {
            return RequestText(CommandBatch, BitConverter.GetBytes(id));
        }

        public T GetBatchList<T>()
        {
            return Deserialise<T>(RequestText(CommandBatchList, null));
        }

        public byte[] GetCollect(uint id)
        {
            return Request(CommandCollect, BitConverter.GetBytes(id));
        }

        public List<DoverCollectItem> GetCollectList()
        {
            return Deserialise<DoverTransfer>(RequestText(CommandCollectList, null))?.Collects ?? new List<DoverCollectItem>();
        }

        public string GetGaugeInfo()
        {
            return RequestText(CommandIdentify, null);
        }

        public string GetLiveReadings()
        {
            return RequestText(CommandLiveReadings, null);
        }

        public void LeaveBatching()
        {
            Request(CommandLeaveBatching, null);
        }

        /// <summary>
        /// Sends one request and returns the payload of its response.
        /// </summary>
        public byte[] Request(byte command, byte[] payload)
        {
            payload = payload ?? new byte[0];

            lock (_lock)
            {
                Exception lastFailure = null;

                for (var attempt = 0; attempt < Tries; attempt++)
                {
                    var sequence = ++_sequence;

                    // Bytes left from an abandoned exchange would be taken for this reply.
                    _session.FlushReadBuffer();
                    _session.WriteData(BuildFrame(command, sequence, payload));

                    try
                    {
                        var response = ReadResponse(command, sequence);

                        if (response.Status == StatusBadChecksum)
                        {
                            lastFailure = new InvalidDataException("Gauge received a corrupted request");
                            continue;
                        }

                        if (response.Status != StatusOk)
                        {
                            throw new DoverGaugeException(command, response.Status);
                        }

                        return response.Payload;
                    }
                    catch (InvalidDataException e)
                    {
                        // A corrupted reply is asked for again.
                        lastFailure = e;
                    }
                }

                throw lastFailure ?? new IOException("No valid reply from gauge");
            }
        }

        public static ushort Crc16(byte[] data, int offset, int count)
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

        private static byte[] BuildFrame(byte command, byte sequence, byte[] payload)
        {
            var frame = new byte[2 + 1 + 1 + 4 + payload.Length + 2];
            frame[0] = Sync0;
            frame[1] = Sync1;
            frame[2] = command;
            frame[3] = sequence;
            Array.Copy(BitConverter.GetBytes((uint)payload.Length), 0, frame, 4, 4);
            Array.Copy(payload, 0, frame, 8, payload.Length);

            var crc = Crc16(frame, 2, 6 + payload.Length);
            frame[frame.Length - 2] = (byte)(crc & 0xFF);
            frame[frame.Length - 1] = (byte)(crc >> 8);

            return frame;
        }

        private static T Deserialise<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });
        }

        private Response ReadResponse(byte command, byte sequence)
        {
            while (true)
            {
                // Anything before the sync bytes is noise.
                var previous = (byte)0;

                while (true)
                {
                    var b = BluetoothSessionReader.ReadByte(_session, ReplyTimeout);

                    if (previous == Sync0 && b == Sync1)
                    {
                        break;
                    }

                    previous = b;
                }

                var head = BluetoothSessionReader.ReadBytes(_session, 7, ReplyTimeout);
                var length = BitConverter.ToUInt32(head, 3);

                if (length > MaximumPayload)
                {
                    throw new InvalidDataException("Reply length out of range");
                }

                var payload = BluetoothSessionReader.ReadBytes(_session, (int)length, ReplyTimeout);
                var crcBytes = BluetoothSessionReader.ReadBytes(_session, 2, ReplyTimeout);

                var checkedBytes = new byte[7 + payload.Length];
                Array.Copy(head, 0, checkedBytes, 0, 7);
                Array.Copy(payload, 0, checkedBytes, 7, payload.Length);

                if (Crc16(checkedBytes, 0, checkedBytes.Length) != BitConverter.ToUInt16(crcBytes, 0))
                {
                    throw new InvalidDataException("Reply CRC does not match");
                }

                // A late reply to an earlier request is dropped and the wait goes on.
                if (head[0] != command || head[1] != sequence)
                {
                    continue;
                }

                return new Response { Status = head[2], Payload = payload };
            }
        }

        private string RequestText(byte command, byte[] payload)
        {
            var data = Request(command, payload);

            if (data.Length == 0)
            {
                throw new InvalidDataException("Gauge sent an empty reply");
            }

            return Encoding.UTF8.GetString(data);
        }

        private class Response
        {
            public byte[] Payload;
            public byte Status;
        }
    }

    /// <summary>
    /// The gauge refused a request; Status is the status byte of its reply.
    /// </summary>
    public class DoverGaugeException : Exception
    {
        public DoverGaugeException(byte command, byte status)
            : base($"Gauge refused command 0x{command:X2} with status 0x{status:X2}")
        {
            Command = command;
            Status = status;
        }

        public byte Command { get; }

        public byte Status { get; }
    }
}
