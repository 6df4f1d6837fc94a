/*
 * Declares a page whose XAML is compiled at build time; constructing it only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;
using System;
using TalriZa.Portable.Helpers;
using Acr.UserDialogs;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LegacySectionsPage : FreshBasePage
	{
		public LegacySectionsPage ()
		{
			// Builds the controls declared in the XAML; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
