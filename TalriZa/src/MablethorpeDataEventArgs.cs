/*
 * Event arguments carrying a slot number, a sequence number and a byte payload, all fixed at
 * construction.
 */
using System;

namespace TalriZa
{
    public class MablethorpeDataEventArgs : EventArgs
    {
        public MablethorpeDataEventArgs(byte slot, byte sequence, byte[] data)
        {
            Slot = slot;
            Sequence = sequence;
            Data = data;
        }

        public byte[] Data { get; }
        public byte Sequence { get; }
        public byte Slot { get; }
    }
}
