/*
 * Drives a live-reading batch screen that shows the latest primary reading, five secondary reading
 * slots and per-column statistics. When the batch has a multi-collect layout, it also shows a
 * paged picture whose overlay markers are coloured by limit status. Opened subscribes to live
 * reading messages and to changes in the gauge list, and Closed removes both subscriptions.
 * Activated, statistics updates and gauge changes all call Update, which rebuilds the display from
 * the stored batch; preview messages overwrite the shown values until the next Update. Update,
 * UpdateCollectReadings and UpdateCollectImage share the cached collect, the page list, the
 * selected page and the reading index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Works with any Batch subtype T; the batch type also decides which connected gauge types may
    /// be bound to it in HandleGaugesChanged.
    /// </summary>
    public class BatchLiveReadingPageModel<T> : BatchPageModel<T>
        where T : Batch
    {
        #region Fields

        private IBluetoothService _bluetoothService;
        /// <summary>
        /// Cached multi-collect layout. Update compares it by name, Guid and total reading count to
        /// decide whether pages and overlays must be rebuilt, and null means no collect is shown.
        /// </summary>
        private MultiCollect _collect;
        private IGaugeService _gaugeService;
        /// <summary>
        /// Most recent live message that supports this batch, whether preview or not; null until
        /// the first such message arrives.
        /// </summary>
        private ILiveReadingMessageParams _lastReading;
        private ISettingsService _settingsService;
        private ImageSource _collectImage;
        /// <summary>
        /// Starts at int.MinValue so it can never equal CollectReadingAreaIndex, which is always -1
        /// or higher. The first UpdateCollectImage call therefore always draws, and Update resets
        /// the field to this value when the collect changes.
        /// </summary>
        private int _collectImageAreaIndex = int.MinValue;
        /// <summary>
        /// Position of the reading awaiting the gauge within the selected page, or -1 when that
        /// reading is not on the selected page.
        /// </summary>
        private int _collectReadingIndex = -1;
        /// <summary>
        /// Zero-based page in CollectPages, or -1 when there are no pages.
        /// </summary>
        private int _selectedCollectPage = -1;
        private string _gauge = "";
        private string _reading = "";
        private string _readingColumn = "";
        private string _readingUnit = "";
        private string _collectColumns = "";
        private ReadingStatus _readingStatus;
        private ObservableCollection<SecondaryReadingItem> _secondaryReadings = new ObservableCollection<SecondaryReadingItem>();
        private ObservableCollection<StatisticGroupItem> _statistics = new ObservableCollection<StatisticGroupItem>();

        #endregion Fields

        #region Constructors

        public BatchLiveReadingPageModel(IModelService modelService, IGaugeService gaugeService, IBluetoothService bluetoothService, ISettingsService settingsService)
                                        : base(modelService)
        {
            _gaugeService = gaugeService;
            _bluetoothService = bluetoothService;
            _settingsService = settingsService;

            // HandleLiveReading and Update index these slots directly by position in the settings'
            // secondary column array, so that array must have no more than five entries.
            SecondaryReadings.Add(new SecondaryReadingItem { Column = "", Value = "" });
            SecondaryReadings.Add(new SecondaryReadingItem { Column = "", Value = "" });
            SecondaryReadings.Add(new SecondaryReadingItem { Column = "", Value = "" });
            SecondaryReadings.Add(new SecondaryReadingItem { Column = "", Value = "" });
            SecondaryReadings.Add(new SecondaryReadingItem { Column = "", Value = "" });
        }

        #endregion Constructors

        #region Properties

        public ImageSource CollectImage
        {
            get { return _collectImage; }
            set
            {
                if (Equals(_collectImage, value))
                {
                    return;
                }
                _collectImage = value;
                RaisePropertyChanged("CollectImage");
            }
        }

        /// <summary>
        /// Holds one overlay item per reading position across all areas, in area order then reading
        /// order; UpdateCollectReadings fills CollectItems[j] on the assumption that this order
        /// holds.
        /// </summary>
        public ObservableCollection<CollectReadingItem> CollectItems { get; } = new ObservableCollection<CollectReadingItem>();

        public int CollectReadingIndex
        {
            get { return _collectReadingIndex; }
            set
            {
                if (_collectReadingIndex == value)
                {
                    return;
                }
                _collectReadingIndex = value;
                // CollectReadingAreaIndex is computed from this index, so bindings to it are told
                // to re-read as well.
                RaisePropertyChanged("CollectReadingAreaIndex");
                RaisePropertyChanged("CollectReadingIndex");
            }
        }

        public IRelayCommand DeleteLastReadingCommand
        {
            get
            {
                // Asks for confirmation, then removes the final row. The command is enabled only
                // while input is processed and at least one row exists, so RowCount - 1 is never
                // negative here.
                return AddAsyncCommand(async () =>
                {
                    if (await CoreMethods.DisplayAlert(AppResources.Delete, AppResources.DeleteLastReading, AppResources.Yes, AppResources.No))
                    {
                        Batch.DeleteAfterAndIncludingRow(Batch.RowCount - 1);
                    }
                }, () => IsProcessingInput && Batch.RowCount > 0);
            }
        }

        public string Gauge
        {
            get { return _gauge; }
            set
            {
                if (string.Equals(_gauge, value))
                {
                    return;
                }
                _gauge = value;
                RaisePropertyChanged("Gauge");
            }
        }

        public bool GaugeConnected
        {
            // True when exactly one connected gauge has the batch's GaugeId; SingleOrDefault
            // throws InvalidOperationException if more than one does.
            get { return _gaugeService.Gauges.SingleOrDefault(x => x.SerialNumber == Batch.GaugeId) != null; }
        }

        public bool HasSecondaryReadings
        {
            // True when any slot has a column header. Slot changes do not notify through this
            // property, so HandleLiveReading and Update raise it by hand.
            get { return SecondaryReadings.Any(x => !string.IsNullOrEmpty(x.Column)); }
        }

        public IRelayCommand NextCollectPageCommand
        {
            get
            {
                return AddCommand(() =>
                {
                    // Goes through the SelectedCollectPage setter, which refills the overlays for
                    // the new page; the command is enabled only until the last page.
                    SelectedCollectPage++;
                }, () => SelectedCollectPage < CollectPages.Count - 1);
            }
        }

        public IRelayCommand PreviousCollectPageCommand
        {
            get
            {
                return AddCommand(() =>
                {
                    // Enabled only above page zero, so the index never drops below zero through
                    // this command.
                    SelectedCollectPage--;
                }, () => SelectedCollectPage > 0);
            }
        }

        public string Reading
        {
            get { return _reading; }
            private set
            {
                if (string.Equals(_reading, value))
                {
                    return;
                }
                _reading = value;
                RaisePropertyChanged("Reading");
            }
        }

        public string ReadingColumn
        {
            get { return _readingColumn; }
            private set
            {
                if (string.Equals(_readingColumn, value))
                {
                    return;
                }
                _readingColumn = value;
                RaisePropertyChanged("ReadingColumn");
            }
        }

        public ReadingStatus ReadingStatus
        {
            get { return _readingStatus; }
            private set
            {
                if (_readingStatus == value)
                {
                    return;
                }
                _readingStatus = value;
                RaisePropertyChanged("ReadingStatus");
            }
        }

        public string ReadingUnit
        {
            get { return _readingUnit; }
            private set
            {
                if (string.Equals(_readingUnit, value))
                {
                    return;
                }
                _readingUnit = value;
                RaisePropertyChanged("ReadingUnit");
            }
        }

        public string CollectColumns
        {
            get { return _collectColumns; }
            set
            {
                if (string.Equals(_collectColumns, value))
                {
                    return;
                }
                _collectColumns = value;
                RaisePropertyChanged("CollectColumns");
            }
        }

        /// <summary>
        /// Replacing the collection also announces HasSecondaryReadings, because that value is
        /// derived from the slots.
        /// </summary>
        public ObservableCollection<SecondaryReadingItem> SecondaryReadings
        {
            get { return _secondaryReadings; }
            set
            {
                if (Equals(_secondaryReadings, value))
                {
                    return;
                }
                _secondaryReadings = value;
                RaisePropertyChanged("HasSecondaryReadings");
                RaisePropertyChanged("SecondaryReadings");
            }
        }

        public int SelectedCollectPage
        {
            get { return _selectedCollectPage; }
            set
            {
                if (_selectedCollectPage == value)
                {
                    return;
                }
                if (value != _selectedCollectPage)
                {
                    _selectedCollectPage = value;
                    RaisePropertyChanged("SelectedCollectPage");
                    // UpdateCollectReadings may set SelectedCollectPage again; the equality check
                    // above ends that nested call once the value stops changing.
                    UpdateCollectReadings();
                }
            }
        }

        public IRelayCommand SelectReadingCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    // With more than one column, opens the chooser for secondary readings; a
                    // single-column batch instead opens the Bluetooth type popup for its gauge.
                    if (Batch.ColumnCount > 1)
                    {
                        await CoreMethods.PushPageModel<BatchSecondaryReadingsPageModel, BatchSecondaryReadingsPageModelParameter>(new BatchSecondaryReadingsPageModelParameter(Batch));
                    }
                    else
                    {
                        await CoreMethods.PopupPageModel<BluetoothTypePopupPageModel, BluetoothTypePopupPageModelParameter>(new BluetoothTypePopupPageModelParameter(Batch.GaugeId));
                    }
                }, () => IsProcessingInput);
            }
        }

        public IRelayCommand SelectStatisticsCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    await CoreMethods.PushPageModel<BatchLiveReadingSetupPageModel, BatchLiveReadingSetupPageModelParameter>(new BatchLiveReadingSetupPageModelParameter(Batch, BatchStatistics));
                }, () => IsProcessingInput);
            }
        }

        public bool ShowCollect
        {
            // ShowCollect and ShowStatistics are always opposites, so exactly one of the two
            // panels is shown; Update raises both together.
            get { return Batch.ShowCollect && Batch.HasMultiCollect; }
        }

        public bool ShowStatistics
        {
            get { return !ShowCollect; }
        }

        public ObservableCollection<StatisticGroupItem> Statistics
        {
            get { return _statistics; }
            set
            {
                if (Equals(_statistics, value))
                {
                    return;
                }
                _statistics = value;
                RaisePropertyChanged("Statistics");
            }
        }

        protected int CollectIncludedCount
        {
            // Counts the included readings plus one slot for the reading pending on a connected
            // gauge; for example, 9 included readings with the gauge connected give 10.
            get { return Batch.IncludedCount + (GaugeConnected ? 1 : 0); }
        }

        protected ILiveReadingMessageParams LastReading
        {
            get { return _lastReading; }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Holds one label item per page of TotalReadingCount readings, with the newest page last.
        /// </summary>
        public ObservableCollection<CollectPageItem> CollectPages { get; } = new ObservableCollection<CollectPageItem>();
        public int CollectImageAreaIndex
        {
            get { return _collectImageAreaIndex; }
            set
            {
                if (_collectImageAreaIndex == value)
                {
                    return;
                }
                _collectImageAreaIndex = value;
                RaisePropertyChanged("CollectImageAreaIndex");
            }
        }

        public int CollectReadingAreaIndex
        {
            get
            {
                // Walks the areas in order, counting readings until the running count reaches
                // CollectReadingIndex. For example, with areas of 3 and 4 readings, index 5 falls
                // in area 1. Returns -1 when there is no collect, when the index is -1, or when
                // the index is past the last reading.
                if (_collect != null)
                {
                    int readingIndex = 0;
                    for (int i = 0; i < _collect.Areas.Count; i++)
                    {
                        foreach (var areaReading in _collect.Areas[i].Readings)
                        {
                            if (readingIndex == CollectReadingIndex)
                            {
                                return i;
                            }
                            readingIndex++;
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Picks one of three backgrounds. A cropped area is used when the last page is selected
        /// and the pending reading lies in a known area; the whole collect image is used otherwise;
        /// a fixed transparent image is used when the collect has none. It redraws only when the
        /// area index changes and stores that index, so repeated calls do nothing. Overlay items
        /// are recreated with placeholder colour and text, and UpdateCollectReadings fills in their
        /// values afterwards. Both callers ensure that _collect is not null.
        /// </summary>
        private void UpdateCollectImage()
        {
            // A collect with image bytes gets its own picture, unless its Guid equals this fixed
            // value; in that case it falls through to the fixed background.
            if (_collect.Image.Length > 0 && _collect.Guid != "f32343f3-53fa-43db-83ba-df3a17237b35")
            {
                // showing collect image
                if (SelectedCollectPage == CollectPages.Count - 1 && CollectReadingIndex != -1 && CollectReadingAreaIndex >= 0 && CollectReadingAreaIndex < _collect.Areas.Count)
                {
                    // next reading is in the collect image area
                    if (CollectImageAreaIndex != CollectReadingAreaIndex) //<-- hack to get round issue where user manually taps on to next collect image
                    {
                        // set a new collect images so that it fits exactly onto the lcd screen
                        CollectImageAreaIndex = CollectReadingAreaIndex;
                        // Crops the chosen area out of the full image using the area's X, Y, Width
                        // and Height through ImageHelper.GetSubImage, so that the area fills the
                        // view.
                        CollectImage = ImageSource.FromStream(() => new MemoryStream(ImageHelper.GetSubImage(_collect.Image, _collect.Areas[CollectImageAreaIndex].X, _collect.Areas[CollectImageAreaIndex].Y, _collect.Areas[CollectImageAreaIndex].Width, _collect.Areas[CollectImageAreaIndex].Height)));

                        // add all overlay rectangles
                        CollectItems.Clear();
                        for (int i = 0; i < _collect.Areas.Count; i++)
                        {
                            for (int j = 0; j < _collect.Areas[i].Readings.Count; j++)
                            {
                                // In the cropped view, reading positions are used as they stand,
                                // relative to the area. Every reading still gets an item, with
                                // only the current area's items visible, so item indexes match
                                // those of the full-image case.
                                var x = _collect.Areas[i].Readings[j].X;
                                var y = _collect.Areas[i].Readings[j].Y;
                                var w = 0.05f;
                                var h = 0.05f;
                                CollectItems.Add(new CollectReadingItem
                                {
                                    Visible = (i == CollectImageAreaIndex),
                                    Rectangle = new Rectangle(x, y, w, h),
                                    ColorItems = { Color.FromHex("#0D69AB") },
                                    TextItems = { "" }
                                });
                            }
                        }
                    }
                }
                else if (CollectImageAreaIndex != CollectReadingAreaIndex) //<-- hack to get round issue where user manually taps on to next collect image
                {
                    // set the background to be the whole collect image
                    CollectImageAreaIndex = CollectReadingAreaIndex;
                    CollectImage = ImageSource.FromStream(() => new MemoryStream(_collect.Image));

                    // add all overlay rectangles for the full image
                    CollectItems.Clear();
                    foreach (var area in _collect.Areas)
                    {
                        // Dividing by 1/Width is the same as multiplying by Width, which maps an
                        // area-relative position onto the whole image; for example, area X 0.5,
                        // Width 0.4 and reading X 0.25 give 0.5 + 0.25 * 0.4 = 0.6.
                        var wh = 1f / area.Width;
                        var hh = 1f / area.Height;
                        for (int i = 0; i < area.Readings.Count; i++)
                        {
                            var reading = area.Readings[i];
                            var x = area.X + reading.X / wh;
                            var y = area.Y + reading.Y / hh;
                            var w = 0.05f;
                            var h = 0.05f;
                            CollectItems.Add(new CollectReadingItem
                            {
                                Visible = true,
                                Rectangle = new Rectangle(x, y, w, h),
                                ColorItems = { Color.FromHex("#0D69AB") },
                                TextItems = { "" }
                            });
                        }
                    }
                }
            }
            else if (CollectImageAreaIndex != CollectReadingAreaIndex) //<-- hack to get round issue where user manually taps on to next collect image
            {
                // no collect image, therefore set the background image to be a fixed background
                CollectImageAreaIndex = CollectReadingAreaIndex;
                CollectImage = ImageSource.FromStream(() => new MemoryStream(GetFixedBackground()));

                // add all overlay rectangles for the full image
                CollectItems.Clear();
                foreach (var area in _collect.Areas)
                {
                    // Uses the same area-to-image mapping as the full-image branch, so markers sit
                    // where they would on the collect picture; every marker has the fixed 0.05
                    // size.
                    var wh = 1f / area.Width;
                    var hh = 1f / area.Height;
                    for (int i = 0; i < area.Readings.Count; i++)
                    {
                        var reading = area.Readings[i];
                        var x = area.X + reading.X / wh;
                        var y = area.Y + reading.Y / hh;
                        var w = 0.05f;
                        var h = 0.05f;
                        CollectItems.Add(new CollectReadingItem
                        {
                            Visible = true,
                            Rectangle = new Rectangle(x, y, w, h),
                            ColorItems = { Color.FromHex("#0D69AB") },
                            TextItems = { "" }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The transparent background is read from the TalriZa.Portable assembly's embedded
        /// resource. The assembly is found by name among the loaded assemblies.
        /// </summary>
        private byte[] GetFixedBackground()
        {
            // have to pull the assembly out like this, or it won't pull it out as it is zero bytes long
            var assembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(x => x.GetName().Name == "TalriZa.Portable");
            // Copies the resource into memory so that each ImageSource.FromStream call can wrap
            // the returned bytes in a fresh MemoryStream after the resource stream is disposed.
            using (var ms = new MemoryStream())
            {
                using (var stream = assembly.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
        protected override async Task Activated()
        {
            await base.Activated();

            // Refreshes after the base activation so the display reflects any rows or settings
            // changed while the page was hidden.
            Update();
        }

        protected override async Task Closed()
        {
            // Undoes exactly the two subscriptions made in Opened. Opened and Closed must be
            // paired, or HandleGaugesChanged is attached twice and Update runs twice for each
            // gauge list change.
            MessagingCenterHelper.Unsubscribe<ILiveReadingMessageParams>(this, "LiveReadingMessage");
            _gaugeService.Gauges.CollectionChanged -= HandleGaugesChanged;
            await base.Closed();
        }

        /// <summary>
        /// Ignores messages that do not support this batch. LastReading is updated for every
        /// supported message, but the display changes only for previews. Shown values come from the
        /// message rather than from stored rows, so the next Update replaces them with the last
        /// stored row.
        /// </summary>
        protected virtual void HandleLiveReading(object gauge, ILiveReadingMessageParams reading)
        {
            if (reading.SupportsBatch(Batch))
            {
                _lastReading = reading;

                if (reading.IsPreview)
                {
                    // The settings give the column Id of the primary reading. A negative Id, or
                    // one with no matching item, clears the primary display.
                    var primaryReadingColumnIndex = _settingsService.GetPrimaryReadingColumn(Batch);
                    var items = reading.GetReadings(ModelService.Units, Batch);
                    var primaryReading = items.SingleOrDefault(x => x.Id == primaryReadingColumnIndex);
                    if (primaryReading != null && primaryReadingColumnIndex >= 0)
                    {
                        ReadingColumn = primaryReading.Header;
                        Reading = primaryReading.Value;
                        ReadingStatus = primaryReading.Status;
                    }
                    else
                    {
                        Reading = "";
                        ReadingColumn = "";
                        ReadingStatus = ReadingStatus.Default;
                    }

                    var secondaryColumnIndexes = _settingsService.GetSecondaryReadingColumns(Batch);
                    for (int i = 0; i < secondaryColumnIndexes.Length; i++)
                    {
                        // Preview slots use the item header and ValueEx, while Update fills the
                        // same slots from the column name and ToDisplayStringWithUnit.
                        var reading2 = items.SingleOrDefault(x => x.Id == secondaryColumnIndexes[i]);
                        if (reading2 != null && secondaryColumnIndexes[i] >= 0)
                        {
                            SecondaryReadings[i].Column = reading2.Header;
                            SecondaryReadings[i].Value = reading2.ValueEx;
                            SecondaryReadings[i].Status = reading2.Status;
                        }
                        else
                        {
                            SecondaryReadings[i].Column = "";
                            SecondaryReadings[i].Value = "";
                            SecondaryReadings[i].Status = ReadingStatus.Default;
                        }
                    }
                }
                // Raised for every supported message, because changes to a slot's Column do not
                // notify this page model.
                RaisePropertyChanged("HasSecondaryReadings");
            }
        }

        protected override async Task OnStatsiticsUpdated()
        {
            await base.OnStatsiticsUpdated();
            
            // New statistics change both the statistics groups and the collect colours, so the
            // whole display is rebuilt.
            Update();
        }

        protected override async Task Opened()
        {
            await base.Opened();

            // Live readings arrive on the "LiveReadingMessage" key; gauge list changes may bind a
            // gauge to an unassigned batch.
            MessagingCenterHelper.Subscribe<ILiveReadingMessageParams>(this, "LiveReadingMessage", HandleLiveReading, null);
            _gaugeService.Gauges.CollectionChanged += HandleGaugesChanged;
        }

        /// <summary>
        /// Rebuilds everything shown from stored data: the last row's primary and secondary values,
        /// the column and unit labels, the gauge label, the statistics groups and the multi-collect
        /// pages and overlays. It runs on activation, on statistics updates and on gauge list
        /// changes.
        /// </summary>
        protected virtual void Update()
        {
            var primaryReadingColumnIndex = _settingsService.GetPrimaryReadingColumn(Batch);
            var primaryReadingColumn = primaryReadingColumnIndex >= 0 ? Batch.GetColumn(primaryReadingColumnIndex) : null;

            if (Batch.RowCount > 0)
            {
                var lastReading = Batch.GetReading(Batch.RowCount - 1);
                // A last row that is excluded from statistics leaves the previously shown primary
                // and secondary values as they were.
                if (lastReading.IncludeInStats)
                {
                    if (primaryReadingColumnIndex >= 0)
                    {
                        Reading = lastReading.ToDisplayString(primaryReadingColumnIndex);
                        // Converts the row's limit check for the primary column into the status
                        // used for highlighting.
                        ReadingStatus = Batch.OutsideLimitForHighlight(primaryReadingColumnIndex, lastReading[primaryReadingColumnIndex]).ToReadingStatus();
                    }
                    else
                    {
                        Reading = "";
                        ReadingStatus = ReadingStatus.Default;
                    }

                    var visibleColumnIndexes = Batch.GetVisibleColumnIndexes();
                    var secondaryColumnIndexes = _settingsService.GetSecondaryReadingColumns(Batch);
                    for (int i = 0; i < secondaryColumnIndexes.Length; i++)
                    {
                        // A secondary slot is filled only when its configured column is
                        // non-negative and currently visible; otherwise it is cleared.
                        if (secondaryColumnIndexes[i] >= 0 && visibleColumnIndexes.Contains(secondaryColumnIndexes[i]))
                        {
                            var column = Batch.GetColumn(secondaryColumnIndexes[i]);
                            SecondaryReadings[i].Column = column.Name;
                            SecondaryReadings[i].Value = lastReading.ToDisplayStringWithUnit(secondaryColumnIndexes[i]);
                            SecondaryReadings[i].Status = Batch.OutsideLimitForHighlight(secondaryColumnIndexes[i], lastReading[secondaryColumnIndexes[i]]).ToReadingStatus();
                        }
                        else
                        {
                            SecondaryReadings[i].Column = "";
                            SecondaryReadings[i].Value = "";
                            SecondaryReadings[i].Status = ReadingStatus.Default;
                        }
                    }
                }
            }
            else
            {
                // With no rows, the reading and slot texts are cleared, while the statuses keep
                // their last values.
                Reading = "";
                for (int i = 0; i < SecondaryReadings.Count; i++)
                {
                    SecondaryReadings[i].Column = "";
                    SecondaryReadings[i].Value = "";
                }
            }
            // Labels come from the configured primary column even when there are no rows, so the
            // header and unit stay visible on an empty batch.
            ReadingColumn = primaryReadingColumn != null ? primaryReadingColumn.Name : "";
            ReadingUnit = primaryReadingColumn != null ? primaryReadingColumn.GetUnits().DisplayUnit.ShortName : "";
            Gauge = Batch.GaugeType + " " + Batch.GaugeId;

            // Builds a fresh collection and swaps it in, so the Statistics setter raises a single
            // change. Each visible column becomes one group, minus the statistic Ids excluded in
            // settings.
            var statistics = new ObservableCollection<StatisticGroupItem>();
            foreach (var columnIndex in Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts())
            {
                var column = Batch.GetColumn(columnIndex);
                var columnStatistics = BatchStatistics.GetBatchColumnStatistics(columnIndex).GetFormattedStatistics();
                var excludedStatistics = _settingsService.GetExcludedStatistics(Batch, columnIndex);
                var group = new StatisticGroupItem { Column = column.LongName };
                foreach (var columnStatistic in columnStatistics)
                {
                    if (!excludedStatistics.Contains(columnStatistic.Id))
                    {
                        group.Add(columnStatistic);
                    }
                }
                statistics.Add(group);
            }
            Statistics = statistics;

            var collect = Batch.MultiCollect;
            if (collect != null)
            {
                // Rebuilds when a collect first appears or when its name, Guid or total reading
                // count differs. Otherwise the existing pages stay, and UpdateCollectReadings adds
                // or trims pages as readings change.
                if (_collect == null || _collect.Name != collect.Name || _collect.Guid != collect.Guid || collect.TotalReadingCount != _collect.TotalReadingCount)
                {
                    _collect = collect;
                    CollectPages.Clear();
                    // Resetting to int.MinValue forces UpdateCollectImage to draw for the new
                    // layout.
                    CollectImageAreaIndex = int.MinValue;
                    // TotalReadingCount must be greater than zero for this loop to end. With 4
                    // readings per page and a count of 10, i takes 0, 4 and 8, giving "1 - 4", "5
                    // - 8" and "9 - 12".
                    for (int i = 0; i < CollectIncludedCount; i += _collect.TotalReadingCount)
                    {
                        CollectPages.Add(new CollectPageItem { Text = string.Format("{0} - {1}", i + 1, i + _collect.TotalReadingCount) });
                    }
                    // The setter also runs UpdateCollectReadings when the page number changes. If
                    // the number is unchanged the setter does nothing, so UpdateCollectImage is
                    // called directly and UpdateCollectReadings below fills in the values.
                    SelectedCollectPage = CollectPages.Count - 1;
                 
                    UpdateCollectImage();
                    var result = "";
                    // Joins the names of the multi-collect columns with ", ", for example "A, B",
                    // with no separator before the first name.
                    foreach (var index in Batch.GetMultiCollectColumnIndexes())
                    {                        
                        if (!string.IsNullOrEmpty(result))
                        {
                            result += ", ";
                        }
                        result += Batch.GetColumn(index).Name;
                        
                    }
                    CollectColumns = result;
                    
                }
                
            }
            else if (collect == null)
            {
                // _collect is cleared first, so the UpdateCollectReadings call made by the
                // SelectedCollectPage setter returns without doing any work.
                _collect = null;
                CollectItems.Clear();
                CollectImage = null;
                SelectedCollectPage = -1;
                CollectPages.Clear();
                
            }
           
            // Runs on every update so pages, the pending-reading marker and the marker colours
            // follow rows that were added or deleted.
            UpdateCollectReadings();


            // These properties are derived and have no setters, so their changes are announced
            // here.
            RaisePropertyChanged("GaugeConnected");
            RaisePropertyChanged("HasSecondaryReadings");
            RaisePropertyChanged("ShowCollect");
            RaisePropertyChanged("ShowStatistics");
        }

        private void HandleGaugesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a batch with no gauge assigned is bound, and only to the first item of an Add,
            // provided that gauge's type lists this batch's runtime type as supported.
            if (string.IsNullOrEmpty(Batch.GaugeId) && e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems.Count > 0)
            {
                var gauge = e.NewItems[0] as IGauge;
                if (gauge != null && gauge.GaugeType.SupportedLiveBatches.Contains(Batch.GetType()))
                {
                    Batch.GaugeId = gauge.SerialNumber;
                    Batch.GaugeType = gauge.GaugeType.Description;
                }
            }

            Gauge = Batch.GaugeType + " " + Batch.GaugeId;
            RaisePropertyChanged("Gauge");

            // Any change to the gauge list can change GaugeConnected, and with it the page count
            // and the pending-reading marker, so the display is rebuilt.
            Update();
        }

        /// <summary>
        /// Keeps the page list in step with CollectIncludedCount, chooses where the pending-reading
        /// marker goes, redraws the background if needed, and then writes colours and texts into
        /// each overlay item of the selected page. It relies on CollectItems holding one item per
        /// area reading, in the order UpdateCollectImage creates them.
        /// </summary>
        private void UpdateCollectReadings()
        {
            if (_collect != null)
            {
                // With 4 readings per page, 8 included readings and a connected gauge, this gives
                // (9 - 1) / 4 + 1 = 3. Without the gauge it gives 2. With no readings and no
                // gauge, integer division truncates -1 / 4 to 0, giving 1, so there is always at
                // least one page.
                var count = (CollectIncludedCount - 1) / _collect.TotalReadingCount + 1; // number of pages based on number of readings in batch plus 1 for the one on the gauge
                var offset = CollectPages.Count;
                if (count > offset)
                {
                    // Adds only the missing pages, starting at the first reading after the last
                    // existing page, with labels in the same form as Update's.
                    for (int i = offset * _collect.TotalReadingCount; i < count * _collect.TotalReadingCount; i += _collect.TotalReadingCount)
                    {
                        CollectPages.Add(new CollectPageItem { Text = string.Format("{0} - {1}", i + 1, i + _collect.TotalReadingCount) });
                    }
                    // Jumps to the newest page when exactly one page was added or none was
                    // selected; adding several pages at once keeps the current selection.
                    if ((CollectPages.Count - offset == 1) || SelectedCollectPage == -1)
                    {
                        // there are more readings in the batch than there are readings on the current page, update to switch to the next page
                        SelectedCollectPage = count - 1;
                    }
                }
                else if (count < offset && offset > 0)
                {
                    // Trims trailing pages after readings are deleted, and moves the selection to
                    // the last remaining page if the selected one is gone.
                    while (CollectPages.Count > count)
                    {
                        CollectPages.RemoveAt(CollectPages.Count - 1);
                    }
                    if (SelectedCollectPage > count - 1 || SelectedCollectPage == -1)
                    {
                        // the current page has been deleted, update
                        SelectedCollectPage = count - 1;
                    }
                }

                // The pending marker appears only on the last page with a connected gauge. Its
                // position is IncludedCount modulo TotalReadingCount; for example, 9 readings with
                // 4 per page give 1, the second position on the third page.
                if (SelectedCollectPage == count - 1 && GaugeConnected)
                {
                    // the selected page has the reading on the gauge, so update the image to show it in the correct location
                    CollectReadingIndex = (Batch.IncludedCount % _collect.TotalReadingCount);
                }
                else
                {
                    // reading is not on the current page, so hide the image  
                    CollectReadingIndex = -1;
                }

                // Must run before the values are filled, because it may recreate CollectItems with
                // placeholder contents.
                UpdateCollectImage();

                // populate all overlay rectangles with values                
                var pageOffset = SelectedCollectPage * _collect.TotalReadingCount;
                var j = 0;
                // j follows the same area-then-reading order used to create the overlay items, so
                // CollectItems[j] stands for included reading pageOffset + j.
                foreach (var area in _collect.Areas)
                {
                    for (int i = 0; i < area.Readings.Count; i++)
                    {
                        // colour only included for live batch, and for external batches only for the current page
                        if (pageOffset + j < Batch.IncludedCount)
                        {
                            var colors = new List<Color>();
                            var texts = new List<string>();
                            // Builds one colour and one text per multi-collect column, so the two
                            // lists stay parallel and in column order.
                            foreach (var index in Batch.GetMultiCollectColumnIndexes())
                            {
                                var reading = Batch.GetIncludedReading(pageOffset + j);
                                var status = Batch.OutsideLimitForHighlight(index, reading[index]);
                                // Only above or below the limits counts as out of limits. Every other status
                                // shows as green.
                                if (status == LimitStatus.AboveSpecification || status == LimitStatus.BelowSpecification)
                                {
                                    colors.Add(Color.Red);
                                }
                                else
                                {
                                    colors.Add(Color.Green);
                                }
                                texts.Add(reading.ToDisplayString(index));
                            }
                            // Whole lists are replaced rather than changed in place, because the
                            // item setters compare by reference and raise a change only for a new
                            // list.
                            CollectItems[j].ColorItems = colors;
                            CollectItems[j].TextItems = texts;
                        }
                        else
                        {
                            //<-- No readings are included for the batch so clear text and colours and put index in instead of bit map position label
                            CollectItems[j].ColorItems = new List<Color> { Color.FromHex("#0D69AB") };
                            // For example, pageOffset 8 and j 1 give the label "10".
                            CollectItems[j].TextItems = new List<string> { (pageOffset+j+1).ToString() };
                        }
                        j++;
                    }
                }
            }
        }

        #endregion Methods

        #region Classes

        /// <summary>
        /// Label for one page of the collect, such as "5 - 8", raising a change only when the text
        /// differs.
        /// </summary>
        public class CollectPageItem : INotifyPropertyChanged
        {
            private string _text;
            public string Text
            {
                get { return _text; }
                set
                {
                    if (string.Equals(_text, value))
                    {
                        return;
                    }
                    _text = value;
                    OnPropertyChanged("Text");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                var eventHandler = PropertyChanged;
                if (eventHandler != null)
                {
                    eventHandler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// One overlay marker: its position and size, whether it is visible, and parallel colour
        /// and text lists with one entry per multi-collect column. The list setters compare by
        /// reference, so changing a list in place raises no change notice.
        /// </summary>
        public class CollectReadingItem : INotifyPropertyChanged
        {
            private bool _visible;
            private Rectangle _rectangle;
            private List<Color> _colorItems = new List<Color>();
            private List<string> _textItems = new List<string>();


            public bool Visible
            {
                get { return _visible; }
                set
                {
                    if (_visible == value)
                    {
                        return;
                    }
                    _visible = value;
                    OnPropertyChanged("Visible");
                }
            }
            public List<Color> ColorItems
            {
                get { return _colorItems; }
                set
                {
                    if (Equals(_colorItems, value))
                    {
                        return;
                    }
                    _colorItems = value;
                    OnPropertyChanged("ColorItems");
                }
            }

            public Rectangle Rectangle
            {
                get { return _rectangle; }
                set
                {
                    if (EqualityComparer<Rectangle>.Default.Equals(_rectangle, value))
                    {
                        return;
                    }
                    _rectangle = value;
                    OnPropertyChanged("Rectangle");
                }
            }

            public List<string> TextItems
            {
                get { return _textItems; }
                set
                {
                    if (Equals(_textItems, value))
                    {
                        return;
                    }
                    _textItems = value;
                    OnPropertyChanged("TextItems");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                var eventHandler = PropertyChanged;
                if (eventHandler != null)
                {
                    eventHandler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// One secondary reading slot, raising a change per field so the five fixed slots can be
        /// updated in place without replacing the collection.
        /// </summary>
        public class SecondaryReadingItem : INotifyPropertyChanged
        {
            private string _column;
            private ReadingStatus _status;
            private string _value;

            public string Column
            {
                get { return _column; }
                set
                {
                    if (string.Equals(_column, value))
                    {
                        return;
                    }
                    _column = value;
                    OnPropertyChanged("Column");
                }
            }

            public ReadingStatus Status
            {
                get { return _status; }
                set
                {
                    if (_status == value)
                    {
                        return;
                    }
                    _status = value;
                    OnPropertyChanged("Status");
                }
            }

            public string Value
            {
                get { return _value; }
                set
                {
                    if (string.Equals(_value, value))
                    {
                        return;
                    }
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                var eventHandler = PropertyChanged;
                if (eventHandler != null)
                {
                    eventHandler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// A statistics group for one column: the collection holds the statistics shown, and Column
        /// is the group header, announced through ObservableCollection's protected
        /// OnPropertyChanged.
        /// </summary>
        public class StatisticGroupItem : ObservableCollection<FormattedStatistic>
        {
            private string _column;

            public string Column
            {
                get { return _column; }
                set
                {
                    if (string.Equals(_column, value))
                    {
                        return;
                    }
                    _column = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Column"));
                }
            }
        }

        #endregion Classes
    }
}
