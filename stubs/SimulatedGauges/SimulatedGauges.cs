// Stands in for the gauges within Bluetooth range of the phone: the simulated gauges of gauges.json, given to the
// Android stand-in as StandIn.BluetoothDevices so that its discovery finds them and its RFCOMM sockets connect to
// them, and as StandIn.BluetoothLEDevices so that its LE scan finds the Bluetooth LE ones (the 7410) and its GATT
// client connects to them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Bluetooth;

namespace GaugeSimulation
{
    /// <summary>
    /// Sets up the simulated gauges. A host program or a test calls Install() before the app looks for gauges.
    /// </summary>
    public static class SimulatedGauges
    {
        /// <summary>
        /// The name of the gauges file in the data folder.
        /// </summary>
        public const string FileName = "gauges.json";

        /// <summary>
        /// The gauges installed last; null before Install.
        /// </summary>
        public static SimulatedGaugeSource Current { get; private set; }

        /// <summary>
        /// The gauges file of the data folder (StandIn.DataFolder, which TALRIZA_DATA names).
        /// </summary>
        public static string DefaultPath => Path.Combine(Android.StandIn.DataFolder, FileName);

        /// <summary>
        /// Installs the gauges of gauges.json in the data folder as the Bluetooth devices in range; none when the file
        /// is missing.
        /// </summary>
        public static SimulatedGaugeSource Install()
        {
            var path = DefaultPath;
            return Install(File.Exists(path) ? GaugesFile.Load(path) : new GaugesFile());
        }

        /// <summary>
        /// Installs the gauges of a gauges file.
        /// </summary>
        public static SimulatedGaugeSource Install(string path)
        {
            return Install(GaugesFile.Load(path));
        }

        /// <summary>
        /// Installs the gauges of a parsed gauges file (GaugesFile.Parse for JSON text).
        /// </summary>
        public static SimulatedGaugeSource Install(GaugesFile file)
        {
            var source = new SimulatedGaugeSource(file.Gauges.Select(Create));
            Current = source;
            Android.StandIn.BluetoothDevices = source;
            Android.StandIn.BluetoothLEDevices = source;
            return source;
        }

        /// <summary>
        /// The gauge of a kind: the protocol it speaks.
        /// </summary>
        public static SimulatedGauge Create(GaugeConfig config)
        {
            switch (config.Kind.Trim().ToUpperInvariant())
            {
                case "500":
                    return new Mablethorpe500(config);
                case "480":
                    return new Mablethorpe480(config);
                case "130MK1":
                    return new Mablethorpe130MK1(config);
                case "130MK2":
                    return new Mablethorpe130MK2(config);
                case "MTG":
                    return new MablethorpeMTG(config);
                case "510":
                    return new Mablethorpe510(config);
                case "STM456":
                    return new PacketGauge(config, true);
                case "456MK3":
                    return new PacketGauge(config, false);
                case "460":
                    return new Dover460(config);
                case "7410":
                    return new Moisture7410(config);
                default:
                    throw new InvalidDataException($"gauges.json: gauge {config.Name} has the unknown kind {config.Kind} (known: {string.Join(", ", Kinds)})");
            }
        }

        /// <summary>
        /// The kinds a gauge can be.
        /// </summary>
        public static IReadOnlyList<string> Kinds { get; } = new[] { "500", "480", "130MK1", "130MK2", "MTG", "510", "STM456", "456MK3", "460", "7410" };
    }

    /// <summary>
    /// The simulated gauges as the Bluetooth devices in range.
    /// </summary>
    public sealed class SimulatedGaugeSource : IBluetoothDeviceSource, IBluetoothLEDeviceSource
    {
        private readonly List<SimulatedGauge> _gauges;

        public SimulatedGaugeSource(IEnumerable<SimulatedGauge> gauges)
        {
            _gauges = gauges.ToList();
        }

        public IReadOnlyList<SimulatedGauge> Gauges => _gauges;

        /// <summary>
        /// The gauge of a name; null when there is none.
        /// </summary>
        public SimulatedGauge this[string name] => _gauges.FirstOrDefault(g => g.Name == name);

        public IEnumerable<(string Address, string Name)> InRange()
        {
            return _gauges.Where(g => g.InRange && !(g is Moisture7410)).Select(g => (g.Address, g.Name)).ToList();
        }

        /// <summary>
        /// The Bluetooth LE gauges in range, advertising.
        /// </summary>
        public IEnumerable<(string Address, byte[] Advertisement, int Rssi)> Advertising()
        {
            return _gauges.OfType<Moisture7410>().Where(g => g.InRange).Select(g => (g.Address, g.Advertisement(), -60)).ToList();
        }

        public IGattLink ConnectGatt(string address, Action lost)
        {
            var gauge = _gauges.OfType<Moisture7410>().FirstOrDefault(g => string.Equals(g.Address, address, StringComparison.OrdinalIgnoreCase));
            var link = gauge?.Connect(Moisture7410.GattService);
            return link == null ? null : new GattLink(link, lost);
        }

        public Stream Connect(string address, string serviceUuid)
        {
            var gauge = _gauges.FirstOrDefault(g => string.Equals(g.Address, address, StringComparison.OrdinalIgnoreCase));
            return gauge?.Connect(serviceUuid);
        }
    }
}
