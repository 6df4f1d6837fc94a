/*
 * Bundles a gauge with its measurement mode, surface cleanliness mode and profile correction into
 * one object whose values are set once in the constructor and cannot be changed afterwards.
 */
using TalriZa.Model;

namespace TalriZa.Services
{

    public class Gauge130MK2GaugeStatus
    {
        public Gauge130MK2GaugeStatus(Gauge130MK2 gauge,
                                 Gauge130MK2MeasurementMode measurementMode,
                                 SurfaceCleanlinessBatchMode cleanlinessMode,
                                 SurfaceCleanlinessBatchProfileCorrection profileCorrection)
        {
            // Arguments are stored as given, with no null check.
            Gauge = gauge;
            MeasurementMode = measurementMode;
            CleanlinessMode = cleanlinessMode;
            ProfileCorrection = profileCorrection;
        }

        public Gauge130MK2 Gauge { get; }
        public SurfaceCleanlinessBatchMode CleanlinessMode { get; }
        public SurfaceCleanlinessBatchProfileCorrection ProfileCorrection { get; }
        public Gauge130MK2MeasurementMode MeasurementMode { get; }
    }
}
