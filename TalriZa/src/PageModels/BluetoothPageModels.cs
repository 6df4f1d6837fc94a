/*
 * Lets the user pick how to connect a gauge and, for Bluetooth LE, which device. The type popup
 * keeps an optional gauge id: the classic path closes the popup and asks IBluetoothService for its
 * picker, and the other closes it and opens the LE picker popup with the same id. The LE picker
 * requests Bluetooth permissions on open, subscribes to the service's discovered-device collection
 * and starts discovery. It mirrors additions, removals and resets into its own Devices list,
 * filtered by gauge id, and on close it unsubscribes and stops discovery. Choosing a device stops
 * discovery, waits a second, connects and closes the popup; a failure is logged and discovery
 * restarts.
 */
using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.MVVM;
using TalriZa.Services;
using TalriZa.Services.Gauges;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Parameter for the Bluetooth LE picker page
    /// </summary>
    public class BluetoothLEPickerPageModelParameter
    {
        /// <summary>
        /// A null gaugeId means the device list is not filtered.
        /// </summary>
        public BluetoothLEPickerPageModelParameter(string gaugeId = null)
        {
            GaugeId = gaugeId;
        }

        public string GaugeId { get; }
    }

    /// <summary>
    /// View model for the Bluetooth LE picker page
    /// </summary>
    public class BluetoothLEPickerPageModel : FreshBasePageModel<BluetoothLEPickerPageModelParameter>
    {

        private IBluetoothLEService _bluetoothService;
        private IApplicationInfoService _applicationInfoService;

        /// <summary>
        /// Constructor
        /// </summary>
        public BluetoothLEPickerPageModel(IBluetoothLEService bluetoothService, IApplicationInfoService applicationInfoService)
        {
            _bluetoothService = bluetoothService;
            _applicationInfoService = applicationInfoService;
        }

        /// <summary>
        /// Filtered copy of the service's discovered devices, kept in step by
        /// DiscoveredLEDevices_CollectionChanged.
        /// </summary>
        public ObservableCollectionFast<BluetoothLEDeviceInfo> Devices { get; } = new ObservableCollectionFast<BluetoothLEDeviceInfo>();

        public IRelayCommand<BluetoothLEDeviceInfo> DeviceSelectedCommand
        {
            get
            {
                return AddAsyncCommand<BluetoothLEDeviceInfo>(
                    execute: async (listitem) =>
                    {
                        // The finally clears ShowBusy whether Connect succeeds or throws.
                        ShowBusy = true;
                        try
                        {
                            // Discovery is stopped and one second passes before Connect, and the
                            // popup closes only if Connect completes without throwing.
                            _bluetoothService.StopLEDiscovery();
                            await Task.Delay(1000);
                            await _bluetoothService.Connect(listitem);

                            await CoreMethods.PopPopup();
                        }
                        catch (Exception ex)
                        {
                            // On failure the popup stays open and discovery starts again, so the
                            // list can fill again.
                            LogHelper.Log(ex.ToString());
                            _bluetoothService.StartLEDiscovery();
                        }
                        finally
                        {
                            ShowBusy = false;
                        }
                    },
                    canExecute: (listitem) =>
                    {
                        return IsProcessingInput;
                    },
                    name: "DeviceSelectedCommand"
                );
            }
        }

        public BluetoothLEDeviceInfo SelectedDevice
        {
            get
            {
                // do not select by default
                return null;
            }
            set
            {
                // The getter always returns null, so any non-null value passes this check and
                // starts a connection.
                if (object.Equals(SelectedDevice, value))
                    return;
                if (value != null)
                    DeviceSelectedCommand.Execute(value);
                RaisePropertyChanged(nameof(SelectedDevice));
            }
        }

        public IRelayCommand CancelCommand
        {
            get
            {
                return AddAsyncCommand(
                    execute: async () =>
                    {
                        await CoreMethods.PopPopup();
                    },
                    canExecute: () =>
                    {
                        return IsProcessingInput;
                    },
                    name: "CancelCommand"
                );
            }
        }

        private string _gaugeId;

        public string GaugeId
        {
            get => _gaugeId;
            private set
            {
                // string.Equals is true for two nulls, so setting null when already null raises
                // nothing.
                if (string.Equals(_gaugeId, value))
                    return;
                _gaugeId = value;
                RaisePropertyChanged(nameof(GaugeId));
            }
        }

        public override void Init(BluetoothLEPickerPageModelParameter parameter)
        {
            base.Init(parameter);

            GaugeId = parameter.GaugeId;
        }

        protected async override Task Opened()
        {
            await base.Opened();

            // Discovery is set up only after this permission request has completed.
            await _applicationInfoService.RequestBluetoothPermissions();

            // Only changes made after this subscription reach Devices, because devices already in
            // the service collection are not copied over.
            _bluetoothService.DiscoveredLEDevices.CollectionChanged += DiscoveredLEDevices_CollectionChanged;

            _bluetoothService.StartLEDiscovery();
        }

        private void DiscoveredLEDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Reset are handled, so Replace and Move leave Devices unchanged.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // string.Contains is case-sensitive: with GaugeId "12", a description "Unit 1234"
                // is kept and "Unit 21" is dropped, and a null GaugeId keeps every device.
                this.Devices.AddRange(e.NewItems.Cast<BluetoothLEDeviceInfo>().Where(x => GaugeId == null || x.Description.Contains(GaugeId)));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removal is not filtered: any listed device that is present is removed, and
                // devices that were never added simply match nothing.
                Devices.RemoveAll(x => e.OldItems.Contains(x));
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // If the Reset carries items, Devices is replaced with the filtered set; otherwise
                // it is emptied.
                if (e.NewItems != null)
                    Devices.Reset(e.NewItems.Cast<BluetoothLEDeviceInfo>().Where(x => GaugeId == null || x.Description.Contains(GaugeId)));
                else
                    Devices.Clear();
            }
        }

        protected async override Task Closed()
        {
            // Unsubscribes before stopping discovery, so later collection events no longer update
            // this page.
            _bluetoothService.DiscoveredLEDevices.CollectionChanged -= DiscoveredLEDevices_CollectionChanged;

            _bluetoothService.StopLEDiscovery();

            await base.Closed();
        }
    }

    /// <summary>
    /// A null gaugeId lets both pickers show every device.
    /// </summary>
    public class BluetoothTypePopupPageModelParameter
    {
        public BluetoothTypePopupPageModelParameter(string gaugeId = null)
        {
            GaugeId = gaugeId;
        }

        public string GaugeId { get; }
    }

    /// <summary>
    /// View model for the Bluetooth Type Popup page
    /// </summary>
    public class BluetoothTypePopupPageModel : FreshBasePageModel<BluetoothTypePopupPageModelParameter>
    {
        private IBluetoothService _bluetoothService;

        public BluetoothTypePopupPageModel(IBluetoothService bluetoothService)
        {
            _bluetoothService = bluetoothService;
        }

        public IRelayCommand BluetoothClassicCommand
        {
            get
            {
                return AddAsyncCommand(
                    execute: async () =>
                    {
                        // This popup closes first, then the classic picker is shown with the same
                        // GaugeId.
                        await CoreMethods.PopPopup();
                        await _bluetoothService.ShowPicker(GaugeId);
                    },
                    canExecute: () =>
                    {
                        return IsProcessingInput;
                    },
                    name: "BluetoothClassicCommand"
                );
            }
        }

        public IRelayCommand BluetoothFiveCommand
        {
            get
            {
                return AddAsyncCommand(
                    execute: async () =>
                    {
                        await CoreMethods.PopPopup();
                        // Passing GaugeId on makes the LE picker filter its list by description.
                        await CoreMethods.PopupPageModel<BluetoothLEPickerPageModel, BluetoothLEPickerPageModelParameter>(new BluetoothLEPickerPageModelParameter(GaugeId));
                    },
                    canExecute: () =>
                    {
                        return IsProcessingInput;
                    },
                    name: "BluetoothFiveCommand"
                );
            }
        }

        private string _gaugeId;

        public string GaugeId
        {
            get => _gaugeId;
            private set
            {
                if (string.Equals(_gaugeId, value))
                    return;
                _gaugeId = value;
                RaisePropertyChanged(nameof(GaugeId));
            }
        }

        public override void Init(BluetoothTypePopupPageModelParameter parameter)
        {
            base.Init(parameter);

            GaugeId = parameter.GaugeId;
        }
    }
}
