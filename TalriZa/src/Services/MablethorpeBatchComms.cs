/*
 * Request/response client for downloading batches over the Batch protocol on one slot of a
 * MablethorpeRawComms connection. Each public call resets the shared AutoResetEvent, sends a
 * message and waits until HandleDataRx or a link event for this slot signals, and it throws on
 * timeout or link loss. A batch list can span several packets: ProcessBatchList appends each
 * packet's descriptors and asks for the next packet until the total is reached, and only then
 * signals. Entry requests return a list of length-prefixed byte blocks held in _entry, or null for
 * an empty response. Link must come first because it subscribes the handlers.
 */
using TalriZa.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xamarin.Forms;

namespace TalriZa.Services
{
    public class MablethorpeBatchComms
    {
        const int LinkTimeout = 5 * 1000;                   // Link timeout
        /// <summary>
        /// Each descriptor takes this many bytes on the wire and is marshalled into
        /// MablethorpeBatchDescriptor.
        /// </summary>
        const int S_BATCH_DESCRIPTOR_COMMS_SIZE = 52;
        const int SyncTimeout = 10 * 1000;                  // Comm timeout
        /// <summary>
        /// Six minutes, because one batch list request can take many packet exchanges before the
        /// event is set.
        /// </summary>
        const int BatchTimeout = 360 * 1000;                // Batch operation timeout

        AutoResetEvent _handle = new AutoResetEvent(false);
        volatile bool _linkLost;                            // Set when the logger disconnects
        /// <summary>
        /// Blocks from the last entries reply. Set to null by an empty response.
        /// </summary>
        List<byte[]> _entry;
        List<MablethorpeBatchDescriptor> _items;               // List of batch descriptors received
        MablethorpeRawComms _rawComms;                          // Protocol handling layer
        byte _slot;
        byte[] _stats;                                      // Stats of a logger

        //*************************************************************************************************
        // Intiialisation

        /// <summary>
        /// Create the batch communications layer
        /// </summary>
        /// <param name="rawComms"></param>
        /// <param name="slot"></param>
        public MablethorpeBatchComms(MablethorpeRawComms rawComms, byte slot)
        {
            _rawComms = rawComms;
            _slot = slot;
        }

        //*************************************************************************************************
        // Link and Linkhandling

        /// <summary>
        /// Close the batch communications layer
        /// </summary>
        public void CloseLink()
        {
            // Any signal for this slot ends the wait. If it times out, the handlers stay
            // subscribed.
            _handle.Reset();
            _rawComms.CloseLink(_slot);
            if (!_handle.WaitOne(LinkTimeout)) throw new Exception("Close Link Timeout");
            _rawComms.LinkConnected -= HandleLinkConnected;
            _rawComms.LinkDisconnected -= HandleLinkDisconnected;
            _rawComms.DataRx -= HandleDataRx;
        }

        /// <summary>
        /// Get a list of batch descriptors
        /// </summary>
        /// <returns></returns>
        public List<MablethorpeBatchDescriptor> GetBatchList()
        {
            _handle.Reset();

            BatchMessage message = new BatchMessage();
            message.MessageId = (ushort)MablethorpeMessageId.BatchGetList;
            _rawComms.SendMessage(_slot, MarshalHelper.StructureToBytes(message));

            // Returns the live list, not a copy. The next BatchListResponse replaces it.
            if (!_handle.WaitOne(BatchTimeout) || _linkLost) throw new Exception("Get Batch List Timeout");
            return _items;
        }

        /// <summary>
        /// Get the date and time field and the first column entries of the next batch entry
        /// </summary>
        /// <returns></returns>
        public List<byte[]> GetFirstDataEntries()
        {
            _handle.Reset();

            Message message = new Message();
            message.MessageId = (ushort)MablethorpeMessageId.BatchGetFirstDataEntries;
            _rawComms.SendMessage(_slot, MarshalHelper.StructureToBytes(message));
            if (!_handle.WaitOne(SyncTimeout) || _linkLost) throw new Exception("Get Batch First Data Entries Timeout");
            // Returns null when the logger sends the empty response.
            return _entry;
        }

        /// <summary>
        /// Get the first entries of the next batch entry
        /// </summary>
        /// <returns></returns>
        public List<byte[]> GetFirstEntries()
        {
            _handle.Reset();

            Message message = new Message();
            message.MessageId = (ushort)MablethorpeMessageId.BatchGetFirstEntries;
            _rawComms.SendMessage(_slot, MarshalHelper.StructureToBytes(message));
            if (!_handle.WaitOne(SyncTimeout) || _linkLost) throw new Exception("Get Batch First Entries Timeout");
            // Only the First requests have an empty-response case handled here. A Next request is
            // answered only by a normal entries reply.
            return _entry;
        }

        /// <summary>
        /// Get the date and time field and the first column entries of the next batch entry
        /// </summary>
        /// <returns></returns>
        public List<byte[]> GetNextDataEntries()
        {
            _handle.Reset();

            Message message = new Message();
            message.MessageId = (ushort)MablethorpeMessageId.BatchGetNextDataEntries;
            _rawComms.SendMessage(_slot, MarshalHelper.StructureToBytes(message));
            if (!_handle.WaitOne(SyncTimeout) || _linkLost) throw new Exception("Get Batch First Data Entries Timeout");
            return _entry;
        }

        /// <summary>
        /// Get the first entries of the next batch entry
        /// </summary>
        /// <returns></returns>
        public List<byte[]> GetNextEntries()
        {
            _handle.Reset();

            Message message = new Message();
            message.MessageId = (ushort)MablethorpeMessageId.BatchGetNextEntries;
            _rawComms.SendMessage(_slot, MarshalHelper.StructureToBytes(message));
            if (!_handle.WaitOne(SyncTimeout) || _linkLost) throw new Exception("Get Batch Next Entries Timeout");
            return _entry;
        }

        public byte[] GetStats()
        {
            _handle.Reset();

            Message message = new Message();
            message.MessageId = (ushort)MablethorpeMessageId.BatchGetStats;
            _rawComms.SendMessage(_slot, MarshalHelper.StructureToBytes(message));
            if (!_handle.WaitOne(SyncTimeout) || _linkLost) throw new Exception("Get Batch Stats Timeout");
            // The raw bytes of the reply after its 2-byte id.
            return _stats;
        }

        /// <summary>
        /// Connect the batch communications layer to the logger
        /// </summary>
        public void Link()
        {
            _handle.Reset();
            // The handlers are attached before the link request so the connected event is not
            // missed. Each Link adds them again, so pair every Link with a CloseLink.
            _rawComms.LinkConnected += HandleLinkConnected;
            _rawComms.LinkDisconnected += HandleLinkDisconnected;
            _rawComms.DataRx += HandleDataRx;
            _linkLost = false;
            _rawComms.Link(_slot, MablethorpeProtocols.Batch);
            if (!_handle.WaitOne(LinkTimeout) || _linkLost) throw new Exception("Link Timeout");
        }

        /// <summary>
        /// Open a batch from the currently selected batch list
        /// </summary>
        /// <param name="batchNumber"></param>
        public void Open(ushort batchNumber)
        {
            _handle.Reset();

            BatchNumberMessage message = new BatchNumberMessage();
            message.MessageId = (ushort)MablethorpeMessageId.BatchOpen;
            message.BatchNumber = batchNumber;
            _rawComms.SendMessage(_slot, MarshalHelper.StructureToBytes(message));
            // Any BatchOpenResponse completes the call, and its content is not checked.
            if (!_handle.WaitOne(SyncTimeout) || _linkLost) throw new Exception("Open Batch Timeout");
        }

        //*************************************************************************************************
        // Packet rx handling

        private void HandleDataRx(object sender, MablethorpeDataEventArgs e)
        {
            if (e.Slot != _slot) return;
            if (e.Data == null || e.Data.Length < 2) return;
            // The message id is the low byte of the first little-endian ushort.
            int i = BitConverter.ToUInt16(e.Data, 0) & 0xff;
            switch (i)
            {
                case (int)MablethorpeMessageId.BatchListResponse:
                    // The first list packet starts a fresh list. Continuation packets append to
                    // it, and ProcessBatchList ignores them while _items is null.
                    _items = new List<MablethorpeBatchDescriptor>();
                    ProcessBatchList(e.Data);
                    return;
                case (int)MablethorpeMessageId.BatchListRequestNext:
                    ProcessBatchList(e.Data);
                    return;
                case (int)MablethorpeMessageId.BatchOpenResponse:
                    _handle.Set();
                    return;
                case (int)MablethorpeMessageId.BatchGetFirstEntriesResponse:
                case (int)MablethorpeMessageId.BatchGetNextEntriesResponse:
                case (int)MablethorpeMessageId.BatchGetFirstDataEntriesResponse:
                case (int)MablethorpeMessageId.BatchGetNextDataEntriesResponse:
                    // The layout is the id, a ushort count at offset 2, and then for each entry a
                    // ushort length followed by that many bytes. Example: count 2, then 03 00 a b
                    // c, then 01 00 d gives [a, b, c] and [d], with the pointer moving 4, 9, 12.
                    if (e.Data.Length < 4) return;
                    ushort entryCount = BitConverter.ToUInt16(e.Data, 2);
                    int entryPointer = 4;
                    _entry = new List<byte[]>();
                    for (int entryIndex = 0; entryIndex < entryCount; ++entryIndex)
                    {
                        // A truncated packet returns without signalling. _entry keeps the partial
                        // list and the waiting call times out.
                        if (entryPointer + 2 > e.Data.Length) return;
                        ushort dataLength = BitConverter.ToUInt16(e.Data, entryPointer);
                        if (entryPointer + 2 + dataLength > e.Data.Length) return;
                        byte[] t = new byte[dataLength];
                        for (int x = 0; x < dataLength; x++)
                        {
                            t[x] = e.Data[entryPointer + 2 + x];
                        }
                        _entry.Add(t);
                        entryPointer += dataLength + 2;
                    }
                    _handle.Set();
                    return;
                case (int)MablethorpeMessageId.BatchGetStatsResponse:
                    // A 2-byte reply gives an empty array.
                    byte[] statsBytes = new byte[e.Data.Length - 2];
                    for (int x = 0; x < e.Data.Length - 2; x++) statsBytes[x] = e.Data[2 + x];
                    _stats = statsBytes;
                    _handle.Set();
                    return;
                case (int)MablethorpeMessageId.BatchGetFirstEntriesEmptyResponse:
                case (int)MablethorpeMessageId.BatchGetFirstDataEntriesEmptyResponse:
                    _entry = null;
                    _handle.Set();
                    return;
                // Ids not listed here are ignored and do not signal.
                default:
                    break;
            }
        }

        private void HandleLinkConnected(object sender, MablethorpeLinkEventArgs e)
        {
            if (e.Slot != _slot) return;
            _handle.Set();
        }

        private void HandleLinkDisconnected(object sender, MablethorpeLinkEventArgs e)
        {
            if (e.Slot != _slot) return;
            _linkLost = true;
            _handle.Set();
        }

        private void ProcessBatchList(byte[] data)
        {
            // The 6-byte header holds the id, the total number of batches and the number of
            // descriptors in this packet.
            if (_items == null || data.Length < Marshal.SizeOf(typeof(BatchMessage))) return;
            BatchMessage response = MarshalHelper.BytesToStructure<BatchMessage>(data, 0);
            int j = Marshal.SizeOf(typeof(BatchMessage));

            // Build a list of those descriptors in the first packet
            for (int i = 0; i < response.PoritionCount; ++i)
            {
                // A packet cut short stops here without requesting more or signalling, so
                // GetBatchList times out.
                if (j + S_BATCH_DESCRIPTOR_COMMS_SIZE > data.Length) return;
                byte[] rx = new byte[S_BATCH_DESCRIPTOR_COMMS_SIZE];
                Array.Copy(data, j, rx, 0, rx.Length);
                j += S_BATCH_DESCRIPTOR_COMMS_SIZE;
                MablethorpeBatchDescriptor descriptor = MarshalHelper.BytesToStructure<MablethorpeBatchDescriptor>(rx, 0);
                _items.Add(descriptor);
            }

            // If that is not all the descriptors request a packet for the next item in the list
            if (_items.Count < response.BatchCount)
            {
                Message reply = new Message();
                reply.MessageId = (ushort)MablethorpeMessageId.BatchListRequestNext;
                _rawComms.SendMessage(_slot, MarshalHelper.StructureToBytes(reply));
                return;
            }

            // We have all the descriptors so set the event to allow the download to proceed
            _handle.Set();
        }

        /// <summary>
        /// These three request and reply headers are packed to 6, 4 and 2 bytes. A list request
        /// sends its count fields as zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BatchMessage
        {
            public UInt16 MessageId;
            public UInt16 BatchCount;
            public UInt16 PoritionCount;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BatchNumberMessage
        {
            public UInt16 MessageId;
            public UInt16 BatchNumber;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Message
        {
            public UInt16 MessageId;
        }
    }
}
