using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// A page of sections: each row opens its section's page, carrying on the file action, type
    /// filter and expand-all setting. In a copy, move or save the bar's "here" buttons act on the
    /// folder HerePath names.
    /// </summary>
    public abstract class SectionsPageModel<TParameter> : SectionListPageModel<TParameter, SectionsPageModel<TParameter>.SectionItem>
    {
        private IFileOperationService _fileOperationService;
        private FileAction _fileAction;
        private bool _expandAll;
        private HashSet<IndexedType> _filteredTypes;

        protected SectionsPageModel(IIndexingService indexingService, IFileOperationService fileOperationService)
        {
            IndexingService = indexingService;
            _fileOperationService = fileOperationService;
        }

        public IRelayCommand CancelCopyMoveCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopModalNavigationService();
        }, () => IsProcessingInput);

        public IRelayCommand CopyHereCommand => AddAsyncCommand(async () =>
        {
            await _fileOperationService.ExecuteAction(FileAction.Copy);
            MessagingCenterHelper.Send(this, "CopyMoveCompleteMessage");
            await CoreMethods.PopModalNavigationService();
        }, () => IsProcessingInput);

        /// <summary>
        /// True while the page is part of a picker (copy, move, save, download, create or select),
        /// which shows the bar with Cancel.
        /// </summary>
        public bool HasFileAction => ProjectSectionsPageModel.HasAction(_fileAction);

        public bool IsCopying => _fileAction == FileAction.Copy;

        public bool IsMoving => _fileAction == FileAction.Move;

        public bool IsSaving => _fileAction == FileAction.Save;

        public IRelayCommand MoveHereCommand => AddAsyncCommand(async () =>
        {
            await _fileOperationService.ExecuteAction(FileAction.Move);
            MessagingCenterHelper.Send(this, "CopyMoveCompleteMessage");
            await CoreMethods.PopModalNavigationService();
        }, () => IsProcessingInput);

        /// <summary>
        /// Saves the file the save was started with under the name already chosen, asking first
        /// when that would overwrite a file, then reports the saved path as BatchesPageModel does.
        /// </summary>
        public IRelayCommand SaveHereCommand => AddAsyncCommand(async () =>
        {
            var save = true;
            if (_fileOperationService.SaveWillOverwrite)
            {
                save = await CoreMethods.DisplayAlert(AppResources.Overwrite, AppResources.OverwriteExistingFile,
                    AppResources.Yes, AppResources.No);
            }

            if (save)
            {
                await _fileOperationService.ExecuteAction(FileAction.Save);
                var openFileName = Path.Combine(_fileOperationService.CurrentPath,
                    _fileOperationService.SaveToFilename + _fileOperationService.SaveToExtension);
                await CoreMethods.PopModalNavigationService();
                MessagingCenterHelper.Send(this, "FileSavedMessage", openFileName);

                if (_fileOperationService.OpenAfterSave)
                {
                    MessagingCenterHelper.Send(this, "OpenItemMessage", new OpenItemMessageParams(openFileName));
                }
            }
        }, () => IsProcessingInput && ProjectSectionsPageModel.IsSaveToFilenameValid(_fileOperationService.SaveToFilename));

        public override IRelayCommand<SectionItem> SectionItemSelectedCommand => AddAsyncCommand<SectionItem>(async item =>
        {
            await OpenSection(item.Section, _fileAction, _filteredTypes, _expandAll);
        }, item => IsProcessingInput && item != null);

        protected IIndexingService IndexingService { get; }

        /// <summary>
        /// The folder that "here" is while a copy, move or save is under way.
        /// </summary>
        protected abstract string HerePath { get; }

        /// <summary>
        /// Keeps what the section pages carry on.
        /// </summary>
        protected void CarryOn(FileAction action, HashSet<IndexedType> filteredTypes, bool expandAll)
        {
            _fileAction = action;
            _filteredTypes = filteredTypes;
            _expandAll = expandAll;
        }

        protected abstract Task OpenSection(ProjectSections section, FileAction action, HashSet<IndexedType> filteredTypes, bool expandAll);

        protected override async Task Activated()
        {
            await base.Activated();
            SetCurrentPath();
        }

        protected override async Task Opened()
        {
            await base.Opened();
            SetCurrentPath();
        }

        private void SetCurrentPath()
        {
            if (HasFileAction)
            {
                _fileOperationService.CurrentPath = HerePath;
            }
        }

        public class SectionItem
        {
            public string ImageSource { get; set; }

            public ProjectSections Section { get; set; }

            public string Text { get; set; }
        }
    }
}
