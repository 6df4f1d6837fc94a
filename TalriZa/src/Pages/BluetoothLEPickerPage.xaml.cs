/*
 * Code-behind whose layout comes from its paired XAML, compiled at build time.
 */
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{	
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BluetoothLEPickerPage : FreshBasePopupPage
	{
		public BluetoothLEPickerPage ()
		{
			// Builds the controls declared in XAML; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
