/*
 * Keeps one statistics record per batch column and recalculates the records from the batch's
 * readings on demand. Update compares a remembered batch state with the batch's current state to
 * decide whether work is needed, then rebuilds columns. Each rebuild works on a clone of the
 * column's record and swaps the finished record into the array under the lock.
 * GetBatchColumnStatistics also returns clones, so callers get consistent snapshots. Subclasses
 * supply the per-column record type through NewBatchColumnStatistics.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
	// canonical batch statistics, updateable
	public abstract class BatchStatistics<V, T>
		where V : Batch where T : BatchColumnStatistics
	{
		private readonly T[] _batchColumnStatistics;
		private V _batch;
		private object _padlock;
		private Batch.StateStruct _state;


		/// <summary>
		/// _batch is assigned before the loop because NewBatchColumnStatistics overrides may read
		/// Batch. The column count is fixed here from the batch's ColumnCount.
		/// </summary>
		public BatchStatistics(V batch)
		{
			_batch = batch;
			_padlock = new object();
			lock (_padlock)
			{
				_batchColumnStatistics = new T[_batch.ColumnCount];
				for (var i = 0; i < _batchColumnStatistics.Length; i++)
				{
					_batchColumnStatistics[i] = NewBatchColumnStatistics(i);
				}
			}
		}


		protected V Batch
		{
			get => _batch;
			set => _batch = value;
		}

		/// <summary>
		/// Returns the live internal array, not clones, unlike GetBatchColumnStatistics.
		/// </summary>
		public BatchColumnStatistics[] BatchColumnStatistics
		{
			get
			{
				BatchColumnStatistics[] instance;
				instance = _batchColumnStatistics;
				return instance;
			}
		}

		public Batch.StateStruct State => _state;


		protected T InternalGetBatchColumnStatistics(int column)
		{
			lock (_padlock)
			{
				return (T) _batchColumnStatistics[column].Clone();
			}
		}

		public BatchColumnStatistics GetBatchColumnStatistics(int column)
		{
			lock (_padlock)
			{
				return (BatchColumnStatistics) _batchColumnStatistics[column].Clone();
			}
		}


		/// <summary>
		/// Returns false without work when not forced and the batch state equals the one recorded
		/// at the last update; otherwise it records the new state and recalculates every column.
		/// </summary>
		public virtual bool Update(bool forceUpdate = false)
		{
			if (!forceUpdate && _state == Batch.State)
			{
				return false;
			}
			_state = Batch.State;
			var dataHeaders = _batch.GetHeaders();
			var dataRows = _batch.GetReadings();
			for (var i = 0; i < _batchColumnStatistics.Length; i++)
			{
				CalculateBatchColumnStatistics(dataHeaders, dataRows, i);
			}

			return true;
		}

		public virtual bool Update(int column, bool forceUpdate = false)
		{
			if (!forceUpdate && _state != Batch.State)
			{
				return false;
			}
			_state = Batch.State;
			var dataHeaders = _batch.GetHeaders();
			var dataRows = _batch.GetReadings();
			CalculateBatchColumnStatistics(dataHeaders, dataRows, column);
			return true;
		}


		protected virtual BaseUnits GetUnits(int column)
		{
			return _batch.GetColumn(column).GetUnits();
		}

		protected void CalculateBatchColumnStatistics(Dictionary<string, BatchHeader> dataHeaders,
			Dictionary<int, IBatchReading> dataRows,
			int column)
		{
			CalculateBatchColumnStatistics(dataHeaders, dataRows, column, GetUnits(column));
		}

		/// <summary>
		/// Makes two passes over all rows. The first counts, sums and tracks extremes and limit
		/// hits; the second, run only with two or more values, sums squared deviations from the
		/// finished mean.
		/// </summary>
		protected virtual void CalculateBatchColumnStatistics(Dictionary<string, BatchHeader> dataHeaders,
			Dictionary<int, IBatchReading> dataRows,
			int column, BaseUnits units)
		{
			var instance = InternalGetBatchColumnStatistics(column);

			instance.HasData = false;

			instance.IncludedCount = 0;
			instance.RowCount = 0;
			instance.Mean = 0;
			// Sentinels so the first valid value replaces both; they are reset to 0 below when no
			// valid value exists.
			instance.Maximum = double.MinValue;
			instance.ReadingIdOfMaximum = -1;
			instance.Minimum = double.MaxValue;
			instance.ReadingIdOfMinimum = -1;
			instance.StandardDeviation = 0;
			instance.AboveHighLimitCount = 0;
			instance.BelowLowLimitCount = 0;
			instance.AboveNominalLimitCount = 0;
			instance.BelowNominalLimitCount = 0;

			var isMaxLimitEnabled = _batch.GetLimitEnabled(column, "HighLimit");
			var isMinLimitEnabled = _batch.GetLimitEnabled(column, "LowLimit");
			var isNominelEnabled = _batch.GetLimitEnabled(column, "Nominal");
			var highLimit = isMaxLimitEnabled ? _batch.GetLimitValue(column, "HighLimit") : 0;
			var lowLimit = isMinLimitEnabled ? _batch.GetLimitValue(column, "LowLimit") : 0;
			var nominal = isNominelEnabled ? _batch.GetLimitValue(column, "Nominal") : 0;

			var hasData = false;
			double value;
			var valueCount = 0;

			foreach (var row in dataRows.Values)
			{
				// The value used depends on the batch's StatisticFormatType: rounded through
				// display units and back, formatted in store units, or the raw stored value.
				if (_batch.StatisticFormatType == StatisticFormatType.FormattedDisplayValue)
				{
					value = units.ToStoreValue(units.ToDisplayValue(row[column]));
				}
				else if (_batch.StatisticFormatType == StatisticFormatType.FormattedStoreValue)
				{
					value = units.FormatStoreValue(row[column]);
				}
				else
				{
					value = row[column];
				}

				// HasData looks at every row, including rows excluded from statistics.
				hasData = hasData || !double.IsNaN(value);
				// IncludedCount counts flagged rows even when their value is NaN, so it can exceed
				// ValidReadingCount, which counts only flagged non-NaN values.
				if ((row.Flags & BatchReadingFlags.IncludeInStats) == BatchReadingFlags.IncludeInStats)
				{
					instance.IncludedCount++;
					if (!double.IsNaN(value))
					{
						valueCount++;
						instance.Mean += value;

						// Strict comparisons keep the first row, in dictionary enumeration order,
						// among equal extremes.
						if (value > instance.Maximum)
						{
							instance.Maximum = value;
							instance.ReadingIdOfMaximum = row.Id;
						}
						if (value < instance.Minimum)
						{
							instance.Minimum = value;
							instance.ReadingIdOfMinimum = row.Id;
						}
						if (isMaxLimitEnabled && units.CompareStored(value, highLimit) > 0)
						{
							instance.AboveHighLimitCount++;
						}
						if (isMinLimitEnabled && units.CompareStored(value, lowLimit) < 0)
						{
							instance.BelowLowLimitCount++;
						}
						// With a nominal enabled, each valid value lands in exactly one of the
						// below or at-or-above counts.
						if (isNominelEnabled && units.CompareStored(value, nominal) < 0)
						{
							instance.BelowNominalLimitCount++;
						}
						if (isNominelEnabled && units.CompareStored(value, nominal) >= 0)
						{
							instance.AboveNominalLimitCount++;
						}
					}
				}
				// RowCount counts every row regardless of flag or value.
				instance.RowCount++;
			}

			instance.HasData = hasData;
			instance.ValidReadingCount = valueCount;
			if (valueCount > 0)
			{
				instance.Mean /= valueCount;
				if (valueCount > 1)
				{
					// Sample standard deviation with n-1: values 2, 4 and 6 give mean 4, squared
					// deviations 4+0+4=8, 8/2=4, result 2. Rows are filtered exactly as in the
					// first pass.
					foreach (var row in dataRows.Values)
					{
						if (_batch.StatisticFormatType == StatisticFormatType.FormattedDisplayValue)
						{
							value = units.ToStoreValue(units.ToDisplayValue(row[column]));
						}
						else if (_batch.StatisticFormatType == StatisticFormatType.FormattedStoreValue)
						{
							value = units.FormatStoreValue(row[column]);
						}
						else
						{
							value = row[column];
						}
						if ((row.Flags & BatchReadingFlags.IncludeInStats) == BatchReadingFlags.IncludeInStats &&
						    !double.IsNaN(value))
						{
							instance.StandardDeviation += (value - instance.Mean) * (value - instance.Mean);
						}
					}
					instance.StandardDeviation = Math.Sqrt(instance.StandardDeviation / (valueCount - 1));
				}
			}
			else // make sure no +/-infinities if nothing to work with
			{
				instance.Maximum = 0;
				instance.Minimum = 0;
			}

			// Publishes the finished record by replacing the array element under the lock; clones
			// already handed out do not change.
			InternalSetBatchColumnStatistics(column, instance);
		}

		protected void InternalSetBatchColumnStatistics(int column, T statistics)
		{
			lock (_padlock)
			{
				_batchColumnStatistics[column] = statistics;
			}
		}

		protected abstract T NewBatchColumnStatistics(int column);
	}
}
