/*
 * Keeps Gauges in step with the Bluetooth service's connected devices. For each connected device,
 * the first registered gauge type that recognises its description and manufacturer id opens a
 * gauge from the shared services. When a device leaves the connected collection, its gauge is
 * removed and disposed. The constructor subscribes to collection changes, then walks the devices
 * already connected. Devices that no type recognises get no gauge.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using TalriZa.Model;
using TalriZa.MVVM;

namespace TalriZa.Services
{
    public class GaugeService : IGaugeService
    {
        private IBluetoothService _bluetoothService;
        private IGaugeTypeService _gaugeTypeService;
        private IModelService _modelService;
        private ICollectTemplateService _collectTemplateService;

        public ObservableCollectionFast<IGauge> Gauges { get; } = new ();

        public GaugeService(IBluetoothService bluetoothService, IGaugeTypeService gaugeTypeService, IModelService modelService, ICollectTemplateService collectTemplateService)
        {
          _bluetoothService = bluetoothService;
          _gaugeTypeService = gaugeTypeService;
          _modelService = modelService;
          _collectTemplateService = collectTemplateService;
          _bluetoothService.Connected.CollectionChanged += HandleBluetoothCollectionChanged;
          foreach (var item in _bluetoothService.Connected)
          {
            var foundType = _gaugeTypeService.FindFirstGaugeType(item.Description,item.ManufactuerId);
            if (foundType != null)
            {
              Gauges.Add(foundType.Open(_bluetoothService, _modelService, item, collectTemplateService));
            }
          }
        }

        private void HandleBluetoothCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
          if (e.NewItems != null)
          {
            foreach (var item in e.NewItems)
            {
              // The cast assumes the connected collection holds only IBluetoothDeviceInfo items;
              // any other item would throw InvalidCastException.
              var bluetoothDevice = (IBluetoothDeviceInfo)item;
              var foundType = _gaugeTypeService.FindFirstGaugeType(bluetoothDevice.Description,bluetoothDevice.ManufactuerId);
              if (foundType != null)
              {
                Gauges.Add(foundType.Open(_bluetoothService,_modelService,bluetoothDevice, _collectTemplateService));
              }
            }
          }
          if (e.OldItems != null)
          {
            foreach (var item in e.OldItems)
            {
              var bluetoothDevice = (IBluetoothDeviceInfo)item;
              // SingleOrDefault expects at most one gauge per device, matched through IsEqual, and
              // throws if two match. A device without a gauge gives null and is skipped.
              var foundGauge = Gauges.Where((x) => x.BluetoothDevice.IsEqual(bluetoothDevice)).SingleOrDefault();
              if (foundGauge != null)
              {
                Gauges.Remove(foundGauge);
                foundGauge.Dispose();
              }
            }
          }
        }
    }
}
