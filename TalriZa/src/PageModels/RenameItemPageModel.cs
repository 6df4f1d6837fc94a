/*
 * Lets the user rename a file by editing only its name, while its directory and extension are
 * kept. Init splits the given path into directory, extension and original name and seeds ItemName
 * with that name. Each edit to ItemName re-evaluates DoneCommand, which allows saving only for a
 * valid, new name that does not already exist. Done then asks the file operation service to rename
 * the file and pops the page; Cancel pops without renaming.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class RenameItemPageModel : FreshBasePageModel<RenameItemPageModelParameter>
    {
        #region Fields and Brushes

        private string _directoryPath;
        private string _extension;
        private IFileOperationService _fileOperationService;
        private string _itemName;
        private string _originalItemName;

        #endregion Fields and Brushes

        #region Constructor

        public RenameItemPageModel(IFileOperationService fileOperationService)
        {
            _fileOperationService = fileOperationService;
        }

        #endregion Constructor

        #region Properties

        public IRelayCommand CancelCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopPageModel(true);
        },
                                                              () => IsProcessingInput);

        /// <summary>
        /// Every check uses the trimmed name. The name must be non-empty, unchanged by
        /// MakeValidFileName, different from the original name ignoring case, and free as a path in
        /// the same directory with the same extension. For example, with an original "report.txt",
        /// typing " Report " trims to "Report", which matches ignoring case, so Done stays
        /// disabled.
        /// </summary>
        public IRelayCommand DoneCommand => AddAsyncCommand(async () =>
        {
            SaveToModel();
            await CoreMethods.PopPageModel(true);
        },
                                                              () => IsProcessingInput &&
                                                                    !string.IsNullOrEmpty(ItemName.Trim()) &&
                                                                    PathHelper.MakeValidFileName(ItemName.Trim()) == ItemName.Trim() &&
                                                                    !_originalItemName.Equals(ItemName.Trim(), StringComparison.CurrentCultureIgnoreCase) &&
                                                                    !_fileOperationService.Exists(
                                                                                                 Path.Combine(_directoryPath, ItemName.Trim() + _extension)));

        public string ItemName
        {
            get
            {
                return _itemName;
            }
            // Raising DoneCommand and calling RaiseCanExecuteChanged on each edit makes the Done
            // button track the validity of the current text.
            set
            {
                if (string.Equals(_itemName, value, StringComparison.Ordinal)) return;
                _itemName = value;
                RaisePropertyChanged("DoneCommand");
                RaisePropertyChanged();
                DoneCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// For "docs/report.txt" this gives directory "docs", extension ".txt" and name "report".
        /// ItemName is set through its property, which re-evaluates DoneCommand; the name equals
        /// the original, so Done starts disabled.
        /// </summary>
        public override void Init(RenameItemPageModelParameter parameter)
        {
            base.Init(parameter);
            _directoryPath = Path.GetDirectoryName(parameter.IndexRelativePath);
            _extension = Path.GetExtension(parameter.IndexRelativePath);
            _originalItemName = Path.GetFileNameWithoutExtension(parameter.IndexRelativePath);
            ItemName = Path.GetFileNameWithoutExtension(parameter.IndexRelativePath);
        }

        protected override async Task Opened()
        {
            await base.Opened();
        }

        /// <summary>
        /// Builds both the old and new paths from the same directory and extension, so only the
        /// file name part changes.
        /// </summary>
        private void SaveToModel()
        {
            _fileOperationService.Rename(Path.Combine(_directoryPath, _originalItemName.Trim() + _extension),
                                         Path.Combine(_directoryPath, ItemName.Trim() + _extension));
        }

        #endregion Methods
    }
    /// <summary>
    /// Holds the path of the item to rename; Init splits it into its parts.
    /// </summary>
    public class RenameItemPageModelParameter
    {
        #region Constructor

        public RenameItemPageModelParameter(string indexRelativePath)
        {
            IndexRelativePath = indexRelativePath;
        }

        #endregion Constructor

        #region Properties

        public string IndexRelativePath { get; }

        #endregion Properties
    }
}
