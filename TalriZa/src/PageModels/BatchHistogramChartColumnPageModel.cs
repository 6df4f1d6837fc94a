/*
 * Lets the user pick one column of a batch for the histogram chart and stores that choice in
 * settings. Init fills Columns with one item per visible column index and checks the item whose
 * index equals the stored setting. It then passes that item through SelectedItem, which sets the
 * private _selectedItem. SelectedItem works like a radio group: setting it unchecks the previous
 * item and checks the new one, while its getter always returns null. Closed writes the chosen
 * column index back through the settings service, and it needs Init to have set _batch first.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TalriZa.Model;
using TalriZa.Services;
using Galtadex.Mobile;

namespace TalriZa.PageModels
{
    public class BatchHistogramChartColumnPageModel : FreshBasePageModel<BatchHistogramChartColumnPageModelParameter>
    {
        #region Constructors

        /// <summary>
        /// The settings service is read in Init for the current histogram column and written in
        /// Closed.
        /// </summary>
        public BatchHistogramChartColumnPageModel(ISettingsService settingsService)
        {
            this._settingsService = settingsService;
        }

        #endregion


        #region Fields

        private ObservableCollection<ChartColumnsItem> _columns = new ObservableCollection<ChartColumnsItem>();

        private Batch           _batch;
        /// <summary>
        /// Holds the item currently marked as chosen. It stays null until a non-null item is
        /// assigned through SelectedItem, and Closed saves nothing while it is null.
        /// </summary>
        private ChartColumnsItem _selectedItem;

        private ISettingsService _settingsService;

        #endregion


        public class ChartColumnsItem : INotifyPropertyChanged
        {
            #region Fields

            private bool   _checked;
            private int    _columnIndex;
            private string _name;

            #endregion


            #region Public Properties

            public bool Checked
            {
                get { return this._checked; }
                set
                {
                    if (this._checked == value)
                        return;

                    this._checked = value;

                    this.OnPropertyChanged(nameof(Checked));
                }
            }

            public int ColumnIndex
            {
                get { return this._columnIndex; }
                set
                {
                    if (this._columnIndex == value)
                        return;

                    this._columnIndex = value;

                    this.OnPropertyChanged(nameof(ColumnIndex));
                }
            }

            public string Name
            {
                get { return this._name; }
                set
                {
                    if (String.Equals(this._name, value, StringComparison.Ordinal))
                        return;

                    this._name = value;

                    this.OnPropertyChanged(nameof(Name));
                }
            }

            #endregion


            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                // Copying the delegate to a local means a handler removed between the null check
                // and the call cannot cause a null reference.
                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
        }


        #region Public Properties

        public ObservableCollection<ChartColumnsItem> Columns
        {
            get { return this._columns; }
            set
            {
                // For collections, Equals falls back to reference equality, so assigning a
                // different collection with the same items still raises the change.
                if (Equals(this._columns, value))
                    return;

                this._columns = value;

                this.RaisePropertyChanged(nameof(Columns));
            }
        }

        public ChartColumnsItem SelectedItem
        {
            // The getter always returns null; the chosen item is held only in _selectedItem.
            get { return null; }
            set
            {
                // Ignore same item
                if (Equals(this._selectedItem, value))
                    return;

                // Null assignments are ignored, so once an item is chosen the selection cannot be
                // cleared through this property.
                if (value != null)
                {
                    // Unset old item
                    if (this._selectedItem != null)
                        this._selectedItem.Checked = false;

                    // Example: with A checked, selecting B sets A.Checked to false, stores B,
                    // raises the change, then sets B.Checked to true.
                    this._selectedItem = value;

                    this.RaisePropertyChanged(nameof(SelectedItem));

                    // Set new item
                    if (this._selectedItem != null)
                        this._selectedItem.Checked = true;
                }
            }
        }

        #endregion


        #region Public Override Functions

        public override void Init(BatchHistogramChartColumnPageModelParameter parameter)
        {
            base.Init(parameter);

            this._batch          = parameter.Batch;

            var columnIndexes = this._batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

            var currentHistogramChartColumn = this._settingsService.GetHistogramChartColumn(this._batch);

            foreach (var columnIndex in columnIndexes)
            {
                Columns.Add(new ChartColumnsItem()
                            {
                                    ColumnIndex = columnIndex,
                                    Name        = _batch.GetColumn(columnIndex).Name,
                                    Checked     = currentHistogramChartColumn == columnIndex
                });
            }

            // SingleOrDefault throws if more than one item is checked. If the stored column is not
            // among the visible ones, this assigns null, which the setter ignores, so nothing is
            // saved on close. Example: visible indexes 0, 2 and 5 with a stored value of 2 select
            // the item for column 2.
            SelectedItem = Columns.Where(x => x.Checked).SingleOrDefault();
        }

        protected override async Task Closed()
        {
            // Without a choice, the stored setting is left unchanged.
            if (this._selectedItem != null)
            {
                this._settingsService.SetHistogramChartColumn(this._batch, this._selectedItem.ColumnIndex);
            }

            await base.Closed();
        }

        #endregion
    }
}
