/*
 * Plain data holders for a transfer listing of batch and collect entries, each with an Id and a
 * Name, plus the protocol version and whether the file system is mounted.
 */
using System.Collections.Generic;

namespace TalriZa.Services
{
    public class DoverTransfer
    {
        public List<DoverBatchItem> Batches { get; set; }
        public List<DoverCollectItem> Collects { get; set; }
    }
    public class DoverBatchItem
    {
        /// <summary>
        /// String conversion shows the Name alone. It returns null when Name was never set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public uint Id { get; set; }
        public string Name { get; set; }
        public int NumberOfReadings { get; set; }

        public int FixedSize { get; set; }
    }

    public class DoverCollectItem
    {
        public override string ToString()
        {
            return Name;
        }

        public uint Id { get; set; }
        public string Name { get; set; }
    }
    public class DoverProtocolDetails
    {
        public string ProtocolVersion { get; set; }
        public bool FileSystemMounted { get; set; }


    }
}
