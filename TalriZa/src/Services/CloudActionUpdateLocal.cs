/*
 * Downloads a changed cloud file to local storage, reporting progress as it goes. It then marks
 * the cloud entry as synced and stores it back through UpdateCloudFile.
 */
using Galtadex.Mobile;
using SQLitePCL.pretty;
using System.IO;
using System.Linq;

namespace TalriZa.Services
{
    public class CloudActionUpdateLocal : CloudActionBase
    {

        public CloudActionUpdateLocal(int id, ICloudProvider provider, ICloudFileInfo fileInfo) : base (id, provider, fileInfo)
        {

        }

        public override bool ToCloud => false;

        public override bool Execute(IDatabaseConnection dbt)
        {
            base.Execute(dbt);

            LogHelper.Log("Cloud: Updating local " + FileInfo.FileName);

            var updatedFile = Parent.UpdatedCloudFiles.FirstOrDefault(x => string.Compare(x.FileName, FileInfo.FileName, System.StringComparison.CurrentCultureIgnoreCase) == 0);

            if (updatedFile != null)
            {
                // The lookup is in UpdatedCloudFiles, the mirror of the upload action, which reads
                // UpdatedLocalFiles.
                var localInfo = Parent.TransferFromCloudToLocal(updatedFile, (obj) => Progress = obj);

                if (localInfo != null)
                {
                    // The local record is written first, and the cloud entry is marked synced only
                    // after the download has produced local file info.
                    Parent.UpdateLocalFile(localInfo);

                    // reiterate the isSynced flag
                    updatedFile.IsSynced = true;
                    // The same cloud entry is passed as both arguments, so its own fields, now
                    // including IsSynced = true, are what get stored.
                    Parent.UpdateCloudFile(dbt, updatedFile, updatedFile);

                    return true;
                }

                return false;
            }

            return true;
        }
    }
}
