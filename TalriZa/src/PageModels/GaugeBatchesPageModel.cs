using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.MVVM;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Lists the batches stored in a connected gauge and downloads the ones the user selects into a
    /// project folder. The gauge is put into batching mode while the page is open and taken out of
    /// it when the download is done or the page closes.
    /// </summary>
    public class GaugeBatchesPageModel : FreshBasePageModel<GaugeBatchesPageModelParameter>
    {
        private IIndexingService _indexingService;
        private ObservableCollectionFast<GaugeBatchItem> _batches = new ObservableCollectionFast<GaugeBatchItem>();
        private bool _batching;
        private bool _buildProjectPath;
        private IGauge _gauge;
        private Project _project;
        private string _projectRelativePath;

        public GaugeBatchesPageModel(IIndexingService indexingService)
        {
            _indexingService = indexingService;
        }

        public ObservableCollectionFast<GaugeBatchItem> Batches
        {
            get => _batches;
            set
            {
                if (Equals(_batches, value))
                {
                    return;
                }

                _batches = value;
                RaisePropertyChanged();
                UpdateSelected();
            }
        }

        public IRelayCommand CancelCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopModalNavigationService();
        }, () => IsProcessingInput);

        public IRelayCommand ClearSelectionCommand => AddCommand(() =>
        {
            Batches.Iterate(x => x.Selected = false);
        }, () => IsProcessingInput && HasSelected);

        /// <summary>
        /// Downloads the selected batches into the folder, then closes the download screens. The
        /// folder's batches page is told which batches arrived so it can reload and open their
        /// groups; when the download was started from the main menu, the main menu is also asked to
        /// open that folder.
        /// </summary>
        public IRelayCommand DownloadBatchesCommand => AddAsyncCommand(async () =>
        {
            var selected = Batches.Where(x => x.Selected).Select(x => x.Batch).ToList();
            var indexedRelativePath = Path.Combine(_project.GetIndexedRelativePath(_indexingService.IndexedRoot), _projectRelativePath);

            ShowBusy = true;
            try
            {
                await Task.Run(() => _gauge.DownloadBatchesTo(selected, _project, _projectRelativePath));
                await EndBatching();
            }
            catch (Exception ex)
            {
                ShowBusy = false;
                await CoreMethods.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
                return;
            }
            finally
            {
                ShowBusy = false;
            }

            await CoreMethods.PopModalNavigationService();

            MessagingCenterHelper.Send(this, "BatchesDownloadedMessage", new DownloadBatchesDetails
            {
                IndexedRelaltivePath = indexedRelativePath,
                Batches = selected
            });

            if (_buildProjectPath)
            {
                MessagingCenterHelper.Send(this, "BuildProjectPathMessage", new NavigationPathDetails
                {
                    IndexedRelaltivePath = indexedRelativePath,
                    ExpandTypes = new HashSet<IndexedType>(selected.Select(x => x.IndexedType))
                });
            }
        }, () => IsProcessingInput && HasSelected);

        public bool HasSelected => SelectedCount > 0;

        public IRelayCommand SelectAllCommand => AddCommand(() =>
        {
            Batches.Iterate(x => x.Selected = true);
        }, () => IsProcessingInput && Batches.Count > 0);

        public int SelectedCount => Batches.Count(x => x.Selected);

        /// <summary>
        /// Always reads null, so tapping the same row again toggles it again.
        /// </summary>
        public GaugeBatchItem SelectedItem
        {
            get => null;
            set
            {
                if (value == null)
                {
                    return;
                }

                value.Selected = !value.Selected;
                RaisePropertyChanged();
            }
        }

        public string SelectedItems
        {
            get
            {
                var count = SelectedCount;
                if (count == 0)
                {
                    return "";
                }

                return count == 1 ? AppResources.OneItem : string.Format(AppResources.XItems, count);
            }
        }

        public string Title => AppResources.DownloadBatches;

        public override void Init(GaugeBatchesPageModelParameter parameter)
        {
            base.Init(parameter);

            _project = parameter.Project;
            _projectRelativePath = parameter.ProjectRelativePath ?? "";
            _gauge = parameter.Gauge;
            _buildProjectPath = parameter.BuildProjectPath;
        }

        /// <summary>
        /// Leaving without downloading (Cancel or back) still takes the gauge out of batching mode.
        /// </summary>
        protected override async Task Closed()
        {
            await EndBatching();
            await base.Closed();
        }

        /// <summary>
        /// Reads the gauge's batch list off the UI thread. A gauge that cannot be read shows the
        /// error and leaves an empty list.
        /// </summary>
        protected override async Task Opened()
        {
            await base.Opened();

            ShowBusy = true;
            try
            {
                var batches = await Task.Run(() =>
                {
                    _gauge.StartBatching();
                    _batching = true;
                    return _gauge.GetBatches();
                });

                Batches.Reset(batches.Select(x => new GaugeBatchItem(this, x)));
                UpdateSelected();
            }
            catch (Exception ex)
            {
                ShowBusy = false;
                await CoreMethods.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
            }
            finally
            {
                ShowBusy = false;
            }
        }

        private async Task EndBatching()
        {
            if (_batching)
            {
                _batching = false;
                await Task.Run(() => _gauge.EndBatching());
            }
        }

        private void UpdateSelected()
        {
            RaisePropertyChanged(nameof(SelectedCount));
            RaisePropertyChanged(nameof(HasSelected));
            RaisePropertyChanged(nameof(SelectedItems));
            ClearSelectionCommand.RaiseCanExecuteChanged();
            SelectAllCommand.RaiseCanExecuteChanged();
            DownloadBatchesCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// One batch stored in the gauge, with the selection the user has made.
        /// </summary>
        public class GaugeBatchItem : INotifyPropertyChanged
        {
            private GaugeBatchesPageModel _pageModel;
            private bool _selected;

            public GaugeBatchItem(GaugeBatchesPageModel pageModel, IGaugeBatch batch)
            {
                _pageModel = pageModel;
                Batch = batch;
            }

            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            public IGaugeBatch Batch { get; }

            public string Icon => Batch.Icon;

            public string Name => Batch.Name;

            public bool Selected
            {
                get => _selected;
                set
                {
                    if (_selected == value)
                    {
                        return;
                    }

                    _selected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
                    _pageModel.UpdateSelected();
                }
            }
        }
    }

    public class GaugeBatchesPageModelParameter
    {
        /// <summary>
        /// The folder the batches go in (project and path relative to it) and the gauge they come
        /// from. buildProjectPath is true when the download screens were opened from the main menu:
        /// once they close, the main menu opens the folder the batches went into.
        /// </summary>
        public GaugeBatchesPageModelParameter(Project project, string projectRelativePath, IGauge gauge, bool buildProjectPath)
        {
            Project = project;
            ProjectRelativePath = projectRelativePath;
            Gauge = gauge;
            BuildProjectPath = buildProjectPath;
        }

        public bool BuildProjectPath { get; }

        public IGauge Gauge { get; }

        public Project Project { get; }

        public string ProjectRelativePath { get; }
    }
}
