/*
 * Ties readings to OtherBatch and passes each constructor argument to BatchReading.
 */
namespace TalriZa.Model
{
    public class OtherBatchReading : BatchReading<OtherBatch>
    {
        public OtherBatchReading(OtherBatch batch, int columnCount, BatchReadingFlags flags, int modified) : base(batch, columnCount, flags, modified)
        {
        }
    }
}
