/*
 * Collection of report pages whose constructor hands the owning CustomReport to the base as
 * parent.
 */
using System.Drawing.Printing;
using System.Xml.Serialization;
using OxyPlot;
using TalriZa;
using Xamarin.Forms;

namespace TalriZa.Model
{
	public class ReportPageCollection : ChildItemCollection<CustomReport, ReportPage>
	{
		public ReportPageCollection(CustomReport parent)
			: base(parent)
		{
		}
	}
}
