/*
 * Xamarin.Forms page code-behind whose layout is declared in XAML.
 */
namespace TalriZa.Pages
{
	using Galtadex.Mobile;
	using TalriZa.PageModels;
	using Portable.Extensions;
	using Xamarin.Forms.Xaml;

	public partial class BatchPhotoBrowsePage : FreshBasePage
	{
		public BatchPhotoBrowsePage() 
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent();
		}
    }
}
