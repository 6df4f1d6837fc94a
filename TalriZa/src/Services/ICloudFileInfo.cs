/*
 * A file or folder entry on either side of a sync, with name, modified time and sync flags.
 */
using System;

namespace TalriZa.Services
{
    public interface ICloudFileInfo
    {
        String FileName { get; set; }
        bool IsFolder { get; }
        DateTime Modified { get; set; }

        bool AllowSync { get; }
        bool IsSynced { get; set; }
    }
}
