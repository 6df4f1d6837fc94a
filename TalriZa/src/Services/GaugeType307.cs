/*
 * Describes the Galtadex 307 gauge type, which matches devices whose advertised name starts with
 * "E-307", takes live readings only into material thickness batches, and is opened as a GaugeMTG
 * over a new Bluetooth connection.
 */
using System;
using System.Collections.Generic;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;
using Xamarin.Forms;

namespace TalriZa.Services
{

    public class GaugeType307 : IGaugeType
    {
        public string Description => "Galtadex 307";

        public string Icon => "Gauge307.png";

        public IList<Type> SupportedLiveBatches => new[] { typeof(MaterialThicknessBatch) };

        /// <summary>
        /// Only the name prefix decides here; manufacturerId plays no part.
        /// </summary>
        public bool IsGauge(string description, uint manufacturerId)
        {
            return description.StartsWith("E-307", StringComparison.InvariantCulture);
        }

        public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService)
        {
            return new GaugeMTG(modelService, bluetoothService.Connect(device), device, this);
        }
    }
}
