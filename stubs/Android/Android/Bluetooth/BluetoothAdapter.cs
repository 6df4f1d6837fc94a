// Stand-in for Android's BluetoothAdapter: discovery reports each device of StandIn.BluetoothDevices
// (ACTION_FOUND) and, StandIn.BluetoothDiscoveryTime later or when cancelled, that it has finished
// (ACTION_DISCOVERY_FINISHED), as broadcasts. Its BluetoothLeScanner scans StandIn.BluetoothLEDevices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";

        private readonly object _lock = new object();
        private CancellationTokenSource _discovery;

        private BluetoothAdapter()
        {
        }

        /// <summary>
        /// Never null in this stub; on Android DefaultAdapter is null on a device without
        /// Bluetooth.
        /// </summary>
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public Android.Bluetooth.LE.BluetoothLeScanner BluetoothLeScanner { get; } = new Android.Bluetooth.LE.BluetoothLeScanner();

        /// <summary>
        /// Always returns true and sends no ACTION_DISCOVERY_STARTED broadcast, whereas Android
        /// returns false when discovery cannot start, as with Bluetooth off, and broadcasts when it
        /// starts.
        /// </summary>
        public bool StartDiscovery()
        {
            var discovery = new CancellationTokenSource();
            lock (_lock)
            {
                _discovery?.Cancel();
                _discovery = discovery;
            }
            Task.Run(() => Discover(discovery));
            return true;
        }

        public bool CancelDiscovery()
        {
            lock (_lock)
            {
                if (_discovery == null)
                {
                    return true;
                }
                _discovery.Cancel();
                _discovery = null;
            }
            Broadcasts.Send(new Intent(ActionDiscoveryFinished));
            return true;
        }

        private async Task Discover(CancellationTokenSource discovery)
        {
            List<(string Address, string Name)> devices;
            try
            {
                devices = StandIn.BluetoothDevices?.InRange()?.ToList() ?? new List<(string Address, string Name)>();
            }
            catch (Exception e)
            {
                StandIn.Log.WriteLine("E/BluetoothAdapter: " + e.Message);
                devices = new List<(string Address, string Name)>();
            }
            foreach (var device in devices)
            {
                if (discovery.IsCancellationRequested)
                {
                    return;
                }
                var found = new Intent(BluetoothDevice.ActionFound);
                found.PutExtra(BluetoothDevice.ExtraDevice, new BluetoothDevice(device.Address, device.Name));
                Broadcasts.Send(found);
            }
            try
            {
                await Task.Delay(StandIn.BluetoothDiscoveryTime, discovery.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            lock (_lock)
            {
                if (_discovery != discovery)
                {
                    return;
                }
                _discovery = null;
            }
            Broadcasts.Send(new Intent(ActionDiscoveryFinished));
        }
    }
}
