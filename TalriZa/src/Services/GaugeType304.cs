/*
 * Describes the 304 gauge model, matched by a description prefix, with material thickness and
 * velocity as its live batch types; opening it connects to the device and wraps the connection in
 * a GaugeMTG.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services;

public class GaugeType304 : IGaugeType
{
    public GaugeType304()
    {
    }

    public string Description => "Galtadex 304";
    public string Icon => "Gauge304.png";

    /// <summary>
    /// A new array is built on every read, so changes a caller makes to one returned array do not
    /// reach later reads.
    /// </summary>
    public IList<Type> SupportedLiveBatches => new[]
    {
        typeof(MaterialThicknessBatch),
        typeof(MaterialVelocityBatch)
    };

    public bool IsGauge(string description, uint manufacturerId)
    {
        return description.StartsWith("E-304", StringComparison.InvariantCulture);
    }

    public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device,
        ICollectTemplateService collectTemplateService)
    {
        return new GaugeMTG(modelService, bluetoothService.Connect(device), device, this);
    }
}
