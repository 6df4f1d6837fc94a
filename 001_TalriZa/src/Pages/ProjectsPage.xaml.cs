namespace TalriZa.Pages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Xaml.XamlFilePath("D:\\Projects\\Software\\TalriZa-cross\\App\\source\\TalriZa\\TalriZa\\Pages\\ProjectsPage.xaml")]
    public partial class ProjectsPage : Galtadex.Mobile.FreshBasePage
    {
        /// <summary>
        /// Holds the scrollable project list.
        /// </summary>
        private Galtadex.Mobile.MycoSafeListView ListView;

        public ProjectsPage()
        {
            ((object)ListView)?.GetType();
            // Builds the layout from the markup; ListView stays null until this runs, so use it
            // only afterwards.
            this.InitializeComponent();
        }
    }
}
