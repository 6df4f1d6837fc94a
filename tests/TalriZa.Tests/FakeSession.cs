using System;
using System.Collections.Generic;
using System.Linq;
using TalriZa.Services;

namespace TalriZa.Tests
{
    /// <summary>
    /// A Bluetooth session whose incoming bytes a test feeds, at once or as the answer to what the app writes.
    /// </summary>
    internal sealed class FakeSession : IBluetoothSession
    {
        private readonly Queue<byte> _incoming = new Queue<byte>();

        public List<byte> Written { get; } = new List<byte>();

        /// <summary>
        /// The gauge's answer to each write; null for none.
        /// </summary>
        public Func<byte[], byte[]> Answer { get; set; } = _ => null;

        public void Feed(params byte[] bytes)
        {
            foreach (var value in bytes ?? new byte[0])
                _incoming.Enqueue(value);
        }

        public int BytesAvailable => _incoming.Count;
        public int PacketsAvailable => 0;
        public bool IsConnected => true;
        public void FlushReadBuffer() => _incoming.Clear();
        public byte ReadByte() => _incoming.Dequeue();
        public byte[] ReadData(int bytesToRead) => Enumerable.Range(0, Math.Min(bytesToRead, _incoming.Count)).Select(_ => _incoming.Dequeue()).ToArray();
        public void WriteByte(byte data) => WriteData(new[] { data });
        public void WriteData(byte[] data, int start, int length) => WriteData(data.Skip(start).Take(length).ToArray());
        public byte[] ReadPacket() => null;

        public void WriteData(byte[] data)
        {
            Written.AddRange(data);
            Feed(Answer(data));
        }
    }
}
