/*
 * Uploads a changed local file to the cloud. It reports transfer progress through the inherited
 * Progress property. After upload, it records the new cloud details in the database and marks the
 * local entry as synced.
 */
using Galtadex.Mobile;
using SQLitePCL.pretty;
using System.Linq;

namespace TalriZa.Services
{
    public class CloudActionUpdateCloud : CloudActionBase
    {
        public CloudActionUpdateCloud(int id, ICloudProvider provider, ICloudFileInfo fileInfo) : base(id, provider, fileInfo)
        {
        }

        public override bool ToCloud => true;

        public override bool Execute(IDatabaseConnection dbt)
        {
            base.Execute(dbt);

            LogHelper.Log("Cloud: Updating cloud " + FileInfo.FileName);

            var updatedFileLocal = Parent.UpdatedLocalFiles.FirstOrDefault(x => string.Compare(x.FileName, FileInfo.FileName, System.StringComparison.CurrentCultureIgnoreCase) == 0);
            if (updatedFileLocal != null)
            {
                // Each progress value from the transfer is written to Progress, which raises
                // ProgressChanged on the main thread.
                var cloudInfo = Parent.TransferFromLocalToCloud(updatedFileLocal, (obj) => Progress = obj);

                // A null result means the upload failed: the action returns false and the local
                // entry keeps its previous IsSynced value.
                if (cloudInfo != null)
                {
                    Parent.UpdateCloudFile(dbt, updatedFileLocal, cloudInfo);

                    // reiterate the isSynced flag
                    updatedFileLocal.IsSynced = true;
                    Parent.UpdateLocalFile(updatedFileLocal);

                    return true;
                }

                return false;
            }

            // No local entry with this name means nothing to upload, which counts as success.
            return true;
        }
    }
}
