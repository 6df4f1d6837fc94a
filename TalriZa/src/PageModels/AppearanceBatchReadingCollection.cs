/*
 * Fixes the generic reading collection to appearance batch readings and items.
 */
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class AppearanceBatchReadingCollection : BatchReadingCollection<BatchReadingItem, AppearanceBatch, AppearanceBatchReading>
    {
    }
}
