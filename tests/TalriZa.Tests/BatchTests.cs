/*
 * Facts on the batch model alone, using no service of the running app: statistics and limits of a
 * DryFilmThicknessBatch, the sets of a fixed batch collect, and the conversion between stored
 * microns and a display unit. NewBatch gives each fact a fresh batch whose readings fill only the
 * first of three columns, the other two being NaN, each flagged IncludeInStats.
 * BaseBatchStatistics is updated before its column figures are read.
 */
using System;
using System.Globalization;
using System.Linq;
using TalriZa.Model;
using Xunit;

namespace TalriZa.Tests
{
    public class BatchTests
    {
        private static DryFilmThicknessBatch NewBatch(params double[] thicknesses)
        {
            var batch = new DryFilmThicknessBatch(null, "/tmp/dft.db", new SystemUnits());
            foreach (var t in thicknesses)
                batch.AddReading(DateTime.Now, new[] { t, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
            return batch;
        }

        [Fact]
        public void StatisticsLeaveOutExcludedReadings()
        {
            var batch = NewBatch(100, 120, 140);
            // Flag None leaves this reading in the batch but out of the statistics; counted in, it
            // would lift the mean from 120 to 315.
            batch.AddReading(DateTime.Now, new[] { 900.0, double.NaN, double.NaN }, BatchReadingFlags.None);

            var statistics = new BaseBatchStatistics(batch);
            statistics.Update(true);
            var column = statistics.GetBatchColumnStatistics(0);

            Assert.Equal(4, batch.RowCount);
            Assert.Equal(3, column.IncludedCount);
            Assert.Equal(120, column.Mean, 6);
            Assert.Equal(100, column.Minimum);
            Assert.Equal(140, column.Maximum);
            // Deviations of 100, 120 and 140 from the mean 120 are -20, 0 and 20; 800 divided by n
            // - 1 = 2 gives 400, whose root is 20, so the figure is the sample standard deviation
            // (dividing by 3 would give about 16.33).
            Assert.Equal(20, column.StandardDeviation, 6);
        }

        [Fact]
        public void LimitsMarkReadingsAndAreCounted()
        {
            var batch = NewBatch(50, 120, 300);
            batch.SetLimitEnabled(0, Batch.LowLimit, true);
            batch.SetLimitValue(0, Batch.LowLimit, 100);
            // With only the low limit on, 300 is within specification; no high limit applies yet.
            Assert.Equal(LimitStatus.WithinSpecification, batch.OutsideLimitForHighlight(0, 300));
            batch.SetLimitEnabled(0, Batch.HighLimit, true);
            batch.SetLimitValue(0, Batch.HighLimit, 200);

            Assert.Equal(LimitStatus.BelowSpecification, batch.OutsideLimitForHighlight(0, 50));
            // 200, equal to the high limit, is still within, so the limit itself counts as inside.
            Assert.Equal(LimitStatus.WithinSpecification, batch.OutsideLimitForHighlight(0, 200));
            Assert.Equal(LimitStatus.AboveSpecification, batch.OutsideLimitForHighlight(0, 300));

            var statistics = new BaseBatchStatistics(batch);
            statistics.Update(true);
            // Of 50, 120 and 300 under limits 100 and 200, only 300 is above and only 50 below.
            Assert.Equal(1, statistics.GetBatchColumnStatistics(0).AboveHighLimitCount);
            Assert.Equal(1, statistics.GetBatchColumnStatistics(0).BelowLowLimitCount);
        }

        [Fact]
        public void ReadingTakenAheadInAFixedBatchFillsItsSetsOnce()
        {
            var batch = NewBatch();
            // Sets of three readings; the bytes are passed as given.
            batch.AddFixedBatchCollect(new byte[] { 1, 2, 3 }, 3);

            // Reading 5 of sets of 3: readings 1 to 4 are left empty, the fifth holds the value.
            batch.AddReading(DateTime.Now, new[] { 120.0, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats, double.NaN, double.NaN, "", 5);

            // Taking reading 5 makes five rows, split into sets of three and two.
            Assert.Equal(5, batch.RowCount);
            Assert.Equal(new[] { 3, 2 }, batch.GetSubBatches().Select(s => s.Batch.RowCount));
            batch.GetSubBatchInfo(4, out var set, out var place);
            // Row index 4 is zero-based: the fifth row is in set 1, at place 1, both counted from
            // zero.
            Assert.Equal((1, 1), (set, place));
            // Place 1 of set 1 holds the value 120, the reading taken ahead.
            Assert.Equal(120, batch.GetSubBatch(1).Batch.GetReading(1)[0]);
        }

        [Fact]
        public void ThicknessIsStoredInMicronsAndShownInTheChosenUnit()
        {
            // The current thread's culture stays invariant after this fact, so "1" parses and
            // "1.0" is written with a dot whatever the machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var units = new ThicknessUnits(new ThouUnit());

            // One thou is 25.4 microns, the unit the batch stores.
            Assert.Equal(25.4, units.ToStoreValue("1"), 6);
            Assert.Equal(1, units.ToDisplayValue(25.4), 6);
            Assert.StartsWith("1.0", units.ToDisplayStringWithUnit(25.4));
        }
    }
}
