/*
 * Index entry for a folder, adding nothing to the base entry fields.
 */
namespace TalriZa.Model
{
    public class FolderIndexed : BaseIndexed
    {
    }
}
