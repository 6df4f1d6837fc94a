/*
 * Defines a gauge kind: IsGauge tests a device's description and manufacturer id, and Open builds
 * its gauge. GetCustomDescription returns its input unchanged unless an implementation overrides
 * it.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
  public interface IGaugeType
  {
    string Description {get;}
    string Icon {get;}
    IList<Type> SupportedLiveBatches {get;}
    bool IsGauge(string description, uint manufacturerId);
    IGauge Open(IBluetoothService bluetoothService, IModelService modelService,IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService);
    public string GetCustomDescription(string description)
    {
      return description;
    }
  }
}
