/*
 * Holds the results for one batch column as public fields filled in by the statistics calculation,
 * and turns them into display rows. GetFormattedStatistics always returns thirteen
 * FormattedStatistic entries in a fixed order: reading count, mean, maximum, minimum, range,
 * standard deviation, mean +3σ and -3σ, coefficient of variation, then the four limit counts. An
 * entry that cannot be shown keeps its slot with an empty Value. All conversion and rounding go
 * through the units object of this column in the batch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TalriZa.Portable;

namespace TalriZa.Model
{
	// a forward-only column statistics data structure that is version-able and thread-safe
	public class BatchColumnStatistics : ICloneable
	{

		/// <summary>
		/// Identifiers placed in FormattedStatistic.Id so callers can find a row without depending
		/// on its header text.
		/// </summary>
		public const string AboveHighId = "ABOVEHIGH";
		public const string AboveNominalId = "ABOVENOMINAL";
		public const string BelowLowId = "BELOWLOW";
		public const string BelowNominalId = "BELOWNOMINAL";
		public const string CoefId = "COEF";
		public const string MaximumId = "MAXIMUM";
		public const string MeanId = "MEAN";
		public const string MinimumId = "MINIMUM";
		public const string RangeId = "RANGE";
		public const string ReadingCountId = "READINGCOUNT";
		public const string SDevId = "SDEV";
		public const string SDevIdPlus3X = "SDEVP3X";
		public const string SDevIdNeg3X = "SDEVN3X";

		/// <summary>
		/// Counts of valid included readings above HighLimit, below LowLimit, at or above Nominal,
		/// and below Nominal.
		/// </summary>
		public int AboveHighLimitCount;
		public int AboveNominalLimitCount;
		public int BelowLowLimitCount;
		public int BelowNominalLimitCount;
		/// <summary>
		/// HasData is true when any row has a non-NaN value; IncludedCount counts rows flagged for
		/// statistics even if NaN; ValidReadingCount counts only flagged non-NaN values; RowCount
		/// counts every row.
		/// </summary>
		public bool HasData;
		public int IncludedCount;
		public int ValidReadingCount;
		/// <summary>
		/// Maximum and Minimum are 0 when there are no valid readings, and the reading ids then
		/// stay -1.
		/// </summary>
		public double Maximum;
		public double Mean;
		public double Minimum;
		public int ReadingIdOfMaximum;
		public int ReadingIdOfMinimum;
		public int RowCount;
		public double StandardDeviation;
		private Batch _batch;
		private int _column;


		public BatchColumnStatistics(Batch batch, int column)
		{
			_batch = batch;
			_column = column;
		}

		public Batch Batch => _batch;


		public int Column => _column;


		/// <summary>
		/// Shallow copy: the value fields are copied and the Batch reference is shared.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}


		public virtual List<FormattedStatistic> GetFormattedStatistics()
		{
			var statistics = new List<FormattedStatistic>();
			// Mean, standard deviation and values derived from them use the statistic resolution
			// of these units; maximum, minimum and range use the display resolution.
			var units = Batch.GetColumn(_column).GetUnits();

			// Reports IncludedCount, so rows flagged for statistics but lacking a value are
			// counted.
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.ReadingCountId, Header = AppResources.ReadingCount,
				Value = IncludedCount.ToString(CultureInfo.InvariantCulture), RawValue = IncludedCount, RawDecimalPoint = 0, RawUnit = "" });
			// Mean, extremes and range need at least one valid reading.
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.MeanId, Header = AppResources.Mean,
				Value = ValidReadingCount > 0 ? units.ToStatisticStringWithUnit(Mean) : "", RawValue = ValidReadingCount > 0 ? units.ToStatisticValue(Mean) : null,
				RawDecimalPoint = units.DisplayUnit.StatisticResolution, RawUnit = units.DisplayUnit.ShortName });
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.MaximumId, Header = AppResources.Maximum,
				Value = ValidReadingCount > 0 ? units.ToDisplayStringWithUnit(Maximum) : "", RawValue = ValidReadingCount > 0 ? units.ToDisplayValue(Maximum) : null, RawDecimalPoint = units.DisplayUnit.Resolution, 
				RawUnit = units.DisplayUnit.ShortName });
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.MinimumId, Header = AppResources.Minimum,
				Value = ValidReadingCount > 0 ? units.ToDisplayStringWithUnit(Minimum) : "", RawValue = ValidReadingCount > 0 ? units.ToDisplayValue(Minimum) : null, RawDecimalPoint = units.DisplayUnit.Resolution, 
				RawUnit = units.DisplayUnit.ShortName });
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.RangeId, Header = AppResources.Range,
				Value = ValidReadingCount > 0 ? units.ToDisplayStringWithUnit(Maximum - Minimum) : "", RawValue = ValidReadingCount > 0 ? units.ToDisplayValue(Maximum - Minimum) : null, RawDecimalPoint = units.DisplayUnit.Resolution, RawUnit = units.DisplayUnit.ShortName });
			// Standard deviation needs at least two valid readings, since it divides by n-1.
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.SDevId, Header = AppResources.StandardDeviation,
				Value = ValidReadingCount > 1 ? units.ToStatisticStringWithUnit(StandardDeviation) : "", RawValue = ValidReadingCount > 1 ? units.ToStatisticValue(StandardDeviation) : null, 
				RawDecimalPoint = units.DisplayUnit.StatisticResolution, RawUnit = units.DisplayUnit.ShortName });
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.SDevIdPlus3X, Header = $"{AppResources.Mean} +3σ",
				Value = ValidReadingCount > 1 ? units.ToStatisticStringWithUnit(Mean + (StandardDeviation * 3.0)) : "", RawValue = ValidReadingCount > 0 ? units.ToStatisticValue(Mean + (StandardDeviation * 3.0)) : null,
				RawDecimalPoint = units.DisplayUnit.StatisticResolution, RawUnit = units.DisplayUnit.ShortName });
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.SDevIdNeg3X, Header = $"{AppResources.Mean} -3σ",
				Value = ValidReadingCount > 1 ? units.ToStatisticStringWithUnit(Mean - (StandardDeviation * 3.0)) : "", RawValue = ValidReadingCount > 0 ? units.ToStatisticValue(Mean - (StandardDeviation * 3.0)) : null,
				RawDecimalPoint = units.DisplayUnit.StatisticResolution, RawUnit = units.DisplayUnit.ShortName });
			// Standard deviation over mean as a percentage, rounded to one decimal away from zero:
			// sdev 0.25 and mean 8 in display units give 3.125, shown as "3.1%".
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.CoefId, Header = AppResources.CoefficientofVariation,
				Value = ValidReadingCount > 1 ? $"{Math.Round(units.ToRelativeStatisticValue(StandardDeviation) / units.ToStatisticValue(Mean) * 100.0, 1, MidpointRounding.AwayFromZero).ToString("0.0")}%" : "", RawValue = ValidReadingCount > 1 ? Math.Round(units.ToRelativeStatisticValue(StandardDeviation) / units.ToStatisticValue(Mean) * 100.0, 1, MidpointRounding.AwayFromZero) : null,
				RawDecimalPoint = 1, RawUnit = "%" });
			// Shown only when the batch enables HighLimit for the column. The percentage is taken
			// over IncludedCount, which is nonzero whenever ValidReadingCount is; for example 3
			// above out of 8 included shows "3 (37.5%)".
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.AboveHighId, Header = AppResources.AboveHighLimit,
				Value = ValidReadingCount > 0 && Batch.GetLimitEnabled(_column, "HighLimit") ? $"{AboveHighLimitCount} ({Math.Round(AboveHighLimitCount / (double)IncludedCount * 100, 1, MidpointRounding.AwayFromZero).ToString("0.0")}%)" : "", RawValue = ValidReadingCount > 0 && Batch.GetLimitEnabled(_column, "HighLimit") ? AboveHighLimitCount : null,
				RawDecimalPoint = 0, RawUnit = "" });
			// Same form as above, gated on LowLimit.
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.BelowLowId, Header = AppResources.BelowLowLimit,
				Value = ValidReadingCount > 0 && Batch.GetLimitEnabled(_column, "LowLimit") ? $"{BelowLowLimitCount} ({Math.Round(BelowLowLimitCount / (double)IncludedCount * 100, 1, MidpointRounding.AwayFromZero).ToString("0.0")}%)" : "", RawValue = ValidReadingCount > 0 && Batch.GetLimitEnabled(_column, "LowLimit") ? BelowLowLimitCount : null,
				RawDecimalPoint = 0, RawUnit = "" });
			// Both nominal rows are gated on the single Nominal setting, and their two counts add
			// up to ValidReadingCount.
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.AboveNominalId, Header = AppResources.AboveEqualNominal,
				Value = ValidReadingCount > 0 && Batch.GetLimitEnabled(_column, "Nominal") ? $"{AboveNominalLimitCount} ({Math.Round(AboveNominalLimitCount / (double)IncludedCount * 100, 1, MidpointRounding.AwayFromZero).ToString("0.0")}%)" : "", RawValue = ValidReadingCount > 0 && Batch.GetLimitEnabled(_column, "Nominal") ? AboveNominalLimitCount : null,
				RawDecimalPoint = 0, RawUnit = "" });
			statistics.Add(new FormattedStatistic { Id = BatchColumnStatistics.BelowNominalId, Header = AppResources.BelowNominal,
				Value = ValidReadingCount > 0 && Batch.GetLimitEnabled(_column, "Nominal") ? $"{BelowNominalLimitCount} ({Math.Round(BelowNominalLimitCount / (double)IncludedCount * 100, 1, MidpointRounding.AwayFromZero).ToString("0.0")}%)" : "", RawValue = ValidReadingCount > 0 && Batch.GetLimitEnabled(_column, "Nominal") ? BelowNominalLimitCount : null,
				RawDecimalPoint = 0, RawUnit = "" });

			return statistics;
		}
	}
}
