/*
 * Describes one gauge type: it recognizes a device by the prefix of its description, lists the
 * batch types it supports live, and opens devices as Gauge324C instances.
 */
namespace TalriZa.Services
{
    using System;
    using System.Collections.Generic;
    using TalriZa.Model;

    public class GaugeType324C : IGaugeType
    {
        public String Description => "Galtadex 324C";

        public String Icon => "Gauge324C.png";

        /// <summary>
        /// Each read builds a new one-element array.
        /// </summary>
        public IList<Type> SupportedLiveBatches => new Type[] { typeof(SurfaceProfileBatch) };

        /// <summary>
        /// The match is case-sensitive, so "E-3241" matches and "e-3241" does not.
        /// </summary>
        public Boolean IsGauge(String description, UInt32 manufacturerId) => description.StartsWith("E-324", StringComparison.InvariantCulture)
            || description.StartsWith("Galtadex-324", StringComparison.InvariantCulture);

        public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService)
            => new Gauge324C(modelService, bluetoothService.Connect(device), device, this);
    }
}
