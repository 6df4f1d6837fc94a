// Stands in for the link layer of a Mablethorpe-family gauge, the far end of the app's MablethorpeRawComms, written
// from that class and the wire description in MablethorpeGaugeInterface: four slots chosen by the bytes 0x1C-0x1F;
// a slot is linked by SYN override 0x1A, protocol byte, ETB 0x17 and answered with ACK 0x06, ETB; DLE 0x10 closes
// it; an app message (SOH 0x01, sequence, STX 0x02, payload, ETB) is acknowledged with ACK, its sequence, ETB and
// then answered; the gauge's own messages go as SOH, sequence, STX, payload, ETB. Bytes below 0x20 and from 0x80 up
// are carried with SI 0x0F / SO 0x0E as MablethorpeRawComms.WriteSIByte does, the shift state being kept per slot
// and per direction.
using System;
using System.Collections.Generic;

namespace GaugeSimulation
{
    internal sealed class MablethorpeLink
    {
        public const byte StartOfMessage = 0x01;
        public const byte StartOfBody = 0x02;
        public const byte EndOfBody = 0x03;
        public const byte EndOfTransmission = 0x04;
        public const byte Ack = 0x06;
        public const byte ShiftOut = 0x0E;
        public const byte ShiftIn = 0x0F;
        public const byte CloseLink = 0x10;
        public const byte Nak = 0x15;
        public const byte Sync = 0x16;
        public const byte EndOfMessage = 0x17;
        public const byte Cancel = 0x18;
        public const byte SyncOverride = 0x1A;
        public const byte Slot0 = 0x1C;
        public const byte NakNoLink = 0x26;

        /// <summary>
        /// The most payload bytes one message may carry: the app keeps 1280 bytes of a message, SOH, sequence and
        /// STX included.
        /// </summary>
        public const int MaximumPayload = 1280 - 3;

        private readonly RadioLink.End _stream;
        private readonly Slot[] _slots = { new Slot(), new Slot(), new Slot(), new Slot() };
        private readonly List<byte> _frame = new List<byte>();
        private int _currentSlot;
        private int _frameSlot;
        private byte _frameType;

        public MablethorpeLink(RadioLink.End stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// An app message on a linked slot: the slot, its protocol and the payload; gives the answers to send.
        /// </summary>
        public Func<int, byte, byte[], IEnumerable<byte[]>> Request { get; set; }

        /// <summary>
        /// A slot was linked (slot, protocol) or closed (slot, 0).
        /// </summary>
        public Action<int, byte> LinkChanged { get; set; }

        public bool IsLinked(int slot) => _slots[slot].Linked;

        public void Receive(byte[] buffer, int count)
        {
            for (var i = 0; i < count; i++)
            {
                Parse(buffer[i]);
            }
        }

        /// <summary>
        /// Sends a message of the gauge on a slot.
        /// </summary>
        public void Send(int slot, byte[] payload)
        {
            if (payload.Length > MaximumPayload)
            {
                throw new ArgumentException($"A message of {payload.Length} bytes is longer than the app takes");
            }
            var state = _slots[slot];
            var bytes = new List<byte>(payload.Length + 16) { (byte)(Slot0 + slot), StartOfMessage };
            Shifted(bytes, state, state.TxSequence++);
            bytes.Add(StartOfBody);
            foreach (var value in payload)
            {
                Shifted(bytes, state, value);
            }
            bytes.Add(EndOfMessage);
            Write(bytes);
        }

        private void Parse(byte value)
        {
            if (value >= Slot0 && value <= Slot0 + 3)
            {
                _currentSlot = value - Slot0;
                return;
            }
            var slot = _slots[_currentSlot];
            switch (value)
            {
                case ShiftIn:
                    slot.RxShifted = true;
                    return;
                case ShiftOut:
                    slot.RxShifted = false;
                    return;
                case StartOfMessage:
                case Sync:
                case SyncOverride:
                case Ack:
                case Nak:
                    _frameType = value;
                    _frameSlot = _currentSlot;
                    _frame.Clear();
                    return;
                case CloseLink:
                    // Immediate: no sequence, no end marker.
                    if (slot.Linked)
                    {
                        slot.Linked = false;
                        LinkChanged?.Invoke(_currentSlot, 0);
                    }
                    return;
                case Cancel:
                    _frameType = 0;
                    return;
                case EndOfMessage:
                case EndOfTransmission:
                    Complete();
                    return;
            }
            if (value < 0x20)
            {
                // STX, ETX and other control bytes mark places in a frame and carry no data.
                return;
            }
            if (_frameType != 0)
            {
                _frame.Add(slot.RxShifted ? (byte)(value & 0x7F) : value);
            }
        }

        private void Complete()
        {
            var type = _frameType;
            _frameType = 0;
            var slotNumber = _frameSlot;
            var slot = _slots[slotNumber];
            switch (type)
            {
                case Sync:
                case SyncOverride:
                    slot.Linked = true;
                    slot.Protocol = _frame.Count > 0 ? _frame[0] : (byte)0;
                    slot.LastSequence = -1;
                    WriteControl(slotNumber, Ack, null);
                    LinkChanged?.Invoke(slotNumber, slot.Protocol);
                    return;
                case StartOfMessage:
                    if (_frame.Count < 1)
                    {
                        return;
                    }
                    var sequence = _frame[0];
                    if (!slot.Linked)
                    {
                        WriteControl(slotNumber, Nak, new[] { sequence, NakNoLink });
                        return;
                    }
                    WriteControl(slotNumber, Ack, new[] { sequence });
                    if (sequence == slot.LastSequence)
                    {
                        // The app sent it again before our acknowledgement arrived; it has been answered.
                        return;
                    }
                    slot.LastSequence = sequence;
                    var payload = _frame.GetRange(1, _frame.Count - 1).ToArray();
                    var answers = Request?.Invoke(slotNumber, slot.Protocol, payload);
                    if (answers != null)
                    {
                        foreach (var answer in answers)
                        {
                            Send(slotNumber, answer);
                        }
                    }
                    return;
                default:
                    // The app's ACK and NAK (it refuses what comes on a slot it has not linked) need no answer.
                    return;
            }
        }

        private void WriteControl(int slot, byte code, byte[] data)
        {
            var state = _slots[slot];
            var bytes = new List<byte> { (byte)(Slot0 + slot), code };
            if (data != null)
            {
                foreach (var value in data)
                {
                    Shifted(bytes, state, value);
                }
            }
            bytes.Add(EndOfMessage);
            Write(bytes);
        }

        private void Write(List<byte> bytes)
        {
            var array = bytes.ToArray();
            lock (_stream)
            {
                _stream.Write(array, 0, array.Length);
            }
        }

        /// <summary>
        /// Adds a byte as MablethorpeRawComms.WriteSIByte sends it: SO before a byte from 0x80 up while shifted, SI
        /// before a byte below 0x20 while not, and bit 7 set on every byte below 0x80 while shifted.
        /// </summary>
        private static void Shifted(List<byte> bytes, Slot slot, byte value)
        {
            if ((value & 0x80) != 0 && slot.TxShifted)
            {
                bytes.Add(ShiftOut);
                slot.TxShifted = false;
            }
            if (value < 0x20 && !slot.TxShifted)
            {
                slot.TxShifted = true;
                bytes.Add(ShiftIn);
            }
            if ((value & 0x80) == 0 && slot.TxShifted)
            {
                value |= 0x80;
            }
            bytes.Add(value);
        }

        private sealed class Slot
        {
            public bool Linked;
            public byte Protocol;
            public bool RxShifted;
            public bool TxShifted;
            public byte TxSequence;
            public int LastSequence = -1;
        }
    }
}
