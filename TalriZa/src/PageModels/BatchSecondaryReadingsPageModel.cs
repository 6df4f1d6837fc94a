/*
 * Lets the user choose which batch columns the live reading tab shows, translating between
 * positions in the Columns list and the batch's column indexes. Init must run first: it sets the
 * batch, reads the visible columns and loads the stored primary and secondary choices from the
 * settings service. After Init, each change to the primary selection or to any secondary slot is
 * written straight back to the settings. While the page is open, Opened and Closed hook the gauge
 * service's collection so that GaugeConnected is raised again whenever gauges come or go.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class BatchSecondaryReadingsPageModelParameter
    {
        public BatchSecondaryReadingsPageModelParameter(Batch batch)
        {
            Batch = batch;
        }

        public Batch Batch { get; }
    }

    /// <summary>
    /// Chooses the column the live reading tab shows large (primary) and up to five shown beside
    /// it (secondary), kept in the settings for the batch type; it also shows whether the batch's
    /// gauge is connected. Position 0 of Columns is "none", the others the batch's visible
    /// columns.
    /// </summary>
    public class BatchSecondaryReadingsPageModel : FreshBasePageModel<BatchSecondaryReadingsPageModelParameter>
    {
        /// <summary>
        /// Init always fills exactly this many secondary slots. Stored lists that are shorter are
        /// padded with 0 ("none"), and entries beyond the fifth are ignored.
        /// </summary>
        private const int SecondaryCount = 5;
        private readonly ISettingsService _settingsService;
        private readonly IGaugeService _gaugeService;
        private Batch _batch;
        private int[] _visibleColumns;
        private int _selectedPrimaryReading;

        public BatchSecondaryReadingsPageModel(ISettingsService settingsService, IGaugeService gaugeService)
        {
            _settingsService = settingsService;
            _gaugeService = gaugeService;
        }

        public List<string> Columns { get; private set; }

        public string Gauge => _batch.GaugeId;

        /// <summary>
        /// Reads the service's gauge list at each call. GaugesChanged makes the view call it again.
        /// </summary>
        public bool GaugeConnected => _gaugeService.Gauges.Any(x => x.SerialNumber == _batch.GaugeId);

        public int SelectedPrimaryReading
        {
            get => _selectedPrimaryReading;
            set
            {
                if (_selectedPrimaryReading == value)
                    return;

                _selectedPrimaryReading = value;
                // The settings get a column index, not a list position, so picking position 0
                // stores -1.
                _settingsService.SetPrimaryReadingColumn(_batch, ToColumn(value));
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<int> SelectedSecondaryReadings { get; } = new ObservableCollection<int>();

        public IRelayCommand ConnectGaugeCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopupPageModel<BluetoothTypePopupPageModel, BluetoothTypePopupPageModelParameter>(new BluetoothTypePopupPageModelParameter(_batch.GaugeId));
        }, () => IsProcessingInput);

        /// <summary>
        /// Example with visible columns {2, 5, 7}: position 0 gives -1, 1 gives 2, 3 gives 7, and 4
        /// is out of range so it gives -1.
        /// </summary>
        private int ToColumn(int position) => position <= 0 || position > _visibleColumns.Length ? -1 : _visibleColumns[position - 1];

        /// <summary>
        /// A column that is not visible, including -1, makes IndexOf return -1, so the +1 turns it
        /// into position 0 ("none"). With {2, 5, 7}, column 5 gives 2 and column 9 gives 0.
        /// </summary>
        private int ToPosition(int column) => System.Array.IndexOf(_visibleColumns, column) + 1;

        public override void Init(BatchSecondaryReadingsPageModelParameter parameter)
        {
            base.Init(parameter);
            _batch = parameter.Batch;
            _visibleColumns = _batch.GetVisibleColumnIndexes();
            Columns = new[] { AppResources.None }.Concat(_visibleColumns.Select(x => _batch.GetColumn(x).LongName)).ToList();
            // Set on the field rather than the property, so loading the stored value does not
            // write it back to the settings.
            _selectedPrimaryReading = ToPosition(_settingsService.GetPrimaryReadingColumn(_batch));

            var secondary = _settingsService.GetSecondaryReadingColumns(_batch);
            for (var i = 0; i < SecondaryCount; i++)
                SelectedSecondaryReadings.Add(i < secondary.Length ? ToPosition(secondary[i]) : 0);
            // Subscribed only after the slots are filled, so the Adds above do not write to the
            // settings.
            SelectedSecondaryReadings.CollectionChanged += SecondaryChanged;
        }

        private void SecondaryChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every change rewrites all five slots as column indexes, and empty slots are stored
            // as -1.
            _settingsService.SetSecondaryReadingColumns(_batch, SelectedSecondaryReadings.Select(ToColumn).ToArray());
        }

        protected override async Task Opened()
        {
            _gaugeService.Gauges.CollectionChanged += GaugesChanged;
            await base.Opened();
        }

        protected override async Task Closed()
        {
            _gaugeService.Gauges.CollectionChanged -= GaugesChanged;
            await base.Closed();
        }

        private void GaugesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(GaugeConnected));
        }
    }
}
