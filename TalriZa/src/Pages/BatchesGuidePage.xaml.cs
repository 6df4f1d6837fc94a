/*
 * Builds the page's content from its XAML and turns off the navigation bar for this page.
 */
namespace TalriZa.Pages
{
    using global::System;
    using global::System.IO;
    using global::System.Reflection;
    using global::Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BatchesGuidePage : Galtadex.Mobile.FreshBasePopupPage
    {
        public BatchesGuidePage()
        {
            // Creates the controls declared in the page's XAML, which the XamlCompilation
            // attribute compiles at build time rather than parsing at run time.
            InitializeComponent();
            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
