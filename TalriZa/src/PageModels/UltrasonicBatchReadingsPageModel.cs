/*
 * Lists an ultrasonic batch's readings either linearly or as a grid. Setting up a batch column
 * builds a grid reading collection plus row and column header cells, and a statistics update
 * refreshes that collection and rebuilds the headers. The selected reading is kept in step with
 * other pages through "SelectedReadingMessage": the page subscribes when opened and unsubscribes
 * when closed.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class UltrasonicBatchReadingsPageModel : BatchReadingsPageModel<BatchReadingItem, UltrasonicBatch, UltrasonicBatchReading, UltrasonicBatchReadingCollection>
    {
        public UltrasonicBatchReadingsPageModel(IModelService modelService, ISettingsService settingsService)
            : base(modelService, settingsService)
        {

        }

        /// <summary>
        /// Zero-based selection, where -1 means nothing is selected; messages carry the one-based
        /// reading number.
        /// </summary>
        private int _selectedIndex = -1;
        private UltrasonicBatchGridReadingCollection gridReadings;
        private ObservableCollection<FixedGridCell> fixedRows = new ObservableCollection<FixedGridCell>();
        private ObservableCollection<FixedGridCell> fixedColumns = new ObservableCollection<FixedGridCell>();

        public ObservableCollection<FixedGridCell> FixedColumns
        {
            get => fixedColumns;
            set
            {
                if (Equals(fixedColumns, value))
                    return;
                fixedColumns = value;
                RaisePropertyChanged(nameof(FixedColumns));
            }
        }

        public ObservableCollection<FixedGridCell> FixedRows
        {
            get => fixedRows;
            set
            {
                if (Equals(fixedRows, value))
                    return;
                fixedRows = value;
                RaisePropertyChanged(nameof(FixedRows));
            }
        }

        public int GridColumns => Batch.BatchGridColumns;

        public BatchGridDirections GridDirection => Batch.BatchGridDirection;

        public UltrasonicBatchGridReadingCollection GridReadings
        {
            get => gridReadings;
            set
            {
                if (Equals(gridReadings, value))
                    return;
                gridReadings = value;
                RaisePropertyChanged(nameof(GridReadings));
            }
        }

        public int GridRows => Batch.BatchGridRows;

        /// <summary>
        /// IsGridBatch and IsLinearBatch can both be false, for example when only one grid
        /// dimension is nonzero.
        /// </summary>
        public bool IsGridBatch => Batch.BatchGridColumns > 0 && Batch.BatchGridRows > 0;

        public bool IsLinearBatch => Batch.BatchGridColumns == 0 && Batch.BatchGridRows == 0;

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                // When this page receives its own message back, the value is unchanged, so the
                // guard stops a resend loop.
                if (_selectedIndex == value)
                    return;
                _selectedIndex = value;
                RaisePropertyChanged(nameof(SelectedIndex));
                // Sends index + 1, so selecting index 4 announces reading 5.
                MessagingCenterHelper.Send(this, "SelectedReadingMessage", new SelectedReadingDetails { ReadingNumber = SelectedIndex + 1 });
            }
        }

        protected override async Task Closed()
        {
            // Unsubscribing before base.Closed stops further selection messages from reaching a
            // closing page.
            MessagingCenterHelper.Unsubscribe<SelectedReadingDetails>(this, "SelectedReadingMessage");
            await base.Closed();
        }

        protected virtual void HandleSelectedReading(object gauge, SelectedReadingDetails info)
        {
            // Converts the one-based reading number back to an index, and the setter then
            // broadcasts it.
            SelectedIndex = info.ReadingNumber - 1;
        }

        protected override async Task OnStatsiticsUpdated()
        {
            await base.OnStatsiticsUpdated();
            // The existing collection is refreshed, and the headers are then rebuilt from the
            // batch's current dimensions.
            GridReadings.RefreshCollection();
            SetupGrid();
        }

        protected override async Task Opened()
        {
            // Subscribing before base.Opened lets selection messages be handled while the base
            // opening work runs.
            MessagingCenterHelper.Subscribe<SelectedReadingDetails>(this, "SelectedReadingMessage", HandleSelectedReading, null);
            await base.Opened();
        }

        protected override void SetupForBatchColumn()
        {
            base.SetupForBatchColumn();
            // A fresh collection is created for each column setup and bound to the chosen data
            // column.
            GridReadings = new UltrasonicBatchGridReadingCollection();
            GridReadings.Init(Batch, DataColumnIndex);
            SetupGrid();
        }

        private void SetupGrid()
        {
            // Clearing first keeps repeated setups from duplicating header cells.
            FixedRows.Clear();
            FixedColumns.Clear();

            for (int i = 0; i < Batch.BatchGridRows; i++)
                FixedRows.Add(new FixedGridCell { Text = $"{i + 1}" });

            for (int i = 0; i < Batch.BatchGridColumns; i++)
                FixedColumns.Add(new FixedGridCell { Text = TalriZa.Model.Batch.GetGridColumnName(i) ?? "" });
        }

        public class FixedGridCell
        {
            public string Text { get; set; }
        }
    }
}
