using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
	/// <summary>
	/// What a standard batch report holds: the outputs chosen, which columns get an individuals
	/// chart, the logo, the map key, and the unit chosen for each kind of unit (by report id).
	/// </summary>
	public class BatchReportConfig
	{
		public ReportOutputs ReportOutputs { get; set; }

		/// <summary>
		/// Indexed by the batch's column index.
		/// </summary>
		public bool[] IndividualColumns { get; set; } = new bool[0];

		public byte[] LogoImageData { get; set; }

		public string GoogleApiKey { get; set; }

		public Dictionary<string, Type> UnitTypes { get; set; } = new Dictionary<string, Type>();
	}
}
