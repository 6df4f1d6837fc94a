/*
 * Code-behind for a modal cancel/save page whose only work is loading its XAML-defined layout,
 * compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;
using Plugin.Geolocator;
using Xamarin.Forms.GoogleMaps;
using Extensions = TalriZa.Portable.Extensions;
using Plugin.Geolocator.Abstractions;
using Acr.UserDialogs;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DryFilmThicknessBatchNewBatchPage : ModalCancelSavePage
    {
        public DryFilmThicknessBatchNewBatchPage()
        {
            // Builds the controls declared in the XAML, so named elements are null until this
            // runs.
            InitializeComponent();
        }
    }
}
