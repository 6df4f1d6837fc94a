/*
 * Shows the individuals plot of a batch: UpdateModel builds a BatchCharts from the batch and its
 * statistics, switches each of its columns on or off from the flags kept in the settings service
 * and stores the plot, whose setter raises a property change. The plot is rebuilt after each
 * activation and after each statistics-updated notification from the base class.
 */
using System.Threading.Tasks;
using Galtadex.Mobile;
using OxyPlot;
using TalriZa.Model;
using TalriZa.Portable.Helpers;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The individuals chart tab: each reading of the columns chosen in the settings, against its
    /// reading number, with the limits.
    /// </summary>
    public class BatchIndividualsChartPageModel : BatchPageModel<Batch>
    {
        private readonly ISettingsService _settingsService;
        private PlotModel _individualsModel;

        public BatchIndividualsChartPageModel(IModelService modelService, ISettingsService settingsService) : base(modelService)
        {
            _settingsService = settingsService;
        }

        public PlotModel IndividualsModel
        {
            get => _individualsModel;
            private set
            {
                _individualsModel = value;
                RaisePropertyChanged();
            }
        }

        public IRelayCommand IndividualChartColumnsCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PushPageModel<BatchIndividualsChartColumnsPageModel, BatchIndividualsChartColumnsPageModelParameter>(
                new BatchIndividualsChartColumnsPageModelParameter(Batch), false, true);
        }, () => IsProcessingInput);

        private void UpdateModel()
        {
            var charts = new BatchCharts(Batch, BatchStatistics);
            var enabled = _settingsService.GetIndividualsChartColumnsEnabled(Batch);
            // A column is shown only when the settings array reaches its index and holds true
            // there; missing entries hide the column and extra ones are ignored. With three chart
            // columns and stored flags {true, false}, the result is {true, false, false}.
            for (var column = 0; column < charts.VisibleIndividualsColumns.Length; column++)
            {
                charts.VisibleIndividualsColumns[column] = column < enabled.Length && enabled[column];
            }
            IndividualsModel = charts.GetIndividualsPlotModel();
        }

        /// <summary>
        /// Rebuilt on every showing, as the columns may have been changed meanwhile.
        /// </summary>
        protected override async Task Activated()
        {
            await base.Activated();
            UpdateModel();
        }

        protected override async Task OnStatsiticsUpdated()
        {
            await base.OnStatsiticsUpdated();
            UpdateModel();
        }
    }
}
