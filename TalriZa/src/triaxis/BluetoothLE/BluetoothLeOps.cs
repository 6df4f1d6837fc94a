/*
 * Bluetooth LE abstractions: adapter states, scans that yield advertisements as observables,
 * advertisement records read by type byte, characteristic properties as flags with read, write and
 * notification calls, and an internal operation contract run by an OperationQueue.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using triaxis.Monads;

namespace triaxis.BluetoothLE
{
    public enum AdapterState
    {
        Unknown,
        On,
        Off,
        Unsupported,
        Unauthorized,
        Transitioning
    }

    public enum AdvertisementRecord : byte
    {
        CompleteLocalName = 0x09,
        ManufacturerData = 0xff
    }

    /// <summary>
    /// The values are single bits that combine, so Read | Notify is 0x12.
    /// </summary>
    [Flags]
    public enum CharacteristicProperties
    {
        Broadcast = 0x01,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20,
        WriteSigned = 0x40,
        Extended = 0x80
    }

    public interface IAdapter
    {
        AdapterState State { get; }

        IObservable<IAdvertisement> Scan();
        IObservable<IAdvertisement> Scan(params ServiceUuid[] services);
    }

    public interface IAdvertisement
    {
        IPeripheral Peripheral { get; }
        int Rssi { get; }
        int TxPower { get; }
        DateTime Timestamp { get; }
        ServiceUuid[] Services { get; }

        /// <summary>
        /// Indexed by record type, as in advertisement[AdvertisementRecord.CompleteLocalName].
        /// </summary>
        byte[] this[AdvertisementRecord record] { get; }
    }

    public interface IBluetoothLE
    {
        IObservable<IAdapter> WhenAdapterChanges();
    }

    public interface ICharacteristic
    {
        /// <summary>
        /// Returned as ref readonly, so callers cannot assign through it.
        /// </summary>
        ref readonly CharacteristicUuid Uuid { get; }
        CharacteristicProperties Properties { get; }

        Task<byte[]> ReadAsync();
        Task WriteAsync(params byte[] data);
        Task WriteWithoutResponseAsync(params byte[] data);
        IObservable<byte[]> Notifications();
    }

    /// <summary>
    /// An operation exposes its Task, a start delay and a key-value scope; it is started on a queue
    /// and can time out, abort with an exception or be cancelled.
    /// </summary>
    interface IOperation
    {
        Task Task { get; }
        int StartDelay { get; }

        void Start(OperationQueue q);
        void OnTimeout();
        void Abort(Exception e);
        void Cancel();
        IEnumerable<KeyValuePair<string, object>> GetScope();
    }
}
