/*
 * Describes the 480 gauge model. A Bluetooth device is recognized by its description alone. Only
 * appearance batches are supported for live readings. Opening the gauge connects to the device and
 * wraps the connection in a Gauge480.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
    public class GaugeType480 : IGaugeType
    {
        public GaugeType480()
        {
        }

        public string Description => "Galtadex 480";

        public string Icon => "Gauge480.png";

        public IList<Type> SupportedLiveBatches => new[] { typeof(AppearanceBatch) };

        /// <summary>
        /// Ordinal match on the "E-480" prefix. For example, "E-480 #12" matches but "e-480" does
        /// not; manufacturerId plays no part.
        /// </summary>
        public bool IsGauge(string description, uint manufacturerId) => description.StartsWith("E-480", StringComparison.InvariantCulture);

        /// <summary>
        /// Connects before constructing the gauge, so a Gauge480 is only created around a
        /// connection the Bluetooth service has returned.
        /// </summary>
        public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService) => new Gauge480(modelService, bluetoothService.Connect(device), device, this);

    }
}
