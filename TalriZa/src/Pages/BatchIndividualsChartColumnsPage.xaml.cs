/*
 * Page code-behind whose constructor only loads its XAML-defined layout.
 */
namespace TalriZa.Pages {
    
    public partial class BatchIndividualsChartColumnsPage : global::Galtadex.Mobile.FreshBasePage {
        
        public BatchIndividualsChartColumnsPage() {
            // Named XAML elements stay null until this call runs.
            this.InitializeComponent();
        }
    }
}
