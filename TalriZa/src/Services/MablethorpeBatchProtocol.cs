using System.Runtime.InteropServices;

namespace TalriZa.Services
{
    /// <summary>
    /// Byte-backed, with explicit values 0x20 to 0x23.
    /// </summary>
    public enum MablethorpeProtocols : byte
    {
        Dataflash = 0x20,
        Batch = 0x21,
        RemoteControl = 0x22,
        PassThrough = 0x23,
    }

    /// <summary>
    /// Sequential with Pack = 1 means no padding: nine ushorts (18 bytes), the 13-ushort name (26
    /// bytes) and two uints (8 bytes) give 52 bytes. Reordering fields or changing types moves
    /// every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MablethorpeBatchDescriptor
    {
        public const int NameSize = 13;

        public ushort Marker;                      /* Voltmaster marker */
        public ushort Batch;                       /* Batch number */

        public ushort BatchDataType;               /* Data type for stored batch */
        public ushort BatchType;                   /* Batch type (Control code or fixed size) eBatchTypeOps */
        public ushort BatchTypeParam;              /* Param for batch type */

        public ushort FixedBatchPrev;              /* Previous fixed batch number */
        public ushort FixedBatchNext;              /* Next fixed batch number */
        public ushort FixedBatchSize;              /* Fixed batch size */
        public ushort CountedAverageSize;          /* Averaged batch size */
        /// <summary>
        /// When marshalled, Name must have exactly NameSize elements to match the fixed inline
        /// array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MablethorpeBatchDescriptor.NameSize)]
        public ushort[] Name;                     /* Block data labels (Unicode) */
        public uint Created;                       /* Time batch were formatted */
        public uint Touched;                       /* Time last batch was modified */

    }

    public enum MablethorpeSlotStates
    {
        Disconnected, /* Not connected, waiting for an ISR event */
        NoLink, /* Presence detector, and monitors the wakeup line */
        WaitingOnLink, /* Presence detector only */
        Linked
    }

    public enum MablethorpeSlotSendStates
    {
        Initiator,
        Sequence,
        StartMessageBody,
        Message,
        EndMessageBody,
        CRC,
        EndMessage
    }
}
