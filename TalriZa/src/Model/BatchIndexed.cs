/*
 * Index entry for a batch file. It records whether collect, map and photo data exist, and holds
 * the batch's label description and value pairs.
 */
using System.Collections.Generic;

namespace TalriZa.Model
{

    public class BatchIndexed : BaseIndexed
    {
        public bool HasCollect { get; set; }
        public bool HasMapData { get; set; }
        public bool HasPhotos { get; set; }

        public List<Label> Labels { get; } = new List<Label>();

        public struct Label
        {
            public string Description { get; set; }
            public string Value { get; set; }
        }
    }
}
