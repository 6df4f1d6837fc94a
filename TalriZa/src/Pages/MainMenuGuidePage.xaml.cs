/*
 * Builds the page from compiled XAML and hides the navigation bar as soon as it is constructed.
 */
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	/// <summary>
	/// Страница меню главная
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainMenuGuidePage : FreshBasePopupPage
	{
		#region Constructor

		/// <summary>
		/// Конструктор
		/// </summary>
		public MainMenuGuidePage()
		{
			InitializeComponent();
			// The attached property only takes effect when this page is hosted in a
			// NavigationPage.
			NavigationPage.SetHasNavigationBar(this, false);
		}


		#endregion
	}
}
