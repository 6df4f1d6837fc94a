using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Galtadex.Mobile;


using Acr.UserDialogs;

namespace TalriZa.Pages
{
    /// <summary>
    /// Class which defines a Adhesion batch live reading page
    /// </summary>
    public partial class AdhesionBatchLiveReadingPage : FreshBasePage
	{
		/// <summary>
		/// Parameterless, so the page can be created without arguments; the page's behaviour comes
		/// from its layout and base class.
		/// </summary>
		public AdhesionBatchLiveReadingPage ()
		{
			// Builds the XAML layout; named elements are null until this call returns, so access
			// them only after it.
			InitializeComponent ();
		}
	}
}
