/*
 * Code-behind for a compiled XAML page derived from ModalDonePage, adding no logic of its own.
 */
using Galtadex.Mobile;
using TalriZa.Behaviors;
using TalriZa.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConcreteMoistureBatchViewerPage : ModalDonePage
    {
        public ConcreteMoistureBatchViewerPage()
        {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
