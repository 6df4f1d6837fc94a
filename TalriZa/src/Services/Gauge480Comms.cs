/*
 * Request/response client for the remote-control protocol on one slot of a MablethorpeRawComms
 * connection, used to list, read and write named variables. Each public call resets one shared
 * AutoResetEvent, sends a message and then blocks. It continues when HandleDataRx, or a link event
 * for this slot, signals the event. It throws if no signal arrives within the timeout or if the
 * link was lost. Replies come back through the shared fields _value and _items, which the receive
 * handler writes, so requests must run one at a time. Link must come first because it subscribes
 * the handlers, and CloseLink removes them.
 */
using TalriZa.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace TalriZa.Services
{
    public class MablethorpeRemoteComms
    {
        /// <summary>
        /// Both timeouts are in milliseconds: 5 s to open or close the link, and 10 s as the
        /// default for variable requests.
        /// </summary>
        private const int LinkTimeout = 5 * 1000;
        private const int SyncTimeout = 10 * 1000;

        /// <summary>
        /// Set by the receive and link handlers. Because it resets automatically, each Set releases
        /// one waiting call.
        /// </summary>
        private AutoResetEvent _handle = new AutoResetEvent(false);
        /// <summary>
        /// Volatile because the receive handler writes it on another thread while the waiting
        /// caller reads it. Each wait checks it so a disconnect is reported as a failure rather
        /// than a reply.
        /// </summary>
        private volatile bool _linkLost;
        /// <summary>
        /// The list reply is parsed into this field under lock(this). GetVariables takes it and
        /// clears it under the same lock.
        /// </summary>
        private List<MablethorpeVariable> _items;
        private MablethorpeRawComms _rawComms;
        private byte _slot;
        /// <summary>
        /// The last decoded single-variable reply. It is overwritten by every non-list Description
        /// message for this slot.
        /// </summary>
        private object _value;

        public MablethorpeRemoteComms(MablethorpeRawComms rawComms, byte slot)
        {
            _rawComms = rawComms;
            _slot = slot;
        }

        //*************************************************************************************************
        // Link and Linkhandling

        public void CloseLink()
        {
            // Resetting first stops a signal left over from an earlier reply from ending this
            // wait. Any signal for this slot ends the wait, including a disconnect. If the wait
            // times out, the exception leaves the handlers subscribed.
            _handle.Reset();
            _rawComms.CloseLink(_slot);
            if (!_handle.WaitOne(LinkTimeout)) throw new Exception("Close Link Timeout");
            _rawComms.LinkConnected -= HandleLinkConnected;
            _rawComms.LinkDisconnected -= HandleLinkDisconnected;
            _rawComms.DataRx -= HandleDataRx;
        }

        /// <summary>
        /// Sends the variable name in the fixed 16-byte description field and returns whatever the
        /// Description reply decoded. The result may be a byte, short, int, long, float, string,
        /// byte array or null.
        /// </summary>
        public object GetVariable(MablethorpeVariable variable, int timeout = SyncTimeout)
        {
            _handle.Reset();
            RemoteControlDescriptionMessage message = new RemoteControlDescriptionMessage();
            message.Data = new byte[RemoteControlDescriptionMessage.DescriptionSize];
            // The loop stops at 16 bytes or at the end of the name. A name of 16 or more
            // characters fills the field and gets no trailing zero.
            for (int i = 0; i < message.Data.Length && i < variable.Name.Length;)
            {
                message.Data[i] = (byte)variable.Name[i];
                i++;
                if (i < message.Data.Length) message.Data[i] = 0;
            }
            message.MessageId = (ushort)MablethorpeMessageId.GetDescription;
            _rawComms.SendMessage(_slot, MarshalHelper.StructureToBytes(message));
            // Example: the name "Gain" fills the field with G, a, i, n and 0, and the remaining
            // bytes stay zero from the new array. The VariableType header field is left 0.
            if (!_handle.WaitOne(timeout) || _linkLost) throw new Exception("Get Variable Timeout");
            return _value;
        }

        public List<MablethorpeVariable> GetVariables()
        {
            _handle.Reset();
            // "*" asks for the whole variable list. The reply goes through the List branch of
            // HandleDataRx, which fills _items before it signals.
            string all = "*";
            RemoteControlDescriptionMessage message = new RemoteControlDescriptionMessage();
            message.Data = new byte[RemoteControlDescriptionMessage.DescriptionSize];
            for (int i = 0; i < message.Data.Length && i < all.Length;)
            {
                message.Data[i] = (byte)all[i];
                i++;
                // With a one-character name the terminator lands at index 1, which is always
                // inside the 16-byte field.
                message.Data[i] = 0;
            }
            message.MessageId = (ushort)MablethorpeMessageId.GetDescription;
            _rawComms.SendMessage(_slot, MarshalHelper.StructureToBytes(message));
            if (!_handle.WaitOne(SyncTimeout) || _linkLost) throw new Exception("Get Variables Timeout");
            List<MablethorpeVariable> items;

            // This pairs with the lock in HandleDataRx so the list is taken whole. Returns null if
            // the reply was a Description in some other format, because only the List branch sets
            // _items.
            lock (this)
            {
                items = _items;
                _items = null;
            }

            return items;
        }

        public void Link()
        {
            _handle.Reset();
            // The handlers are attached before the link request so the connected event cannot be
            // missed. Each Link adds them again, so pair every Link with a CloseLink.
            _rawComms.LinkConnected += HandleLinkConnected;
            _rawComms.LinkDisconnected += HandleLinkDisconnected;
            _rawComms.DataRx += HandleDataRx;
            _linkLost = false;
            _rawComms.Link(_slot, MablethorpeProtocols.RemoteControl);
            if (!_handle.WaitOne(LinkTimeout) || _linkLost) throw new Exception("Link Timeout");
        }

        public void SetVariable(MablethorpeVariable variable, int value, int timeout = SyncTimeout)
        {
            _handle.Reset();
            RemoteControlDescriptionMessage message = new RemoteControlDescriptionMessage();
            message.Data = new byte[RemoteControlDescriptionMessage.DescriptionSize];
            for (int i = 0; i < message.Data.Length && i < variable.Name.Length;)
            {
                message.Data[i] = (byte)variable.Name[i];
                i++;
                if (i < message.Data.Length) message.Data[i] = 0;
            }
            message.MessageId = (ushort)MablethorpeMessageId.SetVariable;

            // Type packs two values: the low 8 bits hold the byte width and bits 8 to 13 hold the
            // format. Example: Type 0x0104 gives width 4 and format 0x0100.
            ushort type = (ushort)(variable.Type & 0xff);
            ushort format = (ushort)(variable.Type & 0x3f00);
            byte[] data;

            if ((uint)MablethorpeFormats.Integer == format)
            {
                // i starts at the width and counts down, so the bytes are written little-endian.
                // Example: 0x01020304 at width 4 gives 04 03 02 01. The int is sign-extended to
                // long, so -1 at width 8 gives eight 0xFF bytes. A width other than 1, 2, 4 or 8
                // sends that many zero bytes.
                int i = type;
                long v = value;
                data = new byte[type];
                switch (type)
                {
                    case 8:
                        data[--i] = (byte)((v >> 56) & 0xff);
                        data[--i] = (byte)((v >> 48) & 0xff);
                        data[--i] = (byte)((v >> 40) & 0xff);
                        data[--i] = (byte)((v >> 32) & 0xff);
                        data[--i] = (byte)((v >> 24) & 0xff);
                        data[--i] = (byte)((v >> 16) & 0xff);
                        data[--i] = (byte)((v >> 8) & 0xff);
                        data[--i] = (byte)(v & 0xff);
                        break;
                    case 4:
                        data[--i] = (byte)((v >> 24) & 0xff);
                        data[--i] = (byte)((v >> 16) & 0xff);
                        data[--i] = (byte)((v >> 8) & 0xff);
                        data[--i] = (byte)(v & 0xff);
                        break;
                    case 2:
                        data[--i] = (byte)((v >> 8) & 0xff);
                        data[--i] = (byte)(v & 0xff);
                        break;
                    case 1:
                        data[--i] = (byte)(v & 0xff);
                        break;
                }
            }
            else
            {
                // Any format other than Integer sends the decimal text of the value with a
                // terminating zero. Example: 42 is sent as '4', '2', 0.
                string s = value.ToString();
                data = new byte[s.Length + 1];
                for (int i = 0; i < (s.Length + 1); ++i)
                {
                    if (i >= s.Length) data[i] = 0;
                    else data[i] = (byte)s[i];
                }
            }


            // The payload follows the 20-byte marshalled header. Completion waits for a
            // Description reply, and that reply also overwrites _value.
            byte[] messagearray = (MarshalHelper.StructureToBytes(message).Concat(data)).ToArray();
            _rawComms.SendMessage(_slot, messagearray);
            if (!_handle.WaitOne(timeout) || _linkLost) throw new Exception("Set Variable Timeout");
        }

        public void SetVariable(MablethorpeVariable variable, string value, int timeout = SyncTimeout)
        {
            _handle.Reset();
            RemoteControlDescriptionMessage message = new RemoteControlDescriptionMessage();
            message.Data = new byte[RemoteControlDescriptionMessage.DescriptionSize];
            for (int i = 0; i < message.Data.Length && i < variable.Name.Length;)
            {
                message.Data[i] = (byte)variable.Name[i];
                i++;
                if (i < message.Data.Length) message.Data[i] = 0;
            }
            message.MessageId = (ushort)MablethorpeMessageId.SetVariable;

            ushort type = (ushort)(variable.Type & 0xff);
            ushort format = (ushort)(variable.Type & 0x3f00);
            byte[] data;

            if ((uint)MablethorpeFormats.Integer == format)
            {
                int i = type;
                // long.Parse throws on text that is not a number, before anything is sent.
                long v = long.Parse(value);
                data = new byte[type];
                switch (type)
                {
                    case 8:
                        data[--i] = (byte)((v >> 56) & 0xff);
                        data[--i] = (byte)((v >> 48) & 0xff);
                        data[--i] = (byte)((v >> 40) & 0xff);
                        data[--i] = (byte)((v >> 32) & 0xff);
                        data[--i] = (byte)((v >> 24) & 0xff);
                        data[--i] = (byte)((v >> 16) & 0xff);
                        data[--i] = (byte)((v >> 8) & 0xff);
                        data[--i] = (byte)(v & 0xff);
                        break;
                    case 4:
                        data[--i] = (byte)((v >> 24) & 0xff);
                        data[--i] = (byte)((v >> 16) & 0xff);
                        data[--i] = (byte)((v >> 8) & 0xff);
                        data[--i] = (byte)(v & 0xff);
                        break;
                    case 2:
                        data[--i] = (byte)((v >> 8) & 0xff);
                        data[--i] = (byte)(v & 0xff);
                        break;
                    case 1:
                        data[--i] = (byte)(v & 0xff);
                        break;
                }
            }
            else
            {
                // Each char is cast to byte, so only the low 8 bits of every character are sent.
                string s = value;
                data = new byte[s.Length + 1];
                for (int i = 0; i < (s.Length + 1); ++i)
                {
                    if (i >= s.Length) data[i] = 0;
                    else data[i] = (byte)s[i];
                }
            }


            byte[] messagearray = (MarshalHelper.StructureToBytes(message).Concat(data)).ToArray();
            _rawComms.SendMessage(_slot, messagearray);
            if (!_handle.WaitOne(timeout) || _linkLost) throw new Exception("Set Variable Timeout");
        }

        public void SetVariable(MablethorpeVariable variable, byte[] value, int timeout = SyncTimeout)
        {
            _handle.Reset();
            RemoteControlDescriptionMessage message = new RemoteControlDescriptionMessage();
            message.Data = new byte[RemoteControlDescriptionMessage.DescriptionSize];
            for (int i = 0; i < message.Data.Length && i < variable.Name.Length;)
            {
                message.Data[i] = (byte)variable.Name[i];
                i++;
                if (i < message.Data.Length) message.Data[i] = 0;
            }
            message.MessageId = (ushort)MablethorpeMessageId.SetVariable;

            ushort format = (ushort)(variable.Type & 0x3f00);
            // The format check runs before sending, so a wrong type throws without any traffic on
            // the link.
            if ((uint)MablethorpeFormats.ByteArray != format) throw new Exception("Variable is not a byte array");

            byte[] data = new byte[value.Length];
            for(int i = 0; i < value.Length; i++)
            {
                data[i] = value[i];
            }

            byte[] messagearray = (MarshalHelper.StructureToBytes(message).Concat(data)).ToArray();
            _rawComms.SendMessage(_slot, messagearray);
            if (!_handle.WaitOne(timeout) || _linkLost) throw new Exception("Set Variable Timeout");
        }

        //*************************************************************************************************
        // Packet rx handling

        private void HandleDataRx(object sender, MablethorpeDataEventArgs e)
        {
            // Every remote-control instance on the shared raw comms gets every packet, so packets
            // for other slots are dropped here.
            if (e.Slot != _slot) return;
            if (e.Data == null || e.Data.Length < 2) return;
            // The first two bytes are read as a ushort and only the low byte is kept as the
            // message id.
            int i = BitConverter.ToUInt16(e.Data, 0) & 0xff;

            if (i == (ushort)MablethorpeMessageId.Description)
            {
                // A packet shorter than the 20-byte header is ignored without signalling, so the
                // waiting call times out.
                if (e.Data.Length < Marshal.SizeOf(typeof(RemoteControlDescriptionMessage))) return;
                int j = 0;
                RemoteControlDescriptionMessage response =
                    MarshalHelper.BytesToStructure<RemoteControlDescriptionMessage>(e.Data, j);

                // VariableType uses the same packing as MablethorpeVariable.Type: the low byte is
                // the width or count, and bits 8 to 13 are the format.
                ushort itemCount = (ushort)(response.VariableType & 0xff);
                ushort format = (ushort)(response.VariableType & 0x3f00);
                j += Marshal.SizeOf(typeof(RemoteControlDescriptionMessage));

                if ((uint)MablethorpeFormats.List == format)
                {
                    lock (this)
                    {
                        _items = new List<MablethorpeVariable>();
                        // Each list entry is 18 bytes: a 2-byte type, then a 16-byte name with its
                        // trailing zeros trimmed. A trailing partial entry is dropped. Example: a
                        // 56-byte packet gives j = 20, then 38, then 56, so it holds two entries.
                        while (j + 2 + RemoteControlDescriptionMessage.DescriptionSize <= e.Data.Length)
                        {
                            ushort type = BitConverter.ToUInt16(e.Data, j);
                            // Entries whose type is 0xffff are skipped but still advance j.
                            if(type != 0xffff)
                            {
                                _items.Add(new MablethorpeVariable() 
                                { 
                                    Name = Encoding.ASCII.GetString(e.Data, j + 2, RemoteControlDescriptionMessage.DescriptionSize).TrimEnd('\0'),
                                    Type = type
                                });
                            }
                            j += 2 + RemoteControlDescriptionMessage.DescriptionSize;
                        }
                    }

                    _handle.Set();
                    return;
                }
                else
                {
                    // Everything after the header is the value payload.
                    byte[] data = new byte[e.Data.Length - j];
                    Array.Copy(e.Data, j, data, 0, data.Length);

                    if ((uint)MablethorpeFormats.Integer == format)
                    {
                        // Only widths 1, 2, 4 and 8 are decoded. Any other width leaves _value
                        // holding its previous value while still signalling.
                        if (data.Length < itemCount) _value = null;
                        else if (1 == itemCount) _value = data[0];
                        else if (2 == itemCount) _value = (short)((data[0] & 0xff) + ((data[1] & 0xff) << 8));
                        else if (4 == itemCount) _value = (data[0] & 0xff) + ((data[1] & 0xff) << 8) + ((data[2] & 0xff) << 16) + ((data[3] & 0xff) << 24);
                        else if (8 == itemCount) _value = BitConverter.ToInt64(data, 0);
                    }
                    else if ((uint)MablethorpeFormats.Float == format)
                    {
                        // Float needs at least 4 payload bytes, otherwise the value is null.
                        _value = data.Length >= sizeof(float) ? BitConverter.ToSingle(data, 0) : null;
                    }
                    else if ((uint)MablethorpeFormats.Text == format)
                    {
                        // Reads up to itemCount bytes and stops after the first zero byte, but
                        // that zero is still appended. Example: "ab", 0 with count 8 gives a
                        // 3-character string ending in '\0'.
                        string s = "";
                        for(int x = 0; x < itemCount && x < data.Length; ++x)
                        {
                            s += ((char)data[x]).ToString();
                            if (0 == data[x]) break;
                        }
                        _value = s;
                    }
                    else if ((uint)MablethorpeFormats.ByteArray == format)
                    {
                        // The whole remaining payload is returned and itemCount is ignored.
                        _value = data;
                    }
                    else _value = null;
                }

                // Every Description reply for this slot signals, including unknown formats, which
                // leave _value null.
                _handle.Set();
            }
        }

        private void HandleLinkConnected(object sender, MablethorpeLinkEventArgs e)
        {
            if (e.Slot != _slot) return;
            // Ends the wait in Link, and also in CloseLink if a connected event arrives then.
            _handle.Set();
        }

        private void HandleLinkDisconnected(object sender, MablethorpeLinkEventArgs e)
        {
            if (e.Slot != _slot) return;
            // The flag is set before signalling so the woken caller sees it and throws.
            _linkLost = true;
            _handle.Set();
        }

        /// <summary>
        /// A variable names should be padded to 16 bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RemoteControlDescriptionMessage
        {
            public const int DescriptionSize = 16;
            public UInt16 MessageId;
            public UInt16 VariableType;

            /// <summary>
            /// ByValArray with SizeConst fixes Data at 16 inline bytes, so with Pack = 1 the struct
            /// marshals to 20 bytes. HandleDataRx relies on that size as the payload offset. Data
            /// must be exactly 16 bytes long when marshalled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DescriptionSize)]
            public byte[] Data;
        }
    }

    /// <summary>
    /// One name and packed type pair, taken from a list reply. It is passed back into GetVariable
    /// and SetVariable.
    /// </summary>
    public class MablethorpeVariable
    {
        public string Name { get; set; }
        public UInt16 Type { get; set; }

        public MablethorpeVariable()
        {

        }
    }
}
