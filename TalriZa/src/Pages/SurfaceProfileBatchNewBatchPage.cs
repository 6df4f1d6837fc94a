/*
 * Partial code-behind for a page deriving from ModalCancelSavePage; its content is declared in
 * XAML.
 */
using TalriZa.Controls;
using Galtadex.Mobile;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	public partial class SurfaceProfileBatchNewBatchPage : ModalCancelSavePage
	{
		public SurfaceProfileBatchNewBatchPage()
		{
            // Builds the XAML-declared content; named elements stay null until this call runs.
            InitializeComponent();
		}
	}
}
