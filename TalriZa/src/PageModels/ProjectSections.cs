using System;

namespace TalriZa.PageModels
{

	/// <summary>
	/// Project Sections
	/// </summary>
	[Flags]
	public enum ProjectSections
	{
		/// <summary>
		/// The measurements
		/// </summary>
		Measurements = 1,
		/// <summary>
		/// The documents
		/// </summary>
		Documents = 2,
		/// <summary>
		/// The reports
		/// </summary>
		Reports = 4,
		/// <summary>
		/// All
		/// </summary>
		All = 7
	}
}
