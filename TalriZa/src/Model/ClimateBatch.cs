/*
 * Sets up a climate batch with eight measurement columns, each with its units, all listed as
 * default data columns and all visible by default. Readings come from the AllocateReading
 * overloads. NewReport appends climate and shared reports, chosen by the config's output flags,
 * and they all use one statistics object.
 */
using System;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.Model
{
	public class ClimateBatch : Batch
	{
		public ClimateBatch(Project project, String fileName, SystemUnits units)
			: base(project, fileName, units)
		{
			// These column keys are the ones the default lists and the IndexOfDataColumn lookups
			// below refer to, so renaming one means changing every use.
			ColumnTypes ["RH"] = new BatchColumn(this, AppResources.RH, AppResources.RelativeHumidity, units.RHUnits);
			ColumnTypes ["TS"] = new BatchColumn(this, AppResources.Ts, AppResources.SurfaceTemperature, units.TemperatureUnits);
			ColumnTypes ["TA"] = new BatchColumn(this, AppResources.Ta, AppResources.AirTemperature, units.TemperatureUnits);
			ColumnTypes ["TD"] = new BatchColumn (this, AppResources.Td, AppResources.Dewpoint, units.TemperatureUnits);
			ColumnTypes ["TDELTA"] = new BatchColumn (this, AppResources.TDelta, AppResources.DeltaTemperature, units.RelativeTemperatureUnits);
			ColumnTypes ["TDB"] = new BatchColumn (this, AppResources.Tdb, AppResources.DryBulbTemperature, units.TemperatureUnits);
			ColumnTypes ["TWB"] = new BatchColumn (this, AppResources.Twb, AppResources.WetBulbTemperature, units.TemperatureUnits);
			ColumnTypes ["SH"] = new BatchColumn (this, AppResources.SH, AppResources.SpecifcHumidity, units.SHUnits);

			DefaultDataColumns = new DataColumnInfo[]{
				new DataColumnInfo("RH"),
				new DataColumnInfo("TS"),
				new DataColumnInfo("TA"),
				new DataColumnInfo("TD"),
				new DataColumnInfo ("TDELTA"),
				new DataColumnInfo ("TDB"),
				new DataColumnInfo ("TWB"),
				new DataColumnInfo ("SH"),
			};

			DefaultVisibleColumns = new String[]{"RH", "TS", "TA", "TD", "TDELTA", "TDB", "TWB", "SH"};
	      
			// SetupColumns comes last so it sees the column types and both default lists assigned
			// above.
			SetupColumns();
		}

		public override String BatchTypeDescription 
		{
			get
			{
				return AppResources.Climate;
			}
		}

		public override int[] GetMultiCollectColumnIndexes()
		{
			// Only RH, TS and TA stay eligible for multi-collect. Remove drops the first matching
			// index and does nothing if that index isn't in the base list. Example: base indexes 0
			// to 7 in default order leave 0, 1, 2.
			List<int> result = new List<int>(base.GetMultiCollectColumnIndexes());
			result.Remove(IndexOfDataColumn("TD"));
			result.Remove(IndexOfDataColumn("TDELTA"));
			result.Remove(IndexOfDataColumn("TDB"));
			result.Remove(IndexOfDataColumn("TWB"));
			result.Remove(IndexOfDataColumn("SH"));
			return result.ToArray();
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			// Draws a new modified value from GetNextReadingModified, while the overload below
			// takes one from the caller instead.
			return new ClimateBatchReading(this, ColumnCount, flags, GetNextReadingModified());
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
		{
		    return new ClimateBatchReading(this, ColumnCount, flags, batchReadingModified);
		}

		public override List<IBatchReport> NewReport(BatchReportConfig config)
		{
			List<IBatchReport> result = base.NewReport(config);

			// One statistics object is built and updated before any report is added, and every
			// report below shares it.
			IBatchStatistics statistics = NewStatistics();
			statistics.Update(true);

			// Each test needs all of that flag's bits set. Reports are appended in this order
			// after the base list, and Collects and Map also need HasMultiCollect and HasMapData.
			if((config.ReportOutputs & ReportOutputs.Summary) == ReportOutputs.Summary)
			{
				result.Add(new ClimateBatchSummaryReport(config, this, statistics));
			}

			if((config.ReportOutputs & ReportOutputs.Photos) == ReportOutputs.Photos)
			{
				result.Add(new BatchPhotoReport<Batch>(config, this, statistics));
			}

			if((config.ReportOutputs & ReportOutputs.Readings) == ReportOutputs.Readings)
			{
				result.Add(new BatchReadingsReport<Batch>(config, this, statistics, 1, false, null, false));
			}

			if(HasMultiCollect && (config.ReportOutputs & ReportOutputs.Collects) == ReportOutputs.Collects)
			{
				result.Add(new BatchMultiCollectSummaryReport<Batch>(config, this, statistics));
			}

			if (HasMapData && (config.ReportOutputs & ReportOutputs.Map) == ReportOutputs.Map)
			{
				result.Add(new BatchMapReport<Batch>(config, this, statistics));
			}

			return result;
		}
	}
}
