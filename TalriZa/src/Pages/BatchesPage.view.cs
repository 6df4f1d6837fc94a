using Galtadex.Mobile;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    /// <summary>
    /// The batches of a project folder, grouped by kind (BatchesPage.xaml); each batch row comes
    /// from LoadDataTemplate (BatchesPage.BatchRowTemplate.cs), whose commands reach the page
    /// model through the list.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatchesPage : FreshBasePage
    {
        public BatchesPage()
        {
            InitializeComponent();
            ListView.ItemTemplate = LoadDataTemplate();
        }
    }
}
