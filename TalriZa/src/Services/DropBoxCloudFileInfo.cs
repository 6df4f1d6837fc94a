/*
 * Holds one cloud file entry for the ICloudFileInfo interface. AllowSync is fixed at true, and
 * IsFolder cannot change after construction.
 */
using System;

namespace TalriZa.Services
{
    public class DropBoxCloudFileInfo : ICloudFileInfo
    {
        public DropBoxCloudFileInfo(string fileName, bool isFolder, DateTime modified, bool isSynced)
        {
            FileName = fileName;
            IsFolder = isFolder;
            Modified = modified;
            IsSynced = isSynced;
        }

        public bool AllowSync => true;

        public string FileName { get; set; }

        public bool IsFolder { get; }

        public bool IsSynced { get; set; }

        public DateTime Modified { get; set; }
    }
}
