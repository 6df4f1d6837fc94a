/*
 * Specialises the generic batch reading collection for adhesion batches and readings, adding
 * nothing of its own.
 */
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class AdhesionBatchReadingCollection : BatchReadingCollection<BatchReadingItem, AdhesionBatch, AdhesionBatchReading>
    {
    }
}
