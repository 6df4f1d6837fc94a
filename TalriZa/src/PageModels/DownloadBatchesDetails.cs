/*
 * Pairs an indexed path string with a read-only list of gauge batches, both settable.
 */
using TalriZa.Services;
using System.Collections.Generic;

namespace TalriZa.PageModels
{
    public class DownloadBatchesDetails
    {
        public string IndexedRelaltivePath { get; set; }

        public IReadOnlyList<IGaugeBatch> Batches { get; set; }
    }
}
