/*
 * Index entry for a project, holding its sync flag and its project and batch label pairs. Name is
 * the last segment of FilePath.
 */
using System.Collections.Generic;
using System.IO;

namespace TalriZa.Model
{
    public class ProjectIndexed : BaseIndexed
    {
        public bool CloudSynchronise { get; set; }

        public string Name
        {
            get
            {
                var name = Path.GetFileName(FilePath);
                return name;
            }
        }

        public List<Label> BatchLabels { get; } = new List<Label>();

        public List<Label> Labels { get; } = new List<Label>();

        public struct Label
        {
            public string Description { get; set; }
            public string Value { get; set; }
        }
    }
}
