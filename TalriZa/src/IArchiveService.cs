/*
 * Asynchronously builds an archive at destinationPath from paths relative to rootPath.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TalriZa
{
    public interface IArchiveService
    {
        Task GenerateArchive(string rootPath, IEnumerable<string> indexedRelativePaths, string destinationPath);
    }
}
