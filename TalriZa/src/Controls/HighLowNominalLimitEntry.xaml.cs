/*
 * Grid-based control whose layout comes from compiled XAML; the constructor only loads that
 * markup.
 */
using TalriZa.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HighLowNominalLimitEntry : Grid
    {
        public HighLowNominalLimitEntry()
        {
            // Builds the views declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
