/*
 * Reading type for conductivity batches, whose constructor only forwards its arguments to
 * BatchReading.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
	public class ConductivityBatchReading : BatchReading<ConductivityBatch>
	{
		public ConductivityBatchReading(ConductivityBatch batch, int columnCount, BatchReadingFlags flags, int modified)
		: base(batch, columnCount, flags, modified)
		{
		}
	}
}
