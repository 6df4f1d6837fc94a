/*
 * Multiplexes up to four logical slots over one Bluetooth byte stream: outgoing messages are
 * framed with control bytes, and incoming frames are rebuilt into events. The caller polls
 * Process. Each call first drains received bytes through ParseRX, which updates per-slot receive
 * state, raises DataRx or LinkConnected, and releases acknowledged messages. It then moves the
 * transmit side on by one state step. Link, SendMessage and CloseLink only queue messages on a
 * MablethorpeSlot, and FetchMessage hands them out while keeping one non-immediate message per
 * slot awaiting acknowledgement. Data bytes below 0x20 are shift-encoded so they never look like
 * framing.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TalriZa.Services
{
  /// <summary>
  /// Process and the parsing it drives use the fields below without locking; only each slot's queue
  /// access and the raising of events are locked.
  /// </summary>
  public class MablethorpeRawComms
  {
    /// <summary>
    /// Receive buffers per slot that NextSlotBuffer alternates between; it matches the length of
    /// MablethorpeSlot.RXBuffers, and a larger value would index past that array.
    /// </summary>
    private const int MaximumSlotBuffer = 2;
    /// <summary>
    /// Four slots, matching the slot-select codes Slot0 to Slot3; also the modulus for advancing
    /// the round-robin slot.
    /// </summary>
    private const int MaximumSlots = 4;
    /// <summary>
    /// Evaluates to 16384 bytes, the most one Process call reads from the session before parsing.
    /// </summary>
    private const int RXBufferSize = 16 * 1024 * 1024 / 1024;
    /// <summary>
    /// 2049 bytes; WriteByte sends to the session when this fills, or earlier when forced.
    /// </summary>
    private const int TXBufferSize = 2 * 1024 + 1;
    /// <summary>
    /// Message being sent one step per Process call; null while the next one is being chosen.
    /// </summary>
    private MablethorpeSlotMessage _currentMessage;
    /// <summary>
    /// Slot that incoming bytes belong to, set by slot-select bytes and kept across ParseRX calls,
    /// so a frame split between reads stays on its slot.
    /// </summary>
    private byte _currentSlot;
    /// <summary>
    /// Per-slot message already fetched and waiting its turn; cleared when that message finishes or
    /// after an immediate message is written.
    /// </summary>
    private readonly MablethorpeSlotMessage[] _messageList = new MablethorpeSlotMessage[MaximumSlots];
    /// <summary>
    /// Slot that wins equal-priority ties; NullSlot means no preference, and it is reset whenever
    /// nothing is being sent.
    /// </summary>
    private int _rrSlot = MablethorpeCodes.NullSlot;
    private readonly byte[] _rxBuffer = new byte[RXBufferSize];
    private readonly MablethorpeSlot[] _slots = new MablethorpeSlot[MaximumSlots];
    /// <summary>
    /// Transmit state per slot; every slot starts at Initiator and returns there after each frame.
    /// </summary>
    private readonly MablethorpeSlotSendStates[] _slotSendState = new MablethorpeSlotSendStates[MaximumSlots];

    private readonly IBluetoothSession _session;

    private readonly byte[] _txBuffer = new byte[TXBufferSize];
    /// <summary>
    /// Number of bytes held in _txBuffer and not yet written to the session.
    /// </summary>
    private int _txBufferOffset;

    public MablethorpeRawComms(IBluetoothSession session)
    {
      _session = session;

      for(var i=0; i<_slotSendState.Length; i++)
      {
        _slotSendState[i] = MablethorpeSlotSendStates.Initiator;
      }
    }

    public event EventHandler<MablethorpeDataEventArgs> DataRx;
    public event EventHandler<MablethorpeLinkEventArgs> LinkConnected;
    public event EventHandler<MablethorpeLinkEventArgs> LinkDisconnected;

    /// <summary>
    /// Returns false only for an out-of-range index; for a slot never linked it returns true but
    /// queues nothing. The close-link message is immediate, so Process sends it as a single byte,
    /// then resets the slot and raises LinkDisconnected.
    /// </summary>
    public bool CloseLink(byte slot)
    {
      var result = false;

      if(slot < _slots.Length)
      {
        result = true;

        if(_slots[slot] != null)
        {
          SendDLE(slot);
        }
      }

      return result;
    }

    /// <summary>
    /// Creates the slot on first use; for an existing slot, assigning Protocol resets its sequences
    /// and unsent queue and drops it to NoLink before SendSYN moves it to WaitingOnLink. The link
    /// only becomes Linked when ParseRX sees an ACK.
    /// </summary>
    public bool Link(byte slot, MablethorpeProtocols protocol)
    {
      var result = false;

      if(slot < _slots.Length)
      {
        result = true;

        if(_slots[slot] == null)
        {
          _slots[slot] = new MablethorpeSlot(slot, protocol);
        }
        else
        {
          _slots[slot].Protocol = protocol;
        }
        SendSYN(slot, protocol);
      }

      return result;
    }

    /// <summary>
    /// Each call does one receive pass and one transmit step. A SOH message with n payload bytes
    /// takes n + 5 calls: slot byte and SOH, then sequence, then STX, one call per payload byte, a
    /// call that only moves EndMessageBody to EndMessage, and the ETB that flushes. Returns the
    /// session's connection state.
    /// </summary>
    public bool Process()
    {
      if(_session.BytesAvailable > 0)
      {
        var count = 0;

        // Bytes beyond 16384 stay in the session for the next call.
        while(_session.BytesAvailable > 0 && count < _rxBuffer.Length)
        {
          _rxBuffer[count++] = _session.ReadByte();
        }

        if(count > 0 && _slots != null)
        {
          ParseRX(_rxBuffer, count);
        }
      }

      // A new message is chosen only when none is in flight, so one frame's bytes are never mixed
      // with another slot's.
      if(_currentMessage == null)
      {
        MablethorpeSlotMessage message = _currentMessage;

        for(var i=0; i<_slots.Length; i++)
        {
          // A slot is asked only when its cached entry is empty and it is Linked or WaitingOnLink;
          // the latter lets the SYN that opens the link go out.
          if(_messageList[i] == null)
          {
            if(_slots[i] != null)
            {
              if((_slots[i].SlotState == MablethorpeSlotStates.Linked) ||
                (_slots[i].SlotState == MablethorpeSlotStates.WaitingOnLink))
              {
                _messageList[i] = _slots[i].FetchMessage();
              }
            }
          }

          if(_messageList[i] != null)
          {
            // The first slot with a pending message becomes the round-robin slot when none is set.
            if(MablethorpeCodes.NullSlot == _rrSlot)
            {
              _rrSlot = i;
            }

            // Lower Priority wins. On a tie, a later slot replaces the pick only if it is the
            // round-robin slot, and every message queued in this file has priority 0xFF. Example:
            // slots 1 and 3 pending, _rrSlot unset: _rrSlot becomes 1, slot 1 is picked, and slot
            // 3 does not replace it.
            if(message == null)
            {
              message = _messageList[i];
            }
            else if((_messageList[i].Priority < message.Priority) || 
              ((_messageList[i].Priority == message.Priority) && (_rrSlot == _messageList[i].Slot)))
            {
              message = _messageList[i];
            }
          }
        }

        if(message != null)
        {
          if((message != _currentMessage) &&
            (_slots[message.Slot] != null))
          {
            // The slot-select byte goes before the initiator so the peer routes the frame; it is
            // buffered, not flushed.
            WriteSlotID(message.Slot, false);
            _currentMessage = message;
          }
        }
      }

      if(_currentMessage != null)
      {
        var slotID = _currentMessage.Slot;
        var slot = _slots[slotID];
        var messageID = _currentMessage.Message;
        var sendState = _slotSendState[slotID];

        switch(sendState)
        {
          // Immediate messages flush at once and finish in this single step; others continue to
          // the sequence byte.
          case MablethorpeSlotSendStates.Initiator:
            var isImmediate = MablethorpeSlot.IsImmediate(messageID);

            WriteByte(messageID, isImmediate);

            if(!isImmediate)
            {
              _slotSendState[slotID] = MablethorpeSlotSendStates.Sequence;
            }
            else
            {
              // Reassigning Protocol to itself runs its setter, which clears the slot's sequences,
              // buffer index, LastControl and unsent queue; NoLink then stops Process fetching
              // from this slot.
              if(MablethorpeCodes.MessageCloseLink == messageID)
              {
                _slots[slotID].Protocol = _slots[slotID].Protocol;
                _slots[slotID].SlotState = MablethorpeSlotStates.NoLink;

                // Events are raised under a lock on this object, the same lock used for DataRx and
                // LinkConnected.
                lock(this)
                {
                  if(this.LinkDisconnected != null)
                  {
                    this.LinkDisconnected(this, new MablethorpeLinkEventArgs(slot.Slot, slot.Protocol));
                  }
                }
              }

              // Unlike the EndMessage path, an immediate message leaves _rrSlot unchanged.
              _currentMessage = null;
              _messageList[slotID] = null;
            }
            break;

          case MablethorpeSlotSendStates.Sequence:
            // SYN and SYN-override frames carry no sequence byte, so this call writes nothing and
            // only moves the state on.
            if(MablethorpeCodes.MessageSync == messageID ||
              MablethorpeCodes.MessageSyncOverride == messageID)
            {
              if(_currentMessage.Payload != null)
              {
                _slotSendState[slotID] = MablethorpeSlotSendStates.Message;
              }
              else
              {
                _slotSendState[slotID] = MablethorpeSlotSendStates.EndMessage;
              }
            }
            else
            {
              // The sequence goes through shift encoding, so a value below 0x20 may be preceded by
              // a shift-in byte.
              WriteSIByte(slot, _currentMessage.Sequence, false);

              // A NAK from SendNAK has a one-byte payload, its reason code, which is sent straight
              // after the sequence with no STX.
              if(MablethorpeCodes.MessageNak == messageID)
              {
                if(_currentMessage.Payload != null)
                {
                  _slotSendState[slotID] = MablethorpeSlotSendStates.Message;
                }
                else
                {
                  _slotSendState[slotID] = MablethorpeSlotSendStates.EndMessage;
                }
              }
              else if(MablethorpeCodes.MessageAck == messageID)
              {
                _slotSendState[slotID] = MablethorpeSlotSendStates.Message;
              }
              else if(MablethorpeCodes.MessageStartOfMessage == messageID)
              {
                // SOH frames put STX between the sequence and the body.
                _slotSendState[slotID] = MablethorpeSlotSendStates.StartMessageBody;
              }
            }
            break;

          case MablethorpeSlotSendStates.StartMessageBody:
            WriteByte(MablethorpeCodes.MessageStartOfMessageBody, false);

            if(_currentMessage.Payload != null)
            {
              _slotSendState[slotID] = MablethorpeSlotSendStates.Message;
            }
            else
            {
              _slotSendState[slotID] = MablethorpeSlotSendStates.EndMessageBody;
            }
            break;

          // Sends one payload byte per call, and OutPtr keeps the position between calls.
          // FetchMessage resets OutPtr to 0 for a retransmit, and a null payload counts as already
          // done.
          case MablethorpeSlotSendStates.Message:
            var done = (_currentMessage.Payload == null) || (_currentMessage.OutPtr >= _currentMessage.Payload.Length);

            if(!done)
            {
              WriteSIByte(slot, _currentMessage.Payload[_currentMessage.OutPtr], false);
              _currentMessage.OutPtr++;

              done = (_currentMessage.OutPtr >= _currentMessage.Payload.Length);
            }

            if(done)
            {
              _slotSendState[slotID] = MablethorpeSlotSendStates.EndMessageBody;
            }
            break;

          // Neither state writes a byte; each only advances to EndMessage for the next call.
          case MablethorpeSlotSendStates.EndMessageBody:
          case MablethorpeSlotSendStates.CRC:
            _slotSendState[slotID] = MablethorpeSlotSendStates.EndMessage;
            break;

          // ETB ends every non-immediate frame and is forced, so the whole buffered frame reaches
          // the session now.
          case MablethorpeSlotSendStates.EndMessage:
          default:
            WriteByte(MablethorpeCodes.MessageEndOfMessage, true);
            _slotSendState[slotID] = MablethorpeSlotSendStates.Initiator;

            // The round-robin slot advances only when it was the one just served; for example, 3
            // becomes (3 + 1) % 4 = 0.
            if(_rrSlot == slotID)
            {
              _rrSlot = ((_rrSlot + 1) % MaximumSlots);
            }

            _currentMessage = null;
            _messageList[slotID] = null;
            break;
        }
      }
      else
      {
        // With nothing in flight the preference is cleared, so the next choice restarts from the
        // first pending slot.
        _rrSlot = MablethorpeCodes.NullSlot;
      }

      return _session.IsConnected;
    }

    /// <summary>
    /// The slot must already exist through Link, because _slots[slot] is used without a check. An
    /// empty msg queues nothing and returns false. The bytes are copied into the message, and
    /// TXSequence then increments, wrapping from 255 to 0.
    /// </summary>
    public bool SendMessage(byte slot, byte[] msg)
    {
      var result = false;

      if(msg.Length > 0)
      {
        var message = new MablethorpeSlotMessage(slot, MablethorpeCodes.MessageStartOfMessage, _slots[slot].TXSequence, MablethorpeCodes.NullSlot, msg.Length);
        _slots[slot].TXSequence++;
        Array.Copy(msg, 0, message.Payload, 0, msg.Length);
        _slots[slot].AddTXMessage(message);
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Stores at InPtr while the 1280-byte buffer has room, otherwise drops the byte; returns true
    /// once the buffer is full.
    /// </summary>
    private bool LoadSlotByte(MablethorpeSlotBuffer buffer, byte value)
    {
      if(buffer.InPtr < buffer.Buffer.Length)
      {
        buffer.Buffer[buffer.InPtr] = value;
        buffer.InPtr++;
      }

      return (buffer.InPtr >= buffer.Buffer.Length);
    }

    /// <summary>
    /// Alternates between the slot's two receive buffers (0, 1, 0, ...) and empties the one it
    /// switches to; the other keeps its bytes.
    /// </summary>
    private void NextSlotBuffer(MablethorpeSlot slot)
    {
      slot.Buffer = ((slot.Buffer + 1) % MaximumSlotBuffer);
      slot.RXBuffers[slot.Buffer].InPtr = 0;
      slot.RXBuffers[slot.Buffer].EndOfMessage = 0;
    }

    /// <summary>
    /// Bytes below 32 are control codes handled by the switch; all others are data for the selected
    /// slot. Receive progress lives on each slot and on _currentSlot, so a frame may span several
    /// calls.
    /// </summary>
    private void ParseRX(byte[] data, int len)
    {
      int lastControl = 0;
      var msgInAt = DateTime.Now;

      for(var i=0; i<len; i++)
      {
        var rxb = data[i] & 0xFF;

        if(MablethorpeCodes.MessageEndOfTransmission != lastControl &&
          MablethorpeCodes.MessageEndOfMessage != lastControl)
        {
          lastControl = rxb;
        }

        // Looked up before the byte is examined, so a slot-select byte takes effect from the next
        // byte; null for a slot never linked locally.
        var slot = _slots[_currentSlot];

        if(rxb < 32)
        {
          switch(rxb)
          {
            case MablethorpeCodes.MessageStartOfMessage:
              ParseSOH(slot, (byte)rxb);
              break;

            case MablethorpeCodes.MessageCloseLink:
              // A close-link byte from the peer queues a close-link back; the reset and
              // LinkDisconnected happen when Process sends it.
              CloseLink(_currentSlot);
              break;

            case MablethorpeCodes.Slot0:
              _currentSlot = 0;
              break;

            case MablethorpeCodes.Slot1:
              _currentSlot = 1;
              break;

            case MablethorpeCodes.Slot2:
              _currentSlot = 2;
              break;

            case MablethorpeCodes.Slot3:
              _currentSlot = 3;
              break;

            // ACK and NAK open a fresh buffer with the control byte at index 0, so the next data
            // byte lands at index 1 and is taken as the sequence.
            case MablethorpeCodes.MessageAck:
            case MablethorpeCodes.MessageNak:
              if(slot != null)
              {
                NextSlotBuffer(slot);

                LoadSlotByte(slot.RXBuffers[slot.Buffer], (byte)rxb);
                slot.RXState = (byte)rxb;
                slot.LastControl = rxb;
              }
              break;

            // After shift-in, later data bytes on this slot lose their high bit; shift-out returns
            // to raw bytes.
            case MablethorpeCodes.MessageShiftOut:
            case MablethorpeCodes.MessageShiftIn:
              if(slot != null)
              {
                slot.RXSI = (MablethorpeCodes.MessageShiftIn == rxb);
              }
              break;

            case MablethorpeCodes.MessageCancel:
              // CAN on a linked slot discards the bytes gathered in the current buffer.
              if(SlotLinked(slot))
              {
                slot.RXState = MablethorpeCodes.MessageCancel;
                slot.RXBuffers[slot.Buffer].InPtr = 0;
                slot.LastControl = MablethorpeCodes.MessageCancel;
              }
              else
              {
                // SendNAK queues only when the slot object exists, so for a slot never created
                // nothing is sent back.
                SendNAK(_currentSlot, 0, MablethorpeCodes.MessageNAKNoLink);
              }
              break;

            case MablethorpeCodes.MessageStartOfMessageBody:
              if(SlotLinked(slot))
              {
                var buffer = slot.RXBuffers[slot.Buffer];

                // STX is stored only straight after SOH; data bytes do not change LastControl, so
                // STX lands at index 2, after SOH and the sequence.
                if(MablethorpeCodes.MessageStartOfMessage == slot.LastControl)
                {
                  LoadSlotByte(buffer, (byte)rxb);
                  slot.LastControl = rxb;
                }
              }
              else
              {
                SendNAK(_currentSlot, 0, MablethorpeCodes.MessageNAKNoLink);
              }
              break;

            case MablethorpeCodes.MessageEndOfMessageBody:
              if(SlotLinked(slot))
              {
                // ETX is accepted only after STX; EndOfMessage then marks the length including
                // ETX, so bytes between ETX and ETB are left out of the payload.
                if(MablethorpeCodes.MessageStartOfMessageBody == slot.LastControl)
                {
                  var buffer = slot.RXBuffers[slot.Buffer];

                  LoadSlotByte(buffer, (byte)rxb);
                  buffer.EndOfMessage = buffer.InPtr;
                  slot.LastControl = rxb;
                }
              }
              else
              {
                SendNAK(_currentSlot, 0, MablethorpeCodes.MessageNAKNoLink);
              }
              break;

            case MablethorpeCodes.MessageEndOfTransmission:
            case MablethorpeCodes.MessageEndOfMessage:
              if(slot != null)
              {
                var buffer = slot.RXBuffers[slot.Buffer];

                // A SOH frame passes only if STX or ETX was the last control, while other frames
                // pass this test directly. The inner test then accepts SOH frames, or frames whose
                // last control was ACK, NAK, SYN or SYN-override; a CAN fails both and just
                // resets.
                if((MablethorpeCodes.MessageStartOfMessage != slot.RXState) ||
                  MablethorpeCodes.MessageStartOfMessageBody == slot.LastControl ||
                  MablethorpeCodes.MessageEndOfMessageBody == slot.LastControl)
                {
                  if((MablethorpeCodes.MessageStartOfMessage == slot.RXState) ||
                    (MablethorpeCodes.MessageAck == slot.LastControl) ||
                    (MablethorpeCodes.MessageNak == slot.LastControl) ||
                    (MablethorpeCodes.MessageSync == slot.LastControl) ||
                    (MablethorpeCodes.MessageSyncOverride == slot.LastControl))
                  {
                    int len2;

                    if(MablethorpeCodes.MessageStartOfMessage == slot.RXState)
                    {
                      // EndOfMessage stays 0 when no ETX arrived, and then every stored byte up to
                      // the ETB counts.
                      if(0 == buffer.EndOfMessage)
                      {
                        len2 = buffer.InPtr;
                      }
                      else
                      {
                        len2 = buffer.EndOfMessage - 1;
                      }

                      // The buffer starts with SOH, sequence and STX, so those 3 bytes
                      // (MessageOffset) are dropped; a body of 5 stored bytes yields a 2-byte
                      // payload. When ETX was seen, EndOfMessage counts the ETX byte, hence the - 1.
                      if(len2 > 3)
                      {
                        len2 -= 3;

                        var msg = new byte[len2];
                        Array.Copy(buffer.Buffer, 3, msg, 0, len2);

                        lock(this)
                        {
                          if(this.DataRx != null)
                          {
                            // The event gets the sequence taken from index 1 and a new array
                            // holding only the payload.
                            this.DataRx(this, new MablethorpeDataEventArgs(slot.Slot, slot.RXSequence, msg));
                          }
                        }
                      }
                    }
                    else if(MablethorpeCodes.MessageAck == slot.RXState)
                    {
                      // An ACK while WaitingOnLink completes the handshake and clears every
                      // message awaiting acknowledgement, the SYN included, without matching a
                      // sequence.
                      if(MablethorpeSlotStates.WaitingOnLink == slot.SlotState)
                      {
                        slot.SlotState = MablethorpeSlotStates.Linked;

                        // Blocks the thread running Process for 100 ms before LinkConnected is
                        // raised.
                        Thread.Sleep(100);

                        lock(this)
                        {
                          if(this.LinkConnected != null)
                          {
                            this.LinkConnected(this, new MablethorpeLinkEventArgs(slot.Slot, slot.Protocol));
                          }
                        }

                        slot.MsgAckAll();
                      }
                      else
                      {
                        // Otherwise the ACK's sequence releases the matching message, so
                        // FetchMessage can hand out the slot's next non-immediate message.
                        slot.MsgAcked(msgInAt, slot.RXSequence);
                      }
                    }
                    else if(MablethorpeCodes.MessageNak == slot.RXState)
                    {
                      // A NAK during the handshake drops the slot to NoLink, after which Process
                      // no longer fetches from it until Link is called again.
                      if(MablethorpeSlotStates.WaitingOnLink == slot.SlotState)
                      {
                        slot.SlotState = MablethorpeSlotStates.NoLink;
                      }
                      else
                      {
                        // Outside the handshake a NAK releases the matching message exactly as an
                        // ACK does, so it is not retransmitted.
                        slot.MsgAcked(msgInAt, slot.RXSequence);
                      }
                    }
                  }
                }
                // The buffer is emptied after EOT or ETB whether or not the frame was accepted.
                buffer.InPtr = 0;
                slot.LastControl = rxb;
              }
              else
              {
                SendNAK(_currentSlot, 0, MablethorpeCodes.MessageNAKNoLink);
              }
              break;
          }
        }
        else
        {
          if(slot != null)
          {
            // Clearing the high bit undoes WriteSIByte, which sends a byte below 0x20 as value |
            // 0x80 after shift-in.
            var slotRXB = rxb;

            if(slot.RXSI)
            {
              slotRXB &= 0x7F;
            }

            var buffer = slot.RXBuffers[slot.Buffer];

            // Index 1 follows the SOH, ACK or NAK at index 0, so this byte is the sequence.
            // Example: shift-in then 0x85 at index 1 gives RXSequence 0x05.
            if(1 == buffer.InPtr)
            {
              slot.RXSequence = (byte)slotRXB;
            }

            LoadSlotByte(buffer, (byte)slotRXB);
          }
          else
          {
            SendNAK(_currentSlot, 0, MablethorpeCodes.MessageNAKNoLink);
          }
        }
      }
    }

    /// <summary>
    /// Starts a SOH frame in a fresh buffer; always returns false.
    /// </summary>
    private bool ParseSOH(MablethorpeSlot slot, byte rxb)
    {
      if(slot != null)
      {
        slot.RXState = MablethorpeCodes.MessageStartOfMessage;

        NextSlotBuffer(slot);

        LoadSlotByte(slot.RXBuffers[slot.Buffer], rxb);
        slot.LastControl = MablethorpeCodes.MessageStartOfMessage;
      }
      return false;
    }

    /// <summary>
    /// Queues an immediate close-link message with no payload; immediate messages are never
    /// recorded for acknowledgement.
    /// </summary>
    private void SendDLE(byte slot)
    {
      if(_slots[slot] != null)
      {
        var message = new MablethorpeSlotMessage(slot, MablethorpeCodes.MessageCloseLink, 0, MablethorpeCodes.NullSlot, 0);
        _slots[slot].AddTXMessage(message);
      }
    }

    /// <summary>
    /// The one payload byte carries the reason code and is shift-encoded like any payload byte.
    /// </summary>
    private void SendNAK(byte slot, byte sequence, byte reason)
    {
      if(_slots[slot] != null)
      {
        var message = new MablethorpeSlotMessage(slot, MablethorpeCodes.MessageNak, sequence, MablethorpeCodes.NullSlot, 1);
        message.Payload[0] = reason;
        _slots[slot].AddTXMessage(message);
      }
    }

    /// <summary>
    /// Sets WaitingOnLink before queueing, which is what lets Process fetch this SYN-override; its
    /// one payload byte is the protocol value.
    /// </summary>
    private void SendSYN(byte slot, MablethorpeProtocols protocol)
    {
      if(_slots[slot] != null)
      {
        var message = new MablethorpeSlotMessage(slot, MablethorpeCodes.MessageSyncOverride, 0, MablethorpeCodes.NullSlot, 1);
        message.Payload[0] = (byte)protocol;

        _slots[slot].SlotState = MablethorpeSlotStates.WaitingOnLink;
        _slots[slot].AddTXMessage(message);
      }
    }

    private bool SlotLinked(MablethorpeSlot slot)
    {
      return (slot != null) && (MablethorpeSlotStates.Linked == slot.SlotState);
    }

    /// <summary>
    /// A full buffer is flushed in the same call that fills it, so the store branch always has
    /// room.
    /// </summary>
    private void WriteByte(byte value, bool force)
    {
      if(_txBufferOffset < _txBuffer.Length)
      {
        _txBuffer[_txBufferOffset++] = value;
      }
      if(force || (_txBufferOffset == _txBuffer.Length))
      {
        _session.WriteData(_txBuffer, 0, _txBufferOffset);
        _txBufferOffset = 0;
      }
    }

    /// <summary>
    /// Shift-encodes one data byte, with the shift state kept per slot across frames. Example from
    /// TXSI false: 0x05 emits SI then 0x85 and sets TXSI; a following 0x41 emits 0xC1; a following
    /// 0x90 emits SO then 0x90 and clears TXSI.
    /// </summary>
    private void WriteSIByte(MablethorpeSlot slot, byte byteValue, bool force)
    {
      var value = byteValue & 0xFF;

      if(((value & 0x80) != 0) && (slot.TXSI))
      {
        WriteByte(MablethorpeCodes.MessageShiftOut, false);
        slot.TXSI = false;
      }

      if((value < 0x20) && (!slot.TXSI))
      {
        slot.TXSI = true;
        WriteByte(MablethorpeCodes.MessageShiftIn, false);
      }

      if(((value & 0x80) == 0) && (slot.TXSI))
      {
        value |= 0x80;
      }

      WriteByte((byte)value, force);
    }

    /// <summary>
    /// Slot0 to Slot3 are consecutive, so slot 2 gives 0x1E.
    /// </summary>
    private void WriteSlotID(byte slot, bool force)
    {
      WriteByte((byte)(MablethorpeCodes.Slot0 + slot), force);
    }
  }

  /// <summary>
  /// One outgoing frame: the initiator code in Message, its sequence, a priority where lower wins
  /// in Process, and an optional payload.
  /// </summary>
  public class MablethorpeSlotMessage
  {
    public MablethorpeSlotMessage(byte slot, byte message, byte sequence, byte priority, int size)
    {
      Slot = slot;
      Message = message;
      Sequence = sequence;
      Priority = priority;

      // A size of 0 leaves Payload null, which the send states treat as having no body.
      if(size != 0)
      {
        Payload = new byte[size];
      }
      else
      {
        Payload = null;
      }

      OutPtr = 0;
    }

    public byte Message { get; private set; }
    /// <summary>
    /// Next payload byte to send; Process advances it and FetchMessage resets it to 0 on
    /// retransmit.
    /// </summary>
    public int OutPtr
    {
      get;
      set;
    }
    public byte[] Payload { get; private set; }
    public byte Priority { get; private set; }
    public byte Sequence { get; private set; }
    public byte Slot { get; private set; }
  }

  /// <summary>
  /// InPtr counts stored bytes; EndOfMessage is InPtr just after an ETX, or 0 if none was seen.
  /// </summary>
  public class MablethorpeSlotBuffer
  {
    public MablethorpeSlotBuffer()
    {
      // Bytes beyond 1280 in one frame are dropped by LoadSlotByte.
      Buffer = new byte[1280];
    }

    public byte[] Buffer { get; set; }

    public int EndOfMessage { get; set; }

    public int InPtr { get; set; }
  }

  /// <summary>
  /// ParseRX treats codes below 0x20 as control; values of 0x20 and above travel as data.
  /// </summary>
  public class MablethorpeCodes
  {
    public const ushort BatchCopy = 0x17;
    public const ushort BatchDelete = 0x18;
    public const ushort BatchFetchDataEnd = 0x1B;
    public const ushort BatchFetchDataFirst = 0x19;
    public const ushort BatchFetchDataNext = 0x1A;
    public const ushort BatchFetchDataStats = 0x1C;
    public const ushort BatchFetchEnd = 0x15;
    public const ushort BatchFetchFirst = 0x13;
    public const ushort BatchFetchNext = 0x14;
    public const ushort BatchListNext = 0x11;
    public const ushort BatchListStart = 0x10;
    public const ushort BatchOpen = 0x12;
    public const ushort BatchRename = 0x16;
    public const byte BatchTypeCountedAverage = 0x02;
    public const byte BatchTypeDataReference = 0x08;
    public const byte BatchTypeFixedSize = 0x01;
    public const byte BatchTypeGrid = 0x10;
    public const byte BatchTypeNormal = 0x00;
    public const byte BatchTypePSPC = 0x04;
    public const byte MessageAck = 0x06;
    public const byte MessageCancel = 0x18;
    public const byte MessageCloseLink = 0x10;
    public const byte MessageEndOfMessage = 0x17;
    public const byte MessageEndOfMessageBody = 0x03;
    public const byte MessageEndOfTransmission = 0x04;
    public const byte MessageNak = 0x15;
    public const byte MessageNAKInUse = 0x21;
    public const byte MessageNAKMsgFormat = 0x27;
    public const byte MessageNAKNoError = 0x7F;
    public const byte MessageNAKNoInterest = 0x20;
    public const byte MessageNAKNoLink = 0x26;
    public const byte MessageNAKNoRoom = 0x22;
    public const byte MessageNAKOutOfSequence = 0x25;
    public const byte MessageNAKRCError = 0x23;
    public const byte MessageNAKRetransmitFlag = 0x80;
    public const byte MessageNAKTimeout = 0x24;
    /// <summary>
    /// Header bytes (SOH, sequence, STX) that ParseRX strips from a received SOH frame.
    /// </summary>
    public const byte MessageOffset = 3;
    public const byte MessagePing = 0x07;
    public const byte MessagePingResponseExpected = 0x05;
    public const byte MessageShiftIn = 0x0F;
    public const byte MessageShiftOut = 0x0E;
    public const byte MessageStartOfMessage = 0x01;
    public const byte MessageStartOfMessageBody = 0x02;
    public const byte MessageSync = 0x16;
    public const byte MessageSyncOverride = 0x1A;
    /// <summary>
    /// Means no slot for _rrSlot, and is also the priority of every message queued in this file.
    /// </summary>
    public const byte NullSlot = 0xFF;
    public const ushort RemoteVariableGet = 0x23;
    public const ushort RemoteVariables = 0x25;
    public const ushort RemoteVariableSet = 0x24;
    /// <summary>
    /// The type mask covers bits 8 to 13 of a ushort and the size mask covers its low byte.
    /// </summary>
    public const ushort RemoteVariableSizeMask = 0x00FF;
    public const ushort RemoteVariableTypeBoolean = 0x0200;
    public const ushort RemoteVariableTypeByteArray = 0x0900;
    public const ushort RemoteVariableTypeFloat = 0x0A00;
    public const ushort RemoteVariableTypeInteger = 0x0100;
    public const ushort RemoteVariableTypeList = 0x0800;
    public const ushort RemoteVariableTypeMask = 0x3F00;
    public const ushort RemoteVariableTypeString = 0x0300;
    public const ushort RemoteVariableTypeStringDesc = 0x0400;
    public const ushort RemoteVariableTypeStringNull = 0x0500;
    public const ushort RemoteVariableTypeStructure = 0x0600;
    public const ushort RemoteVariableTypeVariable = 0x0700;
    /// <summary>
    /// Position of the sequence byte in a receive buffer, after the control byte at index 0.
    /// </summary>
    public const byte SequenceOffset = 1;
    public const byte Slot0 = 0x1C;
    public const byte Slot1 = 0x1D;
    public const byte Slot2 = 0x1E;
    public const byte Slot3 = 0x1F;
  }

  /// <summary>
  /// Per-slot state: transmit queue, the message awaiting acknowledgement, sequences, shift flags
  /// and two alternating receive buffers.
  /// </summary>
  public class MablethorpeSlot
  {
    private MablethorpeProtocols _protocol;
    /// <summary>
    /// A single entry, so at most one non-immediate message per slot is outstanding until it is
    /// acknowledged or times out.
    /// </summary>
    private readonly MablethorpeTimedSlotMessage[] _timedTXMessages = new MablethorpeTimedSlotMessage[1];
    private readonly List<MablethorpeSlotMessage> _txMessages = new List<MablethorpeSlotMessage>();

    public MablethorpeSlotBuffer[] RXBuffers
    {
      get;
      set;
    } = new MablethorpeSlotBuffer[2];

    public MablethorpeSlot(byte slot, MablethorpeProtocols protocol)
    {
      Slot = slot;

      for(var i=0; i<RXBuffers.Length; i++)
      {
        RXBuffers[i] = new MablethorpeSlotBuffer();
      }

      Protocol = protocol;
    }

    public int Buffer { get; set; }

    public int LastControl { get; set; }

    /// <summary>
    /// Resets the slot for a new link: buffer index, both sequences, LastControl and the unsent
    /// queue, and forces NoLink. The message awaiting acknowledgement, the shift flags and buffer
    /// contents are left as they are.
    /// </summary>
    public MablethorpeProtocols Protocol
    {
      get
      {
        return _protocol;
      }
      set
      {
        _protocol = value;

        Buffer = 0;
        RXSequence = 0;
        TXSequence = 0;
        LastControl = 0;
        _txMessages.Clear();

        if(MablethorpeSlotStates.NoLink != SlotState)
        {
          SlotState = MablethorpeSlotStates.NoLink;
        }
      }
    }

    public byte RXSequence
    {
      get;
      set;
    }

    public bool RXSI
    {
      get;
      set;
    }

    /// <summary>
    /// Control code that opened the frame being received: SOH, ACK, NAK or CAN.
    /// </summary>
    public byte RXState { get; set; }

    public byte Slot
    {
      get;
      set;
    }

    public MablethorpeSlotStates SlotState
    {
      get;
      set;
    }

    public byte TXSequence { get; set; }

    public bool TXSI { get; set; }

    /// <summary>
    /// Immediate messages go out as a lone initiator byte, need no free timed entry and are never
    /// recorded for acknowledgement.
    /// </summary>
    public static bool IsImmediate(byte msg)
    {
      return (MablethorpeCodes.MessageCloseLink == msg || MablethorpeCodes.MessagePing == msg || MablethorpeCodes.MessagePingResponseExpected == msg );
    }

    public void AddTXMessage(MablethorpeSlotMessage message)
    {
      lock(this)
      {
        _txMessages.Add(message);
      }
    }

    /// <summary>
    /// A timed-out message is returned for retransmission before anything new. Otherwise the queue
    /// head goes out only if it is immediate or a timed entry is free; if not, it stays queued and
    /// null is returned. Each non-immediate message returned is recorded again with a fresh time,
    /// restarting its two-second timeout.
    /// </summary>
    public MablethorpeSlotMessage FetchMessage()
    {
      lock(this)
      {
        MablethorpeTimedSlotMessage timedMessage = null;
        MablethorpeSlotMessage message = null;
        var index = -1;

        for(var i = 0; i < _timedTXMessages.Length; i++)
        {
          if(_timedTXMessages[i] != null)
          {
            if(IsTimedOut(_timedTXMessages[i]))
            {
              _timedTXMessages[i].Message.OutPtr = 0;

              if(timedMessage != null)      // If we have found a timed-out message before this one, then check which of the 2 is most overdue, and retain it instead
              {
                if(_timedTXMessages[i].When < timedMessage.When)
                {
                  timedMessage = _timedTXMessages[i];
                  index = i;
                }
              }
              else
              {
                timedMessage = _timedTXMessages[i];     // Otherwise retain this one by default
                index = i;
              }
            }
          }
        }

        if(timedMessage != null)
        {
          message = timedMessage.Message;
        }
        else if(_txMessages.Count > 0)
        {
          message = _txMessages[0];

          if(!IsImmediate(message.Message))
          {
            for(var i = 0; i < _timedTXMessages.Length; i++)
            {
              if(_timedTXMessages[i] == null)
              {
                index = i;
                break;
              }
            }
          }
          else
          {
            index = 0;
          }

          if(index != -1)
          {
            _txMessages.RemoveAt(0);
          }
          else
          {
            message = null;
          }
        }

        if(message != null && !IsImmediate(message.Message))
        {
          _timedTXMessages[index] = new MablethorpeTimedSlotMessage(message);
        }

        return message;
      }
    }

    /// <summary>
    /// Plain equality, so a sequence that wrapped past 255 matches any earlier message with the
    /// same value.
    /// </summary>
    public bool IsAcked(byte testSequence, byte ackSequence)
    {
      return testSequence == ackSequence;
    }

    /// <summary>
    /// True once more than two seconds of local time have passed since the message was recorded.
    /// </summary>
    public bool IsTimedOut(MablethorpeTimedSlotMessage message)
    {
      return ((DateTime.Now - message.When).TotalSeconds > 2.0);
    }

    /// <summary>
    /// Clears every message awaiting acknowledgement; ParseRX calls it when the link handshake
    /// completes.
    /// </summary>
    public void MsgAckAll()
    {
      lock(this)
      {
        for(var i=0; i<_timedTXMessages.Length; i++)
        {
          _timedTXMessages[i] = null;
        }
      }
    }

    /// <summary>
    /// Tries the sequence as received. If nothing matched, RXSI is set and the value is below 128,
    /// it tries again with bit 7 set. Example: 0x05 with no match retries as 0x85, and a match on
    /// that retry also clears RXSI.
    /// </summary>
    public bool MsgAcked(DateTime msgInAt, byte sequence)
    {
      lock(this)
      {
        var result = false;

        for(var i = 0; i < 2; i++)
        {
          for(var j = 0; j < _timedTXMessages.Length; j++)
          {
            if(_timedTXMessages[j] != null && IsAcked(_timedTXMessages[j].Message.Sequence, sequence))
            {
              _timedTXMessages[j] = null;

              result = true;

              if(i > 0 && RXSI)
              {
                RXSI = false;
              }
            }
          }

          if (result || !RXSI || sequence >= 128)
          {
            break;
          }
                    
          sequence |= 128;
        }

        return result;
      }
    }
  }

  /// <summary>
  /// Pairs a sent message with the time it was recorded, which IsTimedOut compares against.
  /// </summary>
  public class MablethorpeTimedSlotMessage
  {
    public MablethorpeTimedSlotMessage(MablethorpeSlotMessage message)
    {
      Message = message;
      When = DateTime.Now;
    }

    public MablethorpeSlotMessage Message { get; private set; }
    public DateTime When
    {
      get;
      set;
    }
  }
}
