/*
 * Scans for BLE gauges and turns a chosen one into a packet session. Each advertisement is
 * remembered by address in _peripherals, and Connect can only open a device that a scan since the
 * last StartLEDiscovery has seen. BluetoothLESession queues each notification whole until the
 * gauge code polls for it. Its Closed event, raised by either a dropped link or Close, is what
 * takes the device back out of IBluetoothService.Connected on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.MVVM;
using triaxis.BluetoothLE;
using triaxis.Monads;
using Xamarin.Forms;

namespace TalriZa.Services.Gauges
{
    /// <summary>
    /// Finds Bluetooth LE gauges and connects them: a scan lists each advertising device once, by its
    /// advertised name and the company id of its manufacturer data; connecting subscribes to the
    /// device's first notifying characteristic and adds the device, with its session, to
    /// IBluetoothService.Connected, where the gauge types open it. The device leaves Connected when
    /// the link drops or IBluetoothService.Disconnect closes the session.
    /// </summary>
    public class BluetoothLEService : IBluetoothLEService
    {
        private readonly IBluetoothLE _bluetoothLE;
        private readonly IBluetoothService _bluetoothService;
        /// <summary>
        /// Keyed by address ignoring case, like IsEqual. Advertised fills it under the lock and
        /// Connect reads it, so a device cleared by a new StartLEDiscovery must be seen again
        /// before it can be connected.
        /// </summary>
        private readonly Dictionary<string, IPeripheral> _peripherals = new Dictionary<string, IPeripheral>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Disposes both the scan and the adapter subscription; it stays null until the adapter
        /// reports On.
        /// </summary>
        private IDisposable _scan;

        public BluetoothLEService(IBluetoothLE bluetoothLE, IBluetoothService bluetoothService)
        {
            _bluetoothLE = bluetoothLE;
            _bluetoothService = bluetoothService;
        }

        public ObservableCollectionFast<BluetoothLEDeviceInfo> DiscoveredLEDevices { get; } = new ObservableCollectionFast<BluetoothLEDeviceInfo>();

        /// <summary>
        /// Starts a new scan with an empty list; devices are added on the main thread.
        /// </summary>
        public void StartLEDiscovery()
        {
            StopLEDiscovery();
            DiscoveredLEDevices.Clear();
            lock (_peripherals)
                _peripherals.Clear();

            IDisposable adapterSubscription = null;
            // Declared first so the lambda can capture it; the ?. on dispose covers a callback
            // that runs before Subscribe has returned.
            adapterSubscription = _bluetoothLE.WhenAdapterChanges().Subscribe(adapter =>
            {
                // Nothing is scanned while the adapter is off.
                if (adapter.State != AdapterState.On)
                    return;
                // A scan error is only logged, and no more devices arrive from that scan.
                var scan = adapter.Scan().Subscribe(Advertised, ex => LogHelper.Log(ex.ToString()));
                _scan = Disposable.Create(() =>
                {
                    scan.Dispose();
                    adapterSubscription?.Dispose();
                });
            });
        }

        public void StopLEDiscovery()
        {
            _scan?.Dispose();
            _scan = null;
        }

        public async Task Connect(BluetoothLEDeviceInfo device)
        {
            IPeripheral peripheral;
            lock (_peripherals)
                _peripherals.TryGetValue(device.Address, out peripheral);
            // Precondition: the device was advertised during the current discovery.
            if (peripheral == null)
                throw new InvalidOperationException("The device " + device.Description + " has not been found by a scan");

            var connection = await peripheral.ConnectAsync();
            try
            {
                var services = await connection.GetServicesAsync();
                // Takes the first match in service order; a characteristic with only Indicate set
                // also qualifies.
                var characteristic = services.SelectMany(s => s.Characteristics)
                    .FirstOrDefault(c => (c.Properties & (CharacteristicProperties.Notify | CharacteristicProperties.Indicate)) != 0);
                if (characteristic == null)
                    throw new InvalidOperationException("The device " + device.Description + " notifies nothing");

                var session = new BluetoothLESession(connection, characteristic);
                // Set before the device reaches Connected, so a gauge type that opens it finds the
                // session.
                device.Session = session;
                // Closed can be raised off the main thread; removal runs on the main thread, as
                // the adding does.
                session.Closed += (s, e) => Device.BeginInvokeOnMainThread(() =>
                {
                    var info = _bluetoothService.Connected.FirstOrDefault(x => x.IsEqual(device));
                    if (info != null)
                        _bluetoothService.Connected.Remove(info);
                });

                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // One entry per address, as for classic devices.
                    if (!_bluetoothService.Connected.Any(x => x.IsEqual(device)))
                        _bluetoothService.Connected.Add(device);
                });
            }
            catch
            {
                // Any failure after connecting, including no notifying characteristic, releases
                // the link before rethrowing, so the device is not left connected.
                connection.Dispose();
                throw;
            }
        }

        private void Advertised(IAdvertisement advertisement)
        {
            var peripheral = advertisement.Peripheral;
            var nameData = advertisement[AdvertisementRecord.CompleteLocalName];
            // The advertised complete local name wins over the peripheral's own name.
            var name = nameData != null ? Encoding.UTF8.GetString(nameData) : peripheral.Name;
            var manufacturer = advertisement[AdvertisementRecord.ManufacturerData];
            // The manufacturer data starts with the company id, little-endian.
            uint manufacturerId = manufacturer != null && manufacturer.Length >= 2 ? (uint)(manufacturer[0] | (manufacturer[1] << 8)) : 0;

            lock (_peripherals)
            {
                // Only the first advertisement of an address counts until the next
                // StartLEDiscovery.
                if (_peripherals.ContainsKey(peripheral.Address))
                    return;
                _peripherals[peripheral.Address] = peripheral;
            }
            var info = new BluetoothLEDeviceInfo(peripheral.Address, name, manufacturerId);
            Device.BeginInvokeOnMainThread(() => DiscoveredLEDevices.Add(info));
        }
    }

    /// <summary>
    /// A BLE link whose packets are the characteristic's notifications, each kept whole.
    /// </summary>
    public class BluetoothLESession : IBluetoothLESession
    {
        private readonly IPeripheralConnection _connection;
        private readonly ICharacteristic _characteristic;
        private readonly Queue<byte[]> _packets = new Queue<byte[]>();
        private readonly IDisposable _notifications;
        /// <summary>
        /// Guarded by the _packets lock, so Ended can check and set it atomically.
        /// </summary>
        private bool _closed;

        public BluetoothLESession(IPeripheralConnection connection, ICharacteristic characteristic)
        {
            _connection = connection;
            _characteristic = characteristic;
            // A dropped link and Close both end in Ended.
            _connection.Disconnected += (s, e) => Ended();
            _notifications = characteristic.Notifications().Subscribe(packet =>
            {
                lock (_packets)
                    _packets.Enqueue(packet);
            });
        }

        /// <summary>
        /// Raised once when the link ends.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// False once the session has ended, even if the connection still reports itself connected.
        /// </summary>
        public bool IsConnected => !_closed && _connection.IsConnected;

        public int PacketsAvailable
        {
            get
            {
                lock (_packets)
                    return _packets.Count;
            }
        }

        /// <summary>
        /// Packets, not bytes, come over this link.
        /// </summary>
        public int BytesAvailable => 0;

        public byte[] ReadPacket()
        {
            lock (_packets)
                return _packets.Count > 0 ? _packets.Dequeue() : null;
        }

        public void FlushReadBuffer()
        {
            lock (_packets)
                _packets.Clear();
        }

        public byte ReadByte() => throw new NotSupportedException();

        public byte[] ReadData(int bytesToRead) => throw new NotSupportedException();

        public void WriteByte(byte data) => WriteData(new[] { data });

        public void WriteData(byte[] data) => WriteData(data, 0, data.Length);

        public void WriteData(byte[] data, int start, int length)
        {
            // Sends a copy of the slice: start 2 and length 3 of a 10-byte array send bytes 2 to
            // 4. The write is not awaited.
            _characteristic.WriteWithoutResponseAsync(data.Skip(start).Take(length).ToArray());
        }

        public void Close()
        {
            _notifications.Dispose();
            _connection.Dispose();
            // Raises Closed even when the platform reports no Disconnected for a local close.
            Ended();
        }

        private void Ended()
        {
            lock (_packets)
            {
                // Disconnected and Close can both arrive, and only the first passes. The handler
                // is invoked outside the lock.
                if (_closed)
                    return;
                _closed = true;
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
