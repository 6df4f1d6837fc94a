/*
 * Scans for supported gauges over classic Bluetooth, lets the user pick one in a dialog, and keeps
 * a serial socket session to each chosen gauge. ShowPicker asks for permissions on Android M and
 * later, then registers a Receiver that fills the static list adapter from discovery broadcasts.
 * It shows the dialog, starts discovery, and waits on a TaskCompletionSource that a list click,
 * Cancel or a dismissal completes. A click starts a BluetoothSession thread, whose Connected and
 * Disconnected events add or remove a BluetoothDeviceInfo in Connected on the main thread.
 * DisconnectReceiver, registered in the constructor, turns ACL disconnect broadcasts into
 * Disconnect(address), which clears the session's IsConnected so its read loop ends.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Widget;
using TalriZa.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using BluetoothDevice = Android.Bluetooth.BluetoothDevice;

namespace TalriZa.Droid.Services
{
	/// <summary>
	/// Maps the Java default locale to a .NET CultureInfo, trying the full locale, then the bare
	/// language, then "en".
	/// </summary>
	public class Localize : Galtadex.Mobile.ILocalize
	{
		public System.Globalization.CultureInfo GetCurrentCultureInfo()
		{
			// Java writes locales with underscores, e.g. "en_US", which becomes the .NET form
			// "en-US".
			var netLanguage = Java.Util.Locale.Default.ToString().Replace("_", "-");
			System.Globalization.CultureInfo ci = null;
			try
			{
				// The constructor throws for names .NET does not recognise; the empty catch leaves
				// ci null so the next fallback runs.
				ci = new System.Globalization.CultureInfo(netLanguage);
			}
			catch
			{
			}

			if (ci == null)
			{
				try
				{
					ci = new System.Globalization.CultureInfo(Java.Util.Locale.Default.Language);
				}
				catch
				{
				}
			}

			if (ci == null)
			{
				ci = new System.Globalization.CultureInfo("en");
			}

			return ci;
		}
	}

    public class BluetoothDeviceInfo : TalriZa.Services.IBluetoothDeviceInfo
    {
        string _address;
        string _description;
        BluetoothSession _session;

        public BluetoothDeviceInfo(BluetoothSession session, string address, string description)
        {
            _session = session;
            _address = address;
            _description = description;
        }

        public string Address => _address;

        public string Description => _description;

        public uint ManufactuerId { get; set; }

        public BluetoothSession Session => _session;

        /// <summary>
        /// Only another BluetoothDeviceInfo with the same address counts as equal, so a BLE device
        /// info never matches one of these.
        /// </summary>
        public bool IsEqual(TalriZa.Services.IBluetoothDeviceInfo device)
        {
            return device is BluetoothDeviceInfo && ((BluetoothDeviceInfo)device).Address == Address;
        }
    }

    public class BluetoothService : TalriZa.Services.IBluetoothService, IDisposable
    {
        /// <summary>
        /// Static and shared with the nested Receiver, which restarts discovery through it; null
        /// when the device has no Bluetooth adapter, in which case ShowPicker shows nothing.
        /// </summary>
        static BluetoothAdapter _btAdapter = BluetoothAdapter.DefaultAdapter;

        /// <summary>
        /// Device name prefixes of the supported gauges
        /// </summary>
        static string[] _prefixes = new string[] { "E-", "Galtadex", "GALTADEX-" };

        /// <summary>
        /// Static so the nested Receiver can add and remove devices; a new adaptor replaces it on
        /// each ShowPicker call.
        /// </summary>
        static BluetoothDevicesAdaptor _listViewAdaptor;
        AlertDialog _dialog;
        Receiver _receiver;
        DisconnectReceiver _disconnectReceiver;
        /// <summary>
        /// Non-null while a picker is running; ShowPicker returns at once while it is set.
        /// </summary>
        TaskCompletionSource<bool> _tcs;
        bool disposedValue;

        TalriZa.Services.IApplicationInfoService _applicationInfoService;

        /// <summary>
        /// Changed only inside main-thread callbacks from the session events, so UI bindings see
        /// changes on the main thread.
        /// </summary>
        public ObservableCollectionFast<TalriZa.Services.IBluetoothDeviceInfo> Connected { get; }
        = new ObservableCollectionFast<TalriZa.Services.IBluetoothDeviceInfo>();

        public BluetoothService(TalriZa.Services.IApplicationInfoService applicationInfoService)
        {
            _applicationInfoService = applicationInfoService;

            _disconnectReceiver = new DisconnectReceiver(this);

            // Forms.Context must be a MainActivity here; otherwise the as-cast yields null and
            // RegisterReceiver throws.
            var mainActivity = Xamarin.Forms.Forms.Context as MainActivity;
            var Filter = new IntentFilter();
            Filter.AddAction("android.bluetooth.device.action.ACL_DISCONNECTED");
            mainActivity.RegisterReceiver(_disconnectReceiver, Filter);
        }

        public bool SupportsDisconnect => true;

        public TalriZa.Services.IBluetoothSession Connect(TalriZa.Services.IBluetoothDeviceInfo gaugeInfo)
        {
            // Returns the existing session for a device already connected rather than opening one,
            // or null if it is not in Connected. SingleOrDefault throws on two matches; the
            // Connected handler in ShowPicker only adds an address not already present.
            var item = Connected.Where(x => x.IsEqual(gaugeInfo)).SingleOrDefault();
            if (item is BluetoothDeviceInfo)
                return ((BluetoothDeviceInfo)item).Session;
            if (item is TalriZa.Services.Gauges.BluetoothLEDeviceInfo)
                return (item as TalriZa.Services.Gauges.BluetoothLEDeviceInfo).Session;
            return null;
        }

        public void Disconnect(TalriZa.Services.IBluetoothDeviceInfo gaugeInfo)
        {
            // For a classic session, clearing IsConnected makes Run leave its loop, close the
            // socket and raise Disconnected, which removes the entry from Connected. BLE sessions
            // are closed directly.
            if (gaugeInfo is BluetoothDeviceInfo)
                ((BluetoothDeviceInfo)gaugeInfo).Session.IsConnected = false;
            else if (gaugeInfo is TalriZa.Services.Gauges.BluetoothLEDeviceInfo)
                (gaugeInfo as TalriZa.Services.Gauges.BluetoothLEDeviceInfo).Session.Close();
        }

        public void Disconnect(string address)
        {
            // Called from DisconnectReceiver; an address with no classic entry in Connected is
            // ignored.
            var info = Connected.Where(x => (x as BluetoothDeviceInfo)?.Address == address).SingleOrDefault()
                as BluetoothDeviceInfo;
            if (info != null)
            {
                info.Session.IsConnected = false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public async Task ShowPicker(string contains = null)
        {
            if (_tcs != null)
                return; // Pre-existing tcs - function already running

            // Set before the first await, so a second call made while permissions are being
            // requested also returns early.
            _tcs = new TaskCompletionSource<bool>();

            var formsActivity = Xamarin.Forms.Forms.Context as MainActivity;

            var granted = true;
            // Runtime permission requests exist only from API 23 on; earlier versions grant
            // permissions at install, so granted stays true.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                granted = await _applicationInfoService.RequestBluetoothPermissions();
            }

            if (granted)
            {
                if (_btAdapter != null)
                {
                    var listView = new Android.Widget.ListView(Xamarin.Forms.Forms.Context);

                    _listViewAdaptor = new BluetoothDevicesAdaptor(Xamarin.Forms.Forms.Context as Activity);
                    listView.Adapter = _listViewAdaptor;

                    // A new receiver per picker, so the list of seen devices and the name filter
                    // start fresh each time.
                    _receiver = new Receiver(contains);
                    var Filter = new IntentFilter();
                    Filter.AddAction(BluetoothDevice.ActionFound);
                    Filter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);

                    formsActivity.RegisterReceiver(_receiver, Filter);

                    listView.ChoiceMode = ChoiceMode.Single;

                    listView.ItemClick += (s, e) =>
                    {
                        // Ignores clicks once the dialog is gone or the task has been completed.
                        if (_dialog != null && _tcs != null)
                        {
                            var device = _listViewAdaptor.GetBluetoothDevice(e.Position);

                            // The session is a Java thread and connects inside Run, so the click
                            // handler does not wait for the socket.
                            var session = new TalriZa.Droid.Services.BluetoothSession(device);

                            // Raised on the session thread, so the handler moves to the main
                            // thread before touching Connected.
                            session.Connected += (sender, ee) =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var info = Connected.Where(x => (x as BluetoothDeviceInfo)?.Address == device.Address)
                                        .SingleOrDefault();

                                    // Skips the add when the address is already listed, keeping at
                                    // most one entry per address.
                                    if (info == null)
                                        Connected.Add(new BluetoothDeviceInfo(session, device.Address, device.Name));
                                });
                            };
                            session.Disconnected += (sender, ee) =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var info = Connected.Where(x => (x as BluetoothDeviceInfo)?.Address == device.Address)
                                        .SingleOrDefault();
                                    if (info != null)
                                        Connected.Remove(info);
                                });
                            };

                            session.Start();

                            // After this, later Cancel or dismiss callbacks cannot turn the result
                            // into false, because TrySetResult on a completed task does nothing.
                            _tcs.TrySetResult(true);

                            _dialog.Hide();
                            _dialog = null; // Dialog is gone - can show a new one again
                        }
                    };

                    var layout = new Android.Widget.LinearLayout(Xamarin.Forms.Forms.Context)
                    {
                        Orientation = Android.Widget.Orientation.Vertical
                    };
                    layout.AddView(listView);


                    Android.Util.DisplayMetrics dm = Xamarin.Forms.Forms.Context.Resources.DisplayMetrics;
                    // 200 units scaled by vertical dpi over 160, e.g. Ydpi 320 gives 200 × 2 = 400
                    // pixels for the list height.
                    var height = (int)Math.Round(200f * (dm.Ydpi / 160f));
                    var paramz = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, height);
                    listView.LayoutParameters = paramz;

                    var builder = new AlertDialog.Builder(Xamarin.Forms.Forms.Context);
                    builder.SetView(layout);
                    builder.SetTitle(TalriZa.Portable.AppResources.SelectABluetoothDevice);
                    builder.SetNegativeButton(Android.Resource.String.Cancel, (s, a) =>
                    {
                        // If the user cancels - just end the task with false
                        if (_tcs != null)
                            _tcs.TrySetResult(false);
                    });
                    // Fires on every dismissal, including the one after the Cancel button;
                    // TrySetResult makes the repeat harmless.
                    builder.SetOnDismissListener(new OnDismissListener(() =>
                    {
                        // If the user cancels - just end the task with false
                        if (_tcs != null)
                            _tcs.TrySetResult(false);
                    }));

                    _dialog = builder.Create();
                    _dialog.Show();

                    // Receiver restarts discovery each time a cycle finishes, so scanning goes on
                    // until the task completes.
                    _btAdapter.StartDiscovery();

                    await _tcs.Task;

                    // Once a choice or cancel is made, discovery is stopped and the found/finished
                    // receiver is removed.
                    _btAdapter.CancelDiscovery();

                    formsActivity.UnregisterReceiver(_receiver);
                }
            }
            // Reached also when permission is denied or there is no adapter, so a later call can
            // open a picker again.
            _tcs = null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Used to see when the user dismissed the sheet without choosing something else
        /// </summary>
        private sealed class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
        {
            private readonly Action _action;

            public OnDismissListener(Action action)
            {
                _action = action;
            }

            /// <summary>
            /// Runs the stored callback on any dismissal, whichever dialog reports it.
            /// </summary>
            public void OnDismiss(IDialogInterface dialog)
            {
                _action();
            }
        }

        /// <summary>
        /// Devices adapter for list view item add /remove
        /// </summary>
        public class BluetoothDevicesAdaptor : BaseAdapter<string>
        {
            private Activity _context;
            /// <summary>
            /// Kept in discovery order; list positions index straight into this list.
            /// </summary>
            List<Android.Bluetooth.BluetoothDevice> _devices = new List<Android.Bluetooth.BluetoothDevice>();

            public BluetoothDevicesAdaptor(Activity context)
            {
                _context = context;
            }

            public override int Count
            {
                get
                {
                    return _devices.Count;
                }
            }

            /// <summary>
            /// Device names in this list are never null, because Receiver only adds devices whose
            /// name starts with a supported prefix.
            /// </summary>
            public override string this[int position]
            {
                get
                {
                    return _devices[position].Name;
                }
            }

            public void Add(Android.Bluetooth.BluetoothDevice device)
            {
                _devices.Add(device);
                NotifyDataSetChanged();
            }

            public Android.Bluetooth.BluetoothDevice GetBluetoothDevice(int position)
            {
                return _devices[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
            {
                // ListView passes a recycled row in convertView when it has one; SimpleListItem1
                // holds a single TextView with id Text1.
                var view = convertView ?? _context.LayoutInflater.Inflate(
                           Android.Resource.Layout.SimpleListItem1, null);

                view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = _devices[position].Name;
                return view;
            }

            public bool HasBluetoothDevice(Android.Bluetooth.BluetoothDevice device)
            {
                // Compares by address because repeated discovery broadcasts can deliver different
                // objects for the same device.
                return _devices.Any(x => x.Address == device.Address);
            }

            public void Remove(Android.Bluetooth.BluetoothDevice device)
            {
                // A device not in the list leaves it unchanged, but the change notification is
                // still sent.
                _devices.Remove(device);
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Intent reciever - deal with ACL disconnect event
        /// </summary>
        [BroadcastReceiver]
        public class DisconnectReceiver : BroadcastReceiver
        {
            BluetoothService _service;

            /// <summary>
            /// Android can create the receiver with this constructor; BluetoothService registers
            /// the one that takes a service.
            /// </summary>
            public DisconnectReceiver()
            {
            }

            public DisconnectReceiver(BluetoothService service)
            {
                _service = service;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothDevice.ActionAclDisconnected)
                {
                    var device = intent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as Android.Bluetooth.BluetoothDevice;
                    if (device != null)
                    {
                        // Moves to the main thread because Disconnect reads Connected, which is
                        // changed only there.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _service.Disconnect(device.Address);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Intent reciever - deal with FOUND and DisocveryFinished event
        /// </summary>
        [BroadcastReceiver]
        public class Receiver : BroadcastReceiver
        {
            /// <summary>
            /// Records when each discovered device was last reported, so devices that go away can
            /// be dropped from the list.
            /// </summary>
            class BluetoothDeviceFreshness
            {
                public Android.Bluetooth.BluetoothDevice Device { get; set; }
                public DateTime LastSeen { get; set; }
            }

            /// <summary>
            /// Holds every reported device, supported or not, keyed in practice by address.
            /// </summary>
            List<BluetoothDeviceFreshness> _freshDevices = new List<BluetoothDeviceFreshness>();

            /// <summary>
            /// Optional substring the device name must contain; null accepts every supported name.
            /// </summary>
            string _contains;

            public Receiver()
            {
            }

            public Receiver(string contains)
            {
                _contains = contains;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                var action = intent.Action;
                if (action == BluetoothDevice.ActionFound)
                {
                    // The device is only added if its name starts with a supported prefix: ordinal
                    // and case-sensitive, so "GALTADEX-7" matches but "galtadex-7" does not.
                    var device = (Android.Bluetooth.BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                    bool isSupported = false;
                    foreach (var prefix in _prefixes)
                    {
                        if (device.Name != null && device.Name.StartsWith(prefix, StringComparison.Ordinal))
                        {
                            isSupported = true;
                            break;
                        }
                    }

                    if (isSupported)
                    {
                        // string.Contains is ordinal and case-sensitive, e.g. contains "12" keeps
                        // "E-1234" and drops "E-5678".
                        if (_contains == null || (device.Name != null && device.Name.Contains(_contains)))
                        {
                            // Discovery reports the same device again on every cycle, so already
                            // listed addresses are skipped.
                            if (!_listViewAdaptor.HasBluetoothDevice(device))
                            {
                                _listViewAdaptor.Add(device);
                            }
                        }
                    }

                    // Updated for every reported device, not just supported ones, so the freshness
                    // list can hold more entries than the adapter.
                    var found = _freshDevices.Find(x => x.Device.Address == device.Address);
                    if (found != null)
                        found.LastSeen = DateTime.Now;
                    else
                        _freshDevices.Add(new BluetoothDeviceFreshness() { Device = device, LastSeen = DateTime.Now });
                }
                else if (action == Android.Bluetooth.BluetoothAdapter.ActionDiscoveryFinished)
                {
                    var now = DateTime.Now;
                    // At the end of each discovery cycle, devices not reported for over 30 s are
                    // dropped: last seen 10:00:00, finished 10:00:31 gives 31 > 30, so removed.
                    // ToList copies the matches so _freshDevices can be changed inside the loop.
                    foreach (var d in _freshDevices.Where(x => (now - x.LastSeen).TotalSeconds > 30).ToList())
                    {
                        _listViewAdaptor.Remove(d.Device);
                        _freshDevices.Remove(d);
                    }

                    // We are here because the discovery ended before the user made a choice, so re-start the discovery.
                    _btAdapter.StartDiscovery();
                }
            }
        }
    }

    /// <summary>
    /// Runs on its own Java thread: Run connects the RFCOMM socket, raises Connected, then polls
    /// the input stream one byte at a time into a locked buffer. It stops when IsConnected goes
    /// false or a read fails, then closes the socket and raises Disconnected. Callers take bytes
    /// with ReadData and send with WriteData.
    /// </summary>
    public class BluetoothSession : Java.Lang.Thread, TalriZa.Services.IBluetoothSession
    {
        /// <summary>
        /// Passed to CreateRfcommSocketToServiceRecord; the socket connects to the remote service
        /// registered under this UUID.
        /// </summary>
        private static Java.Util.UUID SerialPortProfileUuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        BluetoothDevice _device;
        Android.Runtime.InputStreamInvoker _inStream;
        System.IO.Stream _outStream;
        BluetoothSocket _socket;

        /// <summary>
        /// Filled by the session thread and drained by callers on other threads; every access takes
        /// lock(this).
        /// </summary>
        List<byte> _readDataBuffer = new List<byte>();

        public BluetoothSession(BluetoothDevice device)
        {
            _device = device;
            // The socket is only created here; the blocking connect happens later in Run.
            _socket = device.CreateRfcommSocketToServiceRecord(SerialPortProfileUuid);

            // The as-cast yields null if the stream is not an InputStreamInvoker; Run reads
            // through its BaseInputStream.
            _inStream = _socket.InputStream as Android.Runtime.InputStreamInvoker;
            _outStream = _socket.OutputStream;
        }

        public event EventHandler<EventArgs> Connected;
        public event EventHandler<EventArgs> Disconnected;

        /// <summary>
        /// Set false from another thread to stop the session: Run checks it once per loop pass.
        /// </summary>
        public bool IsConnected
        {
            get;
            set;
        }

        public int BytesAvailable
        {
            get
            {
                lock (this)
                {
                    return _readDataBuffer.Count;
                }
            }
        }

        public int PacketsAvailable
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Errors from closing are only logged; callers get no exception.
        /// </summary>
        public void Close()
        {
            try
            {
                _socket.Close();
            }
            catch (Java.IO.IOException e)
            {
                Galtadex.Mobile.LogHelper.Log($"Bluetooth Close: {e.Message}");
            }
        }

        /// <summary>
        /// Throws when the buffer is empty, since ReadData(1) then asks for more than is buffered.
        /// </summary>
        public byte ReadByte()
        {
            return ReadData(1)[0];
        }

        /// <summary>
        /// Never blocks: returns the oldest bytes and removes them, e.g. with 5 buffered,
        /// ReadData(3) returns the first three and leaves two. Asking for more than BytesAvailable
        /// throws, so callers check it first.
        /// </summary>
        public byte[] ReadData(int bytesToRead)
        {
            lock (this)
            {
                if (bytesToRead > _readDataBuffer.Count)
                    throw new Exception("Attempted to read more bytes than there is available");

                var byt = _readDataBuffer.GetRange(0, bytesToRead).ToArray();
                _readDataBuffer.RemoveRange(0, bytesToRead);
                return byt;
            }
        }

        public override void Run()
        {
            try
            {
                // Blocks until the remote device accepts or the attempt fails.
                _socket.Connect();
            }
            catch (Java.IO.IOException e)
            {
                // If there was a connection failure attempt to close the socket
                try
                {
                    _socket.Close();
                }
                catch (Java.IO.IOException e2)
                {
                    Galtadex.Mobile.LogHelper.Log($"Bluetooth Connection Failure Close: {e2.Message}");
                }

                Galtadex.Mobile.LogHelper.Log($"Bluetooth Socket Connection: {e.Message}" );
                // On a failed connect neither Connected nor Disconnected is raised, so the device
                // never enters the service's Connected list.
                return;
            }

            Galtadex.Mobile.LogHelper.Log($"Bluetooth Connected: {_device.Address}");

            // Pause a bit after opening the socket for some reason.
            System.Threading.Thread.Sleep(500);

            // Set before the event so handlers and the loop below see the session as connected.
            IsConnected = true;
            Connected?.Invoke(this, new EventArgs()); // Notify connected

            while (IsConnected)
            {
                int available;
                try
                {
                    // Checking Available first means Read below does not block while data is
                    // absent.
                    available = _inStream.BaseInputStream.Available();
                }
                catch (Java.IO.IOException ex)
                {
                    Galtadex.Mobile.LogHelper.Log($"Bluetooth Read: {ex.Message}");
                    break;
                }
                if (available > 0)
                {
                    try
                    {
                        // Read() returns one byte as an int in 0–255.
                        var c = _inStream.BaseInputStream.Read();
                        lock(this)
                        {
                            _readDataBuffer.Add((byte)c);
                        }
                    }
                    catch (Java.IO.IOException ex)
                    {
                        Galtadex.Mobile.LogHelper.Log($"Bluetooth Read: {ex.Message}");
                        break;
                    }
                }
                else
                {
                    // Sleeping 1 ms when nothing is waiting keeps the loop from spinning the CPU.
                    System.Threading.Thread.Sleep(1);
                }
            }

            // The loop can also exit through break after an IOException, so the flag is cleared
            // here as well.
            IsConnected = false;

            // On disconnect attempt to close the socket
            try
            {
                _socket.Close();
            }
            catch (Java.IO.IOException e2)
            {
                Galtadex.Mobile.LogHelper.Log($"Bluetooth Connection Failure Close: {e2.Message}");
            }

            Galtadex.Mobile.LogHelper.Log($"Bluetooth Disconnected: {_device.Address}");
            // Raised on the session thread; the service's handler moves to the main thread itself.
            Disconnected?.Invoke(this, new EventArgs()); // Notify disconnected
        }

        public void WriteByte(byte data)
        {
            WriteData(new byte[] { data });
        }

        public void WriteData(byte[] data)
        {
            WriteData(data, 0, data.Length);
        }

        /// <summary>
        /// Writes bytes to stream
        /// </summary>
        /// <param name="data">Full byte array</param>
        /// <param name="start">Subset start position</param>
        /// <param name="length">Subset of bytes from full array for transmission</param>
        public void WriteData(byte[] data, int start, int length)
        {
            // Shares the read buffer's lock, so writes are serialised with each other and with
            // buffer access.
            lock (this)
            {
                try
                {
                    _outStream.Write(data, start, length);
                }
                catch (Java.IO.IOException e)
                {
                    // Write failures are only logged; callers are not told the bytes were not
                    // sent.
                    Galtadex.Mobile.LogHelper.Log($"Bluetooth Write: {e.Message}");
                }
            }
        }

        public void FlushReadBuffer()
        {
            // Like ReadData, this takes the lock because the reader thread may be adding bytes.
            lock (this)
            {
                _readDataBuffer.Clear();
            }
        }

        public byte[] ReadPacket()
        {
            // Packet reads are not offered by this session; PacketsAvailable always reports 0.
            throw new NotSupportedException();
        }
    }
}
