/*
 * Describes the Galtadex 456MK3 gauge type: it recognizes a device by its description, opens it by
 * connecting over Bluetooth and wrapping that connection in a Gauge456MK3, and lists dry film
 * thickness as its live batch type.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
    public class GaugeType456MK3 : IGaugeType
    {
        public bool IsGauge(string description, uint manufacturerId)
        {
            // Only the description prefix decides the match, case-sensitively, so any model name
            // starting with "Galtadex 456" qualifies and manufacturerId plays no part.
            return description.StartsWith("Galtadex 456", StringComparison.InvariantCulture);
        }

        public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService)
        {
            return new Gauge456MK3(modelService, bluetoothService.Connect(device), device, this);
        }

        public string Description => "Galtadex 456MK3";

        public string Icon => "Gauge456MK3.png";

        public IList<Type> SupportedLiveBatches => new Type[] { typeof(DryFilmThicknessBatch) };
    }
}
