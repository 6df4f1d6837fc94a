/*
 * Adds details from each collect template's design to the generic index entry: its Guid, batch
 * type and reading count.
 */
using System.Xml.Serialization;
using TalriZa.Model;

namespace TalriZa.Services
{
    public class CollectTemplateFileIndexingService : BaseFileIndexingService<CollectIndexed>
    {
        private ICollectTemplateService _collectService;

        public CollectTemplateFileIndexingService(IIndexingService indexingService, ICollectTemplateService collectService) : base(indexingService)
        {
            _collectService = collectService;
        }

        public override BaseIndexed GetDetails(string indexedRelativePath)
        {
            // The base entry is cast to CollectIndexed, and its design is read from the template
            // file through ICollectTemplateService.
            var indexed = base.GetDetails(indexedRelativePath) as CollectIndexed;

            var ct = _collectService.GetCollectLayout(indexed);

            // When the template has no design entry, the lookup returns null and the index entry
            // keeps its base fields unchanged.
            if (ct != null)
            {
                indexed.Guid = ct.Guid;
                // The stored type name is turned into a Type through TypeHelper.
                indexed.BatchType = TypeHelper.GetType(ct.BatchTypeName);
                indexed.ReadingCount = ct.ReadingCount;
            }

            return indexed;
        }
    }
}
