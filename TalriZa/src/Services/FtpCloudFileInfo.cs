/*
 * Holds the values for one FTP entry behind the cloud-file interface; IsFolder is fixed at
 * construction, while the name, sync flag and modified time can be changed later.
 */
using System;
using Galtadex.Mobile;

namespace TalriZa.Services
{
        public class FtpCloudFileInfo : ICloudFileInfo
        {
                public FtpCloudFileInfo(string fileName, bool isFolder, DateTime modified, bool isSynced)
                {
                        FileName = fileName;
                        IsFolder = isFolder;
                        Modified = modified;
                        IsSynced = isSynced;
                }

                /// <summary>
                /// Sync is allowed for every FTP entry, whatever its other values.
                /// </summary>
                public bool AllowSync { get { return true; } }
                public string FileName { get; set; }
                public bool IsFolder { get; }
                public bool IsSynced { get; set; }
                public DateTime Modified { get; set; }
        }
}
