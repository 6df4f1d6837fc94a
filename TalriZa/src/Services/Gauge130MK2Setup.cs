/*
 * Groups a 130MK2 gauge setup: cleanliness mode, profile correction and measurement mode, all as
 * plain settable values.
 */
using TalriZa.Model;

namespace TalriZa.Services
{
	public class Gauge130MK2Setup
	{
		public TalriZa.Model.SurfaceCleanlinessBatchMode CleanlinessMode { get; set; }
		public TalriZa.Model.SurfaceCleanlinessBatchProfileCorrection ProfileCorrection { get; set; }
		public Gauge130MK2MeasurementMode MeasurementMode { get; set; }
	}
}
