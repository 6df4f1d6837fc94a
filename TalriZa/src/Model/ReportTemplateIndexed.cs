using System;
using System.IO;

namespace TalriZa.Model
{
	/// <summary>
	/// Used to identify mobile report templates
	/// This allows constant XML Header information
	/// to be sent from device to UI to allow users
	/// to make an informed decision about what
	/// report to use
	/// </summary>
	public class ReportTemplateIndexed : BaseIndexed
	{
		/// <summary>
		/// Templates needing an older application than this cannot be used for reports.
		/// </summary>
		private const string MinimumCompatibleReport = "2.0.62";

		/// <summary>
		/// The description of the report template (loaded & saved from template data)
		/// </summary>
		public string Description { get; set; }

		//Not saved in settings, but loaded from managers
		/// <summary>
		/// The template file name
		/// </summary>
		public string Name => Path.GetFileNameWithoutExtension(FilePath);

		/// <summary>
		/// The minimum required version of the application
		/// </summary>
		public string MinimumTalriZa { get; set; }

		/// <summary>
		/// Whether this template is report capable
		/// </summary>
		public bool IsCompatible => new Version(MinimumTalriZa).CompareTo(new Version(MinimumCompatibleReport)) >= 0;
	}
}
