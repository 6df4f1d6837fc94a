using System.Collections.Generic;
using System.Linq;
using TalriZa.Model;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The details tab of one reading: its time, whether it counts in the statistics, and its
    /// value in each visible column marked against the limits.
    /// </summary>
    public class BatchReadingDetailsPageModel : BatchReadingPageModel<IBatchReading>
    {
        public string DateTime => Reading.HasTime ? Reading.Time.SafeToShortDateString() + " " + Reading.Time.SafeToShortTimeString() : "";

        /// <summary>
        /// Turning it off leaves the reading in the batch but out of the statistics and the
        /// numbering; the batch renumbers its readings.
        /// </summary>
        public bool IncludeReading
        {
            get => Reading.IncludeInStats;
            set
            {
                if (value == IncludeReading)
                    return;

                Reading.Flags = value ? Reading.Flags | BatchReadingFlags.IncludeInStats : Reading.Flags & ~BatchReadingFlags.IncludeInStats;
                Reading.UpdateModified();
                // The batch keeps its own list of the excluded rows, which the included readings are counted by.
                var row = Reading.Batch.GetReadings().First(r => r.Value == Reading).Key;
                Reading.Batch.SetUpdatedReadings(new Dictionary<int, IBatchReading> { { row, Reading } }, false);
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(Values));
            }
        }

        public List<LiveReadingItem> Values => Reading.Batch.GetVisibleColumnIndexes()
            .Select(column => new LiveReadingItem(column, Reading.Batch.GetColumn(column).LongName, Reading.ToDisplayStringWithUnit(column), "",
                Reading.IncludeInStats ? Reading.Batch.OutsideLimitForHighlight(column, Reading[column]).ToReadingStatus() : ReadingStatus.Default))
            .ToList();
    }
}
