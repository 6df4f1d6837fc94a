// Stands in for one Bluetooth gauge: a device with a name and an address that is in range or not, that accepts
// RFCOMM connections on the serial port profile and serves each on a thread of its own with the protocol of its
// kind (the subclasses). What the gauge holds (its batches) lasts across connections; what it takes live is
// counted from each connection's start.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace GaugeSimulation
{
    public abstract class SimulatedGauge
    {
        /// <summary>
        /// The serial port profile, the service every simulated gauge offers.
        /// </summary>
        public const string SerialPortProfile = "00001101-0000-1000-8000-00805f9b34fb";

        private readonly object _lock = new object();
        private readonly List<Connection> _connections = new List<Connection>();
        private bool _inRange = true;

        protected SimulatedGauge(GaugeConfig config)
        {
            Config = config;
            Name = config.Name;
            Address = string.IsNullOrEmpty(config.Address) ? AddressFor(config.Name) : config.Address.ToUpperInvariant();
        }

        public GaugeConfig Config { get; }

        public string Name { get; }

        public string Address { get; }

        public string Kind => Config.Kind;

        /// <summary>
        /// Whether discovery finds the gauge and a connection to it opens.
        /// </summary>
        public bool InRange
        {
            get
            {
                lock (_lock)
                {
                    return _inRange;
                }
            }
        }

        /// <summary>
        /// The connections now open.
        /// </summary>
        public IReadOnlyList<Connection> Connections
        {
            get
            {
                lock (_lock)
                {
                    return _connections.Where(c => !c.Link.IsDown).ToList();
                }
            }
        }

        /// <summary>
        /// The gauge goes away (switched off or out of range): its open links drop, as when the radio link is lost,
        /// and it is not found again until it comes back.
        /// </summary>
        public void Drop()
        {
            List<Connection> open;
            lock (_lock)
            {
                _inRange = false;
                open = _connections.ToList();
            }
            foreach (var connection in open)
            {
                connection.Link.GaugeEnd.Dispose();
            }
        }

        /// <summary>
        /// The gauge is back in range.
        /// </summary>
        public void ComeBack()
        {
            lock (_lock)
            {
                _inRange = true;
            }
        }

        /// <summary>
        /// A reading taken on the gauge now, beside those of the file: it goes to every open connection as the
        /// next live reading.
        /// </summary>
        public void Take(ReadingConfig reading)
        {
            foreach (var connection in Connections)
            {
                connection.Extra.Enqueue(reading);
            }
        }

        public void Take(params double[] values)
        {
            Take(new ReadingConfig { Values = values });
        }

        /// <summary>
        /// Opens a link to a service of the gauge; null when the gauge is out of range or does not offer the
        /// service.
        /// </summary>
        public Stream Connect(string serviceUuid)
        {
            if (!string.Equals(serviceUuid, Service, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var connection = new Connection(this, new RadioLink());
            lock (_lock)
            {
                if (!_inRange)
                {
                    return null;
                }
                _connections.RemoveAll(c => c.Link.IsDown);
                _connections.Add(connection);
            }
            var thread = new Thread(() => Run(connection)) { IsBackground = true, Name = "Simulated gauge " + Name };
            thread.Start();
            return connection.Link.PhoneEnd;
        }

        public override string ToString() => $"{Name} ({Kind}, {Address})";

        /// <summary>
        /// The service that Connect opens: the serial port profile, or a Bluetooth LE gauge's GATT service.
        /// </summary>
        protected virtual string Service => SerialPortProfile;

        /// <summary>
        /// Serves one connection until its link is down; returning ends the connection.
        /// </summary>
        protected abstract void Serve(Connection connection);

        /// <summary>
        /// The serial number in a gauge's name: what follows its last dash or space.
        /// </summary>
        protected static string SerialOf(string name)
        {
            var dash = name.LastIndexOfAny(new[] { '-', ' ' });
            return dash < 0 ? name : name.Substring(dash + 1);
        }

        /// <summary>
        /// ASCII text in a NUL-padded field of a size.
        /// </summary>
        protected static byte[] Fixed(string text, int size)
        {
            var bytes = new byte[size];
            var encoded = Encoding.ASCII.GetBytes(text ?? "");
            Array.Copy(encoded, bytes, Math.Min(size, encoded.Length));
            return bytes;
        }

        /// <summary>
        /// A Bluetooth address made from the name, the same for the same name on every run.
        /// </summary>
        internal static string AddressFor(string name)
        {
            // FNV-1a over the name's characters, 40 bits of it after a fixed, locally administered first byte.
            ulong hash = 14695981039346656037;
            foreach (var c in name)
            {
                hash ^= c;
                hash *= 1099511628211;
            }
            var bytes = new byte[6];
            bytes[0] = 0x02;
            for (var i = 1; i < 6; i++)
            {
                bytes[i] = (byte)(hash >> (8 * (i - 1)));
            }
            return string.Join(":", bytes.Select(b => b.ToString("X2")));
        }

        private void Run(Connection connection)
        {
            try
            {
                Serve(connection);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The link dropped.
            }
            catch (Exception e)
            {
                Log($"{Name}: {e}");
            }
            finally
            {
                connection.Link.GaugeEnd.Dispose();
            }
        }

        protected void Log(string text)
        {
            Android.StandIn.Log.WriteLine("I/SimulatedGauge: " + text);
        }

        /// <summary>
        /// One open connection: its link, when it opened, and the live readings it has given.
        /// </summary>
        public sealed class Connection
        {
            private int _given;

            internal Connection(SimulatedGauge gauge, RadioLink link)
            {
                Gauge = gauge;
                Link = link;
                Opened = DateTime.UtcNow;
            }

            public SimulatedGauge Gauge { get; }

            public RadioLink Link { get; }

            public RadioLink.End Stream => Link.GaugeEnd;

            public DateTime Opened { get; }

            internal ConcurrentQueue<ReadingConfig> Extra { get; } = new ConcurrentQueue<ReadingConfig>();

            /// <summary>
            /// The live readings taken since the last call: those of the file that have come due, then those taken
            /// with SimulatedGauge.Take.
            /// </summary>
            public List<ReadingConfig> TakeDueReadings(int most = int.MaxValue)
            {
                var result = new List<ReadingConfig>();
                var live = Gauge.Config.Live;
                if (live != null)
                {
                    var due = live.DueCount(DateTime.UtcNow - Opened);
                    while (_given < due && result.Count < most)
                    {
                        result.Add(live[_given++]);
                    }
                }
                while (result.Count < most && Extra.TryDequeue(out var extra))
                {
                    result.Add(extra);
                }
                return result;
            }
        }
    }
}
