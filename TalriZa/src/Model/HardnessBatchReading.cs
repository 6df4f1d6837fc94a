/*
 * Ties readings to HardnessBatch and passes every constructor argument to BatchReading unchanged.
 */
namespace TalriZa.Model
{
    public class HardnessBatchReading : BatchReading<HardnessBatch>
    {
        public HardnessBatchReading(HardnessBatch batch, int columnCount, BatchReadingFlags flags, int modified) : base(batch, columnCount, flags, modified)
        {
        }
    }
}
