using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
	/// <summary>
	/// Gauge type for devices whose Bluetooth name starts with "E-311". It supports only dry film
	/// thickness batches in live mode.
	/// </summary>
	public class GaugeType311C : IGaugeType
	{
	    public GaugeType311C()
		{
		}

	    /// <summary>
	    ///     Gauge description
	    /// </summary>
	    public string Description => "Galtadex 311C";

	    /// <summary>
	    ///     Icon for the gauge
	    /// </summary>
	    public string Icon => "Gauge311C.png";

	    /// <summary>
	    ///     The batch types supported in live mode
	    /// </summary>
	    public IList<Type> SupportedLiveBatches => new[] { typeof(DryFilmThicknessBatch) };

	    /// <summary>
	    ///     Determines if this gauge type is the one for the device
	    /// </summary>
	    /// <param name="description">The description of the gauge</param>
	    /// <param name="manufacturerId">The manufacturer id</param>
	    public bool IsGauge(string description, uint manufacturerId) => description.StartsWith("E-311", StringComparison.OrdinalIgnoreCase);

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
			// Connects first, then wraps the connection in a Gauge456C together with the device
			// and this type.
			return new Gauge456C(modelService, bluetoothService.Connect(device), device, this);
		}
	}
}
