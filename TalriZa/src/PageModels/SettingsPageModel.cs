using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Portable;
using TalriZa.Services;
using System;
using System.Threading.Tasks;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Settings page model.
    /// </summary>
    public class SettingsPageModel : FreshBasePageModel<SettingsPageModelParameter>
    {
        /// <summary>
        /// Each service is held only to read or pass on settings; none of them is owned or disposed
        /// by this page model.
        /// </summary>
        ICloudService _cloudService;
        IModelService _modelService;
        ISettingsService _settingsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TalriZa.PageModels.SettingsPageModel"/> class.
        /// </summary>
        public SettingsPageModel(IModelService modelService, ISettingsService settingsService, ICloudService cloudService)
        {
            // The services arrive by constructor injection, and every property reads through them
            // on each access instead of caching values.
            _modelService = modelService;
            _settingsService = settingsService;
            _cloudService = cloudService;
        }

        /// <summary>
        /// Gets the about command.
        /// </summary>
        /// <value>The about command.</value>
        public IRelayCommand AboutCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<AboutPageModel, AboutPageModelParameter>(new AboutPageModelParameter()), () => IsProcessingInput);

        /// <summary>
        /// Gets the adhesion unit.
        /// </summary>
        /// <value>The adhesion unit.</value>
        public string AdhesionUnit => _modelService.Units.AdhesionUnits.DisplayUnit.LongName;

        /// <summary>
        /// Gets the adhesion units command.
        /// </summary>
        /// <value>The adhesion units command.</value>
        public IRelayCommand AdhesionUnitsCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<UnitSelectionPageModel, UnitSelectionPageModelParameter>(new UnitSelectionPageModelParameter(_modelService.Units.AdhesionUnits, AppResources.Adhesion)), () => IsProcessingInput);

        /// <summary>
        /// Gets the automatic synchronise command.
        /// </summary>
        /// <value>The automatic synchronise command.</value>
        public IRelayCommand AutomaticSynchroniseCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<CloudSynchronizePageModel, CloudSynchronizePageModelParameter>(new CloudSynchronizePageModelParameter()), () => IsProcessingInput);

        /// <summary>
        /// Gets the automatic synchronise time.
        /// </summary>
        /// <value>The automatic synchronise time.</value>
        public string AutomaticSynchroniseTime => _settingsService.CloudSyncMinutes == 0 ? AppResources.Disabled : string.Format(AppResources.XMinutes, _settingsService.CloudSyncMinutes);

        /// <summary>
        /// Gets the cloud provider.
        /// </summary>
        /// <value>The cloud provider.</value>
        public string CloudProvider => _cloudService.GetProviders().Find(x => x.GetType().Name == _settingsService.CloudProvider)?.Description ?? AppResources.None;

        /// <summary>
        /// Gets the cloud provider command.
        /// </summary>
        /// <value>The cloud provider command.</value>
        public IRelayCommand CloudProviderCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<CloudProvidersPageModel, CloudProvidersPageModelParameter>(new CloudProvidersPageModelParameter()), () => IsProcessingInput);

        /// <summary>
        /// Gets the concrete moisture unit.
        /// </summary>
        /// <value>The concrete moisture unit.</value>
        public string ConcreteMoistureUnit => _modelService.Units.ConcreteMoistureUnits.DisplayUnit.LongName;

        /// <summary>
        /// Gets the concrete moistures command.
        /// </summary>
        /// <value>The concrete moistures command.</value>
        public IRelayCommand ConcreteMoisturesCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<UnitSelectionPageModel, UnitSelectionPageModelParameter>(new UnitSelectionPageModelParameter(_modelService.Units.ConcreteMoistureUnits, AppResources.ConcreteMoisture)), () => IsProcessingInput);

        /// <summary>
        /// Gets the conductivity unit.
        /// </summary>
        /// <value>The conductivity unit.</value>
        public string ConductivityUnit => _modelService.Units.ConductivityUnits.DisplayUnit.LongName;

        /// <summary>
        /// Gets the conductivity units command.
        /// </summary>
        /// <value>The conductivity units command.</value>
        public IRelayCommand ConductivityUnitsCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<UnitSelectionPageModel, UnitSelectionPageModelParameter>(new UnitSelectionPageModelParameter(_modelService.Units.ConductivityUnits, AppResources.Conductivity)), () => IsProcessingInput);

        /// <summary>
        /// Gets the displayed project.
        /// </summary>
        /// <value>The displayed project.</value>
        public string DisplayedProject => _settingsService.ProjectDisplay.GetDescription();

        /// <summary>
        /// Gets the export format.
        /// </summary>
        /// <value>The export format.</value>
        public string ExportFormat => _settingsService.ExportType.GetDescription();

        /// <summary>
        /// Gets the displayed projects command.
        /// </summary>
        /// <value>The displayed projects command.</value>
        public IRelayCommand DisplayedProjectsCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<DisplayedProjectsPageModel, DisplayedProjectsPageModelParameter>(new DisplayedProjectsPageModelParameter()), () => IsProcessingInput);

        /// <summary>
        /// Gets the export format command.
        /// </summary>
        /// <value>The export format command.</value>
        public IRelayCommand ExportFormatCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<ExportTypesPageModel, ExportTypesPageModelParameter>(new ExportTypesPageModelParameter()), () => IsProcessingInput);

        /// <summary>
        /// Gets the dry film thickness unit.
        /// </summary>
        /// <value>The dry film thickness unit.</value>
        public string DryFilmThicknessUnit => _modelService.Units.ThicknessUnits.DisplayUnit.LongName;

        /// <summary>
        /// Gets the dry film thickness units command.
        /// </summary>
        /// <value>The dry film thickness units command.</value>
        public IRelayCommand DryFilmThicknessUnitsCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<UnitSelectionPageModel, UnitSelectionPageModelParameter>(new UnitSelectionPageModelParameter(_modelService.Units.ThicknessUnits, AppResources.DryFilmThickness)), () => IsProcessingInput);

        /// <summary>
        /// Gets a value indicating whether this <see cref="TalriZa.PageModels.SettingsPageModel"/> GPS tag live readings.
        /// </summary>
        /// <value><c>true</c> if GPS tag live readings; otherwise, <c>false</c>.</value>
        public bool GPSTagLiveReadings
        {
            get => _settingsService.GPSTagLiveReadings;
            set
            {
                // Returning early when the value is unchanged avoids a redundant write to settings
                // and a change event that could loop back through a two-way binding.
                if (GPSTagLiveReadings == value)
                    return;

                // The settings service is the only storage; this page model keeps no copy, so the
                // getter always reflects the stored value.
                _settingsService.GPSTagLiveReadings = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TalriZa.PageModels.SettingsPageModel"/> show main screen help.
        /// </summary>
        /// <value><c>true</c> if show main screen help; otherwise, <c>false</c>.</value>
        public bool ShowMainScreenHelp
        {
            get => _settingsService.ShowMainScreenHelp;
            set
            {
                if (ShowMainScreenHelp == value)
                    return;

                _settingsService.ShowMainScreenHelp = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TalriZa.PageModels.SettingsPageModel"/> show projects screen help.
        /// </summary>
        /// <value><c>true</c> if show projects screen help; otherwise, <c>false</c>.</value>
        public bool ShowProjectsScreenHelp
        {
            get => _settingsService.ShowProjectsScreenHelp;
            set
            {
                if (ShowProjectsScreenHelp == value)
                    return;

                _settingsService.ShowProjectsScreenHelp = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TalriZa.PageModels.SettingsPageModel"/> show batches screen help.
        /// </summary>
        /// <value><c>true</c> if show batches screen help; otherwise, <c>false</c>.</value>
        public bool ShowBatchesScreenHelp
        {
            get => _settingsService.ShowBatchesScreenHelp;
            set
            {
                if (ShowBatchesScreenHelp == value)
                    return;

                _settingsService.ShowBatchesScreenHelp = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TalriZa.PageModels.SettingsPageModel"/> legacy mode.
        /// </summary>
        /// <value><c>true</c> if legacy mode; otherwise, <c>false</c>.</value>
        public bool LegacyMode
        {
            get => _settingsService.LegacyMode;
            set
            {
                // Same pattern as the other toggles: no write and no event when the bound value
                // already matches the stored one.
                if (LegacyMode == value)
                    return;

                _settingsService.LegacyMode = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the licences command.
        /// </summary>
        /// <value>The licences command.</value>
        public IRelayCommand LicencesCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<LicencesPageModel, LicencesPageModelParameter>(new LicencesPageModelParameter()), () => IsProcessingInput);

        /// <summary>
        /// Gets the logo type.
        /// </summary>
        /// <value>The logo type.</value>
        public string LogoType => _settingsService.StandardReportLogoType.GetDescription();

        /// <summary>
        /// Gets the material thickness unit.
        /// </summary>
        /// <value>The material thickness unit.</value>
        public string MaterialThicknessUnit => _modelService.Units.MaterialThicknessUnits.DisplayUnit.LongName;

        /// <summary>
        /// Gets the material thickness units command.
        /// </summary>
        /// <value>The material thickness units command.</value>
        public IRelayCommand MaterialThicknessUnitsCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<UnitSelectionPageModel, UnitSelectionPageModelParameter>(new UnitSelectionPageModelParameter(_modelService.Units.MaterialThicknessUnits, AppResources.MaterialThickness)), () => IsProcessingInput);

        /// <summary>
        /// Gets the material velocity unit.
        /// </summary>
        /// <value>The material velocity unit.</value>
        public string MaterialVelocityUnit => _modelService.Units.MaterialVelocityUnits.DisplayUnit.LongName;

        /// <summary>
        /// Gets the material velocity units command.
        /// </summary>
        /// <value>The material velocity units command.</value>
        public IRelayCommand MaterialVelocityUnitsCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<UnitSelectionPageModel, UnitSelectionPageModelParameter>(new UnitSelectionPageModelParameter(_modelService.Units.MaterialVelocityUnits, AppResources.MaterialVelocity)), () => IsProcessingInput);

        /// <summary>
        /// Gets the specific humidity unit.
        /// </summary>
        /// <value>The specific humidity unit.</value>
        public string SpecificHumidityUnit => _modelService.Units.SHUnits.DisplayUnit.LongName;

        /// <summary>
        /// Gets the specific humidity units command.
        /// </summary>
        /// <value>The specific humidity units command.</value>
        public IRelayCommand SpecificHumidityUnitsCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<UnitSelectionPageModel, UnitSelectionPageModelParameter>(new UnitSelectionPageModelParameter(_modelService.Units.SHUnits, AppResources.SpecifcHumidity)), () => IsProcessingInput);

        /// <summary>
        /// Gets the standard report logo command.
        /// </summary>
        /// <value>The standard report logo command.</value>
        public IRelayCommand StandardReportLogoCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<StandardReportLogoPageModel, StandardReportLogoPageModelParameter>(new StandardReportLogoPageModelParameter()), () => IsProcessingInput);

        /// <summary>
        /// Gets a value indicating whether this <see cref="TalriZa.PageModels.SettingsPageModel"/> standard report photos.
        /// </summary>
        /// <value><c>true</c> if standard report photos; otherwise, <c>false</c>.</value>
        public bool StandardReportPhotos
        {
            get => _settingsService.StandardReportPhotos;
            set
            {
                // The report content switches write straight through to settings, so a change
                // applies to the next report without any save step on this page.
                if (StandardReportPhotos == value)
                    return;

                _settingsService.StandardReportPhotos = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TalriZa.PageModels.SettingsPageModel"/> standard report collects.
        /// </summary>
        /// <value><c>true</c> if standard report collects; otherwise, <c>false</c>.</value>
        public bool StandardReportCollects
        {
            get => _settingsService.StandardReportCollects;
            set
            {
                if (StandardReportCollects == value)
                    return;

                _settingsService.StandardReportCollects = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TalriZa.PageModels.SettingsPageModel"/> standard report readings.
        /// </summary>
        /// <value><c>true</c> if standard report readings; otherwise, <c>false</c>.</value>
        public bool StandardReportReadings
        {
            get => _settingsService.StandardReportReadings;
            set
            {
                if (StandardReportReadings == value)
                    return;

                _settingsService.StandardReportReadings = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TalriZa.PageModels.SettingsPageModel"/> standard report summary.
        /// </summary>
        /// <value><c>true</c> if standard report summary; otherwise, <c>false</c>.</value>
        public bool StandardReportSummary
        {
            get => _settingsService.StandardReportSummary;
            set
            {
                if (StandardReportSummary == value)
                    return;

                _settingsService.StandardReportSummary = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TalriZa.PageModels.SettingsPageModel"/> standard report map.
        /// </summary>
        /// <value><c>true</c> if standard report map; otherwise, <c>false</c>.</value>
        public bool StandardReportMap
        {
            get => _settingsService.StandardReportMap;
            set
            {
                if (StandardReportMap == value)
                    return;

                _settingsService.StandardReportMap = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the surface cleanliness unit.
        /// </summary>
        /// <value>The surface cleanliness unit.</value>
        public string SurfaceCleanlinessUnit => _modelService.Units.SurfaceCleanlinessUnits.DisplayUnit.LongName;

        /// <summary>
        /// Gets the surface cleanliness units command.
        /// </summary>
        /// <value>The surface cleanliness units command.</value>
        public IRelayCommand SurfaceCleanlinessUnitsCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<UnitSelectionPageModel, UnitSelectionPageModelParameter>(new UnitSelectionPageModelParameter(_modelService.Units.SurfaceCleanlinessUnits, AppResources.SurfaceCleanliness)), () => IsProcessingInput);

        /// <summary>
        /// Gets the surface profile unit.
        /// </summary>
        /// <value>The surface profile unit.</value>
        public string SurfaceProfileUnit => _modelService.Units.SurfaceProfileUnits.DisplayUnit.LongName;

        /// <summary>
        /// Gets the surface profile units command.
        /// </summary>
        /// <value>The surface profile units command.</value>
        public IRelayCommand SurfaceProfileUnitsCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<UnitSelectionPageModel, UnitSelectionPageModelParameter>(new UnitSelectionPageModelParameter(_modelService.Units.SurfaceProfileUnits, AppResources.SurfaceProfile)), () => IsProcessingInput);

        /// <summary>
        /// Gets the temperature unit.
        /// </summary>
        /// <value>The temperature unit.</value>
        public string TemperatureUnit => _modelService.Units.TemperatureUnits.DisplayUnit.LongName;

        /// <summary>
        /// Gets the temperature units command.
        /// </summary>
        /// <value>The temperature units command.</value>
        public IRelayCommand TemperatureUnitsCommand => AddAsyncCommand(async () => await CoreMethods.PushPageModel<UnitSelectionPageModel, UnitSelectionPageModelParameter>(new UnitSelectionPageModelParameter(_modelService.Units.TemperatureUnits, AppResources.Temperature)), () => IsProcessingInput);

        /// <summary>
        /// Activated this instance.
        /// </summary>
        protected override async Task Activated()
        {
            // The base activation runs first so its own state is in place before the unit sets are
            // reloaded and the summaries refreshed.
            await base.Activated();

            // Unit choices are made on the unit selection page and saved through the settings
            // service, so they are reloaded into the shared unit sets each time this page becomes
            // active again. This has to run before the notifications below, or bindings would
            // re-read the previous display units.
            _modelService.Units.LoadUnitsFromSettings(_settingsService);
            // Computed properties have no setters that raise change events, so every displayed
            // summary is raised by hand here. A new summary property must be added to this list or
            // it will show a stale value after returning from its sub page.
            RaisePropertyChanged(nameof(AdhesionUnit));
            RaisePropertyChanged(nameof(ConductivityUnit));
            RaisePropertyChanged(nameof(SurfaceCleanlinessUnit));
            RaisePropertyChanged(nameof(DryFilmThicknessUnit));
            RaisePropertyChanged(nameof(SurfaceProfileUnit));
            RaisePropertyChanged(nameof(TemperatureUnit));
            RaisePropertyChanged(nameof(SpecificHumidityUnit));
            RaisePropertyChanged(nameof(MaterialVelocityUnit));
            RaisePropertyChanged(nameof(MaterialThicknessUnit));
            RaisePropertyChanged(nameof(ConcreteMoistureUnit));
            // Export format, cloud provider, sync interval, project display and logo type are read
            // straight from the settings service, so raising them is enough to pick up changes
            // made on their own pages.
            RaisePropertyChanged(nameof(ExportFormat));
            RaisePropertyChanged(nameof(CloudProvider));
            RaisePropertyChanged(nameof(AutomaticSynchroniseTime));
            RaisePropertyChanged(nameof(DisplayedProject));
            RaisePropertyChanged(nameof(LogoType));
        }
    }

    /// <summary>
    /// Carries no data; it exists because the base page model is generic over a parameter type.
    /// </summary>
    public class SettingsPageModelParameter
    {
        public SettingsPageModelParameter()
        {
        }
    }
}
