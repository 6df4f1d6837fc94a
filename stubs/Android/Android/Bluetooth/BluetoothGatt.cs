// Stand-in for Android's GATT client (BluetoothGatt, BluetoothGattCallback, BluetoothGattService,
// BluetoothGattCharacteristic and their enums): a connection to a device of StandIn.BluetoothLEDevices. Connecting,
// discovering services and the link dropping report to the callback on a thread of the connection, as on Android;
// notifications are turned on by SetCharacteristicNotification alone (the stand-in needs no CCCD write).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Java.Util;

namespace Android.Bluetooth
{
    public enum GattStatus
    {
        Success = 0,
        Failure = 257
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    /// <summary>
    /// Android's characteristic properties also include signed write (0x40) and extended properties
    /// (0x80), which this enum lacks, so those bits have no name here.
    /// </summary>
    [Flags]
    public enum GattProperty
    {
        Broadcast = 0x01,
        Read = 0x02,
        WriteNoResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
        }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }
    }

    public sealed class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(UUID uuid, IList<BluetoothGattCharacteristic> characteristics)
        {
            Uuid = uuid;
            Characteristics = characteristics;
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; }
    }

    /// <summary>
    /// Unlike Android's class, this characteristic carries no descriptors, so there is no client
    /// characteristic configuration descriptor to read or write.
    /// </summary>
    public sealed class BluetoothGattCharacteristic : Java.Lang.Object
    {
        private byte[] _value;

        internal BluetoothGattCharacteristic(UUID uuid, GattProperty properties)
        {
            Uuid = uuid;
            Properties = properties;
        }

        public UUID Uuid { get; }

        public GattProperty Properties { get; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }
    }

    public sealed class BluetoothGatt : Java.Lang.Object
    {
        private readonly BluetoothDevice _device;
        private readonly BluetoothGattCallback _callback;
        private readonly object _lock = new object();
        private IGattLink _link;
        private bool _closed;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            _device = device;
            _callback = callback;
        }

        public BluetoothDevice Device => _device;

        public IList<BluetoothGattService> Services { get; private set; } = new List<BluetoothGattService>();

        internal void Connect()
        {
            Task.Run(() =>
            {
                IGattLink link = null;
                try
                {
                    link = StandIn.BluetoothLEDevices?.ConnectGatt(_device.Address, LinkLost);
                }
                catch (Exception e)
                {
                    StandIn.Log.WriteLine("E/BluetoothGatt: " + e.Message);
                }
                lock (_lock)
                {
                    if (_closed)
                    {
                        link?.Close();
                        return;
                    }
                    _link = link;
                }
                _callback.OnConnectionStateChange(this, link == null ? GattStatus.Failure : GattStatus.Success, link == null ? ProfileState.Disconnected : ProfileState.Connected);
            });
        }

        public bool DiscoverServices()
        {
            var link = _link;
            if (link == null)
            {
                return false;
            }
            Task.Run(() =>
            {
                Services = link.Characteristics
                    .GroupBy(c => c.Service, StringComparer.OrdinalIgnoreCase)
                    .Select(g => new BluetoothGattService(UUID.FromString(g.Key), g.Select(c => new BluetoothGattCharacteristic(UUID.FromString(c.Characteristic), (GattProperty)c.Properties)).ToList()))
                    .ToList();
                _callback.OnServicesDiscovered(this, GattStatus.Success);
            });
            return true;
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            var link = _link;
            if (link == null)
            {
                return false;
            }
            link.Notify(characteristic.Uuid.ToString(), enable ? value =>
            {
                characteristic.SetValue(value);
                _callback.OnCharacteristicChanged(this, characteristic);
            } : (Action<byte[]>)null);
            return true;
        }

        /// <summary>
        /// Ends the connection; the callback hears Disconnected.
        /// </summary>
        public void Disconnect()
        {
            IGattLink link;
            lock (_lock)
            {
                link = _link;
                _link = null;
            }
            if (link != null)
            {
                link.Close();
                Task.Run(() => _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
            }
        }

        public void Close()
        {
            IGattLink link;
            lock (_lock)
            {
                _closed = true;
                link = _link;
                _link = null;
            }
            link?.Close();
        }

        private void LinkLost()
        {
            lock (_lock)
            {
                if (_link == null)
                {
                    return;
                }
                _link = null;
            }
            _callback.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected);
        }
    }
}
