/*
 * Shows a batch reading's heat-map density plot, which is built once the base page has finished
 * opening.
 */
using System.Threading.Tasks;
using OxyPlot;

namespace TalriZa.PageModels
{
    public class SurfaceCleanlinessBatchReadingDensityPageModel : SurfaceCleanlinessBatchReadingBasePageModel
    {
        private PlotModel densityModel;
        public PlotModel DensityModel
        {
            get => densityModel;
            set
            {
                // Reassigning the same plot instance raises no change notification.
                if (Equals(densityModel, value))
                    return;
                densityModel = value;
                RaisePropertyChanged(nameof(DensityModel));
            }
        }

        protected override async Task Opened()
        {
            await base.Opened();
            // Assigning through the property notifies the bound view of the new plot.
            DensityModel = Reading.GetHeatMapPlotModel();
        }
    }
}
