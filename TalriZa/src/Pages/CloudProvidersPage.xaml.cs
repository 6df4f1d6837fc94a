/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its XAML layout.
 */
using TalriZa.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class CloudProvidersPage
    {
		public CloudProvidersPage ()
		{
			// Named XAML controls stay null until this call assigns them.
			InitializeComponent ();
		}
    }
}
