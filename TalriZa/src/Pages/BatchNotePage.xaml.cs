/*
 * Code-behind for a XAML page compiled at build time; its constructor only loads the declared
 * markup.
 */
using Galtadex.Mobile;

using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatchNotePage : FreshBasePage
	{	
		public BatchNotePage ()
		{
			InitializeComponent ();
		}
	}
}
