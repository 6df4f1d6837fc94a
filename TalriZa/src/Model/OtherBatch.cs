/*
 * Defines the "Other" batch type. It has the same two columns as the hardness batch, oscillations
 * and duration, which are the default data and visible columns. Readings are created as
 * OtherBatchReading.
 */
namespace TalriZa.Model
{
	public class OtherBatch : Batch
	{
		public OtherBatch(Project project, string fileName, SystemUnits units) : base(project, fileName, units)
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

		public override string BatchTypeDescription => "Other";

        /// <summary>
        /// The modified stamp comes from GetNextReadingModified; the next overload takes one from
        /// its caller instead.
        /// </summary>
        public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			return new OtherBatchReading(this, ColumnCount, flags, this.GetNextReadingModified());
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
		{
			return new OtherBatchReading(this, ColumnCount, flags, batchReadingModified);
		}
	}
}
