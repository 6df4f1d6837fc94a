// Stand-in for Android's BluetoothDevice: a remote device, equal to another with the same address (as
// on Android), and the broadcasts about devices. ConnectGatt opens a GATT connection (BluetoothGatt) to a device of
// StandIn.BluetoothLEDevices.
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        internal BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid)
        {
            return new BluetoothSocket(this, uuid.ToString());
        }

        public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            gatt.Connect();
            return gatt;
        }

        public override bool Equals(object obj) => obj is BluetoothDevice other && other.Address == Address;

        public override int GetHashCode() => Address?.GetHashCode() ?? 0;
    }
}
