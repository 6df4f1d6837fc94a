using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TalriZa.Portable.Models;
using Galtadex.Mobile;
using TalriZa.Enums;
using System;
using TalriZa.Portable.ViewModels;
using TalriZa.Portable.Helpers;
using Acr.UserDialogs;
using Environment = Android.OS.Environment;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LegacySectionsPage : FreshBasePage
	{
		public LegacySectionsPage ()
		{
			// Builds the compiled XAML layout; this constructor sets no BindingContext, so
			// bindings such as Sections and HasFileAction stay empty until one is assigned.
			InitializeComponent ();
		}
	}
}
