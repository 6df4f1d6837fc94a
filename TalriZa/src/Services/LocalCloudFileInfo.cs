/*
 * Holds the sync state of one local file or folder for the cloud actions. IsFolder is fixed at
 * construction; the rest stays settable, as when an update action sets IsSynced to true.
 */
using System;

namespace TalriZa.Services
{
    public class LocalCloudFileInfo : ICloudFileInfo
    {
        public LocalCloudFileInfo(string fileName, bool isFolder, DateTime modfied, bool allowSync, bool isSynced)
        {
            FileName = fileName;
            IsFolder = isFolder;
            Modified = modfied;
            AllowSync = allowSync;
            IsSynced = isSynced;
        }
        public string FileName { get; set; }
        public bool IsFolder { get; }
        public DateTime Modified { get; set; }
        public bool AllowSync { get; set; }
        public bool IsSynced { get; set; }
    }
}
