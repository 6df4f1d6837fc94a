using System;
using System.IO;
using System.Threading;

namespace TalriZa.Services
{
    /// <summary>
    /// Blocking reads on a byte-stream session, whose own reads never wait. A read fails with a
    /// TimeoutException when no byte arrives for the given time, and with an IOException once the
    /// session is no longer connected.
    /// </summary>
    internal static class BluetoothSessionReader
    {
        public static byte ReadByte(IBluetoothSession session, int timeout)
        {
            WaitForData(session, timeout);

            return session.ReadByte();
        }

        /// <summary>
        /// Reads exactly count bytes; the timeout applies between bytes, so a long transfer fails
        /// only when the gauge stops sending.
        /// </summary>
        public static byte[] ReadBytes(IBluetoothSession session, int count, int timeout)
        {
            var result = new byte[count];
            var offset = 0;

            while (offset < count)
            {
                WaitForData(session, timeout);

                var chunk = session.ReadData(Math.Min(session.BytesAvailable, count - offset));
                Array.Copy(chunk, 0, result, offset, chunk.Length);
                offset += chunk.Length;
            }

            return result;
        }

        private static void WaitForData(IBluetoothSession session, int timeout)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeout);

            while (session.BytesAvailable == 0)
            {
                if (!session.IsConnected)
                {
                    throw new IOException("Gauge disconnected");
                }

                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException("No reply from gauge");
                }

                Thread.Sleep(1);
            }
        }
    }
}
