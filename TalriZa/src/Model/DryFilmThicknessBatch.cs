/*
 * Extends ThicknessBatch with MIN and MAX columns that share the thickness units, so the default
 * data columns become thickness, minimum and maximum. GetMinMaxColumn points column 0 at those two
 * columns and leaves other columns to the base. The column list for limits, statistics and charts
 * leaves MIN and MAX out.
 */
using System;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.Model
{
	public class DryFilmThicknessBatch : ThicknessBatch
	{
		public DryFilmThicknessBatch(Project project, String fileName, SystemUnits units)
			: base(project, fileName, units)
		{
			ColumnTypes ["MIN"] = new BatchColumn(this, AppResources.Minimum, GetColumnUnits());
			ColumnTypes ["MAX"] = new BatchColumn(this, AppResources.Maximum, GetColumnUnits());

			DefaultDataColumns = new DataColumnInfo[]{ 
				new DataColumnInfo ("THICKNESS"),
				new DataColumnInfo ("MIN"),
				new DataColumnInfo ("MAX"),
			};

			// This runs after DefaultDataColumns is replaced, so this call sees the three-column
			// list.
			SetupColumns();
		}

		public override String BatchTypeDescription 
		{
			get
			{
				return AppResources.DryFilmThickness;
			}
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			return new DryFilmThicknessBatchReading(this, ColumnCount, flags, GetNextReadingModified());
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
		{
			return new DryFilmThicknessBatchReading(this, ColumnCount, flags, batchReadingModified);
		}
		public override int[] GetVisibleColumnIndexesForLimitsStatisticsCharts()
		{
			// Starts from the visible indexes, and Remove does nothing for MIN or MAX when either
			// isn't visible.
			List<int> result = new List<int>(GetVisibleColumnIndexes());
			result.Remove(IndexOfDataColumn("MIN"));
			result.Remove(IndexOfDataColumn("MAX"));
			return result.ToArray();
		}

		public override void GetMinMaxColumn(int column, out int minColumn, out int maxColumn)
		{
			if (column == 0) 
			{
				minColumn = IndexOfDataColumn ("MIN");
				maxColumn = IndexOfDataColumn ("MAX");
			}
			else
			{
				base.GetMinMaxColumn (column, out minColumn, out maxColumn);
			}
		}

		protected override String GetColumnName()
		{
			return AppResources.Thickness;
		}

		protected override BaseUnits GetColumnUnits()
		{
			return Units.ThicknessUnits;
		}
	}
}
