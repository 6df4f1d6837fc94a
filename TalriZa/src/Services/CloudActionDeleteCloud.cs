/*
 * Deletes a file on the cloud side, then drops its record through the provider using the open
 * database connection. Success returns true, as does the case where the cloud listing has no
 * matching file.
 */
using Galtadex.Mobile;
using SQLitePCL.pretty;
using System.Linq;

namespace TalriZa.Services
{
    public class CloudActionDeleteCloud : CloudActionBase
    {
        public CloudActionDeleteCloud(int id, ICloudProvider provider, ICloudFileInfo fileInfo) : base(id, provider, fileInfo)
        {
        }

        public override bool ToCloud => true;

        public override bool Execute(IDatabaseConnection dbt)
        {
            base.Execute(dbt);

            LogHelper.Log("Cloud: Deleting cloud " + FileInfo.FileName);

            // Names are matched case-insensitively under the current culture, so "Batch.xml" finds
            // "batch.xml".
            var updatedFileCloud = Parent.UpdatedCloudFiles.FirstOrDefault(x => string.Compare(x.FileName, FileInfo.FileName, System.StringComparison.CurrentCultureIgnoreCase) == 0);

            if (updatedFileCloud != null)
            {
                // The record is removed only after the cloud delete succeeds; on failure it stays,
                // so a retry still finds the file.
                if (Parent.DeleteCloud(updatedFileCloud))
                {
                    Parent.RemoveCloudFile(dbt, updatedFileCloud);
                    return true;
                }

                return false;
            }

            return true;
        }
    }
}
