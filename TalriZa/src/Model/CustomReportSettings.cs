using System.Xml.Serialization;

namespace TalriZa.Model
{
	/// <summary>
	/// Read from the template's settings element.
	/// </summary>
	[XmlRoot("settings")]
	public class CustomReportSettings
	{
		/// <summary>
		/// The minimum required version of the application
		/// </summary>
		public string MinimumTalriZa { get; set; }

		/// <summary>
		/// The name of the report template
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The description of the report template
		/// </summary>
		public string Description { get; set; }
	}
}
