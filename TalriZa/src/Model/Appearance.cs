/*
 * Defines three batch kinds (appearance, duplex coating thickness and concrete moisture) and the
 * reading classes the duplex and moisture batches allocate. Each constructor fills ColumnTypes
 * under string keys, then sets DefaultDataColumns and DefaultVisibleColumns, and only then calls
 * SetupColumns. Every later lookup uses those same keys through IndexOfDataColumn. Batch metadata
 * is kept as named headers through GetHeader and SetHeader, and structured values such as
 * calibration records are serialised to strings to fit into one header. Each NewReport extends the
 * base report list, builds one statistics object, and appends the reports whose ReportOutputs
 * flags are set.
 */
using System;
using System.Linq;
using TalriZa.Helpers;
using TalriZa.Portable;

namespace TalriZa.Model
{
	/// <summary>
	/// Batch of gloss, reflectance, haze, DOI, RSPEC and RIQ readings at the 20, 60 and 85 degree
	/// angles, where most measured values have a companion MIN and MAX column.
	/// </summary>
	public class AppearanceBatch : Batch
	{
		public AppearanceBatch(Project project, string fileName, SystemUnits units)
			: base(project, fileName, units)
		{
			
			// For each angle there is a value column plus MIN and MAX columns. The same formatted
			// text is passed for both name arguments, so the 20 degree entries all use the angle
			// 20 in the resource formats.
			ColumnTypes["20GLOSS"] = new BatchColumn(this, string.Format(AppResources.XAngle, 20), string.Format(AppResources.XAngle, 20), units.GlossUnits);
			ColumnTypes["20GLOSSMIN"] = new BatchColumn(this, string.Format(AppResources.XAngleMin, 20), string.Format(AppResources.XAngleMin, 20), units.GlossUnits);
			ColumnTypes["20GLOSSMAX"] = new BatchColumn(this, string.Format(AppResources.XAngleMax, 20), string.Format(AppResources.XAngleMax, 20), units.GlossUnits);
			
			ColumnTypes["60GLOSS"] = new BatchColumn(this, string.Format(AppResources.XAngle, 60), string.Format(AppResources.XAngle, 60), units.GlossUnits);
			ColumnTypes["60GLOSSMIN"] = new BatchColumn(this, string.Format(AppResources.XAngleMin, 60), string.Format(AppResources.XAngleMin, 60), units.GlossUnits);
			ColumnTypes["60GLOSSMAX"] = new BatchColumn(this, string.Format(AppResources.XAngleMax, 60), string.Format(AppResources.XAngleMax, 60), units.GlossUnits);
			
			ColumnTypes["85GLOSS"] = new BatchColumn(this, string.Format(AppResources.XAngle, 85), string.Format(AppResources.XAngle, 85), units.GlossUnits);
			ColumnTypes["85GLOSSMIN"] = new BatchColumn(this, string.Format(AppResources.XAngleMin, 85), string.Format(AppResources.XAngleMin, 85), units.GlossUnits);
			ColumnTypes["85GLOSSMAX"] = new BatchColumn(this, string.Format(AppResources.XAngleMax, 85), string.Format(AppResources.XAngleMax, 85), units.GlossUnits);

			// Reflectance columns follow the same value, MIN and MAX pattern per angle, but use
			// ReflectanceUnits instead of GlossUnits.
			ColumnTypes["20REF"] = new BatchColumn(this, string.Format(AppResources.XRefectanceAbrv, 20), string.Format(AppResources.XRefectanceAbrv, 20), units.ReflectanceUnits);
			ColumnTypes["20REFMIN"] = new BatchColumn(this, string.Format(AppResources.XRefectanceMinAbrv, 20), string.Format(AppResources.XRefectanceMinAbrv, 20), units.ReflectanceUnits);
			ColumnTypes["20REFMAX"] = new BatchColumn(this, string.Format(AppResources.XRefectanceMaxAbrv, 20), string.Format(AppResources.XRefectanceMaxAbrv, 20), units.ReflectanceUnits);
			
			ColumnTypes["60REF"] = new BatchColumn(this, string.Format(AppResources.XRefectanceAbrv, 60), string.Format(AppResources.XRefectanceAbrv, 60), units.ReflectanceUnits);
			ColumnTypes["60REFMIN"] = new BatchColumn(this, string.Format(AppResources.XRefectanceMinAbrv, 60), string.Format(AppResources.XRefectanceMinAbrv, 60), units.ReflectanceUnits);
			ColumnTypes["60REFMAX"] = new BatchColumn(this, string.Format(AppResources.XRefectanceMaxAbrv, 60), string.Format(AppResources.XRefectanceMaxAbrv, 60), units.ReflectanceUnits);
			
			ColumnTypes["85REF"] = new BatchColumn(this, string.Format(AppResources.XRefectanceAbrv, 85), string.Format(AppResources.XRefectanceAbrv, 85), units.ReflectanceUnits);
			ColumnTypes["85REFMIN"] = new BatchColumn(this, string.Format(AppResources.XRefectanceMinAbrv, 85), string.Format(AppResources.XRefectanceMinAbrv, 85), units.ReflectanceUnits);
			ColumnTypes["85REFMAX"] = new BatchColumn(this, string.Format(AppResources.XRefectanceMaxAbrv, 85), string.Format(AppResources.XRefectanceMaxAbrv, 85), units.ReflectanceUnits);
			
			// Haze has MIN and MAX columns, but DOI, LOGHAZE, RSPEC and RIQ each have a single
			// value column with no range partners.
			ColumnTypes["HAZE"] = new BatchColumn(this, AppResources.Haze, AppResources.Haze, units.HazeUnits);
			ColumnTypes["HAZEMIN"] = new BatchColumn(this, AppResources.HazeMin, AppResources.HazeMin, units.HazeUnits);
			ColumnTypes["HAZEMAX"] = new BatchColumn(this, AppResources.HazeMax, AppResources.HazeMax, units.HazeUnits);
			
			ColumnTypes["DOI"] = new BatchColumn(this, AppResources.DOI, AppResources.DOI, units.DOIUnits);
			
			ColumnTypes["LOGHAZE"] = new BatchColumn(this, AppResources.LogHaze, AppResources.LogHaze, units.HazeLogUnits);

			ColumnTypes["RSPEC"] = new BatchColumn(this, AppResources.RSpec, AppResources.RSpec, units.RSpecUnits);

			ColumnTypes["RIQ"] = new BatchColumn(this, AppResources.RIQ, AppResources.RIQ, units.RIQUnits);
			
			
			// The order here sets the default data column layout. Value columns come first and the
			// MIN/MAX pairs come after them, with RIQ placed at the end.
			DefaultDataColumns = new[]
            {
				new DataColumnInfo("20GLOSS"),
				new DataColumnInfo("60GLOSS"),
				new DataColumnInfo("85GLOSS"),

				new DataColumnInfo("DOI"),
				new DataColumnInfo("LOGHAZE"),
				new DataColumnInfo("HAZE"),

				new DataColumnInfo("RSPEC"),

				new DataColumnInfo("20REF"),
				new DataColumnInfo("60REF"),
				new DataColumnInfo("85REF"),

				new DataColumnInfo("20GLOSSMIN"),
				new DataColumnInfo("20GLOSSMAX"),

				new DataColumnInfo("60GLOSSMIN"),
				new DataColumnInfo("60GLOSSMAX"),

				new DataColumnInfo("85GLOSSMIN"),
				new DataColumnInfo("85GLOSSMAX"),

				new DataColumnInfo("20REFMIN"),
				new DataColumnInfo("20REFMAX"),

				new DataColumnInfo("60REFMIN"),
				new DataColumnInfo("60REFMAX"),

				new DataColumnInfo("85REFMIN"),
				new DataColumnInfo("85REFMAX"),

				new DataColumnInfo("HAZEMIN"),
				new DataColumnInfo("HAZEMAX"),

				new DataColumnInfo("RIQ")

			};

			// Only the seven main gloss, reflectance and haze values are visible by default. The
			// MIN/MAX, DOI, LOGHAZE, RSPEC and RIQ columns exist as data but start hidden.
			DefaultVisibleColumns = new[] { "20GLOSS", "60GLOSS", "85GLOSS", "20REF", "60REF", "85REF", "HAZE" };

			// Called after ColumnTypes and both default column lists are assigned, so it sees the
			// complete set for this batch type.
			SetupColumns();
		}

		/// <summary>
		/// True once a CALIBRATION_DATE header exists, which the CalibratedDate setter writes. It
		/// does not look at the CALIBRATION_INFO header.
		/// </summary>
		public bool Has408407CalibrationInfo
		{
			get { return HasHeader("CALIBRATION_DATE"); }
		}

        /// <summary>
        /// Calibration record for the batch, holding one reference value and one error value for
        /// each of the three angles.
        /// </summary>
        public struct CalibrationInfo
        {
			public DateTime Date;
            public string Serial;

            public bool Enabled;

            public double Reference20;
            public double Reference60;
            public double Reference85;

            public double Error20;
            public double Error60;
            public double Error85;
        }

        public CalibrationInfo BatchCalibrationInfo
        {
            get
            {
                // The fallback is a serialised default struct, so a batch without the header
                // yields zero references and errors, Enabled false and a null Serial. Because the
                // getter returns a copy, changing its fields has no effect until the struct is
                // assigned back through the setter.
                var serialised = GetHeader("CALIBRATION_INFO",SerialisationHelper.SerialiseToStringNoCompression(new CalibrationInfo()));

                return SerialisationHelper.DeserialiseFromStringNoCompression<CalibrationInfo>(serialised);
            }
            set { SetHeader("CALIBRATION_INFO", SerialisationHelper.SerialiseToStringNoCompression(value)); }
        }

        public DateTime CalibratedDate
		{
			// A fixed fallback date is returned when the header is absent.
			// Has408407CalibrationInfo separately tells whether a real value was ever stored.
			get { return GetHeader("CALIBRATION_DATE", new DateTime(2001, 1, 1)); }
			set { SetHeader("CALIBRATION_DATE", value); }
		}

		public DateTime CertifiedDate
		{
			get { return GetHeader("CERTIFIED_DATE", new DateTime(2001, 1, 1)); }
			set { SetHeader("CERTIFIED_DATE", value); }
		}

		public bool Downloaded
		{
			get { return GetHeader("DOWNLOADED", false); }
			set { SetHeader("DOWNLOADED", value); }
		}

		public string StandardName
		{
			get { return GetHeader("STANDARD_NAME",""); }
			set { SetHeader("STANDARD_NAME", value); }
		}

		public override string BatchTypeDescription
		{
			get { return AppResources.Appearance; }
		}

		/// <summary>
		/// Starts from the base multi-collect indexes and strips reflectance, HAZE and every
		/// MIN/MAX column. With the default layout this leaves the three gloss values plus DOI,
		/// LOGHAZE, RSPEC and RIQ, provided the base list includes them. List.Remove drops only the
		/// first matching index and does nothing when the index is not in the list.
		/// </summary>
		public override int[] GetMultiCollectColumnIndexes()
		{
			var indexes = new System.Collections.Generic.List<int>(base.GetMultiCollectColumnIndexes());
			indexes.Remove(IndexOfDataColumn("20REF")); 
			indexes.Remove(IndexOfDataColumn("60REF")); 
			indexes.Remove(IndexOfDataColumn("85REF")); 
			indexes.Remove(IndexOfDataColumn("HAZE")); 
			indexes.Remove(IndexOfDataColumn("20GLOSSMIN")); 
			indexes.Remove(IndexOfDataColumn("20GLOSSMAX"));
			indexes.Remove(IndexOfDataColumn("60GLOSSMIN")); 
			indexes.Remove(IndexOfDataColumn("60GLOSSMAX")); 
			indexes.Remove(IndexOfDataColumn("85GLOSSMIN")); 
			indexes.Remove(IndexOfDataColumn("85GLOSSMAX")); 
			indexes.Remove(IndexOfDataColumn("20REFMIN"));
			indexes.Remove(IndexOfDataColumn("20REFMAX")); 
			indexes.Remove(IndexOfDataColumn("60REFMIN")); 
			indexes.Remove(IndexOfDataColumn("60REFMAX")); 
			indexes.Remove(IndexOfDataColumn("85REFMIN"));
			indexes.Remove(IndexOfDataColumn("85REFMAX"));
			indexes.Remove(IndexOfDataColumn("HAZEMIN")); 
			indexes.Remove(IndexOfDataColumn("HAZEMAX"));
			return indexes.ToArray();
		}

		/// <summary>
		/// Starts from the visible columns rather than the multi-collect set, and strips only the
		/// MIN/MAX columns, so visible reflectance and haze values stay. With the default visible
		/// set nothing is removed, because none of its seven columns is a MIN or MAX.
		/// </summary>
		public override int[] GetVisibleColumnIndexesForLimitsStatisticsCharts()
		{
			var indexes = new System.Collections.Generic.List<int>(GetVisibleColumnIndexes());
			indexes.Remove(IndexOfDataColumn("20GLOSSMIN"));
			indexes.Remove(IndexOfDataColumn("20GLOSSMAX"));
			indexes.Remove(IndexOfDataColumn("60GLOSSMIN"));
			indexes.Remove(IndexOfDataColumn("60GLOSSMAX"));
			indexes.Remove(IndexOfDataColumn("85GLOSSMIN"));
			indexes.Remove(IndexOfDataColumn("85GLOSSMAX"));
			indexes.Remove(IndexOfDataColumn("20REFMIN"));
			indexes.Remove(IndexOfDataColumn("20REFMAX"));
			indexes.Remove(IndexOfDataColumn("60REFMIN"));
			indexes.Remove(IndexOfDataColumn("60REFMAX"));
			indexes.Remove(IndexOfDataColumn("85REFMIN"));
			indexes.Remove(IndexOfDataColumn("85REFMAX"));
			indexes.Remove(IndexOfDataColumn("HAZEMIN"));
			indexes.Remove(IndexOfDataColumn("HAZEMAX"));
			return indexes.ToArray();
		}

		/// <summary>
		/// Pairs each gloss or reflectance value column with its MIN and MAX columns by looking all
		/// three up by key. For example, passing the index of 60REF returns the indexes of 60REFMIN
		/// and 60REFMAX. Any other column, HAZE included, is handed to the base class.
		/// </summary>
		public override void GetMinMaxColumn(int column, out int minColumn, out int maxColumn)
		{
			if (column == IndexOfDataColumn("20GLOSS")) { minColumn = IndexOfDataColumn("20GLOSSMIN"); maxColumn = IndexOfDataColumn("20GLOSSMAX"); }
			else if (column == IndexOfDataColumn("60GLOSS")) { minColumn = IndexOfDataColumn("60GLOSSMIN"); maxColumn = IndexOfDataColumn("60GLOSSMAX"); }
			else if (column == IndexOfDataColumn("85GLOSS")) { minColumn = IndexOfDataColumn("85GLOSSMIN"); maxColumn = IndexOfDataColumn("85GLOSSMAX"); }
			else if (column == IndexOfDataColumn("20REF")) { minColumn = IndexOfDataColumn("20REFMIN"); maxColumn = IndexOfDataColumn("20REFMAX"); }
			else if (column == IndexOfDataColumn("60REF")) { minColumn = IndexOfDataColumn("60REFMIN"); maxColumn = IndexOfDataColumn("60REFMAX"); }
			else if (column == IndexOfDataColumn("85REF")) { minColumn = IndexOfDataColumn("85REFMIN"); maxColumn = IndexOfDataColumn("85REFMAX"); }
			else base.GetMinMaxColumn(column, out minColumn, out maxColumn);
		}

		/// <summary>
		/// Draws the next modification counter from the batch for a newly created reading.
		/// </summary>
		public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			return new AppearanceBatchReading(this, ColumnCount, flags, GetNextReadingModified());
		}

        /// <summary>
        /// Uses the modification value supplied by the caller instead of drawing the next one from
        /// the batch.
        /// </summary>
        public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
        {
            return new AppearanceBatchReading(this, ColumnCount, flags, batchReadingModified);
        }

		public override System.Collections.Generic.List<IBatchReport> NewReport(BatchReportConfig config)
		{
			var reports = base.NewReport(config);

			// Statistics are built and updated once here, and the same object is passed to every
			// report added below.
			IBatchStatistics stats = NewStatistics();
			stats.Update(true);

			if ((config.ReportOutputs & ReportOutputs.Summary) == ReportOutputs.Summary)
			{
				// Uses the appearance-specific summary report, while the photo, readings, collect
				// and map reports are the shared generic ones.
				reports.Add(new AppearanceBatchSummaryReport(config, this, stats));	
			}
			
			if ((config.ReportOutputs & ReportOutputs.Photos) == ReportOutputs.Photos)
			{
				reports.Add(new BatchPhotoReport<Batch>(config, this, stats));	
			}

			if ((config.ReportOutputs & ReportOutputs.Readings) == ReportOutputs.Readings)
			{
				reports.Add(new BatchReadingsReport<Batch>(config, this, stats, 1, false, null, false));
			}

			// The collect summary needs both the flag and the batch actually having multi-collect
			// data, and the map report below needs HasMapData in the same way.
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

    /// <summary>
    /// Batch holding two thickness values per reading, coating and zinc, each with MIN/MAX columns,
    /// plus a calibration record for each of two sides.
    /// </summary>
    public class DuplexBatch : Batch
    {
        /// <summary>
        /// Calibration record for one side, holding the two foil values and whether it is the
        /// factory calibration.
        /// </summary>
        public struct CalibrationInfo
        {
			public DateTime Date;
            public bool IsFactory;
            public bool Enabled;
            public double ThickFoil;
            public double ThinFoil;

            public string DateAsString(bool dateOnly = false)
            {
                string dateStr;

                // A factory calibration always shows the Factory resource text, whatever dateOnly
                // says. Otherwise dateOnly true gives just the short date, and false appends the
                // short time after a space.
                if (IsFactory)
                    dateStr = AppResources.Factory;
                else if (dateOnly)
                    dateStr = Date.SafeToShortDateString();
                else
                    dateStr = Date.SafeToShortDateString() + " " + Date.SafeToShortTimeString();

                return dateStr;
            }
        }

        public DuplexBatch(Project project, string fileName, SystemUnits units)
            : base(project, fileName, units)
        {
            // These columns use the two-argument BatchColumn form and take units from the Units
            // property, not directly from the constructor parameter as the other batch types do.
            ColumnTypes["COATING_THICKNESS"] = new BatchColumn(this, AppResources.Coating, Units.ThicknessUnits);
            ColumnTypes["ZINC_THICKNESS"] = new BatchColumn(this, AppResources.Zinc, Units.ThicknessUnits);

			ColumnTypes["COATING_MIN"] = new BatchColumn(this, AppResources.CoatingMin, Units.ThicknessUnits);
			ColumnTypes["COATING_MAX"] = new BatchColumn(this, AppResources.CoatingMax, Units.ThicknessUnits);

			ColumnTypes["ZINC_MIN"] = new BatchColumn(this, AppResources.ZincMin, Units.ThicknessUnits);
			ColumnTypes["ZINC_MAX"] = new BatchColumn(this, AppResources.ZincMax, Units.ThicknessUnits);
            
            // COATING_THICKNESS and ZINC_THICKNESS are the first two entries, which
            // GetMinMaxColumn below relies on when it matches the literal positions 0 and 1.
            DefaultDataColumns = new[]
            {
				new DataColumnInfo("COATING_THICKNESS"),
				new DataColumnInfo("ZINC_THICKNESS"),

				new DataColumnInfo("COATING_MIN"),
				new DataColumnInfo("COATING_MAX"),
				
				new DataColumnInfo("ZINC_MIN"),
				new DataColumnInfo("ZINC_MAX")
			};

			DefaultVisibleColumns = new[] { "COATING_THICKNESS", "ZINC_THICKNESS" };

			SetupColumns();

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

        /// <summary>
        /// Same serialise-to-header pattern as the appearance calibration. Side 0 and side 1 are
        /// stored under separate headers, and a missing header deserialises to a default struct
        /// with IsFactory and Enabled false.
        /// </summary>
        public CalibrationInfo CalibrationInfoSide0
        {
            get
            {
                var serialised = GetHeader("CALIBRATION_INFO_0",SerialisationHelper.SerialiseToStringNoCompression(new CalibrationInfo()));

                return SerialisationHelper.DeserialiseFromStringNoCompression<CalibrationInfo>(serialised);
            }
            set { SetHeader("CALIBRATION_INFO_0", SerialisationHelper.SerialiseToStringNoCompression(value)); }
        }

        public CalibrationInfo CalibrationInfoSide1
        {
            get
            {
                var serialised = GetHeader("CALIBRATION_INFO_1",SerialisationHelper.SerialiseToStringNoCompression(new CalibrationInfo()));

                return SerialisationHelper.DeserialiseFromStringNoCompression<CalibrationInfo>(serialised);
            }
            set { SetHeader("CALIBRATION_INFO_1", SerialisationHelper.SerialiseToStringNoCompression(value)); }
        }

		/// <summary>
		/// The history reuses the ThicknessBatch record type. When the header is missing, an empty
		/// array is serialised as the fallback, so callers get an empty array rather than null.
		/// </summary>
		public ThicknessBatch.CalibrationHistoryInfo[] CalibrationHistory
		{
			get
			{
				var serialised = GetHeader("CALIBRATION_HISTORY", SerialisationHelper.SerialiseToStringNoCompression(new ThicknessBatch.CalibrationHistoryInfo[0]));

				return SerialisationHelper.DeserialiseFromStringNoCompression<ThicknessBatch.CalibrationHistoryInfo[]>(serialised);
			}
			set { SetHeader("CALIBRATION_HISTORY", SerialisationHelper.SerialiseToStringNoCompression(value)); }
		}

		public override string BatchTypeDescription
		{
			get { return AppResources.DryFilmThickness; }
		}

		/// <summary>
		/// Drops only the coating and zinc MIN/MAX columns from the visible set, so both thickness
		/// values stay available to limits, statistics and charts.
		/// </summary>
		public override int[] GetVisibleColumnIndexesForLimitsStatisticsCharts()
		{
			var indexes = new System.Collections.Generic.List<int>(GetVisibleColumnIndexes());
			indexes.Remove(IndexOfDataColumn("COATING_MIN"));
			indexes.Remove(IndexOfDataColumn("COATING_MAX"));
			indexes.Remove(IndexOfDataColumn("ZINC_MIN"));
			indexes.Remove(IndexOfDataColumn("ZINC_MAX"));
			return indexes.ToArray();
		}

		public override void GetMinMaxColumn(int column, out int minColumn, out int maxColumn)
		{
			// Matches by position rather than by key: column 0 maps to the coating range and
			// column 1 to the zinc range. These positions follow the DefaultDataColumns order, so
			// the comparison must change if that order changes.
			if (column == 0) { minColumn = IndexOfDataColumn("COATING_MIN"); maxColumn = IndexOfDataColumn("COATING_MAX"); }
			else if (column == 1) { minColumn = IndexOfDataColumn("ZINC_MIN"); maxColumn = IndexOfDataColumn("ZINC_MAX"); }
			else base.GetMinMaxColumn(column, out minColumn, out maxColumn);
		}

        /// <summary>
        /// Only sides 0 and 1 are valid. Any other value throws before a header is read, and
        /// SetSideType uses the same mapping.
        /// </summary>
        public string GetSideType(int side)
        {
            string id;

            switch (side)
            {
                case 0: id = "SIDE_0_TYPE"; break;
                case 1: id = "SIDE_1_TYPE"; break;
                default: throw new Exception("Unexpected side");
            }

            return GetHeader(id, "");
        }

        public void SetSideType(int side, string sideType)
        {
            string id;

            switch (side)
            {
                case 0: id = "SIDE_0_TYPE"; break;
                case 1: id = "SIDE_1_TYPE"; break;
                default: throw new Exception("Unexpected side");
            }

            SetHeader(id, sideType);
        }

		public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			return new DuplexBatchReading(this, ColumnCount, flags, GetNextReadingModified());
		}

        public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
        {
            return new DuplexBatchReading(this, ColumnCount, flags, batchReadingModified);
        }

		public override System.Collections.Generic.List<IBatchReport> NewReport(BatchReportConfig config)
		{
			var reports = base.NewReport(config);

			IBatchStatistics stats = NewStatistics();
			stats.Update(true);

			if ((config.ReportOutputs & ReportOutputs.Summary) == ReportOutputs.Summary)
			{
				reports.Add(new DuplexBatchSummaryReport<DuplexBatch>(config, this, stats));	
			}
			
			if ((config.ReportOutputs & ReportOutputs.Photos) == ReportOutputs.Photos)
			{
				reports.Add(new BatchPhotoReport<Batch>(config, this, stats));	
			}

			if ((config.ReportOutputs & ReportOutputs.Readings) == ReportOutputs.Readings)
			{
                // The integer argument depends on how many columns are visible. With the default
                // two visible thickness columns the value is 2, and it becomes 1 once three or
                // more columns are shown.
                reports.Add(new BatchReadingsReport<Batch>(config, this, stats, GetVisibleColumnIndexes().Length <= 2 ? 2 : 1, false, null, false));
			}

			if (HasMultiCollect && (config.ReportOutputs & ReportOutputs.Collects) == ReportOutputs.Collects)
			{
				reports.Add(new BatchMultiCollectSummaryReport<Batch>(config, this, stats));
                // Unlike the other batch types, duplex batches add a per-collect report after the
                // collect summary.
                reports.Add(new BatchCollectReport<Batch>(config, this, stats));
			}

			if (HasMapData && (config.ReportOutputs & ReportOutputs.Map) == ReportOutputs.Map)
			{
				reports.Add(new BatchMapReport<Batch>(config, this, stats));
			}

			return reports;
		}

		/// <summary>
		/// Returns maxSecondary slots filled with -1, with the first slot set to the zinc column
		/// index. For example, maxSecondary 3 gives [zinc, -1, -1] and 0 gives an empty array. A
		/// negative value makes Enumerable.Repeat throw ArgumentOutOfRangeException.
		/// </summary>
		public override int[] GetDefaultSecondaryReadings(int maxSecondary)
		{
			int[] indexes = Enumerable.Repeat(-1, maxSecondary).ToArray();
			if (indexes.Length > 0) indexes[0] = IndexOfDataColumn("ZINC_THICKNESS");
			return indexes;
		}
	}

	/// <summary>
	/// Reading type created by DuplexBatch.AllocateReading. It passes every argument straight to
	/// the generic base reading.
	/// </summary>
	public class DuplexBatchReading : BatchReading<DuplexBatch>
	{
		public DuplexBatchReading(DuplexBatch batch, int columnCount, BatchReadingFlags flags, int modified)
			: base(batch, columnCount, flags, modified) { }
	}

    /// <summary>
    /// Batch with a single moisture-content column, which is both the only data column and the only
    /// visible one.
    /// </summary>
    public class ConcreteMoistureBatch : Batch
    {
        public ConcreteMoistureBatch(Project project, string fileName, SystemUnits units)
            : base(project, fileName, units)
        {
            ColumnTypes["CONCRETE_MOISTURE"] = new BatchColumn(this, AppResources.MoistureContent, AppResources.MoistureContent, units.ConcreteMoistureUnits);
            DefaultDataColumns = new[] { new DataColumnInfo("CONCRETE_MOISTURE") };
			DefaultVisibleColumns = new[] { "CONCRETE_MOISTURE" };
			SetupColumns();
        }

		public override string BatchTypeDescription
		{
			get { return AppResources.ConcreteMoisture; }
		}

        /// <summary>
        /// Overrides the statistic format, so statistics for this batch use the formatted display
        /// value.
        /// </summary>
        public override StatisticFormatType StatisticFormatType
        {
            get { return StatisticFormatType.FormattedDisplayValue; }
        }

		public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			return new ConcreteMoistureBatchReading(this, ColumnCount, flags, GetNextReadingModified());
		}

        public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
        {
            return new ConcreteMoistureBatchReading(this, ColumnCount, flags, batchReadingModified);
        }

		public override System.Collections.Generic.List<IBatchReport> NewReport(BatchReportConfig config)
		{
			var reports = base.NewReport(config);

			IBatchStatistics stats = NewStatistics();
			stats.Update(true);

			if ((config.ReportOutputs & ReportOutputs.Summary) == ReportOutputs.Summary)
			{
				reports.Add(new BatchSummaryReport<ConcreteMoistureBatch>(config, this, stats));	
			}
			
			if ((config.ReportOutputs & ReportOutputs.Photos) == ReportOutputs.Photos)
			{
				reports.Add(new BatchPhotoReport<Batch>(config, this, stats));	
			}

			if ((config.ReportOutputs & ReportOutputs.Readings) == ReportOutputs.Readings)
			{
                // The integer argument is 3 when exactly one column is visible and 2 otherwise.
                // With the default single moisture column it is 3. The last argument is true here
                // but false in the other batch types.
                reports.Add(new BatchReadingsReport<Batch>(config, this, stats, GetVisibleColumnIndexes().Length == 1 ? 3 : 2, false, null, true));
			}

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

    /// <summary>
    /// Reading type created by ConcreteMoistureBatch.AllocateReading. It adds nothing beyond the
    /// generic base reading.
    /// </summary>
    public class ConcreteMoistureBatchReading : BatchReading<ConcreteMoistureBatch>
    {
        public ConcreteMoistureBatchReading(ConcreteMoistureBatch batch, int columnCount, BatchReadingFlags flags, int modified)
            : base(batch, columnCount, flags, modified) { }
    }
}
