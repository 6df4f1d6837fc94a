/*
 * Defines the parameters for the files pages and a popup offering two actions inside one indexed
 * folder. Import closes the popup and lets the user pick a file. The file is accepted only if its
 * extension matches the extension of one of the allowed indexed types, ignoring case. An accepted
 * file is saved under IndexedRoot plus the folder's relative path, and the indexing service is
 * given its path relative to the root; any other file is abandoned and an error alert is shown.
 * New folder closes the popup and opens folder details for the same relative path in a new modal
 * navigation container. Init fills the path and the allowed types that both commands read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Parameter for the Files page
    /// </summary>
    public class FilesPageModelParameter
    {
        /// <summary>
        /// Only indexedRelativePath is required; pathHistoryRoot defaults to an empty string, while
        /// the three type sets default to null.
        /// </summary>
        public FilesPageModelParameter(string indexedRelativePath, FileAction action = FileAction.None, bool buildPathHistory = false, HashSet<IndexedType> initialExpanded = null, HashSet<IndexedType> filteredTypes = null, string title = null, string pathHistoryRoot = "", HashSet<IndexedType> allowableImported = null)
        {
            Action = action;
            IndexedRelativePath = indexedRelativePath;
            BuildPathHistory = buildPathHistory;
            PathHistoryRoot = pathHistoryRoot;
            InitialExpanded = initialExpanded;
            FilteredTypes = filteredTypes;
            Title = title;
            AllowableImported = allowableImported;
        }

        public string Title { get; }
        public HashSet<IndexedType> FilteredTypes { get; }
        public HashSet<IndexedType> InitialExpanded { get; }
        public HashSet<IndexedType> AllowableImported { get; }
        public FileAction Action { get; }
        public Project Project { get; }
        public string IndexedRelativePath { get; }
        public bool BuildPathHistory { get; }
        public string PathHistoryRoot { get; }
    }

    /// <summary>
    /// View model for the Files Popup page
    /// </summary>
    public class FilePopupPageModel : FreshBasePageModel<FilePopupPageModelParameter>
    {
        private IFilePicker _filePicker;
        private IIndexingService _indexingService;
        private string _indexedRelativePath;
        /// <summary>
        /// Starts empty, so until Init replaces it no extension is allowed.
        /// </summary>
        private HashSet<IndexedType> _allowableImported = new HashSet<IndexedType>();

        public FilePopupPageModel(IFilePicker filePicker, IIndexingService indexingService)
        {
            _filePicker = filePicker;
            _indexingService = indexingService;
        }

        public IRelayCommand ImportFileCommand
        {
            get
            {
                return AddAsyncCommand(
                    execute: async () =>
                    {
                        await CoreMethods.PopPopup();
                        // A null result means nothing was picked, and the command ends with no
                        // alert.
                        FileData file = await _filePicker.PickFile();
                        if (file != null)
                        {
                            // Path.GetExtension keeps the leading dot: "notes.CSV" gives ".CSV",
                            // which matches a type whose Extension is ".csv" because case is
                            // ignored under the current culture.
                            if (_allowableImported.Any(x => string.Compare(System.IO.Path.GetExtension(file.FileName), x.GetInfo().Extension, StringComparison.CurrentCultureIgnoreCase) == 0))
                            {
                                // Keeps the picked name inside the current folder: root R,
                                // relative path "a/b" and file "x.csv" give R/a/b/x.csv.
                                string destinationFileName = Path.Combine(_indexingService.IndexedRoot, _indexedRelativePath, file.FileName);
                                await _filePicker.SaveAndClose(destinationFileName, file);
                                // Runs after the save has finished and passes the path relative to
                                // the root, so the example above gives a/b/x.csv again.
                                _indexingService.UpdateFile(PathHelper.RelativePathTo(_indexingService.IndexedRoot, destinationFileName));
                            }
                            else
                            {
                                // The rejected file is abandoned and the picker closed before the
                                // alert appears.
                                await _filePicker.AbandonAndClose(file);
                                await CoreMethods.DisplayAlert(AppResources.Error, AppResources.InvalidFile, AppResources.OK);
                            }
                        }
                    },
                    canExecute: () =>
                    {
                        return IsProcessingInput;
                    },
                    name: "ImportFileCommand"
                );
            }
        }

        public IRelayCommand NewFolderCommand
        {
            get
            {
                return AddAsyncCommand(
                    execute: async () =>
                    {
                        await CoreMethods.PopPopup();
                        // The folder details page gets its own modal navigation stack; its
                        // parameter carries the current relative path and null as the second
                        // argument.
                        var navigationContainer = new FreshNavigationContainer<FolderDetailsPageModel, FolderDetailsPageModelParameter>(FreshIOC.Container.Resolve<FolderDetailsPageModel>(), ColorHelper.GaltadexOrange, new FolderDetailsPageModelParameter(_indexedRelativePath, null), "FolderDetails");
                        await CoreMethods.PushNewNavigationServiceModal(navigationContainer);
                    },
                    canExecute: () =>
                    {
                        return IsProcessingInput;
                    },
                    name: "NewFolderCommand"
                );
            }
        }

        public override void Init(FilePopupPageModelParameter parameter)
        {
            base.Init(parameter);
            _indexedRelativePath = parameter.IndexedRelativePath;
            _allowableImported = parameter.AllowableImported;
        }
    }

    /// <summary>
    /// Parameter for the Files Popup page
    /// </summary>
    public class FilePopupPageModelParameter
    {
        /// <summary>
        /// Both values are copied into the popup by its Init.
        /// </summary>
        public FilePopupPageModelParameter(string indexedRelativePath, HashSet<IndexedType> allowableImported)
        {
            IndexedRelativePath = indexedRelativePath;
            AllowableImported = allowableImported;
        }

        public string IndexedRelativePath { get; }
        public HashSet<IndexedType> AllowableImported { get; }
    }
}
