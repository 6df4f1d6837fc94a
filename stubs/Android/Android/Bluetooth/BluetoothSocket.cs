// Stand-in for Android's BluetoothSocket: an RFCOMM link over the stream that StandIn.BluetoothDevices
// opens. A thread of the socket receives what the device sends; when the link drops or the socket is
// closed, the system's ACL_DISCONNECTED broadcast follows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Content;
using Android.Runtime;

namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly BluetoothDevice _device;
        private readonly string _serviceUuid;
        private readonly object _lock = new object();
        private readonly Queue<byte> _received = new Queue<byte>();
        private Stream _link;
        private bool _connected;
        private bool _ended;
        private bool _closed;
        private bool _disconnectSent;

        internal BluetoothSocket(BluetoothDevice device, string serviceUuid)
        {
            _device = device;
            _serviceUuid = serviceUuid;
            InputStream = new InputStreamInvoker(new SocketInputStream(this));
            OutputStream = new OutputStreamInvoker(new SocketOutputStream(this));
        }

        public Stream InputStream { get; }

        public Stream OutputStream { get; }

        /// <summary>
        /// Opens the link; blocks until the device answers, and throws Java.IO.IOException when it
        /// does not.
        /// </summary>
        public void Connect()
        {
            lock (_lock)
            {
                if (_closed)
                {
                    throw new Java.IO.IOException("socket closed");
                }
            }
            Stream link = null;
            try
            {
                link = StandIn.BluetoothDevices?.Connect(_device.Address, _serviceUuid);
            }
            catch (Exception e)
            {
                StandIn.Log.WriteLine("E/BluetoothSocket: " + e.Message);
            }
            if (link == null)
            {
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            }
            lock (_lock)
            {
                if (_closed)
                {
                    link.Dispose();
                    throw new Java.IO.IOException("socket closed");
                }
                _link = link;
                _connected = true;
            }
            new Thread(Receive) { IsBackground = true, Name = "BluetoothSocket " + _device.Address }.Start();
        }

        public void Close()
        {
            Stream link;
            bool connected;
            lock (_lock)
            {
                if (_closed)
                {
                    return;
                }
                _closed = true;
                link = _link;
                connected = _connected;
                Monitor.PulseAll(_lock);
            }
            link?.Dispose();
            if (connected)
            {
                LinkLost();
            }
        }

        private void Receive()
        {
            var buffer = new byte[1024];
            while (true)
            {
                int count;
                try
                {
                    count = _link.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    count = 0;
                }
                if (count <= 0)
                {
                    break;
                }
                lock (_lock)
                {
                    for (var i = 0; i < count; i++)
                    {
                        _received.Enqueue(buffer[i]);
                    }
                    Monitor.PulseAll(_lock);
                }
            }
            lock (_lock)
            {
                _ended = true;
                Monitor.PulseAll(_lock);
            }
            LinkLost();
        }

        private void LinkLost()
        {
            lock (_lock)
            {
                if (_disconnectSent)
                {
                    return;
                }
                _disconnectSent = true;
            }
            var intent = new Intent(BluetoothDevice.ActionAclDisconnected);
            intent.PutExtra(BluetoothDevice.ExtraDevice, _device);
            Broadcasts.Send(intent);
        }

        private int Available()
        {
            lock (_lock)
            {
                return _received.Count;
            }
        }

        private int ReadByte()
        {
            lock (_lock)
            {
                while (_received.Count == 0)
                {
                    if (_closed)
                    {
                        throw new Java.IO.IOException("socket closed");
                    }
                    if (_ended)
                    {
                        // Returns -1 once the link has ended and every received byte has been
                        // read; Android's BluetoothSocket throws an IOException in that case
                        // instead.
                        return -1;
                    }
                    if (!_connected)
                    {
                        throw new Java.IO.IOException("socket not connected");
                    }
                    Monitor.Wait(_lock);
                }
                return _received.Dequeue();
            }
        }

        private void Write(byte[] buffer, int offset, int count)
        {
            Stream link;
            lock (_lock)
            {
                if (_closed || _ended || !_connected)
                {
                    throw new Java.IO.IOException(_connected ? "Broken pipe" : "socket not connected");
                }
                link = _link;
            }
            try
            {
                link.Write(buffer, offset, count);
                link.Flush();
            }
            catch (Exception e)
            {
                throw new Java.IO.IOException(e.Message);
            }
        }

        private sealed class SocketInputStream : Java.IO.InputStream
        {
            private readonly BluetoothSocket _socket;

            public SocketInputStream(BluetoothSocket socket)
            {
                _socket = socket;
            }

            public override int Available() => _socket.Available();

            public override int Read() => _socket.ReadByte();

            public override void Close() => _socket.Close();
        }

        private sealed class SocketOutputStream : Java.IO.OutputStream
        {
            private readonly BluetoothSocket _socket;

            public SocketOutputStream(BluetoothSocket socket)
            {
                _socket = socket;
            }

            public override void Write(byte[] buffer, int offset, int count) => _socket.Write(buffer, offset, count);

            public override void Close() => _socket.Close();
        }
    }
}
