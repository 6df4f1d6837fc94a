using Galtadex.Mobile;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TalriZa.Pages
{
    /// <summary>
    /// What the page's own InitializeComponent (UltrasonicBatchReadingsPage.xaml.cs) takes from its
    /// other parts: the templates (statistics in .StatisticsTemplates.cs, sheet cells in
    /// .SheetCellTemplates.cs, reading rows in .xaml.sg.cs), the light or dark look and its texts.
    /// </summary>
    public partial class UltrasonicBatchReadingsPage
    {
        /// <summary>
        /// The look of the readings, set through IsLightUI.
        /// </summary>
        private enum BatchReadingsUIElement
        {
            DarkUI,
            LightUI
        }

        private BatchReadingsUIElement UITheme { get; set; }

        private static class Translate
        {
            public static string Readings => "Readings".Translate();
        }

        /// <summary>
        /// The column headers above the readings, shown one at a time; a tap opens the statistics
        /// choice.
        /// </summary>
        private object LoadColumnTemplate() => CreateStatisticsHeaderTemplate().CreateContent();

        private object LoadStatisticTemplate() => CreateStatisticsItemTemplate().CreateContent();

        /// <summary>
        /// A reading of a grid batch, one cell of the sheet.
        /// </summary>
        private object LoadCellTemplate() => new ReadingValueTemplate().LoadDataTemplate();

        /// <summary>
        /// A row or column heading of a grid batch's sheet.
        /// </summary>
        private object LoadFixedCellTemplate() => new ColumnHeaderTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate();

        /// <summary>
        /// A reading of a linear batch, one row of ReadingsList; the row finds the list by name to
        /// reach the page model.
        /// </summary>
        private object LoadReadingTemplate()
        {
            if (NameScope.GetNameScope(this) == null)
            {
                var nameScope = new NameScope();
                NameScope.SetNameScope(this, nameScope);
                ((INameScope)nameScope).RegisterName("ReadingsList", ReadingsList);
            }
            return new ReadingCellTemplate { parentValues = new object[] { ReadingsList, this } }.LoadDataTemplate();
        }

        private sealed partial class ReadingCellTemplate
        {
            internal object[] parentValues;
        }
    }
}
