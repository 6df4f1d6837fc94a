/*
 * Code-behind for a popup page; the constructor only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;

namespace TalriZa.Pages
{	
	public partial class GaugePopupPage : FreshBasePopupPage
	{
        public GaugePopupPage ()
		{			
            InitializeComponent ();
		}        
	}
}
