// Stands in for the Android implementation of the triaxis BluetoothLE library: the adapter scans with Android's
// BluetoothLeScanner, an advertisement reads the scan record's AD structures, and a peripheral connects with
// BluetoothDevice.ConnectGatt, one GATT operation at a time through an OperationQueue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using triaxis.Monads;

namespace triaxis.BluetoothLE.Droid
{
    public sealed class BluetoothLE : IBluetoothLE
    {
        private readonly Android.Content.Context _context;
        private readonly Adapter _adapter;

        public BluetoothLE(Android.Content.Context context)
        {
            _context = context;
            _adapter = new Adapter(context);
        }

        /// <summary>
        /// The adapter as it is now, at once on subscribing.
        /// </summary>
        public IObservable<IAdapter> WhenAdapterChanges()
        {
            return Observable.Create<IAdapter>(observer =>
            {
                observer.OnNext(_adapter);
                return () => { };
            });
        }
    }

    internal sealed class Adapter : IAdapter
    {
        private readonly Android.Content.Context _context;
        private readonly OperationQueue _queue = new OperationQueue();

        public Adapter(Android.Content.Context context)
        {
            _context = context;
        }

        public AdapterState State => BluetoothAdapter.DefaultAdapter == null ? AdapterState.Unsupported : AdapterState.On;

        public IObservable<IAdvertisement> Scan() => Scan(new ServiceUuid[0]);

        public IObservable<IAdvertisement> Scan(params ServiceUuid[] services)
        {
            return Observable.Create<IAdvertisement>(observer =>
            {
                var scanner = BluetoothAdapter.DefaultAdapter.BluetoothLeScanner;
                var callback = new Callback(this, observer, services);
                scanner.StartScan(callback);
                return () => scanner.StopScan(callback);
            });
        }

        internal IPeripheral Peripheral(BluetoothDevice device) => new Peripheral(_context, _queue, device);

        private sealed class Callback : ScanCallback
        {
            private readonly Adapter _adapter;
            private readonly IObserver<IAdvertisement> _observer;
            private readonly ServiceUuid[] _services;

            public Callback(Adapter adapter, IObserver<IAdvertisement> observer, ServiceUuid[] services)
            {
                _adapter = adapter;
                _observer = observer;
                _services = services ?? new ServiceUuid[0];
            }

            public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
            {
                var advertisement = new Advertisement(_adapter.Peripheral(result.Device), result);
                if (_services.Length == 0 || advertisement.Services.Any(s => _services.Contains(s)))
                    _observer.OnNext(advertisement);
            }
        }
    }

    internal sealed class Advertisement : IAdvertisement
    {
        private readonly byte[] _bytes;

        public Advertisement(IPeripheral peripheral, ScanResult result)
        {
            Peripheral = peripheral;
            Rssi = result.Rssi;
            TxPower = result.ScanRecord.TxPowerLevel;
            Timestamp = DateTime.Now;
            _bytes = result.ScanRecord.GetBytes();
            Services = ServiceList(this[(AdvertisementRecord)0x02], 2).Concat(ServiceList(this[(AdvertisementRecord)0x03], 2))
                .Concat(ServiceList(this[(AdvertisementRecord)0x06], 16)).Concat(ServiceList(this[(AdvertisementRecord)0x07], 16)).ToArray();
        }

        public IPeripheral Peripheral { get; }

        public int Rssi { get; }

        public int TxPower { get; }

        public DateTime Timestamp { get; }

        public ServiceUuid[] Services { get; }

        /// <summary>
        /// The data of the advertisement's first AD structure of a type; null when it has none.
        /// </summary>
        public byte[] this[AdvertisementRecord record]
        {
            get
            {
                for (var i = 0; i + 1 < _bytes.Length && _bytes[i] > 0; i += _bytes[i] + 1)
                {
                    if (_bytes[i + 1] == (byte)record && i + 1 + _bytes[i] <= _bytes.Length)
                        return _bytes.Skip(i + 2).Take(_bytes[i] - 1).ToArray();
                }
                return null;
            }
        }

        private static IEnumerable<ServiceUuid> ServiceList(byte[] data, int size)
        {
            if (data == null)
                yield break;
            for (var i = 0; i + size <= data.Length; i += size)
            {
                if (size == 2)
                    yield return Guid.Parse($"0000{data[i + 1]:x2}{data[i]:x2}-0000-1000-8000-00805f9b34fb");
                else
                    yield return new Guid(data.Skip(i).Take(16).Reverse().ToArray().Let(b => FromBigEndian(b)));
            }
        }

        private static byte[] FromBigEndian(byte[] b)
        {
            // Guid's byte order: the first three fields little-endian, the rest as written.
            return new[] { b[3], b[2], b[1], b[0], b[5], b[4], b[7], b[6], b[8], b[9], b[10], b[11], b[12], b[13], b[14], b[15] };
        }
    }

    internal static class Lets
    {
        public static TResult Let<T, TResult>(this T value, Func<T, TResult> f) => f(value);
    }

    internal sealed class Peripheral : IPeripheral
    {
        private readonly Android.Content.Context _context;
        private readonly OperationQueue _queue;
        private readonly BluetoothDevice _device;

        public Peripheral(Android.Content.Context context, OperationQueue queue, BluetoothDevice device)
        {
            _context = context;
            _queue = queue;
            _device = device;
        }

        public string Address => _device.Address;

        public string Name => _device.Name;

        public Task<IPeripheralConnection> ConnectAsync()
        {
            return _queue.Enqueue<IPeripheralConnection>(async () =>
            {
                var connection = new Connection(this, _queue);
                connection.Gatt = _device.ConnectGatt(_context, false, connection);
                await connection.Connected.Task.ConfigureAwait(false);
                return connection;
            });
        }
    }

    internal sealed class Connection : BluetoothGattCallback, IPeripheralConnection
    {
        private readonly OperationQueue _queue;
        private readonly Dictionary<BluetoothGattCharacteristic, Characteristic> _characteristics = new Dictionary<BluetoothGattCharacteristic, Characteristic>();
        private TaskCompletionSource<bool> _discovered;
        private bool _ended;

        public Connection(IPeripheral peripheral, OperationQueue queue)
        {
            Peripheral = peripheral;
            _queue = queue;
        }

        public IPeripheral Peripheral { get; }

        public BluetoothGatt Gatt { get; set; }

        public TaskCompletionSource<bool> Connected { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public bool IsConnected { get; private set; }

        public event EventHandler Disconnected;

        public Task<IService[]> GetServicesAsync()
        {
            return _queue.Enqueue(async () =>
            {
                _discovered = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                if (!Gatt.DiscoverServices())
                    throw new InvalidOperationException("Not connected");
                await _discovered.Task.ConfigureAwait(false);
                lock (_characteristics)
                {
                    return Gatt.Services.Select(s => (IService)new Service(new ServiceUuid(Guid.Parse(s.Uuid.ToString())),
                        s.Characteristics.Select(c => _characteristics[c] = new Characteristic(this, c)).ToArray())).ToArray();
                }
            });
        }

        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            if (newState == ProfileState.Connected)
            {
                IsConnected = true;
                Connected.TrySetResult(true);
                return;
            }
            IsConnected = false;
            if (Connected.TrySetException(new InvalidOperationException($"The device did not connect ({status})")))
                return;
            _discovered?.TrySetException(new InvalidOperationException("Disconnected"));
            End();
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            if (status == GattStatus.Success)
                _discovered?.TrySetResult(true);
            else
                _discovered?.TrySetException(new InvalidOperationException($"Service discovery failed ({status})"));
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            Characteristic found;
            lock (_characteristics)
                _characteristics.TryGetValue(characteristic, out found);
            found?.Notify(characteristic.GetValue());
        }

        public void Dispose()
        {
            Gatt?.Disconnect();
            Gatt?.Close();
            IsConnected = false;
            End();
        }

        private void End()
        {
            lock (_characteristics)
            {
                if (_ended)
                    return;
                _ended = true;
            }
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        private sealed class Service : IService
        {
            public Service(ServiceUuid uuid, ICharacteristic[] characteristics)
            {
                Uuid = uuid;
                Characteristics = characteristics;
            }

            public ServiceUuid Uuid { get; }

            public ICharacteristic[] Characteristics { get; }
        }

        private sealed class Characteristic : ICharacteristic
        {
            private readonly Connection _connection;
            private readonly BluetoothGattCharacteristic _characteristic;
            private readonly CharacteristicUuid _uuid;
            private readonly List<IObserver<byte[]>> _observers = new List<IObserver<byte[]>>();

            public Characteristic(Connection connection, BluetoothGattCharacteristic characteristic)
            {
                _connection = connection;
                _characteristic = characteristic;
                _uuid = new CharacteristicUuid(Guid.Parse(characteristic.Uuid.ToString()));
            }

            public ref readonly CharacteristicUuid Uuid => ref _uuid;

            public CharacteristicProperties Properties => (CharacteristicProperties)(int)_characteristic.Properties;

            /// <summary>
            /// Reads and both kinds of write throw NotSupportedException in this stub, unlike the
            /// triaxis library, which carries them out on the peripheral's GATT characteristic.
            /// </summary>
            public Task<byte[]> ReadAsync() => throw new NotSupportedException("The Android stand-in reads no characteristics");

            public Task WriteAsync(params byte[] data) => throw new NotSupportedException("The Android stand-in writes no characteristics");

            public Task WriteWithoutResponseAsync(params byte[] data) => throw new NotSupportedException("The Android stand-in writes no characteristics");

            /// <summary>
            /// Notifications are on while anyone is subscribed.
            /// </summary>
            public IObservable<byte[]> Notifications()
            {
                return Observable.Create<byte[]>(observer =>
                {
                    lock (_observers)
                    {
                        _observers.Add(observer);
                        if (_observers.Count == 1)
                            _connection.Gatt.SetCharacteristicNotification(_characteristic, true);
                    }
                    return () =>
                    {
                        lock (_observers)
                        {
                            if (_observers.Remove(observer) && _observers.Count == 0)
                                _connection.Gatt.SetCharacteristicNotification(_characteristic, false);
                        }
                    };
                });
            }

            internal void Notify(byte[] value)
            {
                IObserver<byte[]>[] observers;
                lock (_observers)
                    observers = _observers.ToArray();
                foreach (var observer in observers)
                    observer.OnNext(value);
            }
        }
    }
}
