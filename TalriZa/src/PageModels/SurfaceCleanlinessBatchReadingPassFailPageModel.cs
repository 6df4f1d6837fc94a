/*
 * Shows a batch reading's pass/fail plot, which is built once the base page has finished opening.
 */
using System.Threading.Tasks;
using OxyPlot;

namespace TalriZa.PageModels
{
    public class SurfaceCleanlinessBatchReadingPassFailPageModel : SurfaceCleanlinessBatchReadingBasePageModel
    {
        private PlotModel passFailModel;
        public PlotModel PassFailModel
        {
            get => passFailModel;
            set
            {
                // Reassigning the same plot instance raises no change notification.
                if (Equals(passFailModel, value))
                    return;
                passFailModel = value;
                RaisePropertyChanged(nameof(PassFailModel));
            }
        }

        protected override async Task Opened()
        {
            await base.Opened();

            // Assigning through the property notifies the bound view of the new plot.
            PassFailModel = Reading.GetPassFailPlotModel();
        }
    }
}
