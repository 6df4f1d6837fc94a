/*
 * Lets the user switch each visible column of a batch on or off for the individuals chart. Init
 * lists one item per visible column index and takes Enabled from the stored settings collection,
 * which is indexed by column index rather than by list position. Closed reads the stored
 * collection again, overwrites only the entries for listed columns and saves it, so entries for
 * columns not shown keep their stored values. Init must run before Closed, which uses _batch.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TalriZa.Services;
using Galtadex.Mobile;

namespace TalriZa.PageModels
{
    public class BatchIndividualsChartColumnsPageModel : FreshBasePageModel<BatchIndividualsChartColumnsPageModelParameter>
    {
        #region Constructors

        public BatchIndividualsChartColumnsPageModel(ISettingsService settingsService)
        {
            this._settingsService = settingsService;
        }

        #endregion

        #region Fields

        private ObservableCollection<ChartColumnsItem> _columns = new ObservableCollection<ChartColumnsItem>();

        private Model.Batch _batch;

        private ISettingsService _settingsService;

        #endregion


        /// <summary>
        /// These are plain properties with no change notification; Closed reads Enabled directly
        /// when the page closes.
        /// </summary>
        public class ChartColumnsItem
        {
            #region Public Properties

            public int ColumnIndex { get; set; }
            public bool Enabled { get; set; }
            public string Name { get; set; }

            #endregion
        }


        #region Public Properties

        public ObservableCollection<ChartColumnsItem> Columns
        {
            get { return this._columns; }
            set
            {
                if (object.Equals(this._columns, value))
                    return;

                this._columns = value;

                this.RaisePropertyChanged(nameof(Columns));
            }
        }

        #endregion

        #region Public Override Functions

        public override void Init(BatchIndividualsChartColumnsPageModelParameter parameter)
        {
            base.Init(parameter);

            this._batch          = parameter.Batch;

            var columnIndexes = this._batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

            var columnsEnabled = this._settingsService.GetIndividualsChartColumnsEnabled(this._batch);

            foreach (var columnIndex in columnIndexes)
            {
                Columns.Add(new ChartColumnsItem()
                            {
                                ColumnIndex = columnIndex,
                                Name        = _batch.GetColumn(columnIndex).Name,
                                Enabled     = columnsEnabled[columnIndex]
                });
            }
        }

        protected override async Task Closed()
        {
            // The collection is read afresh rather than reusing the Init copy, so the write below
            // starts from the current stored values.
            var columnsEnabled = this._settingsService.GetIndividualsChartColumnsEnabled(this._batch);

            foreach (var item in Columns)
            {
                columnsEnabled[item.ColumnIndex] = item.Enabled;
            }

            this._settingsService.SetIndividualsChartColumnsEnabled(this._batch, columnsEnabled);

            await base.Closed();
        }

        #endregion
    }
}
