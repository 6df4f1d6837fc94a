/*
 * Closes the generic reading collection over ultrasonic batches and readings.
 */
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class UltrasonicBatchReadingCollection : BatchReadingCollection<BatchReadingItem, UltrasonicBatch, UltrasonicBatchReading>
    {
    }
}
