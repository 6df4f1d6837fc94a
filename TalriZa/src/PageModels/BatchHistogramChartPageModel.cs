/*
 * Shows a histogram of one batch column: UpdateModel builds a BatchCharts from the batch and its
 * statistics, sets its histogram column from the settings service and stores the resulting plot,
 * whose setter raises a property change for the view. The plot is rebuilt after the base
 * activation and after each statistics-updated notification, and the command opens the column
 * choice page for the same batch.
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
    /// The histogram tab: the spread of the readings of the column chosen in the settings.
    /// </summary>
    public class BatchHistogramChartPageModel : BatchPageModel<Batch>
    {
        private readonly ISettingsService _settingsService;
        private PlotModel _histogramModel;

        public BatchHistogramChartPageModel(IModelService modelService, ISettingsService settingsService) : base(modelService)
        {
            _settingsService = settingsService;
        }

        public PlotModel HistogramModel
        {
            get => _histogramModel;
            private set
            {
                _histogramModel = value;
                RaisePropertyChanged();
            }
        }

        public IRelayCommand HistogramChartColumnCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PushPageModel<BatchHistogramChartColumnPageModel, BatchHistogramChartColumnPageModelParameter>(
                new BatchHistogramChartColumnPageModelParameter(Batch), false, true);
        }, () => IsProcessingInput);

        private void UpdateModel()
        {
            // The column is read from the settings on every rebuild, so a choice made on the
            // column page shows when this tab is activated again.
            var charts = new BatchCharts(Batch, BatchStatistics) { HistogramColumn = _settingsService.GetHistogramChartColumn(Batch) };
            HistogramModel = charts.GetHistogramPlotModel();
        }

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
