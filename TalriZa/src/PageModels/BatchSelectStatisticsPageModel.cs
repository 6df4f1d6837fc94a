/*
 * Builds one switch group per visible batch column from the statistics object passed in. Each
 * switch starts on unless its id is in that column's excluded list in the settings. Whenever a
 * switch is flipped, the excluded list for its column is rebuilt from every switch in the group
 * that is now off.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class BatchSelectStatisticsPageModelParameter
    {
        public BatchSelectStatisticsPageModelParameter(Batch batch, IBatchStatistics statistics)
        {
            Batch = batch;
            Statistics = statistics;
        }

        public Batch Batch { get; }

        public IBatchStatistics Statistics { get; }
    }

    /// <summary>
    /// Chooses, per column, which statistics the readings tab shows. A switch turned off adds the
    /// statistic to the excluded ones kept in the settings for the batch type and column.
    /// </summary>
    public class BatchSelectStatisticsPageModel : FreshBasePageModel<BatchSelectStatisticsPageModelParameter>
    {
        private readonly ISettingsService _settingsService;

        public BatchSelectStatisticsPageModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public ObservableCollection<ColumnGroup> Statistics { get; } = new ObservableCollection<ColumnGroup>();

        public override void Init(BatchSelectStatisticsPageModelParameter parameter)
        {
            base.Init(parameter);

            var batch = parameter.Batch;
            foreach (var column in batch.GetVisibleColumnIndexes())
            {
                var excluded = _settingsService.GetExcludedStatistics(batch, column);
                var group = new ColumnGroup { Column = batch.GetColumn(column).LongName };
                foreach (var statistic in parameter.Statistics.GetBatchColumnStatistics(column).GetFormattedStatistics())
                {
                    // The callback captures this iteration's group and column. It stores the ids
                    // of all switches in the group that are off, in group order, rather than
                    // toggling one id. For example, with A on, B off and C on, turning C off
                    // stores [B, C].
                    group.Add(new StatisticItem(statistic.Id, statistic.Header, !excluded.Contains(statistic.Id), item =>
                        _settingsService.SetExcludedStatistics(batch, column, group.Where(x => !x.On).Select(x => x.Id).ToArray())));
                }
                Statistics.Add(group);
            }
        }

        /// <summary>
        /// A list of switches that carries the column's long name, so the view can show one header
        /// per group.
        /// </summary>
        public class ColumnGroup : ObservableCollection<StatisticItem>
        {
            public string Column { get; set; }
        }

        public class StatisticItem : INotifyPropertyChanged
        {
            private readonly System.Action<StatisticItem> _changed;
            private bool _on;

            public StatisticItem(string id, string header, bool on, System.Action<StatisticItem> changed)
            {
                Id = id;
                Header = header;
                // Set on the field, so the callback does not run while the switch is being built.
                _on = on;
                _changed = changed;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public string Id { get; }

            public string Header { get; }

            public bool On
            {
                get => _on;
                set
                {
                    // Setting the same value again neither notifies the view nor writes to the
                    // settings.
                    if (_on == value)
                        return;

                    _on = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(On)));
                    // Runs after _on has changed, so the group query inside the callback already
                    // sees the new state.
                    _changed(this);
                }
            }
        }
    }
}
