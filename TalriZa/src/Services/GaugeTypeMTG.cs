/*
 * Recognises MTG gauges by their advertised description and opens a GaugeMTG over a new Bluetooth
 * connection to the device. It lists thickness and velocity as the live batch kinds it supports.
 */
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
    public class GaugeTypeMTG : IGaugeType
    {
        public GaugeTypeMTG()
        {
        }

        public string Description => "Galtadex MTG";
        public string Icon => "GaugeMTG.png";

        public bool IsGauge(string description, uint manufacturerId)
        {
            // Only the description prefix is checked, case-sensitively; manufacturerId plays no
            // part.
            return description.StartsWith("E-MTG", System.StringComparison.InvariantCulture);
        }

        /// <summary>
        /// A new array is built on each read.
        /// </summary>
        public IList<System.Type> SupportedLiveBatches => new []
        {
            typeof(MaterialThicknessBatch),
            typeof(MaterialVelocityBatch)
        };

        public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService)
        {
            return new GaugeMTG(modelService, bluetoothService.Connect(device), device, this);
        }
    }
}
