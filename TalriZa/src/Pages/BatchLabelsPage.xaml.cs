/*
 * Declares a page class whose constructor loads its XAML-defined layout.
 */
namespace TalriZa.Pages
{
    public partial class BatchLabelsPage : global::Galtadex.Mobile.FreshBasePage
    {
        public BatchLabelsPage()
        {
            InitializeComponent();
        }
    }
}
