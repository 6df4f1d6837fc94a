// Stand-in for the radio neighbourhood of the device: the Bluetooth devices in range, which a host
// program or a test gives as StandIn.BluetoothDevices (for example simulated gauges). Not an Android
// API.
using System.Collections.Generic;
using System.IO;

namespace Android.Bluetooth
{
    public interface IBluetoothDeviceSource
    {
        /// <summary>
        /// The devices in range now, each an address ("00:11:22:33:44:55") and a name; asked at the
        /// start of every discovery.
        /// </summary>
        IEnumerable<(string Address, string Name)> InRange();

        /// <summary>
        /// Opens a link to a service of a device (an RFCOMM channel; the serial port profile is
        /// 00001101-0000-1000-8000-00805f9b34fb). Reads of the stream give what the device sends, and
        /// what is written goes to the device; the stream ending is the link dropping. Null, or an
        /// exception, when the device does not answer. Called on the thread that connects.
        /// </summary>
        Stream Connect(string address, string serviceUuid);
    }
}
