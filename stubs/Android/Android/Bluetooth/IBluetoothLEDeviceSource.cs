// Stand-in for the radio neighbourhood of the device as Bluetooth LE sees it: the advertising devices in range and
// their GATT servers, which a host program or a test gives as StandIn.BluetoothLEDevices (for example a simulated
// gauge). Not an Android API.
using System;
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public interface IBluetoothLEDeviceSource
    {
        /// <summary>
        /// The devices advertising now: an address, the advertisement's bytes (its AD structures: length, type,
        /// data) and the signal strength. Asked at every scan interval while a scan runs.
        /// </summary>
        IEnumerable<(string Address, byte[] Advertisement, int Rssi)> Advertising();

        /// <summary>
        /// Opens a GATT connection to a device; null, or an exception, when it does not answer. lost is called when
        /// the link drops (not when it is closed). Called on the thread that connects.
        /// </summary>
        IGattLink ConnectGatt(string address, Action lost);
    }

    /// <summary>
    /// One GATT connection as the device serves it.
    /// </summary>
    public interface IGattLink
    {
        /// <summary>
        /// The device's characteristics: their service, their UUID and their property bits (GattProperty).
        /// </summary>
        IEnumerable<(string Service, string Characteristic, int Properties)> Characteristics { get; }

        /// <summary>
        /// Notifications of a characteristic go to received (on the link's thread); null stops them.
        /// </summary>
        void Notify(string characteristic, Action<byte[]> received);

        void Close();
    }
}
