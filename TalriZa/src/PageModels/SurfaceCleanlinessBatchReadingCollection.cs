/*
 * Keeps a surface cleanliness reading item's extended flag in step with its reading during
 * updates.
 */
using TalriZa.Extensions;
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class SurfaceCleanlinessBatchReadingCollection : BatchReadingCollection<SurfaceCleanlinessBatchReadingItem, SurfaceCleanlinessBatch, SurfaceCleanlinessBatchReading>
    {
        protected override void UpdateReading(SurfaceCleanlinessBatchReadingItem item, int index, SurfaceCleanlinessBatchReading reading)
        {
            // Compared before the base update runs; a Column of -1 skips the copy.
            if (reading.Modified != item.Modified && Column != -1)
            {
                item.IsExtended = reading.ExtendedReading;
            }

            base.UpdateReading(item, index, reading);
        }
    }
}
