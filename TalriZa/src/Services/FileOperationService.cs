/*
 * Runs file actions on paths relative to the index root, then asks the indexing service to refresh
 * the folders involved. ExecuteAction runs on the thread pool and gathers each touched folder once
 * in a set. It refreshes them all in one call at the end, while the single-item methods refresh
 * straight away. Copy and move place each item in CurrentPath under its own name, or under the
 * next numbered name when that is taken. Save copies its first path into CurrentPath as
 * SaveToFilename plus SaveToExtension and replaces any file already there.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TalriZa.Helpers;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// The file actions shared by the batches and files pages. Paths holds the items an action
    /// works on (indexed relative paths; for Save, the file to store, which may be anywhere),
    /// CurrentPath the folder the user chose as the target. A copy or move never overwrites: an
    /// item whose name is taken gets the next numbered name. The index is brought up to date for
    /// every folder an action touches.
    /// </summary>
    public class FileOperationService : IFileOperationService
    {
        private readonly IIndexingService _indexingService;

        public FileOperationService(IIndexingService indexingService)
        {
            _indexingService = indexingService;
        }

        public IGauge Gauge { get; set; }

        public string CurrentPath { get; set; } = "";

        public string PathRoot { get; set; } = "";

        public List<string> Paths { get; } = new List<string>();

        public string SaveToDescription { get; set; }

        public string SaveToExtension { get; set; } = "";

        public string SaveToFilename { get; set; } = "";

        /// <summary>
        /// True when a file already exists at the save target, which Save would replace.
        /// </summary>
        public bool SaveWillOverwrite => File.Exists(FullPath(SaveToPath));

        public bool OpenAfterSave { get; set; }

        /// <summary>
        /// For example, CurrentPath "Reports", SaveToFilename "site1" and SaveToExtension ".pdf"
        /// give "Reports/site1.pdf", relative to the index root.
        /// </summary>
        private string SaveToPath => Path.Combine(CurrentPath, SaveToFilename + SaveToExtension);

        /// <summary>
        /// Turns an indexed relative path into an absolute one under the index root.
        /// </summary>
        private string FullPath(string indexedRelativePath) => Path.Combine(_indexingService.IndexedRoot, indexedRelativePath);

        /// <summary>
        /// The path itself when it is free, else the next numbered name beside it.
        /// </summary>
        private string NextAvailable(string indexedRelativePath) =>
            PathHelper.RelativePathTo(_indexingService.IndexedRoot, FileSystemHelper.NextAvailableFilename(FullPath(indexedRelativePath)));

        public Task ExecuteAction(FileAction action)
        {
            return Task.Run(() =>
            {
                var touchedFolders = new HashSet<string>();
                switch (action)
                {
                    case FileAction.Copy:
                    case FileAction.Move:
                        foreach (var path in Paths)
                        {
                            // The free name is looked up for each item as it is placed, so a
                            // second chosen item with the same name is checked after the first one
                            // has already been placed.
                            var target = NextAvailable(Path.Combine(CurrentPath, Path.GetFileName(path)));
                            if (action == FileAction.Copy)
                            {
                                CopyItem(path, target);
                            }
                            else
                            {
                                // A move also changes the folder it leaves, so that folder is
                                // refreshed too; a copy leaves its source folder as it was.
                                MoveItem(path, target);
                                touchedFolders.Add(Path.GetDirectoryName(path));
                            }
                        }
                        // The target folder is refreshed even when Paths is empty.
                        touchedFolders.Add(CurrentPath);
                        break;
                    case FileAction.Delete:
                        foreach (var path in Paths)
                        {
                            // A folder is deleted with everything in it; anything else is deleted
                            // as a file.
                            if (Directory.Exists(FullPath(path)))
                                Directory.Delete(FullPath(path), true);
                            else
                                File.Delete(FullPath(path));
                            touchedFolders.Add(Path.GetDirectoryName(path));
                        }
                        break;
                    case FileAction.Save:
                        Directory.CreateDirectory(FullPath(CurrentPath));
                        // Save uses only Paths[0] and needs at least one path. A rooted path is
                        // copied as it stands and a relative one from under the index root; an
                        // existing target is replaced.
                        File.Copy(Path.IsPathRooted(Paths[0]) ? Paths[0] : FullPath(Paths[0]), FullPath(SaveToPath), true);
                        touchedFolders.Add(CurrentPath);
                        break;
                }

                // Any action outside these four cases touches no folders and triggers no refresh.
                if (touchedFolders.Count > 0)
                    _indexingService.UpdateItems(touchedFolders, Enumerable.Empty<string>(), true);
            });
        }

        private void CopyItem(string from, string to)
        {
            if (Directory.Exists(FullPath(from)))
                FileSystemHelper.DirectoryCopy(FullPath(from), FullPath(to), true);
            else
                File.Copy(FullPath(from), FullPath(to));
        }

        private void MoveItem(string from, string to)
        {
            if (Directory.Exists(FullPath(from)))
                Directory.Move(FullPath(from), FullPath(to));
            else
                File.Move(FullPath(from), FullPath(to));
        }

        public bool Exists(string indexedRelativeFileName) => _indexingService.Exists(indexedRelativeFileName);

        public bool FileExists(string indexedRelativeFileName) => _indexingService.FileExists(indexedRelativeFileName);

        public bool FolderExists(string indexedRelativeFileName) => _indexingService.FolderExists(indexedRelativeFileName);

        public void NewFolder(string indexedRelativeFolderPathName)
        {
            Directory.CreateDirectory(FullPath(indexedRelativeFolderPathName));
            // Only the parent of the new folder is refreshed.
            _indexingService.UpdateFolder(Path.GetDirectoryName(indexedRelativeFolderPathName), true);
        }

        public void Rename(string fromIndexedRelativeFileName, string toIndexedRelativeFileName)
        {
            // Unlike Copy, Rename takes the target name as given. Both the old and the new parent
            // folders are refreshed, and only once when they are the same folder.
            MoveItem(fromIndexedRelativeFileName, toIndexedRelativeFileName);
            _indexingService.UpdateItems(new[] { Path.GetDirectoryName(fromIndexedRelativeFileName), Path.GetDirectoryName(toIndexedRelativeFileName) }.Distinct(), Enumerable.Empty<string>(), true);
        }

        public void Copy(string fromIndexedRelativeFileName, string toIndexedRelativeFileName)
        {
            // For example, when "B/x.dat" already exists, the copy goes to the next numbered name
            // beside it, and only the destination folder is refreshed.
            toIndexedRelativeFileName = NextAvailable(toIndexedRelativeFileName);
            CopyItem(fromIndexedRelativeFileName, toIndexedRelativeFileName);
            _indexingService.UpdateFolder(Path.GetDirectoryName(toIndexedRelativeFileName), true);
        }
    }
}
