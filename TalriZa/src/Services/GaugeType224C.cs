using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    ///     Version of the 224 bluetooth profile gauge
    /// </summary>
    public class GaugeType224C : IGaugeType
    {
        /// <summary>
        ///     Gauge description
        /// </summary>
        public string Description => "Galtadex 224C";

        /// <summary>
        ///     Icon for the gauge
        /// </summary>
        public string Icon => "Gauge224C.png";

        /// <summary>
        ///     The batch types supported in live mode
        /// </summary>
        public IList<Type> SupportedLiveBatches => new[] { typeof(SurfaceProfileBatch) };

        /// <summary>
        ///     Determines if this gauge type is the one for the device
        /// </summary>
        /// <param name="description">The description of the gauge</param>
        /// <param name="manufacturerId">The manufacturer id</param>
        public bool IsGauge(string description, uint manufacturerId)
        {
            // Either name prefix identifies a 224 gauge. The match is case-insensitive, so
            // "galtadex-224/2x" matches. The "/2" in both prefixes keeps other 224 names from
            // matching. The manufacturer id is ignored, and a null description throws.
            return description.StartsWith("E-224/2", StringComparison.OrdinalIgnoreCase) ||
                   description.StartsWith("Galtadex-224/2", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///     Open a connection to the gauge
        /// </summary>
        /// <param name="bluetoothService">An instance of the bluetooth communication service</param>
        /// <param name="modelService">An instance of the model service</param>
        /// <param name="device">The paired device to open</param>
        /// <param name="collectTemplateService">An instance of the collect template service</param>
        /// <returns>A gauge to communicate with the device</returns>
        public IGauge Open(IBluetoothService bluetoothService, IModelService modelService,
            IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService)
        {
            // Unlike the 415C and 311C types, this builds a Gauge224C, which matches its surface
            // profile batch support.
            return new Gauge224C(modelService, bluetoothService.Connect(device), device, this);
        }
    }
}
