// Stands in for the 7410 concrete-moisture gauge, a Bluetooth LE device: it advertises its name ("-CME5-…") with
// manufacturer data of company id 1450 ("manufacturerId" in gauges.json), and while connected it notifies each live
// reading on its measurement characteristic as a two-byte packet, as Gauge7410Interface reads it: the first byte is
// (value - 6) / 0.02752293578 + 218, rounded and held to 0..255 (so values from 0 to 7.0 %), the second byte 0.
// Over the simulated radio link each notification is framed as its length byte and its bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace GaugeSimulation
{
    public sealed class Moisture7410 : SimulatedGauge
    {
        /// <summary>
        /// The gauge's GATT service and its notifying measurement characteristic.
        /// </summary>
        public const string GattService = "0000fff0-0000-1000-8000-00805f9b34fb";
        public const string MeasurementCharacteristic = "0000fff1-0000-1000-8000-00805f9b34fb";

        public Moisture7410(GaugeConfig config)
            : base(config)
        {
            ManufacturerId = (int)ConfigReader.Number(config.Extra, "manufacturerId", 1450);
        }

        public int ManufacturerId { get; }

        protected override string Service => GattService;

        /// <summary>
        /// The advertisement: flags, the complete local name and the manufacturer-specific data.
        /// </summary>
        public byte[] Advertisement()
        {
            var name = Encoding.ASCII.GetBytes(Name);
            var bytes = new List<byte> { 2, 0x01, 0x06, (byte)(name.Length + 1), 0x09 };
            bytes.AddRange(name);
            bytes.AddRange(new byte[] { 3, 0xFF, (byte)ManufacturerId, (byte)(ManufacturerId >> 8) });
            return bytes.ToArray();
        }

        /// <summary>
        /// The packet of a reading.
        /// </summary>
        public static byte[] Packet(double value)
        {
            var first = Math.Round((value - 6) / 0.02752293578 + 218);
            return new[] { (byte)Math.Max(0, Math.Min(255, first)), (byte)0 };
        }

        protected override void Serve(Connection connection)
        {
            while (!connection.Link.IsDown)
            {
                foreach (var reading in connection.TakeDueReadings())
                {
                    var packet = Packet(reading.Values.FirstOrDefault());
                    connection.Stream.Write(new[] { (byte)packet.Length }.Concat(packet).ToArray(), 0, packet.Length + 1);
                }
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// A GATT connection to a 7410 over its simulated radio link: the framed notifications go to the subscriber of
    /// the measurement characteristic, and the link ending is the connection lost.
    /// </summary>
    internal sealed class GattLink : Android.Bluetooth.IGattLink
    {
        private readonly Stream _link;
        private readonly Action _lost;
        private Action<byte[]> _received;
        private volatile bool _closed;

        public GattLink(Stream link, Action lost)
        {
            _link = link;
            _lost = lost;
            new Thread(Receive) { IsBackground = true, Name = "Simulated GATT link" }.Start();
        }

        public IEnumerable<(string Service, string Characteristic, int Properties)> Characteristics =>
            new[] { (Moisture7410.GattService, Moisture7410.MeasurementCharacteristic, 0x10 | 0x02) };

        public void Notify(string characteristic, Action<byte[]> received)
        {
            if (string.Equals(characteristic, Moisture7410.MeasurementCharacteristic, StringComparison.OrdinalIgnoreCase))
                _received = received;
        }

        public void Close()
        {
            _closed = true;
            _link.Dispose();
        }

        private void Receive()
        {
            try
            {
                var length = new byte[1];
                while (_link.Read(length, 0, 1) == 1)
                {
                    var packet = new byte[length[0]];
                    for (var read = 0; read < packet.Length;)
                    {
                        var count = _link.Read(packet, read, packet.Length - read);
                        if (count <= 0)
                            throw new EndOfStreamException();
                        read += count;
                    }
                    _received?.Invoke(packet);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            if (!_closed)
                _lost?.Invoke();
        }
    }
}
