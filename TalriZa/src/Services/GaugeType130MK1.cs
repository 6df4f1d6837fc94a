/*
 * Describes the 130MK1 gauge model. It recognises a device by a description prefix, lists surface
 * cleanliness as its one live batch type, and opens a connection wrapped in a Gauge130MK1.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services;

public class GaugeType130MK1 : IGaugeType
{
    public GaugeType130MK1()
    {
    }

    public string Description => "Galtadex 130MK1";
    public string Icon => "Gauge130.png";

    /// <summary>
    /// A new array is built on each read.
    /// </summary>
    public IList<Type> SupportedLiveBatches => new[]
    {
        typeof(SurfaceCleanlinessBatch)
    };

    public bool IsGauge(string description, uint manufacturerId)
    {
        // The InvariantCulture comparison is case-sensitive, so a lowercase prefix does not match.
        return description.StartsWith("GALTADEX-130", StringComparison.InvariantCulture);
    }

    public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device,
        ICollectTemplateService collectTemplateService)
    {
        return new Gauge130MK1(modelService, bluetoothService.Connect(device), device, this);
    }
}
