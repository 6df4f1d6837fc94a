/*
 * Plain record for one tracked entry: relative name, folder flag, modification time, sync flag and
 * a stored Id, with AllowSync always true.
 */
using System;
using TalriZa.Helpers;

namespace TalriZa.Services
{
    public class GoogleCloudFileInfo : ICloudFileInfo
    {
        public GoogleCloudFileInfo(string fileName, bool isFolder, DateTime modified, string id, bool isSynced)
        {
            FileName = fileName;
            IsFolder = isFolder;
            Modified = modified;
            Id = id;
            IsSynced = isSynced;
        }

        public string FileName { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Fixed at construction, while the other properties can be reassigned.
        /// </summary>
        public bool IsFolder { get; }

        public DateTime Modified { get; set; }

        public bool IsSynced { get; set; }

        public bool AllowSync => true;
    }
}
