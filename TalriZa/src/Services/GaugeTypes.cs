/*
 * Holds immutable carriers for a 510 gauge's data (plot samples, a live reading with its status
 * word, and setup values) and the gauge type that recognises such devices by their advertised
 * description. A live reading is copied into an AdhesionBatchReading through SaveToReading.
 * GaugeType510.Open connects through the Bluetooth service and wraps that connection in a
 * Gauge510.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
    public class Gauge510PlotData
    {
        public Gauge510PlotData(float[] plotPoints)
        {
            // The array is kept by reference, so later changes by the caller show through
            // PlotPoints.
            this.PlotPoints = plotPoints;
        }

        public float[] PlotPoints
        {
            get;
        }
    }

    public class Gauge510LiveReading
    {
        public Gauge510LiveReading(bool saveReading, double pressure, ushort status, ushort duration, float[] plotPoints)
        {
            this.SaveReading = saveReading;
            this.Pressure = pressure;
            this.Duration = duration;
            this.Status = status;
            this.PlotPoints = plotPoints;
        }

        public bool SaveReading
        {
            get;
        }

        public double Pressure
        {
            get;
        }

        public ushort Duration
        {
            get;
        }

        public ushort Status
        {
            get;
        }

        public float[] PlotPoints
        {
            get;
        }

        public bool IsPopped
        {
            get
            {
                // Only bit value 2 is tested, so status 3 or 6 counts as popped while 4 does not.
                return (this.Status & 2) == 2;
            }
        }

        public void SaveToReading(AdhesionBatchReading reading)
        {
            // The rate is set to Twenty whatever the reading holds.
            reading.ReadingRate = AdhesionBatchReadingRate.Twenty;
            reading.SetPlotPoints(this.PlotPoints);
            reading.Pressure = this.Pressure;
            // Duration arrives in hundredths, so 250 is stored as 2.5.
            reading.Duration = this.Duration / 100.0d;
            // The raw status word is stored unchanged, popped bit included.
            reading.ReadingResult = this.Status;
        }
    }

    public class Gauge510Setup
    {
        public Gauge510Setup(bool limitEnabled, float limit, float targetRate, float holdTime, AdhesionBatchDollySize dollySize, bool pullToMax)
        {
            this.Limit = limit;
            this.TargetRate = targetRate;
            this.HoldTime = holdTime;
            this.DollySize = dollySize;
            this.PullToMax = pullToMax;
            this.LimitEnabled = limitEnabled;
        }

        public float Limit
        {
            get;
        }

        public float TargetRate
        {
            get;
        }

        public float HoldTime
        {
            get;
        }

        public AdhesionBatchDollySize DollySize
        {
            get;
        }

        public bool PullToMax
        {
            get;
        }

        public bool LimitEnabled
        {
            get;
        }
    }

    public class GaugeType510 : IGaugeType
    {
        public GaugeType510()
        {
        }

        public string Description
        {
            get
            {
                return "Galtadex 510";
            }
        }

        public string Icon
        {
            get
            {
                return "Gauge510.png";
            }
        }

        public IList<Type> SupportedLiveBatches
        {
            get
            {
                // A new single-entry array is built on each access, listing AdhesionBatch as the
                // only live batch type.
                return new Type[]
                {
                    typeof(AdhesionBatch)
                };
            }
        }

        public bool IsGauge(string description, uint manufacturerId)
        {
            // Only the description prefix is checked, ignoring case under the current culture, so
            // "e-510 Pro" matches; manufacturerId is not used.
            return description.StartsWith("E-510", StringComparison.CurrentCultureIgnoreCase);
        }

        public IGauge Open(IBluetoothService bluetoothService, IModelService modelService, IBluetoothDeviceInfo device, ICollectTemplateService collectTemplateService)
        {
            // The connection is opened before the gauge is built, and this type instance is handed
            // to the gauge.
            return new Gauge510(modelService, bluetoothService.Connect(device), device, this);
        }
    }
}
