/*
 * A page whose only added behavior is loading its XAML-declared layout when constructed.
 */
namespace TalriZa.Pages
{
	public partial class ClimateBatchIntervalPeriodPage : global::TalriZa.ModalCancelSavePage
	{
		public ClimateBatchIntervalPeriodPage()
		{
			InitializeComponent ();
		}
	}
}
