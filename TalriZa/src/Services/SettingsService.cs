using System;
using System.IO;
using System.Linq;
using TalriZa.Model;
using TalriZa.Mobile;

namespace TalriZa.Services
{
    /// <summary>
    ///     An implementation of the settings service
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private IIndexingService _indexingService;
        private IApplicationInfoService _applicationInfoService;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="indexingService">An instance of the indexing service</param>
        /// <param name="applicationInfoService">An instance of the application info service</param>
        public SettingsService(IIndexingService indexingService, IApplicationInfoService applicationInfoService)
        {
            _indexingService = indexingService;
            _applicationInfoService = applicationInfoService;
        }

        /// <summary>
        ///     Gets or sets the cloud provider that is synchronizing
        /// </summary>
        public string CloudProvider
        {
            // Each setting lives in a named storage group under a key equal to the property name.
            // Renaming a property orphans the values already saved.
            get { return SimpleStorage.EditGroup("Cloud").Get(nameof(CloudProvider), (string)null); }
            set { SimpleStorage.EditGroup("Cloud").Put(nameof(CloudProvider), value); }
        }

        /// <summary>
        ///     Gets or sets the number of minutes in cloud sync freqency
        /// </summary>
        public int CloudSyncMinutes
        {
            // A stored value of 0, which is also the default when unset, means no sync frequency
            // has been chosen.
            get { return SimpleStorage.EditGroup("Cloud").Get(nameof(CloudSyncMinutes), 0); }
            set { SimpleStorage.EditGroup("Cloud").Put(nameof(CloudSyncMinutes), value); }
        }

        /// <summary>
        ///     Gets or sets the version of the indexing system to allow for upgrades
        /// </summary>
        public int IndexingSystemVersion
        {
            get { return SimpleStorage.EditGroup("Indexing").Get(nameof(IndexingSystemVersion), 0); }
            set { SimpleStorage.EditGroup("Indexing").Put(nameof(IndexingSystemVersion), value); }
        }

        /// <summary>
        ///     The custom logo for the standard reports
        /// </summary>
        public byte[] CustomReportLogo
        {
            get { return SimpleStorage.EditGroup("StandardReports").Get(nameof(CustomReportLogo), (byte[])null); }
            // Assigning null deletes the key, so the getter returns null again rather than a
            // stored empty value.
            set { if (value != null) SimpleStorage.EditGroup("StandardReports").Put(nameof(CustomReportLogo), value); else SimpleStorage.EditGroup("StandardReports").Delete(nameof(CustomReportLogo)); }
        }

        /// <summary>
        ///     Gets or sets if this is the first time the application is being run
        /// </summary>
        public bool FirstTimeRun
        {
            // Both first-run flags default to true until explicitly cleared.
            get { return SimpleStorage.EditGroup("Startup").Get(nameof(FirstTimeRun), true); }
            set { SimpleStorage.EditGroup("Startup").Put(nameof(FirstTimeRun), value); }
        }
        /// <summary>
        ///     Gets or sets if this is the first time the custom report feature is being run
        /// </summary>
        public bool FirstTimeRunCustomReports
        {
            get { return SimpleStorage.EditGroup("Startup").Get(nameof(FirstTimeRunCustomReports), true); }
            set { SimpleStorage.EditGroup("Startup").Put(nameof(FirstTimeRunCustomReports), value); }
        }

        /// <summary>
        ///     Gets or sets if live readings should include the current GPS location
        /// </summary>
        public bool GPSTagLiveReadings
        {
            get { return SimpleStorage.EditGroup("Measurements").Get(nameof(GPSTagLiveReadings), false); }
            set { SimpleStorage.EditGroup("Measurements").Put(nameof(GPSTagLiveReadings), value); }
        }

        /// <summary>
        ///     Gets or sets if the help must be shown on the MainScreen
        /// </summary>
        public bool ShowMainScreenHelp
        {
            get { return SimpleStorage.EditGroup("Help").Get(nameof(ShowMainScreenHelp), false); }
            set { SimpleStorage.EditGroup("Help").Put(nameof(ShowMainScreenHelp), value); }
        }

        /// <summary>
        ///     Gets or sets if the help must be shown on the ProjectsScreen
        /// </summary>
        public bool ShowProjectsScreenHelp
        {
            get { return SimpleStorage.EditGroup("Help").Get(nameof(ShowProjectsScreenHelp), false); }
            set { SimpleStorage.EditGroup("Help").Put(nameof(ShowProjectsScreenHelp), value); }
        }

        /// <summary>
        ///     Gets or sets if the help must be shown on the Batches Screen
        /// </summary>
        public bool ShowBatchesScreenHelp
        {
            get { return SimpleStorage.EditGroup("Help").Get(nameof(ShowBatchesScreenHelp), false); }
            set { SimpleStorage.EditGroup("Help").Put(nameof(ShowBatchesScreenHelp), value); }
        }

        /// <summary>
        ///     Should the application be in legacy mode (true) or indexed (false)
        /// </summary>
        public bool LegacyMode
        {
            get
            {
                var s = SimpleStorage.EditGroup("Measurements");
                // Once stored, the value is returned as is and the directory check below never
                // runs again.
                if (s.HasKey(nameof(LegacyMode)))
                    return s.Get(nameof(LegacyMode), false);

                // On first read, legacy mode is chosen only if a "Batches" folder exists under the
                // indexed root and contains at least one file or folder. The result is saved so
                // the choice stays fixed.
                var r = Directory.Exists(Path.Combine(_indexingService.IndexedRoot, "Batches")) && Directory.EnumerateFileSystemEntries(Path.Combine(_indexingService.IndexedRoot, "Batches")).Any();
                s.Put(nameof(LegacyMode), r);
                return r;
            }
            set { SimpleStorage.EditGroup("Measurements").Put(nameof(LegacyMode), value); }
        }
        /// <summary>
        ///     Gets or sets the default type of output report file that is to be created.
        /// </summary>
        public OutputReportTypes DefaultOutputReportType
        {
            // The key is the enum type name, not the property name, so it cannot follow the naming
            // pattern of the other keys.
            get { return SimpleStorage.EditGroup("Report").Get(nameof(OutputReportTypes), OutputReportTypes.PDF); }
            set { SimpleStorage.EditGroup("Report").Put(nameof(OutputReportTypes), value); }
        }

        /// <summary>
        ///     Gets or sets the export type used on collect and batch screens
        /// </summary>
        public ExportType ExportType
        {
            get { return SimpleStorage.EditGroup("Export").Get(nameof(ExportType), ExportType.AllData); }
            set { SimpleStorage.EditGroup("Export").Put(nameof(ExportType), value); }
        }

        /// <summary>
        ///     Gets or sets the project display options
        /// </summary>
        public ProjectDisplayOptions ProjectDisplay
        {
            get { return SimpleStorage.EditGroup("Project").Get(nameof(ProjectDisplay), ProjectDisplayOptions.All); }
            set { SimpleStorage.EditGroup("Project").Put(nameof(ProjectDisplay), value); }
        }

        /// <summary>
        ///     Gets or sets the include logo on standard reports
        /// </summary>
        public StandardReportLogoTypes StandardReportLogoType
        {
            get { return SimpleStorage.EditGroup("StandardReports").Get(nameof(StandardReportLogoType), StandardReportLogoTypes.Galtadex); }
            set { SimpleStorage.EditGroup("StandardReports").Put(nameof(StandardReportLogoType), value); }
        }

        /// <summary>
        ///     Gets or sets if collects data should be included on standard reports
        /// </summary>
        public bool StandardReportCollects
        {
            get { return SimpleStorage.EditGroup("StandardReports").Get(nameof(StandardReportCollects), false); }
            set { SimpleStorage.EditGroup("StandardReports").Put(nameof(StandardReportCollects), value); }
        }

        /// <summary>
        ///     Gets or sets if photos should be included on standard reports
        /// </summary>
        public bool StandardReportPhotos
        {
            get { return SimpleStorage.EditGroup("StandardReports").Get(nameof(StandardReportPhotos), true); }
            set { SimpleStorage.EditGroup("StandardReports").Put(nameof(StandardReportPhotos), value); }
        }

        /// <summary>
        ///     Gets or sets if readings should be included on standard reports
        /// </summary>
        public bool StandardReportReadings
        {
            get { return SimpleStorage.EditGroup("StandardReports").Get(nameof(StandardReportReadings), false); }
            set { SimpleStorage.EditGroup("StandardReports").Put(nameof(StandardReportReadings), value); }
        }

        /// <summary>
        ///     Gets or sets if statistics should be included on standard reports
        /// </summary>
        public bool StandardReportSummary
        {
            get { return SimpleStorage.EditGroup("StandardReports").Get(nameof(StandardReportSummary), true); }
            set { SimpleStorage.EditGroup("StandardReports").Put(nameof(StandardReportSummary), value); }
        }

        /// <summary>
        ///     Gets or sets if the map should be included on standard reports
        /// </summary>
        public bool StandardReportMap
        {
            get { return SimpleStorage.EditGroup("StandardReports").Get(nameof(StandardReportMap), true); }
            set { SimpleStorage.EditGroup("StandardReports").Put(nameof(StandardReportMap), value); }
        }

        /// <summary>
        ///     Gets the current unit to display the values in. If values not set, then return either metric or imperial selections
        /// </summary>
        /// <returns>Unit type</returns>
        public Type GetCurrentUnit(BaseUnits units)
        {
            var s = SimpleStorage.EditGroup("DisplayUnits");
            // The key is the units class name. When nothing is stored, the default display unit
            // name is taken from the metric or imperial default, following the device's IsMetric
            // setting.
            var m = s.Get(units.GetType().Name, _applicationInfoService.IsMetric ? units.DefaultDisplayUnit.GetType().Name : units.DefaultImperialDisplayUnit.GetType().Name);
            // The stored name is resolved as a type in the TalriZa.Model namespace. Type.GetType
            // returns null if no such type is found in the calling or core assembly.
            return Type.GetType($"TalriZa.Model.{m}");
        }

        /// <summary>
        ///     Gets the excluded statistics for a batch column
        /// </summary>
        /// <param name="batch">The batch being displayed</param>
        /// <param name="column">The column to save the values for</param>
        /// <returns>The reading types to be displayed</returns>
        public string[] GetExcludedStatistics(Batch batch, int column)
        {
            // Chart and statistics settings are grouped by the full batch type name. They are
            // therefore shared by every batch of the same type, not kept per batch.
            return SimpleStorage.EditGroup(batch.GetType().ToString()).Get($"ValidStatistics{column}", new string[0]);
        }

        /// <summary>
        ///     Gets the column to display on the histogram
        /// </summary>
        /// <param name="batch">The batch being displayed</param>
        public int GetHistogramChartColumn(Batch batch)
        {
            return SimpleStorage.EditGroup(batch.GetType().ToString()).Get("HistogramChartColumn", 0);
        }

        /// <summary>
        ///     Gets which columns to display on the individual chart
        /// </summary>
        /// <param name="batch">The batch being displayed</param>
        public bool[] GetIndividualsChartColumnsEnabled(Batch batch)
        {
            // The default is every column enabled, for example {true, true, true} for a batch with
            // ColumnCount 3. A stored array may be a different length if ColumnCount changes.
            return SimpleStorage.EditGroup(batch.GetType().ToString()).Get("IndividualsChartColumnsEnabled", Enumerable.Repeat(true, batch.ColumnCount).ToArray());
        }

        /// <summary>
        ///     Gets the primary reading column for this batch
        /// </summary>
        /// <param name="batch">The batch being displayed</param>
        public int GetPrimaryReadingColumn(Batch batch)
        {
            return SimpleStorage.EditGroup(batch.GetType().ToString()).Get("PrimaryReadingColumn", 0);
        }

        /// <summary>
        ///     Gets the secondary reading column for this batch
        /// </summary>
        /// <param name="batch">The batch being displayed</param>
        public int[] GetSecondaryReadingColumns(Batch batch)
        {
            // When nothing is stored, the default comes from the batch's own
            // GetDefaultSecondaryReadings with an argument of 5.
            return SimpleStorage.EditGroup(batch.GetType().ToString()).Get("SecondaryReadingColumns", batch.GetDefaultSecondaryReadings(5));
        }

        /// <summary>
        ///     Sets the current unit
        /// </summary>
        /// <param name="units">The measure instance to change the units in</param>
        /// <param name="unit">The target unit instance to use</param>
        public void SetCurrentUnit(BaseUnits units, Type unit)
        {
            var s = SimpleStorage.EditGroup("DisplayUnits");
            // Only the short type name is stored. GetCurrentUnit prefixes the TalriZa.Model
            // namespace, so the unit type must live in that namespace.
            s.Put(units.GetType().Name, unit.Name);
        }

        /// <summary>
        ///     Sets the excluded statistics for a batch column
        /// </summary>
        /// <param name="batch">The batch being displayed</param>
        /// <param name="column">The column to set the settings for</param>
        /// <param name="validStatistics">An array of readings to be displayed</param>
        public void SetExcludedStatistics(Batch batch, int column, string[] validStatistics)
        {
            // The key includes the column index, for example "ValidStatistics2" for column 2, so
            // each column is stored separately.
            SimpleStorage.EditGroup(batch.GetType().ToString()).Put($"ValidStatistics{column}", validStatistics);
        }

        /// <summary>
        ///     Sets the column to display on the histogram
        /// </summary>
        /// <param name="batch">The batch being displayed</param>
        /// <param name="column">The column number from 0 to ColumnCount inclusive</param>
        public void SetHistogramChartColumn(Batch batch, int column)
        {
            SimpleStorage.EditGroup(batch.GetType().ToString()).Put("HistogramChartColumn", column);
        }

        /// <summary>
        ///     Sets which columns to display on the individual chart
        /// </summary>
        /// <param name="batch">The batch being displayed</param>
        /// <param name="state">An array of settings for the column index 0 to Length inclusive</param>
        public void SetIndividualsChartColumnsEnabled(Batch batch, bool[] state)
        {
            // The array is stored as given. Its length is not checked against ColumnCount.
            SimpleStorage.EditGroup(batch.GetType().ToString()).Put("IndividualsChartColumnsEnabled", state);
        }

        /// <summary>
        ///     Sets the primary reading column for this batch
        /// </summary>
        /// <param name="batch">The batch being displayed</param>
        /// <param name="column">The primary readings column</param>
        public void SetPrimaryReadingColumn(Batch batch, int column)
        {
            SimpleStorage.EditGroup(batch.GetType().ToString()).Put("PrimaryReadingColumn", column);
        }

        /// <summary>
        ///     Sets the secondary reading columns for this batch
        /// </summary>
        /// <param name="batch">The batch being displayed</param>
        /// <param name="column">An array of the columns to use in the secondary readings</param>
        public void SetSecondaryReadingColumns(Batch batch, int[] column)
        {
            SimpleStorage.EditGroup(batch.GetType().ToString()).Put("SecondaryReadingColumns", column);
        }
    }
}
