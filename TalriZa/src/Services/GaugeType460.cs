/*
 * Describes the Galtadex 460 gauge type. It picks out devices by their advertised description and
 * offers AppearanceBatch as its only live batch type. It opens a Gauge460 over a new Bluetooth
 * connection.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;
using TalriZa.PageModels;

namespace TalriZa.Services
{
    public class GaugeType460 : IGaugeType
    {
        public string Description => "Galtadex 460";
        public string Icon => "Gauge460.png";

        public IList<Type> SupportedLiveBatches => new Type[] { typeof(AppearanceBatch) };

        /// <summary>
        /// Checks only for a case-insensitive "E-460" prefix. manufacturerId is ignored, and a null
        /// description throws.
        /// </summary>
        public bool IsGauge(string description, uint manufacturerId)
        {
            return description.StartsWith("E-460", StringComparison.OrdinalIgnoreCase);
        }

        public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService)
        {
            // A new connection is opened on each call before the gauge object is built.
            return new Gauge460(modelService, bluetoothService.Connect(device), device, this);
        }

    }
}
