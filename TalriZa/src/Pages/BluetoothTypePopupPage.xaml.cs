/*
 * Builds the popup page by loading its XAML-defined layout through InitializeComponent.
 */
using TalriZa.PageModels;
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class BluetoothTypePopupPage
    {
        public BluetoothTypePopupPage()
        {
            InitializeComponent();
        }
    }
}
