/*
 * Lets the user choose which standard report outputs are enabled. Init adds one ReportItem for
 * each flag set in AvailableReportOutputs, in the fixed order Summary, Readings, Photos, Collects,
 * Map, and each item starts from its stored setting. Toggling an item changes only that item in
 * memory. OK writes every item's State to the matching ISettingsService property, closes the popup
 * and sends "SelectedReportOutputsMessage" with true. Cancel closes the popup and sends false,
 * leaving the settings as they were.
 */
using TalriZa.Helpers;
using TalriZa.Portable;
using Galtadex.Mobile;
using TalriZa.Services;
using System;
using System.ComponentModel;
using TalriZa.MVVM;
using TalriZa.Model;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Parameter for the Report Settings page
    /// </summary>
    public class ReportSettingsPageModelParameter
    {
        /// <summary>
        /// A flags value in which each set output becomes one row on the page.
        /// </summary>
        public ReportSettingsPageModelParameter(ReportOutputs availableReportOutputs)
        {
            AvailableReportOutputs = availableReportOutputs;
        }

        public ReportOutputs AvailableReportOutputs { get; }
    }

    /// <summary>
    /// View model for the Report Settings page
    /// </summary>
    public class ReportSettingsPageModel : FreshBasePageModel<ReportSettingsPageModelParameter>
    {
        private IModelService _modelService;
        private ISettingsService _settingsService;

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportSettingsPageModel(IModelService modelService, ISettingsService settingsService)
        {
            _modelService = modelService;
            _settingsService = settingsService;
        }

        public IRelayCommand CancelCommand
        {
            get
            {
                return AddAsyncCommand(
                    execute: async () =>
                    {
                        await CoreMethods.PopPopup();
                        // Nothing is written, so any toggles made on the page are dropped.
                        MessagingCenterHelper.Send<bool>(this, "SelectedReportOutputsMessage", false);
                    },
                    canExecute: () =>
                    {
                        return IsProcessingInput;
                    },
                    name: "CancelCommand"
                );
            }
        }

        public IRelayCommand OkCommand
        {
            get
            {
                return AddAsyncCommand(
                    execute: async () =>
                    {
                        // Each item holds a single flag set in Init, so exactly one of the
                        // single-output cases matches it.
                        foreach (var reportItem in Reports)
                        {
                            switch (reportItem.ReportOutput)
                            {
                                case ReportOutputs.Collects:
                                    _settingsService.StandardReportCollects = reportItem.State;
                                    break;
                                case ReportOutputs.Map:
                                    _settingsService.StandardReportMap = reportItem.State;
                                    break;
                                case ReportOutputs.Photos:
                                    _settingsService.StandardReportPhotos = reportItem.State;
                                    break;
                                case ReportOutputs.Readings:
                                    _settingsService.StandardReportReadings = reportItem.State;
                                    break;
                                case ReportOutputs.Summary:
                                    _settingsService.StandardReportSummary = reportItem.State;
                                    break;
                                // A combined Summary and Photos value lands here and saves
                                // nothing; Init never creates such an item.
                                case ReportOutputs.Summary | ReportOutputs.Photos:
                                    break;
                            }
                        }
                        // The settings are written before the popup closes and the message goes
                        // out, so they are already set when listeners get true.
                        await CoreMethods.PopPopup();
                        MessagingCenterHelper.Send<bool>(this, "SelectedReportOutputsMessage", true);
                    },
                    canExecute: () =>
                    {
                        return IsProcessingInput;
                    },
                    name: "OkCommand"
                );
            }
        }

        /// <summary>
        /// One row: its label, the output flag it controls and a toggle that raises PropertyChanged
        /// only when its value changes.
        /// </summary>
        public class ReportItem : INotifyPropertyChanged
        {

            private bool _state;

            public ReportItem(string reportText, bool state, ReportOutputs reportOutput)
            {
                ReportText = reportText;
                // Setting State in the constructor goes through OnPropertyChanged, but no handler
                // is attached yet, so nobody is notified.
                State = state;
                ReportOutput = reportOutput;
            }

            public bool State { get { return _state; } set { if (_state == value) return; _state = value; OnPropertyChanged("State"); } }
            public string ReportText { get; }
            public ReportOutputs ReportOutput { get; }

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                // Copying the handler to a local keeps it from turning null between the check and
                // the call.
                var h = PropertyChanged;
                if (h != null)
                {
                    h(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        
        }

        /// <summary>
        /// Starts empty, and Init adds to it in place, so the rows arrive through collection-change
        /// events rather than a property change.
        /// </summary>
        private ObservableCollectionFast<ReportItem> _reports = new ObservableCollectionFast<ReportItem>();

        public ObservableCollectionFast<ReportItem> Reports
        {
            get => _reports;
            set
            {
                if (object.Equals(_reports, value))
                    return;
                _reports = value;
                RaisePropertyChanged(nameof(Reports));
            }
        }

        public override void Init(ReportSettingsPageModelParameter parameter)
        {
            base.Init(parameter);

            // HasFlag is true when every bit of its argument is set: an input of Summary | Photos
            // yields a Summary row, then a Photos row.
            if (parameter.AvailableReportOutputs.HasFlag(ReportOutputs.Summary))
            {
                Reports.Add(new ReportItem(AppResources.Summary, _settingsService.StandardReportSummary, ReportOutputs.Summary));
            }
            if (parameter.AvailableReportOutputs.HasFlag(ReportOutputs.Readings))
            {
                Reports.Add(new ReportItem(AppResources.Readings, _settingsService.StandardReportReadings, ReportOutputs.Readings));
            }
            if (parameter.AvailableReportOutputs.HasFlag(ReportOutputs.Photos))
            {
                Reports.Add(new ReportItem(AppResources.Photos, _settingsService.StandardReportPhotos, ReportOutputs.Photos));
            }
            if (parameter.AvailableReportOutputs.HasFlag(ReportOutputs.Collects))
            {
                Reports.Add(new ReportItem(AppResources.Collects, _settingsService.StandardReportCollects, ReportOutputs.Collects));
            }
            if (parameter.AvailableReportOutputs.HasFlag(ReportOutputs.Map))
            {
                Reports.Add(new ReportItem(AppResources.Map, _settingsService.StandardReportMap, ReportOutputs.Map));
            }
        }
    }
}
