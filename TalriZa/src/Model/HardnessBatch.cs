/*
 * Defines the hardness batch type. It registers two columns, oscillations and duration, which are
 * also the default data columns and the default visible columns. Readings are created as
 * HardnessBatchReading.
 */
namespace TalriZa.Model
{
	public class HardnessBatch : Batch
	{
		public HardnessBatch(Project project, string fileName, SystemUnits units) : base(project, fileName, units)
		{
			this.ColumnTypes["OSCILLATIONS"] = new BatchColumn(this, "Oscillations", "Oscillations", units.ThicknessUnits);
			this.ColumnTypes["DURATIONS"] = new BatchColumn(this, "Duration", "Duration", units.ThicknessUnits);

			this.DefaultDataColumns = new DataColumnInfo[] {
			    new DataColumnInfo("OSCILLATIONS"),
			    new DataColumnInfo("DURATIONS")
			};

			this.DefaultVisibleColumns = new string[] {
				"OSCILLATIONS",
				"DURATIONS"
			};

			// These two calls come last, after ColumnTypes and both default lists are filled in.
			this.SetupColumns();
			this.ResetState();
		}

		public override string BatchTypeDescription => "Hardness";


        /// <summary>
        /// The modified stamp comes from GetNextReadingModified, while the overload below takes a
        /// stamp from its caller; both size the reading by ColumnCount.
        /// </summary>
        public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			return new HardnessBatchReading(this, ColumnCount, flags, this.GetNextReadingModified());
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
		{
			return new HardnessBatchReading(this, ColumnCount, flags, batchReadingModified);
		}
	}
}
