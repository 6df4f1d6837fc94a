/*
 * Classic Bluetooth contracts: device info with a description and manufacturer id, a service that
 * lists connected devices, connects, disconnects and shows a picker, and a session for byte, block
 * and packet reads and writes.
 */
using TalriZa.MVVM;
using System.Threading.Tasks;

namespace TalriZa.Services
{
    public interface IBluetoothDeviceInfo
    {
        string Description { get; }
        uint ManufactuerId { get; }

        bool IsEqual(IBluetoothDeviceInfo device);
    }

    public interface IBluetoothService
    {
        ObservableCollectionFast<IBluetoothDeviceInfo> Connected { get; }
        bool SupportsDisconnect { get; }

        /// <summary>
        /// Connect returns the session that a gauge driver such as GaugeMTG receives in its
        /// constructor.
        /// </summary>
        IBluetoothSession Connect(IBluetoothDeviceInfo gaugeInfo);
        void Disconnect(IBluetoothDeviceInfo gaugeInfo);

        Task ShowPicker(string contains = null);
    }

    public interface IBluetoothSession
    {
        int BytesAvailable { get; }
        int PacketsAvailable { get; }
        bool IsConnected { get; }

        void FlushReadBuffer();

        byte ReadByte();
        byte[] ReadData(int bytesToRead);

        void WriteByte(byte data);
        void WriteData(byte[] data);
        void WriteData(byte[] data, int start, int length);

        byte[] ReadPacket();
    }
}
