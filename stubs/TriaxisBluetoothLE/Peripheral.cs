// Stands in for the triaxis BluetoothLE library's peripheral and UUID types (IPeripheral, its connection and
// services, ServiceUuid, CharacteristicUuid), with the members the app's BLE service uses.
using System;
using System.Threading.Tasks;

namespace triaxis.BluetoothLE
{
    /// <summary>
    /// A remote device seen in an advertisement.
    /// </summary>
    public interface IPeripheral
    {
        /// <summary>
        /// The platform's identifier of the device (its MAC address on Android).
        /// </summary>
        string Address { get; }

        string Name { get; }

        /// <summary>
        /// Connects; throws when the device does not answer.
        /// </summary>
        Task<IPeripheralConnection> ConnectAsync();
    }

    /// <summary>
    /// An open GATT connection; Dispose disconnects.
    /// </summary>
    public interface IPeripheralConnection : IDisposable
    {
        IPeripheral Peripheral { get; }

        bool IsConnected { get; }

        /// <summary>
        /// Raised once when the link ends, whether dropped or disposed.
        /// </summary>
        event EventHandler Disconnected;

        Task<IService[]> GetServicesAsync();
    }

    public interface IService
    {
        ServiceUuid Uuid { get; }

        ICharacteristic[] Characteristics { get; }
    }

    /// <summary>
    /// A GATT service UUID.
    /// </summary>
    public readonly struct ServiceUuid : IEquatable<ServiceUuid>
    {
        public ServiceUuid(Guid value) => Value = value;

        public Guid Value { get; }

        public static ServiceUuid Parse(string text) => new ServiceUuid(Guid.Parse(text));

        public static implicit operator ServiceUuid(Guid value) => new ServiceUuid(value);

        public bool Equals(ServiceUuid other) => Value == other.Value;

        public override bool Equals(object obj) => obj is ServiceUuid other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString("D");
    }

    /// <summary>
    /// A GATT characteristic UUID.
    /// </summary>
    public readonly struct CharacteristicUuid : IEquatable<CharacteristicUuid>
    {
        public CharacteristicUuid(Guid value) => Value = value;

        public Guid Value { get; }

        public static CharacteristicUuid Parse(string text) => new CharacteristicUuid(Guid.Parse(text));

        public static implicit operator CharacteristicUuid(Guid value) => new CharacteristicUuid(value);

        public bool Equals(CharacteristicUuid other) => Value == other.Value;

        public override bool Equals(object obj) => obj is CharacteristicUuid other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString("D");
    }
}
