/*
 * Batch type with a single conductivity column, which is registered, listed and visible by default
 * before SetupColumns runs. Its readings are ConductivityBatchReading objects, built with a fresh
 * modified value from GetNextReadingModified or with one the caller supplies.
 */
using System;
using TalriZa.Portable;

namespace TalriZa.Model
{
	public class ConductivityBatch : Batch
	{
		public ConductivityBatch(Project project, String fileName, SystemUnits units)
			: base(project, fileName, units)
		{
			ColumnTypes ["CONDUCTIVITY"] = new BatchColumn(this, AppResources.Conductivity, AppResources.Conductivity, units.ConductivityUnits);

			DefaultDataColumns = new DataColumnInfo[]{ new DataColumnInfo ("CONDUCTIVITY") };
			DefaultVisibleColumns = new String[]{ "CONDUCTIVITY" };

			SetupColumns();
		}

		public override String BatchTypeDescription 
		{
			get
			{
				return AppResources.Conductivity;
			}
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags)
		{
			return new ConductivityBatchReading(this, ColumnCount, flags, GetNextReadingModified());
		}

		public override IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified)
		{
			// Uses the caller's modified value rather than drawing the next one.
			return new ConductivityBatchReading(this, ColumnCount, flags, batchReadingModified);
		}
	}
}
