/*
 * Describes the 130MK2 gauge type. It recognises a device by its advertised description and lists
 * the two batch kinds the gauge can feed live. It opens the gauge by connecting over Bluetooth and
 * wrapping that connection in a Gauge130MK2.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
    public class GaugeType130MK2 : IGaugeType
    {
        public GaugeType130MK2()
        {
        }

        public string Description
        {
            get
            {
                return "Galtadex 130MK2";
            }
        }

        public string Icon
        {
            get
            {
                return "Gauge130.png";
            }
        }

        public IList<Type> SupportedLiveBatches
        {
            get
            {
                // These are the same two batch types that Gauge130MK2LiveReading.SupportsBatch
                // accepts.
                return new[] { typeof(SurfaceCleanlinessBatch), typeof(ConductivityBatch) };
            }
        }

        /// <summary>
        /// Only the description prefix decides the match, and the comparison is case-sensitive with
        /// invariant culture.
        /// </summary>
        public bool IsGauge(string description, uint manufacturerId)
        {
            return description.StartsWith("E-130", StringComparison.InvariantCulture);
        }

        public IGauge Open(
            IBluetoothService bluetoothService,
            IModelService modelService,
            IBluetoothDeviceInfo device,
            ICollectTemplateService collectTemplateService)
        {
            // The connection is made before the gauge object is built, and the gauge also receives
            // this type instance.
            var gaugeConnection = bluetoothService.Connect(device);
            return new Gauge130MK2(modelService, gaugeConnection, device, this);
        }
    }
}
