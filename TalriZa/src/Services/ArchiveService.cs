using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SharpCompress.Common;
using SharpCompress.Writers;
using TalriZa.Helpers;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Zips the chosen items, folders with all their indexed files, into one archive whose entry
    /// names are relative to the folder the items were chosen in. Items of a type that cannot be
    /// archived are left out.
    /// </summary>
    public class ArchiveService : IArchiveService
    {
        private readonly IIndexingService _indexingService;

        public ArchiveService(IIndexingService indexingService)
        {
            _indexingService = indexingService;
        }

        public Task GenerateArchive(string rootPath, IEnumerable<string> indexedRelativePaths, string destinationPath)
        {
            return Task.Run(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                using (var stream = File.Create(destinationPath))
                using (var writer = WriterFactory.Open(stream, ArchiveType.Zip, new WriterOptions(CompressionType.Deflate)))
                {
                    foreach (var path in indexedRelativePaths)
                    {
                        foreach (var item in _indexingService.GetIndexed(path, true, true))
                        {
                            if (item.IsFolder || !item.IndexedType.GetInfo().IsArchiveable)
                                continue;

                            var fullPath = Path.Combine(_indexingService.IndexedRoot, item.FilePath);
                            writer.Write(PathHelper.RelativePathTo(rootPath, item.FilePath), fullPath);
                        }
                    }
                }
            });
        }
    }
}
