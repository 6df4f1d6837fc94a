/*
 * Bluetooth LE discovery: it starts and stops discovery, collects found devices in an observable
 * list, and connects to one through a Task.
 */
using System.Net.Http.Headers;

namespace TalriZa.Services.Gauges
{
    public interface IBluetoothLEService
    {
        TalriZa.MVVM.ObservableCollectionFast<TalriZa.Services.Gauges.BluetoothLEDeviceInfo> DiscoveredLEDevices { get; }

        System.Threading.Tasks.Task Connect(TalriZa.Services.Gauges.BluetoothLEDeviceInfo device);
        void StartLEDiscovery();
        void StopLEDiscovery();
    }
}
