/*
 * Code-behind for a FreshBasePage subclass with no logic of its own; its layout is compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConcreteMoistureBatchDetailsPage : FreshBasePage
    {
        public ConcreteMoistureBatchDetailsPage()
        {
            // Creates the elements declared in XAML; code touching them must run after this call.
            InitializeComponent();
        }
    }
}
