/*
 * Builds the page's compiled XAML layout, then sets the list's item template from
 * CreateProjectCellTemplate.
 */
namespace TalriZa.Pages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ProjectsPage : Galtadex.Mobile.FreshBasePage
    {
        public ProjectsPage()
        {
            this.InitializeComponent();
            ListView.ItemTemplate = CreateProjectCellTemplate();
        }
    }
}
