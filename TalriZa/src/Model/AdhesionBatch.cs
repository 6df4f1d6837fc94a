using System;
using System.Collections.Generic;
using TalriZa.Extensions;
using TalriZa.Portable;

namespace TalriZa.Model
{
	/// <summary>
	/// A pull-off adhesion batch: one pressure per test, and the test set-up the gauge pulls with
	/// (dolly size, layers, target rate, hold time, pull-to, skirt and cutter), kept in the batch's
	/// headers.
	/// </summary>
	public class AdhesionBatch : Batch
	{
		// The pressures and rates of a dolly follow from the force the actuator works with, over
		// the dolly's face: the most it can pull, the least limit worth setting, the slowest and
		// fastest loading, the force taken up before the dolly is loaded, and how fast the force
		// is let go after a hold. Forces in newtons, so over an area in mm² they give MPa.
		private const double MaxForce = 7500;
		private const double MinForce = 375;
		private const double MinForceRate = 60;
		private const double MaxForceRate = 300;
		private const double OffsetForce = 70;
		private const double ReleaseForceRate = 1500;

		public AdhesionBatch(Project project, string fileName, SystemUnits units)
			: base(project, fileName, units)
		{
			ColumnTypes["ADHESION"] = new BatchColumn(this, AppResources.Adhesion, AppResources.Adhesion, units.AdhesionUnits);

			DefaultDataColumns = new DataColumnInfo[] { new DataColumnInfo("ADHESION") };
			DefaultVisibleColumns = new string[] { "ADHESION" };

			SetupColumns();
		}

		public override string BatchTypeDescription
		{
			get { return AppResources.Adhesion; }
		}

		public AdhesionBatchDollySize DollySize
		{
			get { return (AdhesionBatchDollySize)GetHeader("DOLLY_SIZE", (int)AdhesionBatchDollySize.Size20MM); }
			set { SetHeader("DOLLY_SIZE", (int)value); }
		}

		public AdhesionBatchLayers Layers
		{
			get { return (AdhesionBatchLayers)GetHeader("LAYERS", (int)AdhesionBatchLayers.Off); }
			set { SetHeader("LAYERS", (int)value); }
		}

		/// <summary>
		/// Loading rate in MPa/s.
		/// </summary>
		public double TargetRate
		{
			get { return GetHeader("TARGET_RATE", MinTargetRateForDollySize(DollySize)); }
			set { SetHeader("TARGET_RATE", value); }
		}

		/// <summary>
		/// Seconds the pressure is held at the pull-to value; 0 is off.
		/// </summary>
		public double HoldTime
		{
			get { return GetHeader("HOLD_TIME", 0d); }
			set { SetHeader("HOLD_TIME", value); }
		}

		/// <summary>
		/// True to pull to the dolly's maximum, false to the batch's low limit.
		/// </summary>
		public bool PullToMax
		{
			get { return GetHeader("PULL_TO_MAX", true); }
			set { SetHeader("PULL_TO_MAX", value); }
		}

		public AdhesionBatchSkirtType SkirtType
		{
			get { return (AdhesionBatchSkirtType)GetHeader("SKIRT_TYPE", (int)AdhesionBatchSkirtType.Standard20MM); }
			set { SetHeader("SKIRT_TYPE", (int)value); }
		}

		public AdhesionBatchCutter Cutter
		{
			get { return (AdhesionBatchCutter)GetHeader("CUTTER", (int)AdhesionBatchCutter.None); }
			set { SetHeader("CUTTER", (int)value); }
		}

		/// <summary>
		/// The face diameter in mm.
		/// </summary>
		public static double DiameterForDollySize(AdhesionBatchDollySize size)
		{
			switch (size)
			{
				case AdhesionBatchDollySize.Size10MM: return 10;
				case AdhesionBatchDollySize.Size14Point2MM: return 14.2;
				case AdhesionBatchDollySize.Size50MM: return 50;
				default: return 20;
			}
		}

		public static double MaxPressureForDollySize(AdhesionBatchDollySize size) => MaxForce / Area(size);

		public static double MinPressureForDollySize(AdhesionBatchDollySize size) => MinForce / Area(size);

		public static double MinTargetRateForDollySize(AdhesionBatchDollySize size) => MinForceRate / Area(size);

		public static double MaxTargetRateForDollySize(AdhesionBatchDollySize size) => MaxForceRate / Area(size);

		/// <summary>
		/// The pressure taken up before the dolly starts to be loaded.
		/// </summary>
		public static double OffsetForDollySize(AdhesionBatchDollySize size) => OffsetForce / Area(size);

		/// <summary>
		/// The rate, in MPa/s, at which pressure falls after the pull.
		/// </summary>
		public static double FactorForDollySize(AdhesionBatchDollySize size) => ReleaseForceRate / Area(size);

		public static string FullNameForSkirtType(AdhesionBatchSkirtType skirtType) => skirtType.GetDescription();

		public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			return new AdhesionBatchReading(this, ColumnCount, flags, GetNextReadingModified());
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
		{
			return new AdhesionBatchReading(this, ColumnCount, flags, batchReadingModified);
		}

		public override bool SupportsDetail(DetailRows detail)
		{
			return base.SupportsDetail(detail) || ((int)detail > (int)DetailsRangeLow.AdhesionBatch && (int)detail <= (int)DetailsRangeHigh.AdhesionBatch);
		}

		public override string GetDetailName(DetailRows detail)
		{
			switch (detail)
			{
				case DetailRows.DollySize: return AppResources.DollySize;
				case DetailRows.PullTo: return AppResources.PullTo;
				case DetailRows.Limit: return AppResources.Limit;
				case DetailRows.Layers: return AppResources.Layers;
				case DetailRows.HoldTime: return AppResources.HoldTime;
				case DetailRows.TargetRate: return AppResources.TargetRate;
				case DetailRows.SkirtType: return AppResources.SkirtType;
				case DetailRows.Cutter: return AppResources.Cutter;
			}
			return base.GetDetailName(detail);
		}

		public override string GetDetailValue(DetailRows detail, bool showUnits, bool showIndicator, bool justDate = false)
		{
			var units = GetColumn(0).GetUnits();
			switch (detail)
			{
				case DetailRows.DollySize: return DollySize.GetDescription();
				case DetailRows.PullTo: return PullToMax ? AppResources.Maximum : AppResources.Limit;
				case DetailRows.Limit: return GetLimitEnabled(0, "LowLimit") ? units.ToDisplayStringWithUnit(GetLimitValue(0, "LowLimit")) : "";
				case DetailRows.Layers: return Layers.GetDescription();
				case DetailRows.HoldTime: return (int)(HoldTime * 10) == 0 ? AppResources.Off : HoldTime.ToString("F1");
				case DetailRows.TargetRate: return string.Format("{0}/s", units.ToDisplayStringWithUnit(TargetRate));
				case DetailRows.SkirtType: return SkirtType.GetDescription();
				case DetailRows.Cutter: return Cutter.GetDescription();
			}
			return base.GetDetailValue(detail, showUnits, showIndicator, justDate);
		}

		public override List<IBatchReport> NewReport(BatchReportConfig config)
		{
			var reports = base.NewReport(config);

			var stats = NewStatistics();
			stats.Update(true);

			if ((config.ReportOutputs & ReportOutputs.Summary) == ReportOutputs.Summary)
			{
				reports.Add(new AdhesionBatchSummaryReport(config, this, stats));
			}

			if ((config.ReportOutputs & ReportOutputs.Photos) == ReportOutputs.Photos)
			{
				reports.Add(new BatchPhotoReport<Batch>(config, this, stats));
			}

			if ((config.ReportOutputs & ReportOutputs.Readings) == ReportOutputs.Readings)
			{
				reports.Add(new AdhesionBatchReadingsReport(config, this, stats, 1));
			}

			if (HasMapData && (config.ReportOutputs & ReportOutputs.Map) == ReportOutputs.Map)
			{
				reports.Add(new BatchMapReport<Batch>(config, this, stats));
			}

			return reports;
		}

		private static double Area(AdhesionBatchDollySize size)
		{
			var diameter = DiameterForDollySize(size);
			return Math.PI * diameter * diameter / 4;
		}
	}
}
