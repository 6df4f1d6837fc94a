/*
 * Base record for an indexed file or folder entry, holding its path, modification time, type and
 * sync flags. XmlInclude lets XmlSerializer write and read the four derived entry types through
 * this base type.
 */
using System;
using System.Xml.Serialization;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;

namespace TalriZa.Model
{
    [XmlInclude(typeof(ProjectIndexed))]
    [XmlInclude(typeof(FolderIndexed))]
    [XmlInclude(typeof(PdfIndexed))]
    [XmlInclude(typeof(BatchIndexed))]
    public class BaseIndexed
    {
        public DateTime FileModified { get; set; }

        public string FilePath { get; set; }

        public IndexedType IndexedType { get; set; }

        public bool IsFolder { get; set; }

        public bool IsSynced { get; set; }
        public bool AllowSync { get; set; } = true;
    }
}
