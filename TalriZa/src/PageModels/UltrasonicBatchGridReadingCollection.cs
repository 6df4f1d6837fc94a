/*
 * Grid-layout reading collection for ultrasonic batches that caches one display item per grid
 * index and refreshes its reading on every access.
 */
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class UltrasonicBatchGridReadingCollection : BatchReadingCollection<BatchReadingItem, UltrasonicBatch, UltrasonicBatchReading>
    {
        public override object this[int index]
        {
            get
            {
                if (!_cache.TryGetValue(index, out var bri))
                {
                    bri = AllocateBatchReadingItem();
                    // -1 marks an item whose row has not been resolved yet.
                    bri.Row = -1;
                    _cache.Add(index, bri);
                }

                // An unresolved item takes the row holding the one-based reading number index + 1,
                // so index 0 looks up reading 1.
                var row = bri.Row == -1 ? Batch.RowOfReadingNumber(index + 1) : bri.Row;

                // The reading is reloaded on every get, so cached items show current data.
                UpdateReading(bri, row, Batch.GetReading(row) as UltrasonicBatchReading);

                return bri;
            }
        }
    }
}
