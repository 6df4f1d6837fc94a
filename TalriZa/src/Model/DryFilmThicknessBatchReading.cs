/*
 * Reading type for dry film thickness batches, which forwards every constructor argument to
 * BatchReading.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
	public class DryFilmThicknessBatchReading : BatchReading<DryFilmThicknessBatch>
	{
		public DryFilmThicknessBatchReading(DryFilmThicknessBatch batch, int columnCount, BatchReadingFlags flags, int modified)
			: base(batch, columnCount, flags, modified)
		{
		}
	}
}
