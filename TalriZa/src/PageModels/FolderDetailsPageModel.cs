using System;
using System.IO;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Names a folder inside the folder being browsed: a new folder when opened without a name, or
    /// a rename of the named folder. Done stays disabled while the name is blank, holds characters
    /// a file name may not hold, or names something that already exists there.
    /// </summary>
    public class FolderDetailsPageModel : FreshBasePageModel<FolderDetailsPageModelParameter>
    {
        private IFileOperationService _fileOperationService;
        private string _folderName = "";
        private string _indexedRelativePath;
        private string _originalFolderName;

        public FolderDetailsPageModel(IFileOperationService fileOperationService)
        {
            _fileOperationService = fileOperationService;
        }

        public IRelayCommand CancelCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopPageModel(true);
        }, () => IsProcessingInput);

        public IRelayCommand DoneCommand => AddAsyncCommand(async () =>
        {
            var name = FolderName.Trim();
            ShowBusyDelayed = true;
            try
            {
                if (IsNew)
                {
                    await Task.Run(() => _fileOperationService.NewFolder(Path.Combine(_indexedRelativePath, name)));
                }
                else
                {
                    await Task.Run(() => _fileOperationService.Rename(
                        Path.Combine(_indexedRelativePath, _originalFolderName),
                        Path.Combine(_indexedRelativePath, name)));
                }
            }
            finally
            {
                ShowBusyDelayed = false;
            }

            await CoreMethods.PopPageModel(true);
        }, () => IsProcessingInput && !FolderNameInvalid);

        public string FolderName
        {
            get => _folderName;
            set
            {
                if (string.Equals(_folderName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _folderName = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(FolderNameInvalid));
                DoneCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Leading and trailing spaces are never part of the name. A rename that keeps the name
        /// (ignoring case) changes nothing and is refused like an existing name.
        /// </summary>
        public bool FolderNameInvalid
        {
            get
            {
                var name = FolderName?.Trim();
                return string.IsNullOrEmpty(name)
                    || PathHelper.MakeValidFileName(name) != name
                    || (!IsNew && string.Equals(name, _originalFolderName, StringComparison.CurrentCultureIgnoreCase))
                    || _fileOperationService.Exists(Path.Combine(_indexedRelativePath, name));
            }
        }

        /// <summary>
        /// A new folder is one opened without a name; the name entry then takes the focus.
        /// </summary>
        public bool IsNew => _originalFolderName == null;

        public override void Init(FolderDetailsPageModelParameter parameter)
        {
            base.Init(parameter);

            _indexedRelativePath = parameter.IndexedRelativePath ?? "";
            _originalFolderName = parameter.FolderName;
            FolderName = parameter.FolderName ?? "";
        }
    }

    public class FolderDetailsPageModelParameter
    {
        /// <summary>
        /// The indexed relative path of the folder the new or renamed folder sits in, and the name
        /// of the folder to rename, or null for a new folder.
        /// </summary>
        public FolderDetailsPageModelParameter(string indexedRelativePath, string folderName = null)
        {
            IndexedRelativePath = indexedRelativePath;
            FolderName = folderName;
        }

        public string FolderName { get; }

        public string IndexedRelativePath { get; }
    }
}
