/*
 * Defines the probe-gauge thickness batch and its surface profile subtype, and stores probe
 * calibrations and calibration history as serialised strings in the batch headers. Each
 * calibration property reads its header through GetHeaderObject, which returns a supplied default
 * when the header is empty, and writes by serialising the whole value. Edits to a returned value
 * therefore have to be assigned back. The detail methods map detail rows to labels and formatted
 * values, using the first column's units for thicknesses. NewReport extends the base report list
 * according to the config flags and computes the statistics once for all of them. Subclasses swap
 * in their own summary report through NewSummaryReport.
 */
using System;
using System.Collections.Generic;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Portable;

namespace TalriZa.Model
{
	/// <summary>
	/// A coating thickness batch from a probe gauge: the rule batch's thickness column plus the
	/// probe's calibration, one per probe side (ferrous and non-ferrous), and the history of
	/// calibrations made while the batch was measured. These are kept in the batch's headers the
	/// way DuplexBatch keeps its own.
	/// </summary>
	public abstract class ThicknessBatch : RuleBatch
	{
		/// <summary>
		/// The calibration of one probe side as the gauge reported it. CalibrationInfoSide0 or
		/// CalibrationInfoSide1 stores it whole in a header.
		/// </summary>
		public struct CalibrationInfo
		{
			/// <summary>
			/// The summary report leaves out a side whose Enabled is false, and omits the
			/// calibration table entirely when both sides are disabled.
			/// </summary>
			public bool Enabled;
			public DateTime Date;
			public bool IsFactory;
			public ThicknessBatchCalibrationType CalibrationType;
			public string Material;
			public double ThickFoil;
			public double ThinFoil;
			public double Point1;
			public double Point2;
			public double Point1Thickness;
			public double Velocity;

			/// <summary>
			/// A factory calibration shows the Factory text; otherwise dateOnly leaves out the time.
			/// </summary>
			public string DateAsString(bool dateOnly = false)
			{
				if (IsFactory)
					return AppResources.Factory;
				// The full form joins the short date and the short time with a single space.
				return dateOnly ? Date.SafeToShortDateString() : Date.SafeToShortDateString() + " " + Date.SafeToShortTimeString();
			}
		}

		/// <summary>
		/// The calibration of one probe side over a run of readings.
		/// </summary>
		public struct CalibrationHistorySideInfo
		{
			public DateTime Date;
			public bool IsFactory;
			public double ThickFoil;
			public double ThinFoil;

			public string DateAsString(bool dateOnly = false)
			{
				if (IsFactory)
					return AppResources.Factory;
				return dateOnly ? Date.SafeToShortDateString() : Date.SafeToShortDateString() + " " + Date.SafeToShortTimeString();
			}
		}

		/// <summary>
		/// The calibrations that applied from reading ReadingFrom to reading ReadingTo (both
		/// 1-based and included).
		/// </summary>
		public class CalibrationHistoryInfo
		{
			public int ReadingFrom;
			public int ReadingTo;
			/// <summary>
			/// Starts as an empty array, so a new entry has no sides rather than null.
			/// </summary>
			public CalibrationHistorySideInfo[] SideInfo = new CalibrationHistorySideInfo[0];
		}

		protected ThicknessBatch(Project project, string fileName, SystemUnits units)
			: base(project, fileName, units)
		{
		}

		/// <summary>
		/// Stored as the enum's integer value. A missing header reads as None.
		/// </summary>
		public ThicknessBatchCalibrationMethods CalibrationMethod
		{
			get { return (ThicknessBatchCalibrationMethods)GetHeader("CALIBRATION_METHOD", (int)ThicknessBatchCalibrationMethods.None); }
			set { SetHeader("CALIBRATION_METHOD", (int)value); }
		}

		/// <summary>
		/// A missing header gives a default (disabled) calibration. The value is a copy: changes
		/// are kept only when it is assigned back.
		/// </summary>
		public CalibrationInfo CalibrationInfoSide0
		{
			// A missing or empty header reads as a default struct, with Enabled false.
			get { return GetHeaderObject("CALIBRATION_INFO_0", new CalibrationInfo()); }
			// Serialises the whole struct; no single field can be updated on its own.
			set { SetHeader("CALIBRATION_INFO_0", SerialisationHelper.SerialiseToStringNoCompression(value)); }
		}

		public CalibrationInfo CalibrationInfoSide1
		{
			get { return GetHeaderObject("CALIBRATION_INFO_1", new CalibrationInfo()); }
			set { SetHeader("CALIBRATION_INFO_1", SerialisationHelper.SerialiseToStringNoCompression(value)); }
		}

		/// <summary>
		/// A missing header gives an empty array.
		/// </summary>
		public CalibrationHistoryInfo[] CalibrationHistory
		{
			// Each read deserialises a new array, so changing one element affects the batch only
			// when the array is assigned back.
			get { return GetHeaderObject("CALIBRATION_HISTORY", new CalibrationHistoryInfo[0]); }
			set { SetHeader("CALIBRATION_HISTORY", SerialisationHelper.SerialiseToStringNoCompression(value)); }
		}

		/// <summary>
		/// The name of probe side 0 or 1; an unset side gives "". Any other side throws.
		/// </summary>
		public string GetSideType(int side)
		{
			return GetHeader(SideTypeHeader(side), "");
		}

		public void SetSideType(int side, string sideType)
		{
			SetHeader(SideTypeHeader(side), sideType);
		}

		public override bool SupportsDetail(DetailRows detail)
		{
			// Adds the single-column range to the base class's rows. The range excludes its low
			// marker and includes its high one.
			return base.SupportsDetail(detail) || ((int)detail > (int)DetailsRangeLow.SingleColumnBatch && (int)detail <= (int)DetailsRangeHigh.SingleColumnBatch);
		}

		public override string GetDetailName(DetailRows detail)
		{
			switch (detail)
			{
				case DetailRows.RuleCheckMethod: return AppResources.Standard;
				case DetailRows.ProbeType: return AppResources.Probe;
				case DetailRows.ProbeID: return AppResources.SerialNumber;
				case DetailRows.CalibrationMethod: return AppResources.CalibrationMethod;
				case DetailRows.Side0Type:
				// The side 0 and side 1 rows of each pair share one label.
				case DetailRows.Side1Type: return AppResources.Type;
				case DetailRows.CalbrationDateSide0:
				case DetailRows.CalbrationDateSide1: return AppResources.CalibratedDate;
				case DetailRows.ThickFoilSide0:
				case DetailRows.ThickFoilSide1: return AppResources.ThickFoil;
				case DetailRows.ThinFoilSide0:
				case DetailRows.ThinFoilSide1: return AppResources.ThinFoil;
				case DetailRows.Offset0:
				case DetailRows.Offset1: return AppResources.Offset;
			}
			return base.GetDetailName(detail);
		}

		public override string GetDetailValue(DetailRows detail, bool showUnits, bool showIndicator, bool justDate = false)
		{
			var units = GetColumn(0).GetUnits();
			// Thickness values take the first column's units, with or without the unit suffix as
			// showUnits asks.
			Func<double, string> thickness = value => showUnits ? units.ToDisplayStringWithUnit(value) : units.ToDisplayString(value);
			switch (detail)
			{
				case DetailRows.RuleCheckMethod: return RuleCheck.GetDescription();
				case DetailRows.ProbeType: return ProbeType;
				case DetailRows.ProbeID: return ProbeId;
				case DetailRows.CalibrationMethod: return CalibrationMethod.GetDescription();
				case DetailRows.Side0Type: return GetSideType(0);
				case DetailRows.Side1Type: return GetSideType(1);
				case DetailRows.CalbrationDateSide0: return CalibrationInfoSide0.DateAsString(justDate);
				case DetailRows.CalbrationDateSide1: return CalibrationInfoSide1.DateAsString(justDate);
				case DetailRows.ThickFoilSide0: return thickness(CalibrationInfoSide0.ThickFoil);
				case DetailRows.ThickFoilSide1: return thickness(CalibrationInfoSide1.ThickFoil);
				case DetailRows.ThinFoilSide0: return thickness(CalibrationInfoSide0.ThinFoil);
				case DetailRows.ThinFoilSide1: return thickness(CalibrationInfoSide1.ThinFoil);
				// Offsets show only when the batch has an offset, and give an empty string
				// otherwise. Offset1 reads the alternate offset value at index 0.
				case DetailRows.Offset0: return HasOffset ? thickness(GetOffsetValue(0)) : "";
				case DetailRows.Offset1: return HasOffset ? thickness(GetAltOffsetValue(0)) : "";
			}
			return base.GetDetailValue(detail, showUnits, showIndicator, justDate);
		}

		public override List<IBatchReport> NewReport(BatchReportConfig config)
		{
			// Starts from the base class's list, so its reports come first.
			var reports = base.NewReport(config);

			var stats = NewStatistics();
			// One statistics object, updated once, is shared by every report added below.
			stats.Update(true);

			// Each output is added only when every bit of its flag is set in the config.
			if ((config.ReportOutputs & ReportOutputs.Summary) == ReportOutputs.Summary)
			{
				reports.Add(NewSummaryReport(config, stats));
			}

			if ((config.ReportOutputs & ReportOutputs.Photos) == ReportOutputs.Photos)
			{
				reports.Add(new BatchPhotoReport<Batch>(config, this, stats));
			}

			if ((config.ReportOutputs & ReportOutputs.Readings) == ReportOutputs.Readings)
			{
				reports.Add(new BatchReadingsReport<Batch>(config, this, stats, 1, false, null, false));
			}

			// The multi-collect and map reports also need the batch to hold that data.
			if (HasMultiCollect && (config.ReportOutputs & ReportOutputs.Collects) == ReportOutputs.Collects)
			{
				reports.Add(new BatchMultiCollectSummaryReport<Batch>(config, this, stats));
			}

			if (HasMapData && (config.ReportOutputs & ReportOutputs.Map) == ReportOutputs.Map)
			{
				reports.Add(new BatchMapReport<Batch>(config, this, stats));
			}

			return reports;
		}

		protected virtual IBatchReport NewSummaryReport(BatchReportConfig config, IBatchStatistics stats)
		{
			// SurfaceProfileBatch overrides this to give its own summary report.
			return new ThicknessBatchSummaryReport<ThicknessBatch>(config, this, stats);
		}

		private T GetHeaderObject<T>(string header, T empty)
		{
			var serialised = GetHeader(header, "");
			// An empty string, which is what a missing header reads as here, returns the default.
			// Any other string must deserialise to T.
			return serialised == "" ? empty : SerialisationHelper.DeserialiseFromStringNoCompression<T>(serialised);
		}

		private static string SideTypeHeader(int side)
		{
			switch (side)
			{
				case 0: return "SIDE_0_TYPE";
				case 1: return "SIDE_1_TYPE";
				// Any side other than 0 or 1 throws here, so GetSideType and SetSideType fail the
				// same way.
				default: throw new Exception("Unexpected side");
			}
		}
	}

	public class SurfaceProfileBatch : ThicknessBatch
	{
		public SurfaceProfileBatch(Project project, string fileName, SystemUnits units)
			: base(project, fileName, units)
		{
		}

		public override string BatchTypeDescription
		{
			get { return AppResources.SurfaceProfile; }
		}

		/// <summary>
		/// The profile standard the gauge measured to.
		/// </summary>
		public SurfaceProfileBatchStandards BatchStandard
		{
			// Stored as an integer header. A missing header reads as None.
			get { return (SurfaceProfileBatchStandards)GetHeader("BATCH_STANDARD", (int)SurfaceProfileBatchStandards.None); }
			set { SetHeader("BATCH_STANDARD", (int)value); }
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			// Takes the next modification number from the batch. The other overload uses the
			// number it is given.
			return new SurfaceProfileBatchReading(this, ColumnCount, flags, GetNextReadingModified());
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
		{
			return new SurfaceProfileBatchReading(this, ColumnCount, flags, batchReadingModified);
		}

		/// <summary>
		/// Supplies the single column's name and, below, its units to the base class.
		/// </summary>
		protected override string GetColumnName()
		{
			return AppResources.SurfaceProfile;
		}

		protected override BaseUnits GetColumnUnits()
		{
			return Units.SurfaceProfileUnits;
		}

		protected override IBatchReport NewSummaryReport(BatchReportConfig config, IBatchStatistics stats)
		{
			return new SurfaceProfileBatchSummaryReport(config, this, stats);
		}
	}

	public class SurfaceProfileBatchReading : BatchReading<SurfaceProfileBatch>
	{
		public SurfaceProfileBatchReading(SurfaceProfileBatch batch, int columnCount, BatchReadingFlags flags, int modified)
			: base(batch, columnCount, flags, modified)
		{
		}
	}
}
