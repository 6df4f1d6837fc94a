/*
 * State and actions of a file operation: a gauge, the current path and root, listed paths, a save
 * target with description, extension and name, whether saving would overwrite, whether to open
 * after saving, and existence checks, folder creation, renaming and copying by indexed relative
 * path.
 */
using TalriZa.MVVM;
using System.Collections.Generic;
using System.Threading.Tasks;
using TalriZa.Model;

namespace TalriZa.Services
{
    public interface IFileOperationService
    {
        IGauge Gauge { set; get; }

        string CurrentPath { get; set; }
        string PathRoot { get; set; }

        List<string> Paths { get; }

        string SaveToDescription { get; set; }
        string SaveToExtension { get; set; }
        string SaveToFilename { get; set; }
        bool SaveWillOverwrite { get; }

        bool OpenAfterSave { get; set; }
        Task ExecuteAction(FileAction action);

        bool Exists(string indexedRelativeFileName);
        bool FileExists(string indexedRelativeFileName);
        bool FolderExists(string indexedRelativeFileName);
        void NewFolder(string indexedRelativeFolderPathName);
        void Rename(string fromIndexedRelativeFileName, string toIndexedRelativeFileName);
        void Copy(string fromIndexedRelativeFileName, string toIndexedRelativeFileName);
    }
}
