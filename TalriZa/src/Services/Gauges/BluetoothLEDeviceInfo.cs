using System;
using Galtadex.Mobile;

namespace TalriZa.Services.Gauges
{
    /// <summary>
    /// A BLE link to a gauge: packets arrive as notifications (PacketsAvailable / ReadPacket), and
    /// Close drops the connection.
    /// </summary>
    public interface IBluetoothLESession : IBluetoothSession
    {
        void Close();
    }

    /// <summary>
    /// A BLE gauge found by IBluetoothLEService. Session stays null until the service has connected
    /// to it; the device is then added to IBluetoothService.Connected, whose Connect returns this
    /// session and whose Disconnect closes it.
    /// </summary>
    public class BluetoothLEDeviceInfo : IBluetoothDeviceInfo
    {
        public BluetoothLEDeviceInfo(string address, string description, uint manufacturerId)
        {
            Address = address ?? "";
            Description = description ?? "";
            ManufactuerId = manufacturerId;
        }

        /// <summary>
        /// The platform's identifier of the peripheral (its MAC address or UUID).
        /// </summary>
        public string Address { get; }

        public string Description { get; }

        public uint ManufactuerId { get; }

        public IBluetoothLESession Session { get; set; }

        /// <summary>
        /// The name the picker lists: the description as the gauge type that claims the device
        /// writes it, or the description itself when no type does.
        /// </summary>
        public string CustomDescription =>
            FreshIOC.Container.Resolve<IGaugeTypeService>().FindFirstGaugeType(Description, ManufactuerId)?.GetCustomDescription(Description) ?? Description;

        /// <summary>
        /// Only another BLE device with the same address matches; a classic device never does.
        /// </summary>
        public bool IsEqual(IBluetoothDeviceInfo device)
        {
            return device is BluetoothLEDeviceInfo other && string.Equals(other.Address, Address, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
