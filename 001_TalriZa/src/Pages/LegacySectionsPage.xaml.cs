using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TalriZa.Classes.Repository;
using TalriZa.Classes.XmlEntity;
using TalriZa.Portable.Models;
using Galtadex.Mobile;
using Galtadex.Mobile.Style;
using Galtadex.Mobile.Validation;
using TalriZa.Enums;
using TalriZa.Classes;
using System;
using TalriZa.Portable.ViewModels.Pages;
using TalriZa.Portable.ViewModels;
using TalriZa.Portable.Helpers;
using TalriZa.BackgroundServices;
using Android.Content;
using Android.Provider;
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
