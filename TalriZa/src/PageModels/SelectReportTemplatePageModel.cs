/*
 * Shows a sorted list of report templates that are marked compatible, and opens the report editor
 * for the chosen one. Activated clears the selection and reloads the list in the background, with
 * a delayed busy indicator. Setting SelectedReportTemplateItem to an item runs
 * ReportTemplateItemSelectedCommand. That command loads the full template off the UI thread and
 * closes this popup. It then pushes a tab container with the viewer, details and preview page
 * models, passing the stored project, folder and new report with IsNew true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.MVVM;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class SelectReportTemplatePageModel : FreshBasePageModel<SelectReportTemplatePageModelParameter>
    {
        readonly IReportTemplateService _reportTemplateService;
        Project _project;
        string _projectRelativePath;
        ObservableCollectionFast<ReportTemplateItem> _reportTemplates = new ObservableCollectionFast<ReportTemplateItem>();
        ReportTemplateItem _selectedReportTemplateItem;

        public SelectReportTemplatePageModel(IReportTemplateService reportTemplateService)
        {
            _reportTemplateService = reportTemplateService;
        }

        /// <summary>
        /// The delegate given as the second argument returns IsProcessingInput for any item.
        /// </summary>
        public IRelayCommand<ReportTemplateItem> ReportTemplateItemSelectedCommand => AddAsyncCommand<ReportTemplateItem>
        (
            async reporttemplateitem =>
            {
                ShowBusy = true;
                // Task.Run keeps the template load off the UI thread.
                var report = await Task.Run(() => _reportTemplateService.GetReportTemplate(reporttemplateitem.ReportTemplate));

                // This page is dismissed as a popup before the editor is pushed as a new modal
                // navigation stack.
                await CoreMethods.PopPopup();

                var viewer = FreshIOC.Container.Resolve<ReportTemplateViewerPageModel>();
                var details = FreshIOC.Container.Resolve<ReportDetailsPageModel>();
                var preview = FreshIOC.Container.Resolve<ReportPreviewPageModel>();

                // Tab index 0 opens the viewer first. The final true marks the report as new, so
                // the viewer fills in the field initial values.
                var page = new FreshTabNavigationContainer<ReportTemplateViewerPageModel, ReportTemplateViewerPageModelParameter>(
                    viewer,
                    new List<FreshBasePageModel<ReportTemplateViewerPageModelParameter>> { details, preview }.ToArray(),
                    0,
                    ColorHelper.GaltadexOrange,
                    new ReportTemplateViewerPageModelParameter(_project, _projectRelativePath, report, true),
                    "ReportTemplate");
                await CoreMethods.PushNewNavigationServiceModal(page);

                ShowBusy = false;
            },
            reporttemplateitem => IsProcessingInput
        );

        public ObservableCollectionFast<ReportTemplateItem> ReportTemplates
        {
            get => _reportTemplates;
            set
            {
                // Equals here compares collection references, so only a different collection
                // instance raises a change.
                if (Equals(_reportTemplates, value))
                    return;

                _reportTemplates = value;
                RaisePropertyChanged(nameof(ReportTemplates));
            }
        }

        public ReportTemplateItem SelectedReportTemplateItem
        {
            get => _selectedReportTemplateItem;
            set
            {
                if (Equals(_selectedReportTemplateItem, value))
                    return;

                _selectedReportTemplateItem = value;
                RaisePropertyChanged(nameof(SelectedReportTemplateItem));

                // Selecting an item acts as a tap. Setting null, as Activated does, only clears
                // the selection.
                if (_selectedReportTemplateItem != null)
                    ReportTemplateItemSelectedCommand.Execute(value);
            }
        }

        public override void Init(SelectReportTemplatePageModelParameter parameter)
        {
            base.Init(parameter);
            _project = parameter.Project;
            _projectRelativePath = parameter.ProjectRelativePath;
        }

        protected async override Task Activated()
        {
            await base.Activated();

            // The finally block turns the delayed busy indicator off even if loading the templates
            // throws.
            ShowBusyDelayed = true;
            try
            {
                // Clearing the selection first means picking the same template again after
                // returning still counts as a change, so the command runs again.
                SelectedReportTemplateItem = null;

                await GetReportTemplates();
            }
            finally
            {
                ShowBusyDelayed = false;
            }
        }

        async Task GetReportTemplates()
        {
            var templates = await Task.Run(() => _reportTemplateService.GetReportTemplates());

            var items = new List<ReportTemplateItem>();
            // Templates whose IsCompatible is false are never listed.
            foreach (var template in templates.Where(x => x.IsCompatible))
            {
                items.Add(new ReportTemplateItem
                {
                    ReportTemplate = template,
                    Text = template.Name,
                    ImageSource = "reporttemplates.png",
                    FilePath = template.FilePath
                });
            }

            // String.Compare is culture-sensitive, so templates are ordered by their display name
            // as the current culture sorts text.
            items.Sort((a, b) => String.Compare(a.Text, b.Text));
            ReportTemplates.Reset(items);
        }

        /// <summary>
        /// Bindable row for one template. Each setter raises PropertyChanged only when the value
        /// actually differs.
        /// </summary>
        public class ReportTemplateItem : INotifyPropertyChanged
        {
            string _filePath;
            string _imageSource;
            ReportTemplateIndexed _reportTemplate;
            string _text;

            public string FilePath
            {
                get => _filePath;
                set
                {
                    if (String.Equals(_filePath, value))
                        return;

                    _filePath = value;
                    OnPropertyChanged(nameof(FilePath));
                }
            }

            public string ImageSource
            {
                get => _imageSource;
                set
                {
                    if (String.Equals(_imageSource, value))
                        return;

                    _imageSource = value;
                    OnPropertyChanged(nameof(ImageSource));
                }
            }

            public ReportTemplateIndexed ReportTemplate
            {
                get => _reportTemplate;
                set
                {
                    if (Equals(_reportTemplate, value))
                        return;

                    _reportTemplate = value;
                    OnPropertyChanged(nameof(ReportTemplate));
                }
            }

            public string Text
            {
                get => _text;
                set
                {
                    if (String.Equals(_text, value))
                        return;

                    _text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }

            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler propertyChanged = PropertyChanged;
                if (propertyChanged != null)
                    propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
