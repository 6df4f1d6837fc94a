/*
 * Deletes a local file or folder through the provider. It then prunes the provider's list of
 * updated local files so that neither the item nor anything under it is processed again.
 */
using Galtadex.Mobile;
using SQLitePCL.pretty;
using System.IO;
using System.Linq;

namespace TalriZa.Services
{
    public class CloudActionDeleteLocal : CloudActionBase
    {
        public CloudActionDeleteLocal(int id, ICloudProvider provider, ICloudFileInfo fileInfo) : base(id, provider, fileInfo)
        {
        }

        public override bool ToCloud => false;

        public override bool Execute(IDatabaseConnection dbt)
        {
            base.Execute(dbt);

            LogHelper.Log("Cloud: Deleting local " + FileInfo.FileName);

            var updatedFile = Parent.UpdatedLocalFiles.FirstOrDefault(x => string.Compare(x.FileName, FileInfo.FileName, System.StringComparison.CurrentCultureIgnoreCase) == 0);

            // When no matching local entry exists, the action returns true, since there is nothing
            // left to delete.
            if (updatedFile != null)
            {
                if (Parent.DeleteLocal(updatedFile))
                {
                    // Removes the entry itself and any path beginning with the name plus a
                    // separator. For example, "Proj" clears "Proj" and "Proj/a.xml" but keeps
                    // "Project2", because the separator must follow the name.
                    Parent.UpdatedLocalFiles.RemoveAll(x => string.Compare(FileInfo.FileName, x.FileName, System.StringComparison.CurrentCultureIgnoreCase) == 0 || x.FileName.StartsWith(FileInfo.FileName + Path.DirectorySeparatorChar, System.StringComparison.CurrentCultureIgnoreCase));
                    return true;
                }

                return false;
            }

            return true;
        }
    }
}
