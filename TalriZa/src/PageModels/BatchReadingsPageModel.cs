/*
 * Presents one batch's readings and statistics one visible column at a time. Init builds Columns
 * from the batch's visible column indexes and selects the first one. Every change of
 * VisibleColumnIndex goes through SetupForBatchColumn, which points the shared Readings collection
 * at the matching data column and rebuilds Statistics. DataColumnIndex maps the visible position
 * to the batch's real column index, and the next and previous commands move that position within
 * range. When statistics are reported updated, or the page is activated again, the column list is
 * rebuilt and the selection kept in range before readings and statistics are refreshed.
 */
namespace TalriZa.PageModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using TalriZa.Helpers;
    using TalriZa.Model;
    using TalriZa.MVVM;
    using TalriZa.Services;
    using Galtadex.Mobile;

    /// <summary>
    /// Batch readings page model.
    /// </summary>
    /// <typeparam name="T">The <see cref="BatchReadingItem"/> type for the row item.</typeparam>
    /// <typeparam name="K">The <see cref="Batch"/> type.</typeparam>
    /// <typeparam name="L">The <see cref="BatchReading"/> type.</typeparam>
    /// <typeparam name="M">The <see cref="BatchReadingCollection{T,K,L}"/> type.</typeparam>
    public class BatchReadingsPageModel<T, K, L, M> : BatchPageModel<K>
        where T : BatchReadingItem, new()
        where K : Batch
        where L : BatchReading<K>
        where M : BatchReadingCollection<T, K, L>, new()
    {
        /// <summary>
        /// Supplies the per-batch, per-column list of statistic ids that UpdateStatistics hides.
        /// </summary>
        private ISettingsService _settingsService;
        /// <summary>
        /// Holds the columns shown by the page; Init and OnStatsiticsUpdated refill it in place
        /// with Reset rather than replacing it.
        /// </summary>
        private ObservableCollectionFast<BatchColumn> _columns = new ObservableCollectionFast<BatchColumn>();
        /// <summary>
        /// Position within the batch's visible columns, not a batch column index; -1 means no
        /// column is selected, which is also the state when the batch has no visible columns.
        /// </summary>
        private int _visibleColumnIndex = -1;
        /// <summary>
        /// SetupForBatchColumn creates this on first use through the new() constraint, then reuses
        /// it and re-initializes it for each selected column.
        /// </summary>
        private M _readings;
        private int _selectedReadingInfo;
        /// <summary>
        /// UpdateStatistics refills this in place from the selected column's filtered statistics.
        /// </summary>
        private ObservableCollectionFast<FormattedStatistic> _statistics = new ObservableCollectionFast<FormattedStatistic>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchReadingsPageModel{T,K,L,M}"/> class.
        /// </summary>
        /// <param name="modelService">Model service.</param>
        /// <param name="settingsService">Settings service.</param>
        public BatchReadingsPageModel(IModelService modelService, ISettingsService settingsService)
            : base(modelService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Gets or sets the columns to edit.
        /// </summary>
        public ObservableCollectionFast<BatchColumn> Columns
        {
            get
            {
                return _columns;
            }

            set
            {
                // Object.Equals treats two nulls as equal and otherwise defers to the instance's
                // Equals, so assigning the same collection raises no notifications.
                if (Object.Equals(_columns, value))
                {
                    return;
                }

                _columns = value;

                // HasMultipleColumns is derived from Columns.Count, so a new collection may change
                // it as well.
                RaisePropertyChanged(nameof(HasMultipleColumns));
                RaisePropertyChanged(nameof(Columns));
            }
        }

        /// <summary>
        /// Gets the current column description.
        /// </summary>
        public string CurrentColumnDescription
        {
            get
            {
                // Without a selected column there is nothing to describe, so bindings get an empty
                // string.
                if (DataColumnIndex == -1)
                {
                    return "";
                }

                // Builds "LongName (ShortName)" from the selected data column and the short name
                // of its display unit.
                return Batch.GetColumn(DataColumnIndex).LongName + " (" + Batch.GetColumn(DataColumnIndex).GetUnits().DisplayUnit.ShortName + ")";
            }
        }

        /// <summary>
        /// Gets the index of the selected data column.
        /// </summary>
        public int DataColumnIndex
        {
            get
            {
                // Translates the visible position through the batch's visible-column table; for
                // example, with visible indexes {0, 2, 5}, a VisibleColumnIndex of 1 gives data
                // column 2.
                if (VisibleColumnIndex != -1)
                {
                    return Batch.GetVisibleColumnIndexes()[VisibleColumnIndex];
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Gets a value whether the page model has multiple columns.
        /// </summary>
        public bool HasMultipleColumns
        {
            get
            {
                return Columns.Count > 1;
            }
        }

        /// <summary>
        /// Gets the next column command.
        /// </summary>
        public IRelayCommand NextColumnCommand
        {
            get
            {
                return this.AddCommand(() =>
                    {
                        // Steps forward but clamps at the last visible column; with 3 visible
                        // columns and index 2 the index stays 2, so the setter's equality check
                        // skips re-setup. Both commands then re-query CanExecute because a move
                        // can change which end is reached.
                        VisibleColumnIndex = Math.Min(Batch.VisibleColumnCount - 1, VisibleColumnIndex + 1);
                        NextColumnCommand.RaiseCanExecuteChanged();
                        PreviousColumnCommand.RaiseCanExecuteChanged();
                    }, () => VisibleColumnIndex < Batch.VisibleColumnCount - 1);
            }
        }

        /// <summary>
        /// Gets the previous column command.
        /// </summary>
        public IRelayCommand PreviousColumnCommand
        {
            get
            {
                return this.AddCommand(() =>
                    {
                        // Clamps at 0, where the CanExecute of this command becomes false.
                        VisibleColumnIndex = Math.Max(0, VisibleColumnIndex - 1);
                        NextColumnCommand.RaiseCanExecuteChanged();
                        PreviousColumnCommand.RaiseCanExecuteChanged();
                    }, () => VisibleColumnIndex > 0);
            }
        }

        /// <summary>
        /// Gets the command for displaying the reading info.
        /// </summary>
        public virtual IRelayCommand<T> ReadingInfoCommand
        {
            get
            {
                return this.AddAsyncCommand<T>(
                    async (readingitem) =>
                        {
                            // The viewer and its details, note and map tabs are resolved from the
                            // container each time the command runs.
                            BatchReadingViewerPageModel viewer = FreshIOC.Container.Resolve<BatchReadingViewerPageModel>();

                            List<FreshBasePageModel<IBatchReadingPageModelParameter>> tabs =
                                new List<FreshBasePageModel<IBatchReadingPageModelParameter>>();

                            tabs.Add(FreshIOC.Container.Resolve<BatchReadingDetailsPageModel>());

                            tabs.Add(FreshIOC.Container.Resolve<BatchReadingNotePageModel>());

                            tabs.Add(FreshIOC.Container.Resolve<BatchReadingMapPageModel>());

                            // The tab container opens on tab 0, the details tab, and carries the
                            // batch reading at the tapped item's Row, wrapped in a
                            // BatchReadingPageModelParameter.
                            FreshTabNavigationContainer<BatchReadingViewerPageModel, IBatchReadingPageModelParameter> container =
                                new FreshTabNavigationContainer<BatchReadingViewerPageModel, IBatchReadingPageModelParameter>(
                                    viewer,
                                    tabs.ToArray(),
                                    0,
                                    ColorHelper.GaltadexOrange,
                                    new BatchReadingPageModelParameter<IBatchReading>(Batch.GetReading(readingitem.Row)),
                                    "BatchReadingGui");

                            // The reading viewer is shown modally on a new navigation service.
                            await CoreMethods.PushNewNavigationServiceModal(container);
                        }, (readingitem) => IsProcessingInput);
            }
        }

        /// <summary>
        /// Gets or sets the readings.
        /// </summary>
        public M Readings
        {
            get
            {
                return _readings;
            }

            set
            {
                if (Object.Equals(_readings, value))
                {
                    return;
                }

                _readings = value;

                this.RaisePropertyChanged(nameof(Readings));
            }
        }

        /// <summary>
        /// Gets or sets the index of the selected reading info.
        /// </summary>
        public int SelectedReadingInfo
        {
            get
            {
                return _selectedReadingInfo;
            }

            set
            {
                if (_selectedReadingInfo == value)
                {
                    return;
                }

                _selectedReadingInfo = value;

                this.RaisePropertyChanged(nameof(SelectedReadingInfo));
            }
        }

        /// <summary>
        /// Gets the select statistics command.
        /// </summary>
        public IRelayCommand SelectStatisticsCommand
        {
            get
            {
                return this.AddAsyncCommand(
                    async () =>
                        {
                            // Opens the statistics selection page with the current batch and its
                            // statistics object, so choices made there can be read back through
                            // BatchStatistics and the settings service.
                            await
                                CoreMethods
                                .PushPageModel<BatchSelectStatisticsPageModel,
                                               BatchSelectStatisticsPageModelParameter>(
                                                   new BatchSelectStatisticsPageModelParameter(
                                                       Batch,
                                                       BatchStatistics),
                                                   false,
                                                   true);

                        }, () => this.IsProcessingInput);
            }
        }

        /// <summary>
        /// Gets or sets the statistics to display.
        /// </summary>
        public ObservableCollectionFast<FormattedStatistic> Statistics
        {
            get
            {
                return _statistics;
            }

            set
            {
                if (Object.Equals(_statistics, value))
                {
                    return;
                }

                _statistics = value;

                RaisePropertyChanged(nameof(Statistics));
            }
        }

        /// <summary>
        /// Gets or sets the index of the visible selected column.
        /// </summary>
        public int VisibleColumnIndex
        {
            get
            {
                return _visibleColumnIndex;
            }

            set
            {
                if (_visibleColumnIndex == value)
                {
                    return;
                }

                if (_visibleColumnIndex != value)
                {
                    // The field is set before any notification so handlers reading DataColumnIndex
                    // or CurrentColumnDescription see the new column; SetupForBatchColumn then
                    // re-targets Readings and Statistics to it.
                    _visibleColumnIndex = value;
                    this.RaisePropertyChanged(nameof(DataColumnIndex));
                    RaisePropertyChanged(nameof(CurrentColumnDescription));

                    this.RaisePropertyChanged(nameof(VisibleColumnIndex));

                    this.SetupForBatchColumn();
                }
            }
        }

        /// <summary>
        /// Gets the settings service.
        /// </summary>
        protected ISettingsService SettingsService
        {
            get
            {
                return _settingsService;
            }
        }

        /// <summary>
        /// Init the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public override void Init(BatchPageModelParameter parameter)
        {
            // Runs before the column list is built, which reads Batch.
            base.Init(parameter);
            var columns = new List<BatchColumn>();

            var visibleIndexes = Batch.GetVisibleColumnIndexes();

            foreach (var index in visibleIndexes)
            {
                columns.Add(Batch.GetColumn(index));
            }

            if (visibleIndexes.Length > 0)
            {
                // The field is written directly so the setter's SetupForBatchColumn does not run
                // before Columns is filled; the single call at the end of the method does that
                // work once.
                _visibleColumnIndex = 0;
            }
            else
            {
                _visibleColumnIndex = -1;
            }

            Columns.Reset(columns);
            SetupForBatchColumn();
        }

        /// <summary>
        /// Activated the instance.
        /// </summary>
        protected override async Task Activated()
        {
            await base.Activated();

            // Statistics and visible columns can change while the page is hidden, so they are refreshed
            // whenever it is shown again.
            await OnStatsiticsUpdated();
        }

        /// <summary>
        /// Called when the statistics are updated.
        /// </summary>
        protected override async Task OnStatsiticsUpdated()
        {
            await base.OnStatsiticsUpdated();

            // Rebuilds the visible column list the same way Init does and compares it element by
            // element with the current one; only a difference triggers the reset and
            // notifications.
            var columns = new List<BatchColumn>();

            var visibleIndexes = Batch.GetVisibleColumnIndexes();

            foreach (var index in visibleIndexes)
            {
                columns.Add(Batch.GetColumn(index));
            }

            if (!Columns.SequenceEqual(columns))
            {
                Columns.Reset(columns);
                // Keeps the selection in range after the list shrinks: for example, index 3 with 2
                // visible columns becomes 0, and an out-of-range index with no visible columns
                // becomes -1. The field is written directly, so the notifications below are raised
                // by hand.
                if (_visibleColumnIndex >= visibleIndexes.Length)
                {
                    if (visibleIndexes.Length > 0)
                    {
                        _visibleColumnIndex = 0;
                    }
                    else
                    {
                        _visibleColumnIndex = -1;
                    }
                }

                // The command properties are raised so bindings pick up commands whose CanExecute
                // reflects the new column count; the index is raised so the shown column follows it.
                RaisePropertyChanged(nameof(VisibleColumnIndex));
                RaisePropertyChanged(nameof(NextColumnCommand));
                RaisePropertyChanged(nameof(PreviousColumnCommand));
                RaisePropertyChanged(nameof(HasMultipleColumns));
                RaisePropertyChanged(nameof(DataColumnIndex));
                RaisePropertyChanged(nameof(CurrentColumnDescription));
                // Re-targets Readings even when the index did not change, because the column at
                // that position may be a different one.
                SetupForBatchColumn();
            }

            // Runs whether or not the columns changed; Readings is created by SetupForBatchColumn,
            // which Init calls, so this expects Init to have run first.
            Readings.RefreshCollection();

            UpdateStatistics();
        }

        /// <summary>
        /// Setups for the batch column.
        /// </summary>
        protected virtual void SetupForBatchColumn()
        {
            // Created only on the first setup; later calls reuse the same instance, so bindings to
            // Readings keep the same object across column changes.
            if (Readings == null)
            {
                Readings = new M();
            }

            // DataColumnIndex is -1 here when the batch has no visible columns.
            Readings.Init(Batch, DataColumnIndex);

            UpdateStatistics();
        }

        private void UpdateStatistics()
        {
            // With no selected column the existing Statistics are left as they are rather than
            // cleared.
            if (DataColumnIndex != -1)
            {
                // Statistics come from the real data column, not the visible position, and are
                // filtered against the ids the settings service marks as excluded for this batch
                // and column.
                var formattedStatistics = BatchStatistics.GetBatchColumnStatistics(this.DataColumnIndex).GetFormattedStatistics();
                var excludedStatistics = _settingsService.GetExcludedStatistics(Batch, this.DataColumnIndex);

                Statistics.Reset(formattedStatistics.Where(x => !excludedStatistics.Contains(x.Id)));
            }
        }
    }
}
