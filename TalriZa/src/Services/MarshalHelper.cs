using System;
using System.Runtime.InteropServices;

namespace TalriZa.Services
{
    /// <summary>
    /// Converts packed gauge records to and from their bytes with the marshaller, so the layout is
    /// the one the struct's StructLayout and MarshalAs attributes describe.
    /// </summary>
    public static class MarshalHelper
    {
        /// <summary>
        /// The struct's marshalled bytes. ByValArray fields must hold exactly their SizeConst
        /// elements.
        /// </summary>
        public static byte[] StructureToBytes<T>(T structure) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            var bytes = new byte[size];
            var pointer = Marshal.AllocHGlobal(size);

            try
            {
                Marshal.StructureToPtr(structure, pointer, false);
                Marshal.Copy(pointer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }

            return bytes;
        }

        /// <summary>
        /// Reads a T from data starting at offset. A record shorter than T (a gauge that sends an
        /// older, shorter layout) is read as if padded with zero bytes.
        /// </summary>
        public static T BytesToStructure<T>(this byte[] data, int offset = 0) where T : struct
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (offset < 0 || offset > data.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            var size = Marshal.SizeOf<T>();
            var buffer = new byte[size];
            Array.Copy(data, offset, buffer, 0, Math.Min(size, data.Length - offset));

            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
