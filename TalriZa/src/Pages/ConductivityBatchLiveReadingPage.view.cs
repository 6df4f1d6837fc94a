using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class ConductivityBatchLiveReadingPage : FreshBasePage
    {
        /// <summary>
        /// Builds the page in code (__InitComponentRuntime), as there is no markup for it.
        /// </summary>
        private void InitializeComponent()
        {
            __InitComponentRuntime();
        }

        /// <summary>
        /// Puts the page together from its templates (see LiveReadingLayout): GroupHeaderTemplate
        /// titles the collect pages, ColumnCellTemplate heads each column's statistics and
        /// HeaderValueCellTemplate shows one statistic.
        /// </summary>
        private void BuildLayout()
        {
            LiveReadingLayout.Apply(this,
                new DataTemplate(() => new GroupHeaderTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate()),
                new DataTemplate(() => new ColumnCellTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate()),
                new DataTemplate(() => new HeaderValueCellTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate()));
        }
    }
}
