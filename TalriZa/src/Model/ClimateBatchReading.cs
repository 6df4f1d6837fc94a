/*
 * Reading type for climate batches, which passes everything straight to BatchReading.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
	public class ClimateBatchReading : BatchReading<ClimateBatch>
	{
		public ClimateBatchReading(ClimateBatch batch, int columnCount, BatchReadingFlags flags, int modified)
			: base(batch, columnCount, flags, modified)
		{
		}
	}
}
