/*
 * Page code-behind whose constructor only loads its XAML-declared layout.
 */
using Galtadex.Mobile;

namespace TalriZa.Pages;

public partial class BatchIndividualsChartPage : FreshBasePage
{
    public BatchIndividualsChartPage()
    {
        // Builds the controls declared in this page's XAML.
        InitializeComponent();
    }
}
