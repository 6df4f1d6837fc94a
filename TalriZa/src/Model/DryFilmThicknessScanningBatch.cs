/*
 * Dry film thickness batch subtype that adds nothing beyond its base constructor.
 */
using System;
using TalriZa.Portable;

namespace TalriZa.Model
{
	public class DryFilmThicknessScanningBatch : DryFilmThicknessBatch
	{
		public DryFilmThicknessScanningBatch(Project project, String fileName, SystemUnits units)
			: base(project, fileName, units)
		{
		}
	}
}
