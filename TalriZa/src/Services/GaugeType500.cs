/*
 * Describes one gauge model: it recognises the model's devices by their description and opens a
 * connected gauge for them.
 */
using System;

using System.Collections.Generic;


using TalriZa.Model;


namespace TalriZa.Services
{
	public class GaugeType500 : IGaugeType
	{
		public GaugeType500 ()
		{
		}

		public string Description => "Galtadex 500";

		public string Icon => "Gauge500.png";

		public IList<Type> SupportedLiveBatches => new Type [] { typeof (DryFilmThicknessBatch) };

		public bool IsGauge (string description, uint manufacturerId)
		{
			// Only the description prefix is checked; manufacturerId plays no part.
			return description.StartsWith ("E-500", StringComparison.InvariantCulture);
		}

		public IGauge Open (IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService)
		{
			// Connects to the device first, then hands that connection to the new gauge.
			return new Gauge500 (modelService, bluetoothService.Connect (device), device, this);
		}
	}
}
