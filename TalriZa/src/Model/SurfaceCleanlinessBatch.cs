/*
 * Batch type for surface cleanliness, with an overall CLEANLINESS column and four quadrant columns
 * that share the same units. Only CLEANLINESS is visible by default, and readings are stored as
 * BLOB data. Mode, profile correction and scaling limit live in header values. Limit changes made
 * on CLEANLINESS are copied to all four quadrants. NewReport adds cleanliness summary and readings
 * reports alongside the shared photo, multi-collect and map reports, all using one statistics
 * object.
 */
using System;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.Model
{
	public class SurfaceCleanlinessBatch : Batch
	{
		public SurfaceCleanlinessBatch(Project project, String fileName, SystemUnits units) : base(project, fileName, units)
		{
			ColumnTypes ["CLEANLINESS"] = new BatchColumn(this, AppResources.Cleanliness, AppResources.Cleanliness, units.SurfaceCleanlinessUnits);
			ColumnTypes ["QUADRANT1"] = new BatchColumn(this, AppResources.Q1TopLeftAbbr, AppResources.Q1TopLeft, units.SurfaceCleanlinessUnits);
			ColumnTypes ["QUADRANT2"] = new BatchColumn(this, AppResources.Q2TopRightAbbr, AppResources.Q2TopRight, units.SurfaceCleanlinessUnits);
			ColumnTypes ["QUADRANT3"] = new BatchColumn(this, AppResources.Q3BottomLeftAbbr, AppResources.Q3BottomLeft, units.SurfaceCleanlinessUnits);
			ColumnTypes ["QUADRANT4"] = new BatchColumn(this, AppResources.Q4BottomRightAbbr, AppResources.Q4BottomRight, units.SurfaceCleanlinessUnits);

			DefaultDataColumns = new DataColumnInfo[]{
				new DataColumnInfo ("CLEANLINESS"),
				new DataColumnInfo ("QUADRANT1"),
				new DataColumnInfo ("QUADRANT2"),
				new DataColumnInfo ("QUADRANT3"),
				new DataColumnInfo ("QUADRANT4"),
			};

			// The quadrants stay out of the default visible set while still being data columns.
			DefaultVisibleColumns = new String[]{"CLEANLINESS"};

			SetupColumns();

			HasOffset = true;
		}

		public override String BatchTypeDescription 
		{
			get
			{
				return AppResources.SurfaceCleanliness;
			}
		}


		public SurfaceCleanlinessBatchMode CleanlinessMode
		{
			// Stored as a Byte, and the getter reads it back through Byte casts, so the getter and
			// setter must keep agreeing on that type. With no header the mode is Normal.
			get{ return (SurfaceCleanlinessBatchMode) (Byte) GetHeader ("CLEANLINESS_MODE", (Byte) SurfaceCleanlinessBatchMode.Normal); }
			set { SetHeader ("CLEANLINESS_MODE", (Byte) value); }
		}

		public SurfaceCleanlinessBatchProfileCorrection ProfileCorrection
		{
			// Uses the same Byte storage as the mode, and with no header the correction is Rough.
			get{ return (SurfaceCleanlinessBatchProfileCorrection) (Byte) GetHeader ("PROFILE_CORRECTION", (Byte) SurfaceCleanlinessBatchProfileCorrection.Rough); }
			set { SetHeader ("PROFILE_CORRECTION", (Byte) value); }
		}

		public override String ReadingDataType
		{
			get
			{
				return "BLOB";
			}
		}

		public double ScalingLimit
		{
			// The value and its enabled flag are separate headers: the limit defaults to 0.0 and
			// starts disabled.
			get { return GetHeader ("SCALING_LIMIT", 0.0); }
			set { SetHeader ("SCALING_LIMIT", value); }
		}

		public bool ScalingLimitEnabled
		{
			get { return GetHeader ("SCALING_LIMIT_ENABLED", false); }
			set { SetHeader ("SCALING_LIMIT_ENABLED", value); }
		}

		public override StatisticFormatType StatisticFormatType
		{
			get { return StatisticFormatType.FormattedDisplayValue;	}
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			return new SurfaceCleanlinessBatchReading(this, ColumnCount, flags, GetNextReadingModified());
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
		{
		    return new SurfaceCleanlinessBatchReading(this, ColumnCount, flags, batchReadingModified);
		}

		public override List<IBatchReport> NewReport(BatchReportConfig config)
		{
			// Follows the same report order and flag rules as ClimateBatch, but with
			// cleanliness-specific summary and readings reports. The one statistics object is
			// updated before any report is built.
			List<IBatchReport> result = base.NewReport(config);

			IBatchStatistics statistics = NewStatistics();
			statistics.Update(true);

			if((config.ReportOutputs & ReportOutputs.Summary) == ReportOutputs.Summary)
			{
				result.Add(new SurfaceCleanlinessBatchSummaryReport(config, this, statistics));
			}

			if((config.ReportOutputs & ReportOutputs.Photos) == ReportOutputs.Photos)
			{
				result.Add(new BatchPhotoReport<Batch>(config, this, statistics));
			}

			if((config.ReportOutputs & ReportOutputs.Readings) == ReportOutputs.Readings)
			{
				result.Add(new SurfaceCleanlinessBatchReadingsReport(config, this, statistics, 1, null));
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

		/// <summary>
		/// Enabling or disabling a limit on CLEANLINESS applies the same change to all four
		/// quadrants, while setting a quadrant directly changes only that quadrant. These calls go
		/// to the base, so the quadrant writes skip this check.
		/// </summary>
		public override void SetLimitEnabled(int column, String limit, bool value)
		{
			base.SetLimitEnabled (column, limit, value);
			if (column == IndexOfDataColumn ("CLEANLINESS")) 
			{
				base.SetLimitEnabled (IndexOfDataColumn ("QUADRANT1"), limit, value);
				base.SetLimitEnabled (IndexOfDataColumn ("QUADRANT2"), limit, value);
				base.SetLimitEnabled (IndexOfDataColumn ("QUADRANT3"), limit, value);
				base.SetLimitEnabled (IndexOfDataColumn ("QUADRANT4"), limit, value);
			}
		}

		/// <summary>
		/// Example: setting a limit to 5.0 on CLEANLINESS writes 5.0 to five columns, the overall
		/// one and each quadrant.
		/// </summary>
		public override void SetLimitValue(int column, String limit, double value)
		{
			base.SetLimitValue (column, limit, value);
			if (column == IndexOfDataColumn ("CLEANLINESS")) 
			{
				base.SetLimitValue (IndexOfDataColumn ("QUADRANT1"), limit, value);
				base.SetLimitValue (IndexOfDataColumn ("QUADRANT2"), limit, value);
				base.SetLimitValue (IndexOfDataColumn ("QUADRANT3"), limit, value);
				base.SetLimitValue (IndexOfDataColumn ("QUADRANT4"), limit, value);
			}
		}
	}
}
