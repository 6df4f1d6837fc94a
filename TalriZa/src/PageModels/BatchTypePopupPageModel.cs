using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Popup listing the live batch types a gauge supports, opened when there is more than one.
    /// Picking a type closes the popup and opens that type's new-batch page for the gauge.
    /// </summary>
    public class BatchTypePopupPageModel : FreshBasePageModel<BatchTypePopupPageModelParameter>
    {
        private IModelService _modelService;
        private ObservableCollection<BatchTypeItem> _batchTypes = new ObservableCollection<BatchTypeItem>();
        private IGauge _gauge;
        private bool _newNavigation;
        private Project _project;
        private string _projectRelativePath;

        public BatchTypePopupPageModel(IModelService modelService)
        {
            _modelService = modelService;
        }

        public ObservableCollection<BatchTypeItem> BatchTypes
        {
            get => _batchTypes;
            set
            {
                if (Equals(_batchTypes, value))
                {
                    return;
                }

                _batchTypes = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The creator opens in a modal stack of its own when the popup was opened from another
        /// popup, and is pushed onto the page under the popup otherwise (the batches page that
        /// opened it). A type with no registered screens opens nothing.
        /// </summary>
        public IRelayCommand<BatchTypeItem> BatchTypeSelectedCommand => AddAsyncCommand<BatchTypeItem>(async item =>
        {
            await CoreMethods.PopPopup();

            BatchGui batchGui = _modelService.GetBatchGui(item.BatchType);
            if (batchGui == null)
            {
                return;
            }

            if (_newNavigation)
            {
                IFreshNavigationService navigationService = batchGui.GetCreator(_project, _projectRelativePath, _gauge);
                if (navigationService != null)
                {
                    await CoreMethods.PushNewNavigationServiceModal(navigationService);
                }
            }
            else
            {
                await batchGui.AppendCreator(this, _project, _projectRelativePath, _gauge);
            }
        }, item => IsProcessingInput && item != null);

        /// <summary>
        /// Always reads null, so a row can be picked again; picking one runs
        /// BatchTypeSelectedCommand.
        /// </summary>
        public BatchTypeItem SelectedBatchTypeItem
        {
            get => null;
            set
            {
                if (value == null)
                {
                    return;
                }

                RaisePropertyChanged();
                BatchTypeSelectedCommand.Execute(value);
            }
        }

        public override void Init(BatchTypePopupPageModelParameter parameter)
        {
            base.Init(parameter);

            _project = parameter.Project;
            _projectRelativePath = parameter.ProjectRelativePath;
            _gauge = parameter.Gauge;
            _newNavigation = parameter.NewNavigation;

            foreach (var batchType in parameter.BatchTypes)
            {
                BatchTypes.Add(new BatchTypeItem
                {
                    BatchType = batchType,
                    Icon = _modelService.GetBatchIndexedType(batchType).GetInfo().Icon,
                    Text = _modelService.GetBatchDescription(batchType)
                });
            }
        }

        public class BatchTypeItem
        {
            public Type BatchType { get; set; }

            public string Icon { get; set; }

            public string Text { get; set; }
        }
    }

    public class BatchTypePopupPageModelParameter
    {
        /// <summary>
        /// The folder the new batch goes in (project and path relative to it), the gauge that
        /// takes the readings and the batch types to offer. newNavigation is true when the popup
        /// is opened from another popup, so the creator needs a modal stack of its own.
        /// </summary>
        public BatchTypePopupPageModelParameter(Project project, string projectRelativePath, IGauge gauge, IList<Type> batchTypes, bool newNavigation)
        {
            Project = project;
            ProjectRelativePath = projectRelativePath;
            Gauge = gauge;
            BatchTypes = batchTypes;
            NewNavigation = newNavigation;
        }

        public IList<Type> BatchTypes { get; }

        public IGauge Gauge { get; }

        public bool NewNavigation { get; }

        public Project Project { get; }

        public string ProjectRelativePath { get; }
    }
}
