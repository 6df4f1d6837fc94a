/*
 * Describes the PTG gauge model. A description prefix identifies the device, material thickness
 * and velocity are its live batch types, and Open wraps the new connection in the same GaugeMTG
 * class that the 304 type uses.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services;

public class GaugeTypePTG : IGaugeType
{
    public GaugeTypePTG()
    {
    }

    public string Description => "Galtadex PTG";
    public string Icon => "GaugePTG.png";

    public IList<Type> SupportedLiveBatches => new[]
    {
        typeof(MaterialThicknessBatch),
        typeof(MaterialVelocityBatch)
    };

    public bool IsGauge(string description, uint manufacturerId)
    {
        // The comparison is case-sensitive, and the prefix only has to start the description.
        return description.StartsWith("E-PTG", StringComparison.InvariantCulture);
    }

    public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device,
        ICollectTemplateService collectTemplateService)
    {
        return new GaugeMTG(modelService, bluetoothService.Connect(device), device, this);
    }
}
