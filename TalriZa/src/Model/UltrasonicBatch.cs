/*
 * Defines ultrasonic gauge batches, their calibration record, and the material thickness and
 * velocity subtypes. The calibration record is serialised as one string into the CALIBRATION_INFO
 * header and rebuilt on every read. Its transducer fields feed the detail rows and the probe
 * description. GetDetailValue reads the record once per call and formats thickness and velocity in
 * the batch's own units. NewReport adds reports to the base list, shares one updated statistics
 * object among them, and picks a grid readings report when the batch has a grid. Each subtype
 * registers one column type and makes it the default data and visible column.
 */
using System;
using System.Collections.Generic;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Portable;

namespace TalriZa.Model
{
	/// <summary>
	/// A batch from an ultrasonic gauge, with the transducer and the calibration it measured with
	/// kept in the batch's header.
	/// </summary>
	public abstract class UltrasonicBatch : Batch
	{
		public struct CalibrationInfo
		{
			public DateTime Date;
			public UltrasonicBatchCalibrationMethods UltrasonicCalibrationMethod;
			public UltrasonicBatchMaterials UltrasonicMaterial;
			public double Velocity;
			public double Point1Thickness;
			public double Point2Thickness;
			public string TransducerSerial;
			public string TransducerFrequency;
			public string TransducerSize;
			public string TransducerDelayLineCode;
			public UltrasonicBatchTransducerTypeAccessory TransducerTypeAccessory;
			public UltrasonicBatchTransducerTypeElement TransducerTypeElement;
			public UltrasonicBatchTransducerTypeDamping TransducerTypeDamping;
			public UltrasonicBatchTransducerTypeResolution TransducerTypeResolution;
			public UltrasonicBatchTransducerTypeTemperature TransducerTypeTemperature;

			/// <summary>
			/// False when the gauge gave no calibration date.
			/// </summary>
			public bool HasDate => Date != default(DateTime);

			/// <summary>
			/// The transducer's kind: its element, then each of its other properties that is not
			/// the standard one.
			/// </summary>
			public string GetProbeCategory()
			{
				// The element always comes first. The other properties follow only when they
				// differ from Standard, or from Nothing for the accessory, so an all-standard
				// transducer gives just the element.
				var parts = new List<string> { TransducerTypeElement.GetDescription() };
				if (TransducerTypeDamping != UltrasonicBatchTransducerTypeDamping.Standard)
					parts.Add(TransducerTypeDamping.GetDescription());
				if (TransducerTypeResolution != UltrasonicBatchTransducerTypeResolution.Standard)
					parts.Add(TransducerTypeResolution.GetDescription());
				if (TransducerTypeTemperature != UltrasonicBatchTransducerTypeTemperature.Standard)
					parts.Add(TransducerTypeTemperature.GetDescription());
				if (TransducerTypeAccessory != UltrasonicBatchTransducerTypeAccessory.Nothing)
					parts.Add(TransducerTypeAccessory.GetDescription());
				return string.Join(", ", parts);
			}

			/// <summary>
			/// The delay line the gauge reported, or "" for a transducer without one.
			/// </summary>
			public string GetDelayLineDescription()
			{
				// Trims padding from the code. A null code gives "".
				return TransducerDelayLineCode?.Trim() ?? "";
			}
		}

		protected UltrasonicBatch(Project project, string fileName, SystemUnits units)
			: base(project, fileName, units)
		{
		}

		/// <summary>
		/// Tests whether the header is present, unlike BatchCalibrationInfo, which falls back to a
		/// default record.
		/// </summary>
		public bool HasCalibrationInfo => HasHeader("CALIBRATION_INFO");

		/// <summary>
		/// A missing header gives a default calibration. The value is a copy: changes are kept only
		/// when it is assigned back.
		/// </summary>
		public CalibrationInfo BatchCalibrationInfo
		{
			get
			{
				var serialised = GetHeader("CALIBRATION_INFO", "");
				// Deserialises a new record on every get, so the caller always holds a copy.
				return serialised == "" ? new CalibrationInfo() : SerialisationHelper.DeserialiseFromStringNoCompression<CalibrationInfo>(serialised);
			}
			set { SetHeader("CALIBRATION_INFO", SerialisationHelper.SerialiseToStringNoCompression(value)); }
		}

		public string ProbeId
		{
			get { return GetHeader("PROBE_ID", ""); }
			set { SetHeader("PROBE_ID", value); }
		}

		public string ProbeType
		{
			get { return GetHeader("PROBE_TYPE", ""); }
			set { SetHeader("PROBE_TYPE", value); }
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			// Takes the next modification number from the batch. The overload below uses the
			// number it is given.
			return new UltrasonicBatchReading(this, ColumnCount, flags, GetNextReadingModified());
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
		{
			return new UltrasonicBatchReading(this, ColumnCount, flags, batchReadingModified);
		}

		public override bool SupportsDetail(DetailRows detail)
		{
			// Adds the ultrasonic range to the base class's rows. The range excludes its low
			// marker and includes its high one.
			return base.SupportsDetail(detail) || ((int)detail > (int)DetailsRangeLow.UltrasonicBatch && (int)detail <= (int)DetailsRangeHigh.UltrasonicBatch);
		}

		public override string GetDetailName(DetailRows detail)
		{
			switch (detail)
			{
				case DetailRows.TransducerFrequency: return AppResources.Frequency;
				case DetailRows.TransducerDiameter: return AppResources.Diameter;
				case DetailRows.TransducerType: return AppResources.Transducer;
				case DetailRows.TransducerDelayLine: return AppResources.DelayLine;
				case DetailRows.UltrasonicCalibrationDate: return AppResources.CalibratedDate;
				case DetailRows.UltrasonicCalibrationMethod: return AppResources.CalibrationMethod;
				case DetailRows.UltrasonicCalibrationVelocity: return AppResources.Velocity;
				case DetailRows.UltrasonicCalibrationMaterial: return AppResources.Material;
				// Both point labels come from one format string, filled with 1 or 2.
				case DetailRows.UltrasonicCalibrationPoint1: return string.Format(AppResources.PointX, 1);
				case DetailRows.UltrasonicCalibrationPoint2: return string.Format(AppResources.PointX, 2);
			}
			return base.GetDetailName(detail);
		}

		public override string GetDetailValue(DetailRows detail, bool showUnits, bool showIndicator, bool justDate = false)
		{
			// Read once, so every case below formats the same deserialised record.
			var info = BatchCalibrationInfo;
			Func<BaseUnits, double, string> format = (units, value) => showUnits ? units.ToDisplayStringWithUnit(value) : units.ToDisplayString(value);
			switch (detail)
			{
				// Transducer strings may be null in a record and then show as "".
				case DetailRows.TransducerFrequency: return info.TransducerFrequency ?? "";
				case DetailRows.TransducerDiameter: return info.TransducerSize ?? "";
				case DetailRows.TransducerType: return info.GetProbeCategory();
				case DetailRows.TransducerDelayLine: return info.GetDelayLineDescription();
				// No date gives "". With justDate set only the short date shows; otherwise the
				// full date and time.
				case DetailRows.UltrasonicCalibrationDate: return !info.HasDate ? "" : justDate ? info.Date.SafeToShortDateString() : info.Date.SafeToString();
				case DetailRows.UltrasonicCalibrationMethod: return info.UltrasonicCalibrationMethod.GetDescription();
				// Velocity and point thicknesses use the batch's velocity and thickness units, not
				// the column's.
				case DetailRows.UltrasonicCalibrationVelocity: return format(Units.MaterialVelocityUnits, info.Velocity);
				case DetailRows.UltrasonicCalibrationMaterial: return info.UltrasonicMaterial.GetDescription();
				case DetailRows.UltrasonicCalibrationPoint1: return format(Units.MaterialThicknessUnits, info.Point1Thickness);
				case DetailRows.UltrasonicCalibrationPoint2: return format(Units.MaterialThicknessUnits, info.Point2Thickness);
			}
			return base.GetDetailValue(detail, showUnits, showIndicator, justDate);
		}

		public override List<IBatchReport> NewReport(BatchReportConfig config)
		{
			var reports = base.NewReport(config);

			var stats = NewStatistics();
			// One statistics object, updated once, is shared by every report added below.
			stats.Update(true);

			// Each output is added only when every bit of its flag is set in the config.
			if ((config.ReportOutputs & ReportOutputs.Summary) == ReportOutputs.Summary)
			{
				reports.Add(new UltrasonicBatchSummaryReport(config, this, stats));
			}

			if ((config.ReportOutputs & ReportOutputs.Photos) == ReportOutputs.Photos)
			{
				reports.Add(new BatchPhotoReport<Batch>(config, this, stats));
			}

			if ((config.ReportOutputs & ReportOutputs.Readings) == ReportOutputs.Readings)
			{
				// The grid layout is used only when both grid dimensions are positive. Otherwise
				// the readings are listed with the same arguments thickness batches use.
				if (BatchGridRows > 0 && BatchGridColumns > 0)
					reports.Add(new BatchGridReadingsReport<Batch>(config, this, stats));
				else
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
	}

	public class MaterialThicknessBatch : UltrasonicBatch
	{
		public MaterialThicknessBatch(Project project, string fileName, SystemUnits units)
			: base(project, fileName, units)
		{
			// Registers the column under the key that the default lists below refer to.
			// SetupColumns is called only after both defaults are set.
			ColumnTypes["THICKNESS"] = new BatchColumn(this, AppResources.MaterialThickness, AppResources.Thickness, units.MaterialThicknessUnits);

			DefaultDataColumns = new DataColumnInfo[] { new DataColumnInfo("THICKNESS") };
			DefaultVisibleColumns = new string[] { "THICKNESS" };

			SetupColumns();
		}

		public override string BatchTypeDescription
		{
			get { return AppResources.MaterialThickness; }
		}
	}

	public class MaterialVelocityBatch : UltrasonicBatch
	{
		public MaterialVelocityBatch(Project project, string fileName, SystemUnits units)
			: base(project, fileName, units)
		{
			// Same pattern as the thickness batch, with the velocity column and velocity units.
			ColumnTypes["VELOCITY"] = new BatchColumn(this, AppResources.MaterialVelocity, AppResources.Velocity, units.MaterialVelocityUnits);

			DefaultDataColumns = new DataColumnInfo[] { new DataColumnInfo("VELOCITY") };
			DefaultVisibleColumns = new string[] { "VELOCITY" };

			SetupColumns();
		}

		public override string BatchTypeDescription
		{
			get { return AppResources.MaterialVelocity; }
		}
	}

	public class UltrasonicBatchReading : BatchReading<UltrasonicBatch>
	{
		public UltrasonicBatchReading(UltrasonicBatch batch, int columnCount, BatchReadingFlags flags, int modified)
			: base(batch, columnCount, flags, modified)
		{
		}
	}
}
