// Stands in for the radio link between the phone and a gauge: an RFCOMM channel as a pair of byte streams. The
// phone's end is the stream the Android stand-in's BluetoothSocket reads and writes; the gauge's end is served by
// the simulated gauge. Closing either end ends the other's reads (the link dropping) and makes its writes fail, as a
// lost RFCOMM channel does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace GaugeSimulation
{
    /// <summary>
    /// One RFCOMM channel: PhoneEnd for the Android stand-in's socket, GaugeEnd for the simulated gauge.
    /// </summary>
    public sealed class RadioLink
    {
        private readonly ByteQueue _toGauge = new ByteQueue();
        private readonly ByteQueue _toPhone = new ByteQueue();

        public RadioLink()
        {
            PhoneEnd = new End(this, _toPhone, _toGauge);
            GaugeEnd = new End(this, _toGauge, _toPhone);
        }

        public End PhoneEnd { get; }

        public End GaugeEnd { get; }

        /// <summary>
        /// True once either end has been closed.
        /// </summary>
        public bool IsDown => _toGauge.IsClosed || _toPhone.IsClosed;

        /// <summary>
        /// One end of the channel: reads what the other end wrote, in order; a read blocks until a byte comes and
        /// gives 0 once the link is down and nothing is left to read.
        /// </summary>
        public sealed class End : Stream
        {
            private readonly RadioLink _link;
            private readonly ByteQueue _incoming;
            private readonly ByteQueue _outgoing;

            internal End(RadioLink link, ByteQueue incoming, ByteQueue outgoing)
            {
                _link = link;
                _incoming = incoming;
                _outgoing = outgoing;
            }

            public override bool CanRead => true;

            public override bool CanSeek => false;

            public override bool CanWrite => true;

            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public RadioLink Link => _link;

            /// <summary>
            /// Bytes waiting to be read at this end.
            /// </summary>
            public int Available => _incoming.Count;

            /// <summary>
            /// Reads what has come, waiting at most timeout milliseconds for the first byte; 0 when nothing came,
            /// -1 once the link is down.
            /// </summary>
            public int Read(byte[] buffer, int offset, int count, int timeout)
            {
                return _incoming.Take(buffer, offset, count, timeout);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return Math.Max(0, _incoming.Take(buffer, offset, count, Timeout.Infinite));
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!_outgoing.Put(buffer, offset, count))
                {
                    throw new IOException("Broken pipe");
                }
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

            public override void SetLength(long value) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                // Whoever closes an end takes the whole channel down: the other end reads its last bytes and then
                // the end of the stream.
                _incoming.Close();
                _outgoing.Close();
                base.Dispose(disposing);
            }
        }

        internal sealed class ByteQueue
        {
            private readonly Queue<byte> _bytes = new Queue<byte>();
            private bool _closed;

            public bool IsClosed
            {
                get
                {
                    lock (_bytes)
                    {
                        return _closed;
                    }
                }
            }

            public int Count
            {
                get
                {
                    lock (_bytes)
                    {
                        return _bytes.Count;
                    }
                }
            }

            public void Close()
            {
                lock (_bytes)
                {
                    _closed = true;
                    Monitor.PulseAll(_bytes);
                }
            }

            public bool Put(byte[] buffer, int offset, int count)
            {
                lock (_bytes)
                {
                    if (_closed)
                    {
                        return false;
                    }
                    for (var i = 0; i < count; i++)
                    {
                        _bytes.Enqueue(buffer[offset + i]);
                    }
                    Monitor.PulseAll(_bytes);
                    return true;
                }
            }

            public int Take(byte[] buffer, int offset, int count, int timeout)
            {
                lock (_bytes)
                {
                    var deadline = timeout == Timeout.Infinite ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(timeout);
                    while (_bytes.Count == 0)
                    {
                        if (_closed)
                        {
                            return -1;
                        }
                        if (timeout == Timeout.Infinite)
                        {
                            Monitor.Wait(_bytes);
                            continue;
                        }
                        var left = deadline - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero)
                        {
                            return 0;
                        }
                        Monitor.Wait(_bytes, left);
                    }
                    var taken = 0;
                    while (taken < count && _bytes.Count > 0)
                    {
                        buffer[offset + taken++] = _bytes.Dequeue();
                    }
                    return taken;
                }
            }
        }
    }
}
