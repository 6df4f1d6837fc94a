/*
 * Creates a modal page whose controls are loaded from its XAML markup.
 */
namespace TalriZa.Pages
{
	public partial class CloudFtpSettingsPage : ModalCancelSavePage
	{
		public CloudFtpSettingsPage()
		{
			InitializeComponent();
		}
	}
}
