/*
 * Shows one folder of indexed files as grouped, selectable rows, and starts the actions a user can
 * take on them: open, email, archive, report, copy, move, rename, delete and save. GetFiles asks
 * the indexing service for the folder's entries, drops types outside the filter, sorts them, and
 * rebuilds FileGroup lists of FileItem rows in the bound Files collection. Selection mode is not
 * stored; it is derived from the rows' IsCheckable flags, and each FileItem calls back into its
 * page model whenever its Selected flag changes. Copy, move and save are split across two
 * instances: the source page fills the shared IFileOperationService and pushes a modal
 * FilesPageModel carrying a FileAction, and that page's "Here" command runs the action. Lifecycle
 * order matters: Init copies the parameter, Opened subscribes to messages and indexing updates,
 * Activated reloads and restores the selection, Deactivated unhooks cloud events, and Closed
 * undoes Opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.MVVM;
using TalriZa.Portable;
using TalriZa.Services;
using Galtadex.Mobile;
using IO = System.IO;


namespace TalriZa.PageModels
{
    public class FilesPageModel : FreshBasePageModel<FilesPageModelParameter>
	{
		private IApplicationInfoService _applicationInfoService;
		private readonly IArchiveService _archiveService;
		private readonly ICloudService _cloudService;
		private IEmailService _emailService;
		private readonly IFileOperationService _fileOperationService;
		private readonly IIndexingService _indexingService;
		/// <summary>
		/// Handle returned by RegisterForUpdates in Opened; Closed passes it back to unregister.
		/// </summary>
		private int _indexingUpdateHandle;
		private IReportTemplateService _reportTemplateService;
		private readonly IReportService _reportService;
		private HashSet<IndexedType> _initialExpanded = new HashSet<IndexedType>();
		private FileItem _selectedFileItem;
		/// <summary>
		/// Types GetFiles keeps. Init fills it with every IndexedType value when the parameter
		/// gives none, and child folder pages receive the same set.
		/// </summary>
		private HashSet<IndexedType> _filteredTypes = new HashSet<IndexedType>();
		/// <summary>
		/// Folder shown by this page. When it is null, Activated skips loading entirely.
		/// </summary>
		private string _indexedRelativePath;
		/// <summary>
		/// Passed on unchanged to child folder pages and to the new-file popup.
		/// </summary>
		private HashSet<IndexedType> _allowableImported = new HashSet<IndexedType>();
		private ObservableCollectionFast<FileGroup> _files = new ObservableCollectionFast<FileGroup>();
		private bool _buildPathHistory;
		/// <summary>
		/// Top folder for BuildNavigationHistory; it is also passed to every page this one pushes.
		/// </summary>
		private string _pathHistoryRoot;
		private string _title;
		private FileAction _action;
		/// <summary>
		/// Badge text: the cloud action count as a string, or empty when there are none.
		/// </summary>
		private string _cloudActionCount = "";

		public FilesPageModel(IIndexingService indexingService, IFileOperationService fileOperationService, IEmailService emailService, IApplicationInfoService applicationInfoService, IReportService reportService, IArchiveService archiveService, ICloudService cloudService, IReportTemplateService reportTemplateService)
		{
			_indexingService = indexingService;
			_fileOperationService = fileOperationService;
			_emailService = emailService;
			_applicationInfoService = applicationInfoService;
			_reportService = reportService;
			_archiveService = archiveService;
			_cloudService = cloudService;
			_reportTemplateService = reportTemplateService;
		}

		public ObservableCollectionFast<FileGroup> Files
		{
			get => _files;
			// Replacing the collection changes everything derived from it, so every dependent
			// property and command is re-announced. GetFiles refreshes the existing collection
			// through Reset instead of calling this setter.
			set
			{
				if (Equals(_files, value))
				{
					return;
				}

				_files = value;
				RaisePropertyChanged(() => FlatFiles);
				RaisePropertyChanged(() => IsSelectable);
				RaisePropertyChanged(() => ClearSelectionCommand);
				RaisePropertyChanged(() => EmailCommand);
				RaisePropertyChanged(() => SelectAllCommand);
				RaisePropertyChanged(() => SelectCommand);
				RaisePropertyChanged(() => SingleItemSelectCommand);
				RaisePropertyChanged(() => SelectedFiles);
				RaisePropertyChanged(() => EmailDataCommand);
				RaisePropertyChanged(() => EmailReportCommand);
				RaisePropertyChanged(() => GeneratePDFCommand);
				RaisePropertyChanged(() => SelectedCount);
				RaisePropertyChanged(() => HasSelected);
				RaisePropertyChanged(() => CopyCommand);
				RaisePropertyChanged(() => DeleteCommand);
				RaisePropertyChanged(() => MoveCommand);
				RaisePropertyChanged(() => RenameCommand);
				RaisePropertyChanged(() => SelectedItems);
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Row-tap handler, normally reached through the SelectedFileItem setter. Selection mode
		/// takes priority. Otherwise the first matching case decides the result: report template,
		/// folder, then the page's FileAction.
		/// </summary>
		public IRelayCommand<FileItem> FileItemSelectedCommand =>
			AddAsyncCommand<FileItem>(
				async fileitem =>
				{
					if (fileitem != null)
					{
						if (!Equals(SelectedFileItem, fileitem))
						{
							// Writes the field rather than the property, because the property
							// setter would execute this command again.
							_selectedFileItem = fileitem;
							RaisePropertyChanged(() => SelectedFileItem);
						}

						if (IsSelectable)
						{
							// Flipping Selected calls back into the page model, which leaves
							// selection mode when this was the last selected row.
							fileitem.Selected = !fileitem.Selected;
							ClearIfNoneSelected();
						}
						else if (fileitem.IndexedItem is ReportTemplateIndexed)
						{
							ShowBusy = true;
							// The template is loaded on a worker thread. The busy flag stays on
							// until the tabbed modal has been pushed.
							var item = await Task.Run(() => _reportTemplateService.GetReportTemplate(fileitem.IndexedItem as ReportTemplateIndexed));
							var tabsTemplate = FreshIOC.Container.Resolve<ReportTemplateViewerPageModel>();
							var pageModelTabs = new List<FreshBasePageModel<ReportTemplateViewerPageModelParameter>>();
							pageModelTabs.Add(FreshIOC.Container.Resolve<ReportDetailsPageModel>());
							pageModelTabs.Add(FreshIOC.Container.Resolve<ReportPreviewPageModel>());
							FreshTabNavigationContainer<ReportTemplateViewerPageModel, ReportTemplateViewerPageModelParameter> navigation =
								new FreshTabNavigationContainer<ReportTemplateViewerPageModel, ReportTemplateViewerPageModelParameter>(
									tabsTemplate, 
									pageModelTabs.ToArray(),
									0, 
									ColorHelper.GaltadexOrange,
									new ReportTemplateViewerPageModelParameter(null, null, item, false), 
									"ReportTemplate");

							await CoreMethods.PushNewNavigationServiceModal(navigation);
							ShowBusy = false;
						}
						else if (fileitem.IndexedType == IndexedType.Folder)
						{
							// Drills into the folder with a new page that inherits the action, the
							// filter, the history root and the import types; buildPathHistory is
							// false because the stack already holds the ancestors.
							await CoreMethods.PushPageModel<FilesPageModel, FilesPageModelParameter>(
								new FilesPageModelParameter(
									fileitem.IndexedRelativePath,
									_action,
									false,
									null,
									_filteredTypes,
									null,
									_pathHistoryRoot,
									_allowableImported),
								false,
								true);
						}
						else if (_action == FileAction.None)
						{
							ShowBusy = true;
							await _indexingService.OpenViewer(CoreMethods, fileitem.IndexedRelativePath);
							ShowBusy = false;
						}
						else if (_action == FileAction.Save)
						{
							// Save mode only pre-fills the name. For example, "Jobs/Site A.pdf"
							// becomes "Site A", and the extension comes from the file operation
							// service.
							SaveToFilename = IO.Path.GetFileNameWithoutExtension(fileitem.IndexedRelativePath);
						}
						else if (_action == FileAction.SelectFile)
						{
							// Subscribers receive the relative path before the picker modal is
							// closed.
							MessagingCenterHelper.Send(this, "FileSelectedMessage", fileitem.IndexedRelativePath);

							await CoreMethods.PopModalNavigationService();
						}

						// After a short pause the selection is reset to null. The setter ignores
						// equal values, so without this reset a second tap on the same row would
						// do nothing.
						await Task.Delay(100);

						SelectedFileItem = null;
					}
			   },
				item => IsProcessingInput && item != null);

		public IRelayCommand CancelCopyMoveCommand =>
			AddAsyncCommand(
				async () =>
				{
					// Closes the copy/move picker without running the operation; the service's
					// Paths are left as they are.
					await CoreMethods.PopModalNavigationService();
				},
				()=>IsProcessingInput);

		public IRelayCommand ClearSelectionCommand =>
			AddCommand(
				() =>
				{
					// Turning selection mode off unchecks every row and hides their checkboxes.
					IsSelectable = false;
				},
				() => IsProcessingInput && IsSelectable && !HasFileAction);

		public string CloudActionCount
		{
			get => _cloudActionCount;
			set
			{
				// Skips the notification when the text is unchanged.
				if (string.Equals(_cloudActionCount, value, StringComparison.CurrentCulture))
				{
					return;
				}

				_cloudActionCount = value;
				RaisePropertyChanged(() => CloudActionCount);
			}
		}

		public bool CloudActive => _cloudService.Active;

		public IRelayCommand CloudInfoCommand =>
			AddAsyncCommand(
				async () =>
				{
					await CoreMethods.PushPageModel<CloudInfoPageModel, CloudInfoPageModelParameter>(
						new CloudInfoPageModelParameter(),
						false,
						true);
				},
				() => IsProcessingInput);


		/// <summary>
		/// Records the selected paths and the current folder in the shared file operation service,
		/// then opens a modal picker in Copy mode starting at this folder. buildPathHistory asks
		/// that picker to rebuild the ancestor pages up to the history root.
		/// </summary>
		public IRelayCommand CopyCommand =>
			AddAsyncCommand(
				async () =>
				{
					_fileOperationService.Paths.Clear();
					foreach (var item in SelectedFiles)
					{
						if (item.Selected)
						{
							_fileOperationService.Paths.Add(item.IndexedRelativePath);
						}
					}

					_fileOperationService.PathRoot = _indexedRelativePath;
					_fileOperationService.CurrentPath = _indexedRelativePath;

					var navigation = new FreshNavigationContainer<FilesPageModel, FilesPageModelParameter>(
						FreshIOC.Container.Resolve<FilesPageModel>(),
						ColorHelper.GaltadexOrange,
						new FilesPageModelParameter(
							_indexedRelativePath,
							FileAction.Copy, buildPathHistory: true, pathHistoryRoot: _pathHistoryRoot),
						$"CopyMove");
					await CoreMethods.PushNewNavigationServiceModal(navigation);

					// Re-announces the action and selection bindings once the push has completed.
					UpdateFileAction();
					UpdateSelected();
				},
				() => IsProcessingInput && HasSelected);

		/// <summary>
		/// Runs in the modal picker. Activated sets the service's CurrentPath to each folder as it
		/// is shown, so the copy goes to the folder currently on screen.
		/// </summary>
		public IRelayCommand CopyHereCommand =>
			AddAsyncCommand(
				async () =>
				{
					await _fileOperationService.ExecuteAction(FileAction.Copy);
					// Subscribing pages leave selection mode before the modal is closed.
					MessagingCenterHelper.Send(this, "CopyMoveCompleteMessage");
					await CoreMethods.PopModalNavigationService();
				},
				()=>IsProcessingInput);

		public IRelayCommand DeleteCommand =>
			AddAsyncCommand(
				async () =>
				{
					// The selection is captured before the dialog. With one item its name is
					// shown, otherwise the count.
					var selected = SelectedFiles;
					bool confirmdelete;
					if (selected.Count == 1)
					{
						confirmdelete = await CoreMethods.DisplayAlert(AppResources.Delete, string.Format(AppResources.XWillBeDeleted, selected[0].Text), AppResources.Delete, AppResources.Cancel);
					}
					else
					{
						confirmdelete = await CoreMethods.DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteXFiles, selected.Count), AppResources.Delete, AppResources.Cancel);
					}

					if (confirmdelete)
					{
						_fileOperationService.Paths.Clear();

						foreach (var item in selected)
						{
							if (item.Selected)
							{
								_fileOperationService.Paths.Add(item.IndexedRelativePath);
								// Clearing each flag as it is queued calls back into the page
								// model; once the last one is cleared, selection mode ends.
								item.Selected = false;
							}
						}


						ShowBusyDelayed = true;

						// The finally block clears the busy flag even if the delete or the reload
						// throws.
						try
						{
							await _fileOperationService.ExecuteAction(FileAction.Delete);
							// Reloads the folder so the deleted entries disappear from the list.
							await GetFiles();
						}
						finally
						{
							ShowBusyDelayed = false;
						}


						UpdateSelected();
					}
				},
				()=>IsProcessingInput && HasSelected);

		public IRelayCommand EmailCommand =>
			AddCommand(
				() =>
				{
					// Attachments need full paths. Each relative path is joined to the index root;
					// for example, root "/idx" and "Jobs/a.pdf" give "/idx/Jobs/a.pdf".
					_emailService.ShowDraft(
						"",
						SelectedFiles.Select(x => IO.Path.Combine(_indexingService.IndexedRoot, x.IndexedRelativePath)).ToArray());
					ClearSelectionCommand.Execute(null);
				},
				() =>
					IsProcessingInput &&
					_emailService.CanSend &&
					SelectedFiles.All(x => x.IndexedType.GetInfo().IsSendable));


		public IRelayCommand EmailDataCommand =>
			AddAsyncCommand(
				async () =>
				{
					ShowBusy = true;
					// The archive is written to a fixed file name under the temporary root, so
					// each run replaces the previous archive.
					var temporaryArchiveFilename = IO.Path.Combine(
						_applicationInfoService.TemporaryRoot, AppResources.TalriZaArchiveFile);

					// The current folder is passed together with the selected paths.
					await _archiveService.GenerateArchive(
						_indexedRelativePath, SelectedFiles.Select(x => x.IndexedRelativePath),
						temporaryArchiveFilename);

					ShowBusy = false;
					// Selection is cleared before the draft opens, so the rows are already reset
					// while the user writes the mail.
					ClearSelectionCommand.Execute(null);

					await _emailService.ShowDraft(
						AppResources.TalriZaArchive,
						new List<string> { temporaryArchiveFilename });
				},
				() =>
					IsProcessingInput &&
					_emailService.CanSend &&
					SelectedFiles.All(x => x.IndexedType.GetInfo().IsArchiveable));

		public IRelayCommand EmailReportCommand =>
			AddAsyncCommand(
				async () =>
				{
					ShowBusy = true;
					// Same flow as the archive email, but it produces a report from the selected
					// paths and is gated on the reportable flag.
					var temporaryReportFilename = IO.Path.Combine(
						_applicationInfoService.TemporaryRoot, AppResources.TalriZaReportFile);

					await _reportService.GenerateReport(
						SelectedFiles.Select(x => x.IndexedRelativePath),
						temporaryReportFilename);

					ShowBusy = false;
					ClearSelectionCommand.Execute(null);

					await _emailService.ShowDraft(
						AppResources.TalriZaReport,
						new List<string> { temporaryReportFilename });
				},
				() =>
					IsProcessingInput &&
					_emailService.CanSend &&
					SelectedFiles.All(x => x.IndexedType.GetInfo().IsReportable));


		/// <summary>
		/// Builds a new list on each read, so callers get a snapshot of all rows across the groups.
		/// </summary>
		public IReadOnlyList<FileItem> FlatFiles =>
			Files.SelectMany(x => x).ToList().AsReadOnly();

		public IRelayCommand GeneratePDFCommand =>
			AddAsyncCommand(
				async () =>
				{
					ShowBusy = true;
					// The report is written to a temporary PDF. That file then becomes the single
					// source of a Save operation.
					var temporaryReportFilename = IO.Path.Combine(
						_applicationInfoService.TemporaryRoot, "Report.pdf");

					await _reportService.GenerateReport(
						SelectedFiles.Select(x => x.IndexedRelativePath),
						temporaryReportFilename);

					ShowBusy = false;

					_fileOperationService.Paths.Clear();
					_fileOperationService.Paths.Add(temporaryReportFilename);
					// The source path is already absolute, so the root is empty. The default name,
					// description and ".pdf" extension are pre-filled, and OpenAfterSave makes
					// SaveHereCommand send an open message afterwards.
					_fileOperationService.PathRoot = "";
					_fileOperationService.SaveToDescription = AppResources.ReportName;
					_fileOperationService.SaveToFilename = AppResources.Report;
					_fileOperationService.OpenAfterSave = true;
					_fileOperationService.SaveToExtension = ".pdf";

					// Opens a modal Save picker at the current folder; SaveHereCommand in that
					// picker finishes the operation.
					var navigation = new FreshNavigationContainer<FilesPageModel, FilesPageModelParameter>(
						FreshIOC.Container.Resolve<FilesPageModel>(),
						ColorHelper.GaltadexOrange,
						new FilesPageModelParameter(_indexedRelativePath, FileAction.Save, pathHistoryRoot: _pathHistoryRoot),
						$"Save");
					await CoreMethods.PushNewNavigationServiceModal(navigation);

					UpdateFileAction();
					UpdateSelected();
				},
				() =>
					IsProcessingInput &&
						SelectedFiles.All(x => x.IndexedType.GetInfo().IsReportable)
			);


		/// <summary>
		/// True for the six listed actions and false for None and Delete. While it is true, the
		/// selection commands are disabled.
		/// </summary>
		public bool HasFileAction => _action == FileAction.Copy ||
									 _action == FileAction.Move ||
									 _action == FileAction.Save ||
									 _action == FileAction.Download ||
									 _action == FileAction.Create ||
									 _action == FileAction.SelectFile;

		public bool HasSelected => SelectedCount > 0;

		public bool IsCopying => _action == FileAction.Copy;

		public bool IsDownloading => _action == FileAction.Download;

		public bool IsMoving => _action == FileAction.Move;

		public bool IsNewFile => _action == FileAction.Create;

		public bool IsSaving => _action == FileAction.Save;

		public bool IsSelectable
		{
			// Derived: selection mode is on when any row has its checkbox shown.
			get => FlatFiles.Where(x => x.IsCheckable).Any();
			set
			{
				// In an empty folder Iterate touches nothing, so setting true leaves the getter
				// false and only the notifications fire.
				if (IsSelectable == value)
				{
					return;
				}

				FlatFiles.Iterate(
					x =>
					{
						x.IsCheckable = value;
						// Every row is unselected on both entry and exit. Each change calls back
						// into the page model.
						x.Selected = false;
					});

				UpdateSelected();

				RaisePropertyChanged(() => ClearSelectionCommand);
				RaisePropertyChanged(() => EmailCommand);
				RaisePropertyChanged(() => SelectAllCommand);
				RaisePropertyChanged(() => SelectCommand);
				RaisePropertyChanged(() => SingleItemSelectCommand);
				RaisePropertyChanged(() => IsSelectable);
			}
		}

		/// <summary>
		/// Same as CopyCommand, except the modal picker opens in Move mode.
		/// </summary>
		public IRelayCommand MoveCommand =>
			AddAsyncCommand(
				async () =>
				{
					_fileOperationService.Paths.Clear();
					foreach (var item in SelectedFiles)
					{
						if (item.Selected)
						{
							_fileOperationService.Paths.Add(item.IndexedRelativePath);
						}
					}

					_fileOperationService.PathRoot = _indexedRelativePath;
					_fileOperationService.CurrentPath = _indexedRelativePath;

					var navigation = new FreshNavigationContainer<FilesPageModel, FilesPageModelParameter>(
						FreshIOC.Container.Resolve<FilesPageModel>(),
						ColorHelper.GaltadexOrange,
						new FilesPageModelParameter(_indexedRelativePath, FileAction.Move, buildPathHistory: true, pathHistoryRoot: _pathHistoryRoot),
						$"CopyMove");
					await CoreMethods.PushNewNavigationServiceModal(navigation);

					UpdateFileAction();
					UpdateSelected();
				},
				() => IsProcessingInput && HasSelected);

		/// <summary>
		/// Moves the recorded paths into the service's CurrentPath, the folder shown in the picker,
		/// then notifies other pages and closes the modal.
		/// </summary>
		public IRelayCommand MoveHereCommand =>
			AddAsyncCommand(
				async () =>
				{
					await _fileOperationService.ExecuteAction(FileAction.Move);
					MessagingCenterHelper.Send(this, "CopyMoveCompleteMessage");
					await CoreMethods.PopModalNavigationService();
				},
				() => IsProcessingInput);

		public IRelayCommand NewCommand =>
			AddAsyncCommand(
				async () =>
				{
					// Opens the new-item popup for this folder, limited to the allowed import
					// types.
					await CoreMethods.PopupPageModel<FilePopupPageModel, FilePopupPageModelParameter>(
						new FilePopupPageModelParameter(_indexedRelativePath, _allowableImported));
				},
				() => IsProcessingInput);

		public IRelayCommand RenameCommand =>
			AddAsyncCommand(
				async () =>
				{
					// Indexing [0] relies on the guard below, which enables the command only when
					// exactly one row is selected.
					var selected = SelectedFiles[0];
					var navigation = new FreshNavigationContainer<RenameItemPageModel, RenameItemPageModelParameter>(
						FreshIOC.Container.Resolve<RenameItemPageModel>(),
						ColorHelper.GaltadexOrange,
						new RenameItemPageModelParameter(selected.IndexedRelativePath),
						$"Rename");
					await CoreMethods.PushNewNavigationServiceModal(navigation);

					UpdateFileAction();
					UpdateSelected();
				},
				() => IsProcessingInput && SelectedCount==1);

		public IRelayCommand SaveHereCommand =>
			AddAsyncCommand(
				async () =>
				{
					var saveIt = true;
					// The user is asked before an existing file is replaced; answering No skips
					// the save entirely.
					if (_fileOperationService.SaveWillOverwrite)
					{
						saveIt = await CoreMethods.DisplayAlert(AppResources.Overwrite, AppResources.OverwriteExistingFile, AppResources.Yes, AppResources.No);
					}

					if (saveIt)
					{
						await _fileOperationService.ExecuteAction(FileAction.Save);
						// For example, CurrentPath "Jobs", name "Report" and extension ".pdf" give
						// "Jobs/Report.pdf" on a '/' platform.
						var openFileName = IO.Path.Combine(_fileOperationService.CurrentPath, _fileOperationService.SaveToFilename + _fileOperationService.SaveToExtension);
						// The modal is closed before the messages are sent, so the receivers run
						// on the page underneath.
						await CoreMethods.PopModalNavigationService();
						MessagingCenterHelper.Send(this, "FileSavedMessage", openFileName);
						if (_fileOperationService.OpenAfterSave)
						{
							MessagingCenterHelper.Send(this, "OpenItemMessage", new OpenItemMessageParams(openFileName));
						}
					}
				},
				() => IsProcessingInput && !SaveToFilenameInvalid);


		public string SaveToDescription => _fileOperationService.SaveToDescription;

		public bool SaveToFilenameInvalid
		{
			get
			{
				// The trimmed name must be non-empty and unchanged by MakeValidFileName. Null,
				// blank, or anything that function alters is rejected.
				var s = SaveToFilename?.Trim();

				return string.IsNullOrEmpty(s) || s != PathHelper.MakeValidFileName(s);
			}
		}

		public string SaveToFilename
		{
			// The name lives in the shared file operation service, which is where
			// ExecuteAction(Save) and SaveHereCommand read it.
			get => _fileOperationService.SaveToFilename;
			set
			{
				if (string.Equals(SaveToFilename, value, StringComparison.CurrentCulture))
				{
					return;
				}

				_fileOperationService.SaveToFilename = value;
				// The filename change also re-announces the validity flag and SaveHereCommand, so
				// the Save button's state updates.
				RaisePropertyChanged(() => SaveToFilenameInvalid);
				RaisePropertyChanged(() => SaveHereCommand);
				RaisePropertyChanged(() => SaveToFilename);
			}
		}

		public IRelayCommand SelectAllCommand =>
			AddCommand(
				() =>
				{
					// Enters selection mode and checks every row in one pass.
					FlatFiles.Iterate(
						x =>
						{
							x.IsCheckable = true;
							x.Selected = true;
						});

					UpdateSelected();
				},
				() => IsProcessingInput && !HasFileAction);


		public IRelayCommand SelectCommand =>
			AddCommand(
				() =>
				{
					IsSelectable = true;
				},
				() => IsProcessingInput && !IsSelectable && !HasFileAction);

		/// <summary>
		/// Recomputed on every read from the current groups.
		/// </summary>
		public IReadOnlyList<FileItem> SelectedFiles =>
			Files.SelectMany(x => x).
				Where(x => x.Selected).
				ToList().
				AsReadOnly();

		public FileItem SelectedFileItem
		{
			get => _selectedFileItem;
			set
			{
				if (Equals(_selectedFileItem,value))
				{
					return;
				}
				_selectedFileItem = value;
				RaisePropertyChanged(() => SelectedFileItem);
				// Only a non-null value starts the tap handling; that handler later sets the value
				// back to null.
				if (_selectedFileItem != null)
				{
					FileItemSelectedCommand.Execute(value);
				}
			}
		}

		public int SelectedCount => SelectedFiles.Count;

		public string SelectedItems
		{
			get
			{
				// For example, 0 gives "", 1 gives the singular resource, and 3 formats XItems
				// with 3.
				var count = SelectedCount;
				if (count == 0)
				{
					return "";
				}

				if (count == 1)
				{
					return AppResources.OneItem;
				}

				return string.Format(AppResources.XItems, count);
			}
		}

		public IRelayCommand<FileItem> SingleItemSelectCommand =>
			AddCommand<FileItem>(
				item =>
				{
					// Order matters: entering selection mode clears every Selected flag, so this
					// row has to be selected afterwards.
					IsSelectable = true;
					item.Selected = true;
				},
				item => !IsSelectable && !HasFileAction);

		public string Title
		{
			get
			{
				// An explicit title wins. Otherwise the last path segment is used, so "Jobs/Site
				// A" gives "Site A"; a null or empty path gives "".
				if (!string.IsNullOrEmpty(_title))
				{
					return _title;
				}
				if (string.IsNullOrEmpty(_indexedRelativePath))
				{
					return "";
				}

				return IO.Path.GetFileName(_indexedRelativePath);
			}
		}

		/// <summary>
		/// Private, and set only from Init. It re-announces every property that derives from the
		/// action.
		/// </summary>
		private FileAction FileAction
		{
			get => _action;
			set
			{
				if (_action == value)
				{
					return;
				}

				_action = value;
				RaisePropertyChanged(() => HasFileAction);
				RaisePropertyChanged(() => ClearSelectionCommand);
				RaisePropertyChanged(() => EmailCommand);
				RaisePropertyChanged(() => SelectAllCommand);
				RaisePropertyChanged(() => SelectCommand);
				RaisePropertyChanged(() => SingleItemSelectCommand);
				RaisePropertyChanged(() => IsCopying);
				RaisePropertyChanged(() => IsDownloading);
				RaisePropertyChanged(() => IsMoving);
				RaisePropertyChanged(() => IsNewFile);
				RaisePropertyChanged(() => IsSaving);
				RaisePropertyChanged(() => FileAction);
			}
		}

		public override void Init(FilesPageModelParameter parameter)
		{
			base.Init(parameter);

			_indexedRelativePath = parameter.IndexedRelativePath;
			_title = parameter.Title;
			_buildPathHistory = parameter.BuildPathHistory;
			_pathHistoryRoot = parameter.PathHistoryRoot;
			// UnionWith adds to the field initialisers' empty sets, so these sets are never null.
			if (parameter.AllowableImported!=null)
			{
				_allowableImported.UnionWith(parameter.AllowableImported);
			}

			if (parameter.InitialExpanded != null)
			{
				_initialExpanded.UnionWith(parameter.InitialExpanded);
			}

			if (parameter.FilteredTypes != null)
			{
				_filteredTypes.UnionWith(parameter.FilteredTypes);
			}
			else
			{
				foreach (IndexedType value in Enum.GetValues(typeof(IndexedType)))
				{
					_filteredTypes.Add(value);
				}
			}

			// Assigned last, through the property, so the action-dependent bindings are notified.
			FileAction = parameter.Action;
		}

		protected override async Task Activated()
		{
			await base.Activated();

			if (_indexedRelativePath != null)
			{
				SelectedFileItem = null;
				ShowBusyDelayed = true;
				try
				{
					// Making this the service's current folder is what lets the Here commands and
					// SaveWillOverwrite target the visible folder.
					_fileOperationService.CurrentPath = _indexedRelativePath;
					// GetFiles creates new FileItem objects, so the selection is captured first
					// and then restored afterwards by matching relative paths.
					var selected = SelectedFiles;

					await GetFiles();

					var selectedCount = 0;
					var files = FlatFiles;
					foreach (var item in files)
					{
						if (selected.FirstOrDefault(x => x.IndexedRelativePath == item.IndexedRelativePath) != null)
						{
							item.Selected = true;
							selectedCount++;
						}
					}

					// Checkboxes are shown on all rows only if at least one earlier selection
					// survived the reload, which keeps selection mode across a return to this
					// page.
					foreach (var item in files)
					{
						item.IsCheckable = selectedCount > 0;
					}
				}
				finally
				{
					ShowBusyDelayed = false;
				}
			}

			UpdateCloudActionCount();
			if (_cloudService.CloudActions != null)
			{
				// This handler is added on each activation and removed in Deactivated, so each
				// visible period holds one subscription.
				_cloudService.CloudActions.CollectionChanged += CloudActions_CollectionChanged;
			}

			UpdateFileAction();

			UpdateSelected();
		}

		protected override async Task Closed()
		{
			// Removes the two message subscriptions and the indexing registration made in Opened.
			MessagingCenterHelper.Unsubscribe(this, "CopyMoveCompleteMessage");
			MessagingCenterHelper.Unsubscribe<OpenItemMessageParams>(this, "OpenItemMessage");
			_indexingService.UnRegisterForUpdate(_indexingUpdateHandle);
			await base.Closed();
		}

		protected override async Task Deactivated()
		{
			if (_cloudService.CloudActions != null)
			{
				_cloudService.CloudActions.CollectionChanged -= CloudActions_CollectionChanged;
			}

			await base.Deactivated();
		}

		private void BuildNavigationHistory()
		{
			// Works only when this folder lies under the history root by ordinal prefix. One page
			// per ancestor is then inserted beneath this page.
			if (_indexedRelativePath.StartsWith(_pathHistoryRoot, StringComparison.Ordinal))
			{
				var parts = PathHelper.RelativePathTo(_pathHistoryRoot, _indexedRelativePath).
					Split(new [] { IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length > 0)
				{
					// If RelativePathTo gives "Site/Day1" for root "Jobs", pages for "Jobs" and
					// then "Jobs/Site" are inserted; the current page is the last segment and is
					// not pushed.
					var path = _pathHistoryRoot;
					for (var i = 0; i < parts.Length; i++)
					{
						CoreMethods.PushPageModelBefore<FilesPageModel, FilesPageModelParameter>(
							new FilesPageModelParameter(
								path,
								_action,
								false,
								null,
								_filteredTypes,
								null,
								_pathHistoryRoot,
								_allowableImported));
						// A separator is added only after a non-empty prefix, so an empty root
						// gives "Site" rather than a leading separator.
						if (!string.IsNullOrEmpty(path))
						{
							path += IO.Path.DirectorySeparatorChar;
						}

						path += parts[i];
					}
				}
			}
		}

		protected override async Task Opened()
		{
			await base.Opened();
			if (_buildPathHistory)
			{
				BuildNavigationHistory();
			}

			// Opening an item or finishing a copy or move ends selection mode on this page.
			MessagingCenterHelper.Subscribe<OpenItemMessageParams>(
				this,
				"OpenItemMessage",
				(s, info) =>
				{
					IsSelectable = false;
				});

			MessagingCenterHelper.Subscribe(
				this,
				"CopyMoveCompleteMessage",
				s =>
				{
					IsSelectable = false;
				});

			// Index changes under this folder reload the list through HandleIndexingUpdate.
			_indexingUpdateHandle = _indexingService.RegisterForUpdates(_indexedRelativePath, HandleIndexingUpdate);
		}

		private void ClearIfNoneSelected()
		{
			if (SelectedCount == 0)
			{
				// Called after every Selected change, so clearing the last checkbox returns the
				// page to normal browsing.
				ClearSelectionCommand.Execute(null);
			}
		}

		private void CloudActions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			UpdateCloudActionCount();
		}

		private async Task GetFiles()
		{
			// The index query runs on a worker thread; filtering, sorting and grouping run after
			// the await.
			var indexedList = await Task.Run(() => _indexingService.GetIndexed(_indexedRelativePath, false, false));

			indexedList.RemoveAll(x => !_filteredTypes.Contains(x.IndexedType));
			// Rows are ordered by their type's Order, then by the name without extension using
			// AlphanumComparator.
			var sorted = indexedList.OrderBy(o => o.IndexedType.GetInfo().Order).
				ThenBy(o => IO.Path.GetFileNameWithoutExtension(o.FilePath), new AlphanumComparator());
			var files = new List<FileGroup>();
			FileGroup groupItems = null;
			foreach (var indexed in sorted)
			{
				var info = indexed.IndexedType.GetInfo();

				// A new group starts whenever the type's Group differs from the previous row's.
				// Types that share a Group and sort next to each other merge, and the group takes
				// its label and type from its first row.
				if (groupItems == null || groupItems.IndexedType.GetInfo().Group != indexed.IndexedType.GetInfo().Group)
				{
					// A group keeps its fold state across reloads when an existing group has the
					// same type. A new group starts expanded unless its first row is a
					// MessageIndexed.
					var oldGroup = Files.FirstOrDefault(x => x.IndexedType == indexed.IndexedType);
					groupItems = new FileGroup
					{
						Text = AppResources.ResourceManager.GetString(info.Resource),
						IndexedType = indexed.IndexedType,
						Expanded =
							oldGroup?.Expanded ?? !(indexed is MessageIndexed)
					};
					files.Add(groupItems);
				}

				var item = new FileItem(this)
				{
					IndexedItem = indexed,
					Text = IO.Path.GetFileNameWithoutExtension(indexed.FilePath),
					Icon = info.Icon,
					IndexedType = indexed.IndexedType,
					IndexedRelativePath = indexed.FilePath
				};

				groupItems.Add(item);
			}

			files.Sort((a, b)=> a.IndexedType.GetInfo().Order.CompareTo(b.IndexedType.GetInfo().Order) );

			// The existing bound collection is refilled, so the view keeps its binding to Files.
			Files.Reset(files);
		}

		private async void HandleIndexingUpdate()
		{
			// Visibility is sampled once. If the flag turned the busy indicator on, the same
			// captured value turns it off, even if visibility changes during the reload.
			var isVisible = IsProcessingInput;
			if (isVisible)
			{
				ShowBusyDelayed = true;
			}

			await GetFiles();

			if (isVisible)
			{
				ShowBusyDelayed = false;
			}
		}





		private void UpdateCloudActionCount()
		{
			// A null list makes the lifted comparison false, so the badge becomes "".
			if (_cloudService.CloudActions?.Count > 0)
			{
				CloudActionCount = _cloudService.CloudActions.Count.ToString();
			}
			else
			{
				CloudActionCount = "";
			}
		}

		private void UpdateFileAction()
		{
			RaisePropertyChanged(() => FileAction);
			RaisePropertyChanged(() => HasFileAction);
			RaisePropertyChanged(() => IsMoving);
			RaisePropertyChanged(() => IsCopying);
		}

		private void UpdateSelected()
		{
			// Called from each FileItem whenever its Selected flag changes, so the counts and
			// selection commands stay current.
			ClearSelectionCommand.RaiseCanExecuteChanged();
			SelectCommand.RaiseCanExecuteChanged();
			RaisePropertyChanged(() => SelectedFiles);
			RaisePropertyChanged(() => SelectedCount);
			RaisePropertyChanged(() => SelectedItems);
			RaisePropertyChanged(() => HasSelected);
			RaisePropertyChanged(() => IsSelectable);
		}

		/// <summary>
		/// One header section of the list: the rows of one or more adjacent types, with a label and
		/// an Expanded flag that GetFiles carries over between reloads.
		/// </summary>
		public class FileGroup : ObservableCollectionFast<FileItem>, IFoldableListViewExpandState
		{
			private IndexedType _indexedType;
			private string _text;
			private bool _expanded;

			public IndexedType IndexedType
			{
				get => _indexedType;
				set
				{
					if (_indexedType == value)
					{
						return;
					}

					_indexedType = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(IndexedType)));
				}
			}

			public string Text
			{
				get => _text;
				set
				{
					if (string.Equals(_text, value, StringComparison.CurrentCulture))
					{
						return;
					}

					_text = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(Text)));
				}
			}

			public bool Expanded
			{
				get => _expanded;
				set
				{
					if (_expanded == value)
					{
						return;
					}

					_expanded = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(Expanded)));
				}
			}

			public FileGroup()
			{
			}
		}

		/// <summary>
		/// One row. It holds a back reference to its page model so that selection changes update
		/// the page's counts and selection mode.
		/// </summary>
		public class FileItem : INotifyPropertyChanged
		{
			public const int MaxLabels = 5;

			private readonly FilesPageModel _pageModel;
			private bool _selected;
			private List<MaxLabels>  _labels = new List<MaxLabels>();
			private BaseIndexed _indexedItem;
			private string _icon;
			private string _indexedRelativePath;
			private IndexedType _indexedType;
			private bool _isCheckable;
			private string _text;

			public FileItem(FilesPageModel pageModel)
			{
				_pageModel = pageModel;
				// Every row starts with five empty, disabled label slots.
				for (var i = 0; i < MaxLabels; i++)
				{
					Labels.Add(new MaxLabels());
				}
			}

			public BaseIndexed IndexedItem
			{
				get => _indexedItem;
				set
				{
					if (Equals(_indexedItem,value))
					{
						return;
					}

					_indexedItem = value;
					OnPropertyChanged(nameof(IndexedItem));
				}
			}

			public bool HasLabels
			{
				get
				{
					foreach (var item in Labels)
					{
						if (item != null && item.Enabled)
						{
							return true;
						}
					}

					return false;
				}
			}

			/// <summary>
			/// For example, two enabled labels give 50 + 2 × 20 = 90.
			/// </summary>
			public double Height => 50 + LabelCount* 20;

			public string Icon
			{
				get => _icon;
				set
				{
					if (string.Equals(_icon, value, StringComparison.CurrentCulture))
					{
						return;
					}

					_icon = value;
					OnPropertyChanged(nameof(Icon));
				}
			}

			public string IndexedRelativePath
			{
				get => _indexedRelativePath;
				set
				{
					if (string.Equals(_indexedRelativePath, value, StringComparison.CurrentCulture))
					{
						return;
					}

					_indexedRelativePath = value;
					OnPropertyChanged(nameof(IndexedRelativePath));
				}
			}

			public IndexedType IndexedType
			{
				get => _indexedType;
				set
				{
					if (_indexedType == value)
					{
						return;
					}

					_indexedType = value;
					OnPropertyChanged(nameof(IndexedType));
				}
			}

			public bool IsCheckable
			{
				get => _isCheckable;
				set
				{
					if (_isCheckable == value)
					{
						return;
					}

					_isCheckable = value;
					OnPropertyChanged(nameof(IsCheckable));
				}
			}

			public int LabelCount
			{
				get
				{
					var val = 0;
					foreach (var item in Labels)
					{
						if (item.Enabled)
						{
							++val;
						}
					}
					return val;
				}
			}

			public List<MaxLabels> Labels
			{
				get => _labels;
				set
				{
					if (Equals(_labels, value))
					{
						return;
					}

					_labels = value;
					// Replacing the list also re-announces the values derived from it.
					OnPropertyChanged(nameof(HasLabels));
					OnPropertyChanged(nameof(LabelCount));
					OnPropertyChanged(nameof(Height));
					OnPropertyChanged(nameof(Labels));
				}
			}

			public bool Selected
			{
				get
				{
					return _selected;
				}

				set
				{
					if (_selected == value)
					{
						return;
					}
					
					_selected = value;
					OnPropertyChanged(nameof(Selected));
					// Runs after the notification, so the page model's counts already see the new
					// value.
					_pageModel.ClearIfNoneSelected();
					_pageModel.UpdateSelected();
				}
			}

			public string Text
			{
				get => _text;
				set
				{
					if (string.Equals(_text, value, StringComparison.CurrentCulture))
					{
						return;
					}

					_text = value;
					OnPropertyChanged(nameof(Text));
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;

			public virtual void OnPropertyChanged(string propertyName)
			{
				var handler = PropertyChanged;

				handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// One label slot on a row. Only enabled slots count toward LabelCount and Height.
		/// </summary>
		public class MaxLabels
		{
			public bool Enabled { get; set; }
			public string Header { get; set; }
			public string Value { get; set; }
		}
	}
}
