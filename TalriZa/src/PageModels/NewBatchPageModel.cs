/*
 * Drives a page that creates a new batch of type T. The user enters a name, picks a sequential or
 * grid layout with row and column counts, and may choose a collect template, a multi-collect
 * layout or a fixed number of readings drawn on a blank background. Opened loads the templates
 * into the index-aligned _collects and CollectNames lists, then starts a 100 ms timer that redraws
 * a preview whenever a selection index changes. The two preview updaters share a static semaphore,
 * so their writes to the bound collections never interleave. DoneCommand runs SetupBatch to build
 * and configure the batch from the page state, then SaveBatch, closes the page and broadcasts a
 * message to open the new batch file.
 */
using System;
using TalriZa.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    /// <summary>
    /// T fixes which batch class is created and saved. The Max grid properties return 0 here and
    /// are virtual, so a grid only passes validation in a subclass that overrides them.
    /// </summary>
    public class NewBatchPageModel<T> : Galtadex.Mobile.FreshBasePageModel<NewBatchPageModelParameter> where T : Batch
    {
        /// <summary>
        /// Values for SubViewType. Init starts on StandardSubView, and SetupBatch turns on
        /// ShowCollect only for CollectSubView or FixedSubView.
        /// </summary>
        private const int CollectSubView = 1;
        private const int DefaultFixedBatchSize = 5;
        private const int FixedSubView = 2;
        /// <summary>
        /// Number of entries that follow None in FixedNames, so a fixed selection index n means n
        /// readings, from 1 to 30.
        /// </summary>
        private const int MaxFixedBatchSize = 30;
        private const int StandardSubView = 0;

        /// <summary>
        /// Assigned only in SetupBatch, so it stays null until DoneCommand runs.
        /// </summary>
        private T _batch;
        private ICollectTemplateService _collectService;
        private IGauge _gauge;
        private IIndexingService _indexingService;
        private IModelService _modelService;
        private Project _project;
        private string _saveInto;
        /// <summary>
        /// Indexes both _collects and CollectNames. Index 0 is the None entry.
        /// </summary>
        private int _selectedCollectIndex;
        /// <summary>
        /// Indexes FixedNames. 0 is None, and any n above 0 means a fixed collect of n readings.
        /// </summary>
        private int _selectedFixedIndex;
        /// <summary>
        /// Polling timer created in Opened and torn down in Closed.
        /// </summary>
        private AsyncAwaitTimer _timer;

        /// <summary>
        /// Entry 0 is a null placeholder for None, which keeps each position aligned with
        /// CollectNames. Each other entry wraps either a single collect or a multi-collect.
        /// </summary>
        private List<CollectIndexItem> _collects = new List<CollectIndexItem>();

        public NewBatchPageModel(IModelService modelService, IIndexingService indexingService,
            ICollectTemplateService collectService)
        {
            _modelService = modelService;
            _indexingService = indexingService;
            _collectService = collectService;
        }

        public List<string> BatchTypes { get; } = new List<string>();

        public T Batch => _batch;

        public string BatchName
        {
            get => _batchName;
            set
            {
                if (string.Equals(_batchName, value)) return;

                _batchName = value;
                // BatchNameInvalid and CanCreateBatch are computed from the name and raise nothing
                // themselves, so the setter announces them as well.
                RaisePropertyChanged(nameof(BatchNameInvalid));
                RaisePropertyChanged(nameof(CanCreateBatch));
                RaisePropertyChanged(nameof(BatchName));
            }
        }

        /// <summary>
        /// True when the trimmed name is empty or contains characters MakeValidFileName would change, or when
        /// input is being processed and a batch with that name already exists in the target folder.
        /// </summary>
        public bool BatchNameInvalid
        {
            get
            {
                var x = BatchName.Trim();
                // && binds tighter than ||. The BatchExists lookup therefore runs only for a
                // non-empty name and only while IsProcessingInput is true.
                return x.Length == 0 ||
                       IsProcessingInput && ModelService.BatchExists<T>(_project, Path.Combine(_saveInto, x)) ||
                       PathHelper.MakeValidFileName(x) != x;
            }
        }

        public IRelayCommand CancelCommand
        {
            get
            {
                // Can only execute while IsProcessingInput is true. It pops the page and does not
                // create a batch.
                return AddAsyncCommand(async () => { await CoreMethods.PopPageModel(true); },
                    () => IsProcessingInput, nameof(CancelCommand));
            }
        }

        public virtual bool CanCreateBatch
        {
            get
            {
                // Sequential needs only a valid name, Grid also needs both dimensions valid, and
                // any other enum value gives false. The enum is fully qualified because the
                // BatchTypes list property hides the type name inside this class.
                return !BatchNameInvalid && (SelectedBatchType == TalriZa.PageModels.BatchTypes.Sequential ||
                                             SelectedBatchType == TalriZa.PageModels.BatchTypes.Grid &&
                                             !NumberOfColumnsInvalid && !NumberOfRowsInvalid);
            }
        }

        public ImageSource CollectImage
        {
            get => _collectImage;

            set
            {
                if (object.Equals(_collectImage, value)) return;

                _collectImage = value;
                RaisePropertyChanged(nameof(CollectImage));
            }
        }

        public ObservableCollection<CollectReadingItem> CollectItems
        {
            get => _collectItems;

            set
            {
                if (object.Equals(_collectItems, value)) return;

                _collectItems = value;
                RaisePropertyChanged(nameof(CollectItems));
            }
        }

        public ObservableCollection<string> CollectNames
        {
            get => _collectNames;

            set
            {
                if (object.Equals(_collectNames, value)) return;

                _collectNames = value;
                RaisePropertyChanged(nameof(CollectNames));
            }
        }

        public IRelayCommand DoneCommand
        {
            get
            {
                // Order matters. SetupBatch must create _batch before SaveBatch syncs it, and the
                // message reads _batch.SqliteFilePath, so it is sent after both. DependsOn makes
                // the command re-check CanExecute when CanCreateBatch is raised.
                return AddAsyncCommand(async () =>
                    {
                        await SetupBatch();
                        await SaveBatch();

                        await CoreMethods.PopPageModel(true);
                        // Sends the batch path relative to the indexing root, not the absolute
                        // file path.
                        MessagingCenterHelper.Send(this, "OpenItemMessage",
                            new OpenItemMessageParams(
                                PathHelper.RelativePathTo(_indexingService.IndexedRoot, _batch.SqliteFilePath)));
                    }, () => IsProcessingInput && CanCreateBatch, nameof(DoneCommand))
                    .DependsOn(() => CanCreateBatch);
            }
        }

        public ImageSource FixedImage
        {
            get => _fixedImage;

            set
            {
                if (object.Equals(_fixedImage, value)) return;

                _fixedImage = value;
                RaisePropertyChanged(nameof(FixedImage));
            }
        }

        public ObservableCollection<CollectReadingItem> FixedItems
        {
            get => _fixedItems;

            set
            {
                if (object.Equals(_fixedItems, value)) return;

                _fixedItems = value;
                RaisePropertyChanged(nameof(FixedItems));
            }
        }

        public ObservableCollection<string> FixedNames
        {
            get => _fixedNames;

            set
            {
                if (object.Equals(_fixedNames, value)) return;

                _fixedNames = value;
                RaisePropertyChanged(nameof(FixedNames));
            }
        }

        public bool IsNew => true;

        /// <summary>
        /// Zero here. With these defaults, any positive row or column count fails its Invalid
        /// check, so grid batches need an override.
        /// </summary>
        public virtual int MaxGridColumns => 0;

        public virtual int MaxGridReadings => 0;

        public virtual int MaxGridRows => 0;

        public IModelService ModelService => _modelService;

        public int? NumberOfColumns
        {
            get => _numberOfColumns;

            set
            {
                if (_numberOfColumns == value) return;

                _numberOfColumns = value;
                // Changing columns also raises NumberOfRowsInvalid. Both checks compare
                // TotalNumberOfCells with MaxGridReadings, so one dimension can flip the other's
                // validity.
                RaisePropertyChanged(nameof(NumberOfColumnsInvalid));
                RaisePropertyChanged(nameof(CanCreateBatch));
                RaisePropertyChanged(nameof(TotalNumberOfCells));
                RaisePropertyChanged(nameof(NumberOfRowsInvalid));
                RaisePropertyChanged(nameof(NumberOfColumns));
            }
        }

        /// <summary>
        /// Null is checked first because lifted comparisons with null are false, so null &lt; 1
        /// would not mark the value invalid. Example with maxima 10 columns, 10 rows and 50
        /// readings: 8 columns by 7 rows gives 56 &gt; 50, which marks both invalid even though
        /// each is within its own limit.
        /// </summary>
        public bool NumberOfColumnsInvalid =>
            NumberOfColumns == null || NumberOfColumns < 1 || NumberOfColumns > MaxGridColumns ||
            TotalNumberOfCells > MaxGridReadings;

        public int? NumberOfRows
        {
            get => _numberOfRows;

            set
            {
                if (_numberOfRows == value) return;

                _numberOfRows = value;
                RaisePropertyChanged(nameof(NumberOfRowsInvalid));
                RaisePropertyChanged(nameof(CanCreateBatch));
                RaisePropertyChanged(nameof(TotalNumberOfCells));
                RaisePropertyChanged(nameof(NumberOfColumnsInvalid));
                RaisePropertyChanged(nameof(NumberOfRows));
            }
        }

        /// <summary>
        /// Mirrors the column check. When either dimension is null, TotalNumberOfCells is null and
        /// its comparison is false, so only the explicit null test catches it.
        /// </summary>
        public bool NumberOfRowsInvalid =>
            NumberOfRows == null || NumberOfRows < 1 || NumberOfRows > MaxGridRows ||
            TotalNumberOfCells > MaxGridReadings;

        public Project Project => _project;

        public string SaveInto => _saveInto;

        public BatchTypes SelectedBatchType
        {
            get => _selectedBatchType;

            set
            {
                if (_selectedBatchType == value) return;

                _selectedBatchType = value;
                RaisePropertyChanged(nameof(CanCreateBatch));
                RaisePropertyChanged(nameof(SelectedBatchTypeIndex));
                RaisePropertyChanged(nameof(SelectedBatchType));
            }
        }

        /// <summary>
        /// The picker index is cast straight to and from the enum, so the order of the BatchTypes
        /// list filled in Init (Sequential, then Grid) has to follow the enum's numeric order.
        /// </summary>
        public int SelectedBatchTypeIndex
        {
            get => (int)SelectedBatchType;

            set
            {
                if (SelectedBatchTypeIndex == value) return;

                SelectedBatchType = (BatchTypes)value;
                RaisePropertyChanged(nameof(SelectedBatchTypeIndex));
            }
        }

        public IRelayCommand SelectedCollectCommand
        {
            get
            {
                // Refreshes the collect preview at once. The timer would also notice the index
                // change on its next tick.
                return AddAsyncCommand(async () => { await UpdateCollectReadings(); }, () => IsProcessingInput,
                    nameof(SelectedCollectCommand));
            }
        }

        public int SelectedCollectIndex
        {
            get => _selectedCollectIndex;

            set
            {
                if (_selectedCollectIndex == value) return;

                if (_selectedCollectIndex != value)
                {
                    // Picking a collect template clears the fixed choice and vice versa, so at
                    // most one of them is non-zero. Trace from collect 0 and fixed 3, setting
                    // collect to 5: the fixed setter runs and sets SelectedCollectIndex to 0,
                    // which returns early because the field is still 0. Fixed then becomes 0, and
                    // collect becomes 5.
                    SelectedFixedIndex = 0;
                    
                    _selectedCollectIndex = value;
                    RaisePropertyChanged(nameof(SelectedCollectIndex));
                }
            }
        }

        public IRelayCommand SelectedFixedCommand
        {
            get
            {
                return AddAsyncCommand(async () => { await UpdateFixedReadings(); }, () => IsProcessingInput,
                    nameof(SelectedFixedCommand));
            }
        }

        public int SelectedFixedIndex
        {
            get => _selectedFixedIndex;

            set
            {
                if (_selectedFixedIndex == value) return;

                if (_selectedFixedIndex != value)
                {
                    // Same mutual reset as in SelectedCollectIndex, seen from the fixed side.
                    SelectedCollectIndex = 0;
                    
                    _selectedFixedIndex = value;
                    RaisePropertyChanged(nameof(SelectedFixedIndex));
                }
            }
        }

        public int SubViewType
        {
            get => _subViewType;

            set
            {
                if (_subViewType == value) return;

                _subViewType = value;
                RaisePropertyChanged(nameof(SubViewType));
            }
        }

        public string Title
        {
            get
            {
                var name = ModelService.GetBatchDescription(typeof(T));
                // Inserts the description that the model service returns for T into the localized
                // title pattern.
                return string.Format(AppResources.NewXBatch, name);
            }
        }

        public int? TotalNumberOfCells
        {
            get
            {
                // The product of the two dimensions, for example 4 columns by 6 rows gives 24. It
                // is null while either dimension is unset.
                return NumberOfColumns != null && NumberOfRows != null
                    ? NumberOfColumns * NumberOfRows
                    : null;
            }
        }

        /// <summary>
        /// Takes the target project, folder and gauge from the navigation parameter. These are read
        /// later by BatchNameInvalid and SetupBatch.
        /// </summary>
        public override void Init(NewBatchPageModelParameter parameter)
        {
            base.Init(parameter);

            _project = parameter.Project;
            _saveInto = parameter.SaveInto;
            _gauge = parameter.Gauge;

            BatchTypes.Add(AppResources.Sequential);
            BatchTypes.Add(AppResources.Grid);

            SubViewType = StandardSubView;
        }

        public virtual async Task SaveBatch()
        {
            // SyncBatch runs on a thread-pool thread with all sync flags, keeping the UI thread
            // free while the batch is written.
            await Task.Run(() => ModelService.SyncBatch(_batch, BatchSync.Flags.All));
        }

        /// <summary>
        /// Does all its work synchronously and returns a completed task. Subclasses can override it
        /// to extend setup.
        /// </summary>
        public virtual Task SetupBatch()
        {
            // Uses the same folder-plus-trimmed-name path that BatchNameInvalid checked against
            // existing batches.
            _batch = ModelService.GetBatch<T>(_project, Path.Combine(_saveInto, BatchName.Trim()),
                BatchSync.Flags.All);
            // Stamps the batch with the gauge from Init. CreatedDate and UpdatedDate share a
            // single DateTime.Now reading, so they are equal.
            _batch.GaugeType = _gauge.GaugeType.Description;
            _batch.GaugeId = _gauge.SerialNumber;
            _batch.HasDateTime = true;
            _batch.HasRelativeTime = true;
            _batch.CreatedDate = DateTime.Now;
            _batch.UpdatedDate = _batch.CreatedDate;
            _batch.ShowCollect = SubViewType == CollectSubView || SubViewType == FixedSubView;

            // Index 0 holds null, so choosing None skips this block and leaves whatever collect
            // settings GetBatch produced.
            if (_collects[SelectedCollectIndex] != null)
            {
                if (_collects[SelectedCollectIndex].Collect != null)
                {
                    // The template's per-column limit settings are copied onto the batch for every
                    // visible column and every limit id. x.Limit is indexed by those same column
                    // indexes.
                    var x = _collectService.GetCollectLayout(_collects[SelectedCollectIndex].Collect);

                    var z = _batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();
                    for (var i = 0; i < z.Length; i++)
                    {
                        foreach (var limitId in _batch.GetLimitIds())
                        {
                            _batch.SetLimitEnabled(z[i], limitId, x.Limit[z[i]].GetLimitEnabled(limitId));
                            _batch.SetLimitValue(z[i], limitId, x.Limit[z[i]].GetLimitValue(limitId));
                        }
                    }

                    // Collect state and multi-collect exclude each other, so setting one clears
                    // the other.
                    _batch.MultiCollect = null;
                    _batch.CollectState = x;
                }
                else if (_collects[SelectedCollectIndex].MultiCollect != null)
                {
                    _batch.CollectState = null;
                    _batch.MultiCollect =
                        _collectService.GetMultiCollectLayout(_collects[SelectedCollectIndex].MultiCollect.FilePath);
                }
            }

            // A fixed index n adds a collect of n readings on the transparent background. Because
            // the selection setters reset each other, the UI never selects this together with a
            // collect template.
            if (SelectedFixedIndex > 0) _batch.AddFixedBatchCollect(GetFixedBackground(), SelectedFixedIndex);

            if (SelectedBatchType == TalriZa.PageModels.BatchTypes.Grid)
            {
                // Only grid batches get dimensions. CanCreateBatch already demands valid values
                // before DoneCommand can run.
                if (NumberOfColumns == null || NumberOfRows == null)
                    throw new Exception("Grid dimensions not defiend");

                _batch.BatchGridColumns = (int)NumberOfColumns;
                _batch.BatchGridRows = (int)NumberOfRows;
            }

            return Task.FromResult(true);
        }

        protected override async Task Closed()
        {
            // The timer is stopped and awaited before base closing, so no preview update runs
            // against a closed page.
            await StopTimer();

            await base.Closed();
        }

        protected override async Task Opened()
        {
            await base.Opened();

            // Both template lists are read on background threads, one after the other.
            var collects = await Task.Run(() => _collectService.GetCollects());
            var multiCollects = await Task.Run(() => _collectService.GetMultiCollects());

            // The null and None entries go in first, so index 0 means no selection in _collects,
            // CollectNames and FixedNames alike.
            _collects.Add(null);
            CollectNames.Add(AppResources.None);
            FixedNames.Add(AppResources.None);

            CollectIndexItem oldSelectedCollect = null;

            // Templates are offered only when the batch type's indexed attribute reports
            // SupportsCollect. Otherwise, including when GetInfo returns another type or null,
            // every picker shows only None.
            if (ModelService.GetBatchIndexedType(typeof(T)).GetInfo() is IndexedBatchFileAttribute indexedBatchFileAttribute && indexedBatchFileAttribute.SupportsCollect)
            {
                // Entry i + 1 is labelled with i + 1, so the entry at index n reads as n readings.
                for (var i = 0; i < MaxFixedBatchSize; i++) FixedNames.Add(string.Format(AppResources.XReadings, i + 1));

                // Single collects are kept only if built for T, while multi-collects are added
                // whatever their batch type.
                foreach (var collect in collects)
                    if (collect.BatchType == typeof(T))
                    {
                        _collects.Add(new CollectIndexItem {Collect = collect});
                        CollectNames.Add(collect.Name);
                    }

                foreach (var collect in multiCollects)
                {
                    _collects.Add(new CollectIndexItem {MultiCollect = collect});
                    CollectNames.Add(collect.Name);
                }
            }

            // The comparison with the fixed Guid string decides whether a remembered selection
            // goes to the collect picker or becomes a fixed reading count. With no remembered
            // selection, both indexes end up 0.
            SelectedCollectIndex = oldSelectedCollect != null && oldSelectedCollect.Guid != "f32343f3-53fa-43db-83ba-df3a17237b35"
                ? _collects.IndexOf(oldSelectedCollect)
                : 0;
            SelectedFixedIndex =
                oldSelectedCollect != null && oldSelectedCollect.Guid == "f32343f3-53fa-43db-83ba-df3a17237b35"
                    ? oldSelectedCollect.ReadingCount
                    : 0;

            // 0.1 s becomes a 100 ms period. The first tick refreshes both previews because the
            // last-checked indexes start at -1.
            StartTimer(0.1f);
        }

        /// <summary>
        /// A static field in a generic class exists once per closed type T, so all pages for the
        /// same batch type share it. A count of 1 makes UpdateCollectReadings and
        /// UpdateFixedReadings run one at a time, whether the timer or a command starts them.
        /// </summary>
        private static SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        /// <summary>
        /// One picker entry, wrapping a single collect or a multi-collect. The getters prefer
        /// Collect when both are set, and with neither they give "", 0 and null.
        /// </summary>
        public class CollectIndexItem
        {
            public CollectIndexed Collect { get; set; }

            public MultiCollectIndexed MultiCollect { get; set; }

            public string FilePath
            {
                get
                {
                    if (Collect != null)
                        return Collect.FilePath;
                    if (MultiCollect != null)
                        return MultiCollect.FilePath;
                    return "";
                }
            }

            public int ReadingCount
            {
                get
                {
                    if (Collect != null)
                        return Collect.ReadingCount;
                    if (MultiCollect != null) return MultiCollect.ReadingCount;
                    return 0;
                }
            }

            public string Guid
            {
                get
                {
                    if (Collect != null)
                        return Collect.Guid;
                    if (MultiCollect != null)
                        return MultiCollect.Guid;
                    return null;
                }
            }
        }

        /// <summary>
        /// Bindable wrapper around one collect. ToString supplies the collect's name as the display
        /// text.
        /// </summary>
        public class CollectItem : INotifyPropertyChanged
        {
            private CollectIndexed _collect;

            public CollectIndexed Collect
            {
                get => _collect;

                set
                {
                    if (object.Equals(_collect, value)) return;

                    _collect = value;
                    OnPropertyChanged(nameof(Collect));
                }
            }

            public override string ToString()
            {
                return Collect.Name;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// One marker drawn on a preview image: its rectangle, colours and labels. Each setter
        /// raises PropertyChanged only when the value actually changes.
        /// </summary>
        public class CollectReadingItem : INotifyPropertyChanged
        {
            private List<Color> _colorItems = new List<Color>();
            private Rectangle _rectangle;
            private List<string> _textItems = new List<string>();
            private bool _visible;

            public bool Visible
            {
                get => _visible;

                set
                {
                    if (_visible == value) return;

                    _visible = value;
                    OnPropertyChanged(nameof(Visible));
                }
            }

            public List<Color> ColorItems
            {
                get => _colorItems;

                set
                {
                    if (object.Equals(_colorItems, value)) return;

                    _colorItems = value;
                    OnPropertyChanged(nameof(ColorItems));
                }
            }

            public Rectangle Rectangle
            {
                get => _rectangle;

                set
                {
                    if (EqualityComparer<Rectangle>.Default.Equals(_rectangle, value)) return;

                    _rectangle = value;
                    OnPropertyChanged(nameof(Rectangle));
                }
            }

            public List<string> TextItems
            {
                get => _textItems;

                set
                {
                    if (object.Equals(_textItems, value)) return;

                    _textItems = value;
                    OnPropertyChanged(nameof(TextItems));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Polls on the timer and calls an updater only when its index differs from the last value
        /// this closure saw. The updaters take the semaphore, so a tick waits for any running
        /// command-driven update.
        /// </summary>
        private void StartTimer(float intervalInSeconds)
        {
            var lastCheckedCollectIndex = -1;
            var lastCheckedFixedIndex = -1;

            _timer = new AsyncAwaitTimer(async o =>
            {
                if (SelectedCollectIndex != lastCheckedCollectIndex)
                {
                    lastCheckedCollectIndex = SelectedCollectIndex;
                    await UpdateCollectReadings();
                }

                if (SelectedFixedIndex != lastCheckedFixedIndex)
                {
                    lastCheckedFixedIndex = SelectedFixedIndex;
                    await UpdateFixedReadings();
                }
            }, null, 0, (int)(intervalInSeconds * 1000), true);
        }

        /// <summary>
        /// Cancels, then waits so an in-flight tick can finish. Clearing the field makes a second
        /// call do nothing.
        /// </summary>
        private async Task StopTimer()
        {
            if (_timer != null)
            {
                _timer.Cancel();
                await _timer.WaitForCancel();
                _timer = null;
            }
        }

        private async Task UpdateCollectReadings()
        {
            // Released in finally, so a failing layout load cannot lock the other updater out.
            await NewBatchPageModel<T>._semaphore.WaitAsync();

            try
            {
                CollectState pagestate = null;
                MultiCollect multiCollect = null;

                // The range check rejects indexes outside the list, and the null None entry falls
                // through to the branch that clears the preview.
                if (SelectedCollectIndex >= 0 && SelectedCollectIndex < _collects.Count &&
                    _collects[SelectedCollectIndex] != null)
                {
                    var collectItem = _collects[SelectedCollectIndex];

                    if (!string.IsNullOrEmpty(collectItem.FilePath))
                    {
                        if (collectItem.Collect != null)
                        {
                            var collectState =
                                await Task.Run(() => _collectService.GetCollectLayout(collectItem.Collect));
                            pagestate = collectState;
                        }
                        else if (collectItem.MultiCollect != null)
                        {
                            var multiCollectState =
                                await Task.Run(() =>
                                    _collectService.GetMultiCollectLayout(collectItem.MultiCollect.FilePath));
                            multiCollect = multiCollectState;
                        }
                    }
                }

                if (pagestate != null)
                {
                    // The stream is opened over the image bytes from offset 1, leaving out the
                    // first byte. Wrapping it in a lambda gives every image load a fresh stream.
                    CollectImage = ImageSource.FromStream(() =>
                        new MemoryStream(pagestate.Image, 1, pagestate.Image.Length - 1));
                    CollectItems.Clear();

                    for (var i = 0; i < pagestate.ReadingCount; i++)
                    {
                        // Each reading i is matched to the item whose ItemStateInfo entry keyed
                        // 1000 converts to i.
                        var itemIndex = pagestate.ItemStates.FindIndex(z => Convert.ToInt32(z.ItemStateInfo[1000]) == i);

                        // A reading with no item still gets a zero-size transparent marker, so
                        // CollectItems[i] stays aligned with reading i.
                        if (itemIndex == -1)
                        {
                            CollectItems.Add(new CollectReadingItem
                            {
                                Visible = true,
                                Rectangle = new Rectangle(0, 0, 0, 0),
                                ColorItems = new List<Color> {Color.Transparent},
                                TextItems = new List<string> {""}
                            });
                            continue;
                        }

                        var itemTuple = pagestate.ItemStates[itemIndex];

                        // Entries 1 to 4 give x, y, width and height. They are parsed with the
                        // invariant culture, so '.' is the decimal separator on any device.
                        var x = Convert.ToDouble(itemTuple.ItemStateInfo[1], CultureInfo.InvariantCulture);
                        var y = Convert.ToDouble(itemTuple.ItemStateInfo[2], CultureInfo.InvariantCulture);
                        var w = Convert.ToDouble(itemTuple.ItemStateInfo[3], CultureInfo.InvariantCulture);
                        var h = Convert.ToDouble(itemTuple.ItemStateInfo[4], CultureInfo.InvariantCulture);

                        // The label comes from the item's position in ItemStates, not from i. For
                        // example, reading 0 stored third gets the label "3".
                        CollectItems.Add(new CollectReadingItem
                        {
                            Visible = true,
                            Rectangle = new Rectangle(x, y, w, h),
                            ColorItems = new List<Color> {Color.Blue},
                            TextItems = new List<string> {(itemIndex + 1).ToString()}
                        });
                    }
                }
                else if (multiCollect != null)
                {
                    // Unlike the single-collect branch, the whole Image byte array is used.
                    CollectImage = ImageSource.FromStream(() => new MemoryStream(multiCollect.Image));
                    CollectItems.Clear();

                    for (var i = 0; i < multiCollect.Areas.Count; i++)
                    {
                        var area = multiCollect.Areas[i];

                        // A reading's offset is divided by the area size and added to the area
                        // origin. Example: area X 0.2 and width 4 with reading X 2 gives 0.2 + 2 ×
                        // 0.25 = 0.7. Each marker is a fixed 0.05 by 0.05.
                        var scaleX = 1.0f / area.Width;
                        var scaleY = 1.0f / area.Height;

                        for (var j = 0; j < area.Readings.Count; j++)
                        {
                            var itemX = area.X + area.Readings[j].X * scaleX;
                            var itemY = area.Y + area.Readings[j].Y * scaleY;
                            var itemW = 0.05f;
                            var itemH = 0.05f;

                            CollectItems.Add(new CollectReadingItem
                            {
                                Visible = true,
                                Rectangle = new Rectangle(itemX, itemY, itemW, itemH),
                                ColorItems = new List<Color> {Color.FromHex("#0D69AB")},
                                TextItems = new List<string> {""}
                            });
                        }
                    }
                }
                else
                {
                    // With None or no layout loaded, the collect preview is emptied.
                    CollectImage = null;
                    CollectItems.Clear();
                }
            }
            finally
            {
                NewBatchPageModel<T>._semaphore.Release();
            }
        }

        private async Task UpdateFixedReadings()
        {
            await NewBatchPageModel<T>._semaphore.WaitAsync();

            try
            {
                // Uses the same background and reading count as SetupBatch's AddFixedBatchCollect,
                // so the preview matches what gets saved.
                var pagestate = TalriZa.Model.Batch.BuildFixedBatchCollect<T>(GetFixedBackground(), SelectedFixedIndex);

                if (pagestate != null)
                {
                    // Decodes the layout the same way as the single-collect preview: image bytes
                    // from offset 1, and items matched by entry 1000.
                    FixedImage = ImageSource.FromStream(() =>
                        new MemoryStream(pagestate.Image, 1, pagestate.Image.Length - 1));
                    FixedItems.Clear();

                    for (var i = 0; i < pagestate.ReadingCount; i++)
                    {
                        var itemIndex = pagestate.ItemStates.FindIndex(z => Convert.ToInt32(z.ItemStateInfo[1000]) == i);

                        if (itemIndex == -1)
                        {
                            FixedItems.Add(new CollectReadingItem
                            {
                                Visible = true,
                                Rectangle = new Rectangle(0, 0, 0, 0),
                                ColorItems = new List<Color> {Color.Transparent},
                                TextItems = new List<string> {""}
                            });
                            continue;
                        }

                        var itemTuple = pagestate.ItemStates[itemIndex];

                        var x = Convert.ToDouble(itemTuple.ItemStateInfo[1], CultureInfo.InvariantCulture);
                        var y = Convert.ToDouble(itemTuple.ItemStateInfo[2], CultureInfo.InvariantCulture);
                        var w = Convert.ToDouble(itemTuple.ItemStateInfo[3], CultureInfo.InvariantCulture);
                        var h = Convert.ToDouble(itemTuple.ItemStateInfo[4], CultureInfo.InvariantCulture);

                        FixedItems.Add(new CollectReadingItem
                        {
                            Visible = true,
                            Rectangle = new Rectangle(x, y, w, h),
                            ColorItems = new List<Color> {Color.Blue},
                            TextItems = new List<string> {(itemIndex + 1).ToString()}
                        });
                    }
                }
                else
                {
                    // When no layout is built, the fixed preview is emptied.
                    FixedImage = null;
                    FixedItems.Clear();
                }
            }
            finally
            {
                NewBatchPageModel<T>._semaphore.Release();
            }
        }

        /// <summary>
        /// Reads the transparent.png resource embedded in the TalriZa.Portable assembly.
        /// SingleOrDefault throws if two loaded assemblies share that name, and a missing assembly
        /// or resource leaves forms or stream null.
        /// </summary>
        private byte[] GetFixedBackground()
        {
            var forms = AppDomain.CurrentDomain.GetAssemblies()
                .SingleOrDefault(x => x.GetName().Name == "TalriZa.Portable");

            using (var memoryStream = new MemoryStream())
            {
                using (var stream = forms.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
                {
                    stream.CopyTo(memoryStream);
                    // ToArray is called inside both using blocks, before the streams are disposed.
                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// The collections are created once and changed in place with Clear and Add, so bound views
        /// keep watching the same instances.
        /// </summary>
        ObservableCollection<CollectReadingItem> _collectItems = new ObservableCollection<CollectReadingItem>();
        ObservableCollection<string> _collectNames = new ObservableCollection<string>();
        ObservableCollection<CollectReadingItem> _fixedItems = new ObservableCollection<CollectReadingItem>();
        ObservableCollection<string> _fixedNames = new ObservableCollection<string>();
        ImageSource _collectImage;
        ImageSource _fixedImage;
        int? _numberOfColumns;
        int? _numberOfRows;
		/// <summary>
		/// Starts empty rather than null, so BatchName.Trim() works before any input and the name
		/// reads as invalid at first.
		/// </summary>
		string _batchName = "";
		BatchTypes _selectedBatchType;
		int _subViewType;
	}
}
