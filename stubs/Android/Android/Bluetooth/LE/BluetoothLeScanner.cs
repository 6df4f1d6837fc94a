// Stand-in for Android's Bluetooth LE scanning (BluetoothLeScanner, ScanCallback, ScanResult, ScanRecord): while a
// scan runs, each device that StandIn.BluetoothLEDevices has advertising is reported to the callback every
// StandIn.BluetoothLEScanInterval, on a thread of the scan.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
        }
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, int rssi, ScanRecord record)
        {
            Device = device;
            Rssi = rssi;
            ScanRecord = record;
            // Nanoseconds of the wall clock (DateTime ticks are 100 ns each), unlike Android,
            // which counts this timestamp from boot.
            TimestampNanos = DateTime.UtcNow.Ticks * 100;
        }

        public BluetoothDevice Device { get; }

        public int Rssi { get; }

        public ScanRecord ScanRecord { get; }

        public long TimestampNanos { get; }
    }

    public sealed class ScanRecord : Java.Lang.Object
    {
        private readonly byte[] _bytes;

        internal ScanRecord(byte[] bytes)
        {
            _bytes = bytes ?? new byte[0];
        }

        public byte[] GetBytes() => (byte[])_bytes.Clone();

        public string DeviceName
        {
            get
            {
                var name = Field(0x09) ?? Field(0x08);
                return name == null ? null : Encoding.UTF8.GetString(name);
            }
        }

        public int TxPowerLevel => Field(0x0A) is byte[] tx && tx.Length > 0 ? (sbyte)tx[0] : int.MinValue;

        /// <summary>
        /// The data after the company id of the manufacturer-specific field of a company; null when absent.
        /// </summary>
        public byte[] GetManufacturerSpecificData(int manufacturerId)
        {
            // Only the first manufacturer-specific field is read, so a second company's data in
            // the same advertisement gives null here; Android finds it by its id.
            var data = Field(0xFF);
            if (data == null || data.Length < 2 || (data[0] | (data[1] << 8)) != manufacturerId)
            {
                return null;
            }
            return data.Skip(2).ToArray();
        }

        private byte[] Field(byte type)
        {
            for (var i = 0; i + 1 < _bytes.Length && _bytes[i] > 0; i += _bytes[i] + 1)
            {
                if (_bytes[i + 1] == type && i + 1 + _bytes[i] <= _bytes.Length)
                {
                    return _bytes.Skip(i + 2).Take(_bytes[i] - 1).ToArray();
                }
            }
            return null;
        }
    }

    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        private readonly object _lock = new object();
        private readonly Dictionary<ScanCallback, CancellationTokenSource> _scans = new Dictionary<ScanCallback, CancellationTokenSource>();

        internal BluetoothLeScanner()
        {
        }

        public void StartScan(ScanCallback callback)
        {
            var scan = new CancellationTokenSource();
            lock (_lock)
            {
                // Starting again with a callback that is already scanning is ignored silently;
                // Android reports SCAN_FAILED_ALREADY_STARTED to the callback.
                if (_scans.ContainsKey(callback))
                {
                    return;
                }
                _scans[callback] = scan;
            }
            Task.Run(() => Scan(callback, scan.Token));
        }

        public void StopScan(ScanCallback callback)
        {
            lock (_lock)
            {
                if (_scans.TryGetValue(callback, out var scan))
                {
                    scan.Cancel();
                    _scans.Remove(callback);
                }
            }
        }

        private async Task Scan(ScanCallback callback, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                List<(string Address, byte[] Advertisement, int Rssi)> devices;
                try
                {
                    devices = StandIn.BluetoothLEDevices?.Advertising()?.ToList() ?? new List<(string, byte[], int)>();
                }
                catch (Exception e)
                {
                    StandIn.Log.WriteLine("E/BluetoothLeScanner: " + e.Message);
                    devices = new List<(string, byte[], int)>();
                }
                foreach (var device in devices)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    var record = new ScanRecord(device.Advertisement);
                    // Results arrive on a thread-pool thread here, not on the main thread where
                    // Android delivers them.
                    callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(new BluetoothDevice(device.Address, record.DeviceName), device.Rssi, record));
                }
                try
                {
                    await Task.Delay(StandIn.BluetoothLEScanInterval, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }
    }
}
