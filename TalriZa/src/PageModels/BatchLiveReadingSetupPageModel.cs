/*
 * Lets the user pick, per visible column, which statistics the live reading tab shows, and pick
 * either a collect template or a fixed reading count for the batch. Init builds the statistic
 * groups, each toggle writing straight to the settings service; Opened fills the template and
 * count lists, with index 0 as none in each; Closed writes the chosen view, template or count into
 * the batch before the base close. The template and count selections clear each other, so at most
 * one is nonzero when Closed runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    public class BatchLiveReadingSetupPageModelParameter
    {
        public BatchLiveReadingSetupPageModelParameter(Batch batch, IBatchStatistics statistics)
        {
            Batch = batch;
            Statistics = statistics;
        }

        public Batch Batch { get; }

        public IBatchStatistics Statistics { get; }
    }

    /// <summary>
    /// Sets up the live reading tab: which statistics it shows per column (kept in the settings),
    /// and whether readings are collected on a template (collect) or a fixed count of readings
    /// (fixed), applied to the batch when the page closes, as the new-batch page does.
    /// </summary>
    public class BatchLiveReadingSetupPageModel : FreshBasePageModel<BatchLiveReadingSetupPageModelParameter>
    {
        /// <summary>
        /// Values of SubViewType, read back in Closed to set ShowCollect.
        /// </summary>
        private const int StatisticsSubView = 0;
        private const int CollectSubView = 1;
        private const int FixedSubView = 2;
        /// <summary>
        /// FixedNames gets none plus this many entries, so its index equals the reading count:
        /// index 1 is one reading, index 30 is thirty, and SelectedFixedIndex is passed as the
        /// count unchanged.
        /// </summary>
        private const int MaxFixedBatchSize = 30;

        private readonly ISettingsService _settingsService;
        private readonly IModelService _modelService;
        private readonly ICollectTemplateService _collectService;
        /// <summary>
        /// Runs parallel to CollectNames: entry 0 is null for none and each later entry holds
        /// either a Collect or a MultiCollect, so one picker index selects both the name and the
        /// item.
        /// </summary>
        private readonly List<NewBatchPageModel<Batch>.CollectIndexItem> _collects = new List<NewBatchPageModel<Batch>.CollectIndexItem>();
        private Batch _batch;
        private int _subViewType;
        private int _selectedCollectIndex;
        private int _selectedFixedIndex;
        private ImageSource _collectImage;
        private ImageSource _fixedImage;

        public BatchLiveReadingSetupPageModel(ISettingsService settingsService, IModelService modelService, ICollectTemplateService collectService)
        {
            _settingsService = settingsService;
            _modelService = modelService;
            _collectService = collectService;
        }

        public ObservableCollection<BatchSelectStatisticsPageModel.ColumnGroup> Statistics { get; } = new ObservableCollection<BatchSelectStatisticsPageModel.ColumnGroup>();

        public ObservableCollection<string> CollectNames { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> FixedNames { get; } = new ObservableCollection<string>();

        public ObservableCollection<NewBatchPageModel<Batch>.CollectReadingItem> CollectItems { get; } = new ObservableCollection<NewBatchPageModel<Batch>.CollectReadingItem>();

        public ObservableCollection<NewBatchPageModel<Batch>.CollectReadingItem> FixedItems { get; } = new ObservableCollection<NewBatchPageModel<Batch>.CollectReadingItem>();

        public ImageSource CollectImage
        {
            get => _collectImage;
            set
            {
                _collectImage = value;
                RaisePropertyChanged();
            }
        }

        public ImageSource FixedImage
        {
            get => _fixedImage;
            set
            {
                _fixedImage = value;
                RaisePropertyChanged();
            }
        }

        public int SubViewType
        {
            get => _subViewType;
            set
            {
                if (_subViewType == value)
                    return;

                _subViewType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Choosing a template clears the fixed count; 0 is "none".
        /// </summary>
        public int SelectedCollectIndex
        {
            get => _selectedCollectIndex;
            set
            {
                if (_selectedCollectIndex == value)
                    return;

                // Setting the fixed index to 0 does not clear this one back, so the two setters
                // stop after one step.
                if (value != 0)
                    SelectedFixedIndex = 0;
                _selectedCollectIndex = value;
                // Only a multi-collect template has a preview; a plain collect or none leaves
                // CollectImage null. The layout is loaded from the template's file on each change.
                var multiCollect = value > 0 ? _collects[value].MultiCollect : null;
                CollectImage = multiCollect == null ? null : ImageFromBytes(_collectService.GetMultiCollectLayout(multiCollect.FilePath).Image);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The number of fixed readings, which clears the template; 0 is "none".
        /// </summary>
        public int SelectedFixedIndex
        {
            get => _selectedFixedIndex;
            set
            {
                if (_selectedFixedIndex == value)
                    return;

                if (value != 0)
                    SelectedCollectIndex = 0;
                _selectedFixedIndex = value;
                RaisePropertyChanged();
            }
        }

        private static ImageSource ImageFromBytes(byte[] data)
        {
            // Null or empty data gives no image; otherwise each read of the source opens a new
            // stream over the same bytes.
            return data == null || data.Length == 0 ? null : ImageSource.FromStream(() => new MemoryStream(data));
        }

        public override void Init(BatchLiveReadingSetupPageModelParameter parameter)
        {
            base.Init(parameter);
            _batch = parameter.Batch;

            foreach (var column in _batch.GetVisibleColumnIndexes())
            {
                var excluded = _settingsService.GetExcludedStatistics(_batch, column);
                var group = new BatchSelectStatisticsPageModel.ColumnGroup { Column = _batch.GetColumn(column).LongName };
                // Each statistic starts on unless its id is in the column's excluded list;
                // toggling any item stores the ids of every item in that group now off, replacing
                // the column's excluded list.
                foreach (var statistic in parameter.Statistics.GetBatchColumnStatistics(column).GetFormattedStatistics())
                {
                    group.Add(new BatchSelectStatisticsPageModel.StatisticItem(statistic.Id, statistic.Header, !excluded.Contains(statistic.Id), item =>
                        _settingsService.SetExcludedStatistics(_batch, column, group.Where(x => !x.On).Select(x => x.Id).ToArray())));
                }
                Statistics.Add(group);
            }

            // The field is set directly: no collect view gives statistics, a multi-collect gives
            // the collect view and any other collect the fixed view.
            _subViewType = _batch.ShowCollect ? (_batch.HasMultiCollect ? CollectSubView : FixedSubView) : StatisticsSubView;
        }

        protected override async Task Opened()
        {
            await base.Opened();

            // None entries go first so index 0 means none in both pickers, and a batch type
            // without collect support offers only none.
            _collects.Add(null);
            CollectNames.Add(AppResources.None);
            FixedNames.Add(AppResources.None);

            // As on the new-batch page, only batch types that support collects offer templates.
            if (_modelService.GetBatchIndexedType(_batch.GetType()).GetInfo() is IndexedBatchFileAttribute attribute && attribute.SupportsCollect)
            {
                for (var i = 0; i < MaxFixedBatchSize; i++)
                    FixedNames.Add(string.Format(AppResources.XReadings, i + 1));

                // Loaded off the calling thread; only collects made for the batch's exact type are
                // listed, while every multi-collect is listed.
                foreach (var collect in await Task.Run(() => _collectService.GetCollects()))
                {
                    if (collect.BatchType == _batch.GetType())
                    {
                        _collects.Add(new NewBatchPageModel<Batch>.CollectIndexItem { Collect = collect });
                        CollectNames.Add(collect.Name);
                    }
                }
                foreach (var collect in await Task.Run(() => _collectService.GetMultiCollects()))
                {
                    _collects.Add(new NewBatchPageModel<Batch>.CollectIndexItem { MultiCollect = collect });
                    CollectNames.Add(collect.Name);
                }
            }
        }

        /// <summary>
        /// A chosen template or fixed count replaces the batch's collect; with neither chosen the
        /// batch keeps its own.
        /// </summary>
        protected override async Task Closed()
        {
            // Set from the view alone, even when nothing new is chosen.
            _batch.ShowCollect = SubViewType == CollectSubView || SubViewType == FixedSubView;
            // With index 0 nothing is selected and neither branch runs, so the batch keeps its
            // current CollectState and MultiCollect.
            var selected = SelectedCollectIndex > 0 ? _collects[SelectedCollectIndex] : null;
            if (selected?.Collect != null)
            {
                // A template sets one of the two collect fields and clears the other.
                _batch.MultiCollect = null;
                _batch.CollectState = _collectService.GetCollectLayout(selected.Collect);
            }
            else if (selected?.MultiCollect != null)
            {
                _batch.CollectState = null;
                _batch.MultiCollect = _collectService.GetMultiCollectLayout(selected.MultiCollect.FilePath);
            }
            if (SelectedFixedIndex > 0)
            {
                // The embedded image resource is copied to bytes and handed to the batch with the
                // reading count.
                using (var stream = typeof(BatchLiveReadingSetupPageModel).Assembly.GetManifestResourceStream("TalriZa.Portable.transparent.png"))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    _batch.AddFixedBatchCollect(memory.ToArray(), SelectedFixedIndex);
                }
            }
            // The base close runs only after the batch has been updated.
            await base.Closed();
        }
    }
}
